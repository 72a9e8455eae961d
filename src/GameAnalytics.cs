/*
 * Sends each player event to the Mirerel analytics service, to Swrve, or to both, and attaches the
 * same player snapshot to every event. Mirerel events follow a fixed sequence: each public method
 * opens an event with a code from eventCodes, calls UniversalProperties to add the shared
 * statistics, adds its own properties and closes the event. Swrve events are built as string
 * dictionaries that start from GetUniversalProperties and go through SwrveNamedEvent or SwrveIAP.
 * Those two methods queue events while GameData has no Swrve object and tracking is still
 * undecided. ClearStoredSwrveEvents later replays or discards that queue. All access goes through
 * the single instance from GetInstance, whose constructor initializes Mirerel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// class that is used to log game analytic events
// Some calls are logging MirerelAnalytics, some log to both MirerelAnalytics and swrve, others go directly to swrve.
/*
 * 
UniversalProperties() - is used to add a common set of parameters for most analytic calls)
 * 
 * 
*/
public class GameAnalytics
{
	/// <summary>
	/// Holds Swrve named events while GameData.Instance.Swrve is null and ShouldTrackSwrveEvents is
	/// still unknown. Only ClearStoredSwrveEvents empties it.
	/// </summary>
	private List<StoredSwrveEvent> storedSwrveEvents;
	/// <summary>
	/// Same kind of queue for Swrve in-app purchases. It is replayed after the named events, so the
	/// relative order between the two kinds is not kept.
	/// </summary>
	private List<StoredSwrveIAP> storedSwrveIAPs;

	/// <summary>
	/// Created lazily by GetInstance. Every caller shares it, together with its queues.
	/// </summary>
	private static GameAnalytics instance;

	/// <summary>
	/// Mirerel event codes, indexed by the methods below. Every slot from 0 to 42 is filled, with
	/// slot 11 set late in the constructor, and TutorialEvent relies on slots 15 to 31 being
	/// consecutive.
	/// </summary>
	private string[] eventCodes;

	/// <summary>
	/// Used by the constructor when GameData reports a distribution build; devToken is used
	/// otherwise.
	/// </summary>
	private string productionToken = "YOUR_PRODUCTION_TOKEN";
	private string devToken = "YOUR_DEV_TOKEN";

	/// <summary>
	/// Snapshot taken by ResetServerTimeRetrieveState just before Mirerel's state is reset, so
	/// SessionLength can still report what that state was.
	/// </summary>
	private MirerelAnalytics.ServerTimeRetrieveState lastServerTimeState;

	/// <summary>
	/// RecordUseCurrency turns this into its member name with Enum.GetName, so renaming a member
	/// changes the reported location string.
	/// </summary>
	public enum PurchaseLocation
	{
		InGame,  // purchase made during a level was clicked from a gate etc..
		Map,
		CostumeShop
	}

	/// <summary>
	/// Runs once, on the first GetInstance call. It needs GameData.Instance to exist already, and
	/// Mirerel is initialized here before any of the tracking calls the other methods make.
	/// </summary>
	private GameAnalytics()
	{
		if (GameData.Instance.IsDistribution)
		{
			MirerelAnalytics.InitializeMirerelAnalytics("YOUR_MIREREL_APP_ID", productionToken, null);
		}
		else
		{
			MirerelAnalytics.InitializeMirerelAnalytics("YOUR_MIREREL_APP_ID", devToken, null);
		}

		// Size 43 matches the highest index used, 42 in WardrobeVisited, so adding a code means
		// growing this array.
		eventCodes = new string[43];
		eventCodes[0] = "BP";

		eventCodes[1] = "FP";

		eventCodes[2] = "GE";

		eventCodes[3] = "GP";

		eventCodes[4] = "GC";

		eventCodes[5] = "LL";

		eventCodes[6] = "LP";

		eventCodes[7] = "LS";

		eventCodes[8] = "LC";

		eventCodes[9] = "OT";
		eventCodes[10] = "SL";
		eventCodes[12] = "SI";
		eventCodes[13] = "SR";
		eventCodes[14] = "SS";
		eventCodes[15] = "T1";
		eventCodes[16] = "T2";
		eventCodes[17] = "T3";
		eventCodes[18] = "T4";
		eventCodes[19] = "T5";
		eventCodes[20] = "T6";
		eventCodes[21] = "T7";
		eventCodes[22] = "T8";
		eventCodes[23] = "T9";
		eventCodes[24] = "T10";
		eventCodes[25] = "T11";
		eventCodes[26] = "T12";
		eventCodes[27] = "T13";
		eventCodes[28] = "T14";
		eventCodes[29] = "T15";
		eventCodes[30] = "T16";
		eventCodes[31] = "T17";
		eventCodes[32] = "SB";
		// Index 11 is assigned here, out of sequence; CinematicComplete depends on it.
		eventCodes[11] = "CC";

		eventCodes[33] = "UISE";
		eventCodes[34] = "UISL";
		eventCodes[35] = "UISV";
		eventCodes[36] = "UIME";
		eventCodes[37] = "UIML";
		eventCodes[38] = "UIHE";
		eventCodes[39]  = "UIHL";

		eventCodes[40] = "CP";

		eventCodes[41] = "P";

		eventCodes[42] = "WV";

		// Both queues start empty and are never replaced, so SwrveNamedEvent and SwrveIAP can add
		// to them without null checks.
		storedSwrveEvents = new List<StoredSwrveEvent>();
		storedSwrveIAPs = new List<StoredSwrveIAP>();
	}

	/// <summary>
	/// Returns the shared instance and builds it on first use; that first call also initializes
	/// Mirerel.
	/// </summary>
	public static GameAnalytics GetInstance()
	{
		if (instance != null)
		{
			return instance;
		}

		instance = new GameAnalytics();
		return instance;
	}

