/*
 * Drives all of the UI's Scaleform movies from one camera component. It creates each screen's
 * movie on demand, shows and hides movies to match a bitmask of active screens, gives input focus
 * to the deepest visible screen, and handles the device back key. Game code calls the public
 * setters. Each setter either invokes the movie's method at once or, when the movie is missing,
 * not ready, or older calls are still waiting, appends a ScaleformCall to a FIFO queue. Update
 * runs once per frame in this order: the back key, then CheckLoadedUI to reconcile movies with the
 * bitmask, then one queued call, then the base camera update, then a touch sample for hit tests. A
 * popup goes through ShowPopup, HidePopup and PopUpFinishedHiding, with timers blocking input and
 * the back key while its animations run.
 */
using UnityEngine;
using System.Collections;
using Scaleform;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Derives from SFCamera, so base.Start and base.Update drive the Scaleform runtime, and the base
/// class's SFMgr is handed to every screen wrapper created here.
/// </summary>
public class ScaleformUI : SFCamera
{
	public enum List
	{
		MessageCenter,
		BoosterShop,
	}
	/// <summary>
	/// Sent to showTutorial as its int value, so Top goes to the movie as 0 and Bottom as 1.
	/// </summary>
	public enum TutorialAlignment
	{
		Top,
		Bottom
	}
	
	/// <summary>
	/// Each screen owns one bit, so activeUI can hold several screens at once. The bit position is
	/// also the index into UIDepths, found with log2: PopUps = 4 gives index 2 and depth 140. A new
	/// member must take the next bit and get a matching UIDepths entry, or CreateUI and ShowUI will
	/// read the wrong depth or run past the array.
	/// </summary>
	public enum UIScreen
	{	None = 0,
		GameHUD = 1 << 0,
	    MapHUD	= 1 << 1,
		PopUps	= 1 << 2,
		LevelWindows	= 1 << 3,
		Loading	= 1 << 4,
		GameQuickNav = 1 << 5,
		DressHud	= 1 << 6,
		Tutorial	= 1 << 7,
	}
	
	/// <summary>
	/// The current value is set through setScaleformState or pushScaleformState. Within this file
	/// only Loading changes behaviour: in that state the last, scene-based fallback of the back-key
	/// handling is skipped.
	/// </summary>
	public enum gameStates
	{
		Loading,
		MainMenu,
		SettingsMenu,
		WorldMap,
		InGame,
		CutScene,
		LevelWindows,
		HelpMenu1,
		NotificationsMenu,
		DeleteMenu,
		SocialMenu,
		HelpMenuDone,
		AboutMenu,
		MessageCenter,
		BoosterShop,
		HelpMenu2,
		HelpMenu3,
		HelpMenu4,
		DressHUD,
	}
	
	/// <summary>
	/// Holds a single step of history. Push copies gameState into lastState and pop copies it back,
	/// so a second push before a pop overwrites the state saved by the first push.
	/// </summary>
	private class ScaleformState
	{
		public gameStates gameState;
		public gameStates lastState;
	}
	
	/// <summary>
	/// One deferred call to a screen's movie. The enum member's name is the string handed to
	/// CallScaleformMethod, so renaming a member changes which movie method gets invoked.
	/// </summary>
	private class ScaleformCall
	{
		public enum MethodType
		{
	        updateScore,
	        setStarValue,
	        updateLives,
	        updateLifeTimer,
	        setObjectiveInfo,
	        updateObjectiveInfo,
	        setBoosterInfo,
	        updateBoosterInfo,
	        setLimitInfo,
	        updateLimitValue,
	        displayPopup,
	        hidePopup,
	        showTutorial,
	        hideTutorial,	
			displayMenu,
			setEndGamePanelDetails,
			setLivesTimerDetails,
	        setNumMessages,
	        setLevelType,
	        setPlayerHighscore,
	        setVariableText,
	        setText,
	        addMessageEntry,
	        setAvailableBoosters,
	        addHighScore,
	        setPopupDetails,
	        setIAPDetails,
	        setIconPanelDetails,
	        showSkipButton,
	        setTweensDisabled,
	        removeSelectedMessages,
	        setFailDetails,
	        setButtonState,	
	        setMapCamera,
	        setLoadingPercentage,
	        updateGameTip,
	        showFriendIcon,
	        haltButtonInput,
	        setLimitBoost,
	        setQuickNav,
	        setSocialLoginState,
	        setNotificationState,
			playWinAnimation,
			setAudioButtons,
			registerTouch,
			activeUpdateLoop,
			showLorvalorItem,
			addStoreEntry,
			clearDataProvider,
			toggleGifted,
			finishRestore,
			enableScrollList,
			startDisplayTimer,
			setInputEnabled,
			displayHighscoreFriendMessage,
			clearHighScoreList,
			addCoins,
			setNumberOfCoins,
			hideBoosters,
			hideBottomPanel,
			setNumberOfBerries,
			showBuyInfo,
			showShopBar,
			setCurrencyPanelDetails,
			hideMenuFromUnity,
			updateHammerTimer,
			setHammerTimerDetails,
			setLevelNumber,
			showExitButton,
			showPlayButtons,
			showHelpOnly,
			setTimeToNextChallenge,
			setEpisodeCompleteDetails,
			advanceTutorial,
			highlightDressButton,
			hideGameTip,
			hideDressButton,
			refreshDLC,
			hideFacebookCard,
			setReqNumOfHammers,
			backButton,
			showLoseProgressText,
		}
		
		/// <summary>
		/// Selects the screen wrapper that TryScaleformCall dispatches to. None, or a value with no
		/// case there, makes the call be discarded as if it had succeeded.
		/// </summary>
		public UIScreen invoker;
		public MethodType methodToCall;
		/// <summary>
		/// Null when the two-argument constructor is used. The popup branch of TryScaleformCall
		/// reads it inside a try block, so a null array or a non-int first argument is swallowed
		/// there.
		/// </summary>
		public object[] objs;
		public bool dedicatedMovie;
		
		/// <summary>
		/// Leaves objs null; used for movie methods that take no arguments.
		/// </summary>
		public ScaleformCall (UIScreen invoker, MethodType methodToCall) {
			this.invoker = invoker;
			this.methodToCall = methodToCall;
			this.dedicatedMovie = true;
		}
		
		public ScaleformCall (UIScreen invoker, MethodType methodToCall, params object[] objs) {
			this.invoker = invoker;
			this.methodToCall = methodToCall;
			this.objs = objs;
			this.dedicatedMovie = true;
		}
		
		/// <summary>
		/// Returns the same instance so the setting can be chained onto a constructor call.
		/// </summary>
		public ScaleformCall UsingDedicatedMovie(bool val)
		{
			dedicatedMovie = val;
			return this;
		}
	}
	
	
	private readonly string [] UIExtension = new string[]{
			".gfx",													// x86
			"_LowEnd.gfx",											// ARM
	};
	
	// set depths to surface UI above other ui below it
	private readonly int [] UIDepths = new int[]{
			10,		// GameHUD
			10,		// MapHUD
			140,	// PopUps
			45,		// LevelWindow
			150,	// Loading
			10,		//GameQuickNav
			110,	// DressHud
			145		// Tutorial, lower than loading screen
	};
	
	// variables
	private int activeUI = 0;
	private PopUps.Popup activePopup = PopUps.Popup.None;
	private object popupOwner = null;
	private GameHUD gameHUD = null;
	private MapHUD mapHUD = null;
	private LevelWindows levelWindows = null;	// limitation from scaleform movie wrt conversion of swf to gfx. level complete and level end are in one swf file. because gsm is always showing, both are enabled or disabled
	private Tutorial tutorial = null;
	private LoadingUI loadingUI = null;
	private QuickNav quickNav = null;
	private DressHud dressHud = null;
	private PopUps popUps = null;
	
	/// <summary>
	/// FIFO of calls waiting for their movie. Every public setter appends here whenever the list is
	/// non-empty, even if its own movie is ready, so calls reach the movies in the order game code
	/// made them.
	/// </summary>
	private List<ScaleformCall> queuedCalls = new List<ScaleformCall>();
	/// <summary>
	/// Counts failed attempts on the current head. Together with queueRetryID, it lets a head that
	/// never succeeds be dropped instead of blocking every later call forever.
	/// </summary>
	private int queueRetryCount = 0;
	private const int RetryMaxCount = 20;
	/// <summary>
	/// Hash of the head call last attempted; -1 before any attempt. ScaleformCall does not override
	/// GetHashCode, so this identifies the instance rather than its contents.
	/// </summary>
	private int queueRetryID = -1;
	
	/// <summary>
	/// Set from the showVeil argument of SetTutorialDetails. Cleared whenever a HUD or the tutorial
	/// is hidden or destroyed, and by HideTutorial.
	/// </summary>
	private bool veilVisible = false;
	/// <summary>
	/// False until the first CheckLoadedUI, which preloads the shared movies and then sets it.
	/// </summary>
	private bool preloadedUI = false;
	/// <summary>
	/// Set by SetTutorialDetails and cleared by HideTutorial; while true, the back key is ignored.
	/// </summary>
	private bool tutorialShowing = false;
	/// <summary>
	/// Raised by PopUpFinishedHiding and cleared by Update right after its back-key handling. Until
	/// then, IsPopupActive still reports true and a back press is ignored.
	/// </summary>
	private bool hidingPopup = false;
	/// <summary>
	/// False from ShowPopup until PopUpFinishedHiding.
	/// </summary>
	private bool isPopupAnimFinished = true;
	
	private bool animatingListUI = false;
	
	private bool returnToLevelSelect = false;
	private bool returnToLevelSelectFromPurchase = false;
	private ScaleformState scaleformState = new ScaleformState();
	/// <summary>
	/// When not None, PopUpFinishedHiding opens this popup right after the current one finishes
	/// hiding, then resets the field to None.
	/// </summary>
	private PopUps.Popup returnToPopup = PopUps.Popup.None;
	
	private bool returnToPurchaseWindow = false;
	
	private bool resumeTimer = false;
	private bool loadingNewScene = false;
	private bool returnToMessages = false;
	private bool showingRatingPrompt = false;
	/// <summary>
	/// Set by ShowCurrencyShop from its userInvoked argument.
	/// </summary>
	public bool userInvokedIAP = false;

	/// <summary>
	/// Set whenever a screen is hidden or unloaded, after input was switched off everywhere. Update
	/// re-enables input on the deepest active screens once BlockUITimer drops below zero, then
	/// clears this flag.
	/// </summary>
	private bool enableUIWhenReady = false;
	
	/// <summary>
	/// Seconds left before input may be handed back. Update lowers it on every frame that does not
	/// restore input, so it keeps running below zero. While it is above zero, the back key is
	/// ignored.
	/// </summary>
	public float BlockUITimer=0.0f;
	/// <summary>
	/// Seconds during which the back key is ignored. ShowPopup sets 0.5; HidePopup and the GameHUD
	/// back action set 1.0.
	/// </summary>
	public float BlockBackButtonTimer=0.0f;
	
	/// <summary>
	/// Overwrites the current state without touching lastState, unlike pushScaleformState.
	/// </summary>
	public void setScaleformState(gameStates cS)
	{
		scaleformState.gameState = cS;
		UnityEngine.Debug.LogError("New ScaleformState="+cS);
	}
	public gameStates getScaleformState()
	{
		return scaleformState.gameState;
	}
	/// <summary>
	/// Saves the current state as lastState before switching, so popScaleformState can return to
	/// it. Example: in WorldMap, pushing HelpMenu1 and then popping gives WorldMap again.
	/// </summary>
	public void pushScaleformState(gameStates cS)
	{
		scaleformState.lastState = scaleformState.gameState;
		scaleformState.gameState = cS;
		UnityEngine.Debug.LogError("PUSH ScaleformState="+cS);
	}
	public void popScaleformState()
	{
		// Does not change lastState, so popping twice leaves gameState at the same saved value.
		scaleformState.gameState = scaleformState.lastState;
		UnityEngine.Debug.LogError("POP ScaleformState="+scaleformState.gameState);
	}
	public gameStates getLastScaleformState()
	{
		return scaleformState.lastState;
	}
	
	/// <summary>
	/// Fills InitParams before base.Start, because the base coroutine starts the Scaleform runtime
	/// with these settings: ActionScript 3, no video or sound subsystems, progressive loading, and
	/// a texture count of 500. The coroutine returned is the base one, so Unity runs it as this
	/// component's Start.
	/// </summary>
	override public IEnumerator Start()
	{
		InitParams = new SFInitParams();
		InitParams.TheASVersion = SFInitParams.ASVersion.AS3;
		InitParams.InitVideo = false;
		InitParams.InitSound = false;
		InitParams.ProgLoading =  SFInitParams.EnableProgressiveLoading.True;
		InitParams.TheImageFormat = uint.MaxValue;
		InitParams.TheFontCacheConfig = new SFInitParams.FontCacheConfig();
		InitParams.TheFontPackParams = new SFInitParams.FontPackParams();
		SFCamera.SF_SetKey(
		"SCALEFORM_LICENSE_KEY");
		SFCamera.SF_SetTextureCount(500);

		return base.Start();
	}
	
