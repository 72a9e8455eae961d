/*
 * Checks server time, lives, challenge timers, gift limits, analytics events and remote values by
 * setting the environment variables the run reads: clock offset, failing or silent hosts, a store
 * version, a remote values file and Swrve being down. Most time checks are started with "pause on"
 * then "pause off", since coming back from the background fetches the server time and remote
 * values again. xUnit makes a new instance for each test and calls Dispose after it, which clears
 * every variable in Settings, restores the server manifest and deletes this instance's remote
 * values file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Server time and analytics, through the server, plug-in and Swrve stand-ins and
/// the run settings they read.</summary>
public class ServerTimeAnalyticsTests : IDisposable
{
    /// <summary>
    /// Every variable any test sets is listed, so Dispose clears them all even after a failure.
    /// </summary>
    static readonly string[] Settings = { "GAME_SERVER_CLOCK", "GAME_SERVERS_FAIL", "GAME_SERVERS_SILENT", "GAME_STORE_VERSION", "SWRVE_RESOURCES", "SWRVE_DOWN" };
    /// <summary>
    /// Each instance, and so each test, gets its own remote values file.
    /// </summary>
    readonly string resources = Path.Combine(Path.GetTempPath(), "swrve-" + Guid.NewGuid().ToString("N") + ".json");

    static void Set(string name, string value) { Environment.SetEnvironmentVariable(name, value); }

    /// <summary>
    /// The manifest is captured when the class loads, before any test changes it, so Dispose can
    /// restore it.
    /// </summary>
    static readonly string Manifest = GameServers.Manifest;

    public void Dispose()
    {
        GameServers.Manifest = Manifest;
        foreach (string name in Settings) Set(name, null);
        // File.Delete does not throw when the file was never written.
        File.Delete(resources);
    }

    /// <summary>Remote values for the run, as the Swrve stand-in reads them.</summary>
    void Remote(string json)
    {
        // The file is written before the variable names it. Callers do this before the start or
        // foreground that reads it.
        File.WriteAllText(resources, json);
        Set("SWRVE_RESOURCES", resources);
    }

    static MirerelAnalytics.ServerTimeRetrieveState TimeState => GameData.Instance.androidRetrieveState;

    [Fact]
    public void ServerClockReachesTheLifeTimerAndAFailedRequestLeavesIt()
    {
        // A level started charges a life, and the level start saves it.
        var run = new GameRun().Start("MatchThree");
        run.Do("frames 30");
        Set("GAME_SERVER_CLOCK", "600");
        run.Restart().Do("frames 5");
        // Lives are 5 less the one charged.
        Assert.Equal(4, GameData.Instance.GetPlayerData().Lives);
        Assert.Contains("Local / server timestamp difference: -600", run.Text);
        Assert.Equal(20, GameData.Instance.GetMinutesToNextLife());

        // A failed request, and one that times out, on coming back from the background.
        Set("GAME_SERVER_CLOCK", "7200");
        // FAIL makes the timestamp request fail at once, and SILENT leaves it unanswered. After 19
        // seconds only the failed one reads Complete_Fail, and two seconds later the unanswered
        // one has also given up. Neither changes the life timer.
        foreach (string setting in new[] { "GAME_SERVERS_FAIL", "GAME_SERVERS_SILENT" })
        {
            Set(setting, "gettimestamp.php");
            run.Do("pause on", "pause off", "wait 19");
            Assert.Equal(setting == "GAME_SERVERS_FAIL", TimeState == MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail);
            run.Do("wait 2");
            Assert.Equal(MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail, TimeState);
            Assert.Equal(20, GameData.Instance.GetMinutesToNextLife());
            // Clearing the setting lets the next loop pass and the next foreground reach the
            // server again.
            Set(setting, null);
        }

        // Two hours ahead on the next foreground: four lives have come back, so the count is full.
        run.Do("pause on", "pause off", "frames 5");
        // With the server two hours ahead, the lives are full at five.
        Assert.Equal(5, GameData.Instance.GetPlayerData().Lives);
    }

    [Fact]
    public void ChallengeTimerRunsOnServerTime()
    {
        // The shipped second zone asks for no hammers, so its challenge levels never come round; Swrve asks three.
        Remote("{\"data.MapZoneData\":{\"itemsRequired[1]\":\"3\",\"challengeLevels[1]\":\"5,6,7\"}}");
        var run = new GameRun().Start();
        run.Do("frames 5");
        GameData.Instance.GetLevelInfo().SetSelectLevel(3);
        GameData.Instance.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        GameData.Instance.ChallengeLevelCleared();
        // Clearing a challenge starts a timer of about a day, 86400 seconds, allowing up to ten
        // seconds of drift.
        Assert.InRange(GameData.Instance.GetTimeToNextChallenge(), 86390, 86400);
        Assert.Equal(-1, GameData.Instance.CurrentChallengeLevel);

        Set("GAME_SERVER_CLOCK", "7200");
        run.Do("pause on", "pause off", "frames 5");
        // With the server 7200 seconds ahead, the timer drops to 86400 - 7200 = 79200.
        Assert.InRange(GameData.Instance.GetTimeToNextChallenge(), 79190, 79200);
        Set("GAME_SERVER_CLOCK", "86400");
        run.Do("pause on", "pause off", "frames 5");
        // A full day ahead, the timer has run out and the zone's first challenge level, less one,
        // becomes current.
        Assert.Equal(MapZoneData.getData(0).challengeLevels[0] - 1, GameData.Instance.CurrentChallengeLevel);
    }

    [Fact]
    public void DailyGiftLimitFollowsTheServersDay()
    {
        var run = new GameRun().Start();
        run.Do("frames 5");
        var friend = new SocialFriend("A", "B", "friend-1", "u1", "", "", SocialServiceType.SocialServiceType_Facebook);
        SocialData social = GameData.Instance.GetSocialData();
        Assert.True(social.GiftLifeToFriend(friend));
        // One gift per friend per day.
        Assert.False(social.CanGiftLifeToFriend(friend));

        // The server's clock an hour past the next midnight: a new day there, so the friend can be gifted again.
        DateTime now = DateTime.UtcNow;
        // This is the seconds until the next UTC midnight, plus an hour. At 22:30 UTC that is 5400
        // + 3600 = 9000.
        Set("GAME_SERVER_CLOCK", ((int)(now.Date.AddDays(1) - now).TotalSeconds + 3600).ToString());
        run.Do("pause on", "pause off", "frames 5");
        Assert.True(social.CanGiftLifeToFriend(friend));
        // Gifting an item is limited separately, and once per day as well.
        Assert.True(social.GiftItemToFriend(friend));
        Assert.False(social.CanGiftItemToFriend(friend));
    }

    [Fact]
    public void ServerUtilRecordersReachTheServersAndTheTimestampSetsTheOffset()
    {
        var run = new GameRun().Start();
        var util = new ServerUtil();
        // A frame runs, then the connection's Update handles any response that came in.
        Action pump = () => { run.Do("frames 1"); util.getUrlConnection().Update(); };

        // Recording a purchase sends the IAP request and, per the comment below, starts a server
        // time fetch, which has succeeded after one pump.
        util.RecordInAppPurchase(2, 60, 0, 3, 20, 100, 4.99, "USD", "receipt", 7, 0);
        Assert.Contains("/hoover/iap.php?a=kiwig&v=1.1.2&", GameServers.Requests.Last());
        Assert.Contains("&i0=2,3,20,12345678,142&r0=transactionid,mProductName,12345678,&h=0", GameServers.Requests.Last());
        pump();
        Assert.True(util.checkServerTimeRetrievalFinished());
        Assert.Equal(MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success, util.getServerTimeRetrieveState());

        // Only the IAP code asks for the time; the others are turned away without a request.
        int requests = GameServers.Requests.Count;
        // A session-start fetch and a special offer record send nothing.
        util.beginRetrieveServerTimestamp((int)ServerUtil.UploadType.SessionStart);
        util.RecordSpecialOfferPurchase(1, 10, 0, "pco", 3, 20, 100, 0.99, "USD", "r", 1, 0, 0, new MirerelAnalytics.Item(), null);
        Assert.Equal(requests, GameServers.Requests.Count);

        // With the server 300 seconds behind, the device offset reads about +300, allowing a
        // second of drift.
        Set("GAME_SERVER_CLOCK", "-300");
        util.beginRetrieveServerTimestamp((int)ServerUtil.UploadType.RecordIAP);
        Assert.Equal("http://server.example/hoover/gettimestamp.php?a=kiwig&v=" + SystemShell.GetAppId(), GameServers.Requests.Last());
        Assert.False(util.checkServerTimeRetrievalFinished());
        pump();
        Assert.InRange(util.getDeviceTimeOffsetFromServer(), 299, 301);
        Assert.Equal(MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Success, util.getServerTimeRetrieveState());

        // A failed fetch marks the state Fail, but the last good offset is kept.
        Set("GAME_SERVERS_FAIL", "server.example");
        util.beginRetrieveServerTimestamp((int)ServerUtil.UploadType.RecordIAP);
        pump();
        Assert.Equal(MirerelAnalytics.ServerTimeRetrieveState.ServerTimeRetrieveState_Complete_Fail, util.getServerTimeRetrieveState());
        Assert.InRange(util.getDeviceTimeOffsetFromServer(), 299, 301);
    }

    [Fact]
    public void AppUpdateCheckFindsANewerListedVersion()
    {
        var run = new GameRun().Start();
        // With no store version the check finds nothing newer, and with 1.2.0 it finds a newer
        // version.
        foreach (string listed in new[] { null, "1.2.0" })
        {
            Set("GAME_STORE_VERSION", listed);
            var options = new ServerOptions("http://puzzle.game.example/spa", RandomData.randomData, 100u, 30000L);
            options.beginCheckForAppUpdates();
            Assert.EndsWith("/lookup?id=" + SystemShell.GetAppId(), GameServers.Requests.Last());
            // Nothing in ServerOptions pumps its connection; a caller holding it would, once a frame.
            var connection = (UrlConnection)typeof(ServerOptions).GetField("versionCheckConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);
            run.Do("frames 1");
            connection.Update();
            Assert.Equal(listed != null, options.foundNewerVersion());
        }
    }

    [Fact]
    public void SessionWithALevelReachesThePluginAndSwrveWithTheUniversalProperties()
    {
        var run = new GameRun().Start();
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0", "frames 20");
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        EngineHost.LoadScene("MatchThree");
        // The level starts and the welcome is dismissed, then "pause on" ends the session so its
        // closing events are sent.
        run.Do("frames 60", "click 10 1270", "frames 30", "pause on");
        Assert.Contains(AndroidPlugin.AnalyticsEvents, e => e.StartsWith("SL {") && e.Contains(",Levels Played:1,"));
        Assert.Equal("[Swrve] session_end {}", SwrveSDK.Events.Last());
        // Each of these plug-in events carries the shared properties, Language and Num Friends.
        foreach (string code in new[] { "SB", "UIME", "LS", "T1" })
            Assert.Contains(AndroidPlugin.AnalyticsEvents, e => e.StartsWith(code + " {Language:English,") && e.Contains("Num Friends:0"));
        Assert.Equal("[Swrve] session_start {}", SwrveSDK.Events[0]);
        // Swrve gets the same events, with the properties as JSON strings.
        foreach (string name in new[] { "user", "event UI.MainMenu.Enter", "event Level.Level1.Start", "event Tutorial.Step_1" })
            Assert.Contains(SwrveSDK.Events, e => e.StartsWith("[Swrve] " + name + " {\"Language\":\"English\",") && e.Contains("\"Num Friends\":\"0\""));
        // The manifest sampled both senders in, and the plug-in was handed it.
        Assert.True(GameData.Instance.MixPanelSender && GameData.Instance.SwrveSender);
        Assert.Contains(AndroidPlugin.Calls, c => c.StartsWith("MixpanelManifest({\"r\":100"));
    }

    [Fact]
    public void ManifestIsCachedAndItsRatesDecideTheSenders()
    {
        // With r 0 and r_s 100, the MixPanel sender is off and the Swrve sender is on.
        GameServers.Manifest = "{\"r\":0,\"r_s\":100,\"e\":[\"SB\"]}";
        var run = new GameRun().Start();
        run.Do("frames 5");
        // The manifest is cached in the save folder exactly as received.
        Assert.Equal(GameServers.Manifest, File.ReadAllText(Path.Combine(run.Saves, "mixmanifest")));
        Assert.False(GameData.Instance.MixPanelSender);
        Assert.True(GameData.Instance.SwrveSender);
        Assert.DoesNotContain(AndroidPlugin.Calls, c => c.StartsWith("InitMixpanel"));

        // The next start sends the cached manifest's hash, gets OK back and keeps the saved senders.
        run.Restart().Do("frames 5");
        // The cached manifest's MD5 is sent, and the senders decided before are kept.
        Assert.Contains("ss.php?h=" + Md5Util.Md5(GameServers.Manifest) + "&", GameServers.Requests.First(r => r.Contains("ss.php")));
        Assert.False(GameData.Instance.MixPanelSender);
        Assert.True(GameData.Instance.SwrveSender);
    }

    [Fact]
    public void SwrveEventsQueueUntilTheSenderIsDecidedThenAreReplayedOrDropped()
    {
        // Swrve can't start and no manifest comes: the sender stays undecided, and events wait.
        Set("SWRVE_DOWN", "1");
        Set("GAME_SERVERS_FAIL", "ss.php");
        var run = new GameRun().Start();
        // Nothing is sent. After two seconds the stored events are cleared.
        Assert.Contains("Error initializing Swrve", run.Text);
        Assert.Empty(SwrveSDK.Events);
        run.Do("wait 2");
        Assert.Contains("Clearing Stored Swrve Events", run.Text);
        Assert.Empty(SwrveSDK.Events);

        // Again, but the sender is sampled in (without the setter's own decision) and Swrve can start.
        run = new GameRun().Start();
        // The run starts with Swrve still down, then it is allowed to start and the private field
        // is set without the setter.
        Set("SWRVE_DOWN", null);
        typeof(GameData).GetField("_SwrveSender", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameData.Instance, true);
        run.Do("wait 2");
        // Substring(8, …) strips the eight-character "[Swrve] " prefix up to " {", and the queued
        // events arrive in the order they were raised.
        Assert.Equal(new[] { "session_start", "user", "event UI.MainMenu.Enter" }, SwrveSDK.Events.Select(e => e.Substring(8, e.IndexOf(" {") - 8)).Take(3));
    }

    [Fact]
    public void RemoteValuesChangeTheGame()
    {
        // Level3's packed bytes, as Base64, are split into two parts at 100 characters and given
        // as Level1's remote parts.
        string level = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Program.FindResources(), "Levels", "Level3.bytes")));
        Remote("{\"iap.remove\":{\"list\":\"stars_1\"},\"data.Strings\":{\"play\":\"Begin\"},\"data.BoosterInfo\":{\"initialAmt[1]\":\"9\"},\"boosterShop\":{\"enabled\":\"0\"},"
            + "\"Level1\":{\"part0\":\"" + level.Substring(0, 100) + "\",\"part1\":\"" + level.Substring(100) + "\",\"part2\":\".\"}}");
        var run = new GameRun().Start();
        run.Do("frames 20");
        // The renamed play string is shown in upper case.
        Assert.Contains("[GameQuickNav] setText(\"options\", \"BEGIN\", \"moreGames\")", run.Text);
        Assert.Equal(9, BoosterInfo.getData(1).initialAmt);
        // Only the text after the last refreshDLC() is checked: one shop entry is gone and another
        // is still there.
        string shop = run.Text.Substring(run.Text.LastIndexOf("refreshDLC()"));
        Assert.DoesNotContain("\"10 Stars\"", shop);
        Assert.Contains("\"25 Stars\"", shop);

        // A returning player's map hides the booster shop button.
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        GameData.Instance.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        run.Do("sf Loading HideSplashScreen 0", "frames 40", "sf PopUps ShowDeviceCompatibilityMessage 0", "sf PopUps CloseMenu 0",
            "sf GameQuickNav OnPlayButtonClicked 0", "frames 40");
        Assert.Contains("[MapHUD] boosterShopBtn hidden", run.Text);

        // A level whose parts are set is played from them.
        EngineHost.LoadScene("MatchThree");
        run.Do("frames 30");
        Assert.Contains("Loaded A/B Test Level (Level1)", run.Text);
        LevelData played = new LevelData(), level1 = new LevelData(), level3 = new LevelData();
        // Passing true tries the remote parts first, so the played level has Level3's settings,
        // not the bundled Level1's.
        played.LoadLevel("Level1", true);
        level1.LoadLevel("Level1");
        level3.LoadLevel("Level3");
        Assert.Equal(level3.setting, played.setting);
        Assert.NotEqual(level1.setting, played.setting);

        // Values the run changes are fetched again on coming back from the background; the tables reload first.
        Remote("{\"data.BoosterInfo\":{\"initialAmt[1]\":\"4\"}}");
        run.Do("pause on", "pause off", "frames 5");
        Assert.Equal(4, BoosterInfo.getData(1).initialAmt);
        Assert.Equal("play", Strings.play);
    }
}
