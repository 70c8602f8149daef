/*
 * Runs the viewer twice on one data folder for each answer to the first-run consent panel. On the
 * first run the panel shows, and the click hides it, writes OptInStatus to PlayerPrefs.txt and
 * starts Sentry, Unity Services and Analytics, or leaves them off. The second run, given the same
 * folder, skips the panel and restores the same state.
 */
using System.IO;
using Sentry.Unity;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using Xunit;

namespace ViewerTests
{
    public class AnalyticsTests
    {
        [Fact]
        public void FirstRunAsksOnceAndTheAnswerStartsReportingNowAndOnTheNextStart()
        {
            foreach (bool optIn in new[] { true, false })
            {
                string folder;
                using (var viewer = new ViewerHost())
                {
                    folder = viewer.Folder;
                    var panel = ViewerHost.Field<GameObject>(ViewerHost.In<UIController>(viewer.Desktop), "optOutPanel");
                    Assert.True(panel.activeSelf);
                    Host.Command(optIn ? "click Opt In Button" : "click Opt Out Button");
                    Assert.False(panel.activeSelf);
                    Assert.Contains("OptInStatus=" + (optIn ? 1 : 0), File.ReadAllText(Path.Combine(folder, "PlayerPrefs.txt")));
                    AssertStarted(optIn);
                }
                // Reusing the folder carries PlayerPrefs.txt over, which is what lets the second
                // start skip the panel.
                using (var next = new ViewerHost(folder: folder))
                {
                    Assert.False(ViewerHost.Field<GameObject>(ViewerHost.In<UIController>(next.Desktop), "optOutPanel").activeSelf);
                    AssertStarted(optIn);
                }
            }
        }

        /// <summary>
        /// All three services must agree with the answer; Sentry counts as started only when its
        /// options exist and are enabled.
        /// </summary>
        static void AssertStarted(bool started)
        {
            Assert.Equal(started, SentryUnity.Options?.Enabled == true);
            Assert.Equal(started, UnityServices.State == ServicesInitializationState.Initialized);
            Assert.Equal(started, AnalyticsService.Instance.IsCollecting);
        }
    }
}
