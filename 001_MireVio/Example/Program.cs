using System.Linq;
using UnityEngine;

namespace MireVioExample
{
    /// <summary>
    /// The viewer's start, the host's part: it registers the assets, builds the scene of the window
    /// it is (the desktop window, or the hologram window with -welronor) and runs the frames.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ViewerScene.RegisterAssets();
            if (args.Contains("-welronor"))
            {
                ViewerScene.BuildHologram();
            }
            else
            {
                ViewerScene.BuildDesktop();
            }
            Host.Run();
        }
    }
}
