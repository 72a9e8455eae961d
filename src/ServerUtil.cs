/*
 * Sends analytics events for sessions and purchases through UrlConnection requests, and tracks a
 * server-time state that callers poll. Each recorder copies its arguments into instance fields.
 * RecordInAppPurchase sends its query at once; the other recorders call
 * beginRetrieveServerTimestamp with an UploadType code. That method proceeds only for RecordIAP:
 * it saves the code in mReason and requests the server timestamp. GetTimestampSuccessCbSess then
 * computes the clock offset and switches on mReason to send a follow-up query. Because the fields
 * and the static connection are shared, a new record call overwrites values that a pending
 * callback reads later.
 */
using System;
using System.Text;
using UnityEngine;

public class ServerUtil
{
    /// <summary>
    /// Values run 0 to 5 in declared order, so SessionStart is 1, RecordIAP 3, RecordSpecialOffer 4
    /// and RecordItemPurchase 5; these are the codes passed to beginRetrieveServerTimestamp.
    /// </summary>
    public enum UploadType
    { 
        Nothing = 0,    
        SessionStart,
        SessionEnd,
        RecordIAP,
        RecordSpecialOffer,
        RecordItemPurchase
    };

    static UrlConnection IAPUrlConn;

    /// <summary>
    /// Progress of the latest timestamp or analytics request, polled through
    /// checkServerTimeRetrievalFinished and getServerTimeRetrieveState.
    /// </summary>
    private MirerelAnalytics.ServerTimeRetrieveState serverTimeRetrieveState_;
    /// <summary>
    /// Device Unix seconds minus server Unix seconds, set when a timestamp arrives; it stays 0
    /// until then.
    /// </summary>
    private int deviceTimeOffsetFromServer_;

    /// <summary>
    /// Set only by CreateTimestampQuery and read by the queries built in the timestamp callback, so
    /// those queries depend on a timestamp request having run first.
    /// </summary>
    private string mHooverBaseUrl;
    private string mAppName;
    private string mAppVersion;
    private string mDeviceId;
    private string mDeviceId2;
    private string mUdId;
    private string mVendorId;
    private string mCountry;
    private string mModel;
    private string mSalt;
    /// <summary>
    /// UploadType code of the pending timestamp request; the timestamp callback reads it to pick
    /// the follow-up query, and every callback logs it.
    /// </summary>
    private int mReason;
    /// <summary>
    /// Becomes true once a downloaded manifest has been passed to the Android plugin class.
    /// </summary>
    private bool mManifsetDownloaded;
    private int mLevel;
    private int mPremiumCurrency;
    private int mBasicCurrency;
    private int mBasicCost;
    private int mPremiumCost;
    private int mProductId;
    private int mPremiumCurrencyPurchased;
    private int mBasicCurrencyPurchased;
    private int mReceiptLength;
    private int mPurchasedItemCount;
    private string mProductName;
    /// <summary>
    /// Unix seconds held as a string; RecordInAppPurchase parses it with ToInt64 to derive a day
    /// count.
    /// </summary>
    private string mTransactionTime ;
    private string mTransactionReceipt;
    private string mIapCurrency;
    private string mLocation;
    private double mIapPrice;
    private string mPcoCode;
    private string mTpsCode;
    private MirerelAnalytics.Item mPurchasedItems;

