/*
 * Snapshots Unity mouse, touch, screen and timing input into an object JsonUtility can serialize,
 * so input can be sent to another process and read back there. GetCurrentFrame builds at most one
 * local snapshot per Unity frame. Received snapshots are queued with AddFrame, read with
 * GetPendingFrames and dropped only by Clear. The instance accessors mirror Unity's Input calls.
 * Because _unityTouches is left out of serialization, touch position and phase travel in
 * serializableTouches, filled before serialization and copied back after deserialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MireVio.ModelViewer
{
    [System.Serializable]
    public class WELRONORNetworkInput : ISerializationCallbackReceiver
    {
        private static Queue<WELRONORNetworkInput> frames = new Queue<WELRONORNetworkInput>();
        private static bool wasOverUILast = false;
        private static int lastLocalFrameNumber;
        private static WELRONORNetworkInput localFrame;
        public static void AddFrame(WELRONORNetworkInput frameData)
        {
            frames.Enqueue(frameData);
        }

        /// <summary>
        /// Enumerating does not remove frames, and adding one while the enumeration runs makes the
        /// Queue enumerator throw. wasOverUILast takes each frame's isOverPanel only after the
        /// caller moves past that frame.
        /// </summary>
        public static IEnumerable<WELRONORNetworkInput> GetPendingFrames()
        {
            foreach (var frame in frames)
            {
                yield return frame;
                wasOverUILast = frame.isOverPanel;
            }
        }

        public static void Clear()
        {
            frames.Clear();
        }

        /// <summary>
        /// The first call in a Unity frame decides isCursorOverUI for that frame; later calls in
        /// the same frame return the same object whatever they pass.
        /// </summary>
        public static WELRONORNetworkInput GetCurrentFrame(bool isCursorOverUI)
        {
            if (lastLocalFrameNumber != Time.frameCount)
            {
                lastLocalFrameNumber = Time.frameCount;
                localFrame = CreateFromCurrentFrame(isCursorOverUI);
            }
            return localFrame;
        }

        public Vector3 mousePosition
        {
            get
            {
                return _mousePosition;
            }

        }

        public int touchCount
        {
            get
            {
                return _touchCount;
            }
        }

        /// <summary>
        /// Indexed by Unity mouse button number, 0 to 4.
        /// </summary>
        public bool[] _mouseButton = new bool[5];
        public bool[] _mouseButtonDown = new bool[5];
        public bool[] _mouseButtonUp = new bool[5];
        public Vector3 _mousePosition;
        public float _mouseScrollChange;
        public int _touchCount;
        [field: System.NonSerialized]
        public Touch[] _unityTouches = new Touch[5];
        public SerializableTouch[] serializableTouches = new SerializableTouch[5];
        /// <summary>
        /// Defaults until CreateFromCurrentFrame or SetAll store the real screen size.
        /// </summary>
        public int screenWidth = 1920;
        public int screenHeight = 1080;
        public float deltaTime;
        public bool isOverPanel;

        [System.Serializable]
        public class SerializableTouch
        {
            public Vector2 position;
            public TouchPhase phase;
        }

        private WELRONORNetworkInput()
        {

        }
        
        /// <summary>
        /// The arrays are stored by reference, so later changes by the caller show in this
        /// snapshot. serializableTouches stays unfilled until OnBeforeSerialize runs, which
        /// JsonUtility calls when serializing.
        /// </summary>
        public WELRONORNetworkInput(
            Vector3 mousePosition,
            bool[] mouseButton, 
            bool[] mouseButtonDown, 
            bool[] mouseButtonUp,
            float mouseScrollChange,
            int touchCount,
            Touch[] touches,
            int screenWidth,
            int screenHeight,
            float deltaTime,
            bool isOverPanel)
        {
            _mousePosition = mousePosition;
            _mouseButton = mouseButton;
            _mouseButtonDown = mouseButtonDown;
            _mouseButtonUp = mouseButtonUp;
            _mouseScrollChange = mouseScrollChange;
            _touchCount = touchCount;
            _unityTouches = touches;
            this.screenWidth = screenWidth;
            this.screenHeight = screenHeight;
            this.deltaTime = deltaTime;
            this.isOverPanel = isOverPanel;
        }

        /// <summary>
        /// Copies the first _touchCount touches, at most the five that serializableTouches holds.
        /// This requires _unityTouches to hold that many entries.
        /// </summary>
        public void OnBeforeSerialize()
        {
            for (int i = 0; i < _touchCount && i < serializableTouches.Length; i++)
            {
                if (serializableTouches[i] == null)
                {
                    serializableTouches[i] = new SerializableTouch();
                }
                serializableTouches[i].position = _unityTouches[i].position;
                serializableTouches[i].phase = _unityTouches[i].phase;
            }
        }

        /// <summary>
        /// Restores only position and phase into the existing Touch entries; every other Touch
        /// field keeps its value. A _touchCount above five still restores only five entries.
        /// </summary>
        public void OnAfterDeserialize()
        {
            for (int i = 0; i < _touchCount && i < serializableTouches.Length; i++)
            {
                _unityTouches[i].position = serializableTouches[i].position;
                _unityTouches[i].phase = serializableTouches[i].phase;
            }
        }

        public static WELRONORNetworkInput CreateFromCurrentFrame(bool isCursorOverUI)
        {
            WELRONORNetworkInput dto = new();
            // Over UI the snapshot keeps position, held buttons, releases and touches, but leaves
            // presses and scroll at false and zero, so a click or scroll that starts over UI is
            // not passed on.
            if(isCursorOverUI == false)
            {
                dto._mousePosition = Input.mousePosition;
                dto._touchCount = Input.touchCount;
                dto._mouseScrollChange = Input.GetAxis("Mouse ScrollWheel");
                for (int i = 0; i < 5; i++)
                {
                    dto._mouseButton[i] = Input.GetMouseButton(i);
                    dto._mouseButtonDown[i] = Input.GetMouseButtonDown(i);
                    dto._mouseButtonUp[i] = Input.GetMouseButtonUp(i);

                }
                dto._touchCount = Input.touchCount;
                dto._unityTouches = Input.touches;
            }
            else
            {
                dto._mousePosition = Input.mousePosition;
                dto._touchCount = Input.touchCount;
                for (int i = 0; i < 5; i++)
                {
                    dto._mouseButton[i] = Input.GetMouseButton(i);
                    dto._mouseButtonUp[i] = Input.GetMouseButtonUp(i);

                }
                dto._touchCount = Input.touchCount;
                dto._unityTouches = Input.touches;
            }
            
            dto.screenWidth = Screen.width;
            dto.screenHeight = Screen.height;
            dto.deltaTime = Time.deltaTime;
            dto.isOverPanel = isCursorOverUI;
            // Fills serializableTouches now, so the new snapshot can be serialized right away.
            dto.OnBeforeSerialize();
            return dto;
        }

        /// <summary>
        /// Throws IndexOutOfRangeException for buttons outside 0 to 4.
        /// </summary>
        public bool GetMouseButton(int button)
        {
            return _mouseButton[button];
        }

        public bool GetMouseButtonDown(int button)
        {
            return _mouseButtonDown[button];
        }

        public bool GetMouseButtonUp(int button)
        {
            return _mouseButtonUp[button];
        }

        /// <summary>
        /// axisName is ignored, so every axis reads as the scroll change.
        /// </summary>
        public float GetAxis(string axisName)
        {
            return _mouseScrollChange;
        }

        /// <summary>
        /// After deserialization only the touch's position and phase are filled in.
        /// </summary>
        public Touch GetTouch(int touch)
        {
            return _unityTouches[touch];
        }

        /// <summary>
        /// Works like the constructor but leaves deltaTime and isOverPanel unchanged, then
        /// refreshes serializableTouches.
        /// </summary>
        public void SetAll(
            Vector3 mousePosition,
            bool[] mouseButton,
            bool[] mouseButtonDown,
            bool[] mouseButtonUp,
            float mouseScrollChange,
            int touchCount,
            Touch[] touches,
            int screenWidth,
            int screenHeight
            )
        {
            _mousePosition = mousePosition;
            _mouseButton = mouseButton;
            _mouseButtonDown = mouseButtonDown;
            _mouseButtonUp = mouseButtonUp;
            _mouseScrollChange = mouseScrollChange;
            _touchCount = touchCount;
            _unityTouches = touches;
            this.screenWidth = screenWidth;
            this.screenHeight = screenHeight;
            OnBeforeSerialize();
        }

        /// <summary>
        /// Serializes this snapshot to JSON, then wraps that string as the data of a message typed
        /// "WELRONORNetworkInput" and serializes again. The inner JSON therefore arrives as an
        /// escaped string field.
        /// </summary>
        public string AsMessageObjectString()
        {
            MV_LoadModel.MessageObject messageObject = new MV_LoadModel.MessageObject()
            {
                type = "WELRONORNetworkInput",
                data = JsonUtility.ToJson(this),
            };
            return JsonUtility.ToJson(messageObject);
        }
    }
}