	private bool showingSkipCinematics=false;
	/// <summary>
	/// Set while a skippable cinematic is showing. When ignoreBACK is on, a back press clears it,
	/// closes any open popup and blocks the back key for one second.
	/// </summary>
	public void setSkipCinematics(bool showing)
	{
		showingSkipCinematics = showing;
	}
	public bool isShowingSkipCinematics()
	{
		return showingSkipCinematics;
	}
	
	private bool showingExitApp=false;
	/// <summary>
	/// Set when the back key opens the exit confirmation. While it is set, the next back press over
	/// the popups layer closes that dialog instead of forwarding the key to the popups movie.
	/// </summary>
	public void setShowingExitApp(bool showing)
	{
		showingExitApp = showing;
	}
	public bool isShowingExitApp()
	{
		return showingExitApp;
	}
	
	
	/// <summary>
	/// Both count down in Update, and Escape is read only while both are at or below zero.
	/// miniSkipButton gives a 0.1 s debounce after every press; blockSkipButton gives a 1 s pause
	/// after the skip or exit dialog is handled.
	/// </summary>
	private float blockSkipButton = 0.0f;
	private float miniSkipButton = 0.0f;
	
	/// <summary>
	/// Per-frame driver. Order matters: input restore and timers first, then back-key handling,
	/// then CheckLoadedUI so movies match activeUI, then at most one queued call, then base.Update
	/// for the Scaleform runtime, and last the touch sample that WasUIHit reads.
	/// </summary>
	public void Update()
	{
		// Example: HidePopup sets BlockUITimer to 0.4 and PopUpFinishedHiding sets
		// enableUIWhenReady. About 0.4 s later the timer is negative, and focus goes to the
		// screens returned by GetUIWithGreatestDepth.
		if (enableUIWhenReady && BlockUITimer<0.0f) {
			EnableUIInput(true, GetUIWithGreatestDepth());
			enableUIWhenReady = false;
		} else {
			BlockUITimer -= Time.deltaTime;
		}
		if (BlockBackButtonTimer>0.0) {
			
			BlockBackButtonTimer -=Time.deltaTime;
		}
		if (blockSkipButton>0) {
			blockSkipButton-=Time.deltaTime;
		}
		if (miniSkipButton>0) 	{
			miniSkipButton-=Time.deltaTime;
		}
		
		
		// Empty branch: while either debounce is running, the Escape key is not read at all this
		// frame.
		if (blockSkipButton>0 || miniSkipButton>0) {
		} else if  (Input.GetKeyDown(KeyCode.Escape)) {
			// Restarts the short debounce so a single press is handled only once.
			miniSkipButton = 0.1f;
			Debug.LogError("BACK HIT - SCALEFORM="+getScaleformState()+"exit="+isShowingExitApp()+"skip="+isShowingSkipCinematics());
			// The ad SDK gets the key first. When it reports the press as handled, nothing else
			// here reacts to it.
			if(Chartboost.CBBinding.onBackPressed()==true)
			{
				//if we had video display then let chartboost deal with the back press
				//no further processing
			}
			else if (BlockBackButtonTimer>0.0f) {
				Debug.LogError("A Popup Timer in the middle of hiding");
			} else if(GameData.Instance.ignoreBACK == true) {
				Debug.LogError("ignoreBACK for some reason");
				// While the game ignores the back key, the only action left is dismissing a
				// showing skip-cinematics dialog; otherwise the press is dropped.
				if (isShowingSkipCinematics()) {
					if (IsPopupActive()) {
						Debug.LogError("A Skip Dialog is showing - close");
						HidePopup();
					}
					setSkipCinematics(false);
					blockSkipButton = 1.0f;
				}
			} else if (GameData.Instance.getSwrve().IsDisplayingMessage==true) {
				// This guard and the ones after it drop the press while any of these is in
				// progress: a Swrve message, a UI input block, a tutorial, a popup hide, or a
				// return to the About page.
				Debug.LogError("No BACK during swrve");
			} else if (BlockUITimer > 0) {
				Debug.LogError("BlockUITImer is busy");
			} else if (IsTutorialVisible==true) {
				Debug.LogError("A Tutorial Vail is up - Do not allow player to abort");
			} else if (HidingPopup == true) {
				Debug.LogError("A Popup in the middle of hiding");
			} else if (ReturnToAbout==true) {
				Debug.LogError("Returning to About page");
				
			} else if (IsPopupActive(PopUps.Popup.EULA)) {
				// if we are currently presenting the EULA - but do not allow any user intervention to terminate the app
				Debug.LogError("Can't Interrupt EULA");
			} else if (IAPUnityShell.IAPPending) {
				Debug.LogError("An IAP is pending - don't allow the game to end");
				// an IAP may be in process - prevent abort
				if (IAPUnityShell.IAPPendingTime >10.0f)
				{
					// Once IAPPendingTime exceeds 10, the purchase is treated as stuck. Its popup
					// is closed and the pending flag and time are reset, so the next press is
					// handled normally.
					Debug.LogError("We have a problem - IAPPending might be stuck");
					HidePopup();
					IAPUnityShell.IAPPending = false;
					IAPUnityShell.IAPPendingTime	= 0.0f;
				}
			} else if (IsPopupActive(PopUps.Popup.ConfirmationDialog) && ShowingRatingPrompt) {
				// user on the rating prompt - dont' allow them to abort
				Debug.LogError("Do not abort Rating Link prompt");
			}else if (IsUIActive(UIScreen.PopUps)) {
				// special case, exit prompt has been overlayed onto a popup
				if (isShowingExitApp())
				{
					// The exit dialog is up: this press only closes it. The flag is then cleared,
					// so the following press goes back to normal popup handling.
					if (IsPopupActive()) {
						Debug.LogError("A Skip Dialog is showing - close");
						HidePopup();
					}
					setShowingExitApp(false);
				} else {
					// Otherwise the popups movie decides what back means for the popup on screen.
					BackButton(UIScreen.PopUps);
				}
			} else if (IsUIActive(UIScreen.LevelWindows)) {
				// Level windows are checked after popups, so a popup over a level window gets the
				// key first.
				BackButton(UIScreen.LevelWindows);
			}  else if (IsUIActive(UIScreen.GameHUD)) {
				// In gameplay, back is handled only in the MatchThree scene; in other scenes with
				// the game HUD active, the press is dropped.
				if (Application.loadedLevelName == "MatchThree") {
					// Scans every GameObject for a MatchThreeGame component; this cost is paid
					// only when the key is pressed.
					var tempIEnum = Object.FindObjectsOfType(typeof(GameObject));
					 var gameObjects = from go in tempIEnum.Cast<GameObject>()
	            						where go.GetComponent<MatchThreeGame>() != null
										select go;
					 
					 MatchThreeGame matchThreeGame = (from go in gameObjects select go.GetComponent<MatchThreeGame>()).FirstOrDefault();
					 // Only while the board waits for a block selection, with QuickNav closed, can
					 // the press cancel a held Handy or Hefty booster. In every other case it
					 // closes the booster bar if QuickNav is showing, or raises the quit flag.
					 if (matchThreeGame!=null && IsQuickNavShowing()==false && matchThreeGame.moveState == MatchThreeGameState.SelectBlock) {
						if (matchThreeGame.BoosterClickType == BoosterInfo.BoosterType.Handy || matchThreeGame.BoosterClickType == BoosterInfo.BoosterType.Hefty) {
							//unselect booster
							HideGameTip(false);
							// Writes the held booster's slot (not slot 1 on every level type) into
							// the HUD's booster index and then shows the booster bar again.
							BoosterIndexClicked = System.Array.IndexOf(matchThreeGame.boosts, matchThreeGame.BoosterClickType);
							HideBoosters(false);
						} else {
							if (IsQuickNavShowing())		// could also be holding a booster - if not, try to end game.
							{
								HideBoosters(false);	// in this case, was perhaps showing NavPanel
							} else {
								// Sets the flag that IsQuitRequested exposes.
								IsQuitRequested = true;
							}
						}
					} else {
						if (IsQuickNavShowing())		// could also be holding a booster - if not, try to end game.
						{
							HideBoosters(false);	// in this case, was perhaps showing NavPanel
						} else {
							IsQuitRequested = true;
						}
					}
					 // Runs after every branch above. BackButton does nothing unless QuickNav is
					 // showing, in which case it closes it.
					 BackButton(UIScreen.GameHUD);
				}
			} else if (getScaleformState()!=gameStates.Loading) {
				// Scene-based fallback when no overlay took the key: WorldMap goes to MainMenu,
				// CustomizationShop goes to WorldMap, and any other scene opens the exit
				// confirmation.
				if (Application.loadedLevelName == "WorldMap") {
					Debug.LogError("On WorldMap - return to main menu");
					// special case, as back helps pull the QuickNav out
					if ((quickNav!=null && quickNav.IsQuickNavShowing)) {
						// Same rule as the public setters: the call goes straight to the movie
						// only when nothing is waiting and the movie is ready.
						if(queuedCalls.Count > 0 || !quickNav.isReady){
							queuedCalls.Add(new ScaleformCall(UIScreen.GameQuickNav,  ScaleformCall.MethodType.setQuickNav, false));
						}else{
							quickNav.CallScaleformMethod (ScaleformCall.MethodType.setQuickNav.ToString(), false);
						}
					}
					// Returns at once, which skips CheckLoadedUI, the queue, base.Update and the
					// touch sample for this frame.
					GameData.Instance.LoadSceneFromScaleform("MainMenu");
					return;
				}
				if (Application.loadedLevelName=="CustomizationShop"){
					Debug.LogError("In CustomizationShop - return to worldmap");
					GameData.Instance.LoadSceneFromScaleform("WorldMap");
					return;
				}
				Debug.LogError("BRING UP EXIT DIALOG");
				setShowingExitApp(true);
				// Clears the previous result before the dialog opens, so an earlier answer is not
				// read as the reply to it.
				PopupResult = PopUps.ResultType.None;
				// The details are queued before ShowPopup queues displayMenu, so the dialog text
				// reaches the movie first. Auto-dismiss is off and the display time is 0.
				SetPopupDetails (PopUps.Popup.ConfirmationDialog, Strings.exitGameTitle, Strings.exitGame, false, 0);
				ShowPopup(PopUps.Popup.ConfirmationDialog,this, 0);
				// Hands focus straight to the deepest screen, now the popups layer, without
				// waiting for BlockUITimer.
				EnableUIInput(true, GetUIWithGreatestDepth());
				blockSkipButton = 1.0f;
				GameData.Instance.PendingPurchaseID = -1;
			}

			
		}
		
		if (HidingPopup == true) {
			HidingPopup = false;
		}
		
		// Runs every frame. The first pass only preloads movies; later passes create, show and
		// hide movies to match activeUI.
		CheckLoadedUI();
		
		// At most one queued call is sent per frame. A call that fails stays at the head and is
		// retried on the next frame.
		if(queuedCalls.Count > 0)
		{
			TryScaleformCall();
		}
		
		base.Update();
		
		// Assignment inside the condition: wasTouching records whether any touch exists this
		// frame. The first touch's position is stored only then, so lastTouchPoint holds the last
		// position seen while touching.
		if(wasTouching = Input.touchCount > 0)
		{
			lastTouchPoint = Input.GetTouch(0).position;
		}
	}
	
	private Vector2 lastTouchPoint;
	private bool wasTouching = false;
	
	/* Returns true if the ScaleformCall in the head of the queue
	 * successfully executes
	 */
	public bool TryScaleformCall()
	{
		// Precondition: the queue is not empty. The counter grows only while the same instance
		// stays at the head; a new head restarts it at 0.
		if(queueRetryID == queuedCalls[0].GetHashCode())
		{
			++queueRetryCount;
		}
		else
		{
			queueRetryID = queuedCalls[0].GetHashCode();
			queueRetryCount = 0;
		}
		
		bool success = false;
		ScaleformCall call = queuedCalls[0];
		// Dispatches by invoker. A missing movie counts as a failure and is retried; an unknown
		// invoker is discarded at once.
		switch (call.invoker)
		{
			case UIScreen.Tutorial:
				success = tutorial != null ? tutorial.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			case UIScreen.GameHUD:
				success = gameHUD != null ? gameHUD.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			case UIScreen.MapHUD:
				success = mapHUD != null ? mapHUD.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			case UIScreen.PopUps:
				if (popUps != null) {
					success = popUps.CallScaleformMethod(call.methodToCall.ToString(), call.objs);
					// Every call routed to the popups movie clears the popup result, whatever
					// method it invokes.
					popUps.result = PopUps.ResultType.None;
					// A displayMenu whose first argument is 0 marks the currency shop as showing.
					// Calls with no arguments, or with a non-int first argument, throw here; the
					// exception is swallowed and success is left as it was.
					try {
						if (call.objs.Length > 0) {
							if ((int)call.objs[0]==0) {
								if (call.methodToCall.ToString() == ScaleformCall.MethodType.displayMenu.ToString()) {
									popUps.showingCurrencyShop = true;
								}
							}
						}
					} catch (System.Exception) {}
				}
				break;

			case UIScreen.LevelWindows:
				UnityEngine.Debug.LogError("UIScreen.LevelWindows="+call.methodToCall.ToString()+" State="+getScaleformState()+" LEVEL Active ="+IsUIActive(UIScreen.LevelWindows)+" HUD Active ="+IsUIActive(UIScreen.GameHUD));
				success = levelWindows != null ? levelWindows.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			case UIScreen.Loading:
				success = loadingUI != null ? loadingUI.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			case UIScreen.GameQuickNav:
				success = quickNav != null ? quickNav.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			case UIScreen.DressHud:
				success = dressHud != null ? dressHud.CallScaleformMethod(call.methodToCall.ToString(), call.objs) : false;
				break;
			
			default:
				Debug.Log("Unknown ScaleformCall invoker: " + call.invoker + ", Discarding call");
				// Reported as success so the call leaves the queue instead of blocking it.
				success = true;
				break;
		}
		
		if(success)
		{
			Debug.Log("ACK for " + call.invoker + " [" + call.methodToCall.ToString() + "]");
			queuedCalls.RemoveAt(0);
		}
		else if(queueRetryCount > RetryMaxCount)
		{
			// With RetryMaxCount at 20, a head is tried 22 times. Attempt 1 sets the count to 0,
			// attempts 2 to 22 raise it to 21, and only after that 22nd failure is the call
			// dropped.
			Debug.LogWarning("FAIL for " + call.invoker + " [" + call.methodToCall.ToString() + "]");
			queuedCalls.RemoveAt(0);
			// Reported as success so FlushCallQueue keeps going past a dropped call.
			success = true;
		}
		
		return success;
	}
	
