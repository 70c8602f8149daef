/*
 * Starts the viewer outside the editor with no displays and no hologram scene, so the desktop
 * shows the unable-to-connect panel. Relaunching with no display ends a process planted in the
 * manager without showing the loading panel. Once the hologram exists and the display variable
 * reports one display, Retry hides the panel and a relaunch starts a real process.
 */
using System;
using System.Diagnostics;
using MireVio.DualMonitorApplication;
using MireVioExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class DisplayTests
    {
        [Fact]
        public void WithoutDisplayTheDesktopShowsUnableToConnectAndRetryReconnectsTheHologramWindowAndRelaunchStartsItAgain()
        {
            using var viewer = new ViewerHost(editor: false, displays: 0, buildHologram: false);
            var ui = ViewerHost.In<UIController>(viewer.Desktop);
            var unable = ViewerHost.Field<GameObject>(ui, "unableToConnectPanel");
            var loading = ViewerHost.Field<GameObject>(ui, "loadingPanel");
            ViewerHost.Steps(3);
            Assert.True(unable.activeSelf);
            Assert.False(loading.activeSelf);

            // A long-running process planted as the manager's process lets the test check that
            // relaunching kills it and clears the field.
            using var stale = Process.Start("sleep", "30");
            var manager = ViewerHost.In<DualMonitorApplicationManager>(viewer.Desktop);
            manager.Set("process", Process.GetProcessById(stale.Id));
            ViewerHost.In<WELRONORViewController>(viewer.Desktop).ReLaunchWELRONORView();
            Assert.True(stale.HasExited);
            Assert.Null(ViewerHost.Field<Process>(manager, "process"));
            Assert.False(loading.activeSelf);

            ViewerScene.BuildHologram();
            // The test waits until the hologram scene's Import Button is usable; the panel is
            // still shown because no display is reported yet.
            Assert.True(ViewerHost.StepUntil(() => GameObject.Find("Import Button").GetComponent<Button>().interactable));
            Assert.True(unable.activeSelf);
            Environment.SetEnvironmentVariable("WELRONOR_DISPLAYS", "1");
            Host.Command("click Retry Button");
            Assert.True(ViewerHost.StepUntil(() => !unable.activeSelf));

            ViewerHost.In<WELRONORViewController>(viewer.Desktop).ReLaunchWELRONORView();
            var relaunched = ViewerHost.Field<Process>(manager, "process");
            // The relaunched process gets "-welronor" as its last argument, and CloseProcess ends
            // it so it does not outlive the test.
            Assert.Equal("-welronor", relaunched.StartInfo.ArgumentList[^1]);
            Assert.True(loading.activeSelf);
            manager.CloseProcess();
        }
    }
}