	/// <summary>
	/// Adds the shared player snapshot to the Mirerel event currently open, so it must be called
	/// between BeginTrackEvent and EndTrackEvent. Values are read fresh from GameData on every
	/// call, so two events logged back to back can differ if player data changed in between.
	/// </summary>
	private void UniversalProperties()
	{
		LorvalorSocialManager manager = GameData.Instance.GetSocialManager();

		MirerelAnalytics.AddEventStringProperty("Language", Application.systemLanguage.ToString());
		MirerelAnalytics.AddEventStringProperty("OS Version", SystemInfo.operatingSystem.ToString());
		MirerelAnalytics.AddEventStringProperty("Version", SystemShell.GetAppVersion());

		int hwct = GameData.Instance.GetLevelInfo().GetHighestLevelComplete();
		int wins = GameData.Instance.GetPlayerData().overallWins;
		int losses = GameData.Instance.GetPlayerData().overallLosses;
		// Integer percentage: 3 wins and 1 loss give 300 / 4 = 75. With no games played the guard
		// returns 0 instead of dividing by zero.
		int winPercent = (wins + losses > 0) ? 100 * wins / (wins + losses) : 0;
		int curlevel = GameData.Instance.GetEpisode(hwct+1);
		// Seconds since the current session began, truncated to int. It is added to the stored
		// total so that Total Playtime includes the running session.
		int sessionTime = (int)(Time.time - GameData.Instance.sessionStartTime);

		MirerelAnalytics.AddEventIntProperty("Num Purchases", GameData.Instance.GetPlayerData().numPurchases);
		// Reported as highest completed level plus 2, so a highest completed level of 10 gives 12,
		// while the episode lookup above uses 11.
		MirerelAnalytics.AddEventIntProperty("Current Level", hwct + 2);
		MirerelAnalytics.AddEventIntProperty("Current Episode", curlevel);
		MirerelAnalytics.AddEventIntProperty("Total Playtime", GameData.Instance.GetPlayerData().totalPlayTime + sessionTime);
		MirerelAnalytics.AddEventIntProperty("Num Sessions", GameData.Instance.GetPlayerData().numSessions);
		MirerelAnalytics.AddEventIntProperty("Is Cheater", 0);
		MirerelAnalytics.AddEventIntProperty("Lives Remaining", GameData.Instance.GetPlayerData().GetRealLives());

		MirerelAnalytics.AddEventIntProperty("Current PC", GameData.Instance.GetPlayerData().TotalPremiumCurrency);
		MirerelAnalytics.AddEventIntProperty("Lifetime PC", GameData.Instance.GetPlayerData().LifetimePremiumCurrency);
		MirerelAnalytics.AddEventIntProperty("Current Coins", GameData.Instance.GetPlayerData().TotalCoins);
		MirerelAnalytics.AddEventIntProperty("Lifetime Coins", GameData.Instance.GetPlayerData().LifetimeCoins);
		MirerelAnalytics.AddEventIntProperty("Overall Wins", wins);
		MirerelAnalytics.AddEventIntProperty("Overall Loses", losses);
		MirerelAnalytics.AddEventIntProperty("Overall Win Percentage", winPercent);

		MirerelAnalytics.AddEventIntProperty("isFB", manager.isLoggedIn() ? 1 : 0);
		MirerelAnalytics.AddEventIntProperty("isHIVE", 0);
		MirerelAnalytics.AddEventIntProperty("isGC", 0);
		MirerelAnalytics.AddEventIntProperty("Num Friends", manager.getFriendCount());
	}

	/// <summary>
	/// Builds the same snapshot as UniversalProperties, but as strings for Swrve, and returns a new
	/// dictionary on each call for the caller to extend. It has no Is Cheater key. Callers add keys
	/// with Dictionary.Add, which throws ArgumentException on a key already present, so new event
	/// keys must not reuse any name set here.
	/// </summary>
	private Dictionary<string, string> GetUniversalProperties()
	{
		Dictionary<string, string> universalProperties = new Dictionary<string, string>();

		LorvalorSocialManager manager = GameData.Instance.GetSocialManager();

		universalProperties.Add("Language", Application.systemLanguage.ToString());
		universalProperties.Add("OS Version", SystemInfo.operatingSystem.ToString());
		universalProperties.Add("Version", SystemShell.GetAppVersion());
		
		int hwct = GameData.Instance.GetLevelInfo().GetHighestLevelComplete();
		int wins = GameData.Instance.GetPlayerData().overallWins;
		int losses = GameData.Instance.GetPlayerData().overallLosses;
		int winPercent = (wins + losses > 0) ? 100 * wins / (wins + losses) : 0;
		int curlevel = GameData.Instance.GetEpisode(hwct+1);
		int sessionTime = (int)(Time.time - GameData.Instance.sessionStartTime);

		universalProperties.Add("Num Purchases", GameData.Instance.GetPlayerData().numPurchases.ToString());
		universalProperties.Add("Current Level", (hwct + 2).ToString());
		universalProperties.Add("Current Episode", curlevel.ToString());
		universalProperties.Add("Total Playtime", (GameData.Instance.GetPlayerData().totalPlayTime + sessionTime).ToString());
		universalProperties.Add("Num Sessions", GameData.Instance.GetPlayerData().numSessions.ToString());
		universalProperties.Add("Lives Remaining", GameData.Instance.GetPlayerData().GetRealLives().ToString());

		universalProperties.Add("Current PC", GameData.Instance.GetPlayerData().TotalPremiumCurrency.ToString());
		universalProperties.Add("Lifetime PC", GameData.Instance.GetPlayerData().LifetimePremiumCurrency.ToString());
		universalProperties.Add("Current Coins", GameData.Instance.GetPlayerData().TotalCoins.ToString());
		universalProperties.Add("Lifetime Coins", GameData.Instance.GetPlayerData().LifetimeCoins.ToString());
		universalProperties.Add("Overall Wins", wins.ToString());
		universalProperties.Add("Overall Loses", losses.ToString());
		universalProperties.Add("Overall Win Percentage", winPercent.ToString());

		universalProperties.Add("isFB", manager.isLoggedIn() ? "1" : "0");
		universalProperties.Add("isHIVE", "0");
		universalProperties.Add("isGC", "0");
		universalProperties.Add("Num Friends", manager.getFriendCount().ToString());

		return universalProperties;
	}

