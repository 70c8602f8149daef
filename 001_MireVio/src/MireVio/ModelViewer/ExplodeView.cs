/*
 * Each renderer of the active model is moved away from a center point by the offset of its bounds
 * center, scaled by explodeScale and by animationCurve evaluated at the slider value. Gathering
 * happens when a model loads or the active model changes, and it first restores the previously
 * gathered parts. Slider moves are applied locally and sent as "Explode:<value>" over IPC; only
 * the WELRONOR process applies received values. A model with any SkinnedMeshRenderer gets no
 * targets and a non-interactable slider.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Moves each renderer of the loaded model away from a center point along its bounds-center
    /// direction, scaled by a curve of the slider value, and mirrors the slider to the WELRONOR process.
    /// </summary>
    public class ExplodeView : MonoBehaviour
    {
        [SerializeField]
        private float explodeScale = 0.5f;

        [SerializeField]
        [Tooltip("Controls the amount of scaling used upon each of the mesh parts.\n\nThe min value of the slider represents the object in its original position.")]
        private Slider explodeSlider = null;

        [SerializeField]
        private Transform centerPoint = null;

        [SerializeField]
        private AnimationCurve animationCurve = null;

        /// <summary>
        /// These three lists are parallel, and index i in each refers to the same part; they are
        /// only filled together, in GatherTargets.
        /// </summary>
        private List<Renderer> objectsToExplode = new List<Renderer>();
        private List<Vector3> originalPositions = new List<Vector3>();
        private List<Vector3> directions = new List<Vector3>();

        private MireVio.DualMonitorApplication.DualMonitorApplicationBaseIPC dma;
        private InterProcessCommunicator ipc;
        private IModelViewer mvl;

        private void OnValidate()
        {
            // When the inspector changes, the current slider value is re-applied without sending
            // it over IPC.
            if (explodeSlider != null)
                Explode(explodeSlider.value, false);
        }

        private void OnEnable()
        {
            var scene = gameObject.scene;
            dma = DualMonitorApplication.DualMonitorApplicationBaseIPC.GetInCurrentScene(scene);
            ipc = dma == null ? null : dma.ipc;
            mvl = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(scene);

            // The lists are cleared on every enable, so parts gathered before a disable are not
            // restored by a later Explode(0).
            objectsToExplode.Clear();
            originalPositions.Clear();
            directions.Clear();
            
            if (ipc != null) ipc.OnMessageReceived += ReceiveMessage;
            mvl.onModelLoaded += GetObjectsToExplode;
            mvl.onActiveModelChanged += OnActiveModelChanged;
            if (explodeSlider != null)
                explodeSlider.onValueChanged.AddListener(ExplodeFromSliderUI);
        }

        private void OnDisable()
        {
            if (ipc != null) ipc.OnMessageReceived -= ReceiveMessage;

            if (mvl != null)
            {
                mvl.onModelLoaded -= GetObjectsToExplode;
                mvl.onActiveModelChanged -= OnActiveModelChanged;
            }

            if (explodeSlider != null)
                explodeSlider.onValueChanged.RemoveListener(ExplodeFromSliderUI);
        }

        private void OnActiveModelChanged()
        {
            // The slider is reset without notify, so ExplodeFromSliderUI does not run and nothing
            // is sent over IPC for this reset.
            if (explodeSlider != null)
                explodeSlider.SetValueWithoutNotify(0);
            GatherTargets(mvl.ActiveModel);
        }

        private void GetObjectsToExplode(ModelLoadResults model) 
        {
            GatherTargets(model.gameObject);
        }

        private void GatherTargets(GameObject root)
        {
            // Re-enabled on every gather, so a model without skinned renderers becomes explodable
            // again after a skinned one.
            if (explodeSlider != null && !explodeSlider.interactable) explodeSlider.interactable = true;
            // The parts gathered before go back to their original positions first, so a model
            // left exploded is whole again when it is shown or gathered next.
            Explode(0, false);
            objectsToExplode.Clear();
            originalPositions.Clear();
            directions.Clear();

            if (root == null)
            {
                Debug.LogWarning("Root GameObject is null. Cannot gather targets for explode view.", this);
                return;
            }
            
            Debug.Log("Gathering targets for explode view from root: " + root.name, this);

            Vector3 origin = centerPoint == null ? Vector3.zero : centerPoint.position;
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
            Debug.Log("Found " + renderers.Length + " renderers.", this);

            // Check for skinned mesh renderers
            foreach (var renderer in renderers)
            {
                // Finding any skinned renderer stops the whole gather with the lists empty, so
                // Explode then moves nothing for this model.
                if (renderer is SkinnedMeshRenderer)
                {
                    if (explodeSlider != null) explodeSlider.interactable = false; 
                    Debug.LogWarning("SkinnedMeshRenderer detected. Explode view is disabled for this model.", this);
                    return;
                }
            }

            foreach (var targetRenderer in renderers)
            {
                Vector3 pos = targetRenderer.transform.position;
                objectsToExplode.Add(targetRenderer);
                originalPositions.Add(pos);

                // calculate the direction to explode
                Vector3 dir = targetRenderer.bounds.center - origin;
                directions.Add(dir);
            }

            Debug.Log("Finished gathering targets. " + objectsToExplode.Count + " objects are ready to be exploded.", this);
        }

        private void ExplodeFromSliderUI(float value)
        {
            Explode(value, true);
        }

        private void Explode(float value, bool sendOverIPC)
        {
            var curveValue = animationCurve.Evaluate(value);

            for (int i = 0; i < objectsToExplode.Count; i++)
            {
                Vector3 direction = directions[i];
                // Example: direction (2,0,0), curve value 1 and explodeScale 0.5 give a movement
                // of (1,0,0) from the saved position. Positions are set from the saved originals,
                // not accumulated, so repeated calls with the same value give the same result.
                Vector3 movement = direction * curveValue;
                movement *= explodeScale;
                Vector3 endPosition = originalPositions[i] + movement;
                objectsToExplode[i].transform.position = endPosition;
            }

            if (sendOverIPC && ipc != null) ipc.SendData($"Explode:{value.ToString()}");
        }

        private void ReceiveMessage(string message)
        {
            // Only the WELRONOR process applies received values and it does not send them back, so no
            // message loop forms.
            if (dma.IsWELRONOR && message.StartsWith("Explode:"))
            {
                float value = float.Parse(message.Split(":")[1]);
                Explode(value, false);
            }
        }
    }
}
