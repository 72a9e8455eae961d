/*
 * Static save layer that collects named JSON fields into one object, writes it as a string through
 * MirerelSaveManager, and reads a loaded string back by field name. A save runs StartUnitySave,
 * then WriteJSONObject calls, then FinishUnitySave, which serializes the object, clears it and
 * passes the backup, hash-and-encrypt, compress and async flags on. A load runs StartUnityLoad,
 * which parses the stored string, then ReadJSONObject calls, then FinishUnityLoad. Both sessions
 * live in static fields, so the whole program has one save and one load in progress at a time.
 */
using System;
using UnityEngine;

public class UnitySaveManager {
	/// <summary>
	/// Holds the object being built between StartUnitySave and FinishUnitySave; it is null outside
	/// that window, which makes WriteJSONObject return false.
	/// </summary>
	private static JSONObject saveData = null;
	/// <summary>
	/// Holds the parsed load result between StartUnityLoad and FinishUnityLoad; ReadJSONObject
	/// returns null whenever it is null.
	/// </summary>
	private static JSONObject loadData = null;

  // wraps the native MirerelSaveManager class for setup
  // and directory access (for file io not crypto)
  private static bool _InitializeSaveManager() {
    MirerelSaveManager.Initialize();
    return true;
  }

  // serialize and save a JSON object string to a file
  // optionally generate a backup file, hash the json string,
  // encrypt the json string, and/or compress the json string
  // the actual save method is 'async' by default but this
  // can be turned off for directly immediate file saves
  private static bool _UnitySave(string jsonString,
                                 bool shouldBackup = false,
                                 bool shouldHashAndEncrypt = true,
                                 bool shouldCompress = true,
                                 bool async = true) {
    return MirerelSaveManager.Save(jsonString,
                                   shouldBackup,
                                   shouldHashAndEncrypt,
                                   shouldCompress,
                                   async);
  }

  // load the serialized jsonstring from a file,
  // also optionally load a backup file, and if the file is
  // encrypted/hashed then be sure to indicate during load
  private static string _UnityLoad(bool shouldBackup = false,
                                   bool shouldDecryptAndCheckHash = true) {
    // StartUnityLoad treats a null result here as a failed load.
    string returnString = MirerelSaveManager.Load(shouldBackup,
                                                  shouldDecryptAndCheckHash);
    return returnString;
  }
  public static bool InitializeSaveManager() {
    return _InitializeSaveManager();
  }
  public static bool StartUnitySave() {
    // Replaces any object left by an earlier unfinished save, dropping every field written to it.
    saveData = new JSONObject(JSONObject.Type.OBJECT); 
    if (saveData != null && saveData != null) {
      return true;
    }
    return false;
  }
  public static bool FinishUnitySave(bool shouldBackup = false,
                              			 bool shouldHashAndEncrypt = true,
                            				 bool shouldCompress = true,
                            				 bool async = true) {

    if (saveData == null)
      return false;

    string jsstr = saveData.ToString();

    // Cleared before the save call, so the session ends even when the save reports failure.
    saveData = null;

    return _UnitySave(jsstr, shouldBackup, shouldHashAndEncrypt, shouldCompress, async);
  }
	public static bool StartUnityLoad(bool shouldBackup = false,
		                                bool shouldDecryptAndCheckHash = true) {

  // Cleared first so that a failed load leaves no stale data for ReadJSONObject to return.
  loadData = null;
	string returnString = _UnityLoad(shouldBackup, shouldDecryptAndCheckHash);

	if (returnString == null)
		return false;

	loadData = new JSONObject(returnString);

	if (loadData == null)
		return false;

	return true;
	}
	public static bool FinishUnityLoad() {

		loadData = null;

	if (loadData == null)
			return true;

		return false;
	}
  public static bool WriteJSONObject(string name, JSONObject val)	
  {	
    if (saveData != null)
    {	
      saveData.AddField(name, val);	
      return true;	
    }	
    return false;	
  }	
  public static JSONObject ReadJSONObject(string name)	
  {	
    if (loadData != null)
    {	
      return loadData.GetField(name);	
    }	
    return null;	
  }
}
