// Stand-in of the engine's Time (the engine is not available here): a fixed frame time of 1/60 s.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime
        {
            get { return 1f / 60f; }
        }

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }

        // One fixed step runs each frame.
        public static float fixedDeltaTime
        {
            get { return deltaTime; }
        }

        public static int frameCount { get; internal set; }
    }
}
