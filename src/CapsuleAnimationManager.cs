/*
 * Plays legacy Animation clips named after the CapsuleAnimState values, with or without a
 * crossfade, and plays sound effects. Update keeps animState in step with the Animation component,
 * so the state returns to None once a clip ends.
 */
using UnityEngine;

public class CapsuleAnimationManager : MonoBehaviour
{
	public enum CapsuleAnimState
	{
		None,
		CapFall,
		CapShake,
	}
	public GameObject capsule;
	
	public CapsuleAnimState animIdleState = CapsuleAnimState.CapFall;
	public CapsuleAnimState animState = CapsuleAnimState.CapFall;
	
	public float crossFadeTime;
	WrapMode nextWrapMode = WrapMode.Once;
	bool nextAnimCrossFade = true;
	
	public AudioSource animAudioSource;
	
	public void Awake()
	{
	}
	
	public void Update()
	{
		// Setting the state to None stops whatever is playing on the next frame.
		if(animation.isPlaying == true && animState == CapsuleAnimState.None)
		{
			animation.Stop();
		}
		else if(animation.isPlaying == false && animState != CapsuleAnimState.None)
		{
			// When a clip finishes, for example a Once clip, the state falls back to None.
			animState = CapsuleAnimState.None;
		}
	}
	
	public void PlayAnimation(CapsuleAnimState animationState, bool crossFade = true, WrapMode wrapMode = WrapMode.Once)
	{
		animState = animationState;
		nextAnimCrossFade = crossFade;
		nextWrapMode = wrapMode;
		PlayCharacterAnimation();
	}
	
	public void PlayAnimationSound(AudioClip clip)
	{
		// This uses the AudioSource on this GameObject, and plays only when sound effects are
		// enabled.
		if(audio != null && clip != null)
		{
			if(GameData.Instance.Prefs.IsSFXEnabled)
			{
				Debug.Log("Playing Audio " + clip.name);
				// The current sound is stopped first, so two clips never overlap on this source.
				if(audio.isPlaying == true)
				{
					audio.Stop();
				}
				audio.PlayOneShot(clip);
			}
		}
	}
	
	private void PlayCharacterAnimation()
	{
		if(animState == CapsuleAnimState.None)
		{
			return;
		}
		Debug.Log("Switching Animation to " + animState.ToString());
		if(nextAnimCrossFade)
		{
			// The clip name comes from the enum value's name, so the clips must be named exactly
			// CapFall and CapShake.
			animation.CrossFade(animState.ToString(), crossFadeTime, PlayMode.StopAll);
		}
		else
		{
			// Without a crossfade, the clip is queued and starts only after the current one ends.
			animation.PlayQueued(animState.ToString());
		}
		animation.wrapMode = nextWrapMode;
	}
}