	/// <summary>
	/// Sends queued calls back to back within one frame until the queue is empty or the head fails
	/// without being dropped. Attempts made here count toward the same retry limit as those from
	/// Update.
	/// </summary>
	public void FlushCallQueue()
	{
		while(queuedCalls.Count > 0 && TryScaleformCall());
	}
	
	/// <summary>
	/// Discards everything waiting, including calls to movies that are already ready.
	/// </summary>
	public void ClearCallQueue()
	{
		queuedCalls.Clear();
	}
	
	/// <summary>
	/// Reconciles each movie with its activeUI bit. If the bit is set and there is no movie, the
	/// movie is created; if the bit is set and the movie is hidden, it is shown; if the bit is
	/// clear and the movie is visible, it is hidden. Movies are never destroyed here, because
	/// HideAndUnloadUI is passed false; only UnloadUI frees them.
	/// </summary>
	private void CheckLoadedUI()
	{
		if(!preloadedUI)
		{
			// Returns right after preloading, so nothing else is reconciled on that first frame.
			PreloadUIScreens();
			return;
		}
		
		if (popUps != null) {
			// A close request raised on the popups wrapper becomes a HidePopup here. The map HUD's
			// message center and lives requests are cleared along with it.
			if (popUps.closePopupRequested)
			{
				popUps.closePopupRequested = false;
				IsMessageCenterRequested = false;
				IsLifeUIRequested = false;
				HidePopup();
			}
		}
		
		// Example: after ShowUI(GameHUD) with no HUD loaded, the next frame creates it here.
		// Queued HUD calls keep failing and being retried until the new movie accepts them.
		if (gameHUD == null)
		{
			if ((activeUI & (int)UIScreen.GameHUD) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.GameHUD);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.GameHUD) > 0 && !gameHUD.IsVisible)
			{
				gameHUD.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.GameHUD) == 0 && gameHUD.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.GameHUD, false);
			}
		}

		// MapHUD
		if (mapHUD == null)
		{
			if ((activeUI & (int)UIScreen.MapHUD) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.MapHUD);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.MapHUD) > 0 && !mapHUD.IsVisible)
			{
				mapHUD.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.MapHUD) == 0 && mapHUD.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.MapHUD, false);
			}
		}
		
		// PopUps
		if (popUps == null)
		{
			if ((activeUI & (int)UIScreen.PopUps) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.PopUps);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.PopUps) > 0 && !popUps.IsVisible)
			{
				popUps.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.PopUps) == 0 && popUps.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.PopUps, false);
			}
		}
		
		// LevelWindows
		if (levelWindows == null)
		{
			if ((activeUI & (int)UIScreen.LevelWindows) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.LevelWindows);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.LevelWindows) > 0 && !levelWindows.IsVisible)
			{
				levelWindows.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.LevelWindows) == 0 && levelWindows.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.LevelWindows, false);
			}
		}

		// Tutorial
		if (tutorial == null)
		{
			if ((activeUI & (int)UIScreen.Tutorial) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.Tutorial);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.Tutorial) > 0 && !tutorial.IsVisible)
			{
				tutorial.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.Tutorial) == 0 && tutorial.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.Tutorial, false);
			}
		}
		
		// LoadingUI
		if (loadingUI == null)
		{
			if ((activeUI & (int)UIScreen.Loading) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.Loading);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.Loading) > 0 && !loadingUI.IsVisible)
			{
				loadingUI.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.Loading) == 0 && loadingUI.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.Loading, false);
			}
		}

		// QuickNav
		if (quickNav == null)
		{
			if ((activeUI & (int)UIScreen.GameQuickNav) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.GameQuickNav);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.GameQuickNav) > 0 && !quickNav.IsVisible)
			{
				quickNav.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.GameQuickNav) == 0 && quickNav.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.GameQuickNav, false);
			}
		}
		// DressHud
		if (dressHud == null)
		{
			if ((activeUI & (int)UIScreen.DressHud) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.DressHud);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.DressHud) > 0 && !dressHud.IsVisible)
			{
				dressHud.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.DressHud) == 0 && dressHud.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.DressHud, false);
			}
		}
		
		// PopUps
		if (popUps == null)
		{
			if ((activeUI & (int)UIScreen.PopUps) > 0)
			{
				CreateUI(ScaleformUI.UIScreen.PopUps);
			}
		}
		else
		{
			if ((activeUI & (int)UIScreen.PopUps) > 0 && !popUps.IsVisible)
			{
				popUps.IsVisible = true;
			}
			else if ((activeUI & (int)UIScreen.PopUps) == 0 && popUps.IsVisible)
			{
				HideAndUnloadUI(ScaleformUI.UIScreen.PopUps, false);
			}
		}
		
		
	}
	
	/// <summary>
	/// Creates the popups, loading, quick navigation and tutorial movies up front without setting
	/// their activeUI bits. The next CheckLoadedUI therefore hides any of them that are visible,
	/// until their bit is set.
	/// </summary>
	private void PreloadUIScreens()
	{
		CreateUI(ScaleformUI.UIScreen.PopUps);
		CreateUI(ScaleformUI.UIScreen.Loading);
		CreateUI(ScaleformUI.UIScreen.GameQuickNav);
		
		CreateUI(ScaleformUI.UIScreen.Tutorial);
		preloadedUI = true;
	}
	
	public void CreateUI(UIScreen uiScreen)
	{
		int usingExtensionIndex = 0;
		
		string swfFilename = uiScreen.ToString();
		swfFilename += ".swf";
		
		// The file name is the enum name plus .swf, so LevelWindows gives LevelWindows.swf. The
		// depth comes from the bit position: DressHud = 64 gives log2 6 and depth 110.
		SFMovieCreationParams tempParams = SFCamera.CreateMovieCreationParams(
			swfFilename,UIDepths[(int)Mathf.Log((int)uiScreen,2)]);
		tempParams.TheScaleModeType = ScaleModeType.SM_ShowAll;
		tempParams.IsInitFirstFrame = false;
		
		// Asking for a screen whose movie already exists returns without creating a second
		// wrapper.
		switch(uiScreen)
		{
			case UIScreen.GameHUD:
				if(gameHUD != null)
					return;
			
				gameHUD = new GameHUD(this, SFMgr, tempParams);
				break;
			
			case UIScreen.MapHUD:
				if(mapHUD != null)
					return;
			
				mapHUD = new MapHUD(this, SFMgr, tempParams);
				break;
			
			case UIScreen.PopUps:
				if(popUps != null)
					return;
			
				popUps = new PopUps(this, SFMgr, tempParams);
				break;
			
			case UIScreen.LevelWindows:
				if(levelWindows != null)
					return;
			
				levelWindows = new LevelWindows(this, SFMgr, tempParams);
				break;
			
			case UIScreen.Tutorial:
				if(tutorial != null)
					return;
			
				tutorial = new Tutorial(this, SFMgr, tempParams);
				break;
			
			case UIScreen.Loading:
				if(loadingUI != null)
					return;
			
				loadingUI = new LoadingUI(this, SFMgr, tempParams);
				break;
			
			case UIScreen.GameQuickNav:
				if(quickNav != null)
					return;
			
				quickNav = new QuickNav(this, SFMgr, tempParams);
				break;
			
			case UIScreen.DressHud:
				if(dressHud != null)
					return;
			
				dressHud = new DressHud(this, SFMgr, tempParams);
				break;
			
			default:
				Debug.Log("[CreateUI] Unknown UI type: " + uiScreen);
				break;
		}
	}
	
	/// <summary>
	/// Hides the screen's movie and, for the HUDs and the tutorial, clears the veil flag. The field
	/// for that screen must be non-null, since it is used without a check; CheckLoadedUI calls this
	/// only for existing movies.
	/// </summary>
	private void HideAndUnloadUI(ScaleformUI.UIScreen uiScreen, bool unloadUI=false) {
		switch(uiScreen)
		{
		case UIScreen.GameHUD:
			gameHUD.IsVisible = false;
			veilVisible = false;
			break;
		case UIScreen.MapHUD:
			mapHUD.IsVisible = false;
			veilVisible = false;
			break;
		case UIScreen.LevelWindows:
			levelWindows.IsVisible = false;
			break;
		case UIScreen.Tutorial:
			ShowSkipButton(false);
			tutorial.IsVisible = false;
			veilVisible = false;
			break;
		case UIScreen.Loading:
			loadingUI.IsVisible = false;
			break;
		case UIScreen.GameQuickNav:
			quickNav.IsVisible = false;
			break;
		case UIScreen.DressHud:
			dressHud.IsVisible = false;
			break;
		case UIScreen.PopUps:
			popUps.IsVisible = false;
			break;
		default:
			Debug.Log("[HideAndUnloadUI] Unknown UI type: " + uiScreen);
			break;
		}
		
		// With unloadUI true the movie is also destroyed. The default, and the call in
		// CheckLoadedUI, keep it loaded.
		if(unloadUI)
		{
			UnloadUI(uiScreen);
		}
	}
	
	/// <summary>
	/// Frees a screen's movie. Input is switched off everywhere, the screen's bit is cleared, and
	/// input is set to come back on the deepest remaining screen once BlockUITimer is negative. If
	/// the movie was never created, the bit is still cleared and the method returns early.
	/// </summary>
	public void UnloadUI(UIScreen uiScreen)
	{
		// Best way to ensure that all ScaleformUI methods referencing objects
		// in a class being destroyed will error out.
		// Untill we start closety tracking our UI, it seems that the unloading
		// counterpart of Scaleform.SFCamera.CreateMovieCreationParams() is gonna
		// go unused.
		
			EnableUIInput(false, UIScreen.None);
		
		activeUI &= ~((int)uiScreen);
		enableUIWhenReady = true;
		switch(uiScreen)
		{
			case UIScreen.GameHUD:
				if (gameHUD == null)
					return;
				
				gameHUD.Destroy();
				gameHUD = null;
				veilVisible = false;
				break;
			case UIScreen.MapHUD:
				if (mapHUD == null)
					return;
				
				mapHUD.Destroy();
				mapHUD = null;
				veilVisible = false;
				break;
			case UIScreen.PopUps:
				if (popUps == null)
					return;
				
				popUps.Destroy();
				popUps = null;
				break;
			case UIScreen.LevelWindows:
				if (levelWindows == null)
					return;
				
				levelWindows.Destroy();
				levelWindows = null;
				break;
			case UIScreen.Tutorial:
				if (tutorial == null)
					return;
				
				tutorial.Destroy();
				tutorial = null;
				veilVisible = false;
				break;
			case UIScreen.Loading:
				if (loadingUI == null)
					return;
				
				loadingUI.Destroy();
				loadingUI = null;
				break;
			case UIScreen.GameQuickNav:
				if (quickNav == null)
					return;
				
				quickNav.Destroy();
				quickNav = null;
				break;
			case UIScreen.DressHud:
				if (dressHud == null)
					return;
				
				dressHud.Destroy();
				dressHud = null;
				break;
			default:
				Debug.Log("[UnloadUI] Unknown UI type: " + uiScreen);
				break;
		}
	}
	
	public bool LoadingNewScene
	{	get {return loadingNewScene;}
		set {loadingNewScene = value;}
	}
	
	
	/// <summary>
	/// Reports only whether the wrapper object exists, not whether it is visible, active or ready.
	/// </summary>
	public bool DoesUIExist(UIScreen uiScreen)
	{
		switch(uiScreen)
		{
			case UIScreen.GameHUD:
				return gameHUD != null;
			case UIScreen.MapHUD:
				return mapHUD != null;
			case UIScreen.PopUps:
				return popUps != null;
			case UIScreen.LevelWindows:
				return levelWindows != null;
			case UIScreen.Tutorial:
				return tutorial != null;
			case UIScreen.Loading:
				return loadingUI != null;
			case UIScreen.GameQuickNav:
				return quickNav != null;
			case UIScreen.DressHud:
				return dressHud != null;
		}
		
		return false;
	}
	
	/// <summary>
	/// Takes a bitmask of screens and reports whether the last touch landed on any of them.
	/// Example: GameHUD | PopUps (5) tests the HUD first; if that hits, || skips the popups hit
	/// test.
	/// </summary>
	public bool WasUIHit(int uiScreens)
	{
		// An empty mask never counts as a hit.
		if(uiScreens == 0)
			return false;
		
		bool rvalue = false;
		
		if((uiScreens & (int)UIScreen.GameHUD) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.GameHUD);
		
		if((uiScreens & (int)UIScreen.PopUps) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.PopUps);
		
		if((uiScreens & (int)UIScreen.LevelWindows) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.LevelWindows);
		
		if((uiScreens & (int)UIScreen.MapHUD) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.MapHUD);
		
		if((uiScreens & (int)UIScreen.Tutorial) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.Tutorial);
		
		if((uiScreens & (int)UIScreen.Loading) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.Loading);
		
		if((uiScreens & (int)UIScreen.GameQuickNav) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.GameQuickNav);
		
		if((uiScreens & (int)UIScreen.DressHud) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.DressHud);
		
		if((uiScreens & (int)UIScreen.PopUps) > 0)
			rvalue = rvalue || WasUIHit(UIScreen.PopUps);
		
		return rvalue;
	}
	
	public bool WasUIHit(UIScreen uiScreen)
	{
		if(!wasTouching)
			return false;
		
		Vector2 touchPoint = lastTouchPoint;
		// Flips y from Unity's bottom-left origin before the hit test: with Screen.height 1280, a
		// touch at y 200 is tested at 1080.
		touchPoint.y = Screen.height - touchPoint.y;
		
		switch(uiScreen)
		{
			case UIScreen.GameHUD:
				// A screen counts only when its movie exists, its activeUI bit is set, and a
				// visible shape lies under the point.
				return 		gameHUD != null 
						&& 	IsUIActive(UIScreen.GameHUD)
						&& 	gameHUD.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
						
			case UIScreen.MapHUD:
				return 		mapHUD != null 
						&& 	IsUIActive(UIScreen.MapHUD)
						&& 	mapHUD.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
						
			case UIScreen.PopUps:
				return 		popUps != null 
						&& 	IsUIActive(UIScreen.PopUps)
						&& 	popUps.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
						
			case UIScreen.LevelWindows:
				return 		levelWindows != null 
						&& 	IsUIActive(UIScreen.LevelWindows)
						&& 	levelWindows.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
						
			case UIScreen.Tutorial:
				return 		tutorial != null 
						&& 	IsUIActive(UIScreen.Tutorial)
						&& 	tutorial.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
						
			case UIScreen.Loading:
				return 		loadingUI != null 
						&& 	IsUIActive(UIScreen.Loading)
						&& 	loadingUI.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
						
			case UIScreen.GameQuickNav:
				return 		quickNav != null 
						&& 	IsUIActive(UIScreen.GameQuickNav)
						&& 	quickNav.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);

			case UIScreen.DressHud:
				return 		dressHud != null 
						&& 	IsUIActive(UIScreen.DressHud)
						&& 	dressHud.DoHitTest(touchPoint.x,touchPoint.y,HitTestType.HitTest_ShapesNoInvisible);
		}
		
		return false;
	}
	
	public bool IsVeilVisible
	{	get {return veilVisible;}
		set {veilVisible = value;}
	}
	
	public bool IsTutorialVisible
	{	get {return tutorialShowing;}
		set {tutorialShowing = value;}
	}
	
	public bool HidingPopup
	{	get {return hidingPopup;}
		set {hidingPopup = value;}
	}
	
	public PopUps.Popup ActivePopup
	{	get {return activePopup;}
		set {activePopup = value;}
	}
	
	public PopUps.Popup ReturnToPopup
	{	get {return returnToPopup;}
		set {returnToPopup = value;}
	}
	
	public bool IsPopupAnimFinished
	{	get {return isPopupAnimFinished;}
		set {isPopupAnimFinished = value;}
	}
	
	public bool AnimatingListUI
	{	get {return animatingListUI;}
		set {animatingListUI = value;}
	}

	public bool ReturnToMessages
	{	get {return returnToMessages;}
		set {returnToMessages = value;}
	}
	
	public bool ShowingRatingPrompt
	{	get {return showingRatingPrompt;}
		set {showingRatingPrompt = value;}
	}

	/// <summary>
	/// Returns a mask, not an index: the bits of the active screens that share the greatest depth.
	/// Example: with GameHUD, MapHUD and PopUps active, the mask is 1 (depth 10), then 3 on the tie
	/// with MapHUD, then 4 when PopUps' 140 wins. With no active screen, it returns 0.
	/// </summary>
	public int GetUIWithGreatestDepth()
	{
		int greatestDepth = 0;
		int greatestIndex = 0;
		for (int i=0; i<UIDepths.Length; ++i)
		{
			if ((activeUI & (1<<i))>0)
			{
				// Uses <= rather than < so screens of equal depth are added to the mask instead of
				// replacing it.
				if (greatestDepth <= UIDepths[i])
				{
					greatestIndex = (greatestDepth == UIDepths[i] ? greatestIndex+(1<<i) : 1<<i);
					greatestDepth = UIDepths[i];
				}
			}
		}
		
		return greatestIndex;
	}

