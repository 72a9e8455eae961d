/*
 * Drives the level-select, result and keep-playing windows of one movie, turning its button
 * callbacks into scene loads, popups and changes to shared GameData. Pre-game booster choices are
 * kept in GameData.pregameBoostersToUse, where BoosterType._Count marks an empty slot: AddBooster
 * toggles a slot and ReturnToMap clears every slot. ReplayLevel only sets the private replayLevel
 * flag and reopens level select, so the next PlayLevel resets the running board instead of loading
 * a scene. Scene changes go through GameData.LoadSceneFromScaleform and use an attached intro or
 * outro cinematic when one exists. The parent's state and its return-to-level-select flags are
 * kept in step with the chosen scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Scaleform;

public class LevelWindows : Scaleform.Movie, IScaleformCallInvoker
{
	public enum LevelMenu
	{
		LevelSelect = 0,
		LevelComplete,
		FailedObjective,
		FailedQuit,
		KeepPlaying,
		ReturnToWorldMap
	}
	/// <summary>
	/// Raised by the end-game and continue buttons; nothing in this class lowers them again.
	/// </summary>
	public bool shouldQuit = false;
	public bool shouldContinue = false;
	
	protected bool isVisible = false;
	protected bool isMovieReady = false;
	protected ScaleformUI parent = null;
	protected Value movie;
	/// <summary>
	/// True from ReplayLevel until the next PlayLevel or ReturnToMap, and it decides whether
	/// PlayLevel restarts the current board or loads a scene.
	/// </summary>
	private bool replayLevel = false;
	
	public LevelWindows(ScaleformUI parent, SFManager sfmgr, SFMovieCreationParams cp)
	: base(sfmgr, cp)
    {
		this.parent = parent;
        SFMgr = sfmgr;
        SetFocus(true);
	}
	
	public ScaleformUI.UIScreen 	UIType { get { return ScaleformUI.UIScreen.LevelWindows; } }	
	
	public bool 					isReady { get { return isMovieReady; } }
	public bool 					IsVisible 	{
		get { return isVisible; } 
		set 
		{
			// Unlike the in-game HUD, this setter does not touch the parent's update loop. Before
			// the awake callback, only the flag is kept.
			isVisible = value;
			if (movie != null)
			{
				SFDisplayInfo di = movie.GetDisplayInfo();
				di.Visible = isVisible;
				movie.SetDisplayInfo(di);	
			}
		}
	}
	
	public bool 					AcceptInput {
		get { return IsFocused; } 
		set { IsFocused = value; } 
	}
	public override bool 			AcceptMouseEvents() 	{ return IsFocused; }
	public override bool 			AcceptTouchEvents() 	{ return IsFocused; }
	
	public void OnSWFAwakeCallback(Value movie)
	{
		this.movie = movie;
		SFDisplayInfo dInfo = this.movie.GetDisplayInfo();
		dInfo.Visible = isVisible;
		
		this.movie.SetDisplayInfo(dInfo);
		
		isMovieReady = true;
		
		// The movie takes these strings by position, so inserting one shifts every later label.
		// Strings.targets fills both the 2nd and the 19th slot.
		this.movie.Invoke("setText", new object[] { Strings.level, Strings.targets, Strings.helpers, 
														Strings.leaderboards, Strings.play, Strings.levelCompleted, 
														Strings.levelFailed, Strings.score, Strings.replay, Strings.coinsEarned, 
														Strings.checkFriends, Strings.me, Strings.noFriendsAtLevel, Strings.couldntRetrieveInfo,
														Strings.next, Strings.playOn, Strings.endGameBtn, Strings.connectNow, Strings.targets, Strings.endLevel});
	}
	
	public void OnShowStars(int numStars)
	{
		AudioData clips = GameData.Instance.AudioClips;
		// The star count is handed to PlaySound together with the clip.
		clips.PlaySound(EAudioClips.Audio_FlowerSound, numStars);
	}
	
	public void CloseLevelMenu(int param)
	{
		parent.HideUI(ScaleformUI.UIScreen.LevelWindows);
	}
	
	public void ReturnToMap(int param)
	{
		replayLevel = false;
		// If the level we are about to leave is complete, check to see if there is an outro cutscene to play before reloading the map
		if (GameData.Instance.GetLevelInfo().IsLevelComplete(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()) && Application.loadedLevelName == "MatchThree")
		{
			// Passing true asks for the outro; an empty name means none is attached.
			GameData.Instance.cinematicName = GameData.Instance.isCinematicAttached(GameData.Instance.GetLevelInfo().GetSelectedLevelName(),true);
			// INTRO IS ATTACHED TO LEVEL
			if(GameData.Instance.cinematicName.Length > 0)
			{
				GameData.Instance.cinematicNoLoadScreen = true;
				// WE ARE USE THE NAME OF THE CINEMATIC
				GameData.Instance.LoadSceneFromScaleform(GameData.Instance.cinematicName.Remove(GameData.Instance.cinematicName.Length-1));
				return;
			}
		}
		
		UnityEngine.Debug.LogError("Try This Earlier-Might stop lockups");
		GameData.Instance.GetSocialManager().StopGettingHighScores();
		
		// CARRY ON 
		GameData.Instance.LoadSceneFromScaleform("WorldMap");
		
		// Sets every pre-game booster slot to the _Count empty marker, so the next level starts
		// with nothing selected.
		for (int i=0; i<GameData.Instance.pregameBoostersCount; i++) 
            GameData.Instance.pregameBoostersToUse[i] = BoosterInfo.BoosterType._Count;
		
		if (parent.IsUIActive( ScaleformUI.UIScreen.GameHUD))
		{
			parent.HideUI(ScaleformUI.UIScreen.GameHUD);
	        parent.SetQuickNav(false, true);
		}
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
		
		parent.ReturnToLevelSelect = false;
		parent.ReturnToLevelSelectFromPurchase = false;
		parent.ShouldReturnToPurchaseWindow = false;
		
		//***Social
		LorvalorSocialManager manager = GameData.Instance.GetSocialManager();
		manager.StopGettingHighScores();
		
		parent.setScaleformState(ScaleformUI.gameStates.WorldMap);
	}
	
	public void PlayLevel(int param)
	{
		// With no lives left, it shows the out-of-lives popup with the seconds until the next life
		// and refreshes the map HUD's life count and timer if that HUD is open. Nothing is loaded,
		// and the return flags at the end are skipped.
		if (GameData.Instance.GetPlayerData().Lives <= 0) 
		{
			GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Error);
			parent.SetPopupDetails( PopUps.Popup.OutOfLivesTimer, Strings.timeUntilNextLife,
				GameData.Instance.GetTimeToNextLifeSeconds());
			
			parent.ShowPopup( PopUps.Popup.OutOfLivesTimer );
			
			if (parent.IsUIActive(ScaleformUI.UIScreen.MapHUD))
			{
				parent.SetNumberOfLives( GameData.Instance.GetPlayerData().Lives );
				parent.UpdateLifeTimer( GameData.Instance.GetTimeToNextLifeSeconds() );
			}
			return;
		}
		else
		{
			CallScaleformMethod("hideMenu");
			
			GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
			if(parent.IsUIActive(ScaleformUI.UIScreen.GameHUD))
			{
				parent.SetQuickNav(false, true);
			}
			if(parent.IsUIActive(ScaleformUI.UIScreen.MapHUD))
			{
				parent.SetQuickNav(false, true);
			}
			
			// The flag is consumed here, so a later PlayLevel from the map loads a scene normally.
			if(replayLevel)
			{
				replayLevel = false;
				// If we are within a match three level, flow into asetting it up for replay
				if(Application.loadedLevelName == "MatchThree")
				{
					MatchThreeGame mtg = null; 
					// Scans every GameObject for the first one carrying MatchThreeGame. If none is
					// found, or another scene is loaded, the replay only hides the menu.
					mtg = GameObject.FindObjectsOfType(typeof(GameObject))
							.Cast<GameObject>()
							.Where(g => g.GetComponent<MatchThreeGame>() != null)
							.Select(g => g.GetComponent<MatchThreeGame>()).FirstOrDefault();
					if(mtg != null)
						mtg.ResetLevel();
				}
			}
			else
			{
				if (parent.IsUIActive(ScaleformUI.UIScreen.MapHUD))
				{
					parent.HideUI(ScaleformUI.UIScreen.MapHUD);
				}
				
				GameData gameData = GameData.Instance;
				int levelNum = (gameData.GetLevelInfo().GetSelectedLevelIndex() + 1);
				string nextSceneName = "MatchThree";
				
				// If this is a new level and there is a cinematic set to play before it, load the cinematic
				UnityEngine.Debug.Log("PlayLevel IS THERE A CINEMATIC FOR LEVEL="+GameData.Instance.GetLevelInfo().GetSelectedLevelName());
				
				// Passing false asks for an intro. A non-empty name is loaded as-is in place of
				// MatchThree, and the loading screen is suppressed.
				GameData.Instance.cinematicName = GameData.Instance.isCinematicAttached(GameData.Instance.GetLevelInfo().GetSelectedLevelName(),false);
				// INTRO IS ATTACHED TO LEVEL
				if(GameData.Instance.cinematicName.Length > 0)
				{
					UnityEngine.Debug.Log("YES - RUN INTRO CINEMATIC - "+GameData.Instance.cinematicName+" id="+GameData.Instance.lastLoadedCinematic.cinematicId);
					GameData.Instance.cinematicNoLoadScreen = true;
					nextSceneName = GameData.Instance.cinematicName;
				}
				
				GameData.Instance.LoadSceneFromScaleform(nextSceneName);
				
				//***Social
				LorvalorSocialManager manager = GameData.Instance.GetSocialManager();
				manager.StopGettingHighScores();
				
				// The parent state follows the scene actually chosen: InGame for the board,
				// CutScene for a cinematic.
				if(nextSceneName == "MatchThree")
				{
					UnityEngine.Debug.LogError("PLAY MATCHTHREE GAME");
					parent.setScaleformState(ScaleformUI.gameStates.InGame);
				}	
				else
				{
					UnityEngine.Debug.LogError("SHOWING A CUTSCENE");
					parent.setScaleformState(ScaleformUI.gameStates.CutScene);
				}
					
			}
		}
		parent.ReturnToLevelSelect = false;
		parent.ReturnToLevelSelectFromPurchase = false;
	}
	
	// CURRENTLY OUTRO IS PLAYED WITH MATCHTHREE AS FALLBACK
	public void PlayNextLevel(int param)
	{
		UnityEngine.Debug.Log ("Player wants to play next level - IS THERE AN OUTRO CINEMATIC FOR LEVEL=" + GameData.Instance.GetLevelInfo ().GetSelectedLevelName ());
		// Passing true asks for an outro. If one is attached it is loaded after dropping its last
		// character, and the level advance below never happens.
		GameData.Instance.cinematicName = GameData.Instance.isCinematicAttached (GameData.Instance.GetLevelInfo ().GetSelectedLevelName (), true);
		// OUTRO IS ATTACHED TO LEVEL
		if (GameData.Instance.cinematicName.Length > 0) {
			UnityEngine.Debug.Log ("YES - RUN OUTRO CINEMATIC - " + GameData.Instance.cinematicName + " id=" + GameData.Instance.lastLoadedCinematic.cinematicId);
			GameData.Instance.cinematicNoLoadScreen = true;
				// WE ARE USE THE NAME OF THE CINEMATIC
			GameData.Instance.LoadSceneFromScaleform (GameData.Instance.cinematicName.Remove (GameData.Instance.cinematicName.Length - 1));
			return;
		}
		
		LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
		
		// When the selected index equals the highest completed index, the player goes back to the
		// world map, and the early return leaves the return flags set. Otherwise the selection
		// advances by one and level select reopens with that level's stars; for example, highest 4
		// and selected 2 reopens on index 3.
		if (levelInfo.GetHighestLevelComplete() == levelInfo.GetSelectedLevelIndex())
		{
			GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
			CallScaleformMethod("hideMenu");
			
			GameData.Instance.LoadSceneFromScaleform("WorldMap");
			return;
		}
		else
		{
			int newLevel = levelInfo.GetSelectedLevelIndex() + 1;
			levelInfo.SetSelectLevel(newLevel);
			int starsEarned = GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(newLevel);
			parent.DisplayLevelMenu(LevelMenu.LevelSelect, starsEarned);
		}
		parent.ReturnToLevelSelect = false;
		parent.ReturnToLevelSelectFromPurchase = false;
	}

	public void ReplayLevel(int param)
	{		
		// Only marks the replay. The board is reset later, when PlayLevel is pressed in the
		// reopened window.
		replayLevel = true;
		int levelIndex = GameData.Instance.GetLevelInfo().GetSelectedLevelIndex();
		int starsEarned = GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(levelIndex);
		
		parent.DisplayLevelMenu(LevelMenu.LevelSelect, starsEarned);
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
		// Records the pre-game window as the purchase origin, as BuyBooster also does.
		GameData.Instance.lastPurchaseUI = LastPurchaseUI.PreGame;
		
		parent.ReturnToLevelSelect = false;
		parent.ReturnToLevelSelectFromPurchase = false;
	}
	
	public void ConnectToFacebook(int param)
	{
		UnityEngine.Debug.Log("Login To Facebook");
		// When androidConnected reports false, the handler returns without logging in or playing a
		// sound.
		if(!GameData.Instance.androidConnected())
			return;
		
		SocialManager socialManager = GameData.Instance.GetSocialManager();
		if(socialManager != null)
		{
			GameData.Instance.GetSocialManager().setShouldTriggerFriendInvite(true);
			socialManager.login(SocialServiceType.SocialServiceType_Facebook);
		}
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
	}
	
	public void AddBooster(int boosterIndex, int bType)
	{
		var boosterType = ConvertToBoosterType(bType);
		// Toggles the slot. An empty slot (_Count) takes the converted type, and any filled slot
		// is emptied whatever bType is. For example, pressing slot 0 with bType 1 stores Miner,
		// and pressing it again stores _Count. A bType outside 0-3 converts to _Count and so
		// always leaves the slot empty.
		if (GameData.Instance.pregameBoostersToUse[boosterIndex] == BoosterInfo.BoosterType._Count)
            GameData.Instance.pregameBoostersToUse[boosterIndex] = boosterType;
		else
			GameData.Instance.pregameBoostersToUse[boosterIndex] = BoosterInfo.BoosterType._Count;
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
	}

	public void BuyBooster(int boosterIndex)
	{	
		GameData.Instance.lastPurchaseUI = LastPurchaseUI.PreGame;
		// Marks the purchase as started from the level window. ReturnToMap, PlayLevel,
		// PlayNextLevel and ReplayLevel clear this flag again.
		parent.ReturnToLevelSelectFromPurchase = true;
		
		PurchaseInfo.Data infoData = PurchaseInfo.getData(boosterIndex);
		GameData.Instance.PendingPurchaseID = boosterIndex;
		// The same index selects the PurchaseInfo row, the popup's purchase type and
		// PendingPurchaseID, so all three refer to one item.
		parent.SetPopupDetails( PopUps.Popup.PurchaseWindow, ConvertToPurchaseType(boosterIndex).ToString(), infoData.boosterName, 
									infoData.description, infoData.cost.ToString(), 1);
		parent.ShowPopup( PopUps.Popup.PurchaseWindow, this );	
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
	}
	
	public void LockedBooster(int boosterIndex)
	{
		// The index is cast straight to BoosterType rather than passed through
		// ConvertToBoosterType, so the movie must send a BoosterType value here.
		BoosterInfo.BoosterType boosterU = (BoosterInfo.BoosterType)boosterIndex;
		parent.SetPopupDetails(PopUps.Popup.UnlockBoosters,Strings.BoosterIsLockedTitle,string.Format(Strings.BoosterIsLocked,BoosterInfo.GetDataForType(boosterU).boosterName) , boosterU.ToString());
		parent.ShowPopup( PopUps.Popup.UnlockBoosters);
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Error);
	}
	
	public void GetLevelTypeInfo(int param)
	{
		LevelList.Data info = LevelList.getData(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex());
		string description = string.Empty;
		string title = string.Empty;
		string levelType = info.levelType;
		// An unlisted level type leaves the title and description empty but still opens the popup
		// with the raw type string.
		switch(info.levelType)
		{
			case "Mud":
				description = Strings.mudLevelInfo;
				title = Strings.mudLevelInfoTitle;
				break;
			
			case "Feed":
				description = Strings.feedLevelInfo;
				title = Strings.feedLevelInfoTitle;
				break;

			case "TimeAttack":
				description = Strings.timeAttackLevelInfo;
				title = Strings.timeAttackLevelInfoTitle;
				break;
			
			case "GrowCrops":
				description = Strings.flowerLevelInfo;
				title = Strings.flowerLevelInfoTitle;
				break;
			
			case "Alchemy":
				description = Strings.cureLevelInfo;
				title = Strings.cureLevelInfoTitle;
				break;
			
			case "ScoreAttack":
				description = Strings.scoreAttackLevelInfo;
				title = Strings.scoreAttackLevelInfoTitle;
				break;
		}
		
		parent.SetPopupDetails(PopUps.Popup.LevelTypesWindow, title, description, levelType);
		parent.ShowPopup( PopUps.Popup.LevelTypesWindow );
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void OneButton(int param)
	{
		UnityEngine.Debug.Log("One Button Pressed");
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void MeButton(int param)
	{
		UnityEngine.Debug.Log("Me Button Pressed");
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void SendLives(string facebookID)
	{
		UnityEngine.Debug.Log("Sending Lives");
		LorvalorSocialManager manager = GameData.Instance.GetSocialManager();
		if(manager.isLoggedIn())
		{
			List<SocialFriend> sendTo = new List<SocialFriend>();
			// Gifts a life only to the one friend matching facebookID, and only when
			// CanGiftLifeToFriend allows it. When logged out, the press starts a Facebook login
			// instead. The sound plays in every case.
			sendTo.Add(GameData.Instance.GetFriendsHighScoreID(facebookID));
			
			if( GameData.Instance.GetSocialData().CanGiftLifeToFriend(sendTo.ElementAt(0)) == true )
			{
				manager.giftLifeToFriend(sendTo, null, null);	
			}
		}
		else
		{
			GameData.Instance.GetSocialManager().setShouldTriggerFriendInvite(true);
			manager.login(SocialServiceType.SocialServiceType_Facebook);
		}
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
	}
	
	public void GetFriendHighScores(int levelIndex)
	{	
		// Fetches only while the parent is in the LevelWindows state, so calls arriving on other
		// screens are ignored. The received levelIndex is reduced by one before the fetch.
		if(parent.getScaleformState() != ScaleformUI.gameStates.LevelWindows)
		{
			UnityEngine.Debug.LogError("Don't fetch GETFRIENDSHIGHSCORES");
			return;
		}
		
		GameData.Instance.GetFriendHighScores(levelIndex - 1); //fetch high scores
		// The activity indicator is started only for a Facebook login and is not stopped in this
		// class.
		if (GameData.Instance.GetSocialManager().isLoggedIn(SocialServiceType.SocialServiceType_Facebook))
        {
            UnityEngine.Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
            UnityEngine.Handheld.StartActivityIndicator();
        }
	}
	
	public void GetBoosterInfo(int boosterIndex)
	{
		PurchaseInfo.Data infoData = PurchaseInfo.getData(boosterIndex);
		
		parent.SetPopupDetails(PopUps.Popup.UnlockBoosters, infoData.boosterName, infoData.description, infoData.type.ToString());
		parent.ShowPopup( PopUps.Popup.UnlockBoosters );
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void OnContinueGameBtnClicked(int placeholder)
	{
		UnityEngine.Debug.Log("OnContinueGameBtnClicked");
		shouldContinue = true;
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
	}
	
	public void OnEndGameBtnClicked(int placeholder)
	{
		UnityEngine.Debug.Log("OnEndGameBtnClicked");
		shouldQuit = true;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Cancel);
	}
	
	public void OnMenuEnterScene(int param)
	{
		var gData = GameData.Instance;
		gData.AudioClips.PlaySound(EAudioClips.Audio_ViewChange);
	}
	
	// ********** Method used to broadcast to flash the widget attributes that need to change **********
	public bool CallScaleformMethod(string methodToInvoke)
	{
		bool result = false;
		// Unlike the other screens, this wrapper also checks that movie is not null. It returns
		// false whenever the call was skipped.
		if(isMovieReady && movie != null)
		{
			movie.Invoke(methodToInvoke, new object[] {} );
			result = true;
		}
		return result;
	}
	
	// ********** Overloaded Method used to broadcast to flash the widget attributes that need to change **********
	public bool CallScaleformMethod(string methodToInvoke, params object[] objs)
	{
		if (objs == null)
		{
			return CallScaleformMethod(methodToInvoke);
		}
		
		bool result = false;
		if(isMovieReady && movie != null)
		{
			movie.Invoke(methodToInvoke, objs );
			result = true;
		}
		return result;
	}

	public void InviteFriends(int param)
	{
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
		GameData.Instance.GetSocialManager().triggerInviteFriendDialog();
	}
	
	/// <summary>
	/// Maps the movie's booster index 0-3 to the four pre-game types. Any other value gives _Count,
	/// the empty-slot marker.
	/// </summary>
	public BoosterInfo.BoosterType ConvertToBoosterType(int bType)
	{
		switch (bType) 
		{
		
		case 0:
			return BoosterInfo.BoosterType.Papa;
			
		case 1:
			return BoosterInfo.BoosterType.Miner;
			
		case 2:
			return BoosterInfo.BoosterType.Jokey;
		
		case 3:
			return BoosterInfo.BoosterType.Farmer;
		
		default:
			return BoosterInfo.BoosterType._Count;
			
		}
	}
	
	/// <summary>
	/// Maps indexes 0-7 to popup purchase types. Index 7 maps to Timber, as index 4 does, and any
	/// other index maps to Papa.
	/// </summary>
	private PopUps.PurchaseType ConvertToPurchaseType(int bType)
	{
		switch (bType) 
		{
		
		case 0:
			return PopUps.PurchaseType.Papa;
			
		case 1:
			return PopUps.PurchaseType.Miner;
			
		case 2:
			return PopUps.PurchaseType.Jokey;
		
		case 3:
			return PopUps.PurchaseType.Farmer;
						
		case 4:
			return PopUps.PurchaseType.Timber;
			
		case 5:
			return PopUps.PurchaseType.Heafty;
			
		case 6:
			return PopUps.PurchaseType.Greedy;
		
		case 7:
			return PopUps.PurchaseType.Timber;
		
		default:
			return PopUps.PurchaseType.Papa;
			
		}
	}	
}
