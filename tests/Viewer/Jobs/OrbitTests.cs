/*
 * Tests hologram camera control from mouse and touch input, desktop and local. Gesture sends each
 * command and then runs one frame, so every command is seen as its own input frame. The first test
 * needs both input passers to hold a TCP channel before the desktop's mouse reaches the hologram.
 * It also checks that hovering UI hides the 3D cursor. The second test covers pitch clamping,
 * panning, the zoom limits, double-click refocus on empty space and on a model, and a two-finger
 * pinch. The third test checks that the desktop camera pivot mirrors the hologram camera.
 */
using System.Linq;
using MireVio;
using MireVio.ModelViewer;
using UnityEngine;
using Xunit;

namespace ViewerTests
{
    public class OrbitTests
    {
        static void Gesture(params string[] mouse)
        {
            foreach (var command in mouse)
            {
                Host.Command(command);
                Host.Step();
            }
        }

        [Fact]
        public void DesktopMouseOverTheInputChannelOrbitsTheHologramCameraAndTheCursorHidesOverUI()
        {
            using var viewer = new ViewerHost(editor: false, displays: 0);
            var passer = ViewerHost.In<MV_MouseInputPasser>(viewer.Desktop);
            var receiver = ViewerHost.In<MV_MouseInputPasser>(viewer.Hologram);
            // The channels are created at runtime, so the test steps until both private fields are
            // set.
            Assert.True(ViewerHost.StepUntil(() => ViewerHost.Field<TCPNetworkChannel>(passer, "inputChannel") != null && ViewerHost.Field<TCPNetworkChannel>(receiver, "inputChannel") != null));
            var orbit = ViewerHost.In<NetworkOrbitControl>(viewer.Hologram);
            var camera = HologramCamera.Instance;

            // The gesture reaches the hologram window as one batch of network frames.
            orbit.enabled = false;
            // With orbit disabled the frames are not consumed, so the wait below can count the
            // single button-up frame among the pending ones.
            Gesture("mouse 960 540 0", "mouse 1060 540 0", "mouse 1160 540 0", "mouse 1160 540");
            Assert.True(ViewerHost.StepUntil(() => WELRONORNetworkInput.GetPendingFrames().Count(f => f.GetMouseButtonUp(0)) == 1));
            orbit.enabled = true;
            Host.Step();
            // A 200 px rightward drag with button 0 must give a yaw between 1 and 90 degrees.
            Assert.InRange(camera.transform.eulerAngles.y, 1f, 90f);

            float size = camera.CameraProperties.Size;
            Host.Command("scroll 0.5");
            // A positive scroll zooms in by lowering the size.
            Assert.True(ViewerHost.StepUntil(() => camera.CameraProperties.Size < size));

            var cursor = ViewerHost.In<NetworkCursor3D>(viewer.Hologram);
            Host.Command("ui on");
            // The cursor object hides and its component disables while the pointer is over UI.
            Assert.True(ViewerHost.StepUntil(() => !cursor.cursorGameObject.activeSelf && !cursor.enabled));
            Host.Command("ui off");
            Assert.True(ViewerHost.StepUntil(() => cursor.cursorGameObject.activeSelf && cursor.enabled));
        }

