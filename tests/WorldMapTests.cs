/*
 * Drives the world map scene end to end through a scripted GameRun, checking its log text,
 * GameData state and scene objects after each step. The helpers share one setup path:
 * Player(levels) starts the program and marks the first levels complete, OnMap loads the WorldMap
 * scene on top of that, and At turns a scene object into the screen coordinates a "click" command
 * needs. Each test then sends menu calls ("sf Menu Method args"), touches and frame waits in order
 * and asserts on what the map, popups and player data did. Tests reach shared singletons such as
 * GameData.Instance and Camera.main directly, so their steps run in the order written.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class WorldMapTests
{
    /// <summary>"X Y": the screen point where a touch lands on the named object.</summary>
    static string At(string name)
    {
        // Takes the centre of the object's collider bounds rather than its pivot, so the touch
        // lands inside the collider the map hit-tests, then projects it with the main camera.
        Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(name).GetComponent<Collider>().bounds.center);
        // The "0" format rounds each coordinate to a whole pixel, and InvariantCulture keeps the
        // number free of culture-specific formatting, so the command text splits cleanly on the
        // space.
        return p.x.ToString("0", CultureInfo.InvariantCulture) + " " + p.y.ToString("0", CultureInfo.InvariantCulture);
    }

    /// <summary>Starts the program on the main menu with the first `levels` levels complete, two stars each.</summary>
    static GameRun Player(int levels)
    {
        var run = new GameRun().Start();
        // Runs 20 frames before the GameData singleton is read below.
        run.Do("frames 20");
        LevelInfo info = GameData.Instance.GetLevelInfo();
        // Each pass selects level i and then writes to it, so the state and star setters act on
        // the selected level; afterwards level levels-1 stays selected, and with levels 0 nothing
        // changes.
        for (int i = 0; i < levels; i++)
        {
            info.SetSelectLevel(i);
            info.SetLevelState(LevelInfo.LevelState.Complete);
            info.SetLevelNumOfStarsEarned(2);
        }
        return run;
    }

    static GameRun OnMap(int levels)
    {
        GameRun run = Player(levels);
        // Loads the map scene directly instead of going through the menu, then gives it 30 frames
        // to build its buttons, gates and HUD before the test looks for them.
        EngineHost.LoadScene("WorldMap");
        run.Do("frames 30");
        return run;
    }

    /// <summary>
    /// Overload of the helper above with no arguments; it reads the live PlayerData, so each call
    /// sees values the previous step changed.
    /// </summary>
    static PlayerData Player() => GameData.Instance.GetPlayerData();

    [Fact]
    public void ReturningPlayerReachesTheMapScrollsZoomsAndOpensOnlyOpenLevels()
    {
        // Two levels complete means indices 0 and 1 are done, so level 3 (index 2) is the next
        // open one and level 4 is still locked.
        GameRun run = Player(2);
        run.Do("sf GameQuickNav OnPlayButtonClicked 0", "frames 40");
        Assert.Contains("[Application] LoadLevel WorldMap", run.Text);
        Assert.Contains("[MapHUD] updateLives(5)", run.Text);
        Assert.Contains("[MapHUD] setNumberOfBerries(20)", run.Text);
        Assert.Contains("[MapHUD] setNumMessages(0)", run.Text);
        Assert.Equal(2, GameObject.Find("LevelButton1").GetComponent<MapButton>().StarNumber);

        // Level 4 is locked: a tap does nothing. Level 3 opens its level window.
        run.Do("click " + At("LevelButton4"), "frames 5");
        Assert.DoesNotContain("[LevelWindows] displayMenu", run.Text);
        run.Do("click " + At("LevelButton3"), "frames 5");
        // Level indices are zero-based: the tap on LevelButton3 selects index 2.
        Assert.Equal(2, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex());
        Assert.Contains("[LevelWindows] displayMenu(0, 0, false)", run.Text);
        run.Do("sf LevelWindows CloseLevelMenu 0", "frames 20");

        Camera cam = Camera.main;
        float z = cam.transform.position.z, size = cam.orthographicSize;
        // The finger moves from y 600 to y 500 in screen space, and the camera's z position is
        // expected to rise from that drag.
        run.Do("touch 360 600", "drag 360 500", "release 360 500", "frames 20");
        Assert.True(cam.transform.position.z > z, "the drag scrolled the map");
        // The two fingers start 120 px apart (300 and 420), spread to 520 px (100 and 620) and
        // then 720 px (0 and 720); the growing gap must shrink orthographicSize but not below 2.5.
        run.Do("touch 300 600 420 600", "drag 300 600 420 600", "drag 100 600 620 600", "drag 0 600 720 600", "release 0 600", "frames 5");
        Assert.True(cam.orthographicSize < size, "spreading two fingers zoomed in");
        Assert.True(cam.orthographicSize >= 2.5f, "within the zoom bound");

        run.Do("key Escape", "frames 30");
        // Comparing the last positions of the two log entries requires the MainMenu load to come
        // after the most recent WorldMap load, not just to appear somewhere in the log.
        Assert.True(run.Text.LastIndexOf("LoadLevel MainMenu") > run.Text.LastIndexOf("LoadLevel WorldMap"), "back went to the main menu");
    }

    [Fact]
    public void LevelWindowTakesBoostersAndPlaysWithLivesOnly()
    {
        GameRun run = OnMap(2);
        run.Do("click " + At("LevelButton1"), "frames 5");
        // Adds booster 1 to slot 0; the next assertion shows that this booster is Miner.
        run.Do("sf LevelWindows AddBooster 0 1");
        Assert.Equal(BoosterInfo.BoosterType.Miner, GameData.Instance.pregameBoostersToUse[0]);
        run.Do("sf LevelWindows GetBoosterInfo 0", "frames 3");
        Assert.Contains("[PopUps] displayMenu(16)", run.Text);
        run.Do("sf PopUps CloseMenu 0", "frames 20", "sf LevelWindows LockedBooster 3", "frames 3");
        Assert.Contains("[PopUps] setIconPanelDetails(16, \"BoosterIsLockedTitle\"", run.Text);
        run.Do("sf PopUps CloseMenu 0", "sf LevelWindows GetLevelTypeInfo 0", "frames 3");
        Assert.Contains("[PopUps] displayMenu(15)", run.Text);
        run.Do("sf PopUps CloseMenu 0", "frames 20");

        // With no lives PlayLevel must show popup 4 and not load MatchThree; lives are restored to
        // 5 before the second PlayLevel so that the level loads.
        Player().Lives = 0;
        run.Do("sf LevelWindows PlayLevel 0", "frames 3");
        Assert.Contains("[PopUps] displayMenu(4)", run.Text);
        Assert.DoesNotContain("LoadLevel MatchThree", run.Text);
        run.Do("sf PopUps CloseMenu 0", "frames 20");
        Player().Lives = 5;
        run.Do("sf LevelWindows PlayLevel 0", "frames 40");
        Assert.Contains("[Application] LoadLevel MatchThree", run.Text);
        // Won with three stars, as a win leaves it. The level's intro message closes as the loading screen comes up.
        GameData.Instance.GetLevelInfo().SetLevelNumOfStarsEarned(3);
        run.Do("sf LevelWindows ReturnToMap 0", "frames 5", "sf PopUps CloseMenu 0", "frames 40");
        Assert.True(run.Text.LastIndexOf("LoadLevel WorldMap") > run.Text.LastIndexOf("LoadLevel MatchThree"), "back on the map");
        // The won level's button blooms its stars one by one.
        run.Do("wait 2");
        Assert.All(GameObject.Find("LevelButton1").GetComponent<MapButton>().Stars,
            s => Assert.True(s.gameObject.activeInHierarchy && EngineHost.AnimatorState(s).StartsWith("Bloomed ")));
        // After the round trip through the level, slot 0 reads _Count instead of the Miner chosen
        // before play.
        Assert.Equal(BoosterInfo.BoosterType._Count, GameData.Instance.pregameBoostersToUse[0]);
    }

    [Fact]
    public void OutOfLivesPopupBuysLivesOrAsksFriends()
    {
        GameRun run = OnMap(1);
        Player().Lives = 0;
        run.Do("sf MapHUD SetLifeButtonClicked 0", "frames 3");
        Assert.Contains("[PopUps] displayMenu(4)", run.Text);
        run.Do("sf PopUps OnGetMoreLivesBtnClicked 0", "frames 3");
        Assert.Contains("[PopUps] setIAPDetails(\"ExtraLives\"", run.Text);
        run.Do("sf PopUps OnBuyIAPBtnClicked 0", "frames 3");
        // Buying the extra lives refills them to 5 and lowers the premium balance from 20 to 11,
        // so the lives cost 9.
        Assert.Equal(5, Player().Lives);
        Assert.Equal(11, Player().TotalPremiumCurrency);
        run.Do("sf PopUps CloseMenu 0", "frames 20");

        Player().Lives = 2;
        // The account file is written into the run's save folder before the ask-friends button is
        // pressed, so the sign-in that follows finds it.
        System.IO.File.WriteAllText(System.IO.Path.Combine(run.Saves, "facebook.txt"), "100000000000001 Local Player");   // the run's account
        run.Do("sf MapHUD SetLifeButtonClicked 0", "frames 3", "sf PopUps OnAskFriendsBtnClicked 0", "frames 3");
        Assert.Contains("[PopUps] displayMenu(3)", run.Text);
        Assert.Contains("[Facebook] signed in as", run.Text);
    }

    [Theory]
    [InlineData(2, 65, 4)]
    [InlineData(1, 500, 5)]
    public void LivesComeBackEveryHalfHourUpToTheMaximum(int lives, int minutesAgo, int expected)
    {
        GameRun run = OnMap(1);
        Player().Lives = lives;
        // Moves the last reward time into the past instead of waiting; the next three frames must
        // apply the refill and report it to the HUD.
        GameData.Instance.lastLifeRewaredDateTime = DateTime.UtcNow.AddMinutes(-minutesAgo);
        run.Do("frames 3");
        Assert.Equal(expected, Player().Lives);
        Assert.Contains("[MapHUD] updateLives(" + expected + ")", run.Text);
    }

    [Fact]
    public void GateOpensWithEnoughHammersAfterTheChallengeLevel()
    {
        GameRun run = OnMap(4);
        run.Do("click " + At("Gate1"), "frames 3");
        // Four completed levels bring the player to the first gate holding 0 of the 1 hammer it
        // needs.
        Assert.Contains("[PopUps] setReqNumOfHammers(0, 1)", run.Text);
        Assert.Contains("[PopUps] displayMenu(6)", run.Text);
        // Short of hammers the gate stays; earning them offers the challenge level, level 4.
        run.Do("sf PopUps OnHammersCompleteBtnClicked 0", "frames 3");
        // Pressing the complete button without enough hammers leaves zone 1 locked.
        Assert.False(GameData.Instance.mapZoneUnlocked[1]);
        Assert.True(GameObject.Find("LevelButton4").GetComponent<MapButton>().Challenge);
        run.Do("sf PopUps OnEarnLorvalorItemsBtnClicked 0", "frames 3");
        Assert.Contains("[PopUps] displayMenu(8)", run.Text);
        run.Do("sf PopUps OnPlayLevelBtnClicked 0", "frames 3");
        Assert.True(GameData.Instance.GetLevelInfo().IsSelectedLevelAChallenge());
        Assert.Contains("[LevelWindows] displayMenu(0, 2, false)", run.Text);
        run.Do("sf PopUps CloseMenu 0", "sf LevelWindows CloseLevelMenu 0", "frames 20");

        // Winning the challenge earns the hammer; the gate then opens and the next zone with it.
        GameData.Instance.ChallengeLevelCleared();
        // Clears the challenge and grants the hammer directly instead of playing the level;
        // opening the gate then spends the hammer, so the count returns to 0.
        GameData.Instance.EarnHammer();
        run.Do("frames 3", "click " + At("Gate1"), "frames 3", "sf PopUps OnHammersCompleteBtnClicked 0", "frames 3");
        Assert.True(GameData.Instance.mapZoneUnlocked[1]);
        Assert.Null(GameObject.Find("Gate1"));
        Assert.Equal(0, Player().numHammers);
        Assert.Contains("[PopUps] displayMenu(11)", run.Text);
        Assert.Equal(SpriteButton.EButtonState.Up, GameObject.Find("LevelButton5").GetComponent<MapButton>().State);
        // Its Next button opens the new zone's first level, and the popup goes.
        run.Do("sf PopUps OnNextBtnClicked 0", "frames 3");
        // Index 4 is level 5, the first level behind the gate just opened.
        Assert.Equal(4, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex());
        Assert.True(run.Text.LastIndexOf("[PopUps] hideMenuFromUnity()") > run.Text.LastIndexOf("[LevelWindows] displayMenu(0, 0"));

        // With every gate open, a hammer won or gifted by customer service is let go and the gift leaves the inbox.
        GameData.Instance.EarnHammer();
        SocialFriend service = new SocialFriend("Customer", "Service", "CS_1", "", "", "", SocialServiceType.SocialServiceType_Facebook);
        GameData.Instance.GetSocialManager().debugPushSocialInteraction(new SocialInteraction("cs1", service, (int)LorvalorSocialManager.LorvalorInteractionTypes.GiveItem, "cs1,0,1", "1.1.2", 0));
        run.Do("sf PopUps CloseMenu 0", "sf LevelWindows CloseLevelMenu 0", "frames 20", "sf PopUps HandleMessage 0");
        Assert.Equal(0, GameData.Instance.GetMessageCenterData().getMessageCount());
        Assert.Equal(0, Player().numHammers);
    }

    [Fact]
    public void AvatarBackFromALevelWalksToTheNextFacingIt()
    {
        GameRun run = Player(1);
        GameData.Instance.lastLevelPlayed = 0;
        EngineHost.LoadScene("WorldMap");
        run.Do("frames 10");
        // Level 2 lies to the right of level 1: she turns right (x scale flipped) on the way.
        Assert.True(GameObject.Find("Avatar").transform.localScale.x < 0);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(10, false)]
    public void GateBoughtWithPremiumOrShutWhenShort(int spent, bool opens)
    {
        GameRun run = OnMap(4);
        // The assertions below imply a starting balance of 20 and a gate price of 15: spending 0
        // leaves 20, the gate opens and 5 remain; spending 10 leaves 10, which is short, so the
        // gate stays, the balance stays 10 and popup 0 shows instead of 11.
        Player().SpendPremiumCurrency(spent, 0, "test", AnalyticsItemTypeData.Type.consumable, 1, GameAnalytics.PurchaseLocation.Map);
        run.Do("click " + At("Gate1"), "frames 3", "sf PopUps OnLevelGateBuyBtnClicked 0", "frames 3");
        Assert.Contains("[PopUps] setIAPDetails(\"Hammer\", \"Unlock Gate\"", run.Text);
        run.Do("sf PopUps OnBuyIAPBtnClicked 0", "frames 3");
        Assert.Equal(opens, GameData.Instance.mapZoneUnlocked[1]);
        Assert.Equal(opens, GameData.Instance.mapZoneUnlockedViaIAP[1]);
        Assert.Equal(opens, GameObject.Find("Gate1") == null);
        Assert.Equal(opens ? 5 : 10, Player().TotalPremiumCurrency);
        Assert.Contains(opens ? "[PopUps] displayMenu(11)" : "[PopUps] displayMenu(0)", run.Text);
    }

    [Fact]
    public void ChallengeLevelComesRoundOnItsTimer()
    {
        // A first zone whose gate needs two hammers, from challenge levels 4 and 3.
        var data = new MemoryStream();
        var w = new BinaryWriter(data);
        w.Write((short)2);
        w.Write(1); w.Write((short)2); w.Write((short)2); w.Write((short)4); w.Write((short)3);
        w.Write(5); w.Write((short)0); w.Write((short)0);
        // Rewinds the stream so MapZoneData.load reads from the first value written above instead
        // of from the end.
        data.Position = 0;
        GameRun run = Player(4);
        // The replacement zone data is loaded after Player(4) has started the program and before
        // the map scene loads, so the scene builds its gate from it.
        MapZoneData.load(new BinaryReader(data));
        try
        {
            GameData.Instance.ChallengeLevelCleared();
            GameData.Instance.EarnHammer();
            EngineHost.LoadScene("WorldMap");
            run.Do("frames 30");
            run.Do("click " + At("Gate1"), "frames 3", "sf PopUps OnEarnLorvalorItemsBtnClicked 0", "frames 3");
            Assert.Contains("[PopUps] setHammerTimerDetails(\"timeToNextPlay\", 86", run.Text);
            Assert.Contains("[PopUps] displayMenu(9)", run.Text);
            Assert.False(GameObject.Find("LevelButton3").GetComponent<MapButton>().Challenge);

            // Setting the delay to 0 lets the timer run out on the next frames, after which level
            // 3 is marked as the challenge level.
            GameData.Instance.delayToNextChallenge = 0;
            run.Do("frames 3");
            Assert.True(GameObject.Find("LevelButton3").GetComponent<MapButton>().Challenge);
        }
        finally
        {
            // Runs the parameterless load even when an assertion throws, so the zone data from the
            // stream above does not stay loaded after this test.
            MapZoneData.load();
        }
    }

    [Fact]
    public void MapShopListsItsCurrencyFirstAndAPurchaseShortOfStarsComesBackAfterTheShop()
    {
        GameRun run = OnMap(1);
        ScaleformUI ui = GameData.Instance.GetComponent<ScaleformUI>();
        run.Do("sf MapHUD BerryButtonClicked 0", "frames 3");
        // Only the text after the latest refreshDLC entry is searched, so the order check applies
        // to the listing this click produced.
        string shop = run.Text.Substring(run.Text.LastIndexOf("[PopUps] refreshDLC()"));
        Assert.True(shop.IndexOf("\"10 Stars\"") < shop.IndexOf("\"500 Coins\""), "premium first");
        run.Do("sf PopUps CloseMenu 0", "wait 1");

        // Short of stars for lives: the star shop opens; stars bought there (paid by the test) buy the lives on return.
        Player().SpendPremiumCurrency(15, 0, "test", AnalyticsItemTypeData.Type.consumable, 1, GameAnalytics.PurchaseLocation.Map);
        Player().Lives = 0;
        run.Do("sf MapHUD SetLifeButtonClicked 0", "frames 3", "sf PopUps OnGetMoreLivesBtnClicked 0", "frames 3", "sf PopUps OnBuyIAPBtnClicked 0", "frames 3");
        Assert.True(ui.IsPopupActive(PopUps.Popup.CurrencyShop));
        // Marks the product as paid before BuyCurrency so the purchase completes; it adds 10,
        // bringing the balance from 5 to 15.
        AndroidPlugin.PaidProducts.Add("stars_1");
        run.Do("sf PopUps BuyCurrency 0", "wait 1.2", "sf PopUps OnScreenMessageClicked 0", "sf PopUps CloseMenu 0", "frames 3");
        Assert.Equal(15, Player().TotalPremiumCurrency);
        Assert.True(ui.IsPopupActive(PopUps.Popup.PurchaseWindow));
        run.Do("sf PopUps OnBuyIAPBtnClicked 0", "frames 3");
        Assert.Equal(5, Player().Lives);
        // Back in the purchase window the lives are bought with the new stars: 15 minus 9 leaves
        // 6, and the return flag is cleared.
        Assert.Equal(6, Player().TotalPremiumCurrency);
        Assert.False(ui.ShouldReturnToPurchaseWindow);
    }
}
