/*
 * Drives the main menu each frame. Start shows the quick-nav screen with input off, enters the
 * MainMenu Scaleform state, spawns the music and ambience prefabs and caches the Facebook login
 * state. HandleUI, called from Update, answers the confirmation and message popups and keeps the
 * settings login and notification toggles in step with the social manager, the network checks and
 * the preferences. It also reopens the about menu on request. The cached flags notificationsOn,
 * loggedIn and androidConnect let it push UI updates only when a value changes.
 */
using UnityEngine;
using SimpleJSON;

public class Menu : MonoBehaviour
{

	private ScaleformUI sfUI;
    private GameData pGameData;
	private bool notificationsOn = true;
    private bool loggedIn = false;
	private bool enableInput = true;
    private bool showSettingAgain = false;
    /// <summary>
    /// Seconds until the next internet check. It counts down every frame and is reset to 4 after
    /// each check.
    /// </summary>
    private float networkCheckTimer = 4f;
    private bool androidConnect = true;

    private int delayUIInputCounter = 0;

	// Use this for initialization
	private void Awake()
	{

	}

	void Start()
	{
        pGameData = GameData.Instance;
        sfUI = pGameData.GetComponent<ScaleformUI>();

		if(sfUI)
		{
			sfUI.ShowUI( ScaleformUI.UIScreen.GameQuickNav );
			sfUI.EnableUIInput( false, ScaleformUI.UIScreen.None );
			
			sfUI.ShowExitButtonQuickNav(false);
			sfUI.ShowPlayButtonsnQuickNav(true);
		}
		
    GameAnalytics.GetInstance().MainMenuEnter();

		// This should only be called once when the app starts
        if(sfUI)
        {
          sfUI.setScaleformState(ScaleformUI.gameStates.MainMenu);
        }

		if(musicTrack != null)
		{
			// The music source starts enabled only if music is on, and it is handed to a
			// MusicContainer on this object, if one exists, for fading.
			GameObject go = (GameObject)Instantiate(musicTrack);
			AudioSource src = go.GetComponent<AudioSource>();
			src.enabled = GameData.Instance.Prefs.IsMusicEnabled;
			
			musicContainer = GetComponent<MusicContainer>();
			if (musicContainer != null)
			{
				musicContainer.source = src;
			}

		}

		if(ambienceTrack != null)
		{
			GameObject go = (GameObject)Instantiate(ambienceTrack);
			AudioSource src = go.GetComponent<AudioSource>();
			src.enabled = GameData.Instance.Prefs.IsSFXEnabled;
		}

        loggedIn = pGameData.GetSocialManager().isLoggedIn(SocialServiceType.SocialServiceType_Facebook);
	}

    public bool GoToEggHatch = false;

	public GameObject musicTrack;
	public GameObject ambienceTrack;
	private MusicContainer musicContainer;

	public void Update()
	{
		this.HandleUI();
  }

	public void HandleUI()
	{
        // Once the game is exiting, no UI handling runs.
        if(GameData.Instance.gameIsExiting) {
          UnityEngine.Debug.LogError( "Exiting - ignore update loop" );
          return;
        }

        if(sfUI == null) {
          return;
        }

        if(networkCheckTimer > 0) {
          networkCheckTimer -= Time.deltaTime;
        }

        if(sfUI.IsPopupActive(PopUps.Popup.ConfirmationDialog)) {

          LorvalorSocialManager social = GameData.Instance.GetSocialManager();
          // The same confirmation popup serves both the friend-invite prompt and the delete-data
          // prompt; the social manager's flag tells them apart. Ok on the delete prompt deletes
          // player data and logs out of Facebook.
          if(social.isShowingFriendInvitePrompt()) {
            if(sfUI.PopupResult == PopUps.ResultType.Ok) {
              social.triggerInviteFriendDialog();
              sfUI.HidePopup();
            } else if(sfUI.PopupResult == PopUps.ResultType.No) {
              sfUI.HidePopup();
              social.setShowingFriendInvitePrompt(false);
            }

          } else if(sfUI.PopupResult == PopUps.ResultType.Ok) {
            GameData.Instance.DeletePlayerData();
            if(social != null) {
              social.logout(SocialServiceType.SocialServiceType_Facebook);
            }
            sfUI.HidePopup();
          } else if(sfUI.PopupResult == PopUps.ResultType.No) {
            sfUI.HidePopup();
          }
        } else if(sfUI.IsPopupActive(PopUps.Popup.MessageWindow)) {
          // PopupResult is reset after closing so the same Ok is not handled again next frame.
          if(sfUI.PopupResult == PopUps.ResultType.Ok) {
            sfUI.HidePopup();
            sfUI.PopupResult = PopUps.ResultType.None;
          }
        }

        //load up main menu settings UI with login status
        if(sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {

          bool androidConnectReached = androidConnect;
          // Between checks androidConnectReached keeps the last result, so the platform plugin is
          // asked at most once every 4 seconds while popups are open.
          if(networkCheckTimer <= 0)
          {
            networkCheckTimer = 4f;
            AndroidJNI.AttachCurrentThread();
            AndroidJavaClass jc = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
            androidConnectReached = jc.CallStatic<bool>("haveInternet");
          }
          if(loggedIn != pGameData.GetSocialManager().isLoggedIn(SocialServiceType.SocialServiceType_Facebook) || androidConnect != androidConnectReached)
          {
            androidConnect = androidConnectReached;
            // The toggle shows logged in only when the social manager reports a login and both the
            // engine's reachability and the plugin check report a connection.
            sfUI.SetSettingsSocialLoginState( pGameData.GetSocialManager().isLoggedIn( SocialServiceType.SocialServiceType_Facebook ) && Application.internetReachability != NetworkReachability.NotReachable && androidConnect);
            loggedIn = pGameData.GetSocialManager().isLoggedIn( SocialServiceType.SocialServiceType_Facebook ) && (Application.internetReachability != NetworkReachability.NotReachable && androidConnect); 
          }

	        if (notificationsOn != GameData.Instance.Prefs.NotificationsEnabled)
	        {
				    sfUI.SetSettingsNotificationState(GameData.Instance.Prefs.NotificationsEnabled);
				    notificationsOn = GameData.Instance.Prefs.NotificationsEnabled;
			    }
        }

        // Input is switched off while the about menu is rebuilt, then enabled for the PopUps
        // screen only.
        if(!sfUI.IsPopupActive() && sfUI.ReturnToAbout == true) {
          sfUI.ReturnToAbout = false;
          sfUI.EnableUIInput(false, ScaleformUI.UIScreen.None);
          sfUI.ShowUI(ScaleformUI.UIScreen.PopUps);
          sfUI.ShowAboutMenu();
          sfUI.EnableUIInput(true, ScaleformUI.UIScreen.PopUps);
        }
	}

  public void OnGUI() {
    // The delete-data button is drawn only in non-distribution builds.
    if(GameData.Instance.IsDistribution) {
      return;
    }

    if(GUI.Button(new Rect( 0, 100, 150, 50 ), "Delete Player Data" )) {
      GameData.Instance.DeletePlayerData();
    }
  }
}
