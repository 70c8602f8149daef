/*
 * Checks the explode slider in both windows. At 1, each renderer moves from its position by half
 * its bounds centre, with the expected values captured before the move. Loading a skinned model
 * then locks the slider, and switching back to the first model shows its parts in their unexploded
 * places.
 */
using System.Linq;
using MireVio.ModelViewer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class ExplodeTests
    {
        [Fact]
        public void ExplodeSliderMovesPartsOutFromTheCentreInBothWindowsAndIsLockedForSkinnedModels()
        {
            using var viewer = new ViewerHost();
            var windows = new[] { viewer.Desktop, viewer.Hologram }.Select(ViewerHost.In<MV_LoadModel>).ToArray();
            windows[0].LoadModel(viewer.Write("two.obj", ViewerHost.TwoGroupObj));
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ImportedModelCount == 1)));
            var parts = windows.Select(w => w.ActiveModel.GetComponentsInChildren<Renderer>()).ToArray();
            var original = parts.Select(p => p.Select(r => r.transform.position).ToArray()).ToArray();
            // For example, a part whose bounds centre is (2,0,0) is expected 1 unit further out
            // along X.
            var exploded = parts.Select(p => p.Select(r => r.transform.position + r.bounds.center * 0.5f).ToArray()).ToArray();

            Host.Command("set Explode Slider 1");
            // The test waits until the hologram window's first part has moved before comparing the
            // two windows.
            Assert.True(ViewerHost.StepUntil(() => parts[1][0].transform.position != original[1][0]));
            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(2, parts[w].Length);
                for (int i = 0; i < 2; i++)
                {
                    SliceTests.Near(exploded[w][i], parts[w][i].transform.position);
                }
            }

            // For the rest of the test, the registered loader makes the empty rig.glb load as a
            // model with a SkinnedMeshRenderer.
            using var loader = SliceTests.GlbLoader.Register<SkinnedMeshRenderer>();
            windows[0].LoadModel(viewer.Write("rig.glb", ""));
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ImportedModelCount == 2)));
            // With a skinned model active, the explode slider is not interactable.
            Assert.False(GameObject.Find("Explode Slider").GetComponent<Slider>().interactable);

            // Back on the exploded model, its parts stand where they were before the explode.
            Host.Command("set Models Dropdown 0");
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ActiveModelIndex == 0)));
            for (int w = 0; w < 2; w++)
            {
                for (int i = 0; i < 2; i++)
                {
                    SliceTests.Near(original[w][i], parts[w][i].transform.position);
                }
            }
        }
    }
}
