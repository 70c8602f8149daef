using System;
using System.Runtime.InteropServices;

namespace MireVio.ModelViewer
{
    public static class UnityBuildWindowUtil
    {
        [DllImport("User32", EntryPoint="GetActiveWindow")]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// The main window handle of this process, as the window manager gives it.
        /// </summary>
        public static IntPtr GetMainWindowPtr()
        {
            return GetActiveWindow();
        }
    }
}