// map HUD
	public bool IsMessageCenterRequested
	{	get {return (mapHUD == null ? false : mapHUD.isMessageCenterRequested);}
		// These forwarders read and write flags on the screen wrappers. With the movie not loaded,
		// a read returns false and a write is dropped, so a flag set before the movie exists is
		// lost.
		set {if (mapHUD != null) {mapHUD.isMessageCenterRequested = value;}}
	}
	
	public bool IsLifeUIRequested
	{	get {return (mapHUD == null ? false : mapHUD.isLifeUIRequested);}
		set {if (mapHUD != null) {mapHUD.isLifeUIRequested = value;}}
	}

// game HUD
	public bool IsQuitRequested
	{	get {return (gameHUD == null ? false : gameHUD.isQuitRequested);}
		// The game HUD's quit flag follows the same rule; the back key in MatchThree sets it.
		set {if (gameHUD != null) {gameHUD.isQuitRequested = value;}}
	}

// level window
	public bool ShouldContinue
	{	get {return (levelWindows == null ? false : levelWindows.shouldContinue);}
		// Level window flags read false when that movie is not loaded.
		set {if (levelWindows != null) {levelWindows.shouldContinue = value;}}
	}
	
	public bool ShouldQuit
	{	get {return (levelWindows == null ? false : levelWindows.shouldQuit);}
		set {if (levelWindows != null) {levelWindows.shouldQuit = value;}}
	}
	
// PopUps	
	public bool ShouldAskFriends
	{	get {return (popUps == null ? false : popUps.shouldAskFriends);}
		// Popup flags read false without the popups movie, and writes to them are dropped.
		set {if (popUps != null) {popUps.shouldAskFriends = value;}}
	}

	public bool ShouldEarnItems
	{	get {return (popUps == null ? false : popUps.shouldEarnItems);}
		set {if (popUps != null) {popUps.shouldEarnItems = value;}}
	}
	
	public bool ShouldPlayLevel
	{	get {return (popUps == null ? false : popUps.shouldPlayLevel);}
		set {if (popUps != null) {popUps.shouldPlayLevel = value;}}
	}
		
	public bool ShouldBuyIAP
	{	get {return (popUps == null ? false : popUps.shouldBuyIAP);}
		set {if (popUps != null) {popUps.shouldBuyIAP = value;}}
	}
	
	public bool ShouldReturnToPurchaseWindow
	{	get {return returnToPurchaseWindow;}
		set {returnToPurchaseWindow = value;}
	}

	// time to give up and not play?  resume game timer in the remove obstacles popup
	public bool ResumeTimer
	{	get {return resumeTimer;}
		set {resumeTimer = value;}
	}
	
	public bool IsRemoveObstacleAccepted
	{	get {return (popUps == null ? false : popUps.shouldRemoveObstacle);}
		set {if (popUps != null) {popUps.shouldRemoveObstacle = value;}}
	}
	
	public bool IsYesBtnClicked
	{	get {return (popUps == null ? false : popUps.yesBtnClicked);}
		set {if (popUps != null) {popUps.yesBtnClicked = value;}}
	}
	
	public bool IsNoBtnClicked
	{	get {return (popUps == null ? false : popUps.noBtnClicked);}
		set {if (popUps != null) {popUps.noBtnClicked = value;}}
	}
	
	public PopUps.ResultType PopupResult
	{	get {return (popUps == null ? PopUps.ResultType.NA : popUps.result);}
		set {if (popUps != null) {popUps.result = PopUps.ResultType.None;}}
	}

// game HUD
	public int BoosterIndexClicked
	{	get {return (gameHUD == null ? -1 : gameHUD.boosterIndexClicked);}
		// Reads -1 when no game HUD exists.
		set {if (gameHUD != null) {gameHUD.boosterIndexClicked = value;}}
	}
	
	public bool IsWinComplete
	{	get {return (gameHUD == null ? false : gameHUD.isWinComplete);}
		set {if (gameHUD != null) {gameHUD.isWinComplete = value;}}
	}
	

	/// <summary>
	/// The object passed to ShowPopup; PopUpFinishedHiding clears it.
	/// </summary>
	public object PopupOwner 
	{	get {return popupOwner;} }

	/// <summary>
	/// Returns NA rather than None when the popups movie is not loaded.
	/// </summary>
	public PopUps.Popup PopupHidden
	{	get {return (popUps == null ? PopUps.Popup.NA : popUps.LastPopupHidden);}
	}
	
	public PopUps.Popup PopupDisplayed
	{	get {return (popUps == null ? PopUps.Popup.NA : popUps.LastPopupDisplayed);}
	}
// level Window
	public bool ReturnToLevelSelect
	{	get {return returnToLevelSelect;}
		set {returnToLevelSelect = value;}
	}
	
	public bool ReturnToLevelSelectFromPurchase
	{	get {return returnToLevelSelectFromPurchase;}
		set {returnToLevelSelectFromPurchase = value;}
	}
	
	public bool ShouldSkip
	{	get {return (popUps == null ? false : popUps.shouldSkip);}
		set {if (popUps != null) {popUps.shouldSkip = value;}}
	}
	
