/*
 * Holds the player's stats, coin and premium-currency balances, lives and tutorial progress. The
 * Lives setter clamps the count and refreshes the map HUD. CreditALife, DebitALife and LoseALife
 * share the usingALife flag: CreditALife charges a life up front, then DebitALife returns it or
 * LoseALife confirms it as lost. Coin and premium methods update totals, lifetime and per-session
 * counters, push the new balance to the ScaleformUI component and report to GameAnalytics. Save
 * and Load round-trip the persistent fields through JSON, while Sync only raises the progress
 * markers.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerData {

	//	Stats
	public int overallWins = 0;									//	Overall wins
	public int overallLosses = 0;								//	Overall losses
	public int totalPlayTime = 0;								//	Total play time across all sessions
	public int numSessions = 0;									//	Total number of sessions
	public int numPurchases = 0;								//	Total number of purchases
	/// <summary>
	/// Saved under "m". CreditALife reads it to decide whether to report a life lost before
	/// charging the next one.
	/// </summary>
	public bool matchStarted = false;							//	A match was started on a second rock click
	public bool clickedSecondRock = false;						//	If the user has clicked on the second rock.

	//	Economy
	private int totalCoins = 0;						//	Total coins available
	private int lifetimeCoins = 0;					//	Total lifetime coins earned
	private int sessionEarnedCoins = 0;				//	Total session earned coins
	private int sessionSpentCoins = 0;				//	Total session spent coins

	private int lifetimePremiumCurrency = 0;		//	Total lifetime premium currency earned
	private int sessionSpentPremiumCurrency = 0;	//	Total session spent premium currency

	/// <summary>
	/// Lives is clamped to the range 0 to maxLives, and the in-use adjustments below subtract one
	/// from it.
	/// </summary>
	private int maxLives = 5;					//	Maximum number of possible lives
	private int numberOfLives = 0;				//	Current number of lives
	/// <summary>
	/// Not saved or loaded, so tutorial variables last only for this instance.
	/// </summary>
	private Dictionary<string, string> tutorialVariables;

	public int lastSessionLength = 0;

	public int highestLevelCompleted = 0;	//	Index of the highest level completed

	public int highestMapTutorialSeen = 0;	//Map tutorial of the highest level the user reached seen :highestMapTutorialSeen
	public int highestShopTutorialSeen = 0;	//Shop tutorial of the highest episode the user reached seen: highestShopTutorialSeen

	//	Variables not saved in node (so it "start fresh" everytime)
	bool usingALife = false;

	/// <summary>
	/// Despite the note above, Load overwrites this starting balance of 20 from "tp".
	/// </summary>
	private int totalPremiumCurrency = 20;		//	Total premium currency available

	private bool crappyDeviceMsgShown = false;	//	  Records if the player has been shown the crappy device warning this session

	private int currLvlPlyrRank = 0;			//  Player's rank on current level
	private int currLvlNumFriends = 0;			//  Player's number of friends on current level
	
	private ScaleformUI sfUI;					//  Unity ScaleformUI MonoBehaviour, for this class to feed information to Flash
	
	//	===============================================================

	//	Constructor for the Player Data
	//  Make sure and add all member variables to this
	public PlayerData()
	{
		numberOfLives = maxLives;
		tutorialVariables = new Dictionary<string, string>();
		usingALife = false;
		
		// Looks up ScaleformUI on GameData.Instance, so GameData must exist before a PlayerData is
		// built. The Lives setter uses this reference.
		sfUI = GameData.Instance.GetComponent<ScaleformUI>();

		totalPremiumCurrency = 20;

	}
	
	//	===============================================================

    //	Number of life
    public int Lives
    {
        get { return numberOfLives; }
        set {
			// Example: setting 7 with maxLives 5 stores 5, and setting -1 stores 0. The HUD is
			// updated only while the MapHUD screen is active.
			numberOfLives = Mathf.Clamp(value, 0, maxLives);
			if(sfUI.IsUIActive(ScaleformUI.UIScreen.MapHUD)) {
            	sfUI.SetNumberOfLives(numberOfLives);			//  Update Flash
                sfUI.UpdateLifeTimer(GameData.Instance.GetTimeToNextLifeSeconds());
			}
		}
    }

	//	Get the max number of lives
	public int GetMaxNumLives()
	{
		return maxLives;
	}

	//	Returns if user is at maximum lifes 
	public bool isAtMaxLives()
	{
		// While a life is charged for the current match, it still counts toward the maximum, so
		// with 4 lives and usingALife this returns true.
		if(usingALife)
		{
			return numberOfLives >= (maxLives - 1);
		}
		else
		{
			return numberOfLives >= maxLives;
		}
	}

	//	===============================================================

	//	Get the number of lives required to get back to the max number of lives
	public int numLivesToMax()
	{
		if(usingALife)
		{
			// Example: 3 lives with a life in use needs (5 - 1) - 3 = 1 more, and without one in
			// use needs 2.
			return (maxLives - 1) - numberOfLives;
		}
		else
		{
			return maxLives - numberOfLives;
		}
	}

	//	===============================================================

	//	Get the number of lives, not counting a life in use
	public int GetRealLives()
	{
		// Because it subtracts numLivesToMax, a life in use is added back: 3 lives with usingALife
		// gives 5 - 1 = 4, and without it gives 3.
		return maxLives - numLivesToMax();
	}

	//	===============================================================
	
	//	Charge life
    public bool CreditALife()
    {
		// If matchStarted is already set, a life lost is reported for the selected level (index
		// plus one) before the new charge.
		if(matchStarted)
		{
			//Start the match analytics
			GameAnalytics GA = GameAnalytics.GetInstance();
			if(GA != null)
			{
				GA.LifeLost(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1, GameData.Instance.GetMinutesToNextLife());
			}
		}

		// Set even when no life can be charged below.
		matchStarted = true;

		if (Lives > 0)
        {
			// Goes through the Lives setter, so the map HUD updates. The false branch leaves both
			// lives and usingALife unchanged.
			Lives--;
            usingALife = true;

            return true;
        }
        else
        {
            return false;
        }
    }

	//	===============================================================

    //Used to check to see if you used a life yet to keep for playing
	//Useful for player purchase check before playing a level. It checks to
	//see if player has a pomped in life providing them the option to give it back
	public bool isUsingALife()
	{
		return usingALife;
	}

	//	===============================================================

	//Give back a previously charged life
	public void DebitALife()
	{
		// Does not check usingALife; only the setter's clamp stops the count from passing
		// maxLives.
		Lives++;
		usingALife = false;
	}
	
	//	===============================================================

	//	Lose a life
	public void LoseALife(bool forced = false)
	{
		bool lifeLost = true;
		
		// A charged life was already subtracted in CreditALife, so losing it only clears the flag.
		// With no charged life, forced takes one from the count, and otherwise nothing is lost or
		// reported.
		if (usingALife)
		{
			usingALife = false;
		}
		else if (forced == true)
		{
			Lives--;
		}
		else
		{
			lifeLost = false;
		}
		
		if(lifeLost)
		{
			//Start the match analytics
			GameAnalytics GA = GameAnalytics.GetInstance();
			if(GA != null)
			{
				GA.LifeLost(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1, GameData.Instance.GetMinutesToNextLife());
			}
		}
	}

	//	===============================================================
	public void SetTutorialVariable(string variable, string val) {
		tutorialVariables[variable] = val;
	}
	
	public string GetTutorialVariable(string variable) {
		// The variable must have been set first, because the Dictionary indexer throws
		// KeyNotFoundException for a missing key.
		return tutorialVariables[variable];
	}

	//	Property to get if the player has been shown the crappy device warning this session
	public bool WasCrappyDeviceMsgShown
	{	get {  return crappyDeviceMsgShown; } set { crappyDeviceMsgShown = value; } }
	
	//	===============================================================

	//	Serialization
	
	//	Save
	public JSONObject Save()
	{
		// Session counters, usingALife, tutorialVariables, maxLives and the rank and friend counts
		// are not written, so they start from their defaults on each run.
		var node = new JSONObject(JSONObject.Type.OBJECT);

		//Player node
		node.AddField("tc", totalCoins);			//	Save total coins
		node.AddField("lc", lifetimeCoins); 		//	Save lifetime coins
		node.AddField("tp", totalPremiumCurrency); 	//	Save total premium currency
		node.AddField("lp", lifetimePremiumCurrency);	//	Save lifetime premium currency

		// Saved as the raw count. Because usingALife is not saved, a life that is charged when the
		// game closes stays subtracted.
		node.AddField("l", numberOfLives);		//	Save lives
		node.AddField("ow", overallWins);
		node.AddField("ol", overallLosses);
		node.AddField("pt", totalPlayTime);
		node.AddField("s", numSessions);
		node.AddField("p", numPurchases);
		node.AddField("m", matchStarted);
		node.AddField("r", clickedSecondRock);

		// new stuff
		node.AddField("sl", lastSessionLength);
		
		// more stuff
		node.AddField("hl", highestLevelCompleted);
		
		// allow records of what Tutorials have been seen
		node.AddField("hm", highestMapTutorialSeen);
		node.AddField("hs", highestShopTutorialSeen);

		//	Addded during migration:
		node.AddField("h", numHammers);
		
		return node;
	}

	//	Load
	public void Load(JSONObject node)
	{
		if(node != null)
		{	
			//	Player node
			totalCoins = (int)node.GetFieldNumber("tc");							//	Load total coins
			lifetimeCoins = (int)node.GetFieldNumber("lc");							//	Load the lifetime coins
			totalPremiumCurrency = (int)node.GetFieldNumber("tp");					//	Load total premium currency
			lifetimePremiumCurrency = (int)node.GetFieldNumber("lp");				//	Load lifetime premium currency

			// Assigned to the field directly, bypassing the Lives setter, so the saved value is
			// neither clamped nor shown on the HUD.
			numberOfLives = (int)node.GetFieldNumber("l");							//	Load lives
			overallWins = (int)node.GetFieldNumber("ow");
			overallLosses = (int)node.GetFieldNumber("ol");
			totalPlayTime = (int)node.GetFieldNumber("pt");
			numSessions = (int)node.GetFieldNumber("s");
			numPurchases = (int)node.GetFieldNumber("p");
			matchStarted = node.GetFieldBool("m");
			clickedSecondRock = node.GetFieldBool("r");

			// new stuff
			lastSessionLength = (int)node.GetFieldNumber("sl");
			
			// more stuff
			highestLevelCompleted = (int)node.GetFieldNumber("hl");
			
			// allow records of what Tutorials have been seen
			highestMapTutorialSeen = (int)node.GetFieldNumber("hm");
			highestShopTutorialSeen = (int)node.GetFieldNumber("hs");
			numHammers = (int)node.GetFieldNumber("h");
		}
	}
	
	//	Sync
	public void Sync(JSONObject node)
	{
		if (node != null)
		{
			// Only the three progress markers are merged, each keeping the larger value: local 4
			// and incoming 6 gives 6. Currency, lives and stats keep their local values.
			highestMapTutorialSeen = Mathf.Max((int)node.GetFieldNumber("hm"), highestMapTutorialSeen);
			highestShopTutorialSeen = Mathf.Max((int)node.GetFieldNumber("hs"), highestShopTutorialSeen);
			highestLevelCompleted = Mathf.Max((int)node.GetFieldNumber("hl"), highestLevelCompleted);
		}
	}
	
	//	===============================================================

	//  Accessors for the player's rank and number of friends on the current level
    public int GetCurrLvlNumFriends  { get { return currLvlNumFriends; } set { currLvlNumFriends = value; } } 
    public int GetCurrLvlPlayerRank  { get { return currLvlPlyrRank;   } set { currLvlPlyrRank   = value; } }

	//	===============================================================
	//	Economy
	//	===============================================================

	//	Hard Currency

	//	Get Total Coins
	public int TotalCoins
	{
		get { return totalCoins; }
	}

	//	Lifetime Coins
	public int LifetimeCoins { get { return lifetimeCoins; } }
	
	//	Spent Coins
	public int SessionSpentCoins { get { return sessionSpentCoins; } }

	// Spent Coins
	public int SessionEarnedCoins { get { return sessionEarnedCoins; } }

	//	Add Coins
	public void AddCoins(int numCoins, bool gift = false, bool purhcased = false)
	{
		// Zero or negative amounts are ignored instead of being subtracted.
		if(numCoins > 0)
		{
			totalCoins += numCoins;

			// Gifts raise only the total. Otherwise lifetime also rises, and the session earned
			// count rises only for coins that were not purchased: AddCoins(50, false, true) adds
			// 50 to total and lifetime but nothing to sessionEarnedCoins.
			if(gift == false)
			{
				lifetimeCoins += numCoins;

				//Only record the amount of coins the players earned and not purchased
				if( purhcased == false ) {
					sessionEarnedCoins += numCoins;
				}

				GameAnalytics.GetInstance().RecordAddCurrency("Basic", numCoins);
			}

			GameData.Instance.GetComponent<ScaleformUI>().SetNumberOfCoins(totalCoins);
		}
	}
	
	//	Spend Coins
	public void SpendCoins(int numCoins, int itemId, string itemName, AnalyticsItemTypeData.Type itemType, int quantityPurchased, GameAnalytics.PurchaseLocation location)
	{
		if(numCoins > 0)
		{
			// The balance is not checked here, so callers must make sure totalCoins covers
			// numCoins, or the total goes below zero.
			totalCoins -= numCoins;

			//Record session stat
			sessionSpentCoins += numCoins;
			
			GameData.Instance.GetComponent<ScaleformUI>().SetNumberOfCoins(totalCoins);

			//Send Analytics
			GameAnalytics.GetInstance().RecordUseCurrency(itemId, itemName, itemType, quantityPurchased, "Basic", false, numCoins, location);
		}
	}

	//	===============================================================

	//	Premium Currency

	//	Get Total Premium Currency
	public int TotalPremiumCurrency
	{
		get { return totalPremiumCurrency; }
	}

	//	Lifetime Coins
	public int LifetimePremiumCurrency
	{	get { return lifetimePremiumCurrency; }	}

	//	Spent Premium Currency
	public int SessionSpentPremiumCurrency
	{	get { return sessionSpentPremiumCurrency; }	}

	//	Add Premium Currency
	public void AddPremiumCurrency(int numCurrency, bool gift = false)
	{
		if(numCurrency > 0)
		{
			totalPremiumCurrency += numCurrency;

			// Gifts raise only the total. Lifetime and analytics count only non-gift currency, and
			// there is no session earned counter for premium currency.
			if(gift == false)
			{
				lifetimePremiumCurrency += numCurrency;

				GameAnalytics.GetInstance().RecordAddCurrency("Premium", numCurrency);
			}

			GameData.Instance.GetComponent<ScaleformUI>().SetNumberOfBerries(totalPremiumCurrency);
		}
	}
	
	//	Spend Premium Currency
	public void SpendPremiumCurrency(int numCurrency, int itemId, string itemName, AnalyticsItemTypeData.Type itemType, int quantityPurchased, GameAnalytics.PurchaseLocation location)
	{
		if(numCurrency > 0)
		{
			// As with coins, the balance is not checked, so callers must confirm that
			// totalPremiumCurrency covers the cost.
			totalPremiumCurrency -= numCurrency;

			//Record session stat
			sessionSpentPremiumCurrency += numCurrency;

			GameData.Instance.GetComponent<ScaleformUI>().SetNumberOfBerries(totalPremiumCurrency);
			
			//Send Analytics
			GameAnalytics.GetInstance().RecordUseCurrency(itemId, itemName, itemType, quantityPurchased, "Premium", true, numCurrency, location);
		}
	}

	//	===============================================================

	//	Call on session start (from GameData)
	public void SessionStart()
	{
		//	Session Analytics
		sessionSpentCoins = 0;
		// Totals and lifetime values are kept; only the per-session counters restart.
		sessionEarnedCoins = 0;
		sessionSpentPremiumCurrency = 0;
	}

	//	===============================================================

    public int numHammers;
}
