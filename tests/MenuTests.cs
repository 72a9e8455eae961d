/*
 * Launches the game through GameRun and presses Scaleform callbacks with "sf Movie Method arg"
 * commands, then checks the output, GameData and the save folder. Launched brings a run past the
 * splash, the device notice and the first popup. The tests that check persistence call Restart,
 * which quits, waits for the save, clears the output and starts again on the same saves. The exit
 * test runs the host as a separate process, because the exit ends that process.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The launch, the main menu, the settings popup and the app's lifecycle.</summary>
public class MenuTests
{
    /// <summary>
    /// Dismisses the device compatibility notice. Per SaveTests, leaving the app saves only once
    /// this notice has been read.
    /// </summary>
    const string CloseNotice = "sf PopUps ShowDeviceCompatibilityMessage 0";

    static GameRun Launched()
    {
        var run = new GameRun().Start();
        run.Do("sf Loading HideSplashScreen 0", "frames 40", CloseNotice, "sf PopUps CloseMenu 0");
        return run;
    }

    [Fact]
    public void StartLoadsTheTablesAndCreatesTheMovies()
    {
        var run = new GameRun().Start();
        // Starting loads the English string table, the eight listed levels and the two map zones,
        // creates each named movie, and leaves the UI on the main menu.
        Assert.Equal("EN", Strings.__languageLoaded);
        Assert.Equal(8, LevelList.getDataCount());
        Assert.Equal(2, GameData.Instance.mapZoneUnlocked.Length);
        Assert.DoesNotContain("Error loading data", run.Text);
        foreach (string movie in new[] { "PopUps", "Loading", "GameQuickNav", "Tutorial" })
            Assert.NotNull(Scaleform.ScaleformRuntime.Find(movie));
        Assert.Equal(ScaleformUI.gameStates.MainMenu, GameData.Instance.GetComponent<ScaleformUI>().getScaleformState());
    }

    [Fact]
    public void PurchaseNoticeShowsOnceAndIsSaved()
    {
        var run = Launched();
        // The purchase notice shows on the first launch.
        Assert.Contains("[PopUps] displayMenu(25)", run.Text);
        // Restart clears the output, so the check below sees only the second start, and the
        // notice's shown flag must have been saved.
        run.Restart().Do("sf Loading HideSplashScreen 0", "frames 40");
        Assert.DoesNotContain("displayMenu(25)", run.Text);
    }

    [Fact]
    public void PlayTakesANewPlayerToTheFirstCinematicAndAReturningOneToTheMap()
    {
        var run = Launched();
        run.Do("sf GameQuickNav OnPlayButtonClicked 0", "frames 20");
        Assert.Equal("Cinematic01", Application.loadedLevelName);

        // A second Launched gets a fresh save folder, so only the completed level 1 makes this
        // player a returning one.
        run = Launched();
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        GameData.Instance.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        run.Do("sf GameQuickNav OnPlayButtonClicked 0", "frames 20");
        Assert.Equal("WorldMap", Application.loadedLevelName);
    }

    [Fact]
    public void NavPanelOpensAndSoundTogglesAreSavedAndTheAudioFollows()
    {
        var run = Launched();
        ScaleformUI ui = GameData.Instance.GetComponent<ScaleformUI>();
        run.Do("wait 1", "sf GameQuickNav OnQuickNavButton true");
        Assert.True(ui.IsQuickNavShowing());
        run.Do("sf GameQuickNav OnQuickNavButton false");
        Assert.False(ui.IsQuickNavShowing());
        // Turning both off disables every AudioSource on objects tagged Music or SoundFX.
        run.Do("sf GameQuickNav OnSFXClicked 0", "sf GameQuickNav OnMusicClicked 0", "frames 2");
        Assert.All(GameObject.FindGameObjectsWithTag("Music").Concat(GameObject.FindGameObjectsWithTag("SoundFX")),
            go => Assert.False(go.GetComponent<AudioSource>().enabled));
        // Restart quits, which saves, so the preferences must come back off.
        run.Restart();
        Assert.False(GameData.Instance.Prefs.IsSFXEnabled);
        Assert.False(GameData.Instance.Prefs.IsMusicEnabled);
    }

    [Fact]
    public void HiddenToggleCodeShowsTheSwrveUserId()
    {
        var run = Launched();
        // 0x2b: Music Music SFX Music SFX Music SFX SFX.
        foreach (char press in "MMSMSMSS")
            run.Do(press == 'S' ? "sf GameQuickNav OnSFXClicked 0" : "sf GameQuickNav OnMusicClicked 0");
        // After this press order, the about text shows the version and the Swrve user id.
        Assert.Contains("setVariableText(\"aboutBody 1.1.2 local-swrve-user", run.Text);
        run.Do("sf GameQuickNav OnSFXClicked 0");
        // One further press leaves exactly one such line in the output, so the id was not shown
        // again.
        Assert.Single(run.Text.Split('\n'), line => line.Contains("aboutBody 1.1.2 local-swrve-user"));
    }

    [Fact]
    public void DeleteProgressAsksFirst()
    {
        var run = Launched();
        // The same object after Cancel shows nothing was reset. OK replaces it with a new
        // PlayerData with no hammers, and a save file is written.
        PlayerData before = GameData.Instance.GetPlayerData();
        before.numHammers = 2;
        run.Do("sf GameQuickNav OnSettingsClicked 0", "sf PopUps DeleteGame 0", "frames 5", "sf PopUps OnCancelBtnClicked 0", "sf PopUps CloseMenu 0");
        Assert.Same(before, GameData.Instance.GetPlayerData());

        run.Do("wait 1", "sf PopUps DeleteGame 0", "frames 5", "sf PopUps OnOKBtnClicked 0", "sf PopUps CloseMenu 0");
        Assert.NotSame(before, GameData.Instance.GetPlayerData());
        Assert.Equal(0, GameData.Instance.GetPlayerData().numHammers);
        Assert.True(File.Exists(Path.Combine(run.Saves, "save.dat")));
    }

    [Fact]
    public void SettingsFacebookRestoreCopyLinksAndInvite()
    {
        var run = Launched();
        LorvalorSocialManager social = GameData.Instance.GetSocialManager();
        // This file in the save folder supplies the account that LaunchFacebook logs in with.
        File.WriteAllText(Path.Combine(run.Saves, "facebook.txt"), "100000000000001 Local Player");   // the run's account
        run.Do("sf GameQuickNav OnSettingsClicked 0", "sf PopUps LaunchFacebook 0");
        Assert.True(social.isLoggedIn(SocialServiceType.SocialServiceType_Facebook));
        Assert.Contains("[PopUps] setSocialLoginState(true)", run.Text);
        run.Do("sf PopUps InviteFriends 0");
        Assert.Contains("[Facebook] request \"facebookInviteTitle\"", run.Text);
        // A second LaunchFacebook logs out again.
        run.Do("sf PopUps LaunchFacebook 0");
        Assert.False(social.isLoggedIn(SocialServiceType.SocialServiceType_Facebook));

        run.Do("sf PopUps RestorePurchases 0", "frames 5");
        // Restore Purchases opens a waiting popup, which Escape and CloseMenu then close.
        Assert.Contains("[PopUps] setPopupDetails(12, \"pleaseWait\"", run.Text);
        run.Do("wait 1", "key Escape", "sf PopUps CloseMenu 0");
        Assert.False(GameData.Instance.GetComponent<ScaleformUI>().IsPopupActive());
        run.Do("wait 1", "sf PopUps CopySupportID 0", "frames 5");
        // The support ID copied to the clipboard is the device's unique identifier.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, EngineHost.Clipboard);
        run.Do("sf PopUps OnPrivacyBtnClicked 0", "sf PopUps OnTermsBtnClicked 0");
        Assert.Contains("[Application] OpenURL https://example.com/privacy", run.Text);
        Assert.Contains("[Application] OpenURL https://example.com/terms", run.Text);
    }

    [Fact]
    public void GoingToTheBackgroundSchedulesNotificationsAndSaves()
    {
        var run = Launched();
        // Going to the background schedules notifications, ends the session and writes the save,
        // and coming back counts one new session.
        run.Do("pause on");
        Assert.Contains("[Notifications] #2", run.Text);
        Assert.Contains("--- Session Ended ---", run.Text);
        Assert.True(File.Exists(Path.Combine(run.Saves, "save.dat")));
        int sessions = GameData.Instance.GetPlayerData().numSessions;
        run.Do("pause off");
        Assert.Equal(sessions + 1, GameData.Instance.GetPlayerData().numSessions);

        run.Do("sf GameQuickNav OnSettingsClicked 0", "sf PopUps DisableNotifications 0", "pause on");
        // The output is not cleared between the two pauses, so a single "#2" line means the second
        // pause scheduled nothing.
        Assert.Single(run.Text.Split('\n'), line => line.StartsWith("[Notifications] #2"));
    }

    [Fact]
    public void BackKeyOnTheMainMenuAsksToExitAndOkEndsTheProgram()
    {
        // The exit ends the process, so the program runs as its own process here.
        string host = typeof(Program).Assembly.Location;
        // GameRun is used here only for a fresh, unused save path. The host assembly runs under
        // dotnet with that path as --saves, and standard input and output are redirected.
        var start = new ProcessStartInfo("dotnet", "\"" + host + "\" --saves \"" + new GameRun().Saves + "\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(host) };
        using (Process process = Process.Start(start))
        {
            // All commands are written at once, and closing input marks their end.
            process.StandardInput.Write("sf Loading HideSplashScreen 0\nframes 40\n" + CloseNotice + "\nsf PopUps CloseMenu 0\nwait 1.5\nkey Escape\nframes 5\nsf PopUps OnOKBtnClicked 0\nframes 5\n");
            process.StandardInput.Close();
            // Reading all output before waiting stops a full output pipe from blocking the child.
            // The wait is capped at sixty seconds.
            string text = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.Contains("setPopupDetails(14, \"exitGameTitle\", \"exitGame\")", text);
            Assert.Contains("--- Session Ended ---", text);
            // The game ends its own process; at the end of the input the host would end with 0.
            Assert.NotEqual(0, process.ExitCode);
        }
    }
}
