using System;
using System.Diagnostics;

namespace MireVio.ModelViewer
{
    public static class UnityBuildWindowUtil
    {
        /// <summary>
        /// The main window handle of this process; the null handle when it has no window.
        /// </summary>
        public static IntPtr GetMainWindowPtr()
        {
            return Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
