using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Playing a level: the board, the in-level boosters and premium purchases (J6, J7, J9).</summary>
public class LevelPlayTests
{
    static ScaleformUI UI => GameData.Instance.GetComponent<ScaleformUI>();
    static PlayerData Player => GameData.Instance.GetPlayerData();
    static T Field<T>(MatchThreeGame game, string name) =>
        (T)typeof(MatchThreeGame).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
    static bool Call(MatchThreeGame game, string name) =>
        (bool)typeof(MatchThreeGame).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);

    /// <summary>Opens level `index` as the level window's Play does, and taps its target message away.</summary>
    static MatchThreeGame Level(GameRun run, int index, bool unlockBoosters = false)
    {
        run.Do("frames 20");
        for (int b = 0; unlockBoosters && b < GameData.Instance.Boosters.Length; b++)
        {
            GameData.Instance.Boosters[b].isLocked = false;
            GameData.Instance.Boosters[b].boosterCount = 1;
        }
        GameData.Instance.GetLevelInfo().SetSelectLevel(index);
        EngineHost.LoadScene("MatchThree");
        run.Do("frames 150", "sf PopUps OnScreenMessageClicked 0", "sf PopUps CloseMenu 0");
        return (MatchThreeGame)Object.FindObjectOfType(typeof(MatchThreeGame));
    }

    /// <summary>"X Y": the screen point over a tile, from the board camera.</summary>
    static string At(MatchThreeGame game, int x, int y)
    {
        Camera cam = game.orthoCam.GetComponent<Camera>();
        Vector3 c = cam.transform.position;
        float h = cam.orthographicSize;
        float sx = ((x + game.gridStartPoint.x - c.x) / (h * cam.aspect) + 1) * EngineHost.ScreenWidth / 2;
        float sy = ((y + game.gridStartPoint.y - c.y) / h + 1) * EngineHost.ScreenHeight / 2;
        return sx.ToString("0", CultureInfo.InvariantCulture) + " " + sy.ToString("0", CultureInfo.InvariantCulture);
    }

    static void Drag(GameRun run, MatchThreeGame game, int x, int y, int toX, int toY) =>
        run.Do("touch " + At(game, x, y), "drag " + At(game, toX, toY), "release " + At(game, toX, toY));

    /// <summary>Runs frames until the board is still again.</summary>
    static void Settle(GameRun run, MatchThreeGame game)
    {
        for (int i = 0; i < 120 && game.moveState != MatchThreeGameState.None; i++) run.Do("frames 5");
    }

    /// <summary>Drags the best swap that the game's own hint rule says lines up a match (longest first).</summary>
    static HintData SwapAMatch(GameRun run, MatchThreeGame game, int atLeast = 3)
    {
        for (int n = 5; n >= atLeast; n--)
            for (int x = 0; x < 9; x++)
                for (int y = 0; y < 9; y++)
                {
                    HintData h = game.getHorizontalSwapHintData(x, y);
                    HintData v = h != null && h.hintScore >= n ? null : game.getVerticalSwapHintData(x, y);
                    if (h != null && h.hintScore >= n) { Drag(run, game, x, y, x + 1, y); return h; }
                    if (v != null && v.hintScore >= n) { Drag(run, game, x, y, x, y + 1); return v; }
                }
        return null;
    }

    [Fact]
    public void LevelOneIsPlayedFromTheStartToAWinThatIsSavedAndGivesTheLifeBack()
    {
        var run = new GameRun().Start("MatchThree");
        run.Do("frames 60", "click 10 1270", "frames 60");
        var game = (MatchThreeGame)Object.FindObjectOfType(typeof(MatchThreeGame));
        Assert.Contains("Loaded map Level1", run.Text);
        Assert.Contains("[GameHUD] setObjectiveInfo(1, 0, 0, 0, 0, \"1000\"", run.Text);
        Assert.Equal(4, Player.Lives);
        // The tutorial's own swap, then a far tile, which does not move anything.
        Drag(run, game, 4, 3, 4, 4);
        Settle(run, game);
        run.Do("frames 30");
        Assert.Contains("[GameHUD] updateLimitValue(19)", run.Text);
        Drag(run, game, 0, 0, 3, 0);
        Settle(run, game);
        Assert.DoesNotContain("[GameHUD] updateLimitValue(18)", run.Text);
        for (int i = 0; i < 40 && !run.Text.Contains("[LevelWindows] displayMenu(1,"); i++)
        {
            if (game.moveState == MatchThreeGameState.None) SwapAMatch(run, game);
            run.Do("frames 20");
            Settle(run, game);
        }
        Assert.Contains("[GameHUD] updateLimitValue(0)", run.Text);
        Assert.Contains("[LevelWindows] displayMenu(1, 3, false)", run.Text);
        Assert.Equal(5, Player.Lives);
        Assert.True(GameData.Instance.GetLevelInfo().IsLevelComplete(0));
        Assert.Equal(3, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(0));
        Assert.DoesNotContain(run.Text.Split('\n'), l => l.StartsWith("[Exception]") && !l.Contains("MatchThreeBlock.Start()"));
    }

    [Fact]
    public void OutOfTimeOffersToContinueThenFailsWithItsReasonAndTheLifeIsLost()
    {
        var run = new GameRun().Start();
        var game = Level(run, 1);
        Assert.Equal(4, Player.Lives);
        run.Do("wait 62");
        Assert.Contains("[LevelWindows] setEndGamePanelDetails(true, \"outOfTimeTitle\"", run.Text);
        run.Do("sf LevelWindows OnContinueGameBtnClicked 0", "frames 10");
        Assert.Equal(PopUps.Popup.PurchaseWindow, UI.ActivePopup);
        run.Do("sf PopUps OnCancelBtnClicked 0", "frames 5", "sf PopUps CloseMenu 0", "frames 10", "sf LevelWindows OnEndGameBtnClicked 0", "frames 30");
        Assert.Equal(MatchThreeGameState.Fail, game.moveState);
        Assert.Contains("[LevelWindows] setFailDetails(\"failMessage\", \"Score\")", run.Text);
        Assert.Contains("[LevelWindows] displayMenu(2, 0, false)", run.Text);
        Assert.Equal(4, Player.Lives);
        Assert.False(Player.isUsingALife());
    }
}
