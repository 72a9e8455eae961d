/*
 * Runs a single puzzle level from load to result. Awake creates pooled audio, particle and
 * score-popup objects. Start allocates the per-cell grids, calls LoadLevel to read the level and
 * any tutorial data, then sets up the background, the Scaleform HUD, the board and the music. The
 * moveState property is the central switch. Assigning Victory or Fail writes stars, highscore,
 * lives and coins and reports the outcome through UpdateLevelCompleted. Assigning BoosterAnim,
 * ResolveMoves or ClearMatches turns HUD input off or on. UpdateLevelStarted and
 * UpdateLevelCompleted share activeLevel, ActiveObjectives and the per-level counters to build the
 * analytics events sent around one play of a level.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class MatchThreeGame : MonoBehaviour
{
    public float destroyEffectScaleMax = 1.25f;
    public float destroyEffectGrowRatio = 0.25f;

    public float hintTimerDuration = 5.0f;
    public float hintRepeatTimerDuration = 3.0f;
    public int hintPowerTileMultiplier = 100;
    public int hintMatchValueMultiplier = 5;

    private bool blockTimer = false;
    private Vector2 screenPositionFit;
    public LoadingScreen load;

    public GameObject orthoCam;
    public GameObject artCam;
    public GameObject artCamFront;
    public GameObject scaleformCam;

    /// <summary>
    /// Board size in cells. Start sizes every per-cell array (blocks, back blocks, properties, hit
    /// record, score, time and coin grids) as gridX by gridY, and Awake gives numBlocksGenerated
    /// one slot per column.
    /// </summary>
    public int gridX = 9;
    public int gridY = 9;
    /// <summary>
    /// When above -1, this value replaces the sum of the victory conditions' numValue as the
    /// victory total in both analytics methods.
    /// </summary>
    private int levelReq = -1;

    [System.NonSerialized]
    public Vector3 gridStartPoint = new Vector3(-1, -1, 10);

    public GameObject block;
    public GameObject backBlock;
    public GameObject gridBlock;
    public GameObject puzzleWellPiece;
    public Shader puzzleWellOuterShader;
    public GameObject particleSpriteEffect;
    public GameObject particleBackSpriteEffect;
    public GameObject particleScoreDisplay;
    public ChainBanner chainBanner;
    public int travelDistance = 2;
    public bool revertBadMoves = true;
    public float moveTime = 0.25f;
    public float shakeHooke = -5;
    public float shakeDamper = 0.05f;
    public float shakeTime = 1;
    public float waitToFallTime = 0.05f;
    public float[] powerBlockDefaultScale = { 1.23f, 1.23f, 1.3f }; // Easily changable values for power move default scale

    public float endLevelGenerationTickCount = 0.25f;
    private float endLevelSpeedMultiplier = 1;
    private float endLevelSpeedDivider = 1;
    public float CelebrationSpeedUpSeconds = 30;
    public float CelebrationSpeedUpAmount = 4;
    private ObjectPool particleSpriteEffectPool;
    private ObjectPool particleBackSpriteEffectPool;
    private ObjectPool particleScoreDisplayPool;
    private bool partyTime = false;
    public GalsafenHelper animHelper;

    //Booster stuff
    public float shuffleTotalTime = 1.0f;
    public BoosterHelper boosterHelper;
    internal BoosterInfo.BoosterType[] boosts;
    private float boostDelay = 0.2f;
    private float boostTimer = -0.5f;
    private int boostLimit = -1;
    [System.NonSerialized]
    public BoosterInfo.BoosterType BoosterClickType = BoosterInfo.BoosterType._Count;
    public BoosterInfo.BoosterType ActiveBoosterType = BoosterInfo.BoosterType._Count;
    private Vector2 boosterTargetBlockPosition = new Vector2();

    private int pointsTotal = 0;
    private int coinsTotal = 0;

    private List<GridBlock> PropEffects = new List<GridBlock>();
    private List<MatchThreeBlock> newBlocks = new List<MatchThreeBlock>();
    float hintTimer = 0.0f;
    bool hintFound = false;
    bool hintShown = false;
    HintData worstHint = null;
    /// <summary>
    /// These per-cell grids are allocated in Start with the same gridX by gridY size as BlockGrid.
    /// </summary>
    int[,] scoreGrid;
    int[,] timeGrid;
    int[,] coinGrid;
    private int chainNumber = 0;
    private int numBoostersUsed = 0;
    private int numLimitsUsed = 0;
    private int numMovesPurchased = 0;

    public float moveTimeElapsed = 0;   // Elapsed time in a round
    public int dragCount = 0;
    public int moveCount = 0;

    public GameObject WellBlocker = null;
    bool uiInputEnabled = true;
    int uiHeight = 0;

    float celebrationTime = 0.0f;
    private int shuffleCount = 0;
    private int totalBlockToShuffle = 0;

    private GameObject backParent;
    private GameObject middleParent;
    private GameObject puzzleWellParent;
    private GameObject unmaskParent;
    private GameObject gridPropParent;
    private GameObject particleParent;
    private GameObject fakeFallParent;
    private float fakeFallAcc = 0.0f;
    private float fakeFallVel = 0.0f;
    private float fakeFallDist = 0.0f;

    private GameObject timedAudioClipParent;
    public GameObject timedAudioClip;
    private ObjectPool timedAudioClipPool;

    /// <summary>
    /// Backing field for moveState. Writing it directly skips every side effect in the property
    /// setter, such as rewards, life debits and UI input toggling.
    /// </summary>
    MatchThreeGameState _moveState = MatchThreeGameState.ClearMatches;
    [HideInInspector]
    MatchThreeBlock Selected = null;
    MatchThreeBlock[,] BlockGrid = null;
    BackBlock[,] BackGrid = null;
    GridProperties[,] propertiesGrid = null;
    bool[,] BlockGridHitRecord = null;
    int stalemateStage = 0;
    float generationCountDown = 0.0f;
    bool noValidMoves = false;
    private bool eliminatedTargetsButNotEnoughScore = false;
    int[] numBlocksGenerated = null;
    GameObject scoreParent;
    public MatchThreeBlock[] travelBlock = null;
    List<pendingPowerTile> powerTilesPendingRemoval = null;
    float elapsedTime = 0;

    bool heftyBoosterActive = false;
    int timberBoosterCount = 0;

    [System.NonSerialized]
    public CList<EBlockType> backTypes = new CList<EBlockType>();
    [System.NonSerialized]
    public CList<EBlockType> middleTypes = new CList<EBlockType>();
    [System.NonSerialized]
    public CList<EBlockType> foreTypes = new CList<EBlockType>();
    [System.NonSerialized]
    public CList<EBlockType> coloredTypes = new CList<EBlockType>();
    [System.NonSerialized]
    public CList<EBlockType> exitTypes = new CList<EBlockType>();
    CList<EUIObjectiveTypes> ActiveObjectives = new CList<EUIObjectiveTypes>();
    List<string> ActiveObjectivesStrings = new List<string>();
    int[] originalBlockTypeCount = new int[25];
    int[] blockTypeCount = new int[25];
    int[,] blockTypeColorCount = new int[25, 8];
    int[,] blockTypeColorVictory = new int[25, 8];
    MatchThreeGameState prevState = MatchThreeGameState.ClearMatches;
    public EndGameState endGameState = EndGameState.None;
    public EndGameMode endGameMode = EndGameMode.None;
    bool lastCheckAfterFirework = false;
    LevelData activeLevel;
    BlockGenerator blockGenerator;
    List<tileCoordinate> exitList;
    CList<EColorType> sporeList;

    PowerMove powerMatchSoundType = PowerMove.FiveOrMorePerColumn;

    // Tutorial state
    int tutorialStep = 0;

    // Used for calling BlockLanding() checker
    List<MatchThreeBlock> fallingBlocks;
    /// <summary>
    /// UpdateLevelCompleted reads this as [(int)blockType, (int)colorType] for each victory
    /// condition, so its dimensions must cover every block and colour value used by the level's
    /// conditions.
    /// </summary>
    int[,] ClearedBlocks;

    // To resolve falling
    int dropCount = 0;
    List<PuzzlePiece> availableDropPieces;
    List<PuzzlePiece> victoryDropPieces;
    int perMove = 0;

    /// <summary>
    /// Indexed by (int)activeLevel.setting.levelType in Start. An index past the end, or a null
    /// entry, means no music object is created for the level.
    /// </summary>
    public GameObject[] musicTracks;
    private MusicContainer musicContainer;

    public AudioClip swipeGood;
    public AudioClip swipeBad;
    public AudioClip[] blockBreakSounds;
    public AudioClip blockLandingSound;
    public AudioClip tileConvertSound;
    public AudioClip matchFourSound;
    public AudioClip matchFiveSound;
    public AudioClip matchIntersectionSound;
    public AudioClip powerSoundPotionBottle;
    public AudioClip powerSoundGiftBox;
    public AudioClip powerSoundSpellBook;
    public AudioClip powerSoundTNTFling;
    public AudioClip powerSoundTNTExplode;
    public AudioClip gameStartSound;
    public AudioClip gameWinSound;
    public AudioClip gameLostSound;
    public AudioClip partyTimeSound;
    public AudioClip clearRubbleSound;
    public AudioClip clearRubbleSound2;
    public AudioClip gardenSeed;
    public AudioClip gardenHalfGrown;
    public AudioClip gardenFullGrown;
    public AudioClip gardenHarvest;
    public AudioClip flytrapClosing;
    public AudioClip flytrapClosed;
    public AudioClip clearIceSound;
    public AudioClip clearFloodSound;
    public AudioClip floodSpread;
    public AudioClip clearAntsSound;
    public AudioClip antsSpread;
    public AudioClip clearFlowerSound;
    public AudioClip clearHourglass;
    public AudioClip collectItem;
    public AudioClip boosterEatCake;
    public AudioClip boosterUseHammer;
    public AudioClip boosterDrinkShake;
    public AudioClip boosterUseAxe;
    public AudioClip earnedStar1Snd;
    public AudioClip earnedStar2Snd;
    public AudioClip earnedStar3Snd;
    public AudioClip uiFlyStarSnd;
    public AudioClip bloomAppear;
    public AudioClip bloomGrow;
    public AudioClip youWinSound;
    public GameObject stingerAudioClip;
    bool playPowerMatchSound = false;
    /// <summary>
    /// Checked only when a challenge level is won. It decides whether the hammer reward is granted
    /// and whether the Hammer victory condition is removed.
    /// </summary>
    bool hasHammerCleared = false;

    float inactivityTimer = 0.0f;
    public float inactivityTimerTotal = 15.0f;

    bool usedBlockClearBooster = false;

    bool hasARootClearedThisRound = true;
    bool roundSucceeded = false;

    [HideInInspector]
    public ScoreData scoreData_;

    List<PuzzlePiece> forcedBlocks;         // Used by tutorial to try and force powertile drops from shuffle
    int morningSunCount = 0;                // Used by tutorial
    int generateHourGlassCount = 0;         // Used by tutorial
    int forcedShuffleCount = 0;             // Used by tutorial
    bool reshuffledBoard = false;           // Used by tutorial

    /// <summary>
    /// puzzle well texturesfor editor assignments
    /// </summary>
    public Texture2D PuzzleWellFill;
    public Texture2D PuzzleWellFill2;
    public Texture2D PuzzleWellInnerNW;
    public Texture2D PuzzleWellInnerNE;
    public Texture2D PuzzleWellInnerSW;
    public Texture2D PuzzleWellInnerSE;
    public Texture2D PuzzleWellOuterNW;
    public Texture2D PuzzleWellOuterNE;
    public Texture2D PuzzleWellOuterSW;
    public Texture2D PuzzleWellOuterSE;
    public Texture2D PuzzleWellBottomLong;
    public Texture2D PuzzleWellTopLong;
    public Texture2D PuzzleWellLeftLong;
    public Texture2D PuzzleWellRightLong;
    public Texture2D PuzzleWellBottomShort;
    public Texture2D PuzzleWellTopShort;
    public Texture2D PuzzleWellLeftShort;
    public Texture2D PuzzleWellRightShort;
    public Material UnmaskMaterial;
    public List<PowerMoveEffect> powerMoveEffect = new List<PowerMoveEffect>();
    private List<LeechedBlockInfo> leechedBlocksInfo = new List<LeechedBlockInfo>();

    public GameObject levelContainer;
    /// <summary>
    /// Indexed by activeLevel.setting.background. Each name selects a material under the Resources
    /// path Cinematics/Materials.
    /// </summary>
    public string[] backgroundSpriteNames;

    public TutorialDialog tutorialDialog;
    public TutorialBlocks tutorialBlocks;
    public bool disableTutorial = false;

    /// <summary>
    /// A non-empty value is loaded by LoadLevel in place of the level selected in LevelInfo.
    /// </summary>
    public string loadTestLevel = string.Empty;

    float impatientTimer = 0.0f;
    float impatientTime = 15.0f;

    float remainingTimer = 0.0f;
    int _remainingLimit;
    /// <summary>
    /// Start sets this to -1. Once it is 0 or more, UpdateLevelCompleted reports it as the moves
    /// remaining instead of remainingLimit.
    /// </summary>
    int partyTimeRemainingLimit = 0;

    private int movesUsed;
    private int specialBlocksEarned;
    private int specialCombosEarned;
    private bool playerTriggeredQuitScreen;
    /// <summary>
    /// Time.time captured in UpdateLevelStarted. UpdateLevelCompleted reports the difference,
    /// truncated to whole seconds, as the play duration.
    /// </summary>
    private float levelStartedTime;
    private int movesRemaining;

    [System.NonSerialized]
    public ScaleformUI sfUI;

    private bool showCheats;

    /// <summary>
    /// Every assignment stores the state first and then runs side effects chosen by the new value,
    /// so assigning the same value twice repeats those effects.
    /// </summary>
    public MatchThreeGameState moveState
    {
        get { return _moveState; }
        set
        {
            _moveState = value;

            if (value == MatchThreeGameState.Victory)
            {
                // While the tutorial still has steps, the level-complete trigger goes to the
                // tutorial and the state is reassigned. That reassignment re-enters this setter,
                // which leaves _moveState as WaitingForTutorial and skips every reward below.
                if (!tutorialDialog.isFinished())
                {
                    tutorialDialog.ProcessTrigger(TutorialData.TriggerType.levelComplete);
                    moveState = MatchThreeGameState.WaitingForTutorial;
                }
                else
                {
                    // Marks the level complete and raises the stored highscore only when this run
                    // scored more. MostRecentScore is always overwritten.
                    LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
                    levelInfo.SetLevelState(LevelInfo.LevelState.Complete);
                    if (levelInfo.GetLevelHighscore() < pointsTotal)
                        levelInfo.SetLevelHighscore(pointsTotal, true);

                    levelInfo.IncrementLevelNumOfTimesCompleted();
                    levelInfo.MostRecentScore = pointsTotal;
                    int levelStars = levelInfo.GetLevelNumOfStarsEarned(levelInfo.GetSelectedLevelIndex());
                    // Stars only ever go up, and at most one branch runs. Example with thresholds
                    // 1000/2000/3000, pointsTotal 2500 and 1 stored star: the 3-star test fails
                    // (2500 < 3000) and the 2-star test passes, so 2 is stored. With 2 already
                    // stored, nothing changes.
                    if (pointsTotal >= activeLevel.setting.score3Star && levelStars < 3)
                    {
                        levelInfo.SetLevelNumOfStarsEarned(3);
                    }
                    else if (pointsTotal >= activeLevel.setting.score2Star && levelStars < 2)
                    {
                        levelInfo.SetLevelNumOfStarsEarned(2);
                    }
                    else if (pointsTotal >= activeLevel.setting.score1Star && levelStars < 1)
                    {
                        levelInfo.SetLevelNumOfStarsEarned(1);
                    }
                    // set last purchase UI to pre game, since you completed a level that would
                    // never be the result of returning from a level or shop, so we want the chance to show
                    // up to 5 star prompt again
                    GameData.Instance.lastPurchaseUI = LastPurchaseUI.PreGame;
                    animHelper.Trigger(EGalsafenAnimTriggers.LevelComplete);

                    // Winning also calls DebitALife, credits coinsTotal to the player and sends
                    // the Won analytics event.
                    GameData.Instance.GetPlayerData().DebitALife();
                    GameData.Instance.GetPlayerData().AddCoins(coinsTotal, false, false);
                    UpdateLevelCompleted(LevelCompletedType.Won);

                    // if we are in the middle of a challenge and just cleared the challenge tile, destroy it
                    // for this round
                    if (levelInfo.IsSelectedLevelAChallenge() && hasHammerCleared)
                    {
                        GameData.Instance.ChallengeLevelCleared();

                        GameData.Instance.EarnHammer();

                        // remove the tile constraint on the victory condition
                        for (int i = 0; i < activeLevel.victoryConditions.Count; i++)
                        {
                            // Removing entries while walking forward needs i-- so the element that
                            // shifts into slot i is tested too. For example, [Hammer, Hammer, X]
                            // loses both Hammer entries.
                            VictoryCondition condition = activeLevel.victoryConditions[i];
                            if (condition.piece.blockType == EBlockType.Hammer)
                            {
                                activeLevel.victoryConditions.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
            else if (value == MatchThreeGameState.Fail)
            {
                // Boosters are switched off before the fail UI appears.
                EnableBoosters(false);

                // lose a life on out of moves only
                if (activeLevel.setting.limitType != ELimitType.TimeLimit &&
                    remainingLimit == activeLevel.setting.limit &&
                    GameData.Instance.GetPlayerData().isUsingALife())
                {
                    // The life is taken only when the level is not time-limited, remainingLimit
                    // still equals the level's configured limit, and the player data reports a
                    // life in use.
                    GameData.Instance.GetPlayerData().DebitALife();
                }

                // The fail screen is skipped when there is no Scaleform UI or when it is already
                // set to quit.
                if (sfUI && !sfUI.ShouldQuit)
                {
                    showFailUI();
                }

                animHelper.Trigger(EGalsafenAnimTriggers.LevelFail);
            }
            else if (value == MatchThreeGameState.PlayingWinAnimation)
            {
            }

            // Input is disabled only if no popup is open, and uiInputEnabled records that this
            // setter did it. ClearMatches then re-enables input only in that case, so this code
            // never turns on input it did not turn off.
            if ((value == MatchThreeGameState.BoosterAnim) || (value == MatchThreeGameState.ResolveMoves))
            {
                if ((sfUI != null) && (!sfUI.IsPopupActive()) && uiInputEnabled)
                {
                    sfUI.EnableUIInput(false, ScaleformUI.UIScreen.None);
                    uiInputEnabled = false;
                }
            }
            else if (value == MatchThreeGameState.ClearMatches)
            {
                if ((sfUI != null) && (!uiInputEnabled))
                {
                    // Input is restored for the Scaleform screen with the greatest depth, which is
                    // the one on top.
                    sfUI.EnableUIInput(true, sfUI.GetUIWithGreatestDepth());
                    uiInputEnabled = true;
                }

                // This check runs only once the Timber booster is unlocked, and it runs on every
                // return to ClearMatches.
                if (!GameData.Instance.Boosters[(int)(BoosterInfo.BoosterType.Timber)].isLocked)
                {
                    // Update the Timber booster to see if it can be used since its not going to be factored in as an active target
                    if (!CheckForTimberTargets())
                    {
                        UpdateBoosterUI(BoosterInfo.BoosterType.Timber, -1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Closes the match in player data, counts a win or a loss, and on device builds sends one
    /// LevelComplete analytics event. A Quit result falls into the else branch and is counted in
    /// overallLosses.
    /// </summary>
    void UpdateLevelCompleted(LevelCompletedType result)
    {
        GameData.Instance.GetPlayerData().matchStarted = false;

        if (result == LevelCompletedType.Won)
        {
            GameData.Instance.GetPlayerData().overallWins++;
            GameData.Instance.sessionLevelsCompleted++;
        }
        else
            GameData.Instance.GetPlayerData().overallLosses++;

        String strResult;

        switch (result)
        {
            case LevelCompletedType.Won:
                strResult = "Won";
                break;

            case LevelCompletedType.Lost:
                strResult = "Lost";
                break;

            case LevelCompletedType.Quit:
                strResult = "Quit";
                break;

            default:
                strResult = String.Empty;
                break;
        }

        // UpdateLevelStarted works out victoryTotal the same way.
        LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
        int victoryTotal = 0;
        int victoryComplete = 0;
        if (levelReq > -1)
        {
            victoryTotal = levelReq;
        }
        else
        {
            for (int a = 0; a < activeLevel.victoryConditions.Count; a++)
            {
                victoryTotal += activeLevel.victoryConditions[a].numValue;
            }
        }
        for (int a = 0; a < activeLevel.victoryConditions.Count; a++)
        {
            victoryComplete += ClearedBlocks[(int)activeLevel.victoryConditions[a].piece.blockType, (int)activeLevel.victoryConditions[a].piece.colorType];
        }
        // Only move-limited levels report moves remaining. The device branch below sets the same
        // value again from the limit fields.
        if (activeLevel.setting.limitType != ELimitType.MoveLimit)
        {
            movesRemaining = 0;
        }
        int levelIndex = levelInfo.GetSelectedLevelIndex();
        // In the Unity editor on macOS or Windows, no analytics are sent and movesRemaining keeps
        // whatever the lines above left in it.
        if ((Application.platform != RuntimePlatform.OSXEditor) && (Application.platform != RuntimePlatform.WindowsEditor))
        {
            GameAnalytics ga = GameAnalytics.GetInstance();
            // While party time is counting (partyTimeRemainingLimit is 0 or more), its count is
            // reported. Otherwise remainingLimit is reported.
            movesRemaining = activeLevel.setting.limitType == ELimitType.MoveLimit ? (partyTimeRemainingLimit >= 0 ? partyTimeRemainingLimit : remainingLimit) : 0;
            if (ga != null)
            {
                // Up to four objectives are reported, and any slot without an objective stays -1.
                // ActiveObjectives[i] is paired with victoryConditions[i], so the conditions list
                // must be at least as long as ActiveObjectives.
                int objective1Amount = -1;
                int objective2Amount = -1;
                int objective3Amount = -1;
                int objective4Amount = -1;
                int objective1Requirement = -1;
                int objective2Requirement = -1;
                int objective3Requirement = -1;
                int objective4Requirement = -1;
                if (ActiveObjectives.Count > 0)
                {
                    objective1Amount = GetObjectiveAmount(ActiveObjectives[0]);
                    objective1Requirement = GetObjectiveRequirement(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue);
                }
                if (ActiveObjectives.Count > 1)
                {
                    objective2Amount = GetObjectiveAmount(ActiveObjectives[1]);
                    objective2Requirement = GetObjectiveRequirement(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue);
                }
                if (ActiveObjectives.Count > 2)
                {
                    objective3Amount = GetObjectiveAmount(ActiveObjectives[2]);
                    objective3Requirement = GetObjectiveRequirement(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue);
                }
                if (ActiveObjectives.Count > 3)
                {
                    objective4Amount = GetObjectiveAmount(ActiveObjectives[3]);
                    objective4Requirement = GetObjectiveRequirement(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue);
                }

                // These stars come from this run's score alone, not from the stored best. Example:
                // 2500 points with thresholds 1000/2000/3000 reports 2, even if 3 stars were
                // earned on an earlier run.
                int starsEarned = 0;
                if (pointsTotal >= activeLevel.setting.score3Star)
                {
                    starsEarned = 3;
                }
                else if (pointsTotal >= activeLevel.setting.score2Star)
                {
                    starsEarned = 2;
                }
                else if (pointsTotal >= activeLevel.setting.score1Star)
                {
                    starsEarned = 1;
                }

                // The level number is sent 1-based. The completion rate is an integer percentage:
                // 3 completions out of 8 plays sends 300/8 = 37.
                ga.LevelComplete(levelInfo.GetSelectedLevelIndex() + 1,
                    strResult,
                    activeLevel.setting.levelType.ToString(),
                    objective1Amount,
                    objective2Amount,
                    objective3Amount,
                    objective4Amount,
                    objective1Requirement,
                    objective2Requirement,
                    objective3Requirement,
                    objective4Requirement,
                    pointsTotal,
                    activeLevel.setting.score1Star,
                    starsEarned,
                    movesRemaining,
                    movesUsed,
                    numMovesPurchased,
                    numBoostersUsed,
                    numLimitsUsed,
                    levelInfo.GetLevelNumOfTimesPlayed(levelIndex),
                    levelInfo.GetLevelNumOfTimesCompleted(levelIndex),
                    100 * levelInfo.GetLevelNumOfTimesCompleted(levelIndex) / levelInfo.GetLevelNumOfTimesPlayed(levelIndex),
                    GameData.Instance.replay ? 1 : 0,
                    (int)(Time.time - levelStartedTime),
                    specialBlocksEarned,
                    specialCombosEarned,
                    coinsTotal);
            }
        }
    }

    /// <summary>
    /// Resets the per-run counters, records the start time, sets the replay flag and sends a
    /// LevelStarted analytics event on device builds.
    /// </summary>
    void UpdateLevelStarted()
    {
        GameData.Instance.sessionLevelsPlayed++;

        specialBlocksEarned = 0;
        specialCombosEarned = 0;
        levelStartedTime = Time.time;

        LevelInfo levelInfo = GameData.Instance.GetLevelInfo();

        // find last level played
        int levelIndex = levelInfo.GetSelectedLevelIndex();
        // Replay is true when the selected index equals the last level played. For example,
        // playing level index 4 twice in a row marks the second run as a replay.
        if (GameData.Instance.lastLevelPlayed == levelIndex)
            GameData.Instance.replay = true;
        else
            GameData.Instance.replay = false;
        Debug.Log("Started. Replay: " + GameData.Instance.replay);

        int victoryTotal = 0;
        if (levelReq > -1)
        {
            victoryTotal = levelReq;
        }
        else
        {
            for (int a = 0; a < activeLevel.victoryConditions.Count; a++)
            {
                victoryTotal += activeLevel.victoryConditions[a].numValue;
            }
        }

        // The objective requirements are gathered the same way as in UpdateLevelCompleted, with -1
        // for any missing slot.
        if ((Application.platform != RuntimePlatform.OSXEditor) && (Application.platform != RuntimePlatform.WindowsEditor))
        {
            GameAnalytics ga = GameAnalytics.GetInstance();
            if (ga != null)
            {
                int objective1Requirement = -1;
                int objective2Requirement = -1;
                int objective3Requirement = -1;
                int objective4Requirement = -1;
                if (ActiveObjectives.Count > 0)
                {
                    objective1Requirement = GetObjectiveRequirement(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue);
                }
                if (ActiveObjectives.Count > 1)
                {
                    objective2Requirement = GetObjectiveRequirement(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue);
                }
                if (ActiveObjectives.Count > 2)
                {
                    objective3Requirement = GetObjectiveRequirement(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue);
                }
                if (ActiveObjectives.Count > 3)
                {
                    objective4Requirement = GetObjectiveRequirement(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue);
                }

                ga.LevelStarted(levelInfo.GetSelectedLevelIndex() + 1,
                    activeLevel.setting.levelType.ToString(),
                    objective1Requirement,
                    objective2Requirement,
                    objective3Requirement,
                    objective4Requirement,
                    activeLevel.setting.score1Star,
                    levelInfo.GetLevelNumOfStarsEarned(levelIndex),
                    levelInfo.GetLevelNumOfTimesPlayed(levelIndex),
                    levelInfo.GetLevelNumOfTimesCompleted(levelIndex),
                    100 * levelInfo.GetLevelNumOfTimesCompleted(levelIndex) / levelInfo.GetLevelNumOfTimesPlayed(levelIndex),
                    GameData.Instance.replay ? 1 : 0);
            }
        }
        // This must stay after the replay comparison above, or every run would count as a replay.
        GameData.Instance.lastLevelPlayed = levelIndex;
    }

    /// <summary>
    /// Holds the remaining move or time limit. The HUD is updated only when the value actually
    /// changes, so assigning the current value sends nothing to Scaleform.
    /// </summary>
    int remainingLimit
    {
        get { return _remainingLimit; }
        set
        {
            if (_remainingLimit != value)
            {
                _remainingLimit = value;
                if (sfUI)
                    sfUI.UpdateLimitInfo(value);
            }
        }
    }

    /// <summary>
    /// Runs before Start. It loads the type settings first, then makes sure a level is selected and
    /// builds the object pools that later effects draw from.
    /// </summary>
    public void Awake()
    {
        LoadTypeSettings();
        // fail-safe
        LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
        // A negative selected index is reset to level 0, so the later level-name and analytics
        // lookups get a valid index.
        if (levelInfo.GetSelectedLevelIndex() < 0) levelInfo.SetSelectLevel(0);
        numBlocksGenerated = new int[gridX];
        timedAudioClipParent = new GameObject("TimedAudio");
        // Each pool is created with 20 instances under its own new parent object, keeping the
        // hierarchy grouped.
        timedAudioClipPool = new ObjectPool(timedAudioClip, 20, timedAudioClipParent);

        particleParent = new GameObject("Particles");
        particleSpriteEffectPool = new ObjectPool(particleSpriteEffect, 20, particleParent);
        particleBackSpriteEffectPool = new ObjectPool(particleBackSpriteEffect, 20, particleParent);
        scoreParent = new GameObject("ScoreParticles");
        particleScoreDisplayPool = new ObjectPool(particleScoreDisplay, 20, scoreParent);

        // With an orthographic transparency sort mode, transparent renderers are ordered by depth
        // along the camera's view axis rather than by distance from the camera position. This
        // keeps overlapping sprites consistent across the board.
        orthoCam.camera.transparencySortMode = TransparencySortMode.Orthographic;
    }

    /// <summary>
    /// Happens when the scene finishes loading. Loads the current level and pieces on the board
    /// </summary>
	void Start()
    {
        // The hint state is reset and the inactivity countdown starts from its full total.
        hintTimer = 0.0f;
        hintFound = false;
        hintShown = false;
        inactivityTimer = inactivityTimerTotal;

        scoreData_ = gameObject.GetComponent<ScoreData>();

        // The grids are allocated before LoadLevel, CreateGrid and ApplyLoadedLevel, which run
        // later in this method.
        BlockGrid = new MatchThreeBlock[gridX, gridY];
        BackGrid = new BackBlock[gridX, gridY];
        propertiesGrid = new GridProperties[gridX, gridY];
        BlockGridHitRecord = new bool[gridX, gridY];
        scoreGrid = new int[gridX, gridY];
        timeGrid = new int[gridX, gridY];
        coinGrid = new int[gridX, gridY];
        fallingBlocks = new List<MatchThreeBlock>();

        // -1 marks that party time has not started. UpdateLevelCompleted tests for 0 or more.
        partyTimeRemainingLimit = -1;

        LoadLevel();	// Tells the stack loader to load the current level

        // An out-of-range background index is logged and replaced with 0. For example, with 5
        // names and background 7, the first name is used.
        if (activeLevel.setting.background >= backgroundSpriteNames.Length)
        {
            Debug.LogError("Background #" + activeLevel.setting.background + " Does not exist!");
            activeLevel.setting.background = 0;
        }

        // Instantiate the level's background and apply its material
        if (levelContainer != null)
        {
            // The level container is instantiated, and its MeshRenderer gets the material named by
            // backgroundSpriteNames.
            GameObject levelGo = Instantiate(levelContainer) as GameObject;
            levelGo.GetComponent<MeshRenderer>().material = Resources.Load<Material>("Cinematics/Materials/" + backgroundSpriteNames[activeLevel.setting.background]);
        }

        // The Scaleform UI lives on the GameData object. Any open popup is closed before the game
        // HUD and quick navigation are shown.
        sfUI = GameData.Instance.GetComponent<ScaleformUI>();
        if (sfUI)
        {
            if (sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
                sfUI.HidePopup();
            
            sfUI.ShowUI(ScaleformUI.UIScreen.GameHUD);
            sfUI.ShowUI(ScaleformUI.UIScreen.GameQuickNav);
            sfUI.ShowPlayButtonsnQuickNav(false);
            sfUI.SetQuickNav(false, true);
            
        }

        // CreateGrid runs before ApplyLoadedLevel, keeping the order in which the board is built
        // and then filled from activeLevel.
        CreateGrid();
        ApplyLoadedLevel();

        powerTilesPendingRemoval = new List<pendingPowerTile>();

        load = base.GetComponent("LoadingScreen") as LoadingScreen;

        uiHeight = 0;
        // The music track is chosen by level type. The AudioSource is enabled only if music is
        // turned on in preferences, then handed to MusicContainer when one exists on this object.
        int musicIndex = (int)activeLevel.setting.levelType;
        if ((musicIndex < musicTracks.GetLength(0)) && (musicTracks[musicIndex] != null))
        {
            GameObject musicTrackObj = (GameObject)Instantiate(musicTracks[musicIndex]);

            AudioSource audioSource = musicTrackObj.GetComponent<AudioSource>();
            audioSource.enabled = GameData.Instance.Prefs.IsMusicEnabled;

            musicContainer = base.GetComponent<MusicContainer>();
            if (musicContainer != null)
                musicContainer.source = audioSource;
        }

        // Cinematics are blocked while a level is being played.
        GameData.Instance.canTriggerCinematics = false;

        // The UI is fetched again before the in-game state is set, so the state is applied to
        // whatever ScaleformUI is current at the end of Start.
        sfUI = GameData.Instance.GetComponent<ScaleformUI>();
        if (sfUI) sfUI.setScaleformState(ScaleformUI.gameStates.InGame);
    }

    /// <summary>
    /// Builds a fresh activeLevel, loads tutorial dialog and forced shuffle blocks for levels not
    /// yet completed, and adds the hammer condition for tile-drop challenge levels.
    /// </summary>
    void LoadLevel()
    {
        GameData.Instance.JustCompletedLevel = false;
		if (sfUI) sfUI.HideUI(ScaleformUI.UIScreen.GameHUD);
        // Global level settings
        disableSceneInteraction(false);

        activeLevel = new LevelData();
        // A non-empty loadTestLevel wins over the selected level. If the name is null, activeLevel
        // stays as a new, unloaded LevelData.
        string levelName = loadTestLevel.Length > 0 ? loadTestLevel : GameData.Instance.GetLevelInfo().GetSelectedLevelName();
        if (levelName != null)
        {
            // Try to load from stack loader
            activeLevel.LoadLevel(levelName, true);
            Debug.Log("MatchThreeGame:LoadLevel - Loaded map " + levelName);
        }

        if (!disableTutorial)
        {
            // Check if player is on Tutorial level
            LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
            Debug.Log(levelInfo.GetLevelState().ToString());
            // Only the Inactive, NotAttempted and Attempted states load tutorial data, and each of
            // them is moved to Attempted. Any other state, such as Complete, skips the tutorial.
            switch (levelInfo.GetLevelState())
            {
                case LevelInfo.LevelState.Inactive:
                case LevelInfo.LevelState.NotAttempted:
                case LevelInfo.LevelState.Attempted:
                    levelInfo.SetLevelState(LevelInfo.LevelState.Attempted);
                    // Tutorial assets use the 1-based level number, so selected index 2 loads
                    // "Level3".
                    int levelIx = levelInfo.GetSelectedLevelIndex() + 1;
                    tutorialDialog.LoadTutorial("Level" + levelIx);
                    // Load input if it exists
                    try
                    {
                        TutorialBlocks.load("Level" + levelIx);
                        forcedBlocks = new List<PuzzlePiece>();
                        int i = 0;
                        // Block entries are read from index 0 upward until getData returns null.
                        while (TutorialBlocks.getData(i) != null)
                        {
                            TutorialBlocks.Data data = TutorialBlocks.getData(i);
                            i++;
                            // Each tutorial enum value is converted by name into the game's enum.
                            // A name with no match throws, which ends the loop in the catch below
                            // and keeps the pieces gathered so far.
                            EBlockType blockType = (EBlockType)Enum.Parse(typeof(EBlockType), Enum.GetName(typeof(TutorialBlocks.EBlockType), data.blockType));
                            EColorType colorType = (EColorType)Enum.Parse(typeof(EColorType), Enum.GetName(typeof(TutorialBlocks.EColorType), data.colorType));
                            forcedBlocks.Add(new PuzzlePiece(blockType, data.number, colorType));
                        }
                    }
                    catch (Exception)
                    {
                        // If TutorialBlocks.load throws, forcedBlocks keeps its earlier value,
                        // because it is only replaced after a successful load.
                        Debug.LogWarning("No tutorial block data for " + name);
                    }
                    break;
            }

            // Clears forced block information for this round if in PartyTime!
            if (activeLevel.setting.levelType == ELevelType.TimeAttack)
            {
                // This reset happens only when the tutorial is enabled.
                forcedBlocks = new List<PuzzlePiece>();
            }
        }

        // Ensure the Hammer challenge level has a victory condition
        if ((activeLevel.setting.victoryType == EVictoryType.TileDrop) && GameData.Instance.GetLevelInfo().IsSelectedLevelAChallenge())
        {
            // A single colourless Hammer piece is required. The Victory branch of moveState
            // removes this condition again once the hammer has been cleared.
            VictoryCondition condition = new VictoryCondition();
            condition.piece = new PuzzlePiece(EBlockType.Hammer, 0, EColorType.None);
            condition.numValue = 1;
            activeLevel.victoryConditions.Add(condition);
        }
    }
}
