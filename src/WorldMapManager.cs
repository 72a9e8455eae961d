/*
 * The world map scene's controller, on the object named "World Map Manager". Start shows the map
 * HUD with lives, the life timer, coins, premium currency and the message count, opens the gates of
 * unlocked zones, lays out the level markers and puts the camera, the avatar and the sepia band of
 * the locked zones in place, then loads the map tutorial. Map buttons ask it whether the map
 * tutorial lets a level be chosen and tell it when one was; a touched gate (blocker) asks it to
 * offer the gate's unlock; GameData asks it to rebuild the markers when the hammers change. Update
 * reads the flags the map HUD and the popups raise: the lives and message-center requests, the gate
 * popups (remove the gate with enough hammers, earn hammers by the challenge level or friends, buy
 * the gate with premium currency) and the purchase and out-of-lives popups; it rebuilds the markers
 * when a challenge level comes round on its timer. Gate g holds back map zone g + 1 and needs zone
 * g's itemsRequired hammers.
 */
using UnityEngine;

public class WorldMapManager : MonoBehaviour {
	public MapButtonManager mapButtonManager;
	public MapScroller mapScroller;
	public MapAvatar mapAvatar;
	public SepiaManager sepiaManager;
	public MapObjectManager mapObjectManager;

	//	Seconds to the next challenge level when the map was last reset.
	public int PrevTimeToNextChallenge;

	private ScaleformUI sfUI;
	private LevelMarker[] markers = new LevelMarker[0];
	/// <summary>
	/// The gate the open gate popups are about: the one before the first locked zone.
	/// </summary>
	private int popupGate = -1;

	private TutorialDialog GetTutorial()
	{
		GameObject tutorialDialogObj = GameObject.Find("Tutorial Dialog");
		return (tutorialDialogObj == null ? null : tutorialDialogObj.GetComponent<TutorialDialog>());
	}

