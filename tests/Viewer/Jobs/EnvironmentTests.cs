/*
 * Loads a model, then drives the desktop background, depth, light and depth-of-field controls and
 * checks that the MV_Environment of both windows follows. Dropdown indices 0 to 2 pick the box,
 * curved and simple backgrounds, 3 shows none of them and 4 an HDRI skybox. The depth slider works
 * only for the first three. The test ends by rebuilding the hologram window's dynamic box with
 * more subdivisions and checking that its walls still meet the moved back wall.
 */
using System;
using System.Linq;
using MireVio;
using MireVioExample;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class EnvironmentTests
    {
        [Fact]
        public void BackgroundHdriDepthLightAndDepthOfFieldFollowTheDesktopControlsInBothWindows()
        {
            using var viewer = new ViewerHost();
            var hologram = ViewerHost.In<MV_LoadModel>(viewer.Hologram);
            ViewerHost.In<MV_LoadModel>(viewer.Desktop).LoadModel(viewer.Write("two.obj", ViewerHost.TwoGroupObj));
            var environments = new[] { ViewerHost.In<MV_Environment>(viewer.Desktop), ViewerHost.In<MV_Environment>(viewer.Hologram) };
            Assert.True(ViewerHost.StepUntil(() => hologram.ImportedModelCount == 1 && environments.All(e => e.DynamicBox.IsBoxCreated)));
            ViewerHost.Steps(3);
            // Each window's box yields nine wall meshes keyed by name; the same names, with
            // vertices within 1e-3 in both windows, show the boxes were built alike.
            var walls = environments.Select(e => e.DynamicBox.GetComponentsInChildren<MeshFilter>().ToDictionary(f => f.name, f => f.sharedMesh.vertices)).ToArray();
            Assert.Equal(9, walls[1].Count);
            Assert.Equal(walls[1].Keys.OrderBy(n => n), walls[0].Keys.OrderBy(n => n));
            Assert.All(walls[1], wall => Assert.All(wall.Value.Zip(walls[0][wall.Key]), v => Assert.True((v.First - v.Second).magnitude < 1e-3f, wall.Key)));

            string[] backgrounds = { "boxBackground", "curvedBackground", "simpleBackground" };
            // One depth reading per background: the box's back wall Z, the curved background's Y
            // scale and the simple background's Z.
            Func<MV_Environment, float>[] depths =
            {
                e => e.DynamicBox.transform.Find("BackWall").localPosition.z,
                e => ViewerHost.Field<GameObject>(e, "curvedBackground").transform.localScale.y,
                e => ViewerHost.Field<GameObject>(e, "simpleBackground").transform.localPosition.z,
            };
            // Worked pairs: slider 80 gives a back wall Z of 7, slider 20 a curved scale of 24.8,
            // and slider 60 a simple Z of 18.
            float[] slider = { 80, 20, 60 };
            float[] depth = { 7, 24.8f, 18 };
            var desktopCamera = ViewerHost.Field<Transform>(environments[0], "camera2D").GetComponent<Camera>();
            var hologramCamera = ViewerHost.Field<HologramCamera>(environments[1], "hologramCamera");
            // Counting down from 4 tries the skybox first and leaves the box background active at
            // the end.
            for (int n = 4; n >= 0; n--)
            {
                Host.Command("set Background Dropdown " + n);
                Assert.True(ViewerHost.StepUntil(() => environments.All(e => Enumerable.Range(0, 3).All(i => ViewerHost.Field<GameObject>(e, backgrounds[i]).activeSelf == (i == n)))));
                Assert.Equal(n < 3, GameObject.Find("Depth Slider").GetComponent<Slider>().interactable);
                Assert.True(ViewerHost.StepUntil(() => (RenderSettings.skybox != null) == (n == 4)));
                if (n == 4)
                {
                    Assert.Equal(CameraClearFlags.Skybox, desktopCamera.clearFlags);
                    Assert.True(ViewerHost.StepUntil(() => hologramCamera.CameraProperties.ClearFlags == CameraClearFlags.Skybox));
                }
                if (n < 3)
                {
                    // For n = 0 the test also waits for IsBoxCreated before moving the depth
                    // slider; for the other backgrounds that condition is skipped.
                    Assert.True(ViewerHost.StepUntil(() => environments.All(e => n > 0 || e.DynamicBox.IsBoxCreated)));
                    Host.Command("set Depth Slider " + slider[n]);
                    Assert.True(ViewerHost.StepUntil(() => environments.All(e => Math.Abs(depths[n](e) - depth[n]) < 1e-3f)));
                }
            }

            Host.Command("set Light Slider 40");
            // Light slider 40 gives a spot intensity of 2, and DOF slider 0.5 gives a
            // depth-of-field intensity of 15.
            Assert.True(ViewerHost.StepUntil(() => environments.All(e => ViewerHost.Field<Light>(e, "spotLight").intensity == 2)));
            Host.Command("set DOF Slider 0.5");
            ViewerHost.In<PostProcessVolume>(viewer.Hologram).profile.TryGetSettings(out DepthOfField dof);
            Assert.True(ViewerHost.StepUntil(() => dof.intensity.value == 15));

            // A box of three by two cells keeps its walls, floor and ceiling joined to the moved back wall.
            var box = environments[1].DynamicBox.Set("meshSubdivisionsX", 3);
            box.RecreateBox();
            Assert.True(ViewerHost.StepUntil(() => box.IsBoxCreated));
            Host.Step();
            box.ChangeBackWallZ(3);
            Vector3[] World(string wall) => box.ConvertLocalToWorldVerts(box.transform.Find(wall).gameObject);
            var back = World("BackWall");
            // With three cells across, each wall row has four vertices. The back wall's bottom row
            // (0 to 3) matches the Floor row starting at 8, and its top row (8 to 11) the
            // Ceiling's first row. Column 0 of each of its three rows matches the LeftWall's last
            // column (4i + 3), and column 3 matches the RightWall's first column (4i).
            for (int i = 0; i < 4; i++)
            {
                SliceTests.Near(back[i], World("Floor")[8 + i]);
                SliceTests.Near(back[8 + i], World("Ceiling")[i]);
                if (i < 3)
                {
                    SliceTests.Near(back[4 * i], World("LeftWall")[4 * i + 3]);
                    SliceTests.Near(back[4 * i + 3], World("RightWall")[4 * i]);
                }
            }
        }
    }
}
