using System.Linq;
using System.Threading.Tasks;
using MireVio.ModelViewer;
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
            ServiceLocator.Default.AddExternalSystem(new RigLoader());
            var desktop = ViewerHost.In<MV_LoadModel>(viewer.Desktop);
            var hologram = ViewerHost.In<MV_LoadModel>(viewer.Hologram);
            desktop.LoadModel(viewer.Write("rig.anim", ""));
            Assert.True(ViewerHost.StepUntil(() => desktop.ImportedModelCount == 1 && hologram.ImportedModelCount == 1));
            var dropdown = ViewerHost.Field<TMP_Dropdown>(ViewerHost.In<UIController>(viewer.Desktop), "animationDropdown");
            Assert.Equal(new[] { "None", "Wave", "Jump" }, dropdown.options.Select(o => o.text));
            var animations = new[] { desktop.ActiveAnimations, hologram.ActiveAnimations };

            Host.Command("set Animation Dropdown 2");
            Assert.True(ViewerHost.StepUntil(() => animations.All(a => a.IsPlaying && a.animComponent.clip.name == "Jump")));
            ViewerHost.Steps(70);
            var timeline = ViewerHost.In<AnimationTimelineUI>(viewer.Desktop);
            Assert.Equal("00:01", ViewerHost.Field<TMP_Text>(timeline, "animationCurrentTime").text);
            Assert.Equal("00:03", ViewerHost.Field<TMP_Text>(timeline, "animationTotalTime").text);

            Host.Command("click Play Pause Button");
            Assert.True(ViewerHost.StepUntil(() => animations.All(a => a.animComponent["Jump"].speed == 0)));

            foreach (var a in animations)
            {
                a.bones[0].localPosition = new Vector3(5, 5, 5);
            }
            Host.Command("set Animation Dropdown 0");
            Assert.True(ViewerHost.StepUntil(() => animations.All(a => !a.IsPlaying && a.bones[0].localPosition == Vector3.up)));
        }
    }

    /// <summary>
    /// Loads ".anim" files as a rig with one bone and the clips Wave (2 s) and Jump (3 s).
    /// </summary>
    sealed class RigLoader : IModelAssetLoader
    {
        public string[] SupportedFileExtensions => new[] { ".anim" };

        public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context)
        {
            var rig = new GameObject("rig");
            var animation = rig.AddComponent<Animation>();
            var names = new[] { "Wave", "Jump" };
            for (int i = 0; i < names.Length; i++)
            {
                var clip = new AnimationClip { name = names[i] };
                clip.SetCurve("Bone", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 1, i + 2, 2));
                animation.AddClip(clip, names[i]);
            }
            var bone = new GameObject("Bone").transform;
            bone.SetParent(rig.transform, false);
            bone.localPosition = Vector3.up;
            var skin = rig.AddComponent<SkinnedMeshRenderer>();
            skin.bones = new[] { bone };
            skin.sharedMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } };
            return Task.FromResult(new ModelLoadResults { gameObject = rig, animationNames = names });
        }
    }
}
