/*
 * Plays one AnimationClip on this GameObject's Animator through a PlayableGraph that the component
 * advances by hand. OnEnable makes sure an Animator exists and builds the graph, with its output
 * bound to that Animator and the clip playable as its source, and OnDisable destroys the graph.
 * Each frame, either FixedUpdate or Update runs, chosen by the animator's update mode. It rebuilds
 * the clip playable if the serialized clip has changed, then evaluates the graph by the matching
 * delta time. Play, Pause, ResetAnimation and Time all act on that clip playable.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace MireVio.Dev
{
	/// <summary>
	/// A quick playback class for AnimationClips. Currently, this does not support
	/// Humanoid or IK animators, only animations with a single clip.
	/// </summary>
	public class AnimationClipPlayback : MonoBehaviour
	{
		[SerializeField] AnimationClip clip;

		/// <summary>
		/// False when no clip playable exists, for example when the clip is null or the graph has
		/// been destroyed.
		/// </summary>
		public bool IsPlaying => clipPlayable.IsValid() && clipPlayable.GetPlayState() == PlayState.Playing;

		/// <summary>
		/// The setter rebuilds the playable at once, and while the graph is invalid it only stores
		/// the field.
		/// </summary>
		public AnimationClip Clip { get => clip; set { clip = value; CreateClipPlayable(); } }

		public float Time { get => (float)clipPlayable.GetTime(); set => clipPlayable.SetTime(value); }

		Animator animator;
		PlayableGraph graph;
		AnimationPlayableOutput animationOut;
		AnimationClipPlayable clipPlayable;

		#region Unity messages

		void OnEnable()
		{
			animator = GetComponent<Animator>();
			if (animator == null) animator = gameObject.AddComponent<Animator>();

			CreateGraph();
		}

		void OnDisable()
		{
			// Destroying the graph also destroys the playables and outputs it owns, so OnEnable
			// builds everything anew.
			if (graph.IsValid()) graph.Destroy();
		}

		void FixedUpdate()
		{
			// Only one of FixedUpdate or Update runs the rebuild check and advances the graph, chosen
			// by the animator's update mode.
			if (animator.updateMode == AnimatorUpdateMode.AnimatePhysics)
			{
				ManualPrepareFrame();
				graph.Evaluate(UnityEngine.Time.fixedDeltaTime);
			}
		}

		void Update()
		{
			AnimatorUpdateMode updateMode = animator.updateMode;
			if (updateMode == AnimatorUpdateMode.Normal || updateMode == AnimatorUpdateMode.UnscaledTime)
			{
				ManualPrepareFrame();
				graph.Evaluate(updateMode == AnimatorUpdateMode.UnscaledTime ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime);
			}
		}
		#endregion

		void CreateGraph()
		{
			graph = PlayableGraph.Create(name + "'s AnimationClipPlayback");
			// In manual mode graph time moves only through the Evaluate calls in FixedUpdate and
			// Update.
			graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);

			animationOut = AnimationPlayableOutput.Create(graph, "Animation Out", animator);

			CreateClipPlayable();

			graph.Play();
		}

		bool CreateClipPlayable()
		{
			// The old playable is destroyed first, so swapping clips leaves no unused playables in
			// the graph.
			if (clipPlayable.IsValid()) clipPlayable.Destroy();

			if (graph.IsValid() && clip != null)
			{
				clipPlayable = AnimationClipPlayable.Create(graph, clip);
				animationOut.SetSourcePlayable(clipPlayable);
				return true;
			}
			return false;
		}

		void ManualPrepareFrame()
		{
			// && binds tighter than ||, so a rebuild happens when the playable holds a different
			// clip or is missing while a clip is set. This catches clip edits that skip the
			// setter. Example: the clip is set to null in the inspector, the rebuild destroys the
			// playable, and on the next frame both tests are false.
			if (clipPlayable.IsValid() && clipPlayable.GetAnimationClip() != clip || !clipPlayable.IsValid() && clip != null) Clip = clip;
		}

		public void Pause()
        {
			clipPlayable.Pause();
        }

		public void Play()
        {
			clipPlayable.Play();
        }

		public void ResetAnimation()
        {
			clipPlayable.Pause();
			// Pausing before rewinding leaves the clip stopped at zero until Play is called.
			clipPlayable.SetTime(0);
        }
	}
}