    public ServerUtil()
    {
        serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_NoAttempt;
        deviceTimeOffsetFromServer_ = 0;      
        mManifsetDownloaded = false;
  
        mAppName = "kiwig";
        mAppVersion = "1.1.2";
        mDeviceId = SystemShell.getDeviceID();
        // Both device ID fields come from the same call, so the u and ou parameters carry the same
        // ID.
        mDeviceId2 = SystemShell.getDeviceID();
        mUdId = SystemShell.getOpenUdid();
        mVendorId = SystemShell.GetVendorIdentifier();
        mCountry = SystemShell.GetDeviceCountryCode();
        // mModel takes the vendor identifier, the same value as mVendorId, and is sent as the d
        // parameter.
        mModel = SystemShell.GetVendorIdentifier();
        
        // Joined into the sig strings built for the offer and item cases in the timestamp
        // callback.
        mSalt = "SaltString";


        Debug.Log("Init ServerUtil App=" + mAppName);
        Debug.Log("Version=" + mAppVersion);
        Debug.Log("DeviceId=" + mDeviceId);
        Debug.Log("DeviceId2=" + mDeviceId2);
        Debug.Log("udid=" + mUdId);
        Debug.Log("vendor=" + mVendorId);
        Debug.Log("country=" + mCountry);
        Debug.Log("SaltString=" + mSalt);

    }

    /// <summary>
    /// Static, so every instance and every request share it; each new request replaces it, and
    /// getUrlConnection returns the one created last.
    /// </summary>
    static UrlConnection getTimestampUrlConn = null;


    //
    // Get mixpanel manifest to pass to ANDROID mixpanel
    // 

    public void DownloadMixPanelManifest()
    {
        // Sends a fixed manifest string through the same plugin call that GetManifestSuccessCb
        // uses for a downloaded one.
        string sTestManifest = "{\"r\":100,\"e\":[\"BP\",\"CC\",\"FP\",\"GC\",\"GE\",\"GP\",\"LC\",\"LL\",\"LP\",\"LS\",\"OT\",\"SB\",\"SI\",\"SL\",\"SR\",\"SS\",\"T1\",\"T10\",\"T11\",\"T12\",\"T13\",\"T14\",\"T15\",\"T16\",\"T17\",\"T2\",\"T3\",\"T4\",\"T5\",\"T6\"]}";

        Debug.LogError("Init Manifest String=" + sTestManifest);

        // The thread is attached to the Java VM before the AndroidJavaClass is created so the
        // static Java call can run; this path works only on Android.
        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass activityClass = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        activityClass.CallStatic("MixpanelManifest", new object[] { sTestManifest });
    }
    
    //
    // Get Manifest Callbacks
    //

    public void GetManifestFailCb(object pUserData, UrlConnection u)
    {
        Debug.LogError("GetManifest CB Failed - use backup?");
        // Resets the state to NoAttempt, so checkServerTimeRetrievalFinished reports false after a
        // manifest failure.
        serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_NoAttempt;
    }

    public void GetManifestSuccessCb(object pUserData, byte[] pData, UrlConnection u)
    {

        Debug.LogError("GetManifest CB Entry");

        ServerUtil serverUtil = (ServerUtil)pUserData;
        // The body is decoded with the platform default encoding and passed on unchanged.
        string sManifestStr = System.Text.Encoding.Default.GetString(pData);

        Debug.LogError("GetManifest CB Success=" + sManifestStr );

        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass activityClass = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        activityClass.CallStatic("MixpanelManifest", new object[] { sManifestStr });
        // Set only after the Java call returns, so an exception thrown there leaves the flag
        // false.
        mManifsetDownloaded = true;
    }

    //
    //
    // MirerelAnalytics calls
    //
    //


    public void beginRecordSessionStart( int level, int premiumCurrency, int basicCurrency)
    { 
        
    }

    //
    // 
    //
    public void beginRecordSessionEnd(int level, int premiumCurrency, int basicCurrency)
    {
        Debug.LogError("serverUtil - recordsession End - NOT DONE!");
        return;

    }

