/*
 * Holds one queued animation request and switches the Animation component to it, returning to the
 * idle state after a clip ends. PlayAnimation only stores the request (state, crossfade, wrap
 * mode, interruptibility). Update, or an immediate request, then calls PlayCharacterAnimation to
 * make it current. After a switch the queued state equals the current one, which Update reads as
 * an empty queue and replaces with idle once the clip stops. A non-interruptible clip holds queued
 * requests back until it has finished.
 */
using UnityEngine;

public class AnimationManager : MonoBehaviour 
{
    /*
     * Main component for anim management
     * plays next anim selected from animation helper
     * when it's done and there's nothing else queued
     * it plays the idle
     */

    #region anim enums
    public enum LorvalorAnimState
    {
        None=0,
        Idle01,
        Idle02,
        Idle03,
        Walk,
        Pose,
        Yawn,
        Anxious,
        Sad,
        Cry,
        Happy01,
        Happy02,
        Dance,
        Talk01,
        Talk02,
        Sweep,
        Potion,
        Stopwatch,
        Azrael
    }
    #endregion

    #region public members
    /// <summary>
    /// Set to None to turn off the automatic return to idle.
    /// </summary>
    public LorvalorAnimState animIdleState = LorvalorAnimState.Idle01;
    public bool useMegaMorph;
    public LorvalorAnimState currAnimState = LorvalorAnimState.Idle01;
    public LorvalorAnimState nextAnimState;
	public float crossFadeTime;
    public float postHatchDelay = 100.0f; // amount of time to show hatching items
    public float timeSinceHatching = 0.0f;
    public AudioSource animAudioSource;

    public TutorialDialog tutorialDialog;
	#endregion
    #region private members
    private WrapMode nextWrapMode = WrapMode.Once;
    /// <summary>
    /// Not reset after a switch, so the automatic return to idle uses the crossfade setting from
    /// the last PlayAnimation call.
    /// </summary>
    private bool nextAnimCrossFade = true;
    /// <summary>
    /// Copied from nextAnimInterruptible on each switch. While false, Update's mid-clip switch is
    /// blocked.
    /// </summary>
    private bool currentAnimInterruptible = true;
    private bool nextAnimInterruptible = true;
    #endregion

    #region overrides
    // Update is called once per frame
    //------------------------------------------------------------------
    public void Update()
    {
        // detect force to idle
        
        if (animation != null && animation.isPlaying && currAnimState == LorvalorAnimState.None)
        {
            // Setting the current state to None stops whatever is playing.
            animation.Stop();
        }
        else if (animation != null && !animation.isPlaying && animIdleState != LorvalorAnimState.None)
        {
            // Queued equals current means nothing new was requested, so idle is queued instead.
            if (currAnimState == nextAnimState)
            {
                // it's to idle
                nextAnimState = animIdleState;
                nextAnimInterruptible = true;
            }
            if (tutorialDialog)
            {
                // The tutorial dialog is told about every clip that ends.
                tutorialDialog.ProcessDismiss(TutorialData.DismissType.animationFinished);
            }
            PlayCharacterAnimation();
        }
        else
        {
            // Switches mid-clip when the queued state is not the one playing and the current clip
            // allows interruption.
            if(animation != null && !animation.IsPlaying(nextAnimState.ToString()) && currentAnimInterruptible)
            {    
                PlayCharacterAnimation();
            }
        }
    }// end update
    #endregion

    
    public void Hatch() 
	{
	
	}// end Hatch

    public void DisableSelf()
    {
        animation.Stop();
        gameObject.SetActive(false);
    }

    public void RemoveSelf()
    {
        animation.Stop();
        Destroy(gameObject);
    }

    #region animation player logic
    //------------------------------------------------------------------
    public void PlayAnimation(LorvalorAnimState animationState, bool crossFade = true, 
        WrapMode wrapMode = WrapMode.Once, bool interruptible = true, bool playImmediate = false)
    {
        nextAnimState = animationState;
        nextAnimCrossFade = crossFade;
        nextWrapMode = wrapMode;
        nextAnimInterruptible = interruptible;

        // An immediate request obeys the same interruptibility rule. Otherwise it waits for
        // Update.
        if (playImmediate && animation != null && !animation.IsPlaying(nextAnimState.ToString()) && 
			currentAnimInterruptible)
        {
            PlayCharacterAnimation();
        }
    }// end PlayAnimation

    /// <summary>
    /// Plays a sound based on the active animation
    /// </summary>
    /// <param name="clip">Audio clip to play</param>
    public void PlayAnimationSound(AudioClip clip)
    {
        // Only play animation sound sometimes
        if ((int)UnityEngine.Random.Range(0, 5) > 0)
            return;

        // Uses the GameObject's audio component, not animAudioSource, and stays silent when the
        // SFX preference is off.
        if (audio != null && clip != null && GameData.Instance.Prefs.IsSFXEnabled)
        {
            Debug.Log("Playing Audio " + clip.name);

            // Stop any active audio
            if (audio.isPlaying)
                audio.Stop();

            // Play new audio
            audio.clip = clip;
            audio.loop = false;
            audio.Play();
        }
    }// end PlayAnimationSound

    /// <summary>
    /// Plays a forced sound based on the active animation (no random in it)
    /// </summary>
    /// <param name="clip">Audio clip to play</param>
    public void PlayForcedAnimationSound(AudioClip clip)
    {
        // Same as PlayAnimationSound but with no random skip.
        if (audio != null && clip != null && GameData.Instance.Prefs.IsSFXEnabled)
        {
            Debug.Log("Playing Audio " + clip.name);

            // Stop any active audio
            if (audio.isPlaying)
                audio.Stop();

            // Play new audio
            audio.clip = clip;
            audio.loop = false;
            audio.Play();
        }
    }// end PlayForcedAnimationSound

    // logic that setup the next animation on the character controller
    //------------------------------------------------------------------
    void PlayCharacterAnimation()
    {
        if (nextAnimState == LorvalorAnimState.None)
            return;
        
        Debug.Log("Switching Animation to " + nextAnimState.ToString());

        currAnimState = nextAnimState;
        currentAnimInterruptible = nextAnimInterruptible;
        // Keeps the queued state equal to the new current state, which Update uses to detect an
        // empty queue. When idle is None the queue is cleared instead.
        nextAnimState = (animIdleState == LorvalorAnimState.None) ? animIdleState : nextAnimState;
        nextAnimInterruptible = true;
        

        if(nextAnimCrossFade)
        {
            // StopAll fades out every other clip while the new one fades in.
            animation.CrossFade(currAnimState.ToString(), crossFadeTime, PlayMode.StopAll);
        }
        else
        {
            animation.Stop();
            animation.Play(currAnimState.ToString());
        }

        
        // Idle loops. Any other clip uses the requested wrap mode, Once by default, so it ends and
        // Update falls back to idle.
        animation.wrapMode = (currAnimState == animIdleState) ? WrapMode.Loop : nextWrapMode;
        
    }// end PlayCharAnim
    #endregion
}
