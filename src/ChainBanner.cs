/*
 * Shows combo phrases through the sprite's Animator and tracks them from request to end, so
 * IsFinished reports when the banner has finished. Requested lasts until the animator enters a
 * state tagged "playing"; Playing lasts until a state tagged "finished", or until the animator is
 * gone.
 */
using UnityEngine;

public class ChainBanner : MonoBehaviour
{
	public GameObject sprite;
	private Animator spriteAnimator;
	
	enum EBannerState
	{
		None,
		Requested,
		Playing,
	};
	
	private EBannerState bannerState = EBannerState.None;
	
	/// <summary>
	/// The trigger is chosen by the phrase's integer value, so phrases 0 to 6 map to Phrase0 to
	/// Phrase6, and a larger value throws.
	/// </summary>
	private string[]PhraseTriggers = new string[]{"Phrase0","Phrase1","Phrase2","Phrase3","Phrase4","Phrase5","Phrase6"};
	
	// Use this for initialization
	void Start ()
	{
		spriteAnimator = sprite.GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		switch(bannerState)
		{
		case EBannerState.Requested:
			if(spriteAnimator)
			{
				// Waiting for the tag keeps IsFinished false during the frames before the trigger
				// takes effect.
				if(spriteAnimator.GetCurrentAnimatorStateInfo(0).IsTag("playing"))
				{
					bannerState = EBannerState.Playing;
				}
			}
			else
			{
				bannerState = EBannerState.None;
			}
			break;
		case EBannerState.Playing:
			if(spriteAnimator == null || spriteAnimator.GetCurrentAnimatorStateInfo(0).IsTag("finished"))
			{
					bannerState = EBannerState.None;
			}
			break;
		default:
			break;
		}
	}
	
	public void PlayPhrase(EBannerPhrases phrase)
	{
		if(spriteAnimator)
		{
			// With no Animator, the request is ignored and the banner stays finished.
			spriteAnimator.SetTrigger(PhraseTriggers[(int)phrase]);
			bannerState = EBannerState.Requested;
		}
	}
	
	public bool IsFinished()
	{
		return bannerState == EBannerState.None;
	}
}
