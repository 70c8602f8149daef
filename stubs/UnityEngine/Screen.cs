// Stand-in of the engine's Screen and Cursor (the engine is not available here): 1920x1080 until
// SetResolution.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            foreach (var canvas in Object.FindObjectsOfType<Canvas>())
            {
                canvas.FitScreen();
            }
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
