/*
 * Checks editor-only behaviour and the clip playback component. In the editor,
 * DMAConditionalTargetDisplay moves the hologram camera from Display1 to Display2 within two
 * steps, the WELRONOR view controller stays disabled, and the path in testLoadModelPath loads into
 * both windows. Turning the component off sends the camera back. The second test drives
 * AnimationClipPlayback one step at a time.
 */
using MireVio;
using MireVio.Dev;
using MireVio.ModelViewer;
using MireVioExample;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace ViewerTests
{
    public class EditorTests
    {
        [Fact]
        public void InTheEditorTheHologramCameraMovesToDisplay2TheViewStaysOffAndTheTestModelLoads()
        {
            using var viewer = new ViewerHost(buildHologram: false);
            string model = viewer.Write("two.obj", ViewerHost.TwoGroupObj);
            // The path is set before the hologram scene is built, and the model then appears in
            // both windows without any LoadModel call.
            ViewerHost.In<MV_LoadModel>(viewer.Desktop).Set("testLoadModelPath", model);
            var hologramScene = ViewerScene.BuildHologram();
            var camera = HologramCamera.Instance;
            Assert.Equal(HologramCamera.DisplayTarget.Display1, camera.TargetDisplay);
            Host.Step();
            Host.Step();
            Assert.Equal(HologramCamera.DisplayTarget.Display2, camera.TargetDisplay);
            Assert.False(GameObject.Find("Dual Monitor Application").GetComponent<WELRONORViewController>().enabled);
            Assert.True(ViewerHost.StepUntil(() => ViewerHost.In<MV_LoadModel>(hologramScene).ImportedModelCount == 1));
            Assert.Equal(1, ViewerHost.In<MV_LoadModel>(viewer.Desktop).ImportedModelCount);

            camera.GetComponent<DMAConditionalTargetDisplay>().enabled = false;
            Assert.Equal(HologramCamera.DisplayTarget.Display1, camera.TargetDisplay);
        }

        [Fact]
        public void AnimationClipPlaybackAdvancesPausesAndResetsItsClipThroughTheGraph()
        {
            Host.Reset();
            var clip = new AnimationClip { name = "Spin" };
            var go = new GameObject("Player");
            // The object is kept inactive while the private clip field is set, so playback is
            // already running with that clip once it is activated.
            go.SetActive(false);
            var playback = go.AddComponent<AnimationClipPlayback>().Set("clip", clip);
            go.SetActive(true);
            Assert.True(playback.IsPlaying);
            Host.Step();
            Host.Step();
            // Each Host.Step advances playback by 1/60 s, so two steps give 2/60.
            Assert.Equal(2 / 60f, playback.Time, 5);

            playback.Time = 1.5f;
            playback.Pause();
            Host.Step();
            Assert.False(playback.IsPlaying);
            Assert.Equal(1.5f, playback.Time);
            playback.Play();
            // After Play, switching the Animator to AnimatePhysics still advances Time by 1/60 s
            // on the next step.
            go.GetComponent<Animator>().updateMode = AnimatorUpdateMode.AnimatePhysics;
            Host.Step();
            Assert.Equal(1.5f + 1 / 60f, playback.Time, 5);
            // ResetAnimation stops playback and returns Time to 0, rather than only pausing.
            playback.ResetAnimation();
            Host.Step();
            Assert.False(playback.IsPlaying);
            Assert.Equal(0f, playback.Time);

            // Assigning a new Clip starts it playing at once, and disabling the component stops
            // it.
            playback.Clip = new AnimationClip { name = "Other" };
            Assert.True(playback.IsPlaying);
            playback.enabled = false;
            Assert.False(playback.IsPlaying);
        }
    }
}
