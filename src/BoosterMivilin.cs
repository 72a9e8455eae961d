/*
 * Plays its assigned clip through the game's shared audio player.
 */
using UnityEngine;

public class BoosterMivilin : MonoBehaviour {
	
	public AudioClip sound;
	
	public void PlaySound()
	{
	 	GameData.Instance.AudioClips.PlaySound(sound);
	}
}