        [Fact]
        public void LocalInputRotatesWithPitchClampedPansZoomsAndDoubleClickRefocusesUnderTheCursor()
        {
            using var viewer = new ViewerHost();
            var camera = HologramCamera.Instance;
            // A drag of 12000 px upward overshoots, so the pitch settles at the 80 degree clamp.
            Gesture("mouse 960 540 0", "mouse 960 -11460 0", "mouse 960 -11460");
            ViewerHost.Steps(5);
            Assert.Equal(80f, camera.transform.eulerAngles.x, 2);

            camera.transform.rotation = Quaternion.identity;
            // Button 1 pans: dragging right and down from the centre moves the camera into
            // negative x and y.
            Gesture("mouse 960 540 1", "mouse 1060 640 1", "mouse 1060 640");
            Assert.True(camera.transform.position.x < 0 && camera.transform.position.y < 0);

            Host.Command("scroll -1");
            Host.Step();
            // Scrolling hits the upper limit of 10 and the lower limit of 0.01 in one step each.
            Assert.Equal(10f, camera.CameraProperties.Size);
            Host.Command("scroll 1");
            Host.Step();
            Assert.Equal(0.01f, camera.CameraProperties.Size);
            camera.CameraProperties.Size = 5;

            // Two clicks at the screen centre over empty space make a double click, and after 40
            // frames the camera has moved back to the origin.
            Gesture("mouse 960 540 0", "mouse 960 540", "mouse 960 540 0", "mouse 960 540");
            ViewerHost.Steps(40);
            Assert.True(camera.transform.position.magnitude < 1e-4f);

            var mvl = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            mvl.LoadModel(viewer.Write("two.obj", ViewerHost.TwoGroupObj));
            var hologramViewer = ViewerHost.In<MV_LoadModel>(viewer.Hologram);
            Assert.True(ViewerHost.StepUntil(() => hologramViewer.ImportedModelCount == 1));
            camera.transform.position = new Vector3(0, 0, 0);
            Gesture("mouse 1080 400");
            var cursor = NetworkCursor3D.Instance;
            // At (1080, 400) the pointer is over the loaded model, and the cursor object sits
            // exactly on the reported world point.
            Assert.True(cursor.GetOverObject());
            Vector3 target = cursor.GetWorldPos();
            Assert.Equal(target, cursor.cursorGameObject.transform.position);
            Gesture("mouse 1080 400 0", "mouse 1080 400", "mouse 1080 400 0", "mouse 1080 400");
            ViewerHost.Steps(40);
            // A double click there moves the camera onto that point.
            Assert.Equal(target, camera.transform.position);

            // Two fingers spreading by 40 px in one frame zoom in by a few percent.
            camera.CameraProperties.Size = 5;
            WELRONORNetworkInput Pinch(float spread, TouchPhase second) => new WELRONORNetworkInput(Vector3.zero, new bool[5], new bool[5], new bool[5], 0, 2,
                new[] { new Touch { position = new Vector2(900, 500), phase = TouchPhase.Moved }, new Touch { position = new Vector2(900 + spread, 500), phase = second } },
                1920, 1080, 1 / 60f, false);
            // The second touch begins 100 px from the first, then moves to 140 px, a spread of 40
            // px.
            WELRONORNetworkInput.AddFrame(Pinch(100, TouchPhase.Began));
            WELRONORNetworkInput.AddFrame(Pinch(140, TouchPhase.Moved));
            Host.Step();
            // From a size of 5, a 40 px spread has to land between 4.5 and 4.99.
            Assert.InRange(camera.CameraProperties.Size, 4.5f, 4.99f);
        }

        [Fact]
        public void DesktopCameraPivotFollowsTheHologramCameraAtTheDistanceForItsSize()
        {
            using var viewer = new ViewerHost();
            var camera = HologramCamera.Instance;
            camera.transform.position = new Vector3(1, 2, 3);
            camera.transform.rotation = Quaternion.Euler(10, 20, 0);
            camera.CameraProperties.Size = 4;
            var pivot = GameObject.Find("Camera Pivot").transform;
            // The pivot follows within a few frames, so the test steps until the position matches.
            Assert.True(ViewerHost.StepUntil(() => pivot.position == new Vector3(1, 2, 3)));
            Assert.Equal(Quaternion.Euler(10, 20, 0), pivot.rotation);
            Assert.Equal(4f, pivot.GetComponent<MV_OrbitSync>().size);
            // The child camera sits back by size / tan(30°), so 4 gives about -6.928 at
            // four-decimal precision.
            Assert.Equal(-4f / Mathf.Tan(30 * Mathf.Deg2Rad), pivot.Find("Camera").localPosition.z, 4);
        }
    }
}
