/*
 * Maps a requested sound effect to a clip assigned in the Unity inspector and plays it once.
 * PlaySound(EAudioClips, int) picks the clip, then PlaySound(AudioClip) plays it at the main
 * camera, skipping null clips or when effects are off in player preferences.
 */
using UnityEngine;

public class AudioData : MonoBehaviour {

	/// <summary>
	/// A field left empty in the inspector plays nothing, because the playing method skips null
	/// clips.
	/// </summary>
	[SerializeField]
	public AudioClip ConfirmSound,
		CancelSound,
		ErrorSound,
		ButtonSound,
		ViewChangeSound,
		PurchasedCoins,
		PurchasedStars,
		SpendCoins,
		SpendStars,
		ObstacleFixedSound,
		Flower1Sound,
		Flower2Sound,
		Flower3Sound,
		LevelActivate,
		LevelAppear,
		LevelSelected,
		EpisodeComplete,
		BloomTime1;

	public void PlaySound(EAudioClips clip, int clipIndex = 0)
	{
		// Enum values without a case here play nothing.
		switch (clip) {
		case EAudioClips.Audio_Confirm:
			PlaySound (ConfirmSound);
			break;
		case EAudioClips.Audio_Cancel:
			PlaySound (CancelSound);
			break;
		case EAudioClips.Audio_Error:
			PlaySound (ErrorSound);
			break;
		case EAudioClips.Audio_Button:
			PlaySound (ButtonSound);
			break;
		case EAudioClips.Audio_ViewChange:
			PlaySound (ViewChangeSound);
			break;
		case EAudioClips.Audio_PurchaseCoins:
			PlaySound (PurchasedCoins);
			break;
		case EAudioClips.Audio_PurchaseStars:
			PlaySound (PurchasedStars);
			break;
		case EAudioClips.Audio_SpendCoins:
			PlaySound (SpendCoins);
			break;
		case EAudioClips.Audio_SpendStars:
			PlaySound (SpendStars);
			break;
		case EAudioClips.Audio_ObstacleFixedSound:
			PlaySound (ObstacleFixedSound);
			break;
		case EAudioClips.Audio_FlowerSound:
			// clipIndex picks one of three flower clips, so 0 gives Flower1Sound and 2 gives
			// Flower3Sound, while 3 or -1 plays nothing.
			switch (clipIndex) {
			case 0:
				PlaySound (Flower1Sound);
				break;
			case 1:
				PlaySound (Flower2Sound);
				break;
			case 2:
				PlaySound (Flower3Sound);
				break;
			}	
			break;
		case EAudioClips.Audio_LevelActivate:
			PlaySound (LevelActivate);
			break;
		case EAudioClips.Audio_LevelAppear:
			PlaySound (LevelAppear);
			break;
		case EAudioClips.Audio_LevelSelected:
			PlaySound (LevelSelected);
			break;
		case EAudioClips.Audio_EpisodeComplete:
			PlaySound (EpisodeComplete);
			break;
		case EAudioClips.Audio_BloomTime1:
			PlaySound (BloomTime1);
			break;
		}
	}

	void Awake()
	{
      
	}

	public void PlaySound (AudioClip clip)
	{
		if (clip != null && GameData.Instance.Prefs.IsSFXEnabled) 
		{
			// Needs a camera tagged MainCamera in the scene, since Camera.main is read without a
			// null check.
			AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
		}
	}
}
