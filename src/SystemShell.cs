/*
 * Static device and app queries that branch on the running platform. On iPhone they call private
 * helpers. On Android they attach the thread to the Java VM and call static methods on a Java
 * plugin activity class. Every other platform gets null, false or a fixed literal. The device-ID
 * style getters skip the branch and read Unity's own identifier. Each getter is independent and
 * keeps no state, so no setup or call order is needed.
 */
using UnityEngine;
using System;

public class SystemShell {
	/// <summary>
	/// The iPhone-side helpers all return a fixed empty value here, so on iPhone the public getters
	/// yield null, false or 0.
	/// </summary>
	private static string _getDeviceLanguage() {
		return null;
	}
	private static string _getDeviceLocale() {
		return null;
	}
	private static string _getDeviceCountryCode() {
		return null;
	}
	private static bool _isIPad() {
		return false;
	}
	private static string _getVendorIdentifier() {
		return null;
	}
	private static string _getAppId() {
		return null;
	}
	private static string _getAppVersion() {
		return null;
	}
	private static int _getAppVersionIntValue() {
		return 0;
	}
	/// <summary>
	/// A fresh TextEditor takes the text, selects all of it and copies it, which puts the string on
	/// the system clipboard without any visible UI.
	/// </summary>
	private static void _copyToClipboard(string str) {
		TextEditor editor = new TextEditor();
		editor.ReplaceSelection(str);
		editor.SelectAll();
		editor.Copy();
	}

	public static string serverTimeUrlString = "http://server.example/hoover";
	public static string pushRegUrlString = "http://server.example/rdt.php?task=register";

	public static string GetDeviceLanguage() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) 
			return _getDeviceLanguage();
		else if ( Application.platform == RuntimePlatform.Android ) 
		{
			Debug.Log("Android GetDeviceLanguage");
			// Attaching first lets the JNI call below run even if the current thread was never
			// attached to the Java VM; each getter repeats it because any of them may be called
			// first.
			AndroidJNI.AttachCurrentThread();
			AndroidJavaClass jc = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
			String language =  jc.CallStatic<string>("getLanguage");
			Debug.Log("Language="+language);
			return language;
		}
		else
			return null;
	}

	public static string GetDeviceLocale() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) 
		{
			return _getDeviceLocale();
		}
		else if ( Application.platform == RuntimePlatform.Android ) 
		{
			Debug.Log("Android GetLocale");
			AndroidJNI.AttachCurrentThread();
			AndroidJavaClass jc = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
			String locale =  jc.CallStatic<string>("getLocaleID");
			Debug.Log("Locale"+locale);
			return locale;
		}
		else
			return null;
		return null;
	}

	public static string GetDeviceCountryCode() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) 
			return _getDeviceCountryCode();
		else if ( Application.platform == RuntimePlatform.Android )
		{
			Debug.Log("Android Getcountry-getLocaleID");
			AndroidJNI.AttachCurrentThread();
			AndroidJavaClass jc = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
			String countrycode =  jc.CallStatic<string>("getLocaleID");
			Debug.Log("Country"+countrycode);
			return countrycode;
		}
		else
			return null;
	}

	/// <summary>
	/// Platforms other than iPhone are never reported as iPad.
	/// </summary>
	public static bool IsIPad() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
			return _isIPad();
		}
		return false;
	}

	public static string GetVendorIdentifier() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) 
		{
			return _getVendorIdentifier();
		}
		else if ( Application.platform == RuntimePlatform.Android ) 
		{
			Debug.Log("Android GetVendorID");
			AndroidJNI.AttachCurrentThread();
			AndroidJavaClass jc = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
			String vendorid =  jc.CallStatic<string>("getProductID");
			Debug.Log("Vendor="+vendorid);
			return vendorid;
		}
		else
			return null;
		
	}

	public static string GetAppId() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
			return _getAppId();
		} else if ( Application.platform == RuntimePlatform.Android ) {
			return "SmurfsPuzzleG";
		} else {
			return "YOUR_APP_STORE_ID";
		}
	}

	public static string GetAppVersion() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
			return _getAppVersion();
		} else {
			return "1.1.2";
		}
	}

	public static int GetAppVersionIntValue() {
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
			return _getAppVersionIntValue();
		} else {
			return 1;
		}
	}
	public static string getAppName() {
		return "SmurfsPuzzleG";
	}
	/// <summary>
	/// getDeviceID, getSID and getCustomerServiceID all return Unity's deviceUniqueIdentifier, so
	/// they give the same value on one device.
	/// </summary>
	public static string getDeviceID() {
		return SystemInfo.deviceUniqueIdentifier;
	}
	public static string getSID() {
		return SystemInfo.deviceUniqueIdentifier;
	}
	/// <summary>
	/// Unlike the getters above, this has no platform branch and always makes the Android plugin
	/// call.
	/// </summary>
	public static string getOpenUdid() {
		Debug.Log("Android GetDeviceID");
		AndroidJNI.AttachCurrentThread();
		AndroidJavaClass jc = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
		String deviceid =  jc.CallStatic<string>("getDeviceID");
		Debug.Log("Device="+deviceid);
		return deviceid;
	}
	public static string getCustomerServiceID() {
		return SystemInfo.deviceUniqueIdentifier;
	}
	
	/// <summary>
	/// Copies only on iPhone or Android; on any other platform the call does nothing.
	/// </summary>
	public static void copyToClipboard(string str) {
		if ( ( Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android ) )
			_copyToClipboard(str);
	}
}
