/*
 * Manages animation for one loaded model. Awake finds the first Animation and SkinnedMeshRenderer
 * among the children. SetupAnimations stores the clip names, records each bone's starting local
 * pose, and plays the first name. PlayAnimation sends the request to the other window through IPC
 * when the scene is 2D and skipIPC is false. It then plays the clip, or for "None" stops playback
 * and puts the recorded pose back. RecordSkeleton must run before StopAndResetAnimation, because
 * the reset reads the recorded pose for each bone.
 */
using MireVio.DualMonitorApplication;
using UnityEngine;

public class MV_AnimationManager : MonoBehaviour
{
    [Tooltip("An array containing all of the names of the animations for the current 3D model asset.\n\nThis is guaranteed to never be null.")]
    public string[] animationNames = new string[0];
    public Animation animComponent = null;
    public SkinnedMeshRenderer skinnedMeshRenderer = null;
    public Transform[] bones = new Transform[0];

    /// <summary>
    /// Kept in step with bones, so entry i holds bones[i]'s starting pose; both arrays are filled
    /// together by RecordSkeleton.
    /// </summary>
    public Vector3[] initialLocalPositions;
    public Quaternion[] initialLocalRotations;
    /// <summary>
    /// Called for every instance of MV_AnimationManager any time a new animation
    /// is played.
    /// </summary>
    public static event StaticAnimationPlayCallback onAnyPlayAnimation;
    /// <summary>
    /// Callback for when an animation has been played. Returns the name of the
    /// animation that was played.
    /// </summary>
    public event AnimationPlayCallback onPlayAnimation;
    public bool HasAnimations => this.animationNames.Length > 0;
    /// <summary>
    /// This is false after StopAndResetAnimation, because that method clears the clip.
    /// </summary>
    public bool IsPlaying => this.animComponent != null
        && this.animComponent.clip != null
        && this.animComponent.isPlaying;

    void Awake()
    {
        this.animComponent = this.gameObject.GetComponentInChildren<Animation>();
        this.skinnedMeshRenderer = this.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
    }

    /// <summary>
    /// Returns true only when there is at least one name and an Animation component was found. The
    /// first clip is played with skipIPC true, so setup itself sends no IPC message.
    /// </summary>
    public bool SetupAnimations(string[] animationNames)
    {
        if (animationNames == null)
            this.animationNames = new string[0];
        else
            this.animationNames = animationNames;

        if (this.animationNames.Length > 0 && this.animComponent != null)
        {
            // Without a skinned mesh no pose is recorded, so bones keeps its earlier value and a
            // reset may only stop the clip.
            if (this.skinnedMeshRenderer != null)
            {
                RecordSkeleton();
            }
            
            animComponent.playAutomatically = true;
            PlayAnimation(this.animationNames[0], true);
            return true;
        }
        else
            return false;
    }

    public void RecordSkeleton()
    {
        // Record initial state
        this.bones = this.skinnedMeshRenderer.bones;
        // For a renderer with 3 bones, both arrays get length 3.
        this.initialLocalPositions = new Vector3[this.bones.Length];
        this.initialLocalRotations = new Quaternion[this.bones.Length];

        for (int i = 0; i < this.bones.Length; i++)
        {
            this.initialLocalPositions[i] = this.bones[i].localPosition;
            this.initialLocalRotations[i] = this.bones[i].localRotation;
        }
    }


    /// <summary>
    /// Expects animComponent to be set. PlayAnimation checks this before calling here.
    /// </summary>
    public void StopAndResetAnimation()
    {
        this.animComponent.Stop();
        this.animComponent.clip = null;

        // Reset to initial pose
        for (int i = 0; i < this.bones.Length; i++)
        {
            this.bones[i].localPosition = this.initialLocalPositions[i];
            this.bones[i].localRotation = this.initialLocalRotations[i];
        }
    }

    public void PlayAnimation(string animName, bool skipIPC)
    {
        if (this.animComponent == null)
        {
            Debug.Log("Tried to play animation " + animName + " but no animation component found");
            return;
        }

        var dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(this.gameObject.scene);

        // The message is sent before the name is checked, so "None" and unknown names are
        // forwarded too.
        if (dma.Is2D && !skipIPC) {
            var message = new MV_LoadModel.MessagePlayAnimation() { animName = animName };
            dma.ipc.SendData(message.SerializeWrapped());
        }

        // "None" means stop. Returning here skips both events below.
        if (animName == "None")
        {
            this.StopAndResetAnimation();
            return;
        }

        var result = this.animComponent.GetClip(animName);
        if (result != null)
        {
            Debug.Log("Playing animation " + animName + " on " + dma.display.ToString() + ".");
            this.animComponent.clip = result;
            this.animComponent.Play();
        }
        else
        {
            Debug.LogWarning("Couldn't find anim " + animName);
        }

        // Both events fire even when GetClip found no clip, passing the name that was asked for.
        this.onPlayAnimation?.Invoke(animName);
        onAnyPlayAnimation?.Invoke(this, animName);
    }
}
