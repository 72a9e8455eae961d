/*
 * Keeps a static table of content-pack records built from IAPInfo and routes purchase, refresh,
 * restore and status queries to a branch chosen by Application.platform. InitIAPUnity or
 * RefreshAllDlc must run first, because they allocate dlcInfos, which GetDLCInfo, UpdateDLCInfos
 * and HasDLCInfoDownloaded index directly. On iPhone each public call forwards to a private
 * underscore method of the same name, and these return fixed defaults. On Android, purchases go to
 * a Java class through AndroidJavaClass, and product data comes from IAPInfo and GameData.
 * Purchase state lives in static fields shared with callers: IAPPending, IAPPendingTime,
 * lastExpId, restoringPurchases and statusCallback.
 */
using UnityEngine;

/// <summary>
/// This script wraps unity calls to different AppleCalls and keeps track of
/// downloaded dlc info
/// </summary>
public class IAPUnityShell
{
    /// <summary>
    /// Status codes reported by GetIAPStats, which the native side returns as ints, so the declared
    /// order fixes each value: None is 0, and Count is one past the last real state.
    /// </summary>
    public enum EIAPStats
    {
        IAPStats_None = 0,
        IAPStats_Started,
        IAPStats_Success,
        IAPStats_Failed,
        IAPStats_Timeout,
        IAPStats_UserCancelled,
        IAPStats_UnableToValidateReceipt,
        IAPStats_InvalidReceipt,
        IAPStats_Count
    }

    /// <summary>
    /// Signature for listeners added through PurchaseDlc; each one receives a success flag.
    /// </summary>
    public delegate void IAPStatusCallback(bool successful);

    /// <summary>
    /// Set true by PurchaseDlc and RestoreTransactions; nothing in this class sets it back to
    /// false.
    /// </summary>
    public static bool IAPPending = false;
    /// <summary>
    /// Reset to zero when a purchase starts; this class never advances it.
    /// </summary>
    public static float IAPPendingTime = 0.0f;

    /// <summary>
    /// One content pack's product details plus whether its ownership was confirmed. It is stored by
    /// value in dlcInfos, so updates must be written to the array element, not to a local copy.
    /// </summary>
    public struct SDLCInfo
    {
        public int expId;
        public string productId;
        public string name;
        public string desc;
        public string price;
        public double unformattedPrice;
        public string currencyCode;
        public bool downloaded;
        public int packQuantity;


		  /// <summary>
		  /// Copies a product record from IAPInfo, keeping only the first packQuantity entry, so
		  /// that array needs at least one element; the pack starts as not downloaded.
		  /// </summary>
		  public SDLCInfo(IAPInfo.Data data)
        {
            expId = data.expId;
            productId = data.productId;
            name = data.name;
            desc = data.desc;
            price = data.price;
            packQuantity = data.packQuantity[0];
            unformattedPrice = data.unformattedPrice;
            currencyCode = data.currencyCode;
            downloaded = false;
        }
    }
    /// <summary>
    /// Indexed by position in IAPInfo. Null until InitIAPUnity or RefreshAllDlc allocates it, and
    /// reallocated each time either runs, which wipes every downloaded flag.
    /// </summary>
    public static SDLCInfo[] dlcInfos = null;

    /// <summary>
    /// Pack passed to the last PurchaseDlc call, or -1 after RestoreTransactions, meaning no single
    /// pack.
    /// </summary>
    public static int lastExpId = -1;
    /// <summary>
    /// Multicast delegate: PurchaseDlc adds each non-null callback with +=, and nothing here
    /// removes or clears them.
    /// </summary>
    public static IAPStatusCallback statusCallback = null;

    /// <summary>
    /// True while a restore rather than a purchase is pending; PurchaseDlc clears it.
    /// </summary>
    public static bool restoringPurchases = false;

    public static int testPurchase = -1;


    //native methods
    //--------------------------------------------------------------------------

    static void _InitIAPUnity(string gameCode, string productIds, string gameObjName, string methodName, bool distributionServer)
    {

    }

    static void _PurchaseDlc(int expId)
    {

    }

    static void _RefreshDlc(string productIds)
    {

    }

    static void _RestoreTransactions()
    {

    }

    static int _GetIAPStats()
    {
        return (int)EIAPStats.IAPStats_None;
    }

    static bool _HasRequestFired()
    {
        return false;
    }

    static int _GetReceiptToValidateProductId()
    {
        return -1;
    }

    static string _GetReceiptToValidateProductIdList()
    {
       return "-1";
    }

    static string _GetReceiptToValidate()
    {
      return null;
    }

    static int _GetDLCInfoSize()
    {
        return 0;
    }

    /// <summary>
    /// Returns true without filling retDLCInfo, so GetDLCInfo keeps whatever the element already
    /// holds.
    /// </summary>
    static bool _GetDLCInfo(ref SDLCInfo retDLCInfo, int expId)
    {
        return true;
    }

