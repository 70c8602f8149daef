/*
 * In the editor only, one frame after enabling, this points the hologram camera at
 * hologramCameraEditorTarget when more than one DualMonitorApplicationBaseIPC is counted, and
 * disabling puts the earlier display back. The applied flag ties Release to an earlier Apply, so a
 * component that never switched leaves the camera alone on disable.
 */
using System.Collections;
using UnityEngine;

namespace MireVio.ModelViewer
{
    public class DMAConditionalTargetDisplay : MonoBehaviour
    {
        [SerializeField]
        private HologramCamera hologramCamera;

        [SerializeField]
        private HologramCamera.DisplayTarget hologramCameraEditorTarget = HologramCamera.DisplayTarget.Display2;

        private bool applied;
        private HologramCamera.DisplayTarget prevHologramCameraDisplay;

        private void OnEnable()
        {
            if (Application.isEditor)
                StartCoroutine(InvokeNextFrame(() =>
                {
                    if (MireVio.DualMonitorApplication.DualMonitorApplicationBaseIPC.Count > 1)
                        Apply();
                }));
        }

        private void OnDisable()
        {
            if (applied)
                Release();
        }

        private IEnumerator InvokeNextFrame(System.Action callback)
        {
            yield return null;
            // Count is read one frame after OnEnable, not inside it; if the component was disabled
            // during that frame nothing is applied, and OnDisable then finds applied false.
            if (!isActiveAndEnabled)
                yield break;

            callback();
        }

        private void Apply()
        {
            applied = true;

            if (hologramCamera != null)
            {
                // The current display is saved before it is overwritten so that Release can
                // restore exactly that value.
                prevHologramCameraDisplay = hologramCamera.TargetDisplay;
                hologramCamera.TargetDisplay = hologramCameraEditorTarget;
            }
        }

        private void Release()
        {
            applied = false;
            if (hologramCamera != null)
                hologramCamera.TargetDisplay = prevHologramCameraDisplay;
        }
    }
}
