/*
 * Drives the game through GameRun's text commands and checks level play: moves, the HUD, boosters,
 * premium purchases, winning, failing and what is saved. Level selects a level and loads the
 * MatchThree scene, then dismisses its opening popups. Drag turns board cells into screen
 * positions through MatchThreeTests.At. SwapAMatch picks a swap from the game's own hint data,
 * Settle waits until moveState is None again, and PlayUntil repeats both until some output
 * appears. Each test starts its own GameRun, but all of them share the static GameData.Instance,
 * which is why the assembly runs tests one at a time.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Playing a level: the board, the in-level boosters and premium purchases.</summary>
public class LevelPlayTests
{
    /// <summary>
    /// Both are read from GameData.Instance on every access, so after a Restart they refer to the
    /// newly started program's objects rather than stale ones.
    /// </summary>
    static ScaleformUI UI => GameData.Instance.GetComponent<ScaleformUI>();
    static PlayerData Player => GameData.Instance.GetPlayerData();
    /// <summary>
    /// Reads a private instance field by name through reflection. A misspelt name makes GetField
    /// return null and the call throw, and T must be the field's exact type, because a boxed value
    /// type only unboxes to that type.
    /// </summary>
    static T Field<T>(MatchThreeGame game, string name) =>
        (T)typeof(MatchThreeGame).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
    /// <summary>
    /// Invokes a private parameterless method and unboxes its result, so it only suits methods that
    /// return bool, such as checkVictoryConditions and checkFail.
    /// </summary>
    static bool Call(MatchThreeGame game, string name) =>
        (bool)typeof(MatchThreeGame).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);

    /// <summary>Opens level `index` as the level window's Play does, and taps its target message away.</summary>
    static MatchThreeGame Level(GameRun run, int index, bool unlockBoosters = false)
    {
        // Twenty frames let the program that GameRun.Start launched run before any level state is
        // changed.
        run.Do("frames 20");
        // unlockBoosters is part of the loop condition, so when it is false the loop runs zero
        // times. Otherwise every booster is unlocked with exactly one in stock, which the booster
        // tests then count down from.
        for (int b = 0; unlockBoosters && b < GameData.Instance.Boosters.Length; b++)
        {
            GameData.Instance.Boosters[b].isLocked = false;
            GameData.Instance.Boosters[b].boosterCount = 1;
        }
        // index goes straight to SetSelectLevel; the first test reads the same level back as
        // IsLevelComplete(0).
        GameData.Instance.GetLevelInfo().SetSelectLevel(index);
        EngineHost.LoadScene("MatchThree");
        // 150 frames give the scene time to load; then the target message is tapped and its popup
        // closed through the same Scaleform callbacks the UI calls.
        run.Do("frames 150", "sf PopUps OnScreenMessageClicked 0", "sf PopUps CloseMenu 0");
        // Returns the first loaded MatchThreeGame, or null if the scene has none; casting null
        // does not throw.
        return (MatchThreeGame)Object.FindObjectOfType(typeof(MatchThreeGame));
    }

    /// <summary>
    /// The release happens on the target cell, so a drag across several cells ends where it was
    /// aimed.
    /// </summary>
    static void Drag(GameRun run, MatchThreeGame game, int x, int y, int toX, int toY) =>
        run.Do("touch " + MatchThreeTests.At(game, x, y), "drag " + MatchThreeTests.At(game, toX, toY), "release " + MatchThreeTests.At(game, toX, toY));

    /// <summary>Runs frames until the board is still again.</summary>
    static void Settle(GameRun run, MatchThreeGame game)
    {
        // Capped at 120 rounds of 5 frames, which is 600 frames. A board that never stills just
        // returns, and the caller's later asserts fail instead.
        for (int i = 0; i < 120 && game.moveState != MatchThreeGameState.None; i++) run.Do("frames 5");
    }

    /// <summary>Plays the best match each turn, for at most 40 turns, until the output shows `shown`.</summary>
    static void PlayUntil(GameRun run, MatchThreeGame game, string shown)
    {
        // run.Text holds all output since the last start, so text shown earlier stops the loop at
        // once. At most 40 turns are played.
        for (int i = 0; i < 40 && !run.Text.Contains(shown); i++)
        {
            // A swap is only started while the board is idle; otherwise this turn just advances
            // frames.
            if (game.moveState == MatchThreeGameState.None) SwapAMatch(run, game);
            run.Do("frames 20");
            Settle(run, game);
        }
    }

    /// <summary>Drags the longest match (up to atMost tiles) that the game's own hint rule finds among tiles that can move.</summary>
    static HintData SwapAMatch(GameRun run, MatchThreeGame game, int atLeast = 3, bool withALineTile = false, int atMost = 5)
    {
        // A hint fits when it exists, its score lies between atLeast and atMost, and, if asked,
        // one of its blocks is a power tile.
        System.Func<HintData, bool> fits = d => d != null && d.hintScore >= atLeast && d.hintScore <= atMost && (!withALineTile || d.blocks.Any(b => b.isPowerTile()));
        var grid = Field<MatchThreeBlock[,]>(game, "BlockGrid");
        // n counts down from atMost, so larger matches win over smaller ones. With the defaults, a
        // five anywhere on the board is found before any four, and within one n the first cell in
        // x-then-y order is taken.
        for (int n = atMost; n >= atLeast; n--)
            for (int x = 0; x < 9; x++)
                for (int y = 0; y < 9; y++)
                {
                    // Both swap partners must be able to move. The loops assume a 9x9 board, and
                    // the x < 8 and y < 8 checks keep x + 1 and y + 1 inside it.
                    if (grid[x, y].IsBlockStuck()) continue;
                    HintData h = x < 8 && !grid[x + 1, y].IsBlockStuck() ? game.getHorizontalSwapHintData(x, y) : null;
                    if (fits(h) && h.hintScore >= n) { Drag(run, game, x, y, x + 1, y); return h; }
                    HintData v = y < 8 && !grid[x, y + 1].IsBlockStuck() ? game.getVerticalSwapHintData(x, y) : null;
                    if (fits(v) && v.hintScore >= n) { Drag(run, game, x, y, x, y + 1); return v; }
                }
        // Null means no fitting swap exists; callers either assert on it or fall back to a smaller
        // match.
        return null;
    }

    [Fact]
    public void LevelOneIsPlayedFromTheStartToAWinThatIsSavedAndGivesTheLifeBack()
    {
        // Starts straight in the MatchThree scene instead of the main menu.
        var run = new GameRun().Start("MatchThree");
        // The purchase notice was read (leaving saves only then).
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0", "frames 60", "click 10 1270", "frames 60");
        var game = (MatchThreeGame)Object.FindObjectOfType(typeof(MatchThreeGame));
        Assert.Contains("Loaded map Level1", run.Text);
        Assert.Contains("[GameHUD] setObjectiveInfo(1, 0, 0, 0, 0, \"1000\"", run.Text);
        // The level has already taken one life; the win later brings Lives back to 5.
        Assert.Equal(4, Player.Lives);
        // The tutorial's own swap; then a drag to a far tile tries the neighbour towards it, lines up nothing and goes back.
        Drag(run, game, 4, 3, 4, 4);
        Settle(run, game);
        run.Do("frames 30");
        // One counted move brings the HUD's move limit down to 19.
        Assert.Contains("[GameHUD] updateLimitValue(19)", run.Text);
        Drag(run, game, 0, 0, 3, 0);
        Settle(run, game);
        // Because the far drag went back, the limit never reached 18.
        Assert.DoesNotContain("[GameHUD] updateLimitValue(18)", run.Text);
        PlayUntil(run, game, "[LevelWindows] displayMenu(1,");
        Assert.Contains("[GameHUD] updateLimitValue(0)", run.Text);
        // The 3 here matches the three stars that are read back after the restart.
        Assert.Contains("[LevelWindows] displayMenu(1, 3, false)", run.Text);
        Assert.Equal(5, Player.Lives);
        Assert.True(GameData.Instance.GetLevelInfo().IsLevelComplete(0));
        Assert.DoesNotContain("[Exception]", run.Text);
        // Saved: the next start has the level done with its stars, and the life.
        run.Restart();
        Assert.True(GameData.Instance.GetLevelInfo().IsLevelComplete(0));
        Assert.Equal(3, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(0));
        Assert.Equal(5, Player.Lives);
    }

    [Fact]
    public void OutOfTimeOffersToContinueThenFailsWithItsReasonAndTheLifeIsLost()
    {
        var run = new GameRun().Start();
        var game = Level(run, 1);
        Assert.Equal(4, Player.Lives);
        // Waiting 62 seconds lets this level's time limit run out.
        run.Do("wait 62");
        Assert.Contains("[LevelWindows] setEndGamePanelDetails(true, \"outOfTimeTitle\"", run.Text);
        run.Do("sf LevelWindows OnContinueGameBtnClicked 0", "frames 10");
        // Continuing with nothing in stock opens the purchase window instead of resuming play.
        Assert.Equal(PopUps.Popup.PurchaseWindow, UI.ActivePopup);
        // The purchase is cancelled and its popup closed, and only then is the game ended from the
        // panel.
        run.Do("sf PopUps OnCancelBtnClicked 0", "frames 5", "sf PopUps CloseMenu 0", "frames 10", "sf LevelWindows OnEndGameBtnClicked 0", "frames 30");
        Assert.Equal(MatchThreeGameState.Fail, game.moveState);
        Assert.Contains("[LevelWindows] setFailDetails(\"failMessage\", \"Score\")", run.Text);
        Assert.Contains("[LevelWindows] displayMenu(2, 0, false)", run.Text);
        // The life taken when the level began stays spent, and none is still marked as in use.
        Assert.Equal(4, Player.Lives);
        Assert.False(Player.isUsingALife());
    }

    [Fact]
    public void QuittingAsksFirstThenFailsTheLevelAndLeavesToTheMap()
    {
        var run = new GameRun().Start();
        var game = Level(run, 6);
        run.Do("frames 60", "key Escape", "frames 10");
        Assert.Contains("[LevelWindows] setEndGamePanelDetails(false, \"endGameTitle\"", run.Text);
        // Continue followed by closing the level menu resumes play, so the board is idle again.
        run.Do("sf LevelWindows OnContinueGameBtnClicked 0", "frames 10", "sf LevelWindows CloseLevelMenu 0", "frames 60");
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        // After a move the life is lost (before any, it is given back).
        Assert.NotNull(SwapAMatch(run, game));
        run.Do("frames 20");
        Settle(run, game);
        run.Do("sf GameQuickNav OnQuitClicked 0", "frames 10", "sf LevelWindows OnEndGameBtnClicked 0", "frames 30");
        Assert.Contains("[LevelWindows] setFailDetails(\"quitLevelFail\", \"Score\")", run.Text);
        // Quitting after a move keeps the lower count of 4 lives.
        Assert.Equal(4, Player.Lives);
        run.Do("sf LevelWindows ReturnToMap 0", "frames 60");
        Assert.Contains("[Application] LoadLevel WorldMap", run.Text);
    }

    /// <summary>
    /// Indexes Boosters by the enum's value, so this relies on the array order following
    /// BoosterInfo.BoosterType.
    /// </summary>
    static int Count(BoosterInfo.BoosterType type) => GameData.Instance.Boosters[(int)type].boosterCount;

    [Fact]
    public void EachHudBoosterDoesItsWorkAndIsCountedDown()
    {
        var run = new GameRun().Start();
        var game = Level(run, 6, unlockBoosters: true);
        // All four boosters show a count of 1, as set by Level with unlockBoosters.
        Assert.Contains("[GameHUD] setBoosterInfo(4, \"Greedy\", \"Hefty\", \"Handy\", \"Timber\", 1, 1, 1, 1)", run.Text);
        // Greedy: five more moves.
        run.Do("sf GameHUD OnBoosterClicked 0", "frames 150");
        // With five moves added, 25 means the level had 20 left before the booster.
        Assert.Equal(25, Field<int>(game, "_remainingLimit"));
        Assert.Equal(0, Count(BoosterInfo.BoosterType.Greedy));
        // Hefty: the next swap counts though it lines up nothing.
        run.Do("sf GameHUD OnBoosterClicked 1", "frames 150");
        Assert.Equal(0, Count(BoosterInfo.BoosterType.Hefty));
        // The swap at the bottom-left corner is expected to line up nothing; with Hefty active it
        // still costs a move, taking 25 to 24.
        Drag(run, game, 0, 8, 1, 8);
        Settle(run, game);
        Assert.Equal(24, Field<int>(game, "_remainingLimit"));
        // Handy: armed, a second press disarms it, armed again it clears the tapped tile.
        run.Do("sf GameHUD OnBoosterClicked 2", "frames 5");
        Assert.Equal(MatchThreeGameState.SelectBlock, game.moveState);
        Assert.Contains("[GameHUD] updateBoosterInfo(\"Handy\", -2)", run.Text);
        run.Do("sf GameHUD OnBoosterClicked 2", "frames 5");
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        // Disarming the booster does not spend it.
        Assert.Equal(1, Count(BoosterInfo.BoosterType.Handy));
        // So does the back key, in the slot the Handy has on this level.
        run.Do("sf GameHUD OnBoosterClicked 2", "frames 60", "key Escape", "frames 5");
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        // _Count marks that no booster is selected.
        Assert.Equal(BoosterInfo.BoosterType._Count, game.BoosterClickType);
        int score = Field<int>(game, "pointsTotal");
        // The armed Handy is aimed at cell (8, 8), the bottom-right corner.
        run.Do("sf GameHUD OnBoosterClicked 2", "frames 5", "click " + MatchThreeTests.At(game, 8, 8), "frames 10");
        Assert.Equal(MatchThreeGameState.BoosterAnim, game.moveState);
        Settle(run, game);
        Assert.Equal(0, Count(BoosterInfo.BoosterType.Handy));
        Assert.True(Field<int>(game, "pointsTotal") > score);
        // Timber: three hits.
        score = Field<int>(game, "pointsTotal");
        run.Do("sf GameHUD OnBoosterClicked 3", "frames 400");
        Settle(run, game);
        Assert.Equal(0, Count(BoosterInfo.BoosterType.Timber));
        // Each of the three hits scores 30 points, so the total rises by exactly 90.
        Assert.Equal(score + 3 * 30, Field<int>(game, "pointsTotal"));
        // None left: its purchase window opens.
        run.Do("sf GameHUD OnBoosterClicked 3", "frames 5");
        Assert.Equal(PopUps.Popup.PurchaseWindow, UI.ActivePopup);
        Assert.Contains("[PopUps] setIAPDetails(\"Timber\"", run.Text);
    }

    [Fact]
    public void APurchaseSpendsPremiumOrOpensTheCurrencyShopAndComesBack()
    {
        var run = new GameRun().Start();
        var game = Level(run, 6, unlockBoosters: true);
        // Hefty is set to zero so that pressing it goes to the purchase window.
        GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Hefty].boosterCount = 0;
        Assert.Equal(20, Player.TotalPremiumCurrency);
        run.Do("sf GameHUD OnBoosterClicked 1", "frames 5", "sf PopUps OnBuyIAPBtnClicked 0", "frames 5", "sf PopUps CloseMenu 0", "frames 5");
        // 20 - 12 = 8 premium spent, and the Hefty count goes from 0 to 3.
        Assert.Equal(12, Player.TotalPremiumCurrency);
        Assert.Equal(3, Count(BoosterInfo.BoosterType.Hefty));
        Assert.Contains("[GameHUD] updateBoosterInfo(\"Hefty\", 3)", run.Text);
        // Greedy costs 6 and 4 are left: the currency shop opens, and the purchase window comes back after it.
        GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Greedy].boosterCount = 0;
        // Spends 8 directly, taking the balance from 12 to 4, below Greedy's price of 6.
        Player.SpendPremiumCurrency(8, 0, "", AnalyticsItemTypeData.Type.consumable, 1, GameAnalytics.PurchaseLocation.InGame);
        run.Do("sf GameHUD OnBoosterClicked 0", "frames 5", "sf PopUps OnBuyIAPBtnClicked 0", "frames 5");
        Assert.Equal(PopUps.Popup.CurrencyShop, UI.ActivePopup);
        // The failed purchase takes no currency and gives no booster.
        Assert.Equal(4, Player.TotalPremiumCurrency);
        Assert.Equal(0, Count(BoosterInfo.BoosterType.Greedy));
        run.Do("sf PopUps CloseMenu 0", "frames 5");
        Assert.Equal(PopUps.Popup.PurchaseWindow, UI.ActivePopup);
        // The pending purchase stays set to Greedy, so the window that comes back after the shop
        // still offers the same item.
        Assert.Equal((int)PurchaseInfo.BoosterType.Greedy, GameData.Instance.PendingPurchaseID);
    }

    [Fact]
    public void ALockedBoosterSaysSo()
    {
        var run = new GameRun().Start();
        // Opened without unlockBoosters, so Timber's slot is still locked.
        Level(run, 6);
        run.Do("sf GameHUD OnBoosterClicked 3", "frames 5");
        Assert.Equal(PopUps.Popup.UnlockBoosters, UI.ActivePopup);
        Assert.Contains("[PopUps] setIconPanelDetails(16, \"BoosterIsLockedTitle\", \"BoosterIsLocked Timber\", \"Timber\", false)", run.Text);
    }

    [Fact]
    public void BuyingTimeWhenOutOfTimePlaysOn()
    {
        var run = new GameRun().Start();
        var game = Level(run, 1);
        run.Do("wait 62", "sf LevelWindows OnContinueGameBtnClicked 0", "frames 10", "sf PopUps OnBuyIAPBtnClicked 0", "frames 30");
        // 20 - 14 = 6 premium paid for the extra time.
        Assert.Equal(14, Player.TotalPremiumCurrency);
        Settle(run, game);
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        Assert.True(Field<int>(game, "_remainingLimit") > 0);
        // Buying time does not refund the life the level took.
        Assert.Equal(4, Player.Lives);
    }

    [Fact]
    public void OutOfMovesAGreedyInStockPlaysOn()
    {
        var run = new GameRun().Start();
        var game = Level(run, 2, unlockBoosters: true);
        // One move left, so the next match uses up the moves short of the level's score.
        typeof(MatchThreeGame).GetField("_remainingLimit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, 1);
        PlayUntil(run, game, "setEndGamePanelDetails(false, \"outOfMovesTitle\"");
        run.Do("sf LevelWindows OnContinueGameBtnClicked 0", "frames 10");
        // With a Greedy in stock, Continue asks for confirmation instead of opening a purchase.
        Assert.Equal(PopUps.Popup.ConfirmationDialog, UI.ActivePopup);
        run.Do("sf PopUps OnOKBtnClicked 0", "frames 5", "sf LevelWindows CloseLevelMenu 0", "sf PopUps CloseMenu 0", "frames 150");
        Assert.Equal(0, Count(BoosterInfo.BoosterType.Greedy));
        // The Greedy adds five moves to the 0 that were left; the match after it brings them to 4.
        Assert.Equal(5, Field<int>(game, "_remainingLimit"));
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        Assert.NotNull(SwapAMatch(run, game));
        Settle(run, game);
        Assert.Equal(4, Field<int>(game, "_remainingLimit"));
    }

    [Fact]
    public void OutOfLivesOnAReplayLivesAreBoughtWithPremium()
    {
        var run = new GameRun().Start();
        Level(run, 1);
        run.Do("wait 62", "sf LevelWindows OnEndGameBtnClicked 0", "frames 30");
        // Lives are emptied directly so that the replay runs into the out-of-lives popup.
        Player.Lives = 0;
        run.Do("sf LevelWindows ReplayLevel 0", "frames 5", "sf LevelWindows PlayLevel 0", "frames 5");
        Assert.Equal(PopUps.Popup.OutOfLivesTimer, UI.ActivePopup);
        run.Do("sf PopUps OnGetMoreLivesBtnClicked 0", "frames 5");
        Assert.Equal(PopUps.Popup.PurchaseWindow, UI.ActivePopup);
        run.Do("sf PopUps OnBuyIAPBtnClicked 0", "frames 5");
        Assert.Equal(5, Player.Lives);
        // The expected balance reads the price from PurchaseInfo, so it follows that data instead
        // of a fixed number.
        Assert.Equal(20 - PurchaseInfo.getData((int)PurchaseInfo.BoosterType.ExtraLives).cost, Player.TotalPremiumCurrency);
    }

    [Fact]
    public void AHintShowsMatchesClearAndRefillSpecialTilesAreMadeAndBadSwapsGoBack()
    {
        var run = new GameRun().Start();
        var game = Level(run, 1);
        var grid = Field<MatchThreeBlock[,]>(game, "BlockGrid");
        // After a pause a hint makes the tiles of a match shine.
        int shining = 0;
        // The loop's step part runs 5 frames after each check, so the hint gets up to 50 checks
        // (250 frames). Shining tiles are found by the name of their renderer's material.
        for (int i = 0; i < 50 && shining == 0; i++, run.Do("frames 5")) shining = grid.Cast<MatchThreeBlock>().Count(t => t.tile.renderer.material.name == "TileShine");
        Assert.True(shining >= 3);
        // A swap that lines up nothing goes back.
        EColorType a = grid[0, 8].ColorType, b = grid[1, 8].ColorType;
        Drag(run, game, 0, 8, 1, 8);
        Settle(run, game);
        Assert.Equal(a, grid[0, 8].ColorType);
        Assert.Equal(b, grid[1, 8].ColorType);
        Assert.Equal(0, Field<int>(game, "pointsTotal"));
        // The hourglass's +5 seconds popup shows one digit, a 5.
        game.CreateScoreDisplay(4, 6, Color.white, 5, true);
        // Single throws unless exactly one ScoreDisplay exists, so this also checks that only one
        // popup was made.
        ScoreDisplay popup = GameObject.Find("ScoreParticles").GetComponentsInChildren<ScoreDisplay>().Single();
        Assert.Equal(1, popup.animator.GetInteger("Digits"));
        Assert.Equal(5, popup.Digits[0].GetComponent<Animator>().GetInteger("Number"));
        // A match clears, scores and the board is full again; four in a line make a line tile.
        Assert.NotNull(SwapAMatch(run, game));
        run.Do("frames 20");
        Settle(run, game);
        Assert.True(Field<int>(game, "pointsTotal") > 0);
        // After the refill, no cell may be left cleared or empty.
        Assert.All(grid.Cast<MatchThreeBlock>(), t => Assert.False(t.cleared || t.BlockType == EBlockType.None));
        HintData four = null;
        // Up to 10 turns: each one tries a match of four or more and otherwise plays any match,
        // until a four has been made.
        for (int i = 0; i < 10 && four == null; i++)
        {
            four = SwapAMatch(run, game, 4);
            if (four == null) SwapAMatch(run, game);
            run.Do("frames 20");
            Settle(run, game);
        }
        Assert.NotNull(four);
        // Line tiles of both directions are counted together.
        System.Func<int> lineTiles = () => grid.Cast<MatchThreeBlock>().Count(t => t.BlockType == EBlockType.PowerTileHorizontal || t.BlockType == EBlockType.PowerTileVertical);
        int made = lineTiles(), score = 0;
        Assert.True(made > 0);
        // Matched, the line tile fires: it is used up, and each tile it takes scores as a casualty.
        // Till a line tile can be matched, other matches are played, fours first for more line tiles.
        HintData fired = null;
        for (int i = 0; i < 10 && fired == null; i++)
        {
            made = lineTiles();
            score = Field<int>(game, "pointsTotal");
            fired = SwapAMatch(run, game, withALineTile: true);
            // When no line tile can be matched, a four is played if possible, because it can make
            // another line tile; otherwise any match is played.
            if (fired == null && SwapAMatch(run, game, 4) == null) SwapAMatch(run, game);
            run.Do("frames 20");
            Settle(run, game);
        }
        Assert.NotNull(fired);
        Assert.True(lineTiles() < made);
        // The score gained must cover at least five tiles scored at powerTileCasualtyValue each.
        Assert.True(Field<int>(game, "pointsTotal") - score >= 5 * game.GetComponent<ScoreData>().powerTileCasualtyValue);
        // A matched TNT takes three more tiles with it, on this time-attack level too.
        MatchThreeBlock tnt = grid.Cast<MatchThreeBlock>().Single(t => t.BlockType == EBlockType.TNT);
        int tx = (int)tnt.position.x, ty = (int)tnt.position.y;
        // Giving cells tx+1 and tx+3 the TNT's colour means that dragging tx+3 onto tx+2 lines up
        // tx, tx+1 and tx+2. This needs tx+3 to be at most 8.
        grid[tx + 1, ty].ColorType = grid[tx + 3, ty].ColorType = tnt.ColorType;
        Drag(run, game, tx + 3, ty, tx + 2, ty);
        run.Do("frames 8");
        // Six hit cells after 8 frames: the three that matched and the three the TNT takes.
        Assert.Equal(6, Field<bool[,]>(game, "BlockGridHitRecord").Cast<bool>().Count(h => h));
    }

    [Fact]
    public void PlainMatchesCountTheRubbleDownOnTheHudMoveByMove()
    {
        var run = new GameRun().Start();
        var game = Level(run, 2);
        // Reads the rubble slot of the game's private per-type block count.
        System.Func<int> left = () => Field<int[]>(game, "blockTypeCount")[(int)EBlockType.Rubble];
        Assert.Contains("[GameHUD] setObjectiveInfo(1, 6, 0, 0, 0, \"9\"", run.Text);
        // Plain matches of three, till five rubble are broken: after each move the HUD shows how many are left.
        for (int i = 0; i < 20 && left() > 4; i++)
        {
            Assert.NotNull(SwapAMatch(run, game, atMost: 3));
            run.Do("frames 20");
            Settle(run, game);
            // Only the last line mentioning ObjectiveInfo( is checked, so the HUD must show the
            // current count in quotes after every move.
            Assert.Contains("\"" + left() + "\"", run.Text.Split('\n').Last(l => l.Contains("ObjectiveInfo(")));
        }
        Assert.Equal(4, left());
    }

    [Fact]
    public void AWonLevelEarnsCoinsFromYellowTilesAndKeepsThem()
    {
        var run = new GameRun().Start();
        // As in the first test, the notice is shown so that the save is written when the program
        // is left.
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0");
        var game = Level(run, 6);
        PlayUntil(run, game, "[LevelWindows] displayMenu(1,");
        int coins = Player.TotalCoins;
        Assert.True(coins > 0);
        Assert.Contains("[GameHUD] addCoins(", run.Text);
        // The same coin total appears as a quoted value in the printed analytics data.
        Assert.Contains("\"Coins Earned\":\"" + coins + "\"", run.Text);
        run.Restart();
        Assert.Equal(coins, Player.TotalCoins);
    }

    [Fact]
    public void AntsSpreadOneCellAfterAnOrdinaryMove()
    {
        var run = new GameRun().Start();
        var game = Level(run, 6);
        var grid = Field<MatchThreeBlock[,]>(game, "BlockGrid");
        System.Func<int> ants = () => grid.Cast<MatchThreeBlock>().Count(t => t.BlockType == EBlockType.Ants && !t.cleared);
        Assert.Equal(1, ants());
        Assert.NotNull(SwapAMatch(run, game));
        run.Do("frames 20");
        Settle(run, game);
        // One ordinary move grows the ant count from 1 to 2.
        Assert.Equal(2, ants());
    }

    [Fact]
    public void ABoardWithNoMoveIsReshuffled()
    {
        var run = new GameRun().Start();
        run.Do("frames 20");
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        // Level 0 is selected and marked complete before Level selects it again and loads it.
        GameData.Instance.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        var game = Level(run, 0);
        var grid = Field<MatchThreeBlock[,]>(game, "BlockGrid");
        // Diagonal stripes of five colours leave no swap that lines up three.
        for (int x = 0; x < 9; x++) for (int y = 0; y < 9; y++) grid[x, y].ColorType = (EColorType)((x + 2 * y) % 5);
        Assert.False(game.FindHint());
        // Calls the private EndRound directly, so that the no-move check runs on the rigged board.
        typeof(MatchThreeGame).GetMethod("EndRound", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);
        Assert.Equal(MatchThreeGameState.Stalemate, game.moveState);
        Assert.Contains("[PopUps] setPopupDetails(12, \"Stalemate\", \"\")", run.Text);
        run.Do("sf PopUps OnScreenMessageClicked 0", "sf PopUps CloseMenu 0", "frames 60");
        Settle(run, game);
        Assert.Equal(MatchThreeGameState.None, game.moveState);
        // After the reshuffle the board has a move again.
        Assert.True(game.FindHint());
    }

    [Fact]
    public void VictoryAndFailChecksFollowTheLevelsLimitScoreAndTargets()
    {
        var run = new GameRun().Start();
        var game = Level(run, 6);
        FieldInfo points = typeof(MatchThreeGame).GetField("pointsTotal", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo limit = typeof(MatchThreeGame).GetField("_remainingLimit", BindingFlags.Instance | BindingFlags.NonPublic);
        // With moves left, even 3000 points is not a win.
        points.SetValue(game, 3000);
        Assert.False(Call(game, "checkVictoryConditions"));
        Assert.False(Call(game, "checkFail"));
        limit.SetValue(game, 0);
        Assert.True(Call(game, "checkVictoryConditions"));
        // At a limit of 0 both checks are true together: 3000 points wins, and the moves are used
        // up.
        Assert.True(Call(game, "checkFail"));
        points.SetValue(game, 2999);
        // One point below 3000 no longer wins.
        Assert.False(Call(game, "checkVictoryConditions"));
        // A clear-the-tiles level wins only once each target's quota is cleared, whatever the score.
        game = Level(run, 4);
        points.SetValue(game, 100000);
        Assert.False(Call(game, "checkVictoryConditions"));
        int[,] cleared = Field<int[,]>(game, "ClearedBlocks");
        // Setting only pink to 15 does not win; once orange reaches 15 as well, the win is
        // reported.
        cleared[(int)EBlockType.RegularTile, (int)EColorType.Pink] = 15;
        Assert.False(Call(game, "checkVictoryConditions"));
        cleared[(int)EBlockType.RegularTile, (int)EColorType.Orange] = 15;
        Assert.True(Call(game, "checkVictoryConditions"));
    }
}
