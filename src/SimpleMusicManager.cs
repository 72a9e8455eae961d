/*
 * Instantiates the music track prefab on start, enables its AudioSource only when music is turned
 * on in the preferences, and hands that source to this object's MusicContainer if there is one.
 */
using UnityEngine;

public class SimpleMusicManager : MonoBehaviour
{
	public GameObject musicTrack;
	
	private MusicContainer musicContainer;
	
	private void Start()
	{
		if (musicTrack != null)
		{
			GameObject obj = (GameObject)Instantiate(musicTrack);
			AudioSource source = obj.GetComponent<AudioSource>();
			source.enabled = GameData.Instance.Prefs.IsMusicEnabled;
			
			musicContainer = GetComponent<MusicContainer>();
			if(musicContainer != null)
			{
				musicContainer.source = source;
			}
		}
	}
	
	private void Update()
	{
		
	}
}
