// Stand-in of the engine's Application (the engine is not available here). isEditor is false
// unless the host says otherwise; OpenURL prints the address; Quit ends Host.Run.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        internal static bool quitRequested;

        /// <summary>
        /// Set by the host: true runs the program as the engine's editor does.
        /// </summary>
        public static bool isEditor { get; set; }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string version { get; } = "1.0.0";

        public static RuntimePlatform platform
        {
            get { return isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer; }
        }

        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        /// <summary>
        /// Set by the host; by default a folder of the user's application data, which is made when
        /// it doesn't exist yet (so the path is never relative).
        /// </summary>
        public static string persistentDataPath { get; set; } = DefaultDataPath;

        static string DefaultDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MireVio"); }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        internal static void Reset()
        {
            quitRequested = false;
            isEditor = false;
            targetFrameRate = -1;
            persistentDataPath = DefaultDataPath;
        }
    }
}
