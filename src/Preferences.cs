/*
 * Keeps the sound, music and notification switches, and Save and Load round-trip them through JSON
 * under single-letter keys. The sound and music setters also set a toggled flag whenever a new
 * value differs from the current one, and nothing here clears those flags. Sync leaves the local
 * settings untouched.
 */
using System.Collections.Generic;
using UnityEngine;
public class Preferences {
	
	//	Dictionary Keys
	private const string SFXKey = "s";
	private const string MusicKey = "m";
	private const string NotificationKey = "n";

	//	Preferences
	private bool sfxEnabled = true;
	public bool sfxToggled = false;
	private bool musicEnabled = true;
	public bool musicToggled = false;
	private bool notificationsEnabled = true;
	public bool moveToMenu = false;
	
	//	===============================================================
	
	//	Serialization
	
	//	Save
	public JSONObject Save()
	{
		var node = new JSONObject(JSONObject.Type.OBJECT);
		
		//	Save SFX
		node.AddField("s", sfxEnabled);			//	Save SFX
		node.AddField("m", musicEnabled);		//	Save Music
		node.AddField("n", notificationsEnabled);
		
		
		return node;
	}
	
	//	Load
	public void Load(JSONObject node)
	{
		if(node != null)
		{
			//	Load SFX
			sfxEnabled = node.GetFieldBool("s");		//	Load SFX
			musicEnabled = node.GetFieldBool("m");		//	Load Music
			notificationsEnabled = node.GetFieldBool("n");
		}
	}
	
	//	Sync
	public void Sync(JSONObject node)
	{
		
	}
	
	//	===============================================================

	//	Get SFX Enabled
	public bool IsSFXEnabled
	{
		set
		{
			// Setting the same value leaves sfxToggled alone; a real change sets it, and it stays
			// set.
			if(sfxEnabled != value)
			{	sfxToggled = true;	}
			sfxEnabled = value;

			GameAnalytics GA = GameAnalytics.GetInstance();
		}
		get {	return sfxEnabled;	}
	}
	
	//	===============================================================
	//	Get Music Enabled
	public bool IsMusicEnabled
	{
		set
		{
			if(musicEnabled != value)
			{	musicToggled = true;	}
			musicEnabled = value;
	
			GameAnalytics GA = GameAnalytics.GetInstance();
		}
		get {	return musicEnabled;	}
	}

	//	===============================================================
	//	Get Notifications Enabled
	public bool NotificationsEnabled
	{
		set
		{
			GameAnalytics GA = GameAnalytics.GetInstance();

			notificationsEnabled = value;
		}
		get {	return notificationsEnabled;	}
	}

	//	===============================================================

	//	Unsupported Device
	public bool UnsupportedDevice
	{
		get
		{
			// Always false, so no device is ever reported as unsupported.
			return false;
		}
	}
}