	void Start()
	{
		GameData data = GameData.Instance;
		LevelInfo levelInfo = data.GetLevelInfo();
		PlayerData player = data.GetPlayerData();
		sfUI = data.GetComponent<ScaleformUI>();
		if (sfUI)
		{
			if (sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
				sfUI.HidePopup();
			sfUI.ShowUI(ScaleformUI.UIScreen.MapHUD);
			sfUI.ShowUI(ScaleformUI.UIScreen.GameQuickNav);
			sfUI.ShowPlayButtonsnQuickNav(false);
			sfUI.ShowExitButtonQuickNav(true);
			sfUI.SetQuickNav(false, true);
			sfUI.SetNumberOfLives(player.Lives);
			sfUI.UpdateLifeTimer(data.GetTimeToNextLifeSeconds());
			sfUI.SetNumberOfCoins(player.TotalCoins);
			sfUI.SetNumberOfBerries(player.TotalPremiumCurrency);
			sfUI.SetNumberMessages(data.GetMessageCenterData().getMessageCount());
			sfUI.setScaleformState(ScaleformUI.gameStates.WorldMap);
		}

		// Gates of zones already open are gone before the map shows.
		for (int gate = 0; gate + 1 < data.GetFirstLockedGate(); gate++)
		{	mapButtonManager.DestroyBlocker(gate);	}

		if (mapButtonManager.ButtonLocationParent != null)
		{	markers = mapButtonManager.ButtonLocationParent.GetComponentsInChildren<LevelMarker>();	}
		// The level just completed blooms its stars once its button shows.
		int lastLevel = data.lastLevelPlayed;
		if (lastLevel >= 0 && lastLevel < markers.Length && levelInfo.IsLevelComplete(lastLevel))
		{	markers[lastLevel].LState = LevelMarker.LevelState.Activating;	}
		ResetMap();
		PrevTimeToNextChallenge = (int)data.GetTimeToNextChallenge();

		// The sepia covers the zones behind the first locked gate.
		float sepiaHeight = GetSepiaHeight(data.GetFirstLockedGate() - 1);
		if (sepiaManager != null)
		{	sepiaManager.transform.position = new Vector3(sepiaManager.transform.position.x, sepiaManager.transform.position.y, sepiaHeight);	}
		if (mapObjectManager != null)
		{	mapObjectManager.SepiaHeight = mapObjectManager.SepiaHeightTarget = sepiaHeight;	}

		// The camera opens on the current level, to which the avatar walks from the level last played;
		// past the last open level she waits at the gate.
		int currentLevel = GetCurrentLevel();
		if (currentLevel >= 0)
		{
			Vector3 standingPoint = GetStandingPoint(currentLevel);
			int highestBeat = levelInfo.GetHighestLevelComplete();
			int gate = data.GetMatchingGate(highestBeat + 2);
			if (gate >= 0 && gate < mapButtonManager.Blockers.Length && mapButtonManager.Blockers[gate] != null
				&& mapButtonManager.Blockers[gate].StandingPoint != null && data.IsLevelInLockedZone(highestBeat + 1))
			{	standingPoint = mapButtonManager.Blockers[gate].StandingPoint.position;	}
			if (mapScroller != null)
			{	mapScroller.SetCameraPosition(new Vector3(standingPoint.x, mapScroller.mainCamera.transform.position.y, standingPoint.z));	}
			if (mapAvatar != null)
			{
				mapAvatar.transform.position = (lastLevel >= 0 && lastLevel < currentLevel ? GetStandingPoint(lastLevel) : standingPoint);
				mapAvatar.StandingPosition = standingPoint;
				mapAvatar.NextPosition = GetStandingPoint(Mathf.Min(currentLevel + 1, markers.Length - 1));
			}
		}

		// A gate the player has reached and collected every hammer for offers its removal.
		int lockedGate = data.GetFirstLockedGate() - 1;
		if (sfUI && lockedGate + 1 < MapZoneData.getDataCount() && data.HasReachedLockedLevelGate(levelInfo.GetHighestLevelComplete())
			&& player.numHammers >= MapZoneData.getData(lockedGate).itemsRequired)
		{
			popupGate = lockedGate;
			sfUI.SetPopupDetails(PopUps.Popup.LevelGateCompleted, Strings.hammersClearBlocker);
			sfUI.ShowPopup(PopUps.Popup.LevelGateCompleted, this);
		}

		// The map tutorial of the level after the highest completed one, when not yet seen.
		TutorialDialog tutorial = GetTutorial();
		int highestComplete = levelInfo.GetHighestLevelComplete();
		if (tutorial != null && player.highestMapTutorialSeen < highestComplete + 1)
		{
			data.tempHighestMapTutorialSeen = highestComplete + 1;
			tutorial.LoadTutorial("Map" + (highestComplete + 1));
		}
	}

	/// <summary>
	/// Levels up to the one after the highest completed are open, unless a locked zone holds them.
	/// </summary>
	private bool IsLevelOpen(int level)
	{
		GameData data = GameData.Instance;
		return level <= data.GetLevelInfo().GetHighestLevelComplete() + 1 && !data.IsLevelInLockedZone(level);
	}

	private int GetCurrentLevel()
	{
		int level = Mathf.Min(GameData.Instance.GetLevelInfo().GetHighestLevelComplete() + 1, markers.Length - 1);
		while (level > 0 && !IsLevelOpen(level))
		{	level--;	}
		return level;
	}

	private Vector3 GetStandingPoint(int level)
	{
		LevelMarker marker = markers[level];
		return (marker.StandingPoint != null ? marker.StandingPoint.position : marker.transform.position);
	}

	/// <summary>
	/// The z of gate g, or past the map's far end when there is no such gate.
	/// </summary>
	private float GetSepiaHeight(int gate)
	{
		if (gate >= 0 && gate < mapButtonManager.Blockers.Length && mapButtonManager.Blockers[gate] != null)
		{	return mapButtonManager.Blockers[gate].transform.position.z;	}
		return (mapScroller != null ? mapScroller.backBound.position.z + 1 : 1000);
	}

	public void ResetMap()
	{
		GameData data = GameData.Instance;
		LevelInfo levelInfo = data.GetLevelInfo();
		int challengeLevel = data.CurrentChallengeLevel;
		for (int i = 0; i < markers.Length; i++)
		{
			LevelMarker marker = markers[i];
			bool open = IsLevelOpen(i);
			marker.LevelNumber = i;
			marker.StarNumber = levelInfo.GetLevelNumOfStarsEarned(i);
			marker.Challenge = (i == challengeLevel);
			marker.MState = (open ? EMarkerState.Active : EMarkerState.Inactive);
			if (marker.LState != LevelMarker.LevelState.Activating)
			{	marker.LState = (levelInfo.IsLevelComplete(i) ? LevelMarker.LevelState.Completed : open ? LevelMarker.LevelState.Active : LevelMarker.LevelState.Inactive);	}
		}
		if (mapButtonManager != null)
		{	mapButtonManager.Reset();	}
	}

	public bool CanUseMapButton(int levelNumber)
	{
		TutorialDialog tutorial = GetTutorial();
		return (tutorial == null || tutorial.CanUseMapButton(levelNumber));
	}

	public void DismissTutorialOnLevelSelect()
	{
		TutorialDialog tutorial = GetTutorial();
		if (tutorial != null)
		{	tutorial.ProcessDismiss(TutorialData.DismissType.selectLevel);	}
	}

	public void AttemptToUnlockLevelGate(int blockerIndex)
	{
		TutorialDialog tutorial = GetTutorial();
		if (tutorial != null)
		{
			if (!tutorial.CanUseGate(blockerIndex))
			{	return;	}
			tutorial.ProcessDismiss(TutorialData.DismissType.gateTouched);
		}
		GameData data = GameData.Instance;
		if (blockerIndex < 0 || blockerIndex + 1 < data.GetFirstLockedGate())
		{	return;	}
		ScaleformUI ui = data.GetComponent<ScaleformUI>();
		int itemsRequired = MapZoneData.getData(blockerIndex).itemsRequired;
		popupGate = blockerIndex;
		GameAnalytics.GetInstance().GateEncountered(blockerIndex, itemsRequired);
		ui.SetPopupDetails(PopUps.Popup.LevelGate, Strings.levelGateTitle,
			(data.GetPlayerData().numHammers >= itemsRequired ? Strings.haveEnoughLorvalorItems : Strings.needsMoreLorvalorItem), data.GetTimeToNextChallenge());
		ui.SetReqNumOfHammers(data.GetPlayerData().numHammers, itemsRequired);
		ui.ShowPopup(PopUps.Popup.LevelGate, this);
	}

	/// <summary>
	/// Opens gate g: zone g + 1 unlocks, the hammers are used up and the next gate's challenge
	/// timer starts over; the blocker goes, the sepia slides on to the next gate, the markers of
	/// the new zone open and the episode-complete popup shows.
	/// </summary>
	private void RemoveGate(int gate, string clearMethod, int itemsPurchased, int cost)
	{
		GameData data = GameData.Instance;
		int itemsRequired = MapZoneData.getData(gate).itemsRequired;
		GameAnalytics.GetInstance().GateCleared(gate, itemsRequired, data.GetPlayerData().numHammers, itemsPurchased, clearMethod, cost.ToString());
		data.mapZoneUnlocked[gate + 1] = true;
		data.ClearHammers();
		data.ResetChallengeTimer();
		float sepiaHeight = GetSepiaHeight(gate + 1);
		mapButtonManager.DestroyBlocker(gate);
		if (sepiaManager != null)
		{	sepiaManager.Height = sepiaHeight;	}
		if (mapObjectManager != null)
		{	mapObjectManager.SepiaHeightTarget = sepiaHeight;	}
		ResetMap();
		PrevTimeToNextChallenge = (int)data.GetTimeToNextChallenge();
		if (mapAvatar != null)
		{	mapAvatar.StandingPosition = GetStandingPoint(GetCurrentLevel());	}

		TutorialDialog tutorial = GetTutorial();
		if (tutorial != null)
		{
			tutorial.ProcessTrigger(TutorialData.TriggerType.gateRemoved);
			tutorial.ProcessDismiss(TutorialData.DismissType.gateRemoved);
		}
		sfUI.SetPopupDetails(PopUps.Popup.EpisodeComplete, Strings.episodeComplete, Strings.episodeHelped, Strings.newAreaOpened, Strings.newClothes);
		sfUI.ShowPopup(PopUps.Popup.EpisodeComplete, this, MapZoneData.getData(gate + 1).levelStart);
		data.Save(true, true, false);
	}

	private void showPurchasePopup(PurchaseInfo.BoosterType purchaseID, PopUps.PurchaseType pType, LastPurchaseUI lastUI, int quantity)
	{
		GameData.Instance.lastPurchaseUI = lastUI;
		GameData.Instance.PendingPurchaseID = (int)purchaseID;
		PurchaseInfo.Data data = PurchaseInfo.getData((int)purchaseID);
		sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, pType.ToString(), data.boosterName, data.description, data.cost.ToString(), quantity);
		sfUI.ShowPopup(PopUps.Popup.PurchaseWindow, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1);
	}

