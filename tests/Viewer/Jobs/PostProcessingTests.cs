/*
 * Turns the desktop loader's post-processing off and on, and steps frames until the hologram
 * scene's PostProcessLayer follows each change.
 */
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace ViewerTests
{
    public class PostProcessingTests
    {
        [Fact]
        public void DesktopSwitchesTheHologramWindowsPostProcessing()
        {
            using var viewer = new ViewerHost();
            var desktop = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            var layer = ViewerHost.In<PostProcessLayer>(viewer.Hologram);

            desktop.SetPostProcessingActive(false);
            Assert.True(ViewerHost.StepUntil(() => !layer.enabled));
            desktop.SetPostProcessingActive(true);
            Assert.True(ViewerHost.StepUntil(() => layer.enabled));
        }
    }
}
