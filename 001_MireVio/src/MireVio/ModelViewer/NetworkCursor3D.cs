using UnityEngine;

namespace MireVio.ModelViewer {
    /// <summary>
    /// The hologram window's 3D cursor. Each frame the current input's mouse position is cast from
    /// the hologram camera, straight along its view, onto the renderer bounds of the active model,
    /// and the cursor object is put at the nearest hit.
    /// </summary>
    public class NetworkCursor3D : MonoBehaviour {
        [SerializeField] public GameObject cursorGameObject;

        /// <summary>
        /// True while the input is over the desktop window's UI panels.
        /// </summary>
        [System.NonSerialized] public bool uiCursorMode;

        private bool overObject;
        private Vector3 worldPos;
        private WELRONORNetworkInput input;

        private static NetworkCursor3D instance;

        public static NetworkCursor3D Instance {
            get {
                if (instance != null)
                    return instance;

                instance = FindObjectOfType<NetworkCursor3D>();

                return instance;
            }
        }

        public bool GetOverObject() {
            return overObject;
        }

        public Vector3 GetWorldPos() {
            return worldPos;
        }

        private void Update() {
            // The newest network frame wins; local input is read the way NetworkOrbitControl
            // reads it.
            WELRONORNetworkInput networkInput = null;
            foreach (var frame in WELRONORNetworkInput.GetPendingFrames()) {
                networkInput = frame;
            }
            if (networkInput != null) {
                input = networkInput;
            } else if (Application.isEditor || Win32Utility.IsMainUnityBuildWindowFocused()) {
                input = WELRONORNetworkInput.GetCurrentFrame(false);
            }

            HologramCamera hologramCamera = HologramCamera.Instance;
            if (input == null || hologramCamera == null) {
                return;
            }
            uiCursorMode = input.isOverPanel;

            // The mouse position maps onto the focal plane: the screen's height spans twice the
            // camera size, its width that times the display's aspect.
            Transform cam = hologramCamera.transform;
            float size = hologramCamera.CameraProperties.Size;
            float x = (input.mousePosition.x / input.screenWidth * 2f - 1f) * size * hologramCamera.Calibration.ScreenAspect;
            float y = (input.mousePosition.y / input.screenHeight * 2f - 1f) * size;
            Vector3 onFocalPlane = cam.position + cam.right * x + cam.up * y;
            Ray ray = new Ray(onFocalPlane - cam.forward * size * 100f, cam.forward);

            overObject = false;
            float nearest = float.MaxValue;
            var modelViewer = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(gameObject.scene);
            GameObject model = modelViewer == null ? null : modelViewer.ActiveModel;
            if (model != null) {
                foreach (var renderer in model.GetComponentsInChildren<Renderer>()) {
                    if (renderer.bounds.IntersectRay(ray, out float distance) && distance < nearest) {
                        nearest = distance;
                        overObject = true;
                    }
                }
            }

            if (overObject) {
                worldPos = ray.GetPoint(nearest);
                cursorGameObject.transform.position = worldPos;
            }
        }
    }
}