    /// <summary>
    /// Copies the purchase values into the shared fields, then builds the iap query and sends it at
    /// once, without a server timestamp; its callbacks later set Complete_Success or Complete_Fail.
    /// </summary>
    public void RecordInAppPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased, int level, int premiumCurrency, int basicCurrency, double iapPrice, string iapCurrency, string transactionReceipt, int receiptLength, int transactionTime, string location = null)
    {

        Debug.LogError("*******");
        Debug.LogError("RECORD IAP - ENTER");
        Debug.Log("product=" + productId);
        Debug.Log("pCurrency=" + premiumCurrency);
        Debug.Log("iapPrice=" + iapPrice);
        Debug.LogError("******");
       
        mProductId = productId;
        mPremiumCurrencyPurchased = premiumCurrencyPurchased;
        mBasicCurrencyPurchased = basicCurrencyPurchased;
        mLevel = level;
        mPremiumCurrency = premiumCurrency; 
        mBasicCurrency = basicCurrency; 
        mIapPrice = iapPrice;
        mIapCurrency = iapCurrency;
        mLocation = location;
        mTransactionTime = "12345678";
        Debug.Log("TIME=" + mTransactionTime);
        
        mTransactionReceipt = "transactionid";
        if (mTransactionReceipt != null)
        {
            mReceiptLength = mTransactionReceipt.Length;
        }

        Debug.Log("RECEIPT=" + mTransactionReceipt);

        IAPInfo.Data iapJsonData = IAPInfo.getData(mProductId);
        mProductName = WWW.EscapeURL(iapJsonData.name);
        
        // Float holds integers exactly only up to 16,777,216, so larger time values are rounded
        // before the division.
        float fTransTimeFloat = System.Convert.ToInt64(mTransactionTime);
        // Whole days since the epoch: 12345678 / 86400 ≈ 142.89, and Floor gives 142.
        double dTransTimeDouble = System.Math.Floor(fTransTimeFloat / (24 * 3600));

        // i0 carries product ID, level, premium currency, time and day number separated by commas.
        // r0 carries the receipt, the literal text mProductName and the time. h is always 0.
        string finalUrlQueryStr = "http://analytics.example/hoover/iap.php?a=" + mAppName + "&v=" + mAppVersion + "&u=" + mDeviceId + "&ou=" + mDeviceId2 + "&d=" + mModel + "&c=" + mCountry + "&i0=" + mProductId + "," + mLevel + "," + mPremiumCurrency + "," + mTransactionTime + "," + dTransTimeDouble + "&r0=" + mTransactionReceipt + ",mProductName," + mTransactionTime + ",&h=0" ;

        Debug.Log("Record IAP Final Query=" + finalUrlQueryStr);

        getTimestampUrlConn = new UrlConnection();
       
        // Replaces the shared static connection and passes this instance as pUserData to the
        // analytics callbacks.
        bool resultStarted = getTimestampUrlConn.NewRequest(finalUrlQueryStr, this.GetAnalyticsSuccessCb, this.GetAnalyticsFailCb, this, 20);
        
        // Only the log differs here; when the start fails, serverTimeRetrieveState_ keeps its
        // earlier value.
        if (resultStarted)
        {
            Debug.LogError("Record IAP urlconn-success");
        }
        else
        {
            Debug.LogError("Record IAP urlconn-failure");
        }
      
   }


    /// <summary>
    /// Copies the offer details into the shared fields for the RecordSpecialOffer case of the
    /// timestamp callback to use.
    /// </summary>
    public void RecordSpecialOfferPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased, string pcoCode, int level, int premiumCurrency, int basicCurrency, double iapPrice, string iapCurrency, string transactionReceipt, int receiptLength, int transactionTime, int purchasedItemCount, MirerelAnalytics.Item purchasedItems, string location = null)
    { 
        Debug.LogError("serverUtil - record Special Offer");

        mProductId = productId;
        mPremiumCurrencyPurchased = premiumCurrencyPurchased;

        mPcoCode = pcoCode;
        mBasicCurrencyPurchased = basicCurrencyPurchased;
        mLevel = level;
        mPremiumCurrency = premiumCurrency; 
        mBasicCurrency = basicCurrency; 
        mIapPrice = iapPrice;
        mIapCurrency = iapCurrency;
        mTransactionReceipt = transactionReceipt;
        mReceiptLength = receiptLength;
        mPurchasedItemCount = purchasedItemCount;
        mPurchasedItems = purchasedItems;
        mLocation = location;

        // 4 is RecordSpecialOffer; beginRetrieveServerTimestamp proceeds only for RecordIAP, so
        // this call logs and returns without starting a request.
        beginRetrieveServerTimestamp(4);

    }


    /// <summary>
    /// Private; copies the item purchase into the shared fields and asks for a timestamp with code
    /// 5, which beginRetrieveServerTimestamp also turns away.
    /// </summary>
    void RecordItemPurchase(
        MirerelAnalytics.Item item, int premiumCost, int basicCost, int level, int premiumCurrency, int basicCurrency, string tpsCode=null, string location = null)
    { 
        
        Debug.LogError("serverUtil - record Item Purchase");

        mPurchasedItems = item;
        mPremiumCost = premiumCost;
        mBasicCost = basicCost;
        mLevel = level;
        mPremiumCurrency = premiumCurrency; 
        mBasicCurrency = basicCurrency;
        mTpsCode = tpsCode;
        mLocation = location;

        beginRetrieveServerTimestamp(5);
    }

    string CreateTimestampQuery(string hooverBaseUrl, string appName, string appVer)
    {
        // Stores the base URL so that the follow-up queries in GetTimestampSuccessCbSess use the
        // same host.
        mHooverBaseUrl = hooverBaseUrl;
        // The a parameter comes from mAppName and v from appVer, which
        // beginRetrieveServerTimestamp fills with GetAppId.
        string url = hooverBaseUrl + "/gettimestamp.php?a=" + mAppName + "&v=" + appVer;
        Debug.LogError("CreateTimestampQuery=" + url);

        return url;
    }

    //
    // Get Analytics callbacks
    // 
    public void GetAnalyticsSuccessCb(object pUserData, byte[] pData, UrlConnection u)
    {
        ServerUtil serverUtil = (ServerUtil)pUserData;

        // The reply is logged but not parsed, so any body delivered to this callback counts as
        // success.
        string jsonStr = System.Text.Encoding.Default.GetString(pData);


        Debug.LogError("Analytics CB Success=" + mReason + " Message=" + jsonStr);
        // Sets the final state for an analytics upload; it is not reset until the next timestamp
        // request.
        serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success;
       
    }

    //
    public void GetAnalyticsFailCb(object pUserData, UrlConnection u)
    {
        ServerUtil serverUtil = (ServerUtil)pUserData;
        Debug.LogError("Analytics CB Failure=" + mReason);
        // checkServerTimeRetrievalFinished treats Complete_Fail as finished, the same as success.
        serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail;
       
    }


    //
    // get timestamp from server callback
    //
    static int serverTime;
    static UrlConnection urlConn;

    public void GetTimestampSuccessCbSess(object pUserData, byte[] pData, UrlConnection u)
    {      

        // Clears only the local parameter; the static field that holds the connection is
        // unchanged.
        u = null;       

        // pUserData is the instance that started the request, so serverUtil and this are the same
        // object here.
        ServerUtil serverUtil = (ServerUtil)pUserData;          
       
        Debug.LogError("GetTimeStamp CB Success=" + mReason);

        // Accepts only 5 to 15 bytes, room for a decimal seconds count. Any other length sets
        // Complete_Fail and skips both the offset and the upload.
        if (pData.Length <= 4 || pData.Length > 15)
        {
            Debug.Log("CRAMHoover ERROR. Bad server timestamp");
            serverUtil.serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail;

            return;
        }
        string timeStampStr = System.Text.Encoding.Default.GetString(pData);
        // ToInt32 throws on non-digit text or values over 2,147,483,647, and that leaves the state
        // at InProgress.
        serverTime = System.Convert.ToInt32(timeStampStr);
        Debug.Log("CRAMHoover server timestamp: " + serverTime);

        // Device seconds since the Unix epoch. For example, a device at 1,000,000,100 and a server
        // at 1,000,000,000 give a stored offset of +100, so the device runs 100 seconds ahead.
        TimeSpan interval = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
        
        //
        // calculate timestamp difference specific to session login and save in device
        //
        serverUtil.deviceTimeOffsetFromServer_ = (int)interval.TotalSeconds - serverTime;

        Debug.Log("CRAMHoover local / server timestamp difference: " + serverUtil.deviceTimeOffsetFromServer_);

        string AnalyticsQueryStr;
        string sig;
        bool resultStarted;
        // Only SessionStart, RecordSpecialOffer and RecordItemPurchase send a follow-up query;
        // Nothing, SessionEnd and RecordIAP send none.
        switch (mReason)
        {
            case (int)ServerUtil.UploadType.Nothing: 
                Debug.Log("Timestamp done, do nothing else...");
                break;

            //
            // user start
            //
            case (int)ServerUtil.UploadType.SessionStart:
               
                // The ou value gets a literal m before the second device ID, unlike in the
                // purchase queries.
                AnalyticsQueryStr = mHooverBaseUrl + "/sess.php?a=" + mAppName + "&v=" + mAppVersion + "&u=" + mDeviceId + "&ou=m" + mDeviceId2 + "&d=" + mModel + "&c=" + mCountry;
                Debug.LogError("****************");
                Debug.LogError("Record Session Start  Query = " + AnalyticsQueryStr);
                Debug.LogError("****************");

                getTimestampUrlConn = new UrlConnection();

                // The new connection replaces the static one that delivered this timestamp, and
                // its callbacks set the final state later.
                resultStarted = getTimestampUrlConn.NewRequest(AnalyticsQueryStr, this.GetAnalyticsSuccessCb, this.GetAnalyticsFailCb, this, 20);
                
                if (resultStarted)
                {
                    Debug.LogError("Record START urlconn-success");
                    // InProgress is overwritten by the Complete_Success assignment after the
                    // switch, which runs whatever case was taken.
                    serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_InProgress;
                }
                else
                {
                    Debug.LogError("Record START urlconn-failure");
                }

             break;

            //
            // user pause
            //
            case (int)ServerUtil.UploadType.SessionEnd:
                break;

            //
            // Record IAP 
            //
            case (int)ServerUtil.UploadType.RecordIAP:
                break;
            //
            // Record Special Offer
            //
            case (int)ServerUtil.UploadType.RecordSpecialOffer:
              
                 // Holds only app, version, device, model and country parameters, the same as the
                 // item-purchase query.
                 AnalyticsQueryStr = mHooverBaseUrl + "/iap.php?a=" + mAppName + "&v=" + mAppVersion + "&u=" + mDeviceId + "&ou=" + mDeviceId2 + "&d=" + mModel + "&c=" + mCountry;
                sig = mAppName + mAppVersion + mSalt + mDeviceId + mModel;
                Debug.Log("Record Special Offer Query=" + AnalyticsQueryStr);

                getTimestampUrlConn = new UrlConnection();

                resultStarted = getTimestampUrlConn.NewRequest(AnalyticsQueryStr, this.GetAnalyticsSuccessCb, this.GetAnalyticsFailCb, this, 20);
                
                if (resultStarted)
                {
                    Debug.LogError("Record Special Offer urlconn-success");
                    serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_InProgress;
                }
                else
                {
                    Debug.LogError("Record Speical Offer urlconn-failure");
                }

                break;

            //
            // Record Item Purchase
            //
            case (int)ServerUtil.UploadType.RecordItemPurchase:

                AnalyticsQueryStr = mHooverBaseUrl + "/iap.php?a=" + mAppName + "&v=" + mAppVersion + "&u=" + mDeviceId + "&ou=" + mDeviceId2 + "&d=" + mModel + "&c=" + mCountry;
                sig = mAppName + mAppVersion + mSalt + mDeviceId + mModel;
                Debug.Log("Record Item Purchase Query=" + AnalyticsQueryStr);

                getTimestampUrlConn = new UrlConnection();

                resultStarted = getTimestampUrlConn.NewRequest(AnalyticsQueryStr, this.GetAnalyticsSuccessCb, this.GetAnalyticsFailCb, this, 20);
                
                if (resultStarted)
                {
                    Debug.LogError("Record Item Purchase urlconn-success");
                    serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_InProgress;
                }
                else
                {
                    Debug.LogError("Record Item Purchase urlconn-failure");
                }

                break;
        }

        // Runs after every case, so a parsed timestamp always ends here as Complete_Success, even
        // while an upload it started is still pending; that upload's callback sets the state again
        // when it finishes.
        serverUtil.serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success;

       
    }

    //
    //
    //
    public void GetTimestampFailCb(object pUserData, UrlConnection u)
    {
        ServerUtil serverUtil = (ServerUtil)pUserData;     
        Debug.LogError("GetTimeStamp CB Fail=" + mReason);
       
        // Uploads start only from the success callback, so a timestamp failure sends nothing
        // further.
        serverUtil.serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail;
    }

    //
    //  get timestamp call. On return, handles the upload of data. 
    //
    public void beginRetrieveServerTimestamp(int why)
    {
        Debug.LogError("beginRetrieveTimeStamp=" + why);

        // Only 3 (RecordIAP) passes this check. Every other code, including 1 and the 4 or 5 from
        // the purchase recorders, returns before mReason or the state changes.
        if (why != (int)ServerUtil.UploadType.RecordIAP)
        {
            Debug.LogError("Ignore TimeStamp calls when IAP is pending=" + why);
            return;
        }
       
        // Saved before the request so the callback can pick the upload; a later call overwrites
        // it, and the callback reads whatever value is current when it runs.
        mReason = why;

        // SystemShell.serverTimeUrlString becomes the base URL saved for later uploads, and the
        // app ID fills the v parameter.
        string url = CreateTimestampQuery(SystemShell.serverTimeUrlString, SystemShell.getAppName(), SystemShell.GetAppId());
      
        // Reset so that checkServerTimeRetrievalFinished returns false until a callback, or a
        // failed start below, sets a final state.
        serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_NoAttempt;

        Debug.Log("CRAMHoover error. Begin retrieve server time stamp " + url);

        getTimestampUrlConn = new UrlConnection();

        bool resultStarted = getTimestampUrlConn.NewRequest(url, this.GetTimestampSuccessCbSess, this.GetTimestampFailCb, this, 20);
       
        if (resultStarted)
        {
            Debug.LogError("urlconn-success");
            serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_InProgress;
        }
        else
        {
            Debug.LogError("urlconn-fail");
            // A request that fails to start goes straight to Complete_Fail without calling
            // GetTimestampFailCb.
            serverTimeRetrieveState_ = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail;
        }

    }

    /// <summary>
    /// True for either final state and false for NoAttempt or InProgress; read
    /// getServerTimeRetrieveState to tell success from failure.
    /// </summary>
    public bool checkServerTimeRetrievalFinished()
    {
        return ((serverTimeRetrieveState_ == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail) ||
                 (serverTimeRetrieveState_ == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success));
    }

    public int getDeviceTimeOffsetFromServer()
    {
        // Positive when the device is ahead, so device Unix seconds minus this value estimates
        // server time.
        return deviceTimeOffsetFromServer_;
    }

    public MirerelAnalytics.ServerTimeRetrieveState getServerTimeRetrieveState()
    {
        return serverTimeRetrieveState_;
    }

    public UrlConnection getUrlConnection()
    {
        // May be a timestamp or an analytics connection, whichever request was created last.
        return getTimestampUrlConn;
    }

}
