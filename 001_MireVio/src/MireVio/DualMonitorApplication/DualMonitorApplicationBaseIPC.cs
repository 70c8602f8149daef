using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MireVio.DualMonitorApplication
{
    /// <summary>
    /// The window a scene belongs to (the desktop 2D window or the WELRONOR hologram window) and its
    /// communicator to the other window, open from Awake to OnDestroy.
    /// </summary>
    public class DualMonitorApplicationBaseIPC : MonoBehaviour
    {
        public enum Display
        {
            Monitor2D,
            WELRONOR
        }

        private static readonly List<DualMonitorApplicationBaseIPC> all = new List<DualMonitorApplicationBaseIPC>();

        public Display display;
        public InterProcessCommunicator ipc = new InterProcessCommunicator();

        private bool ignoreKey;

        public bool Is2D => display == Display.Monitor2D;
        public bool IsWELRONOR => display == Display.WELRONOR;

        /// <summary>
        /// The number of awake instances, one per window scene.
        /// </summary>
        public static int Count => all.Count;

        public static IEnumerable<DualMonitorApplicationBaseIPC> GetAll()
        {
            return all.ToArray();
        }

        /// <summary>
        /// The instance whose object lives in the given scene, or null.
        /// </summary>
        public static DualMonitorApplicationBaseIPC GetInCurrentScene(Scene scene)
        {
            foreach (var dma in all)
            {
                if (dma.gameObject.scene == scene)
                {
                    return dma;
                }
            }
            return null;
        }

        /// <summary>
        /// The current key press is not handled by this window.
        /// </summary>
        public void IgnoreKeyOnce()
        {
            ignoreKey = true;
        }

        private void Awake()
        {
            all.Add(this);
            ipc.Open();
        }

        /// <summary>
        /// Escape quits the program. Checked after every Update, so a component that handled the
        /// key press itself in this frame can call IgnoreKeyOnce first.
        /// </summary>
        private void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !ignoreKey)
            {
                Application.Quit();
            }
            ignoreKey = false;
        }

        private void OnDestroy()
        {
            all.Remove(this);
            ipc.Close();
        }
    }
}
