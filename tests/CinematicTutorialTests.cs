using System.Linq;
using UnityEngine;
using Xunit;

public class CinematicTutorialTests
{
    const string Skip = "642 1203", Elsewhere = "360 640";

    /// <summary>"X Y" over board tile (x, y) of the 9x9 board as the board camera shows it.</summary>
    static string Tile(int x, int y) => (56 + 76 * x) + " " + (317 + 76 * y);

    static GameRun NewPlayerPlays()
    {
        var run = new GameRun().Start();
        run.Do("sf Loading HideSplashScreen 0", "sf PopUps ShowDeviceCompatibilityMessage 0", "sf PopUps CloseMenu 0",
            "sf GameQuickNav OnPlayButtonClicked 0", "frames 30");
        return run;
    }

    /// <summary>A new player skips the intro into level 1.</summary>
    static GameRun IntoLevelOne()
    {
        var run = NewPlayerPlays();
        run.Do("wait 2", "click " + Skip, "frames 2", "sf PopUps OnOKBtnClicked 0", "sf PopUps CloseMenu 0", "frames 30");
        return run;
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<TextMesh>().text.Replace("\n", " ");
    static bool Shows(string name) => GameObject.Find(name).renderer.enabled;
    static T Find<T>() where T : Object => (T)Object.FindObjectOfType(typeof(T));
    /// <summary>The tutorial's highlight copies of board tiles.</summary>
    static int Copies() => ((MatchThreeBlock[])Object.FindObjectsOfType(typeof(MatchThreeBlock))).Count(b => b.name == "Block(Clone)(Clone)");

    [Fact]
    public void NewPlayersIntroPlaysRowByRowThenLevelOne()
    {
        var run = NewPlayerPlays();
        Assert.Equal("Cinematic01", Application.loadedLevelName);
        // Row 0 fades in: a tap while it fades does nothing.
        run.Do("click " + Elsewhere, "frames 2");
        Assert.Equal("Valley", GameObject.FindGameObjectWithTag("Background").renderer.material.name);
        Assert.Equal(new Vector3(5.625f, 10, 1), GameObject.FindGameObjectWithTag("Background").transform.localScale);
        Assert.Equal("MenuMusic(Clone)", Find<CinematicManager>().GetComponent<MusicContainer>().source.name);
        Assert.StartsWith("Long ago, at the edge of a quiet valley", Text("TextObject Narration"));
        Assert.True(Shows("Sun") && Shows("MessageBubble2") && GameObject.Find("Mivilin") == null);

        run.Do("wait 2", "click " + Elsewhere, "frames 2");
        Assert.False(Shows("MessageBubble2") || Shows("TextObject Narration"));
        Assert.Equal("Hello! The valley needs help. Will you match tiles with me?", Text("TextObject Mivilin"));
        Assert.Equal("Walk", EngineHost.AnimatorState(GameObject.Find("Mivilin").GetComponent<Animator>()));
        Assert.StartsWith("Shine", EngineHost.AnimatorState(GameObject.Find("Sparkle").GetComponent<Animator>()));
        Assert.Equal("Idle Index=1", EngineHost.AnimatorState(GameObject.Find("Galsafen").GetComponent<Animator>()));

        run.Do("click " + Elsewhere, "frames 2");
        Assert.Equal("Of course! Let us begin.", Text("TextObject Galsafen"));
        Assert.Equal("GalsafenBubble", ((SpriteRenderer)GameObject.Find("MessageBubble").renderer).sprite.name);
        Assert.False(Shows("Sun"));
        Assert.True(GameObject.Find("Butterflies").animation.isPlaying);
        Assert.Equal("Talk Index=0", EngineHost.AnimatorState(GameObject.Find("Galsafen").GetComponent<Animator>()));

        // The last row's action plays the game.
        run.Do("click " + Elsewhere, "frames 30");
        Assert.Equal("MatchThree", Application.loadedLevelName);
        Assert.Contains("Cinematic ID:Cinematic01,Did Skip:No", run.Text);
        Assert.Contains("Loaded map Level1", run.Text);
    }

    [Fact]
    public void SkipAsksFirstThenJumpsToTheRowWithAnAction()
    {
        var run = NewPlayerPlays();
        run.Do("wait 2", "click " + Skip, "frames 2");
        Assert.Contains("[PopUps] displayMenu(" + (int)PopUps.Popup.ConfirmationDialog + ")", run.Text);
        // No keeps the cinematic on its row; a tap then still advances one row.
        run.Do("sf PopUps OnCancelBtnClicked 0", "sf PopUps CloseMenu 0", "frames 30");
        Assert.Equal("Cinematic01", Application.loadedLevelName);
        Assert.StartsWith("Long ago", Text("TextObject Narration"));
        run.Do("wait 1", "click " + Elsewhere, "frames 2");
        Assert.StartsWith("Hello!", Text("TextObject Mivilin"));

        run.Do("click " + Skip, "frames 2", "sf PopUps OnOKBtnClicked 0", "sf PopUps CloseMenu 0", "frames 30");
        Assert.Equal("MatchThree", Application.loadedLevelName);
        Assert.Contains("Cinematic ID:Cinematic01,Did Skip:Yes", run.Text);
        Assert.DoesNotContain("Of course!", run.Text);
    }

    [Fact]
    public void GameDataAttachesTheIntroOnTheWayInAndTheOutroAfterAWin()
    {
        var run = IntoLevelOne();
        GameData data = GameData.Instance;
        Assert.Equal("", data.isCinematicAttached("Level1", false));
        Assert.Equal("Cinematic02", data.isCinematicAttached("Level2", false));
        // The outro only after a won level, which leaves canTriggerCinematics set.
        Assert.Equal("", data.isCinematicAttached("Level2", true));

        data.GetLevelInfo().SetSelectLevel(1);
        run.Do("sf LevelWindows PlayLevel 0", "frames 30");
        Assert.Equal("Cinematic02", Application.loadedLevelName);
        run.Do("wait 2");
        Assert.Equal("The sun is setting. Can you beat the clock?", Text("TextObject Mivilin"));
        Assert.Equal("GameMusic(Clone)", Find<CinematicManager>().GetComponent<MusicContainer>().source.name);
        run.Do("click " + Elsewhere, "frames 30");
        Assert.Equal("MatchThree", Application.loadedLevelName);
        Assert.Contains("Loaded map Level2", run.Text);

        // Its goal popup is tapped away. As a won level leaves it: complete, cinematics allowed.
        // Back to the map then goes through the outro.
        run.Do("sf PopUps OnScreenMessageClicked 0", "sf PopUps CloseMenu 0", "frames 30");
        data.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        data.canTriggerCinematics = true;
        run.Do("sf LevelWindows ReturnToMap 0", "frames 30");
        Assert.Equal("Cinematic02", Application.loadedLevelName);
        Assert.Equal("Cinematic02b", data.cinematicName);
        Assert.Equal("Night", GameObject.FindGameObjectWithTag("Background").renderer.material.name);
        Assert.Equal("Jokey", EngineHost.AnimatorState(GameObject.FindGameObjectWithTag("Mivilin2").GetComponent<Animator>()));
        // Its row blocks taps and runs out after three seconds (after the fade), then goes to the map.
        run.Do("wait 2", "click " + Elsewhere, "frames 2");
        Assert.Equal("You beat the clock! Off to the map we go.", Text("TextObject Mivilin"));
        run.Do("wait 3", "frames 30");
        Assert.Equal("WorldMap", Application.loadedLevelName);
    }

    [Fact]
    public void LevelOneTutorialGuidesTheFirstMatchAndEndsWithTheLevel()
    {
        var run = IntoLevelOne();
        run.Do("frames 30");
        var game = Find<MatchThreeGame>();
        TutorialDialog tutorial = game.tutorialDialog;
        Assert.Contains("[Tutorial] showTutorial([\"Welcome! Line up three tiles", run.Text);
        Assert.Equal(LevelInfo.LevelState.Attempted, GameData.Instance.GetLevelInfo().GetLevelState(0));
        // The welcome step lets no tile move; a tap dismisses it.
        Assert.False(tutorial.CanUseTile(4, 3));
        run.Do("click 10 1270", "frames 30");
        Assert.Contains("[Tutorial] showTutorial([\"Drag the glowing tile up", run.Text);
        Assert.Equal(3, Copies());
        // The copies show the tiles they copy, the blue tiles of the match.
        Assert.All(((MatchThreeBlock[])Object.FindObjectsOfType(typeof(MatchThreeBlock))).Where(b => b.name == "Block(Clone)(Clone)"),
            c => Assert.Equal("Idle BlockType=1 ColorType=0 Number=0", EngineHost.AnimatorState(c.tile.GetComponent<Animator>())));
        Assert.NotNull(GameObject.Find("Finger Sprite(Clone)"));
        // Only the highlighted tiles move: a tap no longer dismisses, and other tiles stay put.
        run.Do("click 10 1270", "touch " + Tile(0, 0), "drag " + Tile(0, 1), "release " + Tile(0, 1), "frames 20");
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        Assert.Equal(TutorialData.DismissType.match, tutorial.getDismissType());

        // The match dismisses the step; the forced pieces fill the gap; the last page waits for the board to settle.
        run.Do("touch " + Tile(4, 3), "drag " + Tile(4, 4), "release " + Tile(4, 4), "frames 120");
        Assert.Null(GameObject.Find("Finger Sprite(Clone)"));
        Assert.Equal(0, Copies());
        Assert.Empty((System.Collections.IList)typeof(MatchThreeGame).GetField("forcedBlocks",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(game));
        Assert.Contains("[Tutorial] showTutorial([\"Great! Reach the target score", run.Text);
        run.Do("wait 0.3", "click 10 1270", "frames 5");
        Assert.True(tutorial.isFinished() && GameData.Instance.IsTutorialComplete && tutorial.CanUseTile(0, 0));
        Assert.Contains("Tutorial.Step_3", run.Text);

        // A completed level loads without its tutorial on the next start.
        GameData.Instance.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        run = run.Restart();
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        EngineHost.LoadScene("MatchThree");
        run.Do("frames 60");
        Assert.Contains("Loaded map Level1", run.Text);
        Assert.DoesNotContain("showTutorial", run.Text);
    }

    [Fact]
    public void CutsceneTutorialPlaysItsPagesAndMarkThenLoadsTheLevelOnce()
    {
        var run = new GameRun().Start("TutorialCutscene");
        // Its first step waits half a second; a tap is not taken for the first second and a half.
        run.Do("frames 20");
        Assert.Contains("[Tutorial] showTutorial([\"Long ago, the valley was full of flowers.\", \"Then one night", run.Text);
        run.Do("click " + Elsewhere, "frames 2");
        Assert.DoesNotContain("advanceTutorial", run.Text);
        run.Do("wait 1.5", "click " + Elsewhere, "frames 2");
        Assert.Contains("[Tutorial] advanceTutorial()", run.Text);
        // The second page's tap shows the "!" mark alone, for half a second.
        run.Do("wait 0.3", "click " + Elsewhere, "frames 2");
        Assert.Equal(new[] { true, false, false }, new[] { "Exclamation", "Question", "Heart" }.Select(Shows));
        run.Do("wait 0.6");
        Assert.DoesNotContain("Match tiles to bring", run.Text);
        run.Do("wait 1");
        Assert.Contains("[Tutorial] showTutorial([\"Match tiles to bring the flowers back!\"]", run.Text);
        run.Do("wait 0.3", "click " + Elsewhere, "frames 60");
        Assert.Equal("MatchThree", Application.loadedLevelName);
        Assert.Single(run.Text.Split('\n'), l => l.StartsWith("[Application] LoadLevel MatchThree"));
        // A player variable picks another tutorial, and that one is recorded as the last cinematic loaded.
        GameData.Instance.GetPlayerData().SetTutorialVariable("cinematicId", "2");
        EngineHost.LoadScene("TutorialCutscene");
        run.Do("frames 2");
        Assert.Contains("No tutorial data for Cinematic2", run.Text);
        Assert.Equal(2, GameData.Instance.lastLoadedCinematic.cinematicId);
    }

    [Fact]
    public void MapTutorialLetsOnlyItsButtonOrGateBeUsedAndShowsOnce()
    {
        static string At(string name)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(name).collider.bounds.center);
            return (int)p.x + " " + (int)p.y;
        }
        var run = new GameRun().Start();
        run.Do("frames 20");
        LevelInfo info = GameData.Instance.GetLevelInfo();
        info.SetSelectLevel(0);
        info.SetLevelState(LevelInfo.LevelState.Complete);
        EngineHost.LoadScene("WorldMap");
        run.Do("frames 60");
        // After level 1 only level 2's button is taken, and choosing it ends the tutorial.
        Assert.Contains("[Tutorial] showTutorial([\"Well done! Tap level 2", run.Text);
        TutorialDialog tutorial = Find<TutorialDialog>();
        Assert.False(tutorial.CanUseGate(0));
        run.Do("click " + At("LevelButton1"), "frames 5");
        Assert.DoesNotContain("[LevelWindows] displayMenu", run.Text);
        run.Do("click " + At("LevelButton2"), "frames 5");
        Assert.Contains("[LevelWindows] displayMenu(0, 0, false)", run.Text);
        Assert.True(tutorial.isFinished());
        Assert.Contains("Tutorial.Step_4", run.Text);

        // Not again on the next start; at the gate after level 4, only the gate is taken.
        run = run.Restart();
        run.Do("sf GameQuickNav OnPlayButtonClicked 0", "frames 60");
        Assert.Equal("WorldMap", Application.loadedLevelName);
        Assert.DoesNotContain("showTutorial", run.Text);
        for (int i = 1; i < 4; i++)
        {
            info = GameData.Instance.GetLevelInfo();
            info.SetSelectLevel(i);
            info.SetLevelState(LevelInfo.LevelState.Complete);
        }
        EngineHost.LoadScene("WorldMap");
        run.Do("frames 60");
        Assert.Contains("[Tutorial] showTutorial([\"A gate blocks the path!", run.Text);
        run.Do("click " + At("LevelButton4"), "frames 5");
        Assert.DoesNotContain("[LevelWindows] displayMenu", run.Text);
        run.Do("click " + At("Gate1"), "frames 5");
        Assert.Contains("[PopUps] displayMenu(6)", run.Text);
        Assert.True(Find<TutorialDialog>().isFinished());
    }
}
