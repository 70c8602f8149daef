/*
 * Drives an animation timeline on the 2D side of a dual-monitor setup: it shows total and current
 * clip time, moves a slider and switches a play/pause icon. OnEnable finds the IPC application and
 * the model viewer for this component's scene and subscribes to model loads, animation starts and
 * IPC messages; OnDisable removes the same handlers. An animation start in the same scene resets
 * the timeline to the active model's clip. Update then follows the clip's time each frame, and a
 * play/pause toggle changes the clip speed and is forwarded over IPC from the 2D side.
 */
using MireVio.DualMonitorApplication;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.ModelViewer.UI
{
    public class AnimationTimelineUI : MonoBehaviour
    {
        [SerializeField] private Animation currentAnimation;
        [SerializeField] private Slider animationTimeline;
        [SerializeField] private TMP_Text animationCurrentTime;
        [SerializeField] internal TMP_Text animationTotalTime;
        [SerializeField] private Sprite playIcon;
        [SerializeField] private Sprite pauseIcon;
        [SerializeField] private Button playPauseButton;

        /// <summary>
        /// Both references are resolved in OnEnable, and OnDisable and Update use them without null
        /// checks.
        /// </summary>
        IModelViewer modelViewer;
        DualMonitorApplicationBaseIPC dma;

        void OnEnable()
        {
            var scene = gameObject.scene;
            dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(scene);
            // GetSystemInCurrentScene returns null when no viewer is in this scene, which makes
            // the subscription on the next line throw.
            modelViewer = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(scene);
            modelViewer.onModelLoaded += OnModelLoaded;
            // This static event fires for every animation manager, so OnPlayAnimation filters the
            // calls by scene.
            MV_AnimationManager.onAnyPlayAnimation += OnPlayAnimation;
            dma.ipc.OnMessageReceived += OnMessageReceived;
        }

        void OnDisable()
        {
            modelViewer.onModelLoaded -= OnModelLoaded;
            MV_AnimationManager.onAnyPlayAnimation -= OnPlayAnimation;
            dma.ipc.OnMessageReceived -= OnMessageReceived;
        }

        void OnModelLoaded(ModelLoadResults model)
        {
            currentAnimation = model.gameObject.GetComponent<Animation>();
        }

        void OnMessageReceived(string message)
        {
            // Another process can send "PlayPause" to toggle playback here.
            if (message == "PlayPause")
            {
                TogglePlayState();
            }
        }

        void Update()
        {
            // The timeline only advances on the 2D side and only while the viewer reports active
            // animations.
            if (dma.Is2D && modelViewer.ActiveAnimations != null)
            {
                UpdateCurrentAnimationTime();
            }
        }

        void OnPlayAnimation(MV_AnimationManager animations, string animationName)
        {
            // The local dma hides the field; the call only counts when the manager raising the
            // event resolves to the same IPC application as this component.
            var dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(animations.gameObject.scene);
            if (dma == this.dma)
            {
                if (dma.Is2D)
                {
                    SetUpTotalAnimationTimeline();
                }
            }
        }

        /// <summary>
        /// Reads the Animation from the viewer's active model rather than the one cached in
        /// OnModelLoaded. A clip of 75.2 s gives a slider maximum of 75.2, a total of "01:16"
        /// (rounded up) and a current time of "00:00".
        /// </summary>
        public void SetUpTotalAnimationTimeline()
        {
            var activeModel = modelViewer.ActiveModel;
            currentAnimation = activeModel != null ? activeModel.GetComponent<Animation>() : null;
            if (currentAnimation != null && currentAnimation.clip != null)
            {
                if (animationTotalTime != null)
                    animationTotalTime.text = FormatClipTime(currentAnimation.clip.length, true);
                if (animationTimeline != null)
                    animationTimeline.maxValue = currentAnimation.clip.length;
                if (animationCurrentTime != null)
                    animationCurrentTime.text = FormatClipTime(0, false);
            }
            else
            {
                if (animationTotalTime != null) animationTotalTime.text = FormatClipTime(0, false);
            }
        }

        public void UpdateCurrentAnimationTime()
        {
            if (currentAnimation != null && currentAnimation.clip != null)
            {
                var animationState = currentAnimation[currentAnimation.clip.name];
                float clipTime = 0;
                // A zero-length clip would make the modulo NaN, so it shows 0; otherwise a looping
                // state time of 12.5 in a 5 s clip shows 2.5.
                if (currentAnimation.clip.length == 0)
                    clipTime = 0;
                else
                    clipTime = animationState.time % currentAnimation.clip.length;
                if (animationCurrentTime != null)
                    animationCurrentTime.text = FormatClipTime(clipTime, false);
                if (animationTimeline != null)
                    animationTimeline.value = clipTime;
                if (playPauseButton != null)
                {
                    // The icon changes only at a speed of exactly 0 or 1; any other speed leaves
                    // the icon as it is.
                    if (animationState.speed == 0)
                    {
                        playPauseButton.image.sprite = playIcon;
                    }
                    else if (animationState.speed == 1)
                    {
                        playPauseButton.image.sprite = pauseIcon;
                    }
                }
            }
        }

        /// <summary>
        /// Any speed other than 0 becomes 0, and 0 becomes 1.
        /// </summary>
        public void TogglePlayState()
        {
            if (currentAnimation == null || currentAnimation.clip == null)
                return;
            var animationState = currentAnimation[currentAnimation.clip.name];
            if (animationState.speed == 0)
                animationState.speed = 1;
            else
                animationState.speed = 0;
            // Only the 2D side forwards the toggle over IPC.
            if (dma.Is2D)
                dma.ipc.SendData("PlayPause");
        }

        /// <summary>
        /// Ceil is used for totals and floor for elapsed time: 125.7 gives "02:06" with ceil and
        /// "02:05" with floor; minutes are not capped at two digits.
        /// </summary>
        public string FormatClipTime(float value, bool ceil)
        {
            int seconds = ceil ? Mathf.CeilToInt(value) : Mathf.FloorToInt(value);
            int minutes = seconds / 60;
            int secs = (seconds % 60);
            return string.Format("{0:D2}:{1:D2}", minutes, secs);
        }

        public void InspectorTogglePlayState()
        {
            TogglePlayState();
        }
    }
}
