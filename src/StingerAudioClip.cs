/*
 * Plays a short stinger over the music. PlayStinger ducks the music through the MusicContainer and
 * moves to the camera; Update waits 0.25 s before playing the clip, then once it stops restores
 * the music and optionally destroys itself.
 */
using UnityEngine;

public class StingerAudioClip : MonoBehaviour { 
	
	public AudioClip stinger;
	public MusicContainer musicContainer;
	AudioSource source;

	private float elapsedTime;
	
	public bool destroyOnFinish = false;
	
	
	void Update() {
		if(elapsedTime < 0.25f)
		{
			elapsedTime += Time.deltaTime;
			if(elapsedTime >= 0.25f && stinger != null && source != null)
			{
				source.clip = stinger;
				source.Play();	
			}
		}
		else if(!source.isPlaying)
		{
			if(musicContainer != null)
			{
				musicContainer.SetFade(0.25f, 1.0f);
			}
			if(destroyOnFinish)
			{
				GameObject.Destroy(this.gameObject);
			}
		}
	}
	
	public void PlayStinger() {
		elapsedTime = 0.0f;
		source = GetComponent <AudioSource>();
		transform.position = Camera.main.transform.position;
		if(musicContainer != null)
		{
			musicContainer.SetFade(0.25f, 0.0f);
		}
	}
}
