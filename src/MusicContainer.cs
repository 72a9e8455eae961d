/*
 * Fades the assigned AudioSource linearly from its current volume to a target, once SetFade starts
 * a fade.
 */
using UnityEngine;

public class MusicContainer : MonoBehaviour {

	public AudioSource source;

	private float currentVolume = 1.0f;
	private float startVolume = 1.0f;
	private float targetVolume = 1.0f;
	/// <summary>
	/// elapsedTime starts equal to totalTime, so no fade runs until SetFade. Example: from 1.0,
	/// SetFade(2, 0) gives volume 0.5 after one second.
	/// </summary>
	private float elapsedTime = 1.0f;
	private float totalTime = 1.0f;
	
	private void Update()
	{
		if (elapsedTime < totalTime)
		{
			elapsedTime += Time.deltaTime;
			if (elapsedTime > totalTime)
			{
				elapsedTime = totalTime;
			}
			
			float percent = (totalTime == 0 ? 1.0f : elapsedTime/totalTime);
			
			currentVolume = (targetVolume - startVolume) * percent + startVolume;
			source.volume = currentVolume;
		}
	}
	
	public void SetFade(float time, float tVolume)
    {
        startVolume = currentVolume;
        targetVolume = tVolume;
        elapsedTime = 0.0f;
        totalTime = time;
        if (time == 0)
        {
            currentVolume = tVolume;
            source.volume = currentVolume;
        }
    }
}
