/*
 * Drives the game through the GameRun harness, which takes text commands ("sf Class Method arg",
 * "frames", "wait", "pause"), and checks its logged text, the GameData state and the requests
 * recorded in GameServers.Requests. A temporary file named through GAME_SERVER_STATE holds the
 * social server's state. Tests seed it with "score" and "gift" lines before a device signs in.
 * Device writes the account list before the app starts, and SignedIn then clears the launch popups
 * and signs in. GAME_SERVERS_SILENT names an endpoint whose requests go unanswered.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Social and save sync: sign-in, leaderboards, gifts, the message center, the server copy of a save.</summary>
public class SocialTests : IDisposable
{
    /// <summary>
    /// Each entry is an id, a first name and a last name. The tests expect the server id to be
    /// "FB_" plus the number, and friends' leaderboard names to be the first name plus an initial,
    /// as in "Ava S".
    /// </summary>
    const string Sam = "100000000000001 Sam Player", Ava = "100000000000011 Ava Stone", Ben = "100000000000012 Ben Rivers";
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own server file under a fresh
    /// GUID.
    /// </summary>
    readonly string server = Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N"));

    /// <summary>The social server that the runs of a test share: a file of its own.</summary>
    public SocialTests() { Environment.SetEnvironmentVariable("GAME_SERVER_STATE", server); }
    /// <summary>
    /// Both variables are cleared so that a silenced endpoint cannot leak into the next test.
    /// File.Delete does not throw when a test never created the file.
    /// </summary>
    public void Dispose() { Environment.SetEnvironmentVariable("GAME_SERVER_STATE", null); Environment.SetEnvironmentVariable("GAME_SERVERS_SILENT", null); File.Delete(server); }

    /// <summary>A device whose sign-in account is the first person given, with the others as friends.</summary>
    static GameRun Device(params string[] account)
    {
        var run = new GameRun();
        // File.WriteAllLines does not create folders, so the saves folder must exist first.
        Directory.CreateDirectory(run.Saves);
        // The first line is the signed-in account and the rest are friends; the file has to be in
        // place before Start.
        File.WriteAllLines(Path.Combine(run.Saves, "facebook.txt"), account);
        return run.Start();
    }

    /// <summary>
    /// The same command toggles the session: it signs in when signed out and signs out when signed
    /// in (see the sign-out test).
    /// </summary>
    const string SignIn = "sf PopUps LaunchFacebook 0";
    static readonly string[] Launch = { "sf Loading HideSplashScreen 0", "sf PopUps ShowDeviceCompatibilityMessage 0" };

    /// <summary>A device signed in from the settings popup once the splash and the purchase notice are gone.</summary>
    static GameRun SignedIn(params string[] account)
    {
        var run = Device(account);
        run.Do(Launch);
        // Ten frames give the sign-in time to finish before the caller checks anything.
        run.Do(SignIn, "frames 10");
        return run;
    }

    /// <summary>
    /// Server scores of 4200, 1500 and 1000 rank Ava 1, Ben 2 and "me" 3. Friends' rows carry true,
    /// and the player's own row carries false.
    /// </summary>
    [Fact]
    public void FriendsRowsShowAGiftedLifeReachesTheFriendsInboxAndASecondGiftIsRefused()
    {
        // Score lines are "score level id value"; server level 1 is level index 0 in LevelInfo, as
        // the next tests show.
        File.WriteAllLines(server, new[] { "score 1 FB_100000000000001 1000", "score 1 FB_100000000000011 4200", "score 1 FB_100000000000012 1500" });
        var sam = SignedIn(Sam, Ava, Ben);
        sam.Do("sf PopUps OnNextBtnClicked 0", "sf LevelWindows GetFriendHighScores 1", "wait 3");
        Assert.Contains("addHighScore(\"Ava S\", 1, 4200, true, \"\", \"FB_100000000000011\")", sam.Text);
        Assert.Contains("addHighScore(\"Ben R\", 2, 1500, true", sam.Text);
        Assert.Contains("addHighScore(\"me\", 3, 1000, false", sam.Text);
        // Two sends to Ava a few frames apart must produce only one givegift request, because the
        // second falls under the daily limit.
        sam.Do("sf LevelWindows SendLives FB_100000000000011", "frames 5", "sf LevelWindows SendLives FB_100000000000011", "frames 5");
        Assert.Single(GameServers.Requests, r => r.Contains("/givegift.php"));
        sam.Do("sf PopUps LaunchFacebook 0");
        Assert.Contains("[Facebook] signed out", sam.Text);
        // A server line the app cannot read does not hold up the gift after it.
        File.WriteAllText(server, "gift FB_100000000000011 1 7,1:x:FB_100000000000001:Sam:Player:0:1.1.2:h:123:\n" + File.ReadAllText(server));

        // Ava's device signs in with Sam as a friend. The gift line just written first has a field
        // the app cannot read, and Sam's real gift follows it.
        var ava = SignedIn(Ava, Sam);
        // The chained assignment sets lives to 3 and keeps that 3 for the check after the gift is
        // handled.
        int lives = GameData.Instance.GetPlayerData().Lives = 3;
        // The 31-second wait gives the app time to fetch the gift and add it to the message
        // center.
        ava.Do("wait 31");
        Assert.Contains("addMessageEntry(\"messageCenterGiveLifeTitle\", \"messageCenterGiveLifeBody Sam Player\"", ava.Text);
        ava.Do("sf PopUps HandleMessage 0");
        // Handling the one message adds a life (3 becomes 4) and removes the message.
        Assert.Equal(lives + 1, GameData.Instance.GetPlayerData().Lives);
        Assert.Equal(0, GameData.Instance.GetMessageCenterData().getMessageCount());
    }

    [Fact]
    public void KeepingTheOwnScoreFromTheLeaderboardDoesNotUploadItAgain()
    {
        // Only the player's own score exists on the server, so reading the leaderboard should copy
        // 3000 into level index 0 without writing it back.
        File.WriteAllLines(server, new[] { "score 1 FB_100000000000001 3000" });
        var sam = SignedIn(Sam, Ava);
        sam.Do("sf PopUps OnNextBtnClicked 0", "sf LevelWindows GetFriendHighScores 1", "wait 5");
        Assert.Equal(3000, GameData.Instance.GetLevelInfo().GetLevelHighscore(0));
        Assert.Single(GameServers.Requests, r => r.Contains("/getleaderboard.php"));
        Assert.DoesNotContain(GameServers.Requests, r => r.Contains("/saveleaderboard.php"));
    }

    [Fact]
    public void ASignInLastsToTheNextStartAndASignOutToo()
    {
        File.WriteAllLines(server, new[] { "score 1 FB_100000000000011 4200" });
        var sam = SignedIn(Sam, Ava);
        sam.Restart();
        sam.Do(Launch);
        sam.Do("sf PopUps OnNextBtnClicked 0", "sf LevelWindows GetFriendHighScores 1", "wait 3");
        // While signed in, the gift poll carries the player's id in id1; after the sign-out below,
        // id1 is empty.
        Assert.Contains(GameServers.Requests, r => r.Contains("/getgifts.php") && r.Contains("&id1=FB_100000000000001&"));
        Assert.Contains("addHighScore(\"Ava S\", 1, 4200", sam.Text);

        sam.Do(SignIn);   // signs out
        sam.Restart();
        sam.Do(Launch);
        sam.Do("frames 10");
        Assert.False(GameData.Instance.GetSocialManager().isLoggedIn());
        Assert.Contains(GameServers.Requests, r => r.Contains("/getgifts.php") && r.Contains("&id1=&"));
    }

    /// <summary>Delivers an interaction from Ava as the gift server's polling does.</summary>
    static void Receive(LorvalorSocialManager.LorvalorInteractionTypes type, string data)
    {
        // The interaction id is data plus the enum's name, as in "7,2GiveLife". Two calls with the
        // same data and type therefore share an id.
        SocialFriend ava = new SocialFriend("Ava", "Stone", "FB_100000000000011", "", "", "", SocialServiceType.SocialServiceType_Facebook);
        GameData.Instance.GetSocialManager().debugPushSocialInteraction(new SocialInteraction(data + type, ava, (int)type, data, "1.1.2", 0));
        // Two frames let the social manager move the pushed interaction into the message center
        // before the caller asserts.
        UnityEngine.EngineHost.RunFrames(2);
    }

    [Fact]
    public void AcceptAllGrantsEachGiftAndAnswersRequestsAndDuplicatesOrBadGiftsAreDropped()
    {
        var run = SignedIn(Sam, Ava);
        GameData data = GameData.Instance;
        PlayerData player = data.GetPlayerData();
        // Lives start at 1, and the other totals are read now so that later checks can add only
        // what the gifts give.
        int lives = player.Lives = 1, coins = player.TotalCoins, premium = player.TotalPremiumCurrency, boosters = data.Boosters[1].boosterCount;
        // Of the eleven interactions below, three are dropped: the second life request, booster 0
        // and currency type 2. That leaves 8 messages.
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveLife, "7,2");
        // For currency, "type,amount": type 0 adds 150 coins, and "1,7" adds 7 premium currency.
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveCurrency, "0,150");
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveCurrency, "1,7");
        // Booster id 2 maps to Boosters[1], so "2,4" adds 4 there, and booster id 0 has no slot.
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveBooster, "2,4");
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveClothing, "3");
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.RequestLife, "8");
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.RequestItem, "10,0");
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveItem, "11,0");
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.RequestLife, "9");     // a second request from Ava
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveBooster, "0,4");   // boosters count from 1
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveCurrency, "2,5");  // coins 0, premium 1
        Assert.Equal(8, data.GetMessageCenterData().getMessageCount());
        Assert.Contains("messageCenterGiveMultipleLivesBody Ava Stone 2", run.Text);

        // Accept All grants every gift, answers both of Ava's requests and empties the message
        // center.
        run.Do("sf PopUps HandleAllMessages 0");
        Assert.Equal(0, data.GetMessageCenterData().getMessageCount());
        Assert.Equal(lives + 2, player.Lives);
        Assert.Equal(coins + 150, player.TotalCoins);
        Assert.Equal(premium + 7, player.TotalPremiumCurrency);
        Assert.Equal(boosters + 4, data.Boosters[1].boosterCount);
        Assert.True(data.GetGalsafenData().Purchased[3]);
        // Ava's requests are answered: a life, and an item for her episode with the save.
        Assert.Contains(GameServers.Requests, r => r.Contains("/givegift.php") && r.Contains("userid=FB_100000000000011&data=1,1:2:"));
        Assert.Contains(GameServers.Requests, r => r.Contains("/savegivestate.php") && r.Contains("userid=FB_100000000000011&data=2,0:3:"));

        // Ava already gave an item in episode 0, so a second item in that episode never reaches
        // the message center.
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveItem, "12,0");   // one item from a friend an episode
        Assert.Equal(0, data.GetMessageCenterData().getMessageCount());
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveLife, "7,1");
        // A message removed without being handled grants nothing, so lives stay at the starting
        // value plus 2.
        run.Do("sf PopUps RemoveMessage 0");
        Assert.Equal(0, data.GetMessageCenterData().getMessageCount());
        Assert.Equal(lives + 2, player.Lives);

        // Ava was given a life today: her next request is dropped by Accept All, and the gift after it is still taken.
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.RequestLife, "13");
        // The later 50 coins bring the total to the starting value plus 200 (150 + 50), which
        // shows Accept All went on past the dropped request.
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.GiveCurrency, "0,50");
        run.Do("sf PopUps HandleAllMessages 0");
        Assert.Equal(0, data.GetMessageCenterData().getMessageCount());
        Assert.Equal(coins + 200, player.TotalCoins);
    }

    [Fact]
    public void AnItemAskedForWhileTheSignInSyncIsPendingIsStillGiven()
    {
        // The sign-in game-state fetch gets no answer, so the sync stays pending while the item
        // request is answered.
        Environment.SetEnvironmentVariable("GAME_SERVERS_SILENT", "getgamestate.php");
        var run = SignedIn(Sam, Ava);
        Receive(LorvalorSocialManager.LorvalorInteractionTypes.RequestItem, "10,0");
        run.Do("sf PopUps HandleAllMessages 0");
        Assert.Contains(GameServers.Requests, r => r.Contains("/savegivestate.php") && r.Contains("userid=FB_100000000000011&data=1,0:3:"));
    }

    [Fact]
    public void GiftsToAFriendAreOneADayAndItemsFromAFriendOneAnEpisode()
    {
        // A started run with no sign-in is enough to test SocialData's limits directly.
        new GameRun().Start();
        SocialData social = GameData.Instance.GetSocialData();
        SocialFriend ava = new SocialFriend("Ava", "Stone", "FB_11", "", "", "", SocialServiceType.SocialServiceType_Facebook);
        SocialFriend ben = new SocialFriend("Ben", "Rivers", "FB_12", "", "", "", SocialServiceType.SocialServiceType_Facebook);
        Assert.True(social.GiftLifeToFriend(ava));
        Assert.False(social.CanGiftLifeToFriend(ava));
        Assert.False(social.GiftLifeToFriend(ava));
        Assert.True(social.CanGiftLifeToFriend(ben));
        // Life gifts and item gifts keep separate limits, so gifting Ava a life does not block
        // gifting her an item.
        Assert.True(social.CanGiftItemToFriend(ava));        // lives and items count apart
        Assert.True(social.GiftItemToFriend(ava));
        Assert.False(social.GiftItemToFriend(ava));
        // Items received are limited per friend and per episode: a second item from Ava in episode
        // 2 is refused, but episode 3 is still open.
        Assert.True(social.ReceiveItemFromFriend(ava, 2));
        Assert.False(social.CanReceiveItemFromFriend(ava, 2));
        Assert.True(social.ReceiveItemFromFriend(ava, 3));

        // A gift made yesterday no longer counts; the limits come back with a save.
        long yesterday = (long)(DateTime.UtcNow.Date.AddDays(-1) - new DateTime(1970, 1, 1)).TotalSeconds;
        // "ik" is the last interaction key. "lt" holds life-gift times in Unix seconds, and a time
        // from yesterday no longer blocks. "ie" records an item from Ava in episode 3, which does
        // block.
        social.Load(new JSONObject("{\"ik\":\"5\",\"lt\":[{\"i\":\"FB_11\",\"t\":" + yesterday + "}],\"it\":[],\"ie\":[{\"i\":\"FB_11\",\"t\":3}]}"));
        Assert.True(social.CanGiftLifeToFriend(ava));
        Assert.False(social.CanReceiveItemFromFriend(ava, 3));
        // A Save and Load round trip keeps the key and the limits, so the gift from yesterday
        // still allows a new life gift.
        social.Load(social.Save());
        Assert.Equal("5", social.GetLastSocialInteractionKey());
        Assert.True(social.GiftLifeToFriend(ava));
    }

    [Fact]
    public void SigningInOnASecondDeviceMergesTheServerCopyAndUploadsTheMerge()
    {
        var first = Device(Sam);
        LevelInfo levels = GameData.Instance.GetLevelInfo();
        // Progress is made on the first device before sign-in, so it is uploaded as the server
        // copy.
        levels.SetLevelHighscore(0, 2500, false);
        levels.SetLevelState(0, LevelInfo.LevelState.Complete);
        GameData.Instance.GetPlayerData().highestMapTutorialSeen = 4;
        GameData.Instance.GetBoosterInfo().BoosterList[2].isLocked = false;
        first.Do(Launch);
        // Pausing ends the session and uploads the save. The completed level index 0 is sent as
        // l=1.
        first.Do(SignIn, "frames 5", "pause on");   // the completed level's score, then the save at the session's end, upload
        Assert.Contains(GameServers.Requests, r => r.Contains("/saveleaderboard.php?v=1&l=1&s=2500&id1=FB_100000000000001"));

        var second = Device(Sam);
        levels = GameData.Instance.GetLevelInfo();
        levels.SetLevelHighscore(1, 900, false);
        // The second device starts from its own fresh save, without the first device's unlocked
        // booster.
        Assert.True(GameData.Instance.GetBoosterInfo().BoosterList[2].isLocked);
        second.Do(Launch);
        second.Do(SignIn, "frames 10");
        // After the merge, both the server score for level 0 and the local 900 for level 1 are
        // kept.
        Assert.Equal(2500, levels.GetLevelHighscore(0));
        Assert.Equal(900, levels.GetLevelHighscore(1));
        Assert.Equal(LevelInfo.LevelState.Complete, levels.GetLevelState(0));
        Assert.Equal(4, GameData.Instance.GetPlayerData().highestMapTutorialSeen);
        Assert.False(GameData.Instance.GetBoosterInfo().BoosterList[2].isLocked);
        // An upload the server never answers times out, and the next pause uploads again.
        Environment.SetEnvironmentVariable("GAME_SERVERS_SILENT", "savegamestate.php");
        // The upload at this pause is silenced, and the 25-second wait lets it time out.
        second.Do("pause on", "pause off", "wait 25");
        Environment.SetEnvironmentVariable("GAME_SERVERS_SILENT", null);
        second.Do("pause on");
        Assert.Equal(2, GameServers.Requests.Count(r => r.Contains("/savegamestate.php")));
    }

    [Fact]
    public void ADamagedSaveFallsBackToItsBackup()
    {
        var run = new GameRun().Start();
        // Dismissing the compatibility notice lets the session start normally before the hammers
        // are set.
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0");
        GameData.Instance.GetPlayerData().numHammers = 3;
        run.Restart();
        run.Restart();   // save.dat holds the second session, its backup the first, both with the hammers
        byte[] save = File.ReadAllBytes(Path.Combine(run.Saves, "save.dat"));
        // Flipping every bit of one byte damages save.dat, so loading has to use the backup.
        save[40] ^= 0xFF;
        File.WriteAllBytes(Path.Combine(run.Saves, "save.dat"), save);
        // Start, not Restart, so nothing is saved over the damaged file first.
        run.Start();     // the app was stopped without a save
        Assert.Equal(3, GameData.Instance.GetPlayerData().numHammers);
        // Both the hammers and the session count come from the backup copy.
        Assert.Equal(2, GameData.Instance.GetPlayerData().numSessions);
    }
}