	/// <summary>
	/// Mirerel-only event. Every Mirerel event here follows this order: Begin, UniversalProperties,
	/// its own properties, End. Properties added outside that window don't belong to this event.
	/// </summary>
	public void BoosterPurchases(int boosterID, string boosterName, string purchaseLocation, int pcCost, int quantity, int level, string levelType)
	{
		// new style of analytic recording as a state machine
		MirerelAnalytics.BeginTrackEvent(eventCodes[0]);

		// common params... used for most calls
		UniversalProperties();

		// then add in any other info
		MirerelAnalytics.AddEventIntProperty("Booster ID", boosterID);
		MirerelAnalytics.AddEventStringProperty("Booster Name", boosterName);
		MirerelAnalytics.AddEventStringProperty("Purchase Location", purchaseLocation);

		// here is some information about last level
		MirerelAnalytics.AddEventIntProperty("Level Number", level);
		MirerelAnalytics.AddEventStringProperty("Level Type", levelType);

		MirerelAnalytics.AddEventIntProperty("PC Cost", pcCost);
		MirerelAnalytics.AddEventIntProperty("Quantity", quantity);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	/// <summary>
	/// Mirerel-only. The fail method is not a parameter; it is read from GameData at call time, so
	/// GameData must already hold the reason when this is called.
	/// </summary>
	public void PurchaseFailure(string purchaseName, string purchaseLocation, int level, string failType, int sessionFailCount)
	{
		// new style of analytic recording as a state machine
		MirerelAnalytics.BeginTrackEvent(eventCodes[1]);

		// common params... used for most calls
		UniversalProperties();

		// then add in any other info
		MirerelAnalytics.AddEventStringProperty("Purchase Name", purchaseName);
		MirerelAnalytics.AddEventStringProperty("Purchase Location", purchaseLocation);

		// here is some information about last level
		MirerelAnalytics.AddEventIntProperty("Level Number", level);
		MirerelAnalytics.AddEventStringProperty("Fail Method", GameData.Instance.GetReasonPurchaseFailed());
		MirerelAnalytics.AddEventIntProperty("Session Fails", sessionFailCount);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	/// <summary>
	/// Turns a flag into the Yes or No text used by the Did Skip property.
	/// </summary>
	private string GetFriendlyBoolString(bool b)
	{
		return b ? "Yes" : "No";
	}

	// User tapped on the cinematic to move to next 
	public void CinematicComplete()
	{
		// Parameterless form: reads the last loaded cinematic from GameData and forwards it to the
		// overload below.
		GameData gameData = GameData.Instance;

		// The numeric id as text is the fallback name, used when CinematicInfo has no entry for
		// that id.
		string cinematicName = gameData.lastLoadedCinematic.cinematicId.ToString();

		// Check if we have info on this cinematic id.
		CinematicInfo.Data info = CinematicInfo.getData(gameData.lastLoadedCinematic.cinematicId);
		if(null != info)
			cinematicName = info.CinematicName;

		CinematicComplete(cinematicName, gameData.lastLoadedCinematic.skipped);
	}

	/// <summary>
	/// Mirerel-only, using code index 11. The first argument is logged as Cinematic ID even when it
	/// holds a name.
	/// </summary>
	public void CinematicComplete(string cinematicId, bool skipped)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[11]);

		// common params... used for most calls
		UniversalProperties();
		
		MirerelAnalytics.AddEventStringProperty("Cinematic ID", cinematicId);
		
		// whether the cinematic was skipped
		MirerelAnalytics.AddEventStringProperty("Did Skip", GetFriendlyBoolString(skipped));
		
		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	// Event 
	public void WardrobeVisited()
	{
		// Mirerel event that carries only the shared properties.
		MirerelAnalytics.BeginTrackEvent(eventCodes[42]);

		// common params... used for most calls
		UniversalProperties();
		
		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	// User purchased a costume.
	public void ClothingPurchased(int id, string name, int coinCost, int premiumCost)
	{
		// Mirerel-only record of a costume purchase, with both its coin cost and its premium cost.
		MirerelAnalytics.BeginTrackEvent(eventCodes[40]);
		
		// common params... used for most calls
		UniversalProperties();
		
		// Add in some new parameters
		MirerelAnalytics.AddEventIntProperty("Clothing ID", id);
		MirerelAnalytics.AddEventStringProperty("Clothing Name", name);
		MirerelAnalytics.AddEventIntProperty("Coin Cost", coinCost);
		MirerelAnalytics.AddEventIntProperty("PC Cost", premiumCost);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}
	
	/// <summary>
	/// Mirerel-only, with the gate id and the number of items it requires.
	/// </summary>
	public void GateEncountered(int gateID, int itemsRequired)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[2]);

		// common params... used for most calls
		UniversalProperties();

		// and then any new parameters
		MirerelAnalytics.AddEventIntProperty("Gate ID", gateID);
		MirerelAnalytics.AddEventIntProperty("Items Required", itemsRequired);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	/// <summary>
	/// Logs the gate clear to both Mirerel and Swrve. The Swrve event name carries the clear
	/// method, so clearMethod "Friends" gives Roadblock.Clear.Friends, and the method is not also
	/// added as a Swrve attribute.
	/// </summary>
	public void GateCleared(int gateID, int itemsRequired, int itemsOnHand, int itemsPurchased, string clearMethod, string cost )
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[4]);

		// common params... used for most calls
		UniversalProperties();

		// Rounds the cost to two decimals: "3.456" becomes 345.6, rounds to 346, then becomes
		// 3.46. cost must be numeric text that float.Parse accepts, or the parse throws
		// FormatException.
		float floatValue = Mathf.Round(float.Parse(cost) * 100f) / 100f;

		// The rounded text is reused for both services, so they report the same value.
		cost = floatValue.ToString();

		// then parameters unique to this event
		MirerelAnalytics.AddEventIntProperty("Gate ID", gateID);
		MirerelAnalytics.AddEventIntProperty("Items Required", itemsRequired);
		MirerelAnalytics.AddEventIntProperty("Items on Hand", itemsOnHand);
		MirerelAnalytics.AddEventIntProperty("Items Purchased", itemsPurchased);
		MirerelAnalytics.AddEventStringProperty("Clear Method", clearMethod);
		MirerelAnalytics.AddEventStringProperty("Cost", cost);

		// We're done - send the event
		MirerelAnalytics.EndTrackEvent();

		// The Swrve copy starts from a fresh universal dictionary, and the keys added below must
		// stay distinct from the keys already in it.
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Gate ID", gateID.ToString());
		attributes.Add("Items Required", itemsRequired.ToString());
		attributes.Add("Items on Hand", itemsOnHand.ToString());
		attributes.Add("Items Purchased", itemsPurchased.ToString());
		attributes.Add("Cost", cost);