    static void _UseDistributionServerForReceipt(bool distributionServer)
    {
    }

    static void _ShowEULA(string EULAText, string buttonText)
    {
    }

    /// <summary>
    /// Always reports that payments are allowed.
    /// </summary>
    static bool _CanMakePayments()
    {
        return true;
    }

    static int _GetLastPaymentDuration()
    {
        return 0;
    }

    /// <summary>
    /// Unlike the other private calls, this one is reached on every platform and reads the receipt
    /// held by GameData.
    /// </summary>
    static string _GetLastTransactionReceipt()
    {
        Debug.Log("1");
        return GameData.Instance.getTransactionReceipt();
    }

    static int _GetPurchaseStarted()
    {
        return -1;
    }


    //public calls
    //--------------------------------------------------------------------------

    public static void InitIAPUnity(string gameCode, string gameObjName, string methodName, bool distributionServer)
    {
        // Product ids are joined with ':' and no trailing separator; for example, ids A, B and C
        // give "A:B:C". Only the iPhone init call receives this string.
        string productIds = string.Empty;
        // Entries start zeroed, with null strings and downloaded false; only the Android branch
        // fills them here.
        dlcInfos = new SDLCInfo[IAPInfo.getDataCount()];

        for (int i = 0; i < IAPInfo.getDataCount(); ++i)
        {
            IAPInfo.Data data = IAPInfo.getData(i);
            productIds += data.productId;
            if (i < IAPInfo.getDataCount() - 1)
            {
                productIds += ":";
            }
        }

        Debug.Log(gameCode + " / " + productIds);

        // iPhone hands the id list to the native init, Android fills dlcInfos from the local
        // IAPInfo records instead of querying a store, and other platforms leave the entries
        // empty.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _InitIAPUnity(gameCode, productIds, gameObjName, methodName, distributionServer);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            Debug.Log("**********");
            Debug.Log("ANDROID IAP - Fetch it all from the spreadsheet");
            Debug.Log("**********");
            for (int i = 0; i < IAPInfo.getDataCount(); ++i)
            {
                IAPInfo.Data data = IAPInfo.getData(i);
                dlcInfos[i].price = data.price;
                dlcInfos[i].name = data.name;
                dlcInfos[i].desc = data.desc;
                // Only the first pack quantity is kept, as in the SDLCInfo constructor.
                dlcInfos[i].packQuantity = data.packQuantity[0];
                dlcInfos[i].currencyCode = data.currencyCode;
                dlcInfos[i].productId = data.productId;
                dlcInfos[i].downloaded = false;
                Debug.LogError("DLC[" + i + "]=[" + dlcInfos[i].name + "]Cost[" + dlcInfos[i].price + "]");
            }
        }
    }

    public static void PurchaseDlc(int expId)
    {
        PurchaseDlc(expId, null);
    }

    public static void PurchaseDlc(int expId, IAPStatusCallback callback)
    {
        // The pack, restore flag and pending timer are set before dispatching, so status checks
        // see the new request as pending from the moment the platform call is made.
        lastExpId = expId;

        restoringPurchases = false;
        IAPPending = true;
        IAPPendingTime = 0.0f;

        if (callback != null)
        {
            // Callbacks accumulate across calls, so a listener passed twice is in the list twice.
            statusCallback += callback;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _PurchaseDlc(expId);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            // expId is used as an IAPInfo index here, so it must lie between 0 and getDataCount()
            // minus one.
            string productId = IAPInfo.getData(expId).productId;
            Debug.LogError("GOOGLE PURCHASE REQUEST=" + productId);

            // Attaches the calling thread to the JVM before the Java call; the plugin's static
            // buyItem receives the store product id.
            AndroidJNI.AttachCurrentThread();
            AndroidJavaClass jc = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
            jc.CallStatic("buyItem", productId);
        }
    }

    public static void RefreshAllDlc()
    {
        string productIds = string.Empty;

        // Rebuilds dlcInfos empty, clearing every downloaded flag, then refreshes using the same
        // ':'-joined id list that InitIAPUnity builds.
        dlcInfos = new SDLCInfo[IAPInfo.getDataCount()];

        for (int i = 0; i < IAPInfo.getDataCount(); ++i)
        {
            IAPInfo.Data data = IAPInfo.getData(i);
            productIds += data.productId;
            if (i < IAPInfo.getDataCount() - 1)
            {
                productIds += ":";
            }
        }

        RefreshDlc(productIds);
    }

    public static void RefreshDlc(string productIds)
    {
        // Editors and other platforms ignore the request; Android delegates to GameData.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _RefreshDlc(productIds);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            GameData.Instance.AndroidRefreshDlc(productIds);
        }
    }

    public static void RestoreTransactions()
    {
        lastExpId = -1;

        IAPPending = true;
        restoringPurchases = true;

        // The restore flags are set on every platform, but only iPhone makes a platform call.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _RestoreTransactions();
        }
    }

    /// <summary>
    /// Android and every other platform report None.
    /// </summary>
    public static EIAPStats GetIAPStats()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return (EIAPStats)_GetIAPStats();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return EIAPStats.IAPStats_None;
        }

        return EIAPStats.IAPStats_None;
    }

    public static bool HasRequestFired()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _HasRequestFired();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// -1 means no receipt is waiting for validation, and every platform other than iPhone returns
    /// it.
    /// </summary>
    public static int GetReceiptToValidateProductId()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _GetReceiptToValidateProductId();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return -1;
        }

        return -1;
    }

    public static string GetReceiptToValidateProductIdList()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _GetReceiptToValidateProductIdList();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return "-1";
        }

        return "-1";
    }

    /// <summary>
    /// Null when no receipt is pending; only iPhone can return anything else.
    /// </summary>
    public static string GetReceiptToValidate()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _GetReceiptToValidate();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Android counts the local IAPInfo records; platforms other than iPhone and Android report 0.
    /// </summary>
    public static int GetDLCInfoSize()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _GetDLCInfoSize();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            Debug.LogError("GetDLCInfoSize=" + IAPInfo.getDataCount());
            return IAPInfo.getDataCount();
        }
        return 0;
    }

    public static void GetDLCInfo(int expId)
    {
        IAPInfo.Data iapData = null;

        // Finds the IAPInfo record whose expId matches, and returns early when none does, so an
        // unknown id changes nothing.
        for (int i=0; i < IAPInfo.getDataCount(); ++i)
        {
            IAPInfo.Data data = IAPInfo.getData(i);

            if (data.expId == expId)
            {
                iapData = data;
                break;
            }
        }

        if (iapData == null)
        {
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // dlcInfos is indexed by expId itself, so the matched record's expId must equal its
            // array position, and dlcInfos must already be allocated.
            if (_GetDLCInfo(ref dlcInfos[expId], expId))
            {
                Debug.LogError(dlcInfos[expId].name);
                // A pack counts as downloaded when its name differs from string.Empty; a null name
                // also passes this test.
                dlcInfos[expId].downloaded = dlcInfos[expId].name != string.Empty;
                dlcInfos[expId].packQuantity = iapData.packQuantity[0];
            }
            else
            {
                dlcInfos[expId].downloaded = false;
            }
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            Debug.LogError("AndroidGetDLC");
            // When GameData confirms the pack, name and desc come from the local record; otherwise
            // the element keeps its previous values.
            if (GameData.Instance.AndroidGetDLCInfo(expId))
            {
                dlcInfos[expId].name = iapData.name;
                dlcInfos[expId].desc = iapData.desc;
                Debug.LogError("Got DLC=" + dlcInfos[expId].name);
                dlcInfos[expId].downloaded = dlcInfos[expId].name != string.Empty;
                dlcInfos[expId].packQuantity = iapData.packQuantity[0];
            }
        }
    }

    /// <summary>
    /// Only iPhone forwards this; other platforms ignore it.
    /// </summary>
    public static void UseDistributionServerForReceipt(bool distributionServer)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _UseDistributionServerForReceipt(distributionServer);
        }
    }

    public static void ShowEULA(string EULAText, string buttonText)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _ShowEULA(EULAText, buttonText);
        }
    }

    /// <summary>
    /// Android treats internet connectivity, reported by the plugin's haveInternet, as the ability
    /// to pay. Editors always may pay, and any other platform may not.
    /// </summary>
    public static bool CanMakePayments()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _CanMakePayments();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJNI.AttachCurrentThread();
            AndroidJavaClass jc = new AndroidJavaClass("com.evtetia.plugin.MainActivity");
            bool hasInternet = jc.CallStatic<bool>("haveInternet");

            return hasInternet;
        }
        else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return true;
        }

        return false;
    }

    public static void UpdateDLCInfos()
    {
        // Each flag is cleared before the lookup because GetDLCInfo leaves it untouched when the
        // id is unknown or Android does not confirm the pack. dlcInfos must already be allocated.
        for (int i = 0; i < dlcInfos.Length; ++i)
        {
            dlcInfos[i].downloaded = false;
            GetDLCInfo(i);
        }
    }

    /// <summary>
    /// Throws if dlcInfos is null or expId is outside its bounds; the result reflects only the last
    /// GetDLCInfo update for that pack.
    /// </summary>
    public static bool HasDLCInfoDownloaded(int expId)
    {
        return dlcInfos[expId].downloaded;
    }

    /// <summary>
    /// Calls the private method on every platform, so it always returns 0.
    /// </summary>
    public static int GetLastPaymentDuration()
    {
        return _GetLastPaymentDuration();
    }

    public static string GetLastTransactionReceipt()
    {
        return _GetLastTransactionReceipt();
    }

    /// <summary>
    /// -1 when no purchase start is known, which is always the case outside iPhone.
    /// </summary>
    public static int GetPurchaseStarted()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return _GetPurchaseStarted();
        }

        return -1;
    }
}
