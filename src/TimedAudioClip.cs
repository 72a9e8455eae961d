/*
 * Counts delayTime down each frame; at zero it plays clip at the main camera if sound effects are
 * on, then hands the object to pool or destroys it.
 */
using UnityEngine;

/*
 * TimedAudioClip plays audio at a specified time.
 */
public class TimedAudioClip : MonoBehaviour
{
	// public fields
	public float delayTime;
	public AudioClip clip;
	public ObjectPool pool;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		delayTime -= Time.deltaTime;
		if(delayTime <= 0)
		{
			if(clip != null && GameData.Instance.Prefs.IsSFXEnabled)
			{
				AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
			}
			if ( pool != null )
			{
				pool.Store(gameObject);
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}
}
