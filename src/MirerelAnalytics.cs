/*
 * Static analytics and device-information facade. Each public method checks Application.platform
 * and calls its underscore-prefixed private counterpart on every platform except the macOS and
 * Windows editors. In the editor most calls do nothing or return a fixed value. Events are sent as
 * BeginTrackEvent, then Add property calls, then EndTrackEvent. Each call forwards to a static
 * method on the plugin's Java activity class through JNI. This class keeps no event state, so the
 * plugin receives those calls exactly in the order they are made. The remaining queries read
 * fields of GameData.Instance or device identifiers.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class MirerelAnalytics {
  public static ServerUtil serverUtil = null;

  /// <summary>
  /// Progress of fetching server time; GetServerTimeRetrieveState returns the value held in
  /// GameData.Instance.
  /// </summary>
  public enum ServerTimeRetrieveState {
    ServerTimeRetrieveState_NoAttempt = 0,
    ServerTimeRetrieveState_InProgress = 1,
    ServerTimeRetrieveState_Complete_Fail = 2,
    ServerTimeRetrieveState_Complete_Success = 3
  };

  /// <summary>
  /// Three-valued answer; _ShouldTrackSwrveEvents only ever returns true or false, never unknown.
  /// </summary>
  public enum Trilean {
    Trilean_false = 0,
    Trilean_true = 1,
    Trilean_unknown = 2
  };

  /// <summary>
  /// Purchased item passed to the purchase-recording methods: a type, an ID and a quantity.
  /// </summary>
  public struct Item
  {
    public int                              type;
    public int                              ID;
    public int                              quantity;
  }

  /// <summary>
  /// Ignores appName and both tokens; it only writes an error-level log line.
  /// </summary>
  private static void _InitializeMirerelAnalytics(string appName,
                                                  string mixpanelAppToken = null,
                                                  string mixpanelPaidAppToken = null)
  {
    Debug.LogError("InitMirerelAnalytics Android - Do Nothing");
  }

  private static void _BeginTrackEvent(string eventName)
  {
    // Attaches the calling thread to the Java VM so the JNI call below works from any thread.
    AndroidJNI.AttachCurrentThread();
    // Looks up the Java class again on every call; the static Java method receives the event name.
    AndroidJavaClass mainActivity = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
    mainActivity.CallStatic("BeginTrackEvent", eventName);
  }
    
  /// <summary>
  /// Forwards one string property of the event that is currently open on the Java side.
  /// </summary>
  private static void _AddEventStringProperty(string key, string val)
  {
    AndroidJNI.AttachCurrentThread();
    AndroidJavaClass mainActivity = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
    mainActivity.CallStatic("AddEventString", key, val);
  }
    
  /// <summary>
  /// Forwards one int property of the event that is currently open on the Java side.
  /// </summary>
  private static void _AddEventIntProperty(string key, int val)
  {
    AndroidJNI.AttachCurrentThread();    
    AndroidJavaClass mainActivity = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
    mainActivity.CallStatic("AddEventInt", key, val);
  }

  /// <summary>
  /// Sends seven key and value pairs in a single JNI call instead of seven separate calls.
  /// </summary>
  private static void _AddEventIntProperties(string key1, int val1,
                                             string key2, int val2,
                                             string key3, int val3,
                                             string key4, int val4,
                                             string key5, int val5,
                                             string key6, int val6,
                                             string key7, int val7)
  {
    AndroidJNI.AttachCurrentThread();
    AndroidJavaClass mainActivity = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
    mainActivity.CallStatic("AddEventInts",
                            key1, val1,
                            key2, val2,
                            key3, val3,
                            key4, val4,
                            key5, val5,
                            key6, val6,
                            key7, val7);
  }

  /// <summary>
  /// Tells the Java side to close the event that BeginTrackEvent opened.
  /// </summary>
  private static void _EndTrackEvent()
  {
    AndroidJNI.AttachCurrentThread();
    AndroidJavaClass mainActivity = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
    mainActivity.CallStatic("EndTrackEvent");
  }
  
  /// <summary>
  /// Only writes an error-level log line; it records no session start.
  /// </summary>
  private static void _ApplicationEnteredForeground()
  {
    Debug.LogError("MirerelAnalytics AppEnterForeground - should we record a session start? NO!!!!");
  }
  
  /// <summary>
  /// Returns at once and ignores track.
  /// </summary>
  private static void _SetClientTrackEvents(bool track)
  {
    return;
  }

  /// <summary>
  /// Writes an error-level log line containing the level and sends nothing to the plugin.
  /// </summary>
  private static void _RecordSessionStart(int level, int premiumCurrency, int basicCurrency) 
  {
    Debug.LogError("Record Session Start=NOTDONE" + level);
    return;
  }

  /// <summary>
  /// The answer comes only from GameData.Instance.SwrveSender.
  /// </summary>
  private static Trilean _ShouldTrackSwrveEvents()
  {
  	if (GameData.Instance.SwrveSender)
	  	return Trilean.Trilean_true;
  	else
  		return Trilean.Trilean_false;
  }

  private static void _RecordSessionEnd(int level, int premiumCurrency, int basicCurrency)
  {
    Debug.LogError("Record Session End NOTDONE=" + level);
    return;
  }

  /// <summary>
  /// Writes an error-level log line with the product ID; none of the other receipt or price
  /// arguments are used.
  /// </summary>
  private static void _RecordInAppPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased,
                                           int level, int premiumCurrency, int basicCurrency,
                                           double iapPrice, string iapCurrency, string transactionReceipt,
                                           int receiptLength, int transactionTime, string location = null)
  {
    Debug.LogError("Record In App Purchase NOTDONE=" + productId);
    return;
  }
  
  /// <summary>
  /// Writes an error-level log line with the product ID and ignores everything else, including the
  /// purchased items.
  /// </summary>
  private static void _RecordSpecialOfferPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased,
                                                  string pcoCode,
                                                  int level, int premiumCurrency, int basicCurrency,
                                                  double iapPrice, string iapCurrency, string transactionReceipt,
                                                  int receiptLength, int transactionTime,
                                                  int purchasedItemCount, Item purchasedItems, string location = null)
  {
    Debug.LogError("Record Special Purchase Offer NOTDONE=" + productId);
    return;
  }

  /// <summary>
  /// Writes an error-level log line and returns.
  /// </summary>
  private static void _CheckPurchaseBacklog()
  {
    Debug.LogError("CheckPurchaseBacklog");
    return;
  }

  /// <summary>
  /// Logs item through its default struct ToString, which gives the type name rather than the field
  /// values.
  /// </summary>
  private static void _RecordItemPurchase(Item item,
                                          int premiumCost, int basicCost,
                                          int level, int premiumCurrency, int basicCurrency,
                                          string tpsCode = null, string location = null)
    {
        Debug.LogError("Record Item Purchase=" + item);
    return;
    }

  /// <summary>
  /// Logs a line; cheater is not stored, so _IsClientCheater cannot reflect it.
  /// </summary>
  private static void _SetClientAsCheater(bool cheater)
  {
    Debug.LogError("Set Client as Cheater");
    return;
  }
  /// <summary>
  /// Always returns false after logging.
  /// </summary>
  private static bool _IsClientCheater()
  {
    Debug.LogError("Is Client Cheater?");
    return false;
  }

  /// <summary>
  /// Always reports that server time retrieval has finished.
  /// </summary>
  private static bool _CheckServerTimeRetrievalFinished()
  {
    return true;
  }
  
  /// <summary>
  /// Offset value read from GameData.Instance; it is not computed here.
  /// </summary>
  private static Int32 _GetDeviceTimeOffsetFromServer()
  {
    return GameData.Instance.androidTimeOffsetFromServer;
  }
  
  private static ServerTimeRetrieveState _GetServerTimeRetrieveState()
  {
    return GameData.Instance.androidRetrieveState;
  }
  
  /// <summary>
  /// Reached only on iPhone; the result comes from SystemShell.
  /// </summary>
  private static string _GetSupportId()
  {
    return SystemShell.getDeviceID();
  }

  private static string _GetOpenUdid()
  {
    return SystemShell.getOpenUdid();
  }
  
  /// <summary>
  /// Does nothing; GameData.Instance.androidRetrieveState is not touched.
  /// </summary>
  private static void _ResetServerTimeRetrieveState()
  {
    return;
  }
  
  /// <summary>
  /// On devices this reaches only a log call; in the editor nothing happens.
  /// </summary>
  public static void InitializeMirerelAnalytics(string appName,
                                                string mixpanelAppToken = null,
                                                string mixpanelPaidAppToken = null)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _InitializeMirerelAnalytics(appName, mixpanelAppToken, mixpanelPaidAppToken);
      return;
    }
  }

  /// <summary>
  /// Unlike the other event methods, this one also logs in the editor, where the plugin is not
  /// called.
  /// </summary>
  public static void BeginTrackEvent(string eventName)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _BeginTrackEvent(eventName);
      return;
    } else {
      Debug.LogError("Android - Begin Track Event");
    }
  }
    
  /// <summary>
  /// A null value is replaced by an empty string before it crosses to Java.
  /// </summary>
  public static void AddEventStringProperty(string key, string val)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _AddEventStringProperty(key, (val != null) ? val : string.Empty);
      return;
    }
  }
    
  /// <summary>
  /// In the editor the property is dropped.
  /// </summary>
  public static void AddEventIntProperty(string key, int val)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _AddEventIntProperty(key, val);
      return;
    }
  }

  /// <summary>
  /// Forwards all seven pairs together; in the editor nothing is sent.
  /// </summary>
  public static void AddEventIntProperties(string key1, int val1, string key2, int val2, string key3, int val3,
                                           string key4, int val4, string key5, int val5, string key6, int val6, string key7, int val7)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _AddEventIntProperties(key1, val1, key2, val2, key3, val3, key4, val4, key5, val5, key6, val6, key7, val7);
      return;
    }
  }

  /// <summary>
  /// In the editor no event is closed on the plugin side.
  /// </summary>
  public static void EndTrackEvent()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _EndTrackEvent();
      return;
    }
  }
  
  /// <summary>
  /// On devices this only logs; in the editor it does nothing.
  /// </summary>
  public static void ApplicationEnteredForeground()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _ApplicationEnteredForeground();
      return;
    }
  }
  
  /// <summary>
  /// Has no effect on any platform, because the private call returns at once.
  /// </summary>
  public static void SetClientTrackEvents(bool track)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _SetClientTrackEvents(track);
      return;
    }
  }

  /// <summary>
  /// Both branches call _ShouldTrackSwrveEvents, so the editor gets the same answer as a device.
  /// </summary>
  public static Trilean ShouldTrackSwrveEvents()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return _ShouldTrackSwrveEvents();
    } else {
      return _ShouldTrackSwrveEvents();
    }
  }

  /// <summary>
  /// On devices this logs the level; in the editor nothing happens.
  /// </summary>
  public static void RecordSessionStart(int level, int premiumCurrency, int basicCurrency) 
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _RecordSessionStart(level, premiumCurrency, basicCurrency);
      return;
    }
  }

  /// <summary>
  /// On devices this logs the level; in the editor nothing happens.
  /// </summary>
  public static void RecordSessionEnd(int level, int premiumCurrency, int basicCurrency)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _RecordSessionEnd(level, premiumCurrency, basicCurrency);
      return;
    }
  }

  /// <summary>
  /// On devices this logs the product ID; in the editor nothing happens.
  /// </summary>
  public static void RecordInAppPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased,
                                         int level, int premiumCurrency, int basicCurrency,
                                         double iapPrice, string iapCurrency, string transactionReceipt,
                                         int receiptLength, int transactionTime, string location = null)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _RecordInAppPurchase(productId, premiumCurrencyPurchased, basicCurrencyPurchased,
                           level, premiumCurrency, basicCurrency,
                           iapPrice, iapCurrency, transactionReceipt,
                           receiptLength, transactionTime,
                           location);
      return;
    }
  }
  
  /// <summary>
  /// location has no default here, unlike in the private method, so callers must pass it.
  /// </summary>
  public static void RecordSpecialOfferPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased,
                                                string pcoCode,
                                                int level, int premiumCurrency, int basicCurrency,
                                                double iapPrice, string iapCurrency, string transactionReceipt,
                                                int receiptLength, int transactionTime,
                                                int purchasedItemCount, Item purchasedItems, string location)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _RecordSpecialOfferPurchase(productId, premiumCurrencyPurchased, basicCurrencyPurchased,
                                  pcoCode,
                                  level, premiumCurrency, basicCurrency,
                                  iapPrice, iapCurrency, transactionReceipt,
                                  receiptLength, transactionTime,
                                  purchasedItemCount, purchasedItems, location);
      return;
    }
  }

  /// <summary>
  /// On devices this logs; in the editor it does nothing.
  /// </summary>
  public static void CheckPurchaseBacklog()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _CheckPurchaseBacklog();
      return;
    }
  }

  /// <summary>
  /// On devices this logs the item; in the editor nothing happens.
  /// </summary>
  public static void RecordItemPurchase(Item item,
                                        int premiumCost, int basicCost,
                                        int level, int premiumCurrency, int basicCurrency,
                                        string tpsCode = null, string location = null)
    {
        if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
        {
      _RecordItemPurchase(item,
                premiumCost, basicCost,
                level, premiumCurrency, basicCurrency,
                tpsCode, location);
      return;
    }
  }

  /// <summary>
  /// The flag is never stored on any platform.
  /// </summary>
  public static void SetClientAsCheater(bool cheater)
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _SetClientAsCheater(cheater);
      return;
    }
  }

  /// <summary>
  /// Returns false on every platform.
  /// </summary>
  public static bool IsClientCheater()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return _IsClientCheater();
    }
    return false;
  }

  /// <summary>
  /// Returns true on every platform.
  /// </summary>
  public static bool CheckServerTimeRetrievalFinished()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return _CheckServerTimeRetrievalFinished();
    }
    return true;
  }
  
  /// <summary>
  /// The editor always gets an offset of 0.
  /// </summary>
  public static Int32 GetDeviceTimeOffsetFromServer()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return _GetDeviceTimeOffsetFromServer();
    }
    return 0;
  }
  
  /// <summary>
  /// The editor always gets Complete_Success, so code that waits on the state continues.
  /// </summary>
  public static ServerTimeRetrieveState GetServerTimeRetrieveState()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return _GetServerTimeRetrieveState();
    }
    return ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success;
  }
  
  /// <summary>
  /// iPhone asks SystemShell, other devices use SystemInfo.deviceUniqueIdentifier, and the editor
  /// gets a fixed string.
  /// </summary>
  public static string GetSupportId()
  {
    if (Application.platform == RuntimePlatform.IPhonePlayer) {
      return _GetSupportId();
    } 
    else if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return SystemInfo.deviceUniqueIdentifier;
    }
    return "0123456789";
  }

  /// <summary>
  /// Same three-way choice as GetSupportId, with SystemShell's OpenUdid call on iPhone.
  /// </summary>
  public static string GetOpenUdid()
  {
    if (Application.platform == RuntimePlatform.IPhonePlayer) {
      return _GetOpenUdid();
    } 
    else if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      return SystemInfo.deviceUniqueIdentifier;
    }
    return "0123456789";
  }

  /// <summary>
  /// Has no effect on any platform, because the private call returns at once.
  /// </summary>
  public static void ResetServerTimeRetrieveState()
  {
    if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
      _ResetServerTimeRetrieveState();
      return;
    }
  }
}
