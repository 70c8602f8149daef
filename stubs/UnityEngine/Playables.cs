// Stand-in of the engine's Playables for an animation clip (the engine is not available here): a
// graph and a clip playable with their play state and time. The graphs here are in Manual update
// mode: a playing clip's time advances when the graph is evaluated. Nothing is sampled onto objects.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }

    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public bool destroyed;
            public readonly List<Animations.AnimationClipPlayable> playables = new List<Animations.AnimationClipPlayable>();
        }

        internal Data data;

        public static PlayableGraph Create(string name)
        {
            return new PlayableGraph { data = new Data() };
        }

        public bool IsValid()
        {
            return data != null && !data.destroyed;
        }

        /// <summary>
        /// The mode is ignored in this stub, so every graph acts as Manual and time moves only in
        /// Evaluate; in Unity, GameTime and the other modes advance the graph by themselves.
        /// </summary>
        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
        }

        public void Play()
        {
        }

        public void Evaluate(float deltaTime)
        {
            foreach (var playable in data.playables)
            {
                if (playable.IsValid() && playable.GetPlayState() == PlayState.Playing)
                {
                    playable.SetTime(playable.GetTime() + deltaTime);
                }
            }
        }

        public void Destroy()
        {
            data.destroyed = true;
            foreach (var playable in data.playables)
            {
                playable.Destroy();
            }
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationPlayableOutput
    {
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            // The output is bound to nothing in this stub, so the graph, the clip and the Animator
            // are ignored and nothing is applied to the target, unlike Unity.
            return new AnimationPlayableOutput();
        }

        public void SetSourcePlayable(AnimationClipPlayable playable)
        {
        }
    }

    public struct AnimationClipPlayable
    {
        sealed class Data
        {
            public AnimationClip clip;
            public double time;
            public PlayState state = PlayState.Playing;
            public bool destroyed;
        }

        Data data;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            var playable = new AnimationClipPlayable { data = new Data { clip = clip } };
            graph.data.playables.Add(playable);
            return playable;
        }

        public bool IsValid()
        {
            return data != null && !data.destroyed;
        }

        public void Destroy()
        {
            data.destroyed = true;
        }

        public AnimationClip GetAnimationClip()
        {
            return data.clip;
        }

        public PlayState GetPlayState()
        {
            return data.state;
        }

        public void Play()
        {
            data.state = PlayState.Playing;
        }

        public void Pause()
        {
            data.state = PlayState.Paused;
        }

        public double GetTime()
        {
            return data.time;
        }

        public void SetTime(double value)
        {
            data.time = value;
        }
    }
}
