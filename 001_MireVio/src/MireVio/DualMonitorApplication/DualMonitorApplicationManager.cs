using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MireVio.DualMonitorApplication
{
    /// <summary>
    /// Starts and ends the hologram window: this same program, started again the same way with the
    /// argument -welronor. Its standard input is redirected, so it takes no console commands.
    /// </summary>
    public class DualMonitorApplicationManager : MonoBehaviour
    {
        /// <summary>
        /// Raised on the main thread when the hologram window cannot start or ends with an error.
        /// </summary>
        public static event Action<Exception> OnError;

        private Process process;
        private bool closing;

        public void StartProcess()
        {
            var mainContext = SynchronizationContext.Current;
            try
            {
                var startInfo = new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = false, RedirectStandardInput = true };
                // Run by the dotnet host, the program's own assembly is the host's first argument.
                if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
                {
                    startInfo.ArgumentList.Add(Assembly.GetEntryAssembly().Location);
                }
                startInfo.ArgumentList.Add("-welronor");
                closing = false;
                var started = Process.Start(startInfo);
                started.EnableRaisingEvents = true;
                started.Exited += (sender, args) =>
                {
                    if (!closing && started.ExitCode != 0)
                    {
                        mainContext.Post(_ => OnError?.Invoke(new Exception("The WELRONOR view ended with exit code " + started.ExitCode + ".")), null);
                    }
                };
                process = started;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                OnError?.Invoke(e);
            }
        }

        public void CloseProcess()
        {
            if (process == null)
            {
                return;
            }
            closing = true;
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process.Dispose();
            process = null;
        }

        private void OnApplicationQuit()
        {
            CloseProcess();
        }
    }
}
