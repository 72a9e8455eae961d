/*
 * Keeps the game's central state in one MonoBehaviour that survives scene loads and is reached
 * through the static Instance property. Awake loads the static data tables and builds the player,
 * booster, social and message objects. It restores them from the "gd" save record, then keeps the
 * object alive with DontDestroyOnLoad. Sessions open and close with the application's pause
 * events, which count analytics and save on the way out. Update polls the native store bridge, the
 * lazily created MirerelSwrve wrapper, the social manager and the server time state every frame.
 * Lives and hammer-challenge timers come from two stored timestamps plus
 * deviceTimeOffsetFromServer, and purchases arrive as string messages that IAPCallback routes into
 * IAPIntoGameData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Chartboost;
using UnityEngine;

public class GameData : MonoBehaviour
{
    public IAPUnityShell.EIAPStats FakeEIAPStats;
    public float FakeIAPCallbackDelay = -1.0f;
    public int FakeExpId = -1;
    public string FakeIAPMessage = string.Empty;

    // Persist between sessions
    private TileData tileData;
    /// <summary>
    /// Awake creates these objects, Save serializes each under its own short key and Load fills
    /// them back. DeletePlayerData replaces levelInfo and playerData with fresh instances, so any
    /// other reference to the old objects stops seeing updates.
    /// </summary>
    private LevelInfo levelInfo;
    private BoosterInfo boosterInfo;
    private ColorPriority colorPriority;
    private PlayerData playerData;
    private Preferences preferences;
    private GalsafenData galsafenData;

    public AudioData AudioClips;

    /// <summary>
    /// Reference point for life regeneration: a life accrues for every delayToNextFreeLife minutes
    /// after this time. It is kept in server-adjusted UTC, meaning DateTime.UtcNow plus
    /// deviceTimeOffsetFromServer seconds, and every reader compares it against a current time
    /// built the same way.
    /// </summary>
    public DateTime lastLifeRewaredDateTime;

    // Time Offset between timestamp on server and local device's time
    private int deviceTimeOffsetFromServer;

    // Session only
    private SocialData socialData;
    private MessageCenterData messageCenterData;
    private LorvalorSocialManager socialManager;
    private ScaleformUI sfUI;
    private LoadingScreen load;
    private List<LorvalorSocialManager.HighScore> pHighScores;

    /// <summary>
    /// One entry per map zone, sized from MapZoneData in Awake. GetFirstLockedGate scans it from
    /// index 0, so the lowest false entry decides the current gate for all hammer and challenge
    /// logic.
    /// </summary>
    public bool[] mapZoneUnlocked;
    public bool[] mapZoneUnlockedViaIAP;
    /// <summary>
    /// Each slot holds a booster chosen before a level. BoosterType._Count is the value for an
    /// empty slot, which ReturnPregameBoosters and CleanupPregameBoosters test for and write back.
    /// </summary>
    public BoosterInfo.BoosterType[] pregameBoostersToUse;
    public int pregameBoostersCount = 3;

    public bool dlsInfoDownloaded;

    // Cinematic information
    public CinematicInfo cinematicInfo;
    public bool cinematicNoLoadScreen;
    public string cinematicName = "Cinematic01";
    public bool canTriggerCinematics;

    // Analytics session info
    public bool sessionStarted;
    private float _sessionStartTime;
    public int sessionLevelsPlayed;
    public int sessionLevelsCompleted;
    public int sessionPurchasesMade;
    public int sessionBoostersUsed;
    
    public int lastLevelPlayed = -1;
    public bool replay;

    /// <summary>
    /// Assigning a start time also raises sessionStarted. EndSession only closes a session when
    /// that flag is set, so StartSession must write this property rather than the backing field.
    /// </summary>
    public float sessionStartTime
    {
        get { return _sessionStartTime; }

        set
        {
            _sessionStartTime = value;
            sessionStarted = true;
        }
    }
	
    
    /// <summary>
    /// Both delays are in minutes: a free life every 30 minutes, and 1440 minutes (24 hours)
    /// between hammer challenges. They are not persisted, so they reset to these values on every
    /// launch.
    /// </summary>
    public int delayToNextFreeLife = 30;
    public int delayToNextChallenge = 1440;
    
    //Clicked Status
    public bool lifeButtonClicked = false;
    
    private bool swrveMsgStateChanged = false;

    // In-App Purchase Warning Info
    private bool iapWarningDisplayed = false;

    public LastPurchaseUI lastPurchaseUI;

    //This holds the last level shown on rating prompt, and prevents the prompt from appearing twice.
    public int lastLevelShown = -1;

    // Transaction Analytics Info
    public int purchaseLevel;

    // Rating Prompts
    public int ratingVersionNumber;
    public int ratingSessionNumber;
    public bool hasShownRatingPrompt;
    public bool hasShownFinalLevelPrompt;

    /// <summary>
    /// -1 means no purchase to return to; the value is only stored and exposed through
    /// ReturnToPurchaseID here.
    /// </summary>
    private int returnToPurchaseID = -1;

    private bool isTutorialShowing = false;
    /// <summary>
    /// Starts true. While it is false, showIAPConfirmationPopUp logs the message instead of showing
    /// a popup.
    /// </summary>
    private bool isTutorialComplete = true; // flag indicating if current tutorial has completed.
    /// <summary>
    /// -1 means nothing pending. SaveTutorialProgress copies any value of 0 or more into
    /// PlayerData, resets it to -1, and saves.
    /// </summary>
    public int tempHighestMapTutorialSeen = -1;
    public int tempHighestShopTutorialSeen = -1;

    //[Temporary]Flag for skippin cutscene
    public bool skipCutscene = false;
    public bool skipTeachLorvalor = false;


    // Compile For Website Toggle
    private bool isDistribution = true;

    private bool isAdhoc = false;

    // Forced workarounds - hack
    private static bool _IsDistribution() { return Instance.IsDistribution; }
    private static bool _IsAdhoc() { return false; }

    public bool ReturnToMap = false;

    //set if we need to refresh the wardrobe when we return from a level fail
    public bool RefreshWardrobe = false;

    //hammers
    public bool JustCompletedLevel = false;
    
    public int MostRecentStarsEarned = 0;

    /// <summary>
    /// Game time (Time.time) of the last store purchase check; Update checks again once 30 seconds
    /// have passed. It is static and starts at 0, so the first check comes 30 seconds after launch
    /// unless EnteredForeground moves it.
    /// </summary>
    private static float googlePurchaseCheck;

    private int sessionIapFailCount = 0;

    /// <summary>
    /// Counts consecutive "DlcRequestFail" retries; IAPCallback stops re-requesting after three,
    /// and EnteredForeground resets it to 0.
    /// </summary>
    public int dlcRetryCount = 0;

    /// <summary>
    /// Receipt of the last purchase that was granted. It is persisted under "tr" so that
    /// IAPIntoGameData can drop a purchase whose receipt matches it, even across restarts.
    /// </summary>
    private string lastTransactionReceipt;

    /// <summary>
    /// Server-adjusted UTC time when the last challenge level was cleared. The default DateTime
    /// (year 1) makes a challenge available at once, which is how ResetChallengeTimer works.
    /// </summary>
    private DateTime lastChallengeDateTime;

    public bool IAPWarningDisplayed
    {
        get { return iapWarningDisplayed; }
        set { iapWarningDisplayed = value; } 
    }

    public bool IsDistribution { get { return isDistribution; } }
    public bool IsAdhoc { get { return isAdhoc; } }
    
    public bool MixPanelSender = false;

    private bool _SwrveSender = false;
    /// <summary>
    /// The setter also re-reads the tracking decision from MirerelAnalytics, so restoring this flag
    /// in Load or rolling it in LoadMixPanelManifest refreshes shouldTrackSwrveEvents at the same
    /// time.
    /// </summary>
    public bool SwrveSender
    {
        get { return _SwrveSender; }
        set 
        {
            _SwrveSender = value;
            shouldTrackSwrveEvents = MirerelAnalytics.ShouldTrackSwrveEvents();
        }
    }

    //this is just for the dev menu
    public CinematicDetail lastLoadedCinematic;

    /// <summary>
    /// Set by HighScoreCallback once scores arrive. Update then shows them when friend images
    /// finish loading or when highScoreTimer runs below zero, whichever comes first.
    /// </summary>
    private bool shouldDisplayHighScoreFriends = false;
    private float highScoreTimer = 0.0f;

    /// <summary>
    /// Raised by EnteredForeground. Update passes it to UpdateLives once a server time result is
    /// in, then clears it, so only the first update after resuming forces the HUD timers to redraw.
    /// </summary>
    private bool needUpdateHudTimer = false;

    public UrlConnection androidUrl;
    public MirerelAnalytics.ServerTimeRetrieveState androidRetrieveState;
    public int androidTimeOffsetFromServer;
    
    private MirerelSwrve swrve;
    private float shouldTrackSwrveEventsCheckTime = 0.0f;
    
    public SwrveComponent Swrve
    {
        get { return swrve != null ? swrve.SwrveComponent : null; }
    }

    /// <summary>
    /// Three-valued state: while it is unknown and swrve is null, Update asks MirerelAnalytics
    /// again once per second and builds the wrapper only when the answer is true.
    /// </summary>
    private MirerelAnalytics.Trilean shouldTrackSwrveEvents = MirerelAnalytics.Trilean.Trilean_unknown;
    public MirerelAnalytics.Trilean ShouldTrackSwrveEvents 
    {
        get { return shouldTrackSwrveEvents; }
    }

    /// <summary>
    /// Returns the zero-based index of the challenge level the player can play now, or -1 if none.
    /// The zone before the first locked gate is checked, and the player must be within reach of
    /// that gate and still short of its hammers.
    /// </summary>
    public int CurrentChallengeLevel
    {
        get
        {
            int currZoneIndex = GetFirstLockedGate() - 1;

            // Worked case: zones 0 and 1 unlocked, so GetFirstLockedGate gives 2 and currZoneIndex
            // is 1. If zone 2 has levelStart 31, the highest completed level must be at least 29,
            // and numHammers must be below zone 1's itemsRequired.
            if (this.playerData != null
                && currZoneIndex >= 0
                && currZoneIndex < MapZoneData.getDataCount() - 1
                && levelInfo.GetHighestLevelComplete() >= MapZoneData.getData(currZoneIndex + 1).levelStart - 2
                && playerData.numHammers < MapZoneData.getData(currZoneIndex).itemsRequired)
            {
                TimeSpan ts = new TimeSpan(0);
                DateTime currTime = DateTime.UtcNow;

                // The offset is in seconds and is added to UtcNow, the same way
                // lastChallengeDateTime was stamped in ChallengeLevelCleared, so both sides of the
                // subtraction use one clock.
                if(deviceTimeOffsetFromServer != 0)
                {
                    currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
                }
                
                ts = currTime.Subtract(lastChallengeDateTime);
                // The elapsed time must be positive and at least delayToNextChallenge minutes. A
                // timestamp ahead of the adjusted clock therefore blocks the challenge instead of
                // enabling it. After ResetChallengeTimer the year-1 timestamp passes at once.
                if (ts.CompareTo(System.TimeSpan.Zero) > 0 && ts.TotalMinutes >= delayToNextChallenge)
                {
                    // challengeLevels is indexed by the number of hammers already earned, and its
                    // entries are stored one-based. Example: numHammers 1 with challengeLevels
                    // {12, 18, 25} gives 17. An entry of 0 or less yields -1.
                    int tmpLvl =(MapZoneData.getData(currZoneIndex).challengeLevels[playerData.numHammers] - 1);
                    if(tmpLvl >= 0)
                    {
                        return tmpLvl;
                    }
                }
            }

            return -1;
        }
    }


    /// <summary>
    /// Marks the selected level as no longer a challenge and restarts the 24-hour wait from the
    /// server-adjusted current time.
    /// </summary>
    public void ChallengeLevelCleared()
    {
        GetLevelInfo().SelectedLevelIsChallenge = false;
        lastChallengeDateTime = DateTime.UtcNow;
        if (deviceTimeOffsetFromServer != 0)
        {
            lastChallengeDateTime = lastChallengeDateTime.AddSeconds(deviceTimeOffsetFromServer);
        }
    }

    /// <summary>
    /// A default DateTime (year 1) is always far enough in the past that CurrentChallengeLevel's
    /// wait check passes straight away.
    /// </summary>
    public void ResetChallengeTimer()
    {
         lastChallengeDateTime = new DateTime();
    }

    /// <summary>
    /// Applies hammers gifted by a friend, but only when the gift's episode index equals the
    /// current gate zone and the same readiness checks as CurrentChallengeLevel pass. Otherwise the
    /// gift is ignored without any message.
    /// </summary>
    public void ReceiveHammerGift(int episodeNumber, int hammerQuantity)
    {
        int currZoneIndex = GetFirstLockedGate() - 1;

        if (this.playerData != null
            && currZoneIndex >= 0
            && currZoneIndex < MapZoneData.getDataCount() - 1
            && currZoneIndex == episodeNumber
            && levelInfo.GetHighestLevelComplete() >= MapZoneData.getData(currZoneIndex + 1).levelStart - 2
            && playerData.numHammers < MapZoneData.getData(currZoneIndex).itemsRequired)
        {
            // Gifts are clamped to the zone's requirement. Example: itemsRequired 3, numHammers 2
            // and a gift of 2 gives 3, not 4.
            playerData.numHammers = Mathf.Min(MapZoneData.getData(currZoneIndex).itemsRequired, playerData.numHammers + hammerQuantity);
            GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
            if (gameAnalytics != null)
            {
                // CurrentChallengeLevel is read after the hammer count changed, so analytics gets
                // the challenge level for the new count. It is -1 once the requirement is met.
                gameAnalytics.RecordRoadblockEarnItem(currZoneIndex, CurrentChallengeLevel);
                gameAnalytics.GateProgressed(currZoneIndex, MapZoneData.getData(currZoneIndex).itemsRequired, playerData.numHammers, "Friend Gift");
            }

            // The world map is refreshed only when it is the loaded scene. The manager is found by
            // scanning every GameObject, and its challenge countdown is reseeded from
            // GetTimeToNextChallenge.
            if (Application.loadedLevelName == "WorldMap")
            {
                // Search all objects in scene for WorldMapManager.
                WorldMapManager mapManager = 
                       GameObject.FindObjectsOfType (typeof (GameObject))
                           .Cast<GameObject>()
                           .Where (g => g.GetComponent<WorldMapManager>() != null)
                           .Select (g => g.GetComponent<WorldMapManager>()).FirstOrDefault ();

                // Reset them.
                if (mapManager != null)
                {
                    mapManager.ResetMap();
                    mapManager.PrevTimeToNextChallenge = (int)GetTimeToNextChallenge();
                }
            }

        }
    }
    /// <summary>
    /// Same flow as ReceiveHammerGift for one hammer earned by play, without the episode match. It
    /// records only the gate progress, tagged "Solo Earning", in analytics.
    /// </summary>
    public void EarnHammer()
    {
        int currZoneIndex = GetFirstLockedGate() - 1;

        if (this.playerData != null
            && currZoneIndex >= 0
            && currZoneIndex < MapZoneData.getDataCount() - 1
            && levelInfo.GetHighestLevelComplete() >= MapZoneData.getData(currZoneIndex + 1).levelStart - 2
            && playerData.numHammers < MapZoneData.getData(currZoneIndex).itemsRequired)
        {
            playerData.numHammers = Mathf.Min(MapZoneData.getData(currZoneIndex).itemsRequired, playerData.numHammers + 1);
            GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
            if (gameAnalytics != null)
            {
                gameAnalytics.GateProgressed(currZoneIndex, MapZoneData.getData(currZoneIndex).itemsRequired, playerData.numHammers, "Solo Earning");
            }

            if (Application.loadedLevelName == "WorldMap")
            {
                // Search all objects in scene for WorldMapManager.
                WorldMapManager mapManager = 
                       GameObject.FindObjectsOfType (typeof (GameObject))
                           .Cast<GameObject>()
                           .Where (g => g.GetComponent<WorldMapManager>() != null)
                           .Select (g => g.GetComponent<WorldMapManager>()).FirstOrDefault ();

                // Reset them.
                if (mapManager != null)
                {
                    mapManager.ResetMap();
                    mapManager.PrevTimeToNextChallenge = (int)GetTimeToNextChallenge();
                }
            }

        }
    }

    public void ClearHammers()
    {
        playerData.numHammers = 0;
    }

    /// <summary>
    /// Returns the seconds left until the next challenge unlocks, or 0 when no challenge is pending
    /// or the wait is over. currZoneIndex here is the locked gate itself, one higher than in
    /// CurrentChallengeLevel. When every zone is unlocked it equals the zone count, so the method
    /// returns 0.
    /// </summary>
    public double GetTimeToNextChallenge()
    {
        int currZoneIndex = GetFirstLockedGate();

        // The gate before the locked zone needs the hammers of the zone before it, as in CurrentChallengeLevel.
        if (this.playerData != null
            && currZoneIndex < MapZoneData.getDataCount()
            && levelInfo.GetHighestLevelComplete() >= MapZoneData.getData(currZoneIndex).levelStart - 2
            && playerData.numHammers < MapZoneData.getData(currZoneIndex - 1).itemsRequired)
        {
            DateTime nextTime = lastChallengeDateTime.AddMinutes(delayToNextChallenge);
            DateTime currTime = DateTime.UtcNow;

            if (deviceTimeOffsetFromServer != 0)
            {
                currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
            }

            // Example: last challenge at 08:00 with a 1440-minute delay gives next time 08:00 the
            // following day; at 20:00 the same day 43200 seconds remain. Once past the next time,
            // the negative span is clamped to 0.
            TimeSpan ts = nextTime.Subtract(currTime);
            if (ts.CompareTo(System.TimeSpan.Zero) < 0)
            {
                ts = new TimeSpan(0);
            }

            return ts.TotalSeconds;
        }
        else
        {
            return new TimeSpan(0).TotalSeconds;
        }
    }

    static GameData instance;

    public bool ignoreBACK = false;
    public bool gameIsExiting = false;

    private static string productID;
    private static string transactionID;
    private static string transactionTime;
    private static string transactionReceipt;

    /// <summary>
    /// Lazily resolves the singleton: it first searches every GameObject for an existing GameData
    /// and only builds one when none is found. The setter lets other code replace the cached
    /// reference directly.
    /// </summary>
    public static GameData Instance
    {
        get
        {
            if (GameData.instance == null) {
                GameData.instance = GameObject.FindObjectsOfType(typeof(GameObject))
                    .Cast<GameObject>()
                    .Where(g => g.GetComponent<GameData>() != null)
                    .Select(g => g.GetComponent<GameData>())
                    .FirstOrDefault ();

                // Only add components if we need to.
                if (GameData.instance == null) {     

                    // AddComponent runs the new component's Awake at once, and GameData.Awake
                    // fetches ScaleformUI and LoadingScreen with GetComponent. Those two must
                    // therefore be added before GameData, or sfUI and load would stay null.
                    var dataObj = new GameObject("GameData");
                    var ui = dataObj.AddComponent<ScaleformUI>();
                    if (ui) {
                        ui.WhenToRender = Scaleform.SFCamera.RenderTime.PRE_RENDER;
                    }
                    dataObj.AddComponent<LoadingScreen>();
                    GameData.instance = dataObj.AddComponent<GameData>();
                    Debug.LogWarning("Creating game data dynamically, consider adding one to the scene");

                }
            }
            return GameData.instance;
        }

        set { GameData.instance = value; }
    }

    
    private JSONObject androidShopItems;
    private string androidShopItemString;
    
    private bool fetchShopItems = false;
    
    private static bool androidEULADone = false;

    /// <summary>
    /// Order matters here: the data tables must load before the zone arrays are sized from
    /// MapZoneData. Every data object and the social manager must exist before Load, which fills
    /// them and, when no save exists, calls Save, which reads all of them. Exceptions while loading
    /// tables are logged and Awake carries on.
    /// </summary>
    void Awake()
    {
        Debug.LogError("OPENGL VERSION= " + SystemInfo.graphicsDeviceVersion);
        Debug.LogError("MEMORY SIZE =" + SystemInfo.graphicsMemorySize);
        lastLoadedCinematic.cinematicId = 0;
        androidUrl = new UrlConnection();
        AndroidTimestamp();
        DownloadMixPanelManifest();
        isDistribution = _IsDistribution();
        isAdhoc = _IsAdhoc();
        try
        {
            sfUI = GetComponent <ScaleformUI>();
            load = GetComponent<LoadingScreen>();

            GameObject audioClips = (GameObject)Instantiate(Resources.Load("Prefabs/AudioClips"));
            audioClips.transform.parent = transform;
            AudioClips = audioClips.GetComponent<AudioData>();

            ResourceManager.AddSearchPath("data");
            // Each localized table is loaded with the code from GetTwoLetterISOSystemLanauge,
            // which maps several system languages to "EN".
            Strings.load(GetTwoLetterISOSystemLanauge);
            SpeechMasteryData.load(GetTwoLetterISOSystemLanauge);
            MapZoneData.load();
            TileData.load();
            LevelList.load();
            LevelTypeData.load();
            ColorPriority.load();
            IAPInfo.load(GetTwoLetterISOSystemLanauge);
            BoosterInfo.load(GetTwoLetterISOSystemLanauge);
            // Registers the store bridge with the object name "GameData" and the method name
            // "IAPCallback" as the target for store messages. The last argument is true only for
            // distribution builds that are not ad hoc.
            IAPUnityShell.InitIAPUnity(SystemShell.GetAppId(), "GameData", "IAPCallback", IsDistribution && !IsAdhoc);
            GameTips.load(GetTwoLetterISOSystemLanauge);
            PurchaseInfo.load(GetTwoLetterISOSystemLanauge); // Loads Premium Currency and Coins Purchase Info
            WardrobeData.load();
            CinematicInfo.load(GetTwoLetterISOSystemLanauge);

            // Zone 0 starts unlocked and all others locked; Load then overwrites only as many
            // entries as the save holds.
            mapZoneUnlocked = new bool[MapZoneData.getDataCount()];
            mapZoneUnlocked[0] = true;
            for (int i = 1; i < mapZoneUnlocked.Length; i++)
            {
                mapZoneUnlocked[i] = false;
            }

            mapZoneUnlockedViaIAP = new bool[MapZoneData.getDataCount()];
            for (int i = 0; i < mapZoneUnlockedViaIAP.Length; i++)
            {
                mapZoneUnlockedViaIAP[i] = false;
            }

            // Fills every pregame slot with the _Count empty value.
            pregameBoostersToUse = new BoosterInfo.BoosterType[pregameBoostersCount];
            for (int i = 0; i < pregameBoostersCount; i++) { pregameBoostersToUse[i] = BoosterInfo.BoosterType._Count; }

            // A nested try keeps a wrapper failure from aborting the table loading. swrve stays
            // null in that case, which lets Update try again once tracking is known to be wanted.
            try
            {
                if (IsDistribution)
                {
                    swrve = new MirerelSwrve(this.gameObject, 0, "YOUR_SWRVE_PROD_API_KEY", false, GetTwoLetterISOSystemLanauge);
                }
                else
                {
                    swrve = new MirerelSwrve(this.gameObject, 0, "YOUR_SWRVE_DEV_API_KEY", false, GetTwoLetterISOSystemLanauge);
                }
                swrve.OnDataUpdated += OnSwrveUpdate;
            }
            catch (Exception e)
            {
                Debug.LogError("Error initializing Swrve: " + e.Message);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading data: " + e.Message);
        }
        
        // The save manager must be initialized before Load calls StartUnityLoad.
        UnitySaveManager.InitializeSaveManager();

        levelInfo = new LevelInfo();
        boosterInfo = new BoosterInfo();
        playerData = new PlayerData();
        galsafenData = new GalsafenData();

        preferences = new Preferences();
        socialData = new SocialData();
        messageCenterData = new MessageCenterData();

        // Created before Load because Load calls loadSocialInteractionPosition and, on a first
        // run, Save calls saveSocialInteractionPosition.
        socialManager = new LorvalorSocialManager("http://puzzle.game.example/spa", RandomData.randomData); 

        deviceTimeOffsetFromServer = 0;

        cinematicInfo = new CinematicInfo();

        // Load restores persisted fields, including ratingSessionNumber, so the rating bookkeeping
        // below works on loaded values.
        Load();

        DontDestroyOnLoad(this);

        // A value of 0 or more means a purchase was started in an earlier run and never finished.
        // It is reported as an "Abort" failure and counted in sessionIapFailCount.
        int pendingExpId = IAPUnityShell.GetPurchaseStarted();
        if(pendingExpId >= 0)
        {
            IAPInfo.Data iapData = IAPInfo.getData(pendingExpId);
            if (iapData != null)
            {
                GameAnalytics.GetInstance().PurchaseFailure(iapData.name, GetPurchaseLocation(), purchaseLevel, "Abort", ++sessionIapFailCount);
            }
        }

        // Counts launches up to 10. Reaching 4 clears hasShownRatingPrompt so the prompt can show
        // again. Load resets the count to 0 when the app version number rises, so the first launch
        // after an update makes it 1.
        if (ratingSessionNumber < 10)
        {
            ++ratingSessionNumber;
        }

        // 2013/10/18 number of sessions set to display rating on next session.
        if (ratingSessionNumber == 4)
        {
            hasShownRatingPrompt = false;
        }

        Debug.Log("Fetch The Items from the Google Shop");
        // Only sets a flag; the first Update call requests the store items through
        // AndroidRefreshDlc and clears it.
        fetchShopItems = true;
    }

    /// <summary>
    /// Subscribed to OnDataUpdated wherever swrve is created. When remote data changes, it
    /// refreshes store info, the shop and the DLC UI and marks the wardrobe for refresh.
    /// </summary>
    private void OnSwrveUpdate(MirerelSwrve swrve)
    {
        IAPUnityShell.UpdateDLCInfos();
        RefreshDLC();
        CheckShopSetup();
        RefreshWardrobe = true;
    }

    /// <summary>
    /// Opens the first session once Awake has loaded the save. It also clears pending native
    /// notifications and pushes stored message-center messages to the UI.
    /// </summary>
    void Start()
    {
        StartSession();
        
        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        localNot.CallStatic("clearNotifications");

        AddAllMessageCenterMessagesToSFUI(); // Loads Any Previously Pending Messages
    }

    /// <summary>
    /// Skipped while a store purchase is pending, so coming back from the store dialog does not
    /// count as a new session. Otherwise it bumps numSessions, starts the session clock and zeroes
    /// the per-session counters.
    /// </summary>
    void StartSession()
    {
        Debug.Log("--- Session Started ---");

        if (IAPUnityShell.IAPPending)
        {
            Debug.Log("--- Session Started Skipped During IAP---");
            return;
        }

        playerData.numSessions++;
        sessionStartTime = Time.time;
        
        GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
        if (gameAnalytics != null)
        {
            gameAnalytics.RecordSessionStart(GetLevelInfo().GetHighestLevelComplete() + 2);
            // This variable receives GetMinutesToNextLife's result, which is in minutes, or 0 when
            // lives are full.
            int timeToFullDurationSeconds = GetPlayerData().isAtMaxLives() ? 0 : GetMinutesToNextLife();
            gameAnalytics.SessionBegan(timeToFullDurationSeconds, GetPlayerData().lastSessionLength);
        }
        sessionLevelsPlayed = 0;
        sessionLevelsCompleted = 0;

        lastLevelPlayed = -1;
        replay = false;

        sessionPurchasesMade = 0;
        sessionBoostersUsed = 0;
        playerData.SessionStart();

    }

    /// <summary>
    /// Static entry point with no instance; it routes to EnteredBackground on the singleton with
    /// the "Pause" message.
    /// </summary>
    static void EndSessionFromIosNative()
    {
        GameData.Instance.EnteredBackground("Pause");
    }

    /// <summary>
    /// Flags that the game is exiting and runs EndSession, which saves, before the current process
    /// is killed.
    /// </summary>
    public void AndroidEndSession()
    {
        GameData.Instance.gameIsExiting = true;
        Debug.LogError("AndroidEndSession - EndSession()");
        EndSession();
        Debug.LogError("AndroidEndSession - Application.Quit()");
        
        System.Diagnostics.Process.GetCurrentProcess().Kill();
        
        Application.Quit();
        Debug.LogError("AndroidEndSession - Application.Quit() Returned?");
    }

    /// <summary>
    /// Closes the session only if StartSession opened one. The pending-purchase check returns
    /// before sessionStarted is cleared, so a later call can still close the same session.
    /// </summary>
    private void EndSession()
    {
        Debug.LogError("Enter EndSession()");
        if (sessionStarted)
        {
            Debug.Log("--- Session Ended ---");

            if (IAPUnityShell.IAPPending)
            {
                Debug.Log("--- Session Ended Skipped During IAP---");
                return;
            }

            sessionStarted = false;
            // Game-time seconds truncated to an int, e.g. start 12.4 and end 95.9 gives 83. The
            // value goes into totalPlayTime, the analytics event and lastSessionLength before the
            // save with upload and sync.
            int sessionDuration = (int)(Time.time - sessionStartTime);

            playerData.totalPlayTime += sessionDuration;

            int timeToFullDurationSeconds = GetPlayerData().isAtMaxLives() ? 0 : GetMinutesToNextLife();
            
            GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
            if (gameAnalytics != null)
            {
                gameAnalytics.RecordSessionEnd(GetLevelInfo().GetHighestLevelComplete() + 2);
                gameAnalytics.SessionLength(sessionDuration, sessionLevelsPlayed, sessionLevelsCompleted, sessionPurchasesMade, playerData.SessionSpentPremiumCurrency, playerData.SessionSpentCoins, playerData.SessionEarnedCoins, sessionBoostersUsed, timeToFullDurationSeconds);
            }

            GetPlayerData().lastSessionLength = sessionDuration;

            Debug.LogError("Save Game From EndSession");
            Save(true, true, false);

        }
        else
        {
            Debug.Log("--- Session Ended Without Begin---");
        }
        Debug.LogError("Exit EndSession()");
    }

    /// <summary>
    /// Rounds up the minutes until the next life tick, stepping forward whole intervals when the
    /// stored time is in the past. Example: last reward 10:00, delay 30, now 10:47:30; 10:30 has
    /// passed, so the next tick is 11:00 and 12.5 minutes rounds to 13.
    /// </summary>
    public int GetMinutesToNextLife()
    {
        DateTime currTime = DateTime.UtcNow;

        if (deviceTimeOffsetFromServer != 0)
        {
            currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
        }

        DateTime nextTime = lastLifeRewaredDateTime.AddMinutes(delayToNextFreeLife);
        
        TimeSpan ts = nextTime.Subtract(currTime);
        while(ts.CompareTo(System.TimeSpan.Zero) < 0)
        {
            nextTime = nextTime.AddMinutes(delayToNextFreeLife);
            ts = nextTime.Subtract(currTime);
        }
        return (int)(Math.Ceiling((nextTime - currTime).TotalMinutes));
    }

    /// <summary>
    /// Called from EnteredForeground. It notifies analytics, updates the wrapper's test data unless
    /// a purchase is pending, syncs the main-menu settings toggles, and starts a new server
    /// timestamp request.
    /// </summary>
    void ApplicationEnteredForeground()
    {
        GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
        if (gameAnalytics != null)
        {
            gameAnalytics.ApplicationEnteredForeground();
        }

        //IAP pending will cause a crash when updating Swrve
        //Only update if the game has been active long enough to
        //avoid the update trigger NRE
        if (IAPUnityShell.IAPPending)
        {
            // Blocks the back button for one second instead of updating the wrapper.
            sfUI.BlockBackButtonTimer = 1.0f;
            Debug.LogError("IAP pending - don't update swrve data");
        }
        else if (swrve != null)
        {
            swrve.UpdateTestData();
        }

        //clear logged into fb incase we were log out whiel app is in background
        if( sfUI && Application.loadedLevelName == "MainMenu"  )
        {
            sfUI.SetSettingsSocialLoginState(
                GetSocialManager().isLoggedIn(SocialServiceType.SocialServiceType_Facebook) && Application.internetReachability != NetworkReachability.NotReachable );

            //clear notifications if user has enabled back notificathions while we where in the settings
            sfUI.SetSettingsNotificationState(Prefs.NotificationsEnabled);
        }
        
        Debug.LogError("Android - fetch device Timer");
        AndroidTimestamp();
        
    }

    /// <summary>
    /// Per-frame driver: advances the timestamp request, tracks pending purchase time and polls the
    /// store. It also manages the wrapper, feeds the server offset into lives and runs one-shot UI
    /// flags and the purchase timeout.
    /// </summary>
    void Update()
    {
        //Collect tagged resources
        if(androidUrl != null){
            androidUrl.Update();
        }

        if (IAPUnityShell.IAPPending)
        {
            IAPUnityShell.IAPPendingTime += Time.deltaTime;
        }
        //Collect Google Shop items

        if (fetchShopItems)
        {
            // Runs once after Awake raised fetchShopItems; the result comes back through
            // GoogleShopItems.
            AndroidRefreshDlc("all");
            fetchShopItems = false;
        }

        //Handle Google Purchases

        if (Time.time - googlePurchaseCheck > 30f)
        {
            // Throttled to one native purchase check per 30 seconds of game time, and skipped
            // while a purchase is pending. EnteredForeground moves the timestamp so the next check
            // comes about 3 seconds after resuming.
            Debug.LogError("Consuming Purchases");
            googlePurchaseCheck = Time.time;
            
            if (!IAPUnityShell.IAPPending)
            {
                
                AndroidJNI.AttachCurrentThread();
                AndroidJavaClass iap = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
                iap.CallStatic("CheckGooglePurchases");
                
            }
        }

        // The one-second poll only runs while there is no wrapper and no decision yet. Once the
        // answer is true, the wrapper is built with the production or development key, depending
        // on IsDistribution.
        if (swrve == null && shouldTrackSwrveEvents == MirerelAnalytics.Trilean.Trilean_unknown)
        {
            shouldTrackSwrveEventsCheckTime += Time.deltaTime;
            if (shouldTrackSwrveEventsCheckTime >= 1.0f)
            {
                shouldTrackSwrveEventsCheckTime = 0.0f;
                shouldTrackSwrveEvents = MirerelAnalytics.ShouldTrackSwrveEvents();
                if (shouldTrackSwrveEvents == MirerelAnalytics.Trilean.Trilean_true)
                {
                    try
                    {
                        if (IsDistribution)
                        {
                            swrve = new MirerelSwrve(this.gameObject, 0, "YOUR_SWRVE_PROD_API_KEY", false, GetTwoLetterISOSystemLanauge);
                        }
                        else
                        {
                            swrve = new MirerelSwrve(this.gameObject, 0, "YOUR_SWRVE_DEV_API_KEY", false, GetTwoLetterISOSystemLanauge);
                        }
                        swrve.OnDataUpdated += OnSwrveUpdate;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error initializing Swrve: " + e.Message);
                    }
                }
                // Once the decision is known either way, analytics' stored events are cleared, so
                // this runs once per decision.
                if (shouldTrackSwrveEvents != MirerelAnalytics.Trilean.Trilean_unknown)
                {
                    GameAnalytics.GetInstance().ClearStoredSwrveEvents();
                }
            }
        }

        // swrveMsgStateChanged holds the last display state seen. UI input is turned off when a
        // message opens and back on when it closes, only on a change, so other code's input
        // settings are not overwritten every frame.
        if (swrve != null && swrveMsgStateChanged != swrve.IsDisplayingMessage)
        {
            sfUI.EnableUIInput(!swrve.IsDisplayingMessage, ScaleformUI.UIScreen.None);
            swrveMsgStateChanged = swrve.IsDisplayingMessage;
        }

        if (socialManager != null)
        {
            socialManager.Update();
        }
        else
        {
            Debug.Log("NO SOCIAL MANAGER");
        }

        if (GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success)
        {
            // The analytics offset is negated before storing, because every time calculation in
            // this class adds deviceTimeOffsetFromServer to UtcNow. It is re-read each frame while
            // the state stays successful.
            deviceTimeOffsetFromServer = -GameAnalytics.GetInstance().GetDeviceTimeOffsetFromServer();
        }

        // Once a result is in, success or failure, UpdateLives runs every frame until
        // EnteredBackground resets the state. Only the first frame after resuming passes
        // needUpdateHudTimer to force a HUD redraw.
        if (GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success ||
            GameAnalytics.GetInstance().GetServerTimeRetrieveState() == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail)
        {
            // Forces UI update for lives upon retriving server timestamp or failed retrieve attempt.
            UpdateLives(needUpdateHudTimer);
            needUpdateHudTimer = false;
        }

        if (preferences.sfxToggled)
        {
            // Each toggle flag is cleared before acting, so a change is applied once, to every
            // AudioSource on objects with that tag.
            preferences.sfxToggled = false;
            ToggleSound("SoundFX", preferences.IsSFXEnabled);
        }

        if (preferences.musicToggled)
        {
            preferences.musicToggled = false;
            ToggleSound("Music", preferences.IsMusicEnabled);
        }
        
        // space bar or the touch screen ends the skipping, skip the song skip the cinematic  
        if (sfUI.ShouldSkip)
        {
            // A skip request marks the current cinematic as skipped, hides the skip button and
            // popup, and loads MatchThree. LoadSceneFromScaleform reloads MatchThree even when it
            // is already the current scene.
            Instance.lastLoadedCinematic.skipped = true;
            sfUI.ShouldSkip = false;
            sfUI.ShowSkipButton(false, true);
            sfUI.HidePopup();

            LoadSceneFromScaleform("MatchThree");
        }

        // make sure we aren't teleporting to the WorldMap from a Social Poll URL when we already are
        if (ReturnToMap && !socialManager.retrievingSocialInteractions && sfUI.GetQueueCount() == 0)
        {
            // The return to the map waits until social interactions are no longer being retrieved
            // and the UI queue is empty, then is handled once.
            ReturnToMap = false;
            AudioClips.PlaySound(EAudioClips.Audio_Button);
            LoadSceneFromScaleform("WorldMap");
        }

        #region displayHighScores

        // Shows the scores once friend images have loaded, or after the 2-second highScoreTimer
        // set by HighScoreCallback runs out.
        if (shouldDisplayHighScoreFriends)
        {
            if (!socialManager.IsRetrievingImages() || highScoreTimer < 0.0f)
            {
                Debug.Log("Dev ShowFriendsHighScore");
                shouldDisplayHighScoreFriends = false;
                displayHighScores();
            }
            else
            {
                highScoreTimer -= Time.deltaTime;
            }
            
        }
        
        #endregion
        if (IAPUnityShell.IAPPending & purchaseTimeoutStarted == true)
        {
            // Counts down the 60-second timeout. On expiry it reports failure and takes the
            // "DlcPurchaseFail" path, which calls SetPurchaseTimeout(false) and stops the
            // countdown.
            purchaseTimeoutTimer -= Time.deltaTime;
            if (purchaseTimeoutTimer < 0.0f)
            {
                if (IAPUnityShell.statusCallback != null) IAPUnityShell.statusCallback(false);
                IAPCallback("DlcPurchaseFail");
            }
        }

    }

    void OnApplicationQuit()
    {

    }

    /// <summary>
    /// Unity passes true when the app is paused (background) and false when it resumes
    /// (foreground).
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        Debug.LogError("OnApplicationPause()=" + pauseStatus);

        if (pauseStatus == false)
        {
            EnteredForeground("Not Paused");
        }
        else
        {
            EnteredBackground("Pause");
        }
    }

    /// <summary>
    /// Schedules local notifications and closes the session when the app leaves the foreground. The
    /// life notifications need missing lives and notifications enabled; the retention ones only
    /// need notifications enabled.
    /// </summary>
    public void EnteredBackground(string message)
    {
        Debug.Log("Entered Background");
        
        // Until the IAP warning has been shown, whether through EULAResponse or the "EULAHasShown"
        // message, this returns at once: nothing is scheduled, no session ends and nothing is
        // saved.
        if (!IAPWarningDisplayed)
        {
            Debug.Log("EULA not shown kill app");
            return;
        }
        
        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        localNot.CallStatic("clearNotifications");

        
        GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
        if (gameAnalytics != null)
        {
            // Resetting the state stops Update from reapplying the old offset; AndroidTimestamp
            // starts a fresh fetch on resume.
            gameAnalytics.ResetServerTimeRetrieveState();
        }

        //Schedule Local Notifications When Entered background
        if (playerData.isAtMaxLives() == false && Prefs.NotificationsEnabled == true)
        {
            //live notification
            DateTime currTime = DateTime.UtcNow;
            DateTime nextTime;


            if (deviceTimeOffsetFromServer != 0)
            {
                currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
            }
            // With zero lives, notification id 1 fires when the next life arrives. The delay is
            // taken from the adjusted clock, and DateTime.Now is used only for the logged display
            // time.
            if (playerData.Lives == 0)
            {
                nextTime = lastLifeRewaredDateTime.AddMinutes(delayToNextFreeLife);
                TimeSpan ts = nextTime.Subtract(currTime);
                if (ts.CompareTo(System.TimeSpan.Zero) > 0)
                {
                    nextTime = DateTime.Now.Add(ts);
                    Debug.Log("Schedule Notfication Life Arrived In=" + ts.TotalSeconds);
                    AndroidJNI.AttachCurrentThread();
                    localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
                    localNot.CallStatic("sendNotification", "SmurfsPuzzle", Strings.newLifeArrived, 1, (int)ts.TotalSeconds);
                    Debug.Log("now time: " + DateTime.Now);
                    Debug.Log("notification time: " + nextTime);
                }

            }
            // Notification id 0 marks full lives: one interval per missing life after the last
            // reward. Example: last reward 10:00, delay 30 and 3 lives missing gives 11:30,
            // scheduled only if that is still ahead.
            int livesToSend = playerData.numLivesToMax();
            nextTime = lastLifeRewaredDateTime;
            while (livesToSend-- > 0)
            {
                nextTime = nextTime.AddMinutes(delayToNextFreeLife);
            }
            TimeSpan ts2 = nextTime.Subtract(currTime);
            if (ts2.CompareTo(System.TimeSpan.Zero) > 0)
            {
                nextTime = DateTime.Now.Add(ts2);
                Debug.Log("Schedule Notfication Full Lives" + ts2.Seconds);
                AndroidJNI.AttachCurrentThread();
                localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
                localNot.CallStatic("sendNotification", "SmurfsPuzzle", Strings.fullLife, 0, (int)ts2.TotalSeconds);
                Debug.Log("now time B: " + DateTime.Now);
                Debug.Log("notification time B: " + nextTime);
            }
        }

        // Retention notifications ids 2 and 3 fire 86400 and 604800 seconds (one and seven days)
        // later; both use the same onedayRetetion text.
        if (Prefs.NotificationsEnabled == true)
        {
            DateTime nextTime = DateTime.Now.AddDays(1);
            DateTime currTime = DateTime.Now;
            TimeSpan ts = nextTime.Subtract(currTime);
            Debug.Log("Schedule Notfication One Day Retention");
            AndroidJNI.AttachCurrentThread();
            localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
            localNot.CallStatic("sendNotification", "SmurfsPuzzle", Strings.onedayRetetion, 2, (int)ts.TotalSeconds);
            Debug.Log("now time C: " + DateTime.Now);
            Debug.Log("notification time C: " + nextTime);

            nextTime = DateTime.Now.AddDays(7);
            Debug.Log("now time D: " + DateTime.Now);
            Debug.Log("notification time D: " + nextTime);
            ts = nextTime.Subtract(currTime);
            Debug.Log("Schedule Notfication 7 Day Retention");
            AndroidJNI.AttachCurrentThread();
            localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
            localNot.CallStatic("sendNotification", "SmurfsPuzzle", Strings.onedayRetetion, 3, (int)ts.TotalSeconds);
        }
        // Runs last, so the save inside EndSession includes everything changed above.
        EndSession();
        
    }

    /// <summary>
    /// Mirrors EnteredBackground: it clears notifications and brings the purchase check forward. It
    /// refreshes server time and wrapper data, starts a session and re-requests DLC info with a
    /// fresh retry budget.
    /// </summary>
    public void EnteredForeground(string message)
    {  
        
        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass localNot = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        localNot.CallStatic("clearNotifications");
        
        Debug.Log("Android EntereredForeground - set consume purchase timer to 3 seconds");
        // Update checks when Time.time minus this exceeds 30, so subtracting 27 makes the check
        // run about 3 seconds from now.
        googlePurchaseCheck = Time.time - 27f;
        
        needUpdateHudTimer = true;
        ApplicationEnteredForeground();

        StartSession();

        IAPUnityShell.RefreshAllDlc();
        //start dlc retry sequence
        dlcRetryCount = 0;
        sfUI.RefreshDLC();
        if (IAPUnityShell.IAPPending)
        {
            // A purchase still pending after resuming gets the 60-second timeout;
            // SetPurchaseTimeout ignores this if one is already running.
            Instance.SetPurchaseTimeout(true);
        }
    }

    /// <summary>
    /// Builds one JSON object under "gd" from every persisted sub-object and field and writes it
    /// locally. It then uploads through the social manager when uploadSave is true; async only
    /// reaches FinishUnitySave.
    /// </summary>
    public void Save(bool uploadSave = true, bool serverSync = true, bool async = false)
    {
        Debug.LogError("ENTERED SAVE");
        socialManager.saveSocialInteractionPosition();

        JSONObject save = new JSONObject(JSONObject.Type.OBJECT);

        save.AddField("li", levelInfo.Save());
        save.AddField("pd", playerData.Save());
        save.AddField("pp", preferences.Save());
        save.AddField("sd", galsafenData.Save());
        save.AddField("b", boosterInfo.Save());
        save.AddField("soc", socialData.Save());
        save.AddField("md", messageCenterData.Save());

        // The timestamp is stored as six integers down to the second, so fractions of a second and
        // the DateTime kind are lost. Load rebuilds it from the same six keys.
        save.AddField("lty", lastLifeRewaredDateTime.Year);
        save.AddField("ltM", lastLifeRewaredDateTime.Month);
        save.AddField("ltd", lastLifeRewaredDateTime.Day);
        save.AddField("lth", lastLifeRewaredDateTime.Hour);
        save.AddField("ltm", lastLifeRewaredDateTime.Minute);
        save.AddField("lts", lastLifeRewaredDateTime.Second);

        // Persisting the offset lets server-adjusted times be computed on the next launch before a
        // new timestamp arrives.
        save.AddField("dt", deviceTimeOffsetFromServer);

        // map zones unlocked
        JSONObject mapZoneArray;
        mapZoneArray = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < mapZoneUnlocked.Length; ++i)
        {
            mapZoneArray.Add(mapZoneUnlocked[i]);
        }
        save.AddField("mzu", mapZoneArray);

        mapZoneArray = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < mapZoneUnlockedViaIAP.Length; ++i)
        {
            mapZoneArray.Add(mapZoneUnlockedViaIAP[i]);
        }
        save.AddField("mzi", mapZoneArray);

        // Rating info
        save.AddField("vn", ratingVersionNumber);
        save.AddField("sn", ratingSessionNumber);
        save.AddField("rp", hasShownRatingPrompt);

        // IAP States
        save.AddField("ia", iapWarningDisplayed);

        // Level Info
        save.AddField("lp", hasShownFinalLevelPrompt);
        save.AddField("lls", lastLevelShown);

        // Challenge Info
        save.AddField("cty", lastChallengeDateTime.Year);
        save.AddField("ctM", lastChallengeDateTime.Month);
        save.AddField("ctd", lastChallengeDateTime.Day);
        save.AddField("cth", lastChallengeDateTime.Hour);
        save.AddField("ctm", lastChallengeDateTime.Minute);
        save.AddField("cts", lastChallengeDateTime.Second);

        // Purchase transaction last analytics
        save.AddField("lpu", (int)lastPurchaseUI);
        save.AddField("lpl", purchaseLevel);

        // IAP transactions
        save.AddField("tr", lastTransactionReceipt);

        // Analytics Flags
        save.AddField("mpsender", MixPanelSender);
        save.AddField("swrvesender", SwrveSender);

        // The local write finishes before any upload starts.
        UnitySaveManager.StartUnitySave();
        UnitySaveManager.WriteJSONObject("gd", save);
        UnitySaveManager.FinishUnitySave(true, true, true, async);

        if (uploadSave)
        {
            socialManager.uploadSave(serverSync, null, null);
        }
        Debug.LogError("EXITED SAVE");
    }


    /// <summary>
    /// Reads "gd" and pushes each part back into its owner. A missing record is treated as a first
    /// run and creates one. Afterwards it restores the social position and credits lives earned
    /// while the app was closed.
    /// </summary>
    public void Load()
    {
        UnitySaveManager.StartUnityLoad();

        JSONObject save = UnitySaveManager.ReadJSONObject("gd");
        if (save != null)
        {
            levelInfo.Load(save.GetField("li"));
            playerData.Load(save.GetField("pd"));
            preferences.Load(save.GetField("pp"));
            galsafenData.Load(save.GetField("sd"));
            boosterInfo.Load(save.GetField("b"));
            socialData.Load(save.GetField("soc"));
            messageCenterData.Load(save.GetField("md"));

            JSONObject mapZoneArray = save.GetField("mzu");
            if (mapZoneArray != null)
            {
                // Copies only as many entries as both arrays hold. Example: 8 zones and a saved
                // array of 6 leaves zones 6 and 7 at the values set in Awake.
                for (int i = 0; i < mapZoneUnlocked.Length && i < mapZoneArray.list.Count; i++)
                {
                    mapZoneUnlocked[i] = mapZoneArray[i].b;
                }
            }
            mapZoneArray = save.GetField("mzi");
            if (mapZoneArray != null)
            {
                for (int i = 0; i < mapZoneUnlockedViaIAP.Length && i < mapZoneArray.list.Count; i++)
                {
                    mapZoneUnlockedViaIAP[i] = mapZoneArray[i].b;
                }
            }
            try
            {
                // Missing keys read as 0, and month or day 0 makes the DateTime constructor throw.
                // The catch then leaves the field at its default year 1, which the year check
                // below replaces with the current time.
                lastLifeRewaredDateTime = new DateTime((int)save.GetFieldNumber("lty", 0), (int)save.GetFieldNumber("ltM", 0), (int)save.GetFieldNumber("ltd", 0),
                            (int)save.GetFieldNumber("lth", 0), (int)save.GetFieldNumber("ltm", 0), (int)save.GetFieldNumber("lts", 0));
            }
            catch 
            { 
                Debug.LogError("Bad LastLifeTime");
            }

            deviceTimeOffsetFromServer = (int)save.GetFieldNumber("dt", 0);

            // Any year before 2013, including the default DateTime, counts as unset and restarts
            // the life timer at the server-adjusted now.
            if (lastLifeRewaredDateTime.Year < 2013)
            {
                lastLifeRewaredDateTime = DateTime.UtcNow;
                if (deviceTimeOffsetFromServer != 0)
                {
                    lastLifeRewaredDateTime = lastLifeRewaredDateTime.AddSeconds(deviceTimeOffsetFromServer);
                }
            }
            ratingVersionNumber = (int)save.GetFieldNumber("vn", 0);
            ratingSessionNumber = (int)save.GetFieldNumber("sn", 0);
            hasShownRatingPrompt = save.GetFieldBool("rp", false);

            // IAP Shown States
            iapWarningDisplayed = save.GetFieldBool("ia", false);
            hasShownFinalLevelPrompt = save.GetFieldBool("lp", false);
            lastLevelShown = (int)save.GetFieldNumber("lls", 0);

            // Challenge Times
            try
            {
                lastChallengeDateTime = new DateTime((int)save.GetFieldNumber("cty", 0), (int)save.GetFieldNumber("ctM", 0), (int)save.GetFieldNumber("ctd", 0),
                                                            (int)save.GetFieldNumber("cth", 0), (int)save.GetFieldNumber("ctm", 0), (int)save.GetFieldNumber("cts", 0));
            }
            catch 
            {
                Debug.LogError("Bad LastChallengeTime");
            }

            // IAP Analytics Transaction Impoortant Data
            lastPurchaseUI = (LastPurchaseUI)(int)save.GetFieldNumber("lpu", 0);
            purchaseLevel = (int)save.GetFieldNumber("lpl", 0);

            // Active transaction 
            lastTransactionReceipt = save.GetFieldString("tr", string.Empty);

            // Analytics Flags
            MixPanelSender = save.GetFieldBool("mpsender", false);
            // Assigned through the property, so the setter also refreshes shouldTrackSwrveEvents.
            SwrveSender = save.GetFieldBool("swrvesender", false);

            // A higher app version restarts the rating session count; Awake then increments it
            // from 0.
            if (ratingVersionNumber < SystemShell.GetAppVersionIntValue())
            {
                ratingVersionNumber = SystemShell.GetAppVersionIntValue();
                ratingSessionNumber = 0;
            }
        }
        else
        {
            // First run: the life timer starts now and an initial save is written locally, without
            // upload or server sync.
            lastLifeRewaredDateTime = DateTime.UtcNow;
            if (deviceTimeOffsetFromServer != 0)
            {
                lastLifeRewaredDateTime = lastLifeRewaredDateTime.AddSeconds(deviceTimeOffsetFromServer);
            }
            Save(false, false, false);
        }

        socialManager.loadSocialInteractionPosition();

        // Called without forcing, so the HUD timers are redrawn only if lives were actually
        // credited here.
        UpdateLives();

        UnitySaveManager.FinishUnityLoad();
    }

    // Call this once downloading a league entry to sync some server data, such as which zones are unlocked (for cheaters)
    public void Sync(JSONObject node)
    {
        if (node != null)
        {
            JSONObject mapZoneArray = node.GetField("mzu");
            if (mapZoneArray != null)
            {
                for (int i = 0; i < mapZoneUnlocked.Length && i < mapZoneArray.list.Count; i++)
                {
                    // OR-merge: the server can unlock zones but never re-lock them. Example: local
                    // {T,F,F} and server {T,T,F} gives {T,T,F}.
                    mapZoneUnlocked[i] = mapZoneArray[i].b || mapZoneUnlocked[i];
                }
            }
        }
    }

    #region Accessors

    public TileData GetTileData() { return tileData; }
    public LevelInfo GetLevelInfo() { return levelInfo; }

    /// <summary>
    /// Stored on boosterInfo rather than here, so it is saved and loaded with the booster data.
    /// </summary>
    public int PendingPurchaseID
    {
        get { return boosterInfo.PendingPurchaseID; }
        set { boosterInfo.PendingPurchaseID = value; }
    }

    public int ReturnToPurchaseID
    {
        get { return returnToPurchaseID; }
        set { returnToPurchaseID = value; }
    }

    public bool IsTutorialShowing
    {
        get { return isTutorialShowing; }
        set { isTutorialShowing = value; }
    }
    public bool IsTutorialComplete
    {
        get { return isTutorialComplete; }
        set { isTutorialComplete = value; }
    }

    public BoosterInfo.Booster[] Boosters { get { return boosterInfo.BoosterList; } }

    public BoosterInfo GetBoosterInfo() { return boosterInfo; }
    public PlayerData GetPlayerData() { return playerData; }
    public GalsafenData GetGalsafenData() { return galsafenData; }
    public SocialData GetSocialData() { return socialData; }
    public ColorPriority GetColorPriority() { return colorPriority; }
    public LorvalorSocialManager GetSocialManager() { return socialManager; }
    public MessageCenterData GetMessageCenterData() { return messageCenterData; }
    public Preferences Prefs { get { return preferences; } }

    /// <summary>
    /// Dispatches store messages by their string name. Each branch clears the pending flag where a
    /// purchase ends. The status callback is invoked at most once and then cleared, and unknown
    /// messages only clear the pending flag.
    /// </summary>
    public void IAPCallback(string message)
    {
        Debug.Log(message);
        switch (message)
        {
            case "ReceiptSuccess":
            case "ReceiptSuccess_Restore":
                IAPUnityShell.IAPPending = false;
                // The product id list is parsed for logging only; the item granted is chosen by
                // IAPUnityShell.lastExpId.
                string productIdListCSString = IAPUnityShell.GetReceiptToValidateProductIdList();
                string[] productIdList = productIdListCSString.Split(',');

                Debug.Log("Parsing: " + productIdListCSString + ", " + productIdList.Length + " elements.");

                Debug.Log("Android GIVE USER THEIR ITEM=" + IAPUnityShell.lastExpId);
                // restore is passed as false even for "ReceiptSuccess_Restore", so numPurchases
                // and the receipt duplicate check also apply to restored purchases.
                IAPIntoGameData(IAPUnityShell.lastExpId, false);
                Handheld.StopActivityIndicator();

                if (IAPUnityShell.restoringPurchases)
                {
                    showIAPConfirmationPopUp(Strings.IAPReceiptSuccessTitle, Strings.IAPReceiptSuccessContent, null);
                }
                if (IAPUnityShell.statusCallback != null)
                {
                    IAPUnityShell.statusCallback(true);
                    IAPUnityShell.statusCallback = null;
                }
                break;
            case "DlcPurchaseFail":
                // Stops the 60-second timeout so Update does not fire this failure path again.
                Instance.SetPurchaseTimeout(false);
                IAPUnityShell.IAPPending = false;
                Debug.Log("DlcPurchaseFail" + IAPUnityShell.GetIAPStats());

                IAPUnityShell.EIAPStats stats = IAPUnityShell.GetIAPStats();
                if (IAPUnityShell.statusCallback != null)
                {
                    IAPUnityShell.statusCallback(false);
                    IAPUnityShell.statusCallback = null;
                }

                Handheld.StopActivityIndicator();

                // With no valid lastExpId there is no product data, and the analytics failure
                // events below are skipped.
                IAPInfo.Data iapData = IAPUnityShell.lastExpId >= 0 ? IAPInfo.getData(IAPUnityShell.lastExpId) : null;

                // Timeout, receipt validation error and invalid receipt each show their own popup
                // and record a failure reason; any other status is treated as a cancel or generic
                // failure.
                switch (IAPUnityShell.GetIAPStats())
                {
                    case IAPUnityShell.EIAPStats.IAPStats_Timeout:
                        showIAPConfirmationPopUp(Strings.IAPNetworkErrorTitle, Strings.IAPNetworkErrorContent, this);
                        if (iapData != null)
                        {
                            GameAnalytics.GetInstance().PurchaseFailure(iapData.name, GetPurchaseLocation(), purchaseLevel, "Timeout", ++sessionIapFailCount);
                        }
                        break;
                    case IAPUnityShell.EIAPStats.IAPStats_UnableToValidateReceipt:
                        showIAPConfirmationPopUp(Strings.IAPReceiptErrorTitle, Strings.IAPReceiptErrorContent, this);
                        if (iapData != null)
                        {
                            GameAnalytics.GetInstance().PurchaseFailure(iapData.name, GetPurchaseLocation(), purchaseLevel, "Unable To Validate Receipt", ++sessionIapFailCount);
                        }
                        break;
                    case IAPUnityShell.EIAPStats.IAPStats_InvalidReceipt:
                        showIAPConfirmationPopUp(Strings.IAPReceiptInvalidTitle, Strings.IAPReceiptInvalidContent, this);
                        if (iapData != null)
                        {
                            GameAnalytics.GetInstance().PurchaseFailure(iapData.name, GetPurchaseLocation(), purchaseLevel, "Invalid Receipt", ++sessionIapFailCount);
                        }
                        break;
                    default:

                        Debug.LogError("IAP CANCELLED");
                        // The cancel popup needs the IAP warning to have been shown and no
                        // tutorial to be visible.
                        if (iapWarningDisplayed
                            && !sfUI.IsTutorialVisible
                            )
                        {

                            string title = Strings.IAPCancelled;
                            string content = Strings.cancel;
                            showIAPConfirmationPopUp(content, title, this);
                        }
                        // User cancellations get no analytics failure event; all other unmatched
                        // statuses are logged as "Failed".
                        if (iapData != null && IAPUnityShell.GetIAPStats() != IAPUnityShell.EIAPStats.IAPStats_UserCancelled)
                        {
                            GameAnalytics.GetInstance().PurchaseFailure(iapData.name, GetPurchaseLocation(), purchaseLevel, "Failed", ++sessionIapFailCount);
                        }
                        break;
                }
                break;
            case "DlcRequestSuccess":
                IAPUnityShell.UpdateDLCInfos();
                dlsInfoDownloaded = true;

                // Assumes dlcInfos has at least IAPInfo.getDataCount() entries, since it is
                // indexed by the same loop counter.
                for (int i = 0; i < IAPInfo.getDataCount(); i++)
                {
                    Debug.Log(IAPUnityShell.dlcInfos[i].expId + " "
                    + IAPUnityShell.dlcInfos[i].productId + " "
                    + IAPUnityShell.dlcInfos[i].name + " "
                    + IAPUnityShell.dlcInfos[i].desc + " "
                    + IAPUnityShell.dlcInfos[i].price + " "
                    + IAPUnityShell.dlcInfos[i].currencyCode + " "
                    + IAPUnityShell.dlcInfos[i].unformattedPrice);
                }

                RefreshDLC();
                CheckShopSetup();
                break;
            case "DlcRequestFail":
                IAPUnityShell.EIAPStats dstats = IAPUnityShell.GetIAPStats();
                // The counter is tested before it is incremented, so failures with counts 0, 1 and
                // 2 retry and the fourth failure stops. EnteredForeground resets the count.
                if (dlcRetryCount++ < 3)
                {
                    IAPUnityShell.RefreshAllDlc();
                }
                break;
            case "EULAHasShown":
                iapWarningDisplayed = true;
                break;
            default:
                IAPUnityShell.IAPPending = false;
                break;
        }
    }

    /// <summary>
    /// Popups are held back while a tutorial is incomplete and only logged; owner is passed through
    /// to ShowPopup.
    /// </summary>
    private void showIAPConfirmationPopUp(string title, string body, object owner)
    {
        if (this.isTutorialComplete)
        {
            sfUI.SetPopupDetails(PopUps.Popup.MessageWindow, title, body, false, 0);
            sfUI.ShowPopup(PopUps.Popup.MessageWindow, owner, purchaseLevel);
        }
        else
        {
            Debug.LogError("IAP Callback Popup blocked by tutorial: " + body);
        }
    }

    #endregion

    /// <summary>
    /// Resets progress to a fresh state while keeping purchases: boosters are relocked then
    /// purchased ones restored, and zones bought through IAP stay unlocked. The result is saved
    /// without upload.
    /// </summary>
    public void DeletePlayerData()
    {
        levelInfo = new LevelInfo();
        playerData = new PlayerData();
        boosterInfo.LockAllBoosters();
        boosterInfo.RestorePurchasedBoosters();

        UpdateLives();

        // Zone 0 is forced unlocked and every other zone takes its IAP unlock state. For example
        // {T,T,T} with only zone 2 bought becomes {T,F,T}.
        mapZoneUnlocked[0] = true;
        for (int i = 1; i < mapZoneUnlocked.Length; i++)
        {
            mapZoneUnlocked[i] = mapZoneUnlockedViaIAP[i];
        }

        for (int i = 0; i < pregameBoostersCount; i++) { pregameBoostersToUse[i] = BoosterInfo.BoosterType._Count; }

        hasShownRatingPrompt = false;
        hasShownFinalLevelPrompt = false;
        lastLevelShown = -1;

        lastLoadedCinematic.cinematicId = 0;

        Save(false, false, true);
    }

    public void UpdateLanguage(string languageID)
    {
        Strings.load(languageID);
    }

    /// <summary>
    /// Input is blocked for a second before the scene changes. Requests for the current scene are
    /// ignored except for MatchThree. Any unfinished tutorial dialog is dismissed, and only one
    /// load may run at a time.
    /// </summary>
    public void LoadSceneFromScaleform(string sceneName)
    {
        if (sfUI != null)
        {
            // Until the scene is loaded, make sure the UI can't cause any actions which may have ill effects.
            sfUI.EnableUIInput(false, ScaleformUI.UIScreen.None);
            sfUI.BlockUITimer = 1.0f;
        }

        if (Application.loadedLevelName != sceneName || sceneName == "MatchThree")
        {
            AudioListener.pause = false;

            var tut = GameObject.Find("Tutorial Dialog");
            if (tut != null)
            {
                TutorialDialog tutorialDialog = tut.GetComponent<TutorialDialog>();
                if (tutorialDialog != null && !tutorialDialog.isFinished())
                {
                    tutorialDialog.ProcessDismissAll();
                }
            }

            if (load != null)
            {
                if (!load.IsLoadInProgress())
                {

                    StartCoroutine(load.loadScene(sceneName));
                }
                else
                {
                    Debug.LogError("Couldn't load " + sceneName + ": Loading already in progress.");
                }
            }
            else
            {
                Debug.LogError("Couldn't load " + sceneName + ": LoadingScreen not found.");
            }

        }
    }

    /// <summary>
    /// Unlike GetTimeToNextLife, this does not check for full lives, so it still returns a
    /// countdown then. Example: last reward 10:00, delay 30, now 10:47:30 gives 750 seconds until
    /// 11:00.
    /// </summary>
    public int GetTimeToNextLifeSeconds()
    {
        DateTime currTime = DateTime.UtcNow;

        if (deviceTimeOffsetFromServer != 0)
        {
            currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
        }

        DateTime nextTime = lastLifeRewaredDateTime.AddMinutes(delayToNextFreeLife);

        TimeSpan ts = nextTime.Subtract(currTime);
        while (ts.CompareTo(System.TimeSpan.Zero) < 0)
        {
            nextTime = nextTime.AddMinutes(delayToNextFreeLife);
            ts = nextTime.Subtract(currTime);
        }
        return (int)(ts.TotalSeconds);
    }

    /// <summary>
    /// True if the level lies past the gate of any locked zone. Example: a locked zone with
    /// levelStart 31 makes levels 30 and above locked, since the test is level &gt; 29.
    /// </summary>
    public bool IsLevelInLockedZone(int level)
    {
        for (int i = 0; i < MapZoneData.getDataCount(); i++)
        {
            MapZoneData.Data zone = MapZoneData.getData(i);

            if (zone != null && mapZoneUnlocked[i] == false && level > zone.levelStart - 2)                    
            {
                return true;
            }            
        }
        return false;
    }

    public int GetEpisode()
    {
        int currLevel = GameData.Instance.GetLevelInfo().GetHighestLevelComplete();
        return GetEpisode(currLevel);
    }

    /// <summary>
    /// Returns a one-based episode number and stops at the first zone whose levelStart exceeds the
    /// level, so zones must be sorted by levelStart. Example: starts 1, 31, 61 and level 45 give 2;
    /// level 0 breaks at once and keeps the default 1.
    /// </summary>
    public int GetEpisode(int level)
    {
        int episodeNumber = 1;

        for (int i = 0; i < MapZoneData.getDataCount(); i++)
        {
            MapZoneData.Data zone = MapZoneData.getData(i);
            if (zone != null)
            {
                if (zone.levelStart <= level)
                {
                    episodeNumber = i + 1;
                }
                else
                {
                    break;
                }
            }
        }
        return episodeNumber;
    }
    /// <summary>
    /// Formats the server-adjusted UTC time with the current culture's default DateTime format.
    /// </summary>
    public string GetCurrentTimeString()
    {
        DateTime currTime = DateTime.UtcNow;

        if (deviceTimeOffsetFromServer != 0)
        {
            currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
        }

        return string.Empty + currTime;
    }

    /// <summary>
    /// Turns each AudioSource on objects with the given tag on or off; tagged objects without one
    /// are skipped.
    /// </summary>
    private void ToggleSound(string tag, bool isEnabled)
    {
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag(tag))
        {
            AudioSource audio = obj.GetComponent<AudioSource>();
            if (audio)
            {
                audio.enabled = isEnabled;
            }
        }
    }

    /// <summary>
    /// True when currLevel is the level just before a locked zone's gate. Example: a locked zone
    /// with levelStart 31 matches currLevel 29; a zone starting at 1 or below never matches.
    /// </summary>
    public bool HasReachedLockedLevelGate(int currLevel)
    {
        for (int i = 0; i < MapZoneData.getDataCount(); i++)
        {
            if (!mapZoneUnlocked[i])
            {
                MapZoneData.Data map = MapZoneData.getData(i);
                if (map != null)
                {
                    if (map.levelStart > 1 && currLevel == map.levelStart - 2)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    // if the level index is the start of a locked map zone, return the mapzone index of the previous map zone, else return -1
    // this is mainly for the MapUnlockedAnim, and for highlighting the gold bar at in the bottom hud
    public int GetMatchingGate(int levelIndex)
    {
        for (int i = 0; i < MapZoneData.getDataCount(); i++)
        {
            MapZoneData.Data map = MapZoneData.getData(i);
            if (levelIndex == map.levelStart)
            {
                // Example: zone starts 1, 31, 61 and levelIndex 31 gives 0. A match on zone 0 also
                // returns -1, the same as no match.
                return i - 1;
            }
        }

        return -1;
    }

    // the first locked gate, either the first Mapzone that isnt unlocked,
    // or the highest (if all mapzones are unlocked)
    public int GetFirstLockedGate()
    {
        // Example: {T,T,F,F} gives 2; when every zone is unlocked the loop runs out and the zone
        // count is returned, one past the last index.
        int currRange = 0;
        for (; currRange < MapZoneData.getDataCount(); currRange++)
        {
            if (!mapZoneUnlocked[currRange])
            {
                return currRange;
            }
        }

        return currRange;
    }

    public int GetGateLevel(int gateNum)
    {
        // gateNum goes straight to MapZoneData.getData, and the zone's levelStart is returned.
        MapZoneData.Data map = MapZoneData.getData(gateNum);
        return map.levelStart;
    }

    /// <summary>
    /// Fills the three pregame booster slots in the UI from the level type's booster list. Each
    /// type is converted to its time-limit equivalent. Unused slots are sent as _Count, count 0,
    /// locked, with no unlock text.
    /// </summary>
    public void AddPregameBoostersToSFUI(ELevelType levelType)
    {
        if (sfUI != null)//we cant use bsterts outside the game anyway?
        {
            // The level type is converted by enum name, so ELevelType and LevelTypeData.ELevelType
            // must share member names; Enum.Parse throws on a name missing from the target.
            LevelTypeData.Data ltype = LevelTypeData.getData((int)System.Enum.Parse(typeof(LevelTypeData.ELevelType), System.Enum.GetName(typeof(ELevelType), levelType)));

            if (ltype != null)
            {
                BoosterInfo.BoosterType leftType = BoosterInfo.BoosterType._Count;
                BoosterInfo.BoosterType middleType = BoosterInfo.BoosterType._Count;
                BoosterInfo.BoosterType rightType = BoosterInfo.BoosterType._Count;


                // One booster goes in the middle slot, two fill left and middle, three fill all
                // slots. Any other count leaves the UI unchanged.
                if (ltype.boosterTypes.Count() == 1)
                {
                    middleType = BoosterInfo.GetEquivalentBooster(ltype.boosterTypes[0], ELimitType.TimeLimit);

                    string middleUnlockLevel = Strings.level + " " + BoosterInfo.getData((int)middleType).unlockLevel;
                    sfUI.SetAvailableBoosters(leftType, 0, true, string.Empty, middleType, boosterInfo.BoosterList[(int)middleType].boosterCount, boosterInfo.BoosterList[(int)middleType].isLocked, middleUnlockLevel, rightType, 0, true, string.Empty);
                }
                else if (ltype.boosterTypes.Count() == 2)
                {

                    leftType = BoosterInfo.GetEquivalentBooster(ltype.boosterTypes[0], ELimitType.TimeLimit);
                    middleType = BoosterInfo.GetEquivalentBooster(ltype.boosterTypes[1], ELimitType.TimeLimit);
                    string leftUnlockLevel = Strings.level + " " + BoosterInfo.getData((int)leftType).unlockLevel;
                    string middleUnlockLevel = Strings.level + " " + BoosterInfo.getData((int)middleType).unlockLevel;

                    sfUI.SetAvailableBoosters(leftType, boosterInfo.BoosterList[(int)leftType].boosterCount, boosterInfo.BoosterList[(int)leftType].isLocked, leftUnlockLevel, middleType, boosterInfo.BoosterList[(int)middleType].boosterCount, boosterInfo.BoosterList[(int)middleType].isLocked, middleUnlockLevel, rightType, 0, true, string.Empty);

                }
                else if (ltype.boosterTypes.Count() == 3)
                {
                    leftType = BoosterInfo.GetEquivalentBooster(ltype.boosterTypes[0], ELimitType.TimeLimit);

                    middleType = BoosterInfo.GetEquivalentBooster(ltype.boosterTypes[1], ELimitType.TimeLimit);

                    rightType = BoosterInfo.GetEquivalentBooster(ltype.boosterTypes[2], ELimitType.TimeLimit);
                    string leftUnlockLevel = Strings.level + " " + BoosterInfo.getData((int)leftType).unlockLevel;
                    string middleUnlockLevel = Strings.level + " " + BoosterInfo.getData((int)middleType).unlockLevel;
                    string rightUnlockLevel = Strings.level + " " + BoosterInfo.getData((int)rightType).unlockLevel;

                    sfUI.SetAvailableBoosters(leftType, boosterInfo.BoosterList[(int)leftType].boosterCount, boosterInfo.BoosterList[(int)leftType].isLocked, leftUnlockLevel, middleType, boosterInfo.BoosterList[(int)middleType].boosterCount, boosterInfo.BoosterList[(int)middleType].isLocked, middleUnlockLevel, rightType, boosterInfo.BoosterList[(int)rightType].boosterCount, boosterInfo.BoosterList[(int)rightType].isLocked, rightUnlockLevel);

                }
            }
        }
    }

    public void CleanupPregameBoosters()
    {
        // Empties every slot without returning boosters; ReturnPregameBoosters gives them back
        // first.
        for (int i = 0; i < Instance.pregameBoostersCount; i++) { Instance.pregameBoostersToUse[i] = BoosterInfo.BoosterType._Count; }
    }
    public void ReturnPregameBoosters()
    {
        for (int i = 0; i < Instance.pregameBoostersCount; i++)
        {
            // Each filled slot gives back one booster through ChangeBoosterAmount. The slots are
            // left as they are, and a positive amount does not touch sessionBoostersUsed.
            if (Instance.pregameBoostersToUse[i] != BoosterInfo.BoosterType._Count)
            {
                Debug.Log("Return Booster: " + Instance.pregameBoostersToUse[i]);
                Instance.ChangeBoosterAmount((int)Instance.pregameBoostersToUse[i], 1);
            }
        }
    }

    public void SetMessageCenterNumMessages(int numMessages)
    {
        if (sfUI == null) { return; }
        sfUI.SetNumberMessages(numMessages);
    }

    public void AddAllMessageCenterMessagesToSFUI()
    {
        // The message count is read once before the loop starts.
        for (int i = 0, cnt = GetMessageCenterData().getMessageCount(); i < cnt; i++)
        {
            AddMessageCenterMessageToSFUI(i);
        }
    }

    /// <summary>
    /// Turns one stored message into a UI entry. Its title and body come from localized format
    /// strings, with a gift flag that only the request types compute from SocialData. A None or
    /// unknown type is logged, and nothing is added.
    /// </summary>
    public void AddMessageCenterMessageToSFUI(int messageIndex)
    {
        if (sfUI == null)
        {
            return;
        }

        string title = null;
        string message = null;

        MessageCenterData.MessageCenterMessage messageCenterMessage = GetMessageCenterData().getMessage(messageIndex);

        // Only matter if it's in request messages: ask for life and request for items
        SocialFriend socialFriend = GetSocialManager().getFriendWithId(messageCenterMessage.senderId);
        // Defaults to true, so types that don't set it are shown as giftable.
        bool canGift = true;

        switch (messageCenterMessage.type)
        {
            case MessageCenterData.MessageCenterMessageType.RequestLife:
                Debug.Log("Request Life!");
                title = Strings.messageCenterRequestLifeTitle;
                message = string.Format(Strings.messageCenterRequestLifeBody, messageCenterMessage.senderName);
                canGift = GetSocialData().CanGiftLifeToFriend(socialFriend);
                break;

            case MessageCenterData.MessageCenterMessageType.RequestItem:
                Debug.Log("Request Item!");
                title = Strings.messageCenterRequestItemTitle;
                // Item requests show episodeIndex + 1, so the stored index is zero-based.
                message = string.Format(Strings.messageCenterRequestItemBody, messageCenterMessage.senderName, messageCenterMessage.episodeIndex + 1);
                canGift = GetSocialData().CanGiftItemToFriend(socialFriend);
                break;

            case MessageCenterData.MessageCenterMessageType.GiveLife:
                Debug.Log("Give Life!");
                title = Strings.messageCenterGiveLifeTitle;
                if (messageCenterMessage.lifeQuantity == 1)
                {
                    message = string.Format(Strings.messageCenterGiveLifeBody, messageCenterMessage.senderName);
                }
                else
                {
                    message = string.Format(Strings.messageCenterGiveMultipleLivesBody, messageCenterMessage.senderName, messageCenterMessage.lifeQuantity);
                }
                break;

            case MessageCenterData.MessageCenterMessageType.GiveItem:
                Debug.Log("Give Item!");
                title = Strings.messageCenterGiveItemTitle;
                message = string.Format(Strings.messageCenterGiveItemBody, messageCenterMessage.senderName);
                canGift = true;
                break;

            case MessageCenterData.MessageCenterMessageType.GiveClothing:
                Debug.Log("Give Clothing!");
                title = Strings.messageCenterGiveClothingTitle;
                message = string.Format(Strings.messageCenterGiveClothingBody, messageCenterMessage.senderName);
                canGift = true;
                break;

            case MessageCenterData.MessageCenterMessageType.GiveCurrency:
                Debug.Log("Give Currency!");
                // Currency type 0 is coins and 1 is stars; any other value leaves title and
                // message null.
                if (messageCenterMessage.currencyType == 0)
                {
                    title = Strings.messageCenterGiveCoinsTitle;
                    message = string.Format(Strings.messageCenterGiveCoinsBody, messageCenterMessage.senderName, messageCenterMessage.currencyQuantity);
                }
                else if (messageCenterMessage.currencyType == 1)
                {
                    title = Strings.messageCenterGiveStarsTitle;
                    message = string.Format(Strings.messageCenterGiveStarsBody, messageCenterMessage.senderName, messageCenterMessage.currencyQuantity);
                }

                canGift = true;
                break;

            case MessageCenterData.MessageCenterMessageType.ReturnItem:
                Debug.Log("Return Item!");
                title = Strings.messageCenterReturnItemTitle;
                message = string.Format(Strings.messageCenterReturnItemBody, messageCenterMessage.senderName, messageCenterMessage.episodeIndex);
                break;

            case MessageCenterData.MessageCenterMessageType.GiveBooster:
                Debug.Log("Give Booster!");
                title = Strings.messageCenterGiveBoosterTitle;
                message = string.Format(Strings.messageCenterGiveBoosterBody, messageCenterMessage.senderName, messageCenterMessage.boosterQuantity, BoosterInfo.getData(messageCenterMessage.boosterType).boosterName);
                break;

            case MessageCenterData.MessageCenterMessageType.None:
            default:
                Debug.LogError("No Message Type!");
                return;
        }

        // The sender picture is read from a cache file named after the sender id with ".jpg" in
        // persistentDataPath.
        StringBuilder facebookPicturePath = new StringBuilder(Application.persistentDataPath).Append("/").Append(messageCenterMessage.senderId).Append(".jpg");

        sfUI.AddMessage(title, message, messageCenterMessage.type, facebookPicturePath.ToString(), canGift);
    }

    public string GetPurchaseLocation()
    {
        return Instance.lastPurchaseUI.ToString();
    }

    /// <summary>
    /// Grants a purchased product. It looks the product up by expId, counts the purchase unless
    /// restoring, and records analytics with a duplicate-receipt check. It then adds stars and
    /// coins, saves with upload and plays a purchase sound. Unknown expIds return without any
    /// effect.
    /// </summary>
    public void IAPIntoGameData(int expId, bool restore)
    {
        IAPInfo.Data purchase = null;
        // Matches on each entry's expId field, not on its list position.
        for (int i = 0; i < IAPInfo.getDataCount(); i++)
        {
            IAPInfo.Data info = IAPInfo.getData(i);
            if (info.expId == expId)
            {
                purchase = info;
                break;
            }
        }
        if (purchase == null)
        {
            return;
        }

        if (!restore)
        {
            Instance.GetPlayerData().numPurchases++;
        }

        // Analytics Event Setup
        string purchaseLocation = GetPurchaseLocation();
        string productBought = "Unknown";
        int itemQuantity = 0;

        if (purchase != null)
        {
            productBought = purchase.name;

            GameAnalytics gameAnalytics = GameAnalytics.GetInstance();

            // Get total purchase quantity - "Item Quantity"
            for (int i = 0; i < purchase.packQuantity.Length; ++i)
            {
                itemQuantity += purchase.packQuantity[i];
            }

            // Analytics and the duplicate-receipt check only run for non-restore purchases outside
            // the Unity editors and when GameAnalytics exists. In the editor, the same receipt can
            // grant twice.
            if (restore == false && Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor && gameAnalytics != null)
            {
                string storedTransactionReceipt = IAPUnityShell.GetLastTransactionReceipt();

                if (storedTransactionReceipt == null)
                {
                    storedTransactionReceipt = "NullReceipt";
                    Debug.LogError("Null Transaction Receipt");
                }
                else
                {
                    Debug.Log("Good Receipt =" + storedTransactionReceipt);
                }

                // A receipt equal to the last granted one ends the method before any currency is
                // added. The new receipt is remembered and saved with the next Save.
                if (storedTransactionReceipt == lastTransactionReceipt)
                {
                    Debug.Log("Duplicate Transaction, discard");
                    return;
                }
                lastTransactionReceipt = storedTransactionReceipt;

                // The analytics receipt length is the receipt's ASCII byte count.
                int receiptLength = System.Text.Encoding.ASCII.GetByteCount(storedTransactionReceipt);
                string currency = purchase.currencyCode;
                int purchaseDuration = IAPUnityShell.GetLastPaymentDuration(); // "Time To Payment Success"
                int starCount = 0;
                int coinCount = 0;
                // Totals star and coin packs separately for analytics; other pack types count only
                // toward itemQuantity.
                for (int i = 0; i < purchase.packIDs.Count(); i++)
                {
                    switch (purchase.packIDs[i])
                    {
                        case IAPInfo.IAPPacks.Stars1:
                        case IAPInfo.IAPPacks.Stars2:
                        case IAPInfo.IAPPacks.Stars3:
                        case IAPInfo.IAPPacks.Stars4:
                        case IAPInfo.IAPPacks.Stars5:
                            starCount += purchase.packQuantity[i];
                            break;

                        case IAPInfo.IAPPacks.Coins1:
                        case IAPInfo.IAPPacks.Coins2:
                        case IAPInfo.IAPPacks.Coins3:
                        case IAPInfo.IAPPacks.Coins4:
                        case IAPInfo.IAPPacks.Coins5:
                            coinCount += purchase.packQuantity[i];
                            break;

                        default:
                            break;
                    }
                }
                gameAnalytics.RecordInAppPurchase(expId, starCount, coinCount, GetLevelInfo().GetHighestLevelComplete() + 2,
                    GetPlayerData().TotalPremiumCurrency, GetPlayerData().TotalCoins, purchase.unformattedPrice, currency, storedTransactionReceipt, receiptLength,
                    purchaseDuration, purchaseLocation, productBought, itemQuantity, sfUI.userInvokedIAP, purchase.productId);
            }

            // The actual grant, run whether or not analytics ran; star packs add premium currency
            // and coin packs add coins.
            for (int i = 0; i < purchase.packIDs.Count(); i++)
            {
                switch (purchase.packIDs[i])
                {
                    case IAPInfo.IAPPacks.Stars1:
                    case IAPInfo.IAPPacks.Stars2:
                    case IAPInfo.IAPPacks.Stars3:
                    case IAPInfo.IAPPacks.Stars4:
                    case IAPInfo.IAPPacks.Stars5:
                        GetPlayerData().AddPremiumCurrency(purchase.packQuantity[i], false);
                        break;

                    case IAPInfo.IAPPacks.Coins1:
                    case IAPInfo.IAPPacks.Coins2:
                    case IAPInfo.IAPPacks.Coins3:
                    case IAPInfo.IAPPacks.Coins4:
                    case IAPInfo.IAPPacks.Coins5:
                        GetPlayerData().AddCoins(purchase.packQuantity[i], false, true);
                        break;

                    default:
                        break;
                }
                // Incremented once per pack entry, so a product with two packs adds 2 to
                // sessionPurchasesMade.
                sessionPurchasesMade++;
            }

            Save(true, true, false);

            // Picks the star sound when the first pack's enum value is at or below Stars5, which
            // relies on the star packs coming first in IAPPacks.
            AudioClips.PlaySound(((int)purchase.packIDs[0] <= (int)IAPInfo.IAPPacks.Stars5 ? EAudioClips.Audio_PurchaseStars : EAudioClips.Audio_PurchaseCoins));
        }
    }

    /// <summary>
    /// Same stepping as GetTimeToNextLifeSeconds, but returns zero when lives are full and the
    /// TimeSpan instead of whole seconds.
    /// </summary>
    public TimeSpan GetTimeToNextLife()
    {
        if (playerData.isAtMaxLives())
        {
            return new TimeSpan(0);
        }

        DateTime nextTime = lastLifeRewaredDateTime.AddMinutes(delayToNextFreeLife);
        DateTime currTime = DateTime.UtcNow;
        if (deviceTimeOffsetFromServer != 0)
        {
            currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
        }

        TimeSpan ts = nextTime.Subtract(currTime);
        while(ts.CompareTo(System.TimeSpan.Zero) < 0)
        {
            nextTime = nextTime.AddMinutes(delayToNextFreeLife);
            ts = nextTime.Subtract(currTime);
        }
        return ts;
    }

    /// <summary>
    /// Credits lives earned since lastLifeRewaredDateTime, one per full interval, and moves the
    /// timestamp forward by the time consumed. At full lives it pins the timestamp to now so
    /// regeneration starts from the moment a life is spent. Any change redraws the HUD timers when
    /// a timer screen is showing.
    /// </summary>
    private void UpdateLives(bool forceUpdateUI = false)
    {
        TimeSpan ts = new TimeSpan(0);
        DateTime currTime = DateTime.UtcNow;

        if(deviceTimeOffsetFromServer != 0)
        {
            
            currTime = currTime.AddSeconds(deviceTimeOffsetFromServer);
        }

        // At full lives the timestamp only moves forward to now; a timestamp already ahead of now
        // is left unchanged.
        if (playerData.isAtMaxLives())
        {
            ts = currTime.Subtract(lastLifeRewaredDateTime);
            if (ts.CompareTo(System.TimeSpan.Zero) > 0)
            {
                lastLifeRewaredDateTime = currTime;
            }

        }
        else
        {

            do
            {
                ts = currTime.Subtract(lastLifeRewaredDateTime);

                // Strictly more than one interval is needed. Example: delay 30, last 10:00, now
                // 11:05 and 3 of 5 lives: 65 minutes gives a life and last 10:30, 35 minutes gives
                // another, which reaches the maximum, so last becomes 11:05 and the loop stops.
                if (ts.CompareTo(System.TimeSpan.Zero) > 0 && ts.TotalMinutes > delayToNextFreeLife)
                {
                    PlayerData player = GetPlayerData();
                    player.Lives = player.Lives + 1;
                    lastLifeRewaredDateTime = lastLifeRewaredDateTime.AddMinutes(delayToNextFreeLife);

                    forceUpdateUI = true;
                    if (player.isAtMaxLives())
                    {
                        lastLifeRewaredDateTime = currTime;
                        break;
                    }
                }
                else if (ts.CompareTo(System.TimeSpan.Zero) < 0)
                {
                    // Handles a timestamp in the future: if it is more than delay × maxLives
                    // minutes ahead, it is pulled back to now plus delay × (maxLives − 1).
                    // Example: delay 30 and max 5 reset anything over 150 minutes ahead to now
                    // plus 120.
                    ts = lastLifeRewaredDateTime.Subtract(currTime);

                    // if, lifeRewaredDateTime is way off, we will reset it into the past
                    if (ts.TotalMinutes > delayToNextFreeLife * GetPlayerData().GetMaxNumLives())
                    {
                        lastLifeRewaredDateTime = currTime.AddMinutes(delayToNextFreeLife * (GetPlayerData().GetMaxNumLives() - 1));
                        forceUpdateUI = true;
                    }

                    break;
                }
                
            } while (ts.CompareTo(System.TimeSpan.Zero) > 0 && ts.TotalMinutes > delayToNextFreeLife);
        }

        // The redraw only happens while the map HUD or one of the two timer popups is active.
        if (forceUpdateUI)
        {
            if (sfUI.IsUIActive(ScaleformUI.UIScreen.MapHUD) || sfUI.IsPopupActive(global::PopUps.Popup.OutOfLivesTimer) || sfUI.IsPopupActive(global::PopUps.Popup.ItemsPlayTimer))
            {
                sfUI.UpdateLifeTimer(GetTimeToNextLifeSeconds());
                sfUI.UpdateHammerTimer((int)GetTimeToNextChallenge());
            }
        }
    }

    /// <summary>
    /// Maps the system language to the game's own two-letter codes, which differ from ISO codes for
    /// some languages (for example "SP", "GE"). Korean, Russian, Japanese and unlisted languages
    /// fall back to "EN".
    /// </summary>
    public string GetTwoLetterISOSystemLanauge
    {
        get
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English: return "EN";
                case SystemLanguage.Korean: return "EN";
                case SystemLanguage.Russian: return "EN";
                case SystemLanguage.Italian: return "IT";
                case SystemLanguage.Spanish: return "SP";
                case SystemLanguage.French: return "FR";
                case SystemLanguage.Chinese: return "ZH";
                case SystemLanguage.German: return "GE";
                case SystemLanguage.Portuguese: return "PT";
                case SystemLanguage.Japanese: return "EN";
                default: return "EN";
            }
        }
    }

    // Return the friend score based on the ID
    public SocialFriend GetFriendsHighScoreID(string facebookID)
    {
        // Searches the list stored by HighScoreCallback, so it needs a high-score request to have
        // completed first; returns null when no friend has that id.
        int numHighScoresFriends = pHighScores.Count;
        for (int i = 0; i < numHighScoresFriends; i++)
        {
            if (pHighScores[i].socialFriend.getUserId() == facebookID)
            {
                return pHighScores[i].socialFriend;
            }
        }

        return null;
    }

    /// <summary>
    /// Without a Facebook login, the board shows only the player at rank 1 with the level's high
    /// score. Otherwise the old list is cleared and scores are requested; the result comes back
    /// through HighScoreCallback.
    /// </summary>
    public void GetFriendHighScores(int levelIndex)
    {
        Debug.Log("KT - GetFriendHighScores Level: " + levelIndex);
        if (socialManager != null)
        {
            Debug.Log("KT - GetFriendHighScores socialManager != null");
            if (!socialManager.isLoggedIn(SocialServiceType.SocialServiceType_Facebook))
            {
                Debug.Log("KT - GetFriendHighScores not logged into Facebook");
                sfUI.AddHighScore(Strings.me, 1, levelInfo.GetLevelHighscore(levelInfo.GetSelectedLevelIndex()),
                    false, string.Empty, string.Empty);
                sfUI.DisplayHighscoreFriendMessage(false, Strings.checkFriends);
                playerData.GetCurrLvlNumFriends = 0;
                playerData.GetCurrLvlPlayerRank = 1;
            }
            else
            {
                Debug.Log("KT - GetFriendHighScores logged into Facebook");
                // Clear highscore queue to avoid incorrect result on low network bandwidth situation.
                sfUI.ClearHighScoreList();
                socialManager.getHighScoresForLevel(levelIndex, HighScoreCallback, this);
            }
        }
    }

    public void ChangeBoosterAmount(int booster, int changeAmt)
    {
        // Negative changes count as boosters used. Example: changeAmt −2 adds 2 to
        // sessionBoostersUsed.
        Instance.Boosters[booster].boosterCount += changeAmt;
        if (changeAmt < 0)
        {
            sessionBoostersUsed -= changeAmt;
        }
    }


    public void CheckShopSetup()
    {
        if (sfUI != null)
        {
            sfUI.CheckShopSetup();
        }
    }
    public void RefreshDLC()
    {
        if (sfUI != null)
        {
            sfUI.RefreshDLC();
        }
    }

    public string GetSwrveValue(string resourceName, string attribute)
    {
        // Returns an empty string when no wrapper exists yet.
        return Instance.Swrve != null ? swrve.GetSwrveValue(resourceName, attribute) : string.Empty;
    }

    public string GetSwrveChangedResourceNames()
    {
        return swrve.GetChangedResourceNames();
    }

    /// <summary>
    /// Returns the name of the cinematic tied to levelName and records its index in
    /// lastLoadedCinematic, or an empty string. Intro and outro cinematics are told apart by name
    /// length. An intro is refused at the first matching level while canTriggerCinematics is false.
    /// </summary>
    public string isCinematicAttached(string levelName, bool intro)
    {
        int currentActiveLevelIndex = GetLevelInfo().GetSelectedLevelIndex();//find the level that we are about to start-> good for cinematics

        Debug.Log("Should we start a a cinematic for level=" + levelName + "Number[" + currentActiveLevelIndex + "] In-Out=" + intro);
        Debug.Log("The lastloaded Cinematic=" + lastLoadedCinematic.cinematicId);
        Debug.Log("Level State = " + GetLevelInfo().GetLevelState(currentActiveLevelIndex));
        Debug.Log("Level Score = " + GetLevelInfo().GetLevelHighscore());

        int cinematicCount = 0;

        for (int i = 0; i < CinematicInfo.getDataCount(); i++)
        {
            if (CinematicInfo.getData(i).CinematicName.Length > 0)
            {
                ++cinematicCount;
            }

            if (CinematicInfo.getData(i).StartLevel.Equals(levelName))
            {
                Debug.Log("Found a matching Level at[" + i + "] " + CinematicInfo.getData(i).CinematicName);
                if (intro && !canTriggerCinematics)
                {
                    return string.Empty;
                }
                // An intro must have a name as long as "Cinematic00b" (12 characters) and an outro
                // one as long as "Cinematic00" (11); the first entry that fits is returned.
                if ((intro && CinematicInfo.getData(i).CinematicName.Length == ("Cinematic00b").Length) ||
                    (!intro && CinematicInfo.getData(i).CinematicName.Length == ("Cinematic00").Length))
                {
                    Debug.Log("And set the lastLoadedCinematic=" + currentActiveLevelIndex);
                    lastLoadedCinematic.cinematicId = i;
                    return CinematicInfo.getData(i).CinematicName;
                }
            }
        }

        Debug.Log("Did not Find any cinematic!");
        return string.Empty;
    }

    private void PlayCinematicAudio(string soundEffect)
    {//Might be useful to play some of our cutscene audio from the scaleform side.
        Debug.Log("PLAY AUDIO=" + soundEffect);
    }

    /// <summary>
    /// Records which cinematic entry was last chosen by isCinematicAttached and whether the player
    /// skipped it in Update.
    /// </summary>
    public struct CinematicDetail
    {
        public int cinematicId;
        public bool skipped;
    }

    /// <summary>
    /// Saves with upload only when at least one tutorial counter is pending (0 or more), and resets
    /// each copied counter to −1.
    /// </summary>
    public void SaveTutorialProgress()
    {
        if (tempHighestMapTutorialSeen >= 0 || tempHighestShopTutorialSeen >= 0)
        {
            if (tempHighestMapTutorialSeen >= 0)
            {
                GetPlayerData().highestMapTutorialSeen = Instance.tempHighestMapTutorialSeen;
                tempHighestMapTutorialSeen = -1;
            }
            if (tempHighestShopTutorialSeen >= 0)
            {
                GetPlayerData().highestShopTutorialSeen = Instance.tempHighestShopTutorialSeen;
                tempHighestShopTutorialSeen = -1;
            }
            Save(true, true, false);
        }
    }

    /// <summary>
    /// Static so it can be passed as a social manager callback; it writes to the singleton. The
    /// list is kept even on failure, but display is only scheduled on success, with a 2-second wait
    /// for images.
    /// </summary>
    static private void HighScoreCallback(object pUserData, List<LorvalorSocialManager.HighScore> highScores, int levelIndex, bool success)
    {
        // keep the highscores in the Gamedata class
        GameData me = GameData.Instance;
        me.pHighScores = highScores;
        // Param 'success' is true when sucessfully retrieved high scores from back end REGARDLESS of high scores returned or not.
        // Thus, do not display if not successful.
        if (success)
        {
            me.shouldDisplayHighScoreFriends = true;
            me.highScoreTimer = 2.0f;
        }
    }

    /// <summary>
    /// Fills the UI high-score list in the order received, with rank i + 1, and records the
    /// player's own rank and the friend count on PlayerData.
    /// </summary>
    private void displayHighScores()
    {
        LorvalorSocialManager socialManager = GetSocialManager();
        SocialService fbService = socialManager.getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        string cacheDirPath = Application.persistentDataPath + "/";
        string fbUserId = socialManager.getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook).getUserId();

        if (pHighScores.Count > 0)
        {
            for (int i = 0; i < pHighScores.Count; i++)
            {
                bool isMe = pHighScores[i].socialFriend.getUserId().Equals(fbService.getUserId());
                string picPath = pHighScores[i].socialFriend.getUserImageUrl().Length == 0 ? string.Empty : cacheDirPath + pHighScores[i].socialFriend.getUserId() + ".jpg";
                string userID = isMe ? string.Empty : pHighScores[i].socialFriend.getUserId();
                bool canGift = isMe ? false : GetSocialData().CanGiftLifeToFriend(pHighScores[i].socialFriend);

                Debug.LogError("No ANDROID Picture on Level Window");
                // Whatever picture path was built above is cleared, so each row is added without a
                // picture.
                picPath = string.Empty;

                // Names are shortened to first name plus last initial. Example: first "Ada", last
                // "Lovelace" gives "Ada L".
                string name = pHighScores[i].socialFriend.getFirstName();
                if (pHighScores[i].socialFriend.getLastName().Length > 0)
                {
                    name += " " + pHighScores[i].socialFriend.getLastName().Substring(0, 1);
                }
                sfUI.AddHighScore(name, i + 1, pHighScores[i].score, canGift, picPath, isMe ? string.Empty : userID);

                // clear PlayerData stored friend value (for display)
                if (isMe == true)
                {
                    playerData.GetCurrLvlPlayerRank = i + 1;
                }
            }
        }

        playerData.GetCurrLvlNumFriends = pHighScores.Count;
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            sfUI.DisplayHighscoreFriendMessage(false, string.Empty);
        }
        Debug.LogError("Exit highscores");
        Handheld.StopActivityIndicator();
    }

    private bool purchaseTimeoutStarted = false;
    private float purchaseTimeoutTimer = 0.0f;
    private const float purchaseTimeoutLength = 60.0f;

    /// <summary>
    /// Starting while a timeout is running does not reset it; stopping only clears the flag, and
    /// the timer is reloaded to 60 seconds on the next start.
    /// </summary>
    public void SetPurchaseTimeout(bool start)
    {
        if (start && !purchaseTimeoutStarted)
        {
            purchaseTimeoutTimer = purchaseTimeoutLength;
            purchaseTimeoutStarted = true;
        }
        else if (!start)
        {
            purchaseTimeoutStarted = false;
        }
    }

	/// <summary>
	/// These date callbacks only write their argument to the log.
	/// </summary>
	public void Day(string day){
		Debug.Log ("UNITY-Day=" + day);
	}
	public void Month(string month){
		Debug.Log ("UNITY-Month=" + month);
	}
	public void Year(string year){
		Debug.Log ("UNITY-Day=" + year);
	}

    /// <summary>
    /// Native store callback: it records the product and takes the same failure path as a timeout
    /// or cancelled purchase.
    /// </summary>
    public void PurchaseFailed(string Product)
    {
        Debug.Log("PurchaseFailed" + Product);
        productID = Product;
        IAPCallback("DlcPurchaseFail"); // prolly just needs the same path, the method looks like it has a good method for the failure stuff.
    }

    public void TransactionID(string transaction)
    {
        transactionID = transaction;
    }

    public void TransactionTime(string time)
    {
        transactionTime = time;
    }

    public void TransactionReceipt(string receipt)
    {
        transactionReceipt = receipt;
    }

    public string getTransactionID()
    {
        return transactionID;
    }

    public string getTransactionTime()
    {
        return transactionTime;
    }

    public string getTransactionReceipt()
    {
        return transactionReceipt;
    }

    /// <summary>
    /// Native success callback: it finds the product's IAPInfo entry and stores its list index in
    /// IAPUnityShell.lastExpId, then runs the "ReceiptSuccess" grant path. If several entries share
    /// the product id, the last one wins.
    /// </summary>
    public void TransactionComplete(string product)
    {
        productID = product;
        Debug.Log("Transaction Complete=" + productID);

        for (int i = 0; i < IAPInfo.getDataCount(); i++)
        {
            if (IAPInfo.getData(i).productId == product)
            {
                Debug.LogError("Found SKU=" + i);
                IAPUnityShell.lastExpId = i;
            }
        }

        Debug.Log("Transaction Receipt=" + transactionReceipt);
        Debug.Log("Transaction ID=" + transactionID);
        Debug.Log("Transaction Time=" + transactionTime);
        Debug.Log("LASTPURCHASE=" + Instance.lastPurchaseUI);

        IAPCallback("ReceiptSuccess");
    }

    public void TransactionFail()
    {
        Debug.LogError("Transaction Fail");
        IAPCallback("DlcPurchaseFail");
    }

    private static string reasonPurchaseFailed = "Failed";

    public void ReasonPurchaseFailed(string reason)
    {
        Debug.LogError("GOOGLE PURCHASE FAILED BECAUSE =" + reason);
        reasonPurchaseFailed = reason;
    }

    public string GetReasonPurchaseFailed()
    {
        Debug.LogError("GETTING THE REASON THE PURCHASE FAILED =" + reasonPurchaseFailed);
        return reasonPurchaseFailed;
    }

    public void ConsumePurchase(string sku)
    {
        Debug.LogError("PURCHASE CONSUMED = " + sku);

        // Shows the success popup only when the UI exists, the IAP warning has been shown and no
        // tutorial is visible.
        if (sfUI != null && iapWarningDisplayed && !sfUI.IsTutorialVisible)
        {
                showIAPConfirmationPopUp(Strings.IAPReceiptSuccessTitle, Strings.IAPReceiptSuccessContent, null);
        } 
    }

    /// <summary>
    /// Stores the raw store item JSON that AndroidGetDLCInfo reads later and reports the request as
    /// succeeded or failed through IAPCallback.
    /// </summary>
    public void GoogleShopItems(string sku)
    {
        Debug.LogError("Inside GoogleShopItems DLC SUCCESS=" + sku);
        //forAndroid
        androidShopItems = new JSONObject(sku);
        if (androidShopItems != null)
        {
            Debug.LogError("JSON file is OK! Success");
            androidShopItemString = sku;
            IAPCallback("DlcRequestSuccess");
        }
        else
        {
            Debug.LogError("JSON file was BAD! Fail");
            IAPCallback("DlcRequestFail");
        }
    }

    /// <summary>
    /// Copies the product id and price for one expId from the store JSON into dlcInfos. It returns
    /// false when no store items have arrived yet.
    /// </summary>
    public bool AndroidGetDLCInfo(int expId)
    {
        IAPInfo.Data iapData = IAPInfo.getData(expId);
        //need to double check the productID to make sure what we have is what the store has
        string tmpProductID = iapData.productId;
        Debug.LogError("Fetch DLC for:" + expId + "Product=" + tmpProductID);

        if (androidShopItems == null)
        {
            Debug.LogError("BAD! SHOP ITEMS NOT RETRIEVED ");
            return false;
        }

        JSONObject singleProductDetails = new JSONObject();
        singleProductDetails = androidShopItems.GetField(tmpProductID);

        string price = singleProductDetails.GetFieldString("price", string.Empty);
        string title = singleProductDetails.GetFieldString("title", string.Empty);
        Debug.Log("Price:" + price);
        Debug.Log("Name:" + title);

        IAPUnityShell.dlcInfos[expId].productId = tmpProductID;
        IAPUnityShell.dlcInfos[expId].price = singleProductDetails.GetFieldString("price", string.Empty);

        return true;
    }

    /// <summary>
    /// productIds is only logged; the native call always requests all shop items, and the answer
    /// arrives through GoogleShopItems.
    /// </summary>
    public void AndroidRefreshDlc(string productIds)
    {
        Debug.LogError("GOOGLE PLAY SHOP BUILD - Get Shop ItemsAndroidRefreshDlc=" + productIds);

        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass shopItems = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        shopItems.CallStatic("GetGoogleShopItems");
    }

    public void AmazonRefreshDlc(string[] productIds)
    {
        Debug.LogError("AMAZON STORE BUILD - Get Shop ItemsAndroidRefreshDlc=" + productIds);
    }

    public void AndroidEnteredForeground(string fromWhere)
    {
        Debug.Log("AndroidEnteredForeground-Unity " + fromWhere);
    }

    public void AndroidEnteredBackground(string fromWhere)
    {
        Debug.Log("AndroidEnteredBackground-Unity " + fromWhere);
    }

    /// <summary>
    /// Handles the native EULA dialog in stages. "abort" quits the app. The first "accept" shows
    /// the IAP warning, with the store name adjusted, and later ones are ignored. "accepted" marks
    /// the warning as shown and requests an interstitial through CBBinding. Once the warning is
    /// marked shown, every response is ignored.
    /// </summary>
    public void EULAResponse(string response)
    {
        Debug.LogError("EULA REsponse=" + response);

        if (iapWarningDisplayed)
        {
            return;
        }

        if (response.Equals("abort"))
        {
            Debug.Log("Player ABORTED EULA - EXIT");
            Application.Quit();
        }
        else if (response.Equals("accept"))//2nd callbabck
        {
            // The static flag keeps the warning from being shown twice when "accept" arrives more
            // than once.
            if (androidEULADone == true)
            {
                return;
            }
            androidEULADone = true;
            Debug.Log("Player ACCEPTED EULA - SHOW IAP WARNING");

            AndroidJNI.AttachCurrentThread();
            AndroidJavaClass eula = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
            string iapMsg = Strings.IAP_POPUP_DISCLAIMER;
            Debug.LogError(iapMsg);
            iapMsg = iapMsg.Replace("iTunes", "Google Play Store");
            Debug.LogError(iapMsg);
            eula.CallStatic("showIAP", "Warning!", iapMsg, "Continue");

        }
        else if (response.Equals("accepted"))//final callback
        {
            Debug.Log("WARNING READ, ALL DONE");
            iapWarningDisplayed = true;
            CBBinding.showInterstitial("Default");
        }
        else
        {
            Debug.Log("BAD EULA RESPONSE");
        }
    }

    /// <summary>
    /// Starts an HTTP request for the server timestamp with a 20-second timeout and marks the
    /// retrieve state as in progress. The query carries the app name, version and device
    /// identifiers and is escaped before sending.
    /// </summary>
    public void AndroidTimestamp()
    {
        Debug.LogError("ANDROID TIMESTAMP");

        androidRetrieveState = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_InProgress;
        string androidID = SystemShell.getDeviceID();
        string oldUDID = SystemShell.getDeviceID();
        string openUDID = SystemShell.getOpenUdid();
        string appName = SystemShell.getAppName();
        string appVersion = SystemShell.GetAppVersion();
        string vendorID = SystemShell.GetVendorIdentifier();
        

        string fireString = "http://cram.game.example/hoover/gettimestamp.php?a=" + appName
            + "&v=" + appVersion + "&u=" + androidID + "&ou=" + oldUDID;
        Debug.LogError("TimeStamp String1=" + fireString);
        string urlString = Uri.EscapeUriString(fireString);
        Debug.LogError("TimeStamp String2=" + urlString);

        androidUrl.NewRequest(urlString, GetTimestampSuccessCb, GetTimestampFailCb, this, 20.0f);
    }

    /// <summary>
    /// Parses the reply as Unix seconds and stores local minus server seconds. An empty reply
    /// stores 0 and still counts as success.
    /// </summary>
    public void GetTimestampSuccessCb(object pUserData, byte[] pData, UrlConnection u)
    {
        Debug.LogError("Get Timestamp CB Success=" + pData.Length);
        if (pData.Length > 0)
        {
            String tmp = System.Text.Encoding.Default.GetString(pData);
            double result = Convert.ToDouble(tmp);
            Debug.Log("Timestamp Data = " + result);


            TimeSpan span = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));

            // Example: local Unix time 5,090 seconds and server 5,000 gives an offset of 90.
            androidTimeOffsetFromServer = (int)span.TotalSeconds - (int)result;

            Debug.Log("Local / server timestamp difference: " + androidTimeOffsetFromServer);
        }
        else
        {

            androidTimeOffsetFromServer = 0;
        }
        androidRetrieveState = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success;
    }

    /// <summary>
    /// A failed request resets the offset to 0 and marks the state failed.
    /// </summary>
    public void GetTimestampFailCb(object pUserData, UrlConnection u)
    {
        Debug.LogError("GetTimestamp Failed");
        androidTimeOffsetFromServer = 0;
        androidRetrieveState = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail;
    }

    /// <summary>
    /// Opens a session in the same way as Start, through StartSession.
    /// </summary>
    public void ManifestDownloaded()
    {
        Debug.LogError("Manifest Was Downloaded");
        StartSession();
    }

    /// <summary>
    /// Waits for the manifest download. "OK" reuses the cached file, "ERROR" changes nothing, and
    /// any other text becomes the new cached manifest, from which the tracking flags are rolled and
    /// saved. If MixPanelSender ends up true, the native side is initialized and given the
    /// manifest.
    /// </summary>
    private IEnumerator LoadMixPanelManifest(WWW www)
    {
        yield return www;
        if (www.error == null)
        {
            string tmpManifest = string.Empty;
            if (string.Equals(www.text, "OK"))
            {
                if (System.IO.File.Exists(Application.persistentDataPath + "/mixmanifest"))
                {
                    tmpManifest = System.IO.File.ReadAllText(Application.persistentDataPath + "/mixmanifest");
                }
            }
            else if (string.Equals(www.text, "ERROR"))
            {
            }
            else
            {
                System.IO.File.WriteAllText(Application.persistentDataPath + "/mixmanifest", www.text);
                tmpManifest = www.text;
                JSONObject jObj = new JSONObject(www.text);
                int rate = (int)jObj.GetFieldNumber("r", 0);
                // The rate is a percentage: Random.Range(0, 100) on ints returns 0 to 99, so rate
                // 25 gives true in 25 of 100 cases. Rate 0 never does, and 100 or more always
                // does.
                if (UnityEngine.Random.Range(0, 100) < rate)
                {
                    MixPanelSender = true;
                }
                else
                {
                    MixPanelSender = false;
                }
                int rate_swrve = (int)jObj.GetFieldNumber("r_s", 0);
                if (UnityEngine.Random.Range(0, 100) < rate_swrve)
                {
                    SwrveSender = true;
                }
                else
                {
                    SwrveSender = false;
                }
                // The rolled flags are saved so later launches keep them until a new manifest
                // arrives.
                Save(false, false, false);

            }

            // With a cached "OK" reply, MixPanelSender is the value Load restored from the save.
            if (MixPanelSender)
            {
                Debug.Log("Init Manifest String=" + tmpManifest);
                AndroidJNI.AttachCurrentThread();
                AndroidJavaClass stamp = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");

                if (isDistribution)
                {
                    Debug.LogError("Production Build");
                    stamp.CallStatic("InitMixpanel", "YOUR_MIXPANEL_PROD_TOKEN");
                }
                else
                {
                    Debug.LogError("Development Build");
                    stamp.CallStatic("InitMixpanel", "YOUR_MIXPANEL_DEV_TOKEN");
                }

                stamp.CallStatic("MixpanelManifest", tmpManifest);
            }
            
        }

    }

    /// <summary>
    /// Sends the MD5 of the cached manifest, or "a" when none exists, so the server can answer "OK"
    /// when the cache is current. The reply is handled by the LoadMixPanelManifest coroutine.
    /// </summary>
    public void DownloadMixPanelManifest()
    {
        // Start a download of the given URL
        string manMd5 = "a";
        if (System.IO.File.Exists(Application.persistentDataPath + "/mixmanifest"))
        {
            string manifest = System.IO.File.ReadAllText(Application.persistentDataPath + "/mixmanifest");
            manMd5 = Md5Util.Md5(manifest);
        }

        WWW www = new WWW("http://cram.game.example/CRAMServer/ss.php"+
            "?h=" + manMd5 +
            "&u=" +
            "&ou=" + MirerelAnalytics.GetOpenUdid() +
            "&a=spandroid&vid=YOUR_VENDOR_ID&v=" + SystemShell.GetAppVersion());

        StartCoroutine(LoadMixPanelManifest(www));

    }

    /// <summary>
    /// On failure, a fixed fallback manifest is passed to the native side instead of a downloaded
    /// one.
    /// </summary>
    public void GetManifestFailCb(object pUserData, UrlConnection u)
    {
        Debug.LogError("GetManifest CB Failed - use hardcoded backup");
        string manManifest = "{\"r\":100,\"e\":[\"BP\",\"CC\",\"FP\",\"GC\",\"GE\",\"GP\",\"LC\",\"LL\",\"LP\",\"LS\",\"OT\",\"SB\",\"SI\",\"SL\",\"SR\",\"SS\",\"T1\",\"T10\",\"T11\",\"T12\",\"T13\",\"T14\",\"T15\",\"T16\",\"T17\",\"T2\",\"T3\",\"T4\",\"T5\",\"T6\",\"T7\",\"T8\",\"T9\",\"CP\",\"WV\",\"P\"]}";
        Debug.Log("Init Manifest String=" + manManifest);
        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass stamp = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        stamp.CallStatic("MixpanelManifest", manManifest);
    }

    /// <summary>
    /// Passes the reply to the native side as it is, even when it is empty.
    /// </summary>
    public void GetManifestSuccessCb(object pUserData, byte[] pData, UrlConnection u)
    {
        Debug.LogError("GetManifest CB EntryL=" + pData.Length);
        String tmp = System.Text.Encoding.Default.GetString(pData);
        Debug.LogError("GetManifest CB MessageL=" + tmp.Length);
        if (tmp.Length > 0)
        {
            Debug.LogError("GetManifest CB Success=" + tmp);
        }

        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass stamp = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        stamp.CallStatic("MixpanelManifest", tmp);
    }

    /// <summary>
    /// Asks the native plugin for connectivity. Without a connection it shows a message and returns
    /// false, but only when the UI exists; with no UI it returns true.
    /// </summary>
    public bool androidConnected()
    {
        Debug.LogError("check network in plugin");
        AndroidJNI.AttachCurrentThread();
        AndroidJavaClass stamp = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        bool inet = stamp.CallStatic<bool>("haveInternet");
        if (inet == false)
        {
            Debug.LogError("No internet, show message");
            if (sfUI != null)
            {
                sfUI.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.uhOh, Strings.NoInternetConnection, false, 0);
                sfUI.ShowPopup(PopUps.Popup.MessageWindow, Instance.purchaseLevel);
                return false;
            }
        }
        Debug.LogError("We have internet");
        return true;
    }

    /// <summary>
    /// Returns the wrapper itself, which is null until it has been created in Awake or Update.
    /// </summary>
    public MirerelSwrve getSwrve(){
        return swrve;
    }
} // GameData
