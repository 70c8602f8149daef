// Stand-in of the engine's legacy Animation, AnimationClip, AnimationCurve and Animator (the engine
// is not available here): clips by name, play state, and a playing state's time advancing by
// deltaTime x speed each frame. A playing clip loops; each frame its localPosition curves are
// sampled onto the transforms they name, other curves are kept for their length only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys.OrderBy(k => k.time).ToArray();
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
        }

        /// <summary>
        /// Hermite interpolation between the keys with their tangents; the end values outside.
        /// </summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            for (int i = 0; i + 1 < m_Keys.Length; i++)
            {
                Keyframe a = m_Keys[i], b = m_Keys[i + 1];
                if (time <= b.time)
                {
                    float dt = b.time - a.time;
                    float s = (time - a.time) / dt;
                    float s2 = s * s, s3 = s2 * s;
                    return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt
                        + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
                }
            }
            return m_Keys[m_Keys.Length - 1].value;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
        }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<(string path, string property, AnimationCurve curve)> curves = new List<(string, string, AnimationCurve)>();

        /// <summary>
        /// The time of the last key of its curves.
        /// </summary>
        public float length
        {
            get { return curves.Select(c => c.curve.keys.Select(k => k.time).DefaultIfEmpty(0).Max()).DefaultIfEmpty(0).Max(); }
        }

        /// <summary>
        /// Unlike Unity, the type argument is ignored and a second curve for the same path and
        /// property is added beside the first instead of replacing it; a null curve is stored, not
        /// removed.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.Add((relativePath, propertyName, curve));
        }

        /// <summary>
        /// Sets the localPosition.x|y|z that the curves name, below go, to their values at the time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time)
        {
            // Only localPosition.x, y and z curves are applied; Unity samples every property the
            // clip animates.
            foreach (var (path, property, curve) in curves.Where(c => c.property.StartsWith("localPosition.")))
            {
                Transform target = path.Length == 0 ? go.transform : go.transform.Find(path);
                if (target != null)
                {
                    Vector3 position = target.localPosition;
                    position["xyz".IndexOf(property[property.Length - 1])] = curve.Evaluate(time);
                    target.localPosition = position;
                }
            }
        }
    }

    public sealed class AnimationState
    {
        internal bool playing;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1;
    }

    public sealed class Animation : Behaviour
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        [field: SerializeField] public AnimationClip clip { get; set; }

        [field: SerializeField] public bool playAutomatically { get; set; } = true;

        public bool isPlaying
        {
            get { return states.Any(s => s.playing); }
        }

        public AnimationState this[string name]
        {
            get { return states.FirstOrDefault(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            // A name already in use gets a second state, and the indexer finds the first one;
            // Unity replaces the clip of that name.
            states.Add(new AnimationState { name = newName, clip = clip });
        }

        public AnimationClip GetClip(string name)
        {
            return this[name]?.clip;
        }

        /// <summary>
        /// Plays the default clip and stops the others; a state already playing is not rewound.
        /// </summary>
        public bool Play()
        {
            AnimationState state = clip == null ? null : states.FirstOrDefault(s => s.clip == clip);
            if (state == null)
            {
                return false;
            }
            foreach (var other in states.Where(s => s != state))
            {
                other.playing = false;
            }
            if (!state.playing)
            {
                state.time = 0;
                state.playing = true;
            }
            return true;
        }

        public void Stop()
        {
            foreach (var state in states)
            {
                state.playing = false;
                state.time = 0;
            }
        }

        void Update()
        {
            foreach (var state in states.Where(s => s.playing))
            {
                state.time += Time.deltaTime * state.speed;
                float length = state.clip.length;
                // This stub has no wrap mode, so every playing clip loops, whereas Unity follows
                // the wrapMode that is set.
                state.clip.SampleAnimation(gameObject, length > 0 ? state.time % length : 0);
            }
        }
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public sealed class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode { get; set; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only runs the constructor; Unity also calls the new object's Awake.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}
