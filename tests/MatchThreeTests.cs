/*
 * Plays level 1 in the MatchThree scene after a normal menu start, and sends touches at screen
 * points computed from the board camera, then checks the score popups, the score, the move state
 * and the character's animations.
 */
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MatchThreeTests
{
    /// <summary>"X Y": the screen point over a tile, from the board camera.</summary>
    internal static string At(MatchThreeGame game, int x, int y)
    {
        // The tile's offset from the camera centre is divided by the view's half-extents
        // (orthographicSize vertically, times aspect horizontally), giving -1 to 1, which then
        // maps to pixels. A tile at the camera centre gives ScreenWidth / 2 and ScreenHeight / 2.
        Camera cam = game.orthoCam.GetComponent<Camera>();
        Vector3 c = cam.transform.position;
        float h = cam.orthographicSize;
        float sx = ((x + game.gridStartPoint.x - c.x) / (h * cam.aspect) + 1) * EngineHost.ScreenWidth / 2;
        float sy = ((y + game.gridStartPoint.y - c.y) / h + 1) * EngineHost.ScreenHeight / 2;
        return sx.ToString("0", CultureInfo.InvariantCulture) + " " + sy.ToString("0", CultureInfo.InvariantCulture);
    }

    [Fact]
    public void TutorialSwapClearsScoresAndPopsPooledScores()
    {
        var run = new GameRun().Start();
        run.Do("frames 20");
        // Index 0 is level 1.
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        EngineHost.LoadScene("MatchThree");
        run.Do("frames 60");
        var game = (MatchThreeGame)Object.FindObjectOfType(typeof(MatchThreeGame));
        Assert.Contains("Loaded map Level1", run.Text);
        GameObject scores = GameObject.Find("ScoreParticles");
        // There are twenty pooled popups, and none of them is active, because
        // GetComponentsInChildren without includeInactive skips inactive objects.
        Assert.Equal(20, scores.transform.childCount);
        Assert.Empty(scores.GetComponentsInChildren<ScoreDisplay>());

        // Level 1's tutorial: a tap dismisses the welcome, then tile (4,3) is dragged up onto (4,4).
        run.Do("click 10 1270", "frames 60");
        // The board is idle before the swap, and not idle just after it.
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        run.Do("touch " + At(game, 4, 3), "drag " + At(game, 4, 4), "release " + At(game, 4, 4));
        Assert.NotEqual(MatchThreeGameState.None, game.moveState);
        bool popped = false;
        // The popups are checked each frame, at most sixty times, because a popup goes back to the
        // pool soon after it shows.
        for (int i = 0; i < 60 && !popped; i++)
        {
            run.Do("frames 1");
            popped = scores.GetComponentsInChildren<ScoreDisplay>().Length > 0;
        }
        run.Do("frames 90");

        Assert.True(popped, "a pooled score popup was shown");
        // The private pointsTotal field is read through reflection.
        Assert.True((int)typeof(MatchThreeGame).GetField("pointsTotal", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game) > 0);
        Assert.Contains("[GameHUD] updateScore(", run.Text);
        // The popups went back to the pool, and none was made outside it.
        Assert.Equal(20, scores.transform.childCount);
        Assert.Empty(scores.GetComponentsInChildren<ScoreDisplay>());
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        Assert.DoesNotContain("[Exception]", run.Text);
    }

    [Fact]
    public void TouchingTheCharacterPlaysAnAnimationFromItsSetup()
    {
        var run = new GameRun().Start();
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        EngineHost.LoadScene("MatchThree");
        run.Do("frames 60", "click 10 1270", "frames 60");
        var game = (MatchThreeGame)Object.FindObjectOfType(typeof(MatchThreeGame));
        AnimationManager character = ((AnimationHelper)Object.FindObjectOfType(typeof(AnimationHelper))).animMan;
        // The bone positions relative to the grid start, cut to whole tiles, give the tile under
        // each bone to touch.
        Vector3 head = character.transform.Find("Head").position - game.gridStartPoint;
        run.Do("click " + At(game, (int)head.x, (int)head.y), "frames 2");
        // Either happy animation counts.
        Assert.Contains(character.currAnimState, new[] { AnimationManager.LorvalorAnimState.Happy01, AnimationManager.LorvalorAnimState.Happy02 });
        Vector3 spine = character.transform.Find("Spine").position - game.gridStartPoint;
        run.Do("wait 1.5", "click " + At(game, (int)spine.x, (int)spine.y), "frames 2");
        Assert.Equal(AnimationManager.LorvalorAnimState.Dance, character.currAnimState);
    }
}
