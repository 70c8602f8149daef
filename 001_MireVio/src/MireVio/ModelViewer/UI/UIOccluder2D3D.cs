/*
 * Collects the RectTransforms that act as UI occluders. Each enabled instance registers in a
 * static list that All exposes. GetOccludingShapes returns nothing when the component is inactive
 * or a parent CanvasGroup is too transparent. Otherwise it walks down the hierarchy to
 * recursiveLevels levels and yields objects with an InvisibleUIOccluder2D3D marker or an Image at
 * least as opaque as minimumAlpha. Inactive children are skipped, and so are children marked
 * OccluderIgnore2D3D or carrying their own UIOccluder2D3D.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.ModelViewer.UI
{
    public class UIOccluder2D3D : MonoBehaviour
    {
        static List<UIOccluder2D3D> all = new List<UIOccluder2D3D>();

        public static int Count => all.Count;

        public static IEnumerable<UIOccluder2D3D> All
        {
            get
            {
                // Iterates the live list lazily; enabling or disabling an occluder during the loop
                // changes the List, and List<T> then throws.
                foreach (var obj in all)
                {
                    yield return obj;
                }
            }
        }

        [Tooltip("The minimum alpha value of each Image's color value for it to be considered for occlusion.\n\nSetting this to 0 means that even fully-transparent Images will occlude.")]
        [Min(0f)]
        [SerializeField] float minimumAlpha = 0.0001f;

        [Tooltip("Defines how many levels deep to recurse into the hierarchy to grab Image components for occlusion.\n\nThe default is 0, which means no recursion (only check the current GameObject.\nA value of 1 would mean only check direct children (1-level deep).")]
        [SerializeField] int recursiveLevels;

        public int RecursiveLevels
        {
            get => recursiveLevels;
            // Negative values set through the property are clamped to 0.
            set => recursiveLevels = Mathf.Max(0, value);
        }

        void OnEnable()
        {
            // The Contains check keeps an instance from being listed twice.
            if (!all.Contains(this))
                all.Add(this);
        }

        void OnDisable()
        {
            all.Remove(this);
        }

        public IEnumerable<RectTransform> GetOccludingShapes()
        {
            // GetComponentInParent also checks this object, so a CanvasGroup here or on any
            // ancestor with alpha below minimumAlpha hides the whole set.
            var group = gameObject.GetComponentInParent<CanvasGroup>();
            if (!isActiveAndEnabled || (group != null && group.alpha < minimumAlpha))
            {
                return System.Linq.Enumerable.Empty<RectTransform>();
            }
            return GetOccludingShapes(gameObject, 0);
        }

        IEnumerable<RectTransform> GetOccludingShapes(GameObject root, int level)
        {
            // A GameObject without a RectTransform yields nothing and its children are not
            // visited.
            if (!(root.transform is RectTransform rect))
            {
                yield break;
            }

            if (root.TryGetComponent(out InvisibleUIOccluder2D3D _)
                || (root.TryGetComponent(out Image img)
                && img.color.a >= minimumAlpha))
            {
                yield return rect;
            }

            // The level is raised before the check: with recursiveLevels 0 only the root is
            // tested, and with 1 its direct children are also tested.
            if (++level > recursiveLevels)
            {
                yield break;
            }

            for (var i = 0; i < rect.childCount; i++)
            {
                var child = rect.GetChild(i).gameObject;
                // Those with the 'OccluderIgnore2D3D' marker, or those with UIOccluder2D3D,
                // are ignored due to being handled explicitly
                if (child.activeSelf
                    && !child.TryGetComponent(out OccluderIgnore2D3D _)
                    && !child.TryGetComponent(out UIOccluder2D3D _))
                {
                    foreach (var shape in GetOccludingShapes(child, level))
                    {
                        yield return shape;
                    }
                }
            }
        }
    }
}
