/*
 * Loads two OBJ models, drives the Models dropdown, and checks that both windows switch models and
 * fire their change events. It also checks that the hologram camera view is kept per model. The
 * event counter adds 1 for the desktop and 10 for the hologram, so a total of 11 proves that each
 * fired exactly once. Model 0 has no stored view, so switching to it leaves the camera size at 10.
 * Switching back to model 1 restores the pose that was set while model 1 was active.
 */
using MireVio;
using UnityEngine;
using Xunit;

namespace ViewerTests
{
    public class ModelSwitchTests
    {
        [Fact]
        public void ModelsDropdownSwitchesTheModelInBothWindowsAndRestoresItsHologramView()
        {
            using var viewer = new ViewerHost();
            var desktop = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            var hologram = ViewerHost.In<MV_LoadModel>(viewer.Hologram);
            desktop.LoadModel(viewer.Write("a.obj", ViewerHost.TwoGroupObj));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 1 && hologram.ImportedModelCount == 1));
            desktop.LoadModel(viewer.Write("b.obj", ViewerHost.TwoGroupObj));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 2 && hologram.ImportedModelCount == 2));
            int changes = 0;
            desktop.onActiveModelChanged += () => changes += 1;
            hologram.onActiveModelChanged += () => changes += 10;
            var camera = HologramCamera.Instance;
            // This pose is applied while model 1, the last one loaded, is active, so it becomes
            // that model's saved view.
            var pose = (position: new Vector3(1, 2, 3), rotation: Quaternion.Euler(0, 30, 0), size: 4f);
            camera.transform.position = pose.position;
            camera.transform.rotation = pose.rotation;
            camera.CameraProperties.Size = pose.size;

            Host.Command("set Models Dropdown 0");
            // The test waits on the hologram index, since that window follows the dropdown through
            // the other window.
            Assert.True(ViewerHost.StepUntil(() => hologram.ActiveModelIndex == 0));
            Assert.Equal(11, changes);
            foreach (var mvl in new[] { desktop, hologram })
            {
                Assert.True(mvl.GetImportedModel(0).activeSelf);
                Assert.False(mvl.GetImportedModel(1).activeSelf);
            }
            Assert.Equal(10, camera.CameraProperties.Size);

            Host.Command("set Models Dropdown 1");
            Assert.True(ViewerHost.StepUntil(() => hologram.ActiveModelIndex == 1));
            // Tuple equality compares position, rotation and size together against the saved pose.
            Assert.Equal(pose, (camera.transform.position, camera.transform.rotation, camera.CameraProperties.Size));
            Assert.True(hologram.GetImportedModel(1).activeSelf);
        }
    }
}
