/*
 * Reports whether the foreground window, from the User32 GetForegroundWindow call, is the handle
 * that UnityBuildWindowUtil.GetMainWindowPtr gives; it is true only when the two handles are
 * equal.
 */
using System;
using System.Runtime.InteropServices;

namespace MireVio.ModelViewer {
    public static class Win32Utility
    {
        [DllImport("User32", EntryPoint="GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("User32", EntryPoint="SetForegroundWindow")]
        public static extern IntPtr SetForegroundWindow(IntPtr window);

        public static bool IsMainUnityBuildWindowFocused() {
            IntPtr unityHandle = UnityBuildWindowUtil.GetMainWindowPtr();
            IntPtr focusedHandle = GetForegroundWindow();
            return unityHandle == focusedHandle;
        }
    }
}
