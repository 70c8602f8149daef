/*
 * Loads a rigged model, then drives the animation dropdown and the play/pause button through
 * Host.Command. It checks that the ActiveAnimations of both windows follow in step, along with the
 * timeline labels in the desktop window.
 */
using System;
using System.IO;
using System.Linq;
using MireVio.ModelViewer.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace ViewerTests
{
    public class AnimationTests
    {
        [Fact]
        public void AnimationDropdownPlaysStopsAndPausesInBothWindowsWithTheTimeline()
        {
            using var viewer = new ViewerHost();
            var desktop = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            var hologram = ViewerHost.In<MV_LoadModel>(viewer.Hologram);
            desktop.LoadModel(Path.Combine(AppContext.BaseDirectory, "Data", "rig.dae"));
            // Both windows must finish importing before the dropdown is read; it lists "None"
            // first, so index 2 below picks "Slide".
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 1 && hologram.ImportedModelCount == 1));
            var dropdown = ViewerHost.Field<TMP_Dropdown>(ViewerHost.In<UIController>(viewer.Desktop), "animationDropdown");
            Assert.Equal(new[] { "None", "Lift", "Slide" }, dropdown.options.Select(o => o.text));
            var animations = new[] { desktop.ActiveAnimations, hologram.ActiveAnimations };
            var arms = animations.Select(a => a.animComponent.transform.Find("Base/Arm")).ToArray();

            Host.Command("set Animation Dropdown 2");
            Assert.True(ViewerHost.StepUntil(() => animations.All(a => a.IsPlaying && a.animComponent.clip.name == "Slide")));
            // The "00:01" label puts playback between one and two seconds into the four-second
            // clip. Moving 4 units in 4 s, Arm is then 1 to 2 units along, so x is between -1 and
            // -2 after the mirror, inside the asserted range of -2 to -0.5.
            ViewerHost.Steps(70);
            var timeline = ViewerHost.In<AnimationTimelineUI>(viewer.Desktop);
            Assert.Equal("00:01", ViewerHost.Field<TMP_Text>(timeline, "animationCurrentTime").text);
            Assert.Equal("00:04", ViewerHost.Field<TMP_Text>(timeline, "animationTotalTime").text);
            // Slide takes Arm from 0 1 0 to 4 1 0 (X mirrored into the engine's coordinates) in 4 s.
            Assert.All(arms, arm => Assert.InRange(arm.localPosition.x, -2f, -0.5f));
            Assert.All(arms, arm => Assert.Equal(1f, arm.localPosition.y, 4));

            // Pausing sets the Slide state's speed to 0 rather than stopping it, so the positions
            // taken here must survive ten more steps unchanged.
            Host.Command("click Play Pause Button");
            Assert.True(ViewerHost.StepUntil(() => animations.All(a => a.animComponent["Slide"].speed == 0)));
            var held = arms.Select(arm => arm.localPosition).ToArray();
            ViewerHost.Steps(10);
            Assert.Equal(held, arms.Select(arm => arm.localPosition));

            // Choosing "None" stops playback and clears the clip in both windows.
            Host.Command("set Animation Dropdown 0");
            Assert.True(ViewerHost.StepUntil(() => animations.All(a => !a.IsPlaying && a.animComponent.clip == null)));
        }
    }
}
