// Stand-in of the engine's Input (the engine is not available here). The host's console commands
// (mouse, scroll, key) set the state; a button or key press counts as down for one frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        F1 = 282
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly bool[] held = new bool[5];
        static readonly bool[] heldBefore = new bool[5];
        static readonly bool[] down = new bool[5];
        static readonly bool[] up = new bool[5];
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static float pendingScroll;
        static float scroll;

        /// <summary>
        /// Whether the pointer is over UI (the command "ui on|off"); EventSystem reports it.
        /// </summary>
        internal static bool pointerOverUI;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// touchCount is always 0 and touches always an empty array in this stub, unlike Unity,
        /// which reports the touches on a touch screen.
        /// </summary>
        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static bool GetMouseButton(int button)
        {
            return held[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return up[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>
        /// "Mouse ScrollWheel" gives this frame's scroll; other axes are 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            // An axis name other than the scroll wheel gives 0 here, unlike Unity, which throws an
            // ArgumentException for a name that is not set up in the input settings.
            return axisName == "Mouse ScrollWheel" ? scroll : 0f;
        }

        internal static void SetMouse(Vector3 position, IEnumerable<int> buttons)
        {
            mousePosition = position;
            var set = buttons.ToArray();
            for (int i = 0; i < held.Length; i++)
            {
                held[i] = set.Contains(i);
            }
        }

        internal static void Scroll(float amount)
        {
            pendingScroll += amount;
        }

        internal static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static void BeginFrame()
        {
            for (int i = 0; i < held.Length; i++)
            {
                down[i] = held[i] && !heldBefore[i];
                up[i] = !held[i] && heldBefore[i];
                heldBefore[i] = held[i];
            }
            keysDown.Clear();
            keysDown.UnionWith(pressed);
            pressed.Clear();
            scroll = pendingScroll;
            pendingScroll = 0;
        }

        internal static void Reset()
        {
            SetMouse(Vector3.zero, Enumerable.Empty<int>());
            BeginFrame();
            BeginFrame();
            pointerOverUI = false;
        }
    }
}