	private void SendFriendRequestCallback(object pUserData, SocialFriend[] socialFriends, bool success)
	{
		Debug.Log("SendFriendRequestCallback " + success);
	}

	void Update()
	{
		if (sfUI == null || sfUI.LoadingNewScene)
		{	return;	}
		HandleUI();

		// A challenge level whose timer ran out appears on its marker.
		int timeToNextChallenge = (int)GameData.Instance.GetTimeToNextChallenge();
		if (PrevTimeToNextChallenge > 0 && timeToNextChallenge <= 0)
		{	ResetMap();	}
		PrevTimeToNextChallenge = timeToNextChallenge;
	}

	/// <summary>
	/// Each branch lowers the flag or result it acts on, so one press is handled once.
	/// </summary>
	private void HandleUI()
	{
		GameData data = GameData.Instance;
		PlayerData player = data.GetPlayerData();

		// Map HUD: the lives button offers more lives, or says they are full; the message button
		// opens the message center.
		if (sfUI.IsLifeUIRequested && !sfUI.IsPopupActive())
		{
			sfUI.IsLifeUIRequested = false;
			if (player.isAtMaxLives())
			{
				sfUI.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.enoughLivesTitle, Strings.enoughLives);
				sfUI.ShowPopup(PopUps.Popup.MessageWindow, this);
			}
			else if (player.Lives <= 0)
			{
				sfUI.SetPopupDetails(PopUps.Popup.OutOfLivesTimer, Strings.timeUntilNextLife, data.GetTimeToNextLifeSeconds());
				sfUI.ShowPopup(PopUps.Popup.OutOfLivesTimer, this);
			}
			else
			{
				sfUI.SetPopupDetails(PopUps.Popup.GetMoreLives, Strings.askYourFriendsLives);
				sfUI.ShowPopup(PopUps.Popup.GetMoreLives, this);
			}
		}
		if (sfUI.IsMessageCenterRequested && !sfUI.IsPopupActive())
		{
			sfUI.IsMessageCenterRequested = false;
			sfUI.ShowPopup(PopUps.Popup.MessageCenter, this);
		}

