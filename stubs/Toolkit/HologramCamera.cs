// Stand-in of the holographic display's SDK (the device and its SDK are not available here): the
// hologram camera's settings, the display's calibration, and the display system whose display count
// comes from the environment variable WELRONOR_DISPLAYS (default 1), read when it loads and on each
// Reconnect.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.Toolkit
{
    [Serializable]
    public class Calibration
    {
        public int screenW = 1536;
        public int screenH = 2048;

        public float ScreenAspect
        {
            get { return (float)screenW / screenH; }
        }
    }

    [Serializable]
    public struct QuiltSettings
    {
    }
}

namespace MireVio
{
    public class HologramCamera : MonoBehaviour
    {
        public enum DisplayTarget
        {
            Display1 = 0,
            Display2 = 1
        }

        [Serializable]
        public class Properties
        {
            public float Size = 5;
            public float FocalPlane = 1;
            public CameraClearFlags ClearFlags = CameraClearFlags.Skybox;
        }

        static HologramCamera instance;

        public static HologramCamera Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<HologramCamera>();
                }
                return instance;
            }
        }

        [SerializeField] private Properties cameraProperties = new Properties();
        [SerializeField] private Toolkit.Calibration calibration = new Toolkit.Calibration();

        public Properties CameraProperties
        {
            get { return cameraProperties; }
        }

        public Toolkit.Calibration Calibration
        {
            get { return calibration; }
        }

        [field: SerializeField] public DisplayTarget TargetDisplay { get; set; }
    }

    /// <summary>
    /// The calibrations start loading on first use and finish in the next frame (the posted work of
    /// the next frame), as the device answers; the display count is read then.
    /// </summary>
    public static class WELRONORDisplaySystem
    {
        static Task loading;

        public static int WELRONORDisplayCount { get; private set; }

        public static bool IsLoading
        {
            get { return !WaitForCalibrations().IsCompleted; }
        }

        static Task Load()
        {
            var done = new TaskCompletionSource<bool>();
            loading = done.Task;
            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(_ =>
            {
                WELRONORDisplayCount = int.TryParse(Environment.GetEnvironmentVariable("WELRONOR_DISPLAYS"), out int count) ? count : 1;
                done.SetResult(true);
            }, null);
            return loading;
        }

        public static Task WaitForCalibrations()
        {
            return loading ?? Load();
        }

        public static Task Reconnect()
        {
            return Load();
        }

        /// <summary>
        /// As at the start of a program: nothing loaded yet.
        /// </summary>
        internal static void Reset()
        {
            loading = null;
        }
    }
}