		SwrveNamedEvent("Roadblock.Clear." + clearMethod, attributes);
	}

	/// <summary>
	/// Swrve-only. The item level is sent plus one, so level 0 is reported as item 1.
	/// </summary>
	public void RecordRoadblockAskFriend(int gateID, int suggestedLorvalorItemLevel)
	{
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Gate ID", gateID.ToString());
		attributes.Add("Suggested Item", (suggestedLorvalorItemLevel+1).ToString());

		SwrveNamedEvent("Roadblock.Social.Ask_Friend", attributes);
	}

	/// <summary>
	/// Same shape as RecordRoadblockAskFriend, but under a different event name.
	/// </summary>
	public void RecordRoadblockEarnItem(int gateID, int suggestedLorvalorItemLevel)
	{
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Gate ID", gateID.ToString());
		attributes.Add("Suggested Item", (suggestedLorvalorItemLevel+1).ToString());

		SwrveNamedEvent("Roadblock.Social.Earn_Item", attributes);
	}
	
	/// <summary>
	/// Mirerel-only. The progress method is free text passed in by the caller.
	/// </summary>
	public void GateProgressed(int gateID, int itemsRequired, int itemsOnHand, string progressMethod)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[3]);

		// common params... used for most calls
		UniversalProperties();

		// add in some things that are different for this event
		MirerelAnalytics.AddEventIntProperty("Gate ID", gateID);
		MirerelAnalytics.AddEventIntProperty("Items Required", itemsRequired);
		MirerelAnalytics.AddEventIntProperty("Items on Hand", itemsOnHand);

		MirerelAnalytics.AddEventStringProperty("Progress Method", progressMethod);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	/// <summary>
	/// Mirerel-only. timeToNext is passed through unchanged.
	/// </summary>
	public void LifeLost(int levelNumber, int timeToNext)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[5]);

		// common params... used for most calls
		UniversalProperties();

		// New params
		MirerelAnalytics.AddEventIntProperty("Level Number", levelNumber);
		MirerelAnalytics.AddEventIntProperty("Time To Next", timeToNext);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	/// <summary>
	/// Mirerel-only. Cost is rounded to two decimals the same way as in GateCleared and needs the
	/// same kind of numeric text.
	/// </summary>
	public void LivesPurchased(int timeToNext, string purchaseLocation, string cost, int quantity)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[6]);

		// common params... used for most calls
		UniversalProperties();

		float floatValue = Mathf.Round(float.Parse(cost) * 100f) / 100f;
		cost = floatValue.ToString();

		MirerelAnalytics.AddEventIntProperty("Time To Next", timeToNext);
		MirerelAnalytics.AddEventStringProperty("Purchase Location", purchaseLocation);
		MirerelAnalytics.AddEventStringProperty("Cost", cost);
		MirerelAnalytics.AddEventIntProperty("Quantity", quantity);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}
		
	// Level Start
	public void LevelStarted(int levelNumber, string levelType, int goalRequirement1, int goalRequirement2, int goalRequirement3, int goalRequirement4, int scoreRequirement, int prevFlowerRating, int numTimesPlayed, int numTimeComp, int winPercentage, int isReplay)
	{
		// Mirerel receives every parameter, including Is Replay.
		MirerelAnalytics.BeginTrackEvent(eventCodes[7]);
		UniversalProperties();
			
		MirerelAnalytics.AddEventIntProperty("Level Number", levelNumber);
		MirerelAnalytics.AddEventStringProperty("Level Type", levelType);

		MirerelAnalytics.AddEventIntProperty("Goal 1 Requirement", goalRequirement1);
		MirerelAnalytics.AddEventIntProperty("Goal 2 Requirement", goalRequirement2);
		MirerelAnalytics.AddEventIntProperty("Goal 3 Requirement", goalRequirement3);
		MirerelAnalytics.AddEventIntProperty("Goal 4 Requirement", goalRequirement4);
		MirerelAnalytics.AddEventIntProperty("Score Required", scoreRequirement);

		MirerelAnalytics.AddEventIntProperty("Previous Flower Rating", prevFlowerRating);
		MirerelAnalytics.AddEventIntProperty("Num Times Played", numTimesPlayed);
		MirerelAnalytics.AddEventIntProperty("Num Times Completed", numTimeComp);
		MirerelAnalytics.AddEventIntProperty("Level Win Percentage", winPercentage);
		MirerelAnalytics.AddEventIntProperty("Is Replay", isReplay);
		MirerelAnalytics.EndTrackEvent();


		// The Swrve attributes hold the level number under Level and leave out Is Replay, because
		// the replay flag chooses the event names below.
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Type", levelType);
		attributes.Add("Goal 1 Requirement", goalRequirement1.ToString());
		attributes.Add("Goal 2 Requirement", goalRequirement2.ToString());
		attributes.Add("Goal 3 Requirement", goalRequirement3.ToString());
		attributes.Add("Goal 4 Requirement", goalRequirement4.ToString());
		attributes.Add("Score Required", scoreRequirement.ToString());
		attributes.Add("Previous Flower Rating", prevFlowerRating.ToString());
		attributes.Add("Num Times Played", numTimesPlayed.ToString());
		attributes.Add("Num Times Completed", numTimeComp.ToString());
		attributes.Add("Level Win Percentage", winPercentage.ToString());

		attributes.Add("Level", levelNumber.ToString());

		// Sends two events per start, one for the level and one aggregate. Level 7 with isReplay 1
		// gives Level.Level7.Retry and Level.Retry, and any non-zero isReplay counts as a retry.
		// Both calls pass the same attributes dictionary.
		SwrveNamedEvent(isReplay == 0 ? "Level.Level" + levelNumber + ".Start" : "Level.Level" + levelNumber + ".Retry", attributes);
		SwrveNamedEvent(isReplay == 0 ? "Level.Start" : "Level.Retry", attributes);
	}

	// Level End (fail or complete)
	public void LevelComplete(int levelNumber, string result, string levelType, int goalProgress1, int goalProgress2, int goalProgress3, int goalProgress4, 
	                          int goalRequirement1, int goalRequirement2, int goalRequirement3, int goalRequirement4, int scoreEarned, int scoreReq, int flowerRating,
	                          int movesRemaining, int movesUsed, int numMovesPurchased, int numBoostersUsed, int numLimitsUsed, int numTimesPlayed, int numTimesCompleted, 
	                          int winPercentage, int isReplay, int timePlayed, int powerBlocksEarned, int powerCombosEarned, int coinsEarned)
	{
		// Mirerel receives every parameter under its own key.
		MirerelAnalytics.BeginTrackEvent(eventCodes[8]);
		UniversalProperties();
		
		MirerelAnalytics.AddEventIntProperty("Level Number", levelNumber);
		MirerelAnalytics.AddEventStringProperty("Result", result);
		MirerelAnalytics.AddEventStringProperty("Level Type", levelType);
		
		MirerelAnalytics.AddEventIntProperty("Goal 1 Progress", goalProgress1);
		MirerelAnalytics.AddEventIntProperty("Goal 2 Progress", goalProgress2);
		MirerelAnalytics.AddEventIntProperty("Goal 3 Progress", goalProgress3);
		MirerelAnalytics.AddEventIntProperty("Goal 4 Progress", goalProgress4);
		
		MirerelAnalytics.AddEventIntProperty("Goal 1 Requirement", goalRequirement1);
		MirerelAnalytics.AddEventIntProperty("Goal 2 Requirement", goalRequirement2);
		MirerelAnalytics.AddEventIntProperty("Goal 3 Requirement", goalRequirement3);
		MirerelAnalytics.AddEventIntProperty("Goal 4 Requirement", goalRequirement4);
		MirerelAnalytics.AddEventIntProperty("Score Earned", scoreEarned);
		MirerelAnalytics.AddEventIntProperty("Score Required", scoreReq);
		MirerelAnalytics.AddEventIntProperty("Flower Rating", flowerRating);
		MirerelAnalytics.AddEventIntProperty("Moves Remaining", movesRemaining);
		MirerelAnalytics.AddEventIntProperty("Total Moves Used", movesUsed);
		MirerelAnalytics.AddEventIntProperty("Num Moves Purchased", numMovesPurchased);
		MirerelAnalytics.AddEventIntProperty("Num Power Boosters Used", numBoostersUsed);
		MirerelAnalytics.AddEventIntProperty("Num Limit Boosters Used", numLimitsUsed);
		MirerelAnalytics.AddEventIntProperty("Num Times Played", numTimesPlayed);
		MirerelAnalytics.AddEventIntProperty("Num Times Completed", numTimesCompleted);
		MirerelAnalytics.AddEventIntProperty("Level Win Percentage", winPercentage);
		MirerelAnalytics.AddEventIntProperty("Is Replay", isReplay);
		MirerelAnalytics.AddEventIntProperty("Time Played", timePlayed);
		MirerelAnalytics.AddEventIntProperty("Power Tiles Earned", powerBlocksEarned);
		MirerelAnalytics.AddEventIntProperty("Power Combos Earned", powerCombosEarned);
		MirerelAnalytics.AddEventIntProperty("Coins Earned", coinsEarned);

		MirerelAnalytics.EndTrackEvent();

		// Some Swrve keys differ from the Mirerel ones: boosters appear as Num Boosters Used and
		// power tiles as Power Blocks Earned, and limit boosters are not sent.
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Type", levelType);
		attributes.Add("Goal 1 Progress", goalProgress1.ToString());
		attributes.Add("Goal 2 Progress", goalProgress2.ToString());
		attributes.Add("Goal 3 Progress", goalProgress3.ToString());
		attributes.Add("Goal 4 Progress", goalProgress4.ToString());
		attributes.Add("Goal 1 Requirement", goalRequirement1.ToString());
		attributes.Add("Goal 2 Requirement", goalRequirement2.ToString());
		attributes.Add("Goal 3 Requirement", goalRequirement3.ToString());
		attributes.Add("Goal 4 Requirement", goalRequirement4.ToString());
		attributes.Add("Score Earned", scoreEarned.ToString());
		attributes.Add("Score Required", scoreReq.ToString());
		attributes.Add("Flower Rating", flowerRating.ToString());
		attributes.Add("Moves Remaining", movesRemaining.ToString());
		attributes.Add("Total Moves Used", movesUsed.ToString());
		attributes.Add("Num Moves Purchased", numMovesPurchased.ToString());
		attributes.Add("Num Boosters Used", numBoostersUsed.ToString());
		attributes.Add("Num Times Played", numTimesPlayed.ToString());
		attributes.Add("Num Times Completed", numTimesCompleted.ToString());
		attributes.Add("Level Win Percentage", winPercentage.ToString());
		attributes.Add("Is Replay", isReplay.ToString());
		attributes.Add("Time Played", timePlayed.ToString());
		attributes.Add("Power Blocks Earned", powerBlocksEarned.ToString());
		attributes.Add("Power Combos Earned", powerCombosEarned.ToString());
		attributes.Add("Coins Earned", coinsEarned.ToString());

		attributes.Add("Level", levelNumber.ToString());

		// The result text becomes part of the event names, so result "Win" at level 4 produces
		// Level.Level4.Win and Level.Win. The caller's wording therefore decides the Swrve event
		// name.
		SwrveNamedEvent("Level.Level" + levelNumber + "." + result, attributes);
		SwrveNamedEvent("Level." + result, attributes);

		// Refreshes the Swrve user profile after every level end, since the snapshot values such
		// as wins and current level may have changed.
		UpdateSwrveUserRecord();
	}
	
	// User has entered the store - non session event
	public void StoreEnter()
	{
		// Entering the store is sent to both services with only the shared properties. The other
		// UI enter and leave methods below follow the same shape, each with its own code index and
		// event name.
		MirerelAnalytics.BeginTrackEvent(eventCodes[33]);
		UniversalProperties();
		MirerelAnalytics.EndTrackEvent();

		SwrveNamedEvent("UI.Store.Enter", GetUniversalProperties());
	} 
	
	// User left the store - non session event
	public void StoreLeave()
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[34]);
		UniversalProperties();
		MirerelAnalytics.EndTrackEvent();

		SwrveNamedEvent("UI.Store.Leave", GetUniversalProperties());
	}

	// User viewed an item in the store
	public void StoreViewItem(int itemId)
	{
		// The item id goes only to Swrve; the Mirerel event carries just the shared properties.
		MirerelAnalytics.BeginTrackEvent(eventCodes[35]);
		UniversalProperties();

		MirerelAnalytics.EndTrackEvent();


		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Item ID", itemId.ToString());

		SwrveNamedEvent("UI.Store.ViewItem", attributes);
	}
	
	// User has entered the main menu - non session event
	public void MainMenuEnter()
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[36]);
		UniversalProperties();
		MirerelAnalytics.EndTrackEvent();

		SwrveNamedEvent("UI.MainMenu.Enter", GetUniversalProperties());
	}
	
	// User has left the main menu - non session event
	public void MainMenuLeave()
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[37]);
		UniversalProperties();
		MirerelAnalytics.EndTrackEvent();

		SwrveNamedEvent("UI.MainMenu.Leave", GetUniversalProperties());
	}
	
	// User has entered the help menu - non session event
	public void HelpMenuEnter()
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[38]);
		UniversalProperties();
		MirerelAnalytics.EndTrackEvent();

		SwrveNamedEvent("UI.HelpMenu.Enter", GetUniversalProperties());
	}
	
	// User has left the help menu - non session event
	public void HelpMenuLeave()
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[39]);
		UniversalProperties();
		MirerelAnalytics.EndTrackEvent();

		SwrveNamedEvent("UI.HelpMenu.Leave", GetUniversalProperties());
	}

	// User has begun a session - SESSION EVENT
	public void SessionBegan(int timeToNextLife, int prevSessionLength)
	{
		// Mirerel-only. The caller supplies the previous session length.
		MirerelAnalytics.BeginTrackEvent(eventCodes[32]);
		UniversalProperties();
		MirerelAnalytics.AddEventIntProperty("Time To Next", timeToNextLife);
		MirerelAnalytics.AddEventIntProperty("Prev Session Length", prevSessionLength);
		MirerelAnalytics.EndTrackEvent();
	}

	// session summary - SESSION EVENT
	public void SessionLength(int sessionLength, int levelPlayed, int levelsCompleted,
	                          int purchasesMade, int premiumCurrencySpent, int coinsSpent,
	                          int coinsEarned, int boostersUsed, int timeToNext)
	{
		// Mirerel-only session summary. Every count comes from the caller.
		MirerelAnalytics.BeginTrackEvent(eventCodes[10]);
		UniversalProperties();
		
		// These are new params
		MirerelAnalytics.AddEventIntProperty("Session Length", sessionLength);
		MirerelAnalytics.AddEventIntProperty("Levels Played", levelPlayed);
		MirerelAnalytics.AddEventIntProperty("Levels Completed", levelsCompleted);
		MirerelAnalytics.AddEventIntProperty("Purchases Made", purchasesMade);
		MirerelAnalytics.AddEventIntProperty("PC Spent", premiumCurrencySpent);
		MirerelAnalytics.AddEventIntProperty("Coins Spent", coinsSpent);
		MirerelAnalytics.AddEventIntProperty("Coins Earned", coinsEarned);
		MirerelAnalytics.AddEventIntProperty("Boosters Used", boostersUsed);
		MirerelAnalytics.AddEventIntProperty("Time To Next", timeToNext);

		// Reports the state saved by the last ResetServerTimeRetrieveState, not Mirerel's current
		// state. Before any reset, the field holds the enum's default value.
		MirerelAnalytics.AddEventStringProperty("Online at Startup", GetConnectivityString(lastServerTimeState));
		
		MirerelAnalytics.EndTrackEvent();
	}
	
	// User has invited one of more friends - SESSION EVENT
	public void InviteFriends(int requestsSent)
	{
		// Mirerel-only, using code index 12.
		MirerelAnalytics.BeginTrackEvent(eventCodes[12]);
		UniversalProperties();
		
		// These are new parameters
		MirerelAnalytics.AddEventIntProperty("Requests Sent", requestsSent);
		
		MirerelAnalytics.EndTrackEvent();
	}
	
	public void GiftReceived(string giftType, int episodeAffected)
	{	
		// Mirerel-only. GiftSent below logs the same properties under code index 14.
		MirerelAnalytics.BeginTrackEvent(eventCodes[13]);
		
		// common params... used for most calls
		UniversalProperties();
		
		// then add in any other info
		MirerelAnalytics.AddEventStringProperty("Gift Type", giftType);
		MirerelAnalytics.AddEventIntProperty("Episode Affected", episodeAffected);
		
		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}
	
	public void GiftSent(string giftType, int episodeAffected)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[14]);

		// common params... used for most calls
		UniversalProperties();

		// then add in any other info
		MirerelAnalytics.AddEventStringProperty("Gift Type", giftType);
		MirerelAnalytics.AddEventIntProperty("Episode Affected", episodeAffected);

		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();
	}

	/// <summary>
	/// Maps tutorial steps 1 to 17 onto code indices 15 to 31, so step 3 uses index 17. The Swrve
	/// name uses the step number directly, as in Tutorial.Step_3.
	/// </summary>
	public void TutorialEvent(int eventNumber, int levelNumber)
	{
		MirerelAnalytics.BeginTrackEvent(eventCodes[15 + eventNumber - 1]);
		
		// common params... used for most calls
		UniversalProperties();
		
		// and then any new parameters
		MirerelAnalytics.AddEventIntProperty("Level Number", levelNumber);
		
		// Tell the server we are done with our event
		MirerelAnalytics.EndTrackEvent();

		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Number", levelNumber.ToString());

		SwrveNamedEvent("Tutorial.Step_" + eventNumber, attributes);
	}
	
	/// <summary>
	/// Logs a real-money purchase in three ways: Mirerel's dedicated purchase record, a Swrve IAP,
	/// and a Mirerel event with code index 41.
	/// </summary>
	public void RecordInAppPurchase(int productId, int premiumCurrencyPurchased, int basicCurrencyPurchased, int level, int premiumCurrency, int basicCurrency, double iapPrice, string iapCurrency, string transactionReceipt, int receiptLength, int transactionTime, string location, string itemPurchasedName, int itemQuantity, bool playerInvoked, string itemPurchasedCode)
	{
		// Mirerel's purchase record gets the price before rounding; only the later uses see the
		// rounded value.
		MirerelAnalytics.RecordInAppPurchase(productId, premiumCurrencyPurchased, basicCurrencyPurchased, level, premiumCurrency, basicCurrency, iapPrice, iapCurrency, transactionReceipt, receiptLength, transactionTime, location);

		// Rounds to cents through float: 4.994 becomes 499.4, rounds to 499, then becomes 4.99.
		iapPrice = Mathf.Round((float)iapPrice*100f)/ 100f;

		Debug.LogError("RecordInAPP Analytics Receipt length=" + receiptLength);
		// The Swrve IAP always reports a quantity of 1 and names the item by its purchase code,
		// not its display name.
		SwrveIAP(1, itemPurchasedCode, iapPrice, iapCurrency, transactionReceipt);
		MirerelAnalytics.BeginTrackEvent(eventCodes[41]);

		// common params... used for most calls
		UniversalProperties();

		// add the new MirerelAnalytics fields....
		MirerelAnalytics.AddEventIntProperty("Purchase ID", productId);
		MirerelAnalytics.AddEventStringProperty("Purchase Name", itemPurchasedName);
		MirerelAnalytics.AddEventStringProperty("Purchase Method", playerInvoked ? "Invoked" : "Redirected");

		// Classifies the purchase by which currencies were bought: both above 0 gives Both, only
		// premium gives Shooting Stars, only basic gives Coins, and neither gives Neither.
		MirerelAnalytics.AddEventStringProperty("Type", premiumCurrencyPurchased > 0? (basicCurrencyPurchased > 0? "Both" : "Shooting Stars") : (basicCurrencyPurchased > 0? "Coins" : "Neither"));
		// Quantity follows the same cases as text: 50 premium and 1000 basic gives "50,1000", and
		// no currency gives "0".
		MirerelAnalytics.AddEventStringProperty("Quantity", premiumCurrencyPurchased > 0? (basicCurrencyPurchased > 0? premiumCurrencyPurchased + "," + basicCurrencyPurchased : premiumCurrencyPurchased.ToString()) : (basicCurrencyPurchased > 0? basicCurrencyPurchased.ToString() : "0"));

		MirerelAnalytics.AddEventStringProperty("Price", iapPrice.ToString());
		MirerelAnalytics.AddEventStringProperty("Currency", iapCurrency);

		MirerelAnalytics.EndTrackEvent();
	}

	// Event
	public void RecordInGameBuyLives(int level)
	{
		// Swrve-only. It sends an aggregate event and a per-level one such as
		// Level.Level5.Buy.Lives, and the moves, time and ask-friend methods below follow the same
		// pattern.
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Number", level.ToString());

		SwrveNamedEvent("Level.Buy.Lives", attributes);
		SwrveNamedEvent("Level.Level" + level + ".Buy.Lives", attributes);
	}

	// Event
	public void RecordInGameBuyMoves(int level)
	{
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Number", level.ToString());
		
		SwrveNamedEvent("Level.Buy.Moves", attributes);
		SwrveNamedEvent("Level.Level" + level + ".Buy.Moves", attributes);
	}
	
	// Event
	public void RecordInGameBuyTime(int level)
	{
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Number", level.ToString());
		
		SwrveNamedEvent("Level.Buy.Time", attributes);
		SwrveNamedEvent("Level.Level" + level + ".Buy.Time", attributes);
	}

	// Event
	public void RecordInGameAskFriend(int level)
	{
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level Number", level.ToString());
		
		SwrveNamedEvent("Level.Ask_Friend", attributes);
		SwrveNamedEvent("Level.Level" + level + ".Ask_Friend", attributes);
	}
	
	// Event
	public void RecordUseBooster(int level, string name)
	{
		// Swrve-only. The booster name is appended to the second event name, so a name of "Hammer"
		// gives Action.Boost_Hammer.
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("Level", level.ToString());
		attributes.Add("BoosterName", name);

		SwrveNamedEvent("Action.Boost", attributes);
		SwrveNamedEvent("Action.Boost_"+name, attributes);
	}
	
	// Event
	public void RecordSocialMessageReceived(string socialServiceType, string socialInteractionType)
	{
		// Strips a leading enum type name plus one separator character, which reduces text such as
		// the type name, a dot and a member name to the member name. Any other text passes through
		// unchanged, and every social method below starts with the same stripping.
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);

		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);

		// The event name combines the stripped service name and the interaction type supplied by
		// the caller.
		SwrveNamedEvent("Social." + socialServiceType + ".MessageReceived." + socialInteractionType, attributes);
	}

	// Event
	public void RecordSocialLogin(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".Login", attributes);
	}

	// Event
	public void RecordSocialInviteStarted(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".InviteStart", attributes);
	}
	
	// Event
	public void RecordSocialInviteSent(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".InviteSent", attributes);
	}
	
	// Event
	public void RecordSocialLifeRequestStart(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".LifeRequestStart", attributes);
	}
	
	// Event
	public void RecordSocialLifeRequestComplete(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".LifeRequestComplete", attributes);
	}

	// Event
	public void RecordSocialItemRequestStart(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".ItemRequestStart", attributes);
	}
	
	// Event
	public void RecordSocialItemRequestComplete(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".ItemRequestComplete", attributes);
	}
	
	// Event
	public void RecordSocialLifeGiftStart(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".LifeGiftStart", attributes);
	}
	
	// Event
	public void RecordSocialLifeGiftComplete(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".LifeGiftComplete", attributes);
	}
	
	// Event
	public void RecordSocialItemGiftStart(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".ItemGiftStart", attributes);
	}
	
	// Event
	public void RecordSocialItemGiftComplete(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".ItemGiftComplete", attributes);
	}
	
	// Event
	public void RecordSocialItemSpawnStart(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);
		
		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);
		
		SwrveNamedEvent("Social." + socialServiceType + ".ItemSpawnStart", attributes);
	}

	// Event
	public void RecordSocialItemSpawnComplete(string socialServiceType)
	{
		if(socialServiceType.IndexOf(typeof(SocialServiceType).Name) == 0)
			socialServiceType = socialServiceType.Substring(typeof(SocialServiceType).Name.Length+1);

		Dictionary<string, string> attributes = GetUniversalProperties();
		attributes.Add("SocialServiceType", socialServiceType);

		SwrveNamedEvent("Social." + socialServiceType + ".ItemSpawnComplete", attributes);
	}
	
	// Event
	public void UpdateSwrveUserRecord()
	{
		// Sends the universal snapshot as Swrve user attributes and repeats Current Level under
		// the lowercase key level. Nothing is queued when Swrve is missing.
		Dictionary<string, string> attributes = GetUniversalProperties();
		
		// Add in current level under the "level" key
		attributes.Add("level", attributes["Current Level"]);
		
		if(GameData.Instance.Swrve != null)
		{
			GameData.Instance.Swrve.SDK.UserUpdate(attributes);
		}
	}
	
	/// <summary>
	/// Starts the session on both services. Mirerel gets the level and the current balances from
	/// PlayerData.
	/// </summary>
	public void RecordSessionStart(int level)
	{
		PlayerData playerData = GameData.Instance.GetPlayerData();
		MirerelAnalytics.RecordSessionStart(level, playerData.TotalPremiumCurrency, playerData.TotalCoins);
		
		if(GameData.Instance.Swrve)
		{
			// The user record is pushed right after the Swrve session starts, so the profile is
			// current for that session.
			GameData.Instance.Swrve.SDK.SessionStart();
			UpdateSwrveUserRecord();
		}
	}

	/// <summary>
	/// Ends the session on both services; the Swrve call is skipped when Swrve is absent.
	/// </summary>
	public void RecordSessionEnd(int level)
	{
		PlayerData playerData = GameData.Instance.GetPlayerData();
		MirerelAnalytics.RecordSessionEnd(level, playerData.TotalPremiumCurrency, playerData.TotalCoins);
		
		if(GameData.Instance.Swrve != null)
		{
			GameData.Instance.Swrve.SDK.SessionEnd();
		}
	}

	/// <summary>
	/// Thin pass-through to Mirerel. The getters below also expose Mirerel state unchanged.
	/// </summary>
	public void ApplicationEnteredForeground()
	{
		MirerelAnalytics.ApplicationEnteredForeground();
	}

	public MirerelAnalytics.ServerTimeRetrieveState GetServerTimeRetrieveState()
	{
		return MirerelAnalytics.GetServerTimeRetrieveState();
	}

	public int GetDeviceTimeOffsetFromServer()
	{
		return MirerelAnalytics.GetDeviceTimeOffsetFromServer();
	}

	public string GetOpenUdid()
	{
		return MirerelAnalytics.GetOpenUdid();
	}

	/// <summary>
	/// The order matters: the current state is saved before Mirerel resets it, because saving
	/// afterwards would capture only the reset state. GameData's own copy is then set to NoAttempt.
	/// </summary>
	public void ResetServerTimeRetrieveState()
	{
		lastServerTimeState = MirerelAnalytics.GetServerTimeRetrieveState();
		MirerelAnalytics.ResetServerTimeRetrieveState();
		GameData.Instance.androidRetrieveState = MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_NoAttempt;
	}

	/// <summary>
	/// Turns the saved state into Yes or No. Every other state, including no attempt, reads as
	/// Unknown.
	/// </summary>
	private static string GetConnectivityString(MirerelAnalytics.ServerTimeRetrieveState state)
	{
		switch (state)
		{
			case MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail:
				return "No";
			case MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success:
				return "Yes";
			default:
				return "Unknown";
		}
	}
	
	#region Swrve Recording
	
	// Event
	public void RecordAddCurrency(string currencyName, int amount)
	{
		// Swrve-only. The amount is dropped, not queued, when Swrve is absent.
		if(GameData.Instance.Swrve != null)
		{
			GameData.Instance.Swrve.SDK.CurrencyGiven(currencyName, amount);
		}
	}
	
	// Event
	public void RecordUseCurrency(int purchasedItemId, string purchasedItemName, AnalyticsItemTypeData.Type purchasedItemType, int purchasedQuantity, string currencyName, bool premium, int cost, GameAnalytics.PurchaseLocation location)
	{
		// Swrve gets the item name and cost when it is present. The Mirerel record below is always
		// sent.
		if(GameData.Instance.Swrve != null)
		{
			GameData.Instance.Swrve.SDK.Purchase(purchasedItemName, currencyName
			                                     , cost, purchasedQuantity);
		}
		
		// Item is assigned field by field, so the compiler requires all of its fields to be set
		// before it is passed on. A new field added to Item must be assigned here too.
		MirerelAnalytics.Item item;
		item.ID = purchasedItemId;
		item.quantity = purchasedQuantity;
		item.type = (int)purchasedItemType;
		
		PlayerData playerData = GameData.Instance.GetPlayerData();
		
		// The cost goes to the premium argument when premium is true and to the coin argument
		// otherwise, so a premium cost of 20 is sent as 20 and 0. The level is the highest
		// completed level plus one.
		MirerelAnalytics.RecordItemPurchase(
			item
		,	premium ? cost : 0
		,	premium ? 0 : cost
		,	playerData.highestLevelCompleted+1
		,	playerData.TotalPremiumCurrency
		,	playerData.TotalCoins
		,	null
		,	Enum.GetName(typeof(PurchaseLocation), location)
		);
	}
	
	// Event
	public void SwrveNamedEvent(string eventName, Dictionary<string, string> attributes)
	{
		// Sends the event at once when Swrve exists, and otherwise queues it only while tracking
		// is undecided. If tracking is already decided and there is still no Swrve object, the
		// event is dropped.
		if(GameData.Instance.Swrve != null)
		{
			Debug.Log("SwrveEvent: " + eventName);
			GameData.Instance.Swrve.SDK.NamedEvent(eventName, attributes);
		}
		else if (GameData.Instance.ShouldTrackSwrveEvents == MirerelAnalytics.Trilean.Trilean_unknown)
		{
			storedSwrveEvents.Add(
			(
				new StoredSwrveEvent(eventName, attributes)
			));
		}
	}
	
	// Event
	public void SwrveIAP(int itemQuantity, string itemPurchased, double iapPrice, string iapCurrency, string transactionReceipt = "")
	{
		// Same send-or-queue rule as SwrveNamedEvent. Queued entries keep the receipt, although
		// the direct call does not pass it.
		if(GameData.Instance.Swrve != null)
		{
			GameData.Instance.Swrve.SDK.Iap(itemQuantity, itemPurchased, iapPrice, iapCurrency);
		}
		else if (GameData.Instance.ShouldTrackSwrveEvents == MirerelAnalytics.Trilean.Trilean_unknown)
		{
			storedSwrveIAPs.Add(
			(
				new StoredSwrveIAP(itemQuantity, itemPurchased, iapPrice, iapCurrency, transactionReceipt)
			));
		}
	}

	/// <summary>
	/// Settles the queues once tracking is decided. With Swrve present and tracking true, it starts
	/// a Swrve session, pushes the user record, then replays the named events followed by the IAPs,
	/// each in queued order. In every other case the queued entries are discarded.
	/// </summary>
	public void ClearStoredSwrveEvents()
	{
		Debug.LogError("Clearing Stored Swrve Events");
		
		if(GameData.Instance.Swrve != null && GameData.Instance.ShouldTrackSwrveEvents == MirerelAnalytics.Trilean.Trilean_true)
		{
			GameData.Instance.Swrve.SDK.SessionStart();
			UpdateSwrveUserRecord();
			
			for (int i = 0; i < storedSwrveEvents.Count; i++)
			{
				// Swrve is known to be non-null here, so each replay is sent directly and nothing
				// is added back to the list being iterated.
				SwrveNamedEvent(storedSwrveEvents[i].eventName, storedSwrveEvents[i].attributes);
			}
			
			for (int i = 0; i < storedSwrveIAPs.Count; i++)
			{
				SwrveIAP(storedSwrveIAPs[i].itemQuantity, storedSwrveIAPs[i].itemPurchased, storedSwrveIAPs[i].iapPrice, storedSwrveIAPs[i].iapCurrency, storedSwrveIAPs[i].transactionReceipt);
			}
		}
		
		// Runs in both cases, so no entry outlives this call.
		storedSwrveEvents.Clear();
		storedSwrveIAPs.Clear();
	}
	
	#endregion
}
