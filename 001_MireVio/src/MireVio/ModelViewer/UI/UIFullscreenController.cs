/*
 * Slides the left, right and bottom panels off screen for fullscreen and back for windowed mode,
 * driven by keys, inspector methods or calls from other code. Enter and Exit flip the flag, start
 * a FloatTransition from the panels' current positions, update the exit button and raise
 * onFullscreenChanged. Update then moves the panels one step each frame and refreshes the exit
 * button when the slide ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MireVio.DualMonitorApplication;

namespace MireVio.ModelViewer.UI
{
    public class UIFullscreenController : MonoBehaviour
    {
        /// <summary>
        /// The lower limit keeps the velocity division in FloatTransition.StartTransition away from
        /// zero.
        /// </summary>
        [SerializeField, Min(0.01f)] float transitionDuration = 0.25f;

        [SerializeField] RectTransform leftPanel, rightPanel, bottomPanel;

        [SerializeField] KeyCode tempEnterKey = KeyCode.F1;
        [SerializeField] KeyCode exitKey = KeyCode.Escape;

        /// <summary>
        /// The exit button shows only while fullscreen and while this is true.
        /// </summary>
        bool showExitButton = true;
        
        [SerializeField] public Button exitButton;
        
        /// <summary>
        /// Raised at the start of the slide, after the flag has changed.
        /// </summary>
        public event Action<bool> onFullscreenChanged;

        public bool ShowExitButton
        {
            get
            {
                return showExitButton;
            }

            set
            {
                showExitButton = value;
            }
        }

        bool isFullscreen;
        public bool IsFullscreen => isFullscreen;
        /// <summary>
        /// The default struct is idle with null arrays, and Update skips it until a transition
        /// starts.
        /// </summary>
        FloatTransition transition;
        
        void OnEnable()
        {
            UpdateExitButton();
        }

        void Update()
        {
            if (isFullscreen)
            {
                if (Input.GetKeyDown(exitKey))
                {
                    // Ignore the current escape key as we want to exit fullscreen, 
                    // otherwise it would be sent when changing back to windowed mode

                    foreach (var dma in DualMonitorApplicationBaseIPC.GetAll())
                    {
                        dma.IgnoreKeyOnce();
                    }
                    ExitFullscreen();
                }
            }
            else if (Input.GetKeyDown(tempEnterKey))
            {
                // Entering through the key always brings the exit button back.
                ShowExitButton = true;
                EnterFullscreen();
            }

            // The panels are only moved while a slide runs; each frame writes the stepped values
            // and sets their other axis to 0.
            if (transition.isTransitioning)
            {
                var complete = transition.Update(Time.deltaTime);
                leftPanel.anchoredPosition = new Vector2(transition.values[0], 0f);
                rightPanel.anchoredPosition = new Vector2(transition.values[1], 0f);
                bottomPanel.anchoredPosition = new Vector2(0f, transition.values[2]);
                if (complete)
                {
                    // Refreshes the button again once the panels reach their goal.
                    UpdateExitButton();
                }
            }
        }

        /// <summary>
        /// Calling it while already fullscreen does nothing. The slide starts from the panels'
        /// current positions, so reversing during a slide continues from where they are. A 300-wide
        /// left panel at x 0 heads to -300 at -1200 units per second over 0.25 s.
        /// </summary>
        public void EnterFullscreen()
        {
            if (isFullscreen)
                return;
            isFullscreen = true;
            transition.StartTransition(new[] { leftPanel.anchoredPosition.x, rightPanel.anchoredPosition.x, bottomPanel.anchoredPosition.y }, new[] { -leftPanel.rect.width, rightPanel.rect.width, -bottomPanel.rect.height }, transitionDuration);
            UpdateExitButton();
            onFullscreenChanged?.Invoke(isFullscreen);
        }

        public void ExitFullscreen()
        {
            if (!isFullscreen)
                return;
            isFullscreen = false;
            // Returning to windowed mode sends all three panels back to an offset of 0.
            transition.StartTransition(new[] { leftPanel.anchoredPosition.x, rightPanel.anchoredPosition.x, bottomPanel.anchoredPosition.y }, new float[3] { 0f, 0f, 0f }, transitionDuration);
            UpdateExitButton();
            onFullscreenChanged?.Invoke(isFullscreen);
        }

        private void UpdateExitButton()
        {
            if (exitButton != null)
            {
                exitButton.gameObject.SetActive(isFullscreen && showExitButton);
            }
        }

        public void InspectorEnterFullscreen()
        {
            ShowExitButton = true;
            EnterFullscreen();
        }

        public void InspectorExitFullscreen()
        {
            ExitFullscreen();
        }

        public void InspectorToggleFullscreen()
        {
            if (IsFullscreen)
            {
                ExitFullscreen();
            }
            else
            {
                ShowExitButton = true;
                EnterFullscreen();
            }
        }

        /// <summary>
        /// Moves each element of an array toward its goal at a constant speed, so all elements
        /// arrive after about the same duration.
        /// </summary>
        [Serializable]
        struct FloatTransition
        {
            public bool isTransitioning;
            public float transitionDuration;
            public float localTime;
            public float[] values;
            public float[] goalValues;
            public float[] velocities;

            /// <summary>
            /// Throws when an array is null or the lengths differ. The arrays are stored by
            /// reference, and each velocity is the distance divided by the duration.
            /// </summary>
            public void StartTransition(float[] values, float[] goalValues, float transitionDuration)
            {
                if (values is null || goalValues is null)
                {
                    throw new ArgumentNullException();
                }

                if (values.Length != goalValues.Length)
                {
                    throw new ArgumentException();
                }

                isTransitioning = true;
                localTime = 0f;
                this.values = values;
                this.goalValues = goalValues;
                velocities = new float[values.Length];
                for (var i = 0; i < values.Length; i++)
                {
                    velocities[i] = (this.goalValues[i] - this.values[i]) / transitionDuration;
                }
            }

            // Returns the transition as complete
            public bool Update(float dt)
            {
                // An idle transition reports false, so completion is reported only once.
                if (!isTransitioning)
                {
                    return false;
                }

                localTime += dt;

                bool completelyFinished = true;
                for (var i = 0; i < values.Length; i++)
                {
                    var velocity = velocities[i];
                    var direction = Math.Sign(velocity);
                    var remaining = Math.Abs(goalValues[i] - values[i]);
                    var step = Math.Abs(velocity * dt);
                    // The step is clamped to the remaining distance so no value overshoots. With
                    // value 0, goal -300, velocity -1200 and dt 0.1, the step is 120 and the value
                    // becomes -120. An element already at its goal has a step of 0 and counts as
                    // finished.
                    if (step >= remaining)
                    {
                        step = remaining;
                    }
                    else
                    {
                        completelyFinished = false;
                    }
                    values[i] += direction * step;
                }

                // Completes only when every element reached its goal in this same call.
                if (completelyFinished)
                {
                    isTransitioning = false;
                    return true;
                }
                return false;
            }
        }
    }
}