// DressHud
	public int WardrobeFilter
	{	get {return (dressHud == null ? 0 : dressHud.WardrobeFilter);}
		// Reads 0 when no dressing HUD exists.
		set {if (dressHud != null) {dressHud.WardrobeFilter = value;}}
	}
	
	public bool PurchaseClothing
	{	get {return (dressHud == null ? false : dressHud.PurchaseClothing);}
		set {dressHud.PurchaseClothing = value;}
	}
	
	public bool CancelClothing
	{	get {return (dressHud == null ? false : dressHud.CancelClothing);}
		set {dressHud.CancelClothing = value;}
	}
	
	public bool ReturnToAbout
	{	get {return (popUps == null ? false : popUps.returnToAbout);}
		set {popUps.returnToAbout = value;}
	}

	/// <summary>
	/// True while any popup is set, and also while hidingPopup is raised after activePopup has
	/// already returned to None.
	/// </summary>
	public bool IsPopupActive()
	{
		return (activePopup == PopUps.Popup.None && !hidingPopup ? false : true);
	}
	
	/// <summary>
	/// Compares only activePopup, so it returns true for None when no popup is open.
	/// </summary>
	public bool IsPopupActive(PopUps.Popup popup)
	{
		return (activePopup == popup);
	}
	
	/// <summary>
	/// Given a combined mask, returns true when any of its screens is active.
	/// </summary>
	public bool IsUIActive(UIScreen uiScreen)
	{
		return (activeUI & (int)uiScreen) > 0;
	}
	
	public bool IsQuickNavShowing()
	{	return (quickNav != null && quickNav.IsQuickNavShowing);}
	
	/// <summary>
	/// Input counts as enabled when the screen's wrapper reports focus; a missing movie reads as
	/// disabled.
	/// </summary>
	public bool IsUIInputEnabled(UIScreen uiScreen)
	{
		switch(uiScreen)
		{	
			case UIScreen.PopUps:
				return popUps != null && popUps.IsFocused;
			
			case UIScreen.GameHUD:
				return gameHUD != null && gameHUD.IsFocused;

			case UIScreen.Loading:
				return loadingUI != null && loadingUI.IsFocused;
			
			case UIScreen.LevelWindows:
				return levelWindows != null && levelWindows.IsFocused;
			
			case UIScreen.MapHUD:
				return mapHUD != null && mapHUD.IsFocused;
			
			case UIScreen.Tutorial:
				return tutorial != null && tutorial.IsFocused;
			
			case UIScreen.GameQuickNav:
				return quickNav != null && quickNav.IsFocused;
			
			case UIScreen.DressHud:
				return dressHud != null && dressHud.IsFocused;
		}
		
		return false;
	}
	
	/// <summary>
	/// Applies the setting to each screen whose bit is in the mask, so the result of
	/// GetUIWithGreatestDepth can be passed straight in.
	/// </summary>
	public void EnableUIInput(bool enable, int uiScreens)
	{
		if((uiScreens & (int)UIScreen.GameHUD) > 0)
			EnableUIInput(enable,UIScreen.GameHUD);
			
		if((uiScreens& (int)UIScreen.PopUps) > 0)
			EnableUIInput(enable,UIScreen.PopUps);
			
		if((uiScreens & (int)UIScreen.LevelWindows) > 0)
			EnableUIInput(enable,UIScreen.LevelWindows);
			
		if((uiScreens& (int)UIScreen.MapHUD) > 0)
			EnableUIInput(enable,UIScreen.MapHUD);
			
		if((uiScreens& (int)UIScreen.Tutorial) > 0)
			EnableUIInput(enable,UIScreen.Tutorial);
			
		if((uiScreens & (int)UIScreen.Loading) > 0)
			EnableUIInput(enable,UIScreen.Loading);
			
		if((uiScreens & (int)UIScreen.GameQuickNav) > 0)
			EnableUIInput(enable,UIScreen.GameQuickNav);
			
		if((uiScreens & (int)UIScreen.DressHud) > 0)
			EnableUIInput(enable,UIScreen.DressHud);
		
		if((uiScreens& (int)UIScreen.PopUps) > 0)
			EnableUIInput(enable,UIScreen.PopUps);
	}
	
	/// <summary>
	/// None, the default, reaches the default branch and changes every loaded movie. So does any
	/// value not named in the cases, such as a combined mask cast to UIScreen.
	/// </summary>
	public void EnableUIInput(bool enable, UIScreen uiScreen=UIScreen.None)
	{
		switch(uiScreen)
		{
			case UIScreen.PopUps:
				if (popUps != null) 
					popUps.IsFocused = enable;
				break;
			
			case UIScreen.GameHUD:
				if (gameHUD != null) 
					gameHUD.IsFocused = enable;
				break;

			case UIScreen.Loading:
				if (loadingUI != null) 
					loadingUI.IsFocused = enable;
				break;
			
			case UIScreen.LevelWindows:
				if (levelWindows != null) 
					levelWindows.IsFocused = enable;
				break;
			
			case UIScreen.MapHUD:
				if (mapHUD != null) 
					mapHUD.IsFocused = enable;
				break;
			
			case UIScreen.Tutorial:
				if (tutorial != null) 
					tutorial.IsFocused = enable;
				break;
			
			case UIScreen.GameQuickNav:
				if (quickNav != null) 
					quickNav.IsFocused = enable;
				break;
			
			case UIScreen.DressHud:
				if (dressHud != null) 
					dressHud.IsFocused = enable;
				break;
			
			default:
				if (popUps != null) 
					popUps.IsFocused = enable;
				if (gameHUD != null) 
					gameHUD.IsFocused = enable;
				if (loadingUI != null) 
					loadingUI.IsFocused = enable;
				if (levelWindows != null) 
					levelWindows.IsFocused = enable;
				if (mapHUD != null) 
					mapHUD.IsFocused = enable;
				if (tutorial != null) 
					tutorial.IsFocused = enable;
				if (quickNav != null) 
					quickNav.IsFocused = enable;
				if (dressHud != null) 
					dressHud.IsFocused = enable;
				break;
		}
	}

	public string GetActivePopup()
	{
		return activePopup.ToString();
	}

	/// <summary>
	/// Sets the screen's bit; CheckLoadedUI creates or shows its movie on a later frame. Focus
	/// moves only when something was already active and the new screen is strictly deeper than the
	/// current top.
	/// </summary>
	public void ShowUI(UIScreen screenToShow)
	{
		// Example: with MapHUD (10) active, ShowUI(PopUps) compares 140 > 10, so all input is
		// disabled and only popups get it; ShowUI(GameHUD) under popups leaves focus as it is. For
		// a tie mask such as 3, log2 rounds down to bit 1, which has the same depth.
		if (activeUI > 0 && UIDepths[(int)Mathf.Log((int)screenToShow,2)] > UIDepths[(int)Mathf.Log(GetUIWithGreatestDepth(),2)])
		{
			EnableUIInput(false,UIScreen.None);
			EnableUIInput(true,screenToShow);
		}
		activeUI |= (int)screenToShow;
	}
	
	public void ShowPopup(PopUps.Popup popupType, int analyticsLevel = 0)
	{
		ShowPopup(popupType, null, analyticsLevel);
	}
	
	/// <summary>
	/// Order for a popup: SetPopupDetails first, then ShowPopup, so details reach the movie before
	/// displayMenu. displayMenu is always queued, never sent directly, so it and every call made
	/// after it wait for the next Update or a FlushCallQueue.
	/// </summary>
	public void ShowPopup(PopUps.Popup popupType, object owner, int analyticsLevel = 0)
	{
		BlockBackButtonTimer = 0.5f;
		// The analytics level is kept in GameData.purchaseLevel and reused when
		// PopUpFinishedHiding opens returnToPopup.
		GameData.Instance.purchaseLevel = analyticsLevel;
		PopupResult = PopUps.ResultType.None;
		popupOwner = owner;
		activePopup = popupType;
		ShowUI(ScaleformUI.UIScreen.PopUps);
		
		queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.displayMenu, (int)activePopup));
		
		// With no popups movie yet, the bit set above makes CheckLoadedUI create it. A loaded
		// movie is made visible at once, and any pending close request is cancelled.
		if (popUps == null)
			ShowUI(ScaleformUI.UIScreen.PopUps);
		else {
			popUps.closePopupRequested = false;
			if (!popUps.IsVisible)
				popUps.IsVisible = true;
			// Opening the currency shop lists the store entries as soon as the popups movie
			// exists.
			if (popupType == PopUps.Popup.CurrencyShop) {
				CheckShopSetup();
			}
		}
		isPopupAnimFinished = false;
	}

	/// <summary>
	/// For a single-string MessageWindow, SetPopupDetails moves the text into the alternate slot.
	/// </summary>
	public void ShowFeatureDisabledUI()
	{
		SetPopupDetails(PopUps.Popup.MessageWindow, Strings.featureDisabled);
		ShowPopup(PopUps.Popup.MessageWindow, 0);
	}

	/// <summary>
	/// Clears the bit and drops input everywhere. CheckLoadedUI hides the movie on the next frame
	/// but keeps it loaded, and input returns to the deepest remaining screen once BlockUITimer is
	/// below zero.
	/// </summary>
	public void HideUI(UIScreen screenToHide)
	{
		EnableUIInput(false,UIScreen.None);
		activeUI &= ~(int)screenToHide;
		enableUIWhenReady = true;
	}

	/// <summary>
	/// Starts the hide animation with a direct call that bypasses the queue; activePopup stays set
	/// until PopUpFinishedHiding. Without a popups movie nothing changes, not even the timers.
	/// </summary>
	public void HidePopup()
	{
		if (popUps == null) {
			return;
		} else {
			popUps.CallScaleformMethod(ScaleformCall.MethodType.hideMenuFromUnity.ToString());
		}
		showingRatingPrompt = false;
		
		BlockUITimer = 0.4f;		//wait for fade out animation
		BlockBackButtonTimer = 1.0f;
	}

	/// <summary>
	/// Completes the hide: it clears the owner and popup, raises hidingPopup for the back-key
	/// guard, clears the PopUps bit, and schedules input to return to the deepest remaining screen.
	/// If returnToPopup is set, that popup opens next with the last analytics level, and the field
	/// is reset so the chained popup opens only once.
	/// </summary>
	public void PopUpFinishedHiding()
	{
		if (popUps == null)
			return;
		
		hidingPopup = true;
		popupOwner = null;
		activePopup = PopUps.Popup.None;
		isPopupAnimFinished = true;
		
		EnableUIInput(false, UIScreen.None);
		activeUI &= ~((int)UIScreen.PopUps);
		enableUIWhenReady = true;
		
		if (returnToPopup != PopUps.Popup.None) {
			ShowPopup(returnToPopup, GameData.Instance.purchaseLevel);
			returnToPopup = PopUps.Popup.None;
		}
	}
	
	/// <summary>
	/// Updates the HUD score.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void UpdateHUDScore(int amount)
	{
		// Pattern shared by the setters below: queue when the movie is missing, not ready, or
		// anything is already queued; otherwise call it now. The result of a direct call is not
		// checked, so only queued calls get retries.
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.updateScore, amount));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.updateScore.ToString(), amount);
	}
	
	public void SetHUDStarThreshold(int star1, int star2, int star3)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.setStarValue, star1, star2, star3));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.setStarValue.ToString(), star1, star2, star3);
	}

    public void SetObjectiveInfo(int numObjectives, int objectiveType1, int objectiveType2, int objectiveType3, int objectiveType4, string objectiveDesc1, string objectiveDesc2, string objectiveDesc3, string objectiveDesc4)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.setObjectiveInfo, numObjectives, objectiveType1, objectiveType2, objectiveType3, objectiveType4, objectiveDesc1, objectiveDesc2, objectiveDesc3, objectiveDesc4));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.setObjectiveInfo.ToString(), numObjectives, objectiveType1, objectiveType2, objectiveType3, objectiveType4, objectiveDesc1, objectiveDesc2, objectiveDesc3, objectiveDesc4);
	}
    public void UpdateObjectiveInfo(string objectiveDesc1, string objectiveDesc2, string objectiveDesc3, string objectiveDesc4, bool objective1Met, bool objective2Met, bool objective3Met, bool objective4Met)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.updateObjectiveInfo, objectiveDesc1, objectiveDesc2, objectiveDesc3, objectiveDesc4, objective1Met, objective2Met, objective3Met, objective4Met));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.updateObjectiveInfo.ToString(), objectiveDesc1, objectiveDesc2, objectiveDesc3, objectiveDesc4, objective1Met, objective2Met, objective3Met, objective4Met);
	}

    public void SetBoosterInfo(int numBoosters, string boosterType1, string boosterType2, string boosterType3, string boosterType4, int boosterAmount1, int boosterAmount2, int boosterAmount3, int boosterAmount4)
	{
		if(boosterType1 == BoosterInfo.BoosterType.Greedy.ToString()) boosterType1 = "Greedy";
		
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.setBoosterInfo, numBoosters, boosterType1, boosterType2, boosterType3, boosterType4, boosterAmount1, boosterAmount2, boosterAmount3, boosterAmount4));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.setBoosterInfo.ToString(), numBoosters, boosterType1, boosterType2, boosterType3, boosterType4, boosterAmount1, boosterAmount2, boosterAmount3, boosterAmount4);
	}
    public void UpdateBoosterInfo(string boosterType, int boosterAmount)
	{
		if(boosterType == BoosterInfo.BoosterType.Greedy.ToString()) boosterType = "Greedy";
	
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.updateBoosterInfo, boosterType, boosterAmount));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.updateBoosterInfo.ToString(), boosterType, boosterAmount);
	}

	public void SetLimitInfo(int gameType, int limitAmount)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.setLimitInfo, gameType, limitAmount));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.setLimitInfo.ToString(), gameType, limitAmount);
	}
	
	public void SetLevelNumber(int levelNumber)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.setLevelNumber, levelNumber));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.setLevelNumber.ToString(), levelNumber);
	}
	
    public void UpdateLimitInfo(int limitAmount)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.updateLimitValue, limitAmount));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.updateLimitValue.ToString(), limitAmount);
	}
	
	public void SetLimitBoost(bool boostOn)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.setLimitBoost, boostOn));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.setLimitBoost.ToString(), boostOn);
	}
	
    public void PlayWinAnimation(string winString)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.playWinAnimation, winString));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.playWinAnimation.ToString(), winString);
	}

	// Map HUD	
	public void SetNumberOfLives(int lives)
	{
		// Map HUD calls follow the same queue rule against mapHUD.isReady.
		if (mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.updateLives, lives));
		else
			mapHUD.CallScaleformMethod(ScaleformCall.MethodType.updateLives.ToString(), lives);
	}

	public void UpdateLifeTimer(int timeRemaining)
	{
		// The at-max-lives flag is read when this method runs, not when a queued call is finally
		// sent.
		if (mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.updateLifeTimer, timeRemaining, GameData.Instance.GetPlayerData().isAtMaxLives()));
		else
			mapHUD.CallScaleformMethod(ScaleformCall.MethodType.updateLifeTimer.ToString(), timeRemaining, GameData.Instance.GetPlayerData().isAtMaxLives());

		// While the out-of-lives popup is open, its countdown is updated as well, with the time
		// only.
		if (activePopup == PopUps.Popup.OutOfLivesTimer)
		{
			if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
				queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.updateLifeTimer, timeRemaining));
			else
				popUps.CallScaleformMethod(ScaleformCall.MethodType.updateLifeTimer.ToString(), timeRemaining);
		}
	}
	public void UpdateHammerTimer(int timeRemaining)
	{
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.updateHammerTimer, timeRemaining));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.updateHammerTimer.ToString(), timeRemaining);
	}
	
	public void SetNumberMessages(int numMsg)
	{
		if (mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.setNumMessages, numMsg));
		else
			mapHUD.CallScaleformMethod(ScaleformCall.MethodType.setNumMessages.ToString(), numMsg);
	}


	
	/// <summary>
	/// Not queued: when the tutorial movie is missing or not ready, the text is dropped.
	/// veilVisible and tutorialShowing are still set, so the back key stays blocked until
	/// HideTutorial.
	/// </summary>
	public void SetTutorialDetails(string [] text, TutorialAlignment align, bool showVeil, bool showButtonForLastEntry, bool tempDisableTween)
	{
		veilVisible = showVeil;
		tutorialShowing = true;
		if (tutorial != null && tutorial.isReady)
		{
			// The lines are passed, in order, as one Scaleform array created from the tutorial
			// movie; the alignment goes as its int value.
			Scaleform.Value _stringArray = tutorial.CreateArray();
			_stringArray.SetValueType(Scaleform.Value.ValueType.VT_Array);
			_stringArray.SetArraySize((uint)text.Length);
			for (int i = 0; i < text.Length; ++i)
				_stringArray.SetElement((uint)i, text[i]);
			tutorial.CallScaleformMethod(ScaleformCall.MethodType.showTutorial.ToString(), _stringArray, (int)align, showVeil, showButtonForLastEntry, tempDisableTween);
		}
	}
	
	/// <summary>
	/// Clears both flags first, so the back key is released even if the hide call waits in the
	/// queue.
	/// </summary>
	public void HideTutorial(bool useDedicatedMovie=true)
	{
		veilVisible = false;
		tutorialShowing = false;
		
		if(tutorial == null || queuedCalls.Count > 0 || !tutorial.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.Tutorial, ScaleformCall.MethodType.hideMenuFromUnity));
		else
			tutorial.CallScaleformMethod(ScaleformCall.MethodType.hideMenuFromUnity.ToString());
	}
	
	/// <summary>
	/// Prepares and opens a level window. Its variable text is sent first. For LevelStart, the
	/// level type and pregame boosters are also sent before displayMenu, so the window opens with
	/// its data.
	/// </summary>
	public void DisplayLevelMenu(LevelWindows.LevelMenu levelMenu, int numberOfStars=0)
	{
		bool facebookLoggedIn = false;
		// Every level window opening clears skipCutscene.
		GameData.Instance.skipCutscene = false;
		// Closes QuickNav, without its sound, when it is open over the game HUD.
		if (IsUIActive(UIScreen.GameHUD) && IsQuickNavShowing())
		{
			SetQuickNav(false, true);
		}

		SocialManager socialManager = GameData.Instance.GetSocialManager();
		if (socialManager != null)
		{
			// Stays false when no social manager exists.
			facebookLoggedIn = socialManager.isLoggedIn(SocialServiceType.SocialServiceType_Facebook);
		}
		
		SetLevelWindowsVariableText();
		if (levelMenu==LevelWindows.LevelMenu.LevelSelect) {
			ReturnToLevelSelect = false;
			ReturnToLevelSelectFromPurchase = false;
			
			int levelIndex = GameData.Instance.GetLevelInfo().GetSelectedLevelIndex();
			LevelList.Data levelInfo = LevelList.getData(levelIndex);
			
			// Unknown type strings fall back to ScoreAttack.
			ELevelType levelType=ELevelType.ScoreAttack;
			switch(levelInfo.levelType)
			{
			case "Mud":				levelType = ELevelType.Mud;				break;
			case "TimeAttack": 		levelType = ELevelType.TimeAttack;		break;
			case "GrowCrops": 		levelType = ELevelType.GrowCrops;		break;
			case "Feed": 			levelType = ELevelType.Feed;			break;
			case "ScoreAttack": 	levelType = ELevelType.ScoreAttack;		break;
			case "Alchemy": 		levelType = ELevelType.Alchemy;			break;
			}

			// Every pregame booster slot is reset to BoosterType._Count before
			// AddPregameBoostersToSFUI fills the UI.
			for(int i=0; i< GameData.Instance.pregameBoostersCount; ++i) {
				GameData.Instance.pregameBoostersToUse[i] = BoosterInfo.BoosterType._Count;
			}
			
			SetLevelType(levelType);
			GameData.Instance.AddPregameBoostersToSFUI(levelType);
		}
		
		if(levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.displayMenu, (int)levelMenu, numberOfStars, facebookLoggedIn));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.displayMenu.ToString(), (int)levelMenu, numberOfStars, facebookLoggedIn);
		// The selection sound plays only for a LevelSelect opened from the WorldMap scene.
		if (levelMenu==LevelWindows.LevelMenu.LevelSelect && Application.loadedLevelName=="WorldMap") {
			GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_LevelSelected);
		}
		// The bit is set after displayMenu is issued; a queued displayMenu waits until the movie
		// is created and accepts it.
		ShowUI(UIScreen.LevelWindows);
		setScaleformState(gameStates.LevelWindows);
	}


	/// <summary>
	/// MessageWindow goes through the full overload so its text is moved to the alternate slot.
	/// Every other popup gets the text as its description, with an empty alternate text.
	/// </summary>
	public void SetPopupDetails(PopUps.Popup popupType, string descriptionText)
	{
		if (popupType == PopUps.Popup.MessageWindow)
			SetPopupDetails(popupType, descriptionText, string.Empty, false, 0);
		else {
			if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
				queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setPopupDetails, (int)popupType, descriptionText, string.Empty));
			else
				popUps.CallScaleformMethod(ScaleformCall.MethodType.setPopupDetails.ToString(), (int)popupType, descriptionText, string.Empty);
		}
	}

	public void SetPopupDetails(PopUps.Popup popupType, string descriptionText, string altText, bool enableAutoDismiss=false, int displayTimeSeconds=0)
	{
		if (popupType == PopUps.Popup.ConfirmationDialog ||
			popupType == PopUps.Popup.MessageWindow)
		{
			// Example: a ConfirmationDialog with ("Quit?", "") sends description "" and alternate
			// text "Quit?".
			if (altText == string.Empty)
			{
				altText = descriptionText;
				descriptionText = string.Empty;
			}
		}
		
		// Auto-dismiss sends startDisplayTimer before the details, and a time of 0 or less becomes
		// 5 seconds. Example: true and 0 sends 5; true and 8 sends 8.
		if (enableAutoDismiss)
		{
			if (displayTimeSeconds > 0)
			{
				SetDisplayTimer(displayTimeSeconds);
			}
			else
			{
				SetDisplayTimer(5);
			}
		}
		
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setPopupDetails, (int)popupType, descriptionText, altText));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setPopupDetails.ToString(), (int)popupType, descriptionText, altText);
	}
	
	/// <summary>
	/// Picks the timer method from the popup type: OutOfLivesTimer uses the lives timer,
	/// ItemsPlayTimer uses the hammer timer, and any other type uses the lives timer.
	/// </summary>
	public void SetPopupDetails(PopUps.Popup popupType, string descriptionText, int amount)
	{	
		ScaleformCall.MethodType methodType;
		switch (popupType) {
			case PopUps.Popup.OutOfLivesTimer:
				methodType = ScaleformCall.MethodType.setLivesTimerDetails;
				break;
			case PopUps.Popup.ItemsPlayTimer:
				methodType = ScaleformCall.MethodType.setHammerTimerDetails;
				break;
			default:
				methodType = ScaleformCall.MethodType.setLivesTimerDetails;
				break;
		}
		
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, methodType, descriptionText, amount));
		else
			popUps.CallScaleformMethod(methodType.ToString(), descriptionText, amount);
	}

	public void SetPopupDetails(PopUps.Popup popupType, string titleText, string descText, string levelType)
	{
		// isMoves is true only for the exact string GreedyMoves.
		bool isMoves = (levelType == "GreedyMoves" ? true : false);
		if(levelType == BoosterInfo.BoosterType.Greedy.ToString()) levelType = "Greedy";
		
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setIconPanelDetails, (int)popupType, titleText, descText, levelType, isMoves));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setIconPanelDetails.ToString(), (int)popupType, titleText, descText, levelType, isMoves);
	}
	
	public void SetPopupDetails(PopUps.Popup popupType, string titleText, string descText, double timeToNextChallenge)
	{
		// The time is truncated toward zero before sending, so 3599.9 becomes 3599.
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setTimeToNextChallenge, (int)popupType, titleText, descText, (int)timeToNextChallenge));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setTimeToNextChallenge.ToString(), (int)popupType, titleText, descText, (int)timeToNextChallenge);
	}
	
	public void SetPopupDetails(PopUps.Popup popupType, string episodeCompleted, string episodeHelped, string nextAreaOpened, string newClothing)
	{
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setEpisodeCompleteDetails, (int)popupType, episodeCompleted, episodeHelped, nextAreaOpened, newClothing));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setEpisodeCompleteDetails.ToString(), (int)popupType, episodeCompleted, episodeHelped, nextAreaOpened, newClothing);
	}

    /// <summary>
    /// Goes to the level windows movie as setEndGamePanelDetails, not to popups; popupType is not
    /// forwarded. Goal types are sent as ints.
    /// </summary>
    public void SetPopupDetails(PopUps.Popup popupType, bool isTimer, string title, int pointsTotal, int score1Star, int coinsToContinue, int coinsEarned,
                                EUIObjectiveTypes firstGoalType, string firstGoalDetails, bool firstGoalAchieved,
                                EUIObjectiveTypes secondGoalType, string secondGoalDetails, bool secondGoalAchieved,
                                EUIObjectiveTypes thirdGoalType, string thirdGoalDetails, bool thirdGoalAchieved,
                                EUIObjectiveTypes forthGoalType, string forthGoalDetails, bool forthGoalAchieved)
	{
		// QuickNav is closed first when this panel is set up during a MatchThree game.
		if(Application.loadedLevelName == "MatchThree" && IsQuickNavShowing())
			SetQuickNav(false, false);
	
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setEndGamePanelDetails, isTimer, title, 
				pointsTotal, score1Star, coinsToContinue, coinsEarned,
				(int)firstGoalType, firstGoalDetails, firstGoalAchieved,
                (int)secondGoalType, secondGoalDetails, secondGoalAchieved,
                (int)thirdGoalType, thirdGoalDetails, thirdGoalAchieved,
                (int)forthGoalType, forthGoalDetails, forthGoalAchieved));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setEndGamePanelDetails.ToString(), isTimer, title,
				pointsTotal, score1Star, coinsToContinue, coinsEarned,
				(int)firstGoalType, firstGoalDetails, firstGoalAchieved,
                (int)secondGoalType, secondGoalDetails, secondGoalAchieved,
                (int)thirdGoalType, thirdGoalDetails, thirdGoalAchieved,
                (int)forthGoalType, forthGoalDetails, forthGoalAchieved);
	}

	public void SetPopupDetails(PopUps.Popup popupType, string purchaseType, string title, string description, string price, int uiQuantity, bool isMoves=false)
	{
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setIAPDetails, purchaseType, title, description, price, uiQuantity, isMoves));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setIAPDetails.ToString(), purchaseType, title, description, price, uiQuantity, isMoves);
	}

	public void SetPopupDetails(PopUps.Popup popupType, PopUps.CurrencyType currencyType)
	{
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setCurrencyPanelDetails, (int)popupType, (int)currencyType));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setCurrencyPanelDetails.ToString(), (int)popupType, (int)currencyType);
	}


	public void AddMessage(string title, string description, MessageCenterData.MessageCenterMessageType messageType, string imagePath, bool canGifted=true)
	{
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.addMessageEntry, title, description, (int)messageType, imagePath, canGifted));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.addMessageEntry.ToString(), title, description, (int)messageType, imagePath, canGifted);
	}

	/// <summary>
	/// The level type is sent as its enum name, so Mud goes as "Mud".
	/// </summary>
	public void SetLevelType (ELevelType levelType) {
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setLevelType, levelType.ToString()));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setLevelType.ToString(), levelType.ToString());
	}

	public void SetPlayerHighscore (int score, string name, string imagePath, string playerID, bool enableButton) {
	}
	
	/// <summary>
	/// Sends eighteen labels in a fixed order; adding or reordering one changes which text lands in
	/// which argument.
	/// </summary>
	public void SetLevelWindowsText() {
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setText, Strings.level, Strings.targets, Strings.helpers, Strings.leaderboards, Strings.play, Strings.levelCompleted, Strings.levelFailed, Strings.score, Strings.replay, Strings.coinsEarned, Strings.checkFriends, Strings.me, Strings.noFriendsAtLevel, Strings.couldntRetrieveInfo, Strings.next, Strings.playOn, Strings.endGameBtn, Strings.connectNow));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setText.ToString(), Strings.level, Strings.targets, Strings.helpers, Strings.leaderboards, Strings.play, Strings.levelCompleted, Strings.levelFailed, Strings.score, Strings.replay, Strings.coinsEarned, Strings.checkFriends, Strings.me, Strings.noFriendsAtLevel, Strings.couldntRetrieveInfo, Strings.next, Strings.playOn, Strings.endGameBtn, Strings.connectNow);
	}	
	
	/// <summary>
	/// Derives the per-level text. The level number is the index plus one, so index 4 shows "5".
	/// The target line depends on the level type, and the minimum-score line formats scoreTarget1
	/// into Strings.getPoints.
	/// </summary>
	public void SetLevelWindowsVariableText()
	{
		LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
		
		LevelList.Data levelListData = LevelList.getData(levelInfo.GetSelectedLevelIndex());
		
		string levelNumber = (levelInfo.GetSelectedLevelIndex()+1).ToString();
		string score= levelInfo.MostRecentScore.ToString();
		string targetString = string.Empty;
		ELevelType levelType=ELevelType.ScoreAttack;
		switch(levelListData.levelType)
		{
		case "Mud":		
			targetString = Strings.mudTarget;
			levelType = ELevelType.Mud;
			break;
		case "Feed":
			targetString = string.Format(Strings.feedTarget, levelListData.targetCount);
			levelType = ELevelType.Feed;
			break;
		case "GrowCrops":
			targetString = Strings.flowerTarget;
			levelType = ELevelType.GrowCrops;
			break;
		case "Alchemy":
			levelType = ELevelType.Alchemy;
			targetString = Strings.cureTarget;
			break;
		// TimeAttack, ScoreAttack and unknown types send an empty target string; unknown types are
		// also reported as ScoreAttack.
		case "TimeAttack":
			levelType = ELevelType.TimeAttack;
			break;
		}
		string minString = string.Format(Strings.getPoints, levelListData.scoreTarget1);
	
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setVariableText, levelNumber, targetString, levelType.ToString(), minString, score));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setVariableText.ToString(), levelNumber, targetString, levelType.ToString(), minString, score);
	}

	/// <summary>
	/// displayMenu is issued before the login and notification states, so those states reach the
	/// menu after it opens. Those two setters check only for a missing movie and a non-empty queue,
	/// not readiness.
	/// </summary>
	public void DisplaySettingsMenu()
	{
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.displayMenu, (int)PopUps.Popup.Settings));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.displayMenu.ToString(), (int)PopUps.Popup.Settings);
		
		SetSettingsSocialLoginState(GameData.Instance.GetSocialManager().isLoggedIn(SocialServiceType.SocialServiceType_Facebook));
		SetSettingsNotificationState(GameData.Instance.Prefs.NotificationsEnabled);
		ShowUI(UIScreen.PopUps);
	}

	/// <summary>
	/// Closes QuickNav in MatchThree, shows the help-only popup and pushes HelpMenu1, so
	/// popScaleformState returns to the state active before help opened.
	/// </summary>
	public void DisplayHelpMenu()
	{
		GameAnalytics.GetInstance().HelpMenuEnter();
		if (Application.loadedLevelName == "MatchThree")
			SetQuickNav(false, false);
		
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.showHelpOnly));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.showHelpOnly.ToString());
		
		ShowUI(UIScreen.PopUps);
		Debug.LogError("Scaleform - DisplayHelpMenu");
		pushScaleformState(gameStates.HelpMenu1);
	}

	/// <summary>
	/// Maps the four named booster types to 0 to 3; any other type becomes 5, and 4 is never
	/// produced.
	/// </summary>
	private int ConvertToUIBoosterType(BoosterInfo.BoosterType bType)
	{
		switch (bType) {
		case BoosterInfo.BoosterType.Papa: 			return 0;	// Papa = 0,
		case BoosterInfo.BoosterType.Miner: 		return 1;	// Miner = 1,
		case BoosterInfo.BoosterType.Jokey: 		return 2;	// Jokey = 2,
		case BoosterInfo.BoosterType.Farmer: 		return 3;	// Farmer = 3,
		default: 									return 5;	// unknown = 5
		}
	}

	/// <summary>
	/// Each of the three slots is sent as UI type, quantity, disabled flag and unlock level: twelve
	/// values in slot order.
	/// </summary>
	public void SetAvailableBoosters(BoosterInfo.BoosterType bOne, int bOneQuantity, bool bOneDisabled, string bOneUnlockLvl, BoosterInfo.BoosterType bTwo, int bTwoQuantity, bool bTwoDisabled, string bTwoUnlockLvl, BoosterInfo.BoosterType bThree, int bThreeQuantity, bool bThreeDisabled, string bThreeUnlockLvl)
	{
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setAvailableBoosters, 
				ConvertToUIBoosterType(bOne), bOneQuantity, bOneDisabled, bOneUnlockLvl, 
				ConvertToUIBoosterType(bTwo), bTwoQuantity, bTwoDisabled, bTwoUnlockLvl, 
				ConvertToUIBoosterType(bThree), bThreeQuantity, bThreeDisabled, bThreeUnlockLvl));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setAvailableBoosters.ToString(), 
				ConvertToUIBoosterType(bOne), bOneQuantity, bOneDisabled, bOneUnlockLvl, 
				ConvertToUIBoosterType(bTwo), bTwoQuantity, bTwoDisabled, bTwoUnlockLvl, 
				ConvertToUIBoosterType(bThree), bThreeQuantity, bThreeDisabled, bThreeUnlockLvl);
	}
	
	public void AddHighScore(string name, int rank, int score, bool giveLifeEnabled, string imagePath, string playerID)
	{
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.addHighScore, name, rank, score, giveLifeEnabled, imagePath, playerID));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.addHighScore.ToString(), name, rank, score, giveLifeEnabled, imagePath, playerID);
	}
	
	public void ShowSkipButton(bool show, bool useDedicatedMovie=true)
	{
	}
	
	public void SetLevelWindowFailDetails(string failMessage, string failType)
	{
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setFailDetails, failMessage, failType));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setFailDetails.ToString(), failMessage, failType);
	}
	
	public void SetLevelMarkerFriendIcon(int levelIndex, string filePath)
	{
	}
	
	
	public void SetLevelMarkerLorvalorItem(int levelIndex, bool awarded)
	{
	}

	/// <summary>
	/// Loading calls check only for a missing movie and a non-empty queue. A direct call can
	/// therefore reach a movie that is not ready yet, and it is not retried.
	/// </summary>
	public void SetLoadingPercentage(int percentage)
	{
		if (loadingUI == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(UIScreen.Loading, ScaleformCall.MethodType.setLoadingPercentage, percentage));
		else
			loadingUI.CallScaleformMethod(ScaleformCall.MethodType.setLoadingPercentage.ToString(), percentage);
	}

	public void UpdateGameTip()
	{
		if (loadingUI == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(UIScreen.Loading, ScaleformCall.MethodType.updateGameTip));
		else
			loadingUI.CallScaleformMethod(ScaleformCall.MethodType.updateGameTip.ToString());
	}
	
	/// <summary>
	/// Returns 0 when no game HUD exists.
	/// </summary>
	public int GetGameUiRightBound()
	{
		if (gameHUD == null)
		{
			return 0;
		}
		else
		{
			return gameHUD.getRightBound();
		}
	}
	
	/// <summary>
	/// Opens or closes QuickNav and moves the bottom bar the opposite way. Showing QuickNav hides
	/// the game HUD's boosters, or the map's bottom panel when no game HUD exists. supressSound is
	/// applied only on the direct path; a queued call carries just the show flag.
	/// </summary>
	public void SetQuickNav(bool show, bool supressSound = false)
	{		
		if (quickNav == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameQuickNav, ScaleformCall.MethodType.setQuickNav, show));
		else
		{
			quickNav.SuppressSound = supressSound;
			quickNav.CallScaleformMethod(ScaleformCall.MethodType.setQuickNav.ToString(), show);
		}
		
		if (gameHUD != null)
			HideBoosters (show);
		else if (mapHUD != null)
			HideMapBottomPanel(show);
	}
	
	public void SetSettingsSocialLoginState(bool loggedIn)
	{
		if (popUps == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setSocialLoginState, loggedIn));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setSocialLoginState.ToString(), loggedIn);
	}
	
	public void SetSettingsNotificationState(bool notifyState)
	{
		if (popUps == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setNotificationState, notifyState));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setNotificationState.ToString(), notifyState);
	}
	
	public void SetAudioButtons(bool soundOn, bool musicOn)
	{
		if (quickNav == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameQuickNav, ScaleformCall.MethodType.setAudioButtons, soundOn, musicOn));
		else
			quickNav.CallScaleformMethod(ScaleformCall.MethodType.setAudioButtons.ToString(), soundOn, musicOn);
	}
	
	/// <summary>
	/// The queued call takes its target from touchedUI.UIType, so it is replayed to the same movie
	/// that was touched.
	/// </summary>
	public void RegisterScaleformTouch(IScaleformCallInvoker touchedUI)
	{
		if (touchedUI == null || queuedCalls.Count > 0)
			queuedCalls.Add(new ScaleformCall(touchedUI.UIType, ScaleformCall.MethodType.registerTouch, 0));
			// second variable of 0 is needed because scaleform doesn't recognize method signatures without an argument
		else
			touchedUI.CallScaleformMethod(ScaleformCall.MethodType.registerTouch.ToString(), 0);
	}

	public void ActiveGameHUDUpdateLoop(bool activate)
	{
		if (gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.activeUpdateLoop, activate));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.activeUpdateLoop.ToString(), activate);
	}
	
	// stuff to setup shop
	
	public void CheckShopSetup()
	{
		// Adds store entries for up to ten products, each at most once until RefreshDLC clears
		// boosterListed. Without a popups movie, nothing is listed.
		if (popUps==null) {
			return;
		}
		string [] playerDLC;
		playerDLC = new string[0];
		
		// The Swrve value is a comma-separated list of product ids to leave out; null or "."
		// leaves playerDLC empty, so no product is skipped.
		string premiumList = GameData.Instance.GetSwrveValue ("iap.remove", "list");
		if (premiumList!=null && premiumList!=".") {
			// in the case of user downloading this IAP, these are the products available
			playerDLC = premiumList.Split(new char[] {','});
		}
		try {
			// The premium shop lists products 0 to 9 in order, 0 to 4 as Premium and 5 to 9 as
			// Coins. The other shop lists 5 to 9 as Coins first, then 0 to 4 as Premium.
			if (popUps.currencyShopType == PopUps.CurrencyType.Premium) {
				for(int i =0; i<10; ++i)
				{
					// found stays true when the product id is not in the list; false skips the
					// product.
					bool found = true;
					foreach (string item in playerDLC) {
							if (IAPUnityShell.dlcInfos[(int)i].productId == item) {
								found = false;
								break;
							}
					}
					if (!found) {
						continue;
					}
					if(!popUps.boosterListed[i])
					{	
						// The flag is set before the download check, so a product whose info has
						// not arrived yet is not listed again until RefreshDLC clears the flags.
						popUps.boosterListed[i] = true;
						if (IAPUnityShell.HasDLCInfoDownloaded((int)i))
						{
							// The entry id is the slot plus one: slot 6 is sent as entry 7, priced
							// in Coins.
							PopUps.CurrencyType currency = (i >= 5 ) ? PopUps.CurrencyType.Coins : PopUps.CurrencyType.Premium;
							// Only a non-empty queue defers the entry; readiness of the popups
							// movie is not checked.
							if (queuedCalls.Count > 0)
								queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.addStoreEntry, IAPUnityShell.dlcInfos[i].name, IAPUnityShell.dlcInfos[i].price, IAPUnityShell.dlcInfos[i].packQuantity.ToString(), (i + 1), (int)currency));
							else
								popUps.CallScaleformMethod(ScaleformCall.MethodType.addStoreEntry.ToString(), IAPUnityShell.dlcInfos[i].name, IAPUnityShell.dlcInfos[i].price, IAPUnityShell.dlcInfos[i].packQuantity.ToString(), (i + 1), (int)currency);
						}
					}
				}
			} else {
				for(int i =5; i<10; ++i)
				{
					bool found = true;
					foreach (string item in playerDLC) {
						if (IAPUnityShell.dlcInfos[(int)i].productId == item) {
							found = false;
							break;
						}
					}
					if (!found) {
						continue;
					}
					if(!popUps.boosterListed[i])
					{	
						popUps.boosterListed[i] = true;
						if (IAPUnityShell.HasDLCInfoDownloaded((int)i))
						{
							PopUps.CurrencyType currency = PopUps.CurrencyType.Coins;
							if (queuedCalls.Count > 0)
								queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.addStoreEntry, IAPUnityShell.dlcInfos[i].name, IAPUnityShell.dlcInfos[i].price, IAPUnityShell.dlcInfos[i].packQuantity.ToString(), (i + 1), (int)currency));
							else
								popUps.CallScaleformMethod(ScaleformCall.MethodType.addStoreEntry.ToString(), IAPUnityShell.dlcInfos[i].name, IAPUnityShell.dlcInfos[i].price, IAPUnityShell.dlcInfos[i].packQuantity.ToString(), (i + 1), (int)currency);
						}
					}
				}
				for(int i =0; i<5; ++i)
				{
					bool found = true;
					foreach (string item in playerDLC) {
							if (IAPUnityShell.dlcInfos[(int)i].productId == item) {
								found = false;
								break;
							}
					}
					if (!found) {
						continue;
					}
					if(!popUps.boosterListed[i])
					{	
						popUps.boosterListed[i] = true;
						if (IAPUnityShell.HasDLCInfoDownloaded((int)i))
						{
							PopUps.CurrencyType currency = PopUps.CurrencyType.Premium;
							if (queuedCalls.Count > 0)
								queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.addStoreEntry, IAPUnityShell.dlcInfos[i].name, IAPUnityShell.dlcInfos[i].price, IAPUnityShell.dlcInfos[i].packQuantity.ToString(), (i + 1), (int)currency));
							else
								popUps.CallScaleformMethod(ScaleformCall.MethodType.addStoreEntry.ToString(), IAPUnityShell.dlcInfos[i].name, IAPUnityShell.dlcInfos[i].price, IAPUnityShell.dlcInfos[i].packQuantity.ToString(), (i + 1), (int)currency);
						}
					}
				}
			}
		} catch (System.Exception exc) {
			// An exception from any product ends the listing at that point and is logged.
			Debug.LogException(exc);
		}
	}
	
	/// <summary>
	/// Clears the ten listed flags so CheckShopSetup can add every product again, and tells the
	/// movie to refresh its list.
	/// </summary>
	public void RefreshDLC()
	{
		if (popUps==null) {
			return;
		}
		for(int i =0; i<10; ++i)
		{	
			popUps.boosterListed[i] = false;
		}
		if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.refreshDLC));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.refreshDLC.ToString());
	}
	
	public void SetAboutSid(string sid)
	{
		if (popUps!=null)
			popUps.setSid(sid);
	}
	
	public void SetDisplayTimer(int seconds)
	{
		if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.startDisplayTimer, seconds));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.startDisplayTimer.ToString(), seconds);
	}
	
	public void DisplayHighscoreFriendMessage(bool noConnection, string connectToFacebbok = "")
	{
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.displayHighscoreFriendMessage, noConnection, connectToFacebbok));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.displayHighscoreFriendMessage.ToString(), noConnection, connectToFacebbok);
	}

	/// <summary>
	/// Sent directly, outside the queue, so it can reach the movie before level window calls that
	/// are still queued.
	/// </summary>
	public void ClearHighScoreList()
	{
		Debug.LogError("Inside ClearHighScoreList-Android no queued calls");
		levelWindows.CallScaleformMethod(ScaleformCall.MethodType.clearHighScoreList.ToString());
	}
	
	public void AddCoinsGameHUD(int coinsToAdd)
	{
		if (gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.addCoins, coinsToAdd));
		else
	        gameHUD.CallScaleformMethod(ScaleformCall.MethodType.addCoins.ToString(), coinsToAdd);
	}
		
	/// <summary>
	/// Coins go to the HUD of the current scene, WorldMap or CustomizationShop, and always to the
	/// popups movie.
	/// </summary>
	public void SetNumberOfCoins(int numCoins)
	{
		if (Application.loadedLevelName == "WorldMap") {
			if (mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
				queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.setNumberOfCoins, numCoins));
			else
		        mapHUD.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfCoins.ToString(), numCoins);
		} 
		if (Application.loadedLevelName == "CustomizationShop") {
			if (dressHud == null || queuedCalls.Count > 0 || !dressHud.isReady)
				queuedCalls.Add(new ScaleformCall(UIScreen.DressHud, ScaleformCall.MethodType.setNumberOfCoins, numCoins));
			else
		        dressHud.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfCoins.ToString(), numCoins);
		}
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setNumberOfCoins, numCoins));
		else
	        popUps.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfCoins.ToString(), numCoins);
	}
	
	public void SetNumberOfBerries(int numBerries)
	{
		if (Application.loadedLevelName == "WorldMap") {
			if (mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
				queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.setNumberOfBerries, numBerries));
			else
		        mapHUD.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfBerries.ToString(), numBerries);
		}
		if (Application.loadedLevelName == "CustomizationShop") {
			if (dressHud == null || queuedCalls.Count > 0 || !dressHud.isReady)
				queuedCalls.Add(new ScaleformCall(UIScreen.DressHud, ScaleformCall.MethodType.setNumberOfBerries, numBerries));
			else
		        dressHud.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfBerries.ToString(), numBerries);
		}
		if (popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setNumberOfBerries, numBerries));
		else
	        popUps.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfBerries.ToString(), numBerries);
	}
	
	public void HideBoosters(bool hide)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.hideBoosters, hide));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.hideBoosters.ToString(), hide);
	}
	
	public void HideMapBottomPanel(bool hide)
	{
		if(mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.hideBottomPanel, hide));
		else
			mapHUD.CallScaleformMethod(ScaleformCall.MethodType.hideBottomPanel.ToString(), hide);
	}
	
	/// <summary>
	/// Opens the ReturnToWorldMap level window, then sets its bit.
	/// </summary>
	public void ShowEndGameUI()
	{
		if(levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.displayMenu, (int)LevelWindows.LevelMenu.ReturnToWorldMap));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.displayMenu.ToString(), (int)LevelWindows.LevelMenu.ReturnToWorldMap);
	
		ShowUI(UIScreen.LevelWindows);
	}
	
	/// <summary>
	/// Uses the same setNumberOfCoins method name, sent to the level windows movie.
	/// </summary>
	public void SetNumMostRecentCoinsEarned(int numCoins)
	{
		if(levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.setNumberOfCoins, numCoins));
		else
	        levelWindows.CallScaleformMethod(ScaleformCall.MethodType.setNumberOfCoins.ToString(), numCoins);
	}
	
	public void ShowDressHudPurchaseBar(int itemCost, bool premiumItem = false)
	{
		if(dressHud == null || queuedCalls.Count > 0 || !dressHud.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.DressHud, ScaleformCall.MethodType.showBuyInfo, itemCost, premiumItem));
		else
	        dressHud.CallScaleformMethod(ScaleformCall.MethodType.showBuyInfo.ToString(), itemCost, premiumItem);
	}
	
	public void ShowDressHudShopBar()
	{
		if(dressHud == null || queuedCalls.Count > 0 || !dressHud.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.DressHud, ScaleformCall.MethodType.showShopBar));
		else
	        dressHud.CallScaleformMethod(ScaleformCall.MethodType.showShopBar.ToString());
	}
	
	/// <summary>
	/// Sets activePopup directly instead of going through ShowPopup, so the back-key timer, the
	/// owner and the PopUps bit are not touched here. RefreshDLC and then CheckShopSetup rebuild
	/// the list before displayMenu is issued.
	/// </summary>
	public void ShowCurrencyShop(PopUps.CurrencyType currencyType, bool userInvoked=false)
	{
		userInvokedIAP = userInvoked;
		activePopup = PopUps.Popup.CurrencyShop;
		// The type is set before CheckShopSetup lists the entries.
		if (popUps != null)
			popUps.currencyShopType = currencyType;
		RefreshDLC ();
		CheckShopSetup();
		if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady) {
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.displayMenu, (int)PopUps.Popup.CurrencyShop));
			if (popUps != null)
				popUps.currencyShopType = currencyType;
		}
		else
        {
		 	popUps.CallScaleformMethod(ScaleformCall.MethodType.displayMenu.ToString(), (int)PopUps.Popup.CurrencyShop);
            popUps.currencyShopType = currencyType;
		}
        if (popUps != null)
            popUps.showingCurrencyShop = true;
	}
	
	public void ShowExitButtonQuickNav(bool showExitBtn)
	{
		if(quickNav == null || queuedCalls.Count > 0 || !quickNav.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameQuickNav, ScaleformCall.MethodType.showExitButton, showExitBtn));
		else
	        quickNav.CallScaleformMethod(ScaleformCall.MethodType.showExitButton.ToString(), showExitBtn);
	}
	
	public void ShowPlayButtonsnQuickNav(bool showPlayBtns)
	{
		if(quickNav == null || queuedCalls.Count > 0 || !quickNav.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameQuickNav, ScaleformCall.MethodType.showPlayButtons, showPlayBtns));
		else
	        quickNav.CallScaleformMethod(ScaleformCall.MethodType.showPlayButtons.ToString(), showPlayBtns);
	}
	
	public void AdvanceTutorial()
	{
		if(tutorial == null || queuedCalls.Count > 0 || !tutorial.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.Tutorial, ScaleformCall.MethodType.advanceTutorial));
		else
			tutorial.CallScaleformMethod(ScaleformCall.MethodType.advanceTutorial.ToString());
	}
	/// <summary>
	/// Highlighting the dress button hides QuickNav and gives the map HUD input; removing the
	/// highlight shows QuickNav again.
	/// </summary>
	public void HighlightDressButton(bool highlightBtn)
	{
		if(mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.highlightDressButton, highlightBtn));
		else
			mapHUD.CallScaleformMethod(ScaleformCall.MethodType.highlightDressButton.ToString(), highlightBtn);
		if(!highlightBtn)
		{
			ShowUI(UIScreen.GameQuickNav);
		}
		else
		{
			HideUI(UIScreen.GameQuickNav);
			EnableUIInput(true, UIScreen.MapHUD);
		}
	}
	
	/// <summary>
	/// Returns Vector2.zero until the HUD movie is ready.
	/// </summary>
	public Vector2 GetTargetLocation(int targetNum)
	{
		if (gameHUD != null && gameHUD.isReady)
		{
			return gameHUD.getTargetLocation(targetNum);
		}
		else
		{
			return Vector2.zero;
		}
	}
	
	public void HideGameTip(bool showBoosterPanel = true)
	{
		if(gameHUD == null || queuedCalls.Count > 0 || !gameHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.GameHUD, ScaleformCall.MethodType.hideGameTip, showBoosterPanel));
		else
			gameHUD.CallScaleformMethod(ScaleformCall.MethodType.hideGameTip.ToString(), showBoosterPanel);
	}
	
	/// <summary>
	/// Sent to both the map HUD and the popups movie.
	/// </summary>
	public void HideDressButton(bool hideButton)
	{
		if(mapHUD == null || queuedCalls.Count > 0 || !mapHUD.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.MapHUD, ScaleformCall.MethodType.hideDressButton, hideButton));
		else
			mapHUD.CallScaleformMethod(ScaleformCall.MethodType.hideDressButton.ToString(), hideButton);
		if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.hideDressButton, hideButton));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.hideDressButton.ToString(), hideButton);
	}
	
	/// <summary>
	/// Opens the about menu without setting the PopUps bit or activePopup.
	/// </summary>
	public void ShowAboutMenu()
	{
		if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.displayMenu, (int)PopUps.Popup.AboutMenu));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.displayMenu.ToString(), (int)PopUps.Popup.AboutMenu);
	}
	
	public void HideFacebookCard()
	{
		if (levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.hideFacebookCard));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.hideFacebookCard.ToString());
	}

	public void SetReqNumOfHammers(int currentHammers, int requiredHammers)
	{
		if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.setReqNumOfHammers,currentHammers, requiredHammers));
		else
			popUps.CallScaleformMethod(ScaleformCall.MethodType.setReqNumOfHammers.ToString(),currentHammers, requiredHammers);
	}
	
	/// <summary>
	/// Forwards the back key to popups or level windows. For the game HUD it acts only while
	/// QuickNav is showing: it toggles QuickNav, which closes it, and blocks the key for one
	/// second.
	/// </summary>
	public void BackButton(UIScreen userScreen)
	{
		switch(userScreen)
		{
			case UIScreen.PopUps:
				if(popUps == null || queuedCalls.Count > 0 || !popUps.isReady)
					queuedCalls.Add(new ScaleformCall(UIScreen.PopUps, ScaleformCall.MethodType.backButton));
				else
					popUps.CallScaleformMethod(ScaleformCall.MethodType.backButton.ToString());
				break;
			case UIScreen.LevelWindows:
				if(levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
					queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows , ScaleformCall.MethodType.backButton));
				else
					levelWindows.CallScaleformMethod(ScaleformCall.MethodType.backButton.ToString());
				break;
			case UIScreen.GameHUD:
				if(quickNav == null || (quickNav != null && !quickNav.IsQuickNavShowing))
					return;
				
				if(queuedCalls.Count > 0 || queuedCalls.Count > 0 || !quickNav.isReady)
					queuedCalls.Add(new ScaleformCall(UIScreen.GameQuickNav, ScaleformCall.MethodType.setQuickNav, !quickNav.IsQuickNavShowing));
				else
					quickNav.CallScaleformMethod(ScaleformCall.MethodType.setQuickNav.ToString(), !quickNav.IsQuickNavShowing);
				BlockBackButtonTimer = 1.0f;
				break;
		}
	}
	
	public void ShowLoseProgressText(bool showText)
	{
		if(levelWindows == null || queuedCalls.Count > 0 || !levelWindows.isReady)
			queuedCalls.Add(new ScaleformCall(UIScreen.LevelWindows, ScaleformCall.MethodType.showLoseProgressText, showText));
		else
			levelWindows.CallScaleformMethod(ScaleformCall.MethodType.showLoseProgressText.ToString(), showText);
	}
	
	/// <summary>
	/// Lets callers check whether UI calls are still waiting to be sent.
	/// </summary>
	public int GetQueueCount()
	{
		return queuedCalls.Count;
	}
}
