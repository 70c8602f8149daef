/*
 * Lets the pointer drag a RectTransform by adding each drag delta, converted to canvas units, to
 * its anchored position. The begin, update and end of a drag raise UnityEvents, and IsDragging
 * reports whether a drag is under way.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MireVio.ModelViewer.UI
{
    public class DraggableRectTransform : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform target;

        [SerializeField] private bool canDrag = true;

        public bool IsDragging { get; private set; }

        public bool CanDrag
        {
            get => canDrag;
            set => canDrag = value;
        }

        Canvas canvas;

        void Awake()
        {
            // Defaults to this object's own transform; the cast throws if that transform is not a
            // RectTransform.
            if (target == null)
                target = (RectTransform) transform;
                
        }

        void OnEnable()
        {
            // The parent canvas is looked up again on each enable, so reparenting takes effect on
            // the next enable.
            canvas = GetComponentInParent<Canvas>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // When dragging is disabled at the start, IsDragging stays false and no begin event is
            // raised.
            if (canDrag)
            {
                IsDragging = true;
                OnDragBeginEvent?.Invoke();
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (CanDrag)
            {
                Vector2 delta = eventData.delta;
                if (canvas != null)
                {
                    // Pointer deltas are in screen pixels; a 20 px move on a canvas with scale
                    // factor 2 moves the target 10 units.
                    delta /= canvas.scaleFactor;
                }
                target.anchoredPosition += delta;
                OnDragUpdateEvent?.Invoke();
            }
        }

        /// <summary>
        /// Resets IsDragging and raises the end event even when the begin step was skipped because
        /// dragging was disabled.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            IsDragging = false;
            OnDragEndEvent.Invoke();
        }

        public UnityEngine.Events.UnityEvent OnDragEndEvent = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent OnDragUpdateEvent = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent OnDragBeginEvent = new UnityEngine.Events.UnityEvent();
    }
}
