/*
 * Both classes react to mouse input and hold audio clips. Only OnMouseDown does anything, writing
 * a log line. AddAudioSrc always returns null, and the sounder methods return without effect.
 * AudioClipReference just carries one clip for other components.
 */
using UnityEngine;

public class AudioClipReference : MonoBehaviour
{
    public AudioClip clip;
}

public class AudioTrigger : MonoBehaviour
{
    public AudioClip blip;
    public AudioClip breath1;
    public AudioClip breath2;
    private AudioSource audSrc1, audSrc2, audSrc3;


	private void OnMouseDown () {
		Debug.Log ("Pressed!");
		
	}
    //------------------------------------------------------------------
    private void Awake()
	{
	
	}
    //------------------------------------------------------------------
    private AudioSource AddAudioSrc(AudioClip clip, bool loop, bool playAwake, float vol)
    {
        return null;
    }// end AddAudioSrc
    //------------------------------------------------------------------
    private void blipSounder()
	{
	}
    //------------------------------------------------------------------
    public void breath1Sounder()
	{
	}
    //------------------------------------------------------------------
    public void breath2Sounder()
	{
    }
}