		// Gate popups: repair the gate with the hammers collected.
		bool gatePopup = sfUI.IsPopupActive(PopUps.Popup.LevelGate) || sfUI.IsPopupActive(PopUps.Popup.LevelGateCompleted);
		if (sfUI.IsRemoveObstacleAccepted)
		{
			sfUI.IsRemoveObstacleAccepted = false;
			if (gatePopup && popupGate >= 0 && popupGate + 1 == data.GetFirstLockedGate() && player.numHammers >= MapZoneData.getData(popupGate).itemsRequired)
			{	RemoveGate(popupGate, "Items", 0, 0);	}
		}
		// Earn hammers: play the challenge level when it is due, wait for it, or ask friends.
		if (sfUI.ShouldEarnItems)
		{
			sfUI.ShouldEarnItems = false;
			if (gatePopup)
			{
				int challengeLevel = data.CurrentChallengeLevel;
				double timeToNextChallenge = data.GetTimeToNextChallenge();
				if (challengeLevel >= 0)
				{
					sfUI.SetPopupDetails(PopUps.Popup.ItemsPlay, Strings.playLevelLorvalorItem, string.Format(Strings.levelNum, challengeLevel + 1));
					sfUI.ShowPopup(PopUps.Popup.ItemsPlay, this, challengeLevel + 1);
				}
				else if (timeToNextChallenge > 0)
				{
					sfUI.SetPopupDetails(PopUps.Popup.ItemsPlayTimer, Strings.timeToNextPlay, (int)timeToNextChallenge);
					sfUI.ShowPopup(PopUps.Popup.ItemsPlayTimer, this);
				}
				else
				{
					sfUI.SetPopupDetails(PopUps.Popup.ItemsHelp, Strings.askForHelpLevel, string.Format(Strings.levelNum, data.GetGateLevel(popupGate + 1) - 1));
					sfUI.ShowPopup(PopUps.Popup.ItemsHelp, this);
				}
			}
		}
		if (sfUI.ShouldPlayLevel)
		{
			sfUI.ShouldPlayLevel = false;
			int challengeLevel = data.CurrentChallengeLevel;
			if (sfUI.IsPopupActive(PopUps.Popup.ItemsPlay) && challengeLevel >= 0)
			{
				data.GetLevelInfo().SetSelectLevel(challengeLevel);
				sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, data.GetLevelInfo().GetLevelNumOfStarsEarned(challengeLevel));
				sfUI.HidePopup();
			}
		}
		// The gate bought with premium currency goes through the purchase window.
		if (gatePopup && sfUI.ShouldBuyIAP)
		{
			sfUI.ShouldBuyIAP = false;
			showPurchasePopup(PurchaseInfo.BoosterType.UnlockBlocker, PopUps.PurchaseType.Hammer, LastPurchaseUI.Unknown, 1);
		}
		// A new level window over the gate's closing popups takes their place.
		if ((sfUI.IsPopupActive(PopUps.Popup.EpisodeComplete) || sfUI.IsPopupActive(PopUps.Popup.LevelGateCompleted)) && sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows))
		{	sfUI.HidePopup();	}

		// Lives: buy them, or ask friends for them.
		bool livesPopup = sfUI.IsPopupActive(PopUps.Popup.GetMoreLives) || sfUI.IsPopupActive(PopUps.Popup.OutOfLivesTimer);
		if (livesPopup && sfUI.ShouldBuyIAP)
		{
			sfUI.ShouldBuyIAP = false;
			sfUI.ReturnToLevelSelect = sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows);
			showPurchasePopup(PurchaseInfo.BoosterType.ExtraLives, PopUps.PurchaseType.ExtraLives, LastPurchaseUI.PreGame, player.GetMaxNumLives() - player.Lives);
		}
		if ((livesPopup || sfUI.IsPopupActive(PopUps.Popup.ItemsHelp) || sfUI.IsPopupActive(PopUps.Popup.ItemsPlayTimer)) && sfUI.ShouldAskFriends)
		{
			sfUI.ShouldAskFriends = false;
			LorvalorSocialManager social = data.GetSocialManager();
			if (!social.isLoggedIn())
			{	social.login(SocialServiceType.SocialServiceType_Facebook);	}
			else if (livesPopup)
			{	social.requestLives(SendFriendRequestCallback, this);	}
			else
			{
				social.requestItem(popupGate, SendFriendRequestCallback, this);
				GameAnalytics.GetInstance().RecordRoadblockAskFriend(popupGate, data.CurrentChallengeLevel);
			}
		}

		// Back from the currency shop, the purchase window it was opened for comes again, as in a level.
		if (sfUI.ShouldReturnToPurchaseWindow && data.ReturnToPurchaseID >= 0 && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
		{
			PurchaseInfo.Data info = PurchaseInfo.getData(data.PendingPurchaseID = data.ReturnToPurchaseID);
			sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, info.type == PurchaseInfo.BoosterType.UnlockBlocker ? "Hammer" : info.type.ToString(), info.boosterName, info.description,
				info.cost.ToString(), info.type == PurchaseInfo.BoosterType.ExtraLives ? player.GetMaxNumLives() - player.Lives : 1);
			sfUI.ShowPopup(PopUps.Popup.PurchaseWindow, this, data.GetLevelInfo().GetSelectedLevelIndex() + 1);
			sfUI.ShouldReturnToPurchaseWindow = false;
			data.ReturnToPurchaseID = -1;
		}
		// The purchase window: premium currency buys the item, or the currency shop opens.
		if (sfUI.IsPopupActive(PopUps.Popup.PurchaseWindow) && sfUI.PopupResult == PopUps.ResultType.Ok)
		{
			sfUI.PopupResult = PopUps.ResultType.None;
			int purchaseID = data.PendingPurchaseID;
			PurchaseInfo.Data purchaseInfo = PurchaseInfo.getData(purchaseID);
			if (purchaseInfo != null)
			{
				if (purchaseInfo.currencyType == PurchaseInfo.CurrencyType.Premium && purchaseInfo.cost <= player.TotalPremiumCurrency)
				{
					player.SpendPremiumCurrency(purchaseInfo.cost, purchaseID, purchaseInfo.boosterName, (AnalyticsItemTypeData.Type)purchaseInfo.analyticsType, purchaseInfo.quantity, GameAnalytics.PurchaseLocation.Map);
					// The opened gate's popup takes the purchase window's place; other purchases close it.
					if (purchaseID != (int)PurchaseInfo.BoosterType.UnlockBlocker)
					{	sfUI.HidePopup();	}
					if (purchaseID == (int)PurchaseInfo.BoosterType.UnlockBlocker)
					{
						int gate = data.GetFirstLockedGate() - 1;
						if (gate + 1 < MapZoneData.getDataCount())
						{
							data.mapZoneUnlockedViaIAP[gate + 1] = true;
							RemoveGate(gate, "Purchase", MapZoneData.getData(gate).itemsRequired - player.numHammers, purchaseInfo.cost);
						}
					}
					else if (purchaseID == (int)PurchaseInfo.BoosterType.ExtraLives)
					{
						player.Lives = player.GetMaxNumLives();
						GameAnalytics.GetInstance().RecordInGameBuyLives(data.GetLevelInfo().SelectedIndex + 1);
					}
					else
					{	data.ChangeBoosterAmount(purchaseID, purchaseInfo.quantity);	}
					// Back to the level window the purchase was made from.
					if (sfUI.ReturnToLevelSelect || sfUI.ReturnToLevelSelectFromPurchase)
					{
						LevelInfo levelInfo = data.GetLevelInfo();
						sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, levelInfo.GetLevelNumOfStarsEarned(levelInfo.GetSelectedLevelIndex()));
					}
				}
				else
				{
					sfUI.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Premium);
					sfUI.ShowPopup(PopUps.Popup.CurrencyShop, this);
					sfUI.ShouldReturnToPurchaseWindow = true;
					data.ReturnToPurchaseID = purchaseID;
				}
			}
			data.PendingPurchaseID = -1;
		}
	}
}
