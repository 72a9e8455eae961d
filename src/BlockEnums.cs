/// <summary>
/// Integer codes shared across the game: tile colours and kinds, board cells, match and move
/// states, level rules, character poses and clothing slots, visual and audio effects, analytics
/// events and social services. Many enums end in a Count member whose value equals the number of
/// entries before it, which suits sizing arrays and bounding loops. Several enums list the same
/// ideas in different orders, so their integer values cannot be cast from one to another.
/// BlockColor's six colours have explicit values 0 to 5.
/// </summary>
public enum BlockColor
{
	Blue = 0,
	Red = 1,
	Green = 2,
	Yellow = 3,
	Purple = 4,
	LightBlue = 5
};

public enum BlockLookUpDirection
{
	Up,
	UpLeft,
	UpRight,
	Blocked,
};

/// <summary>
/// The order is Up, Left, Down, Right (0 to 3). MoveState uses Up, Down, Left, Right (1 to 4), so
/// one cannot be cast into the other.
/// </summary>
public enum Directions
{
	Up,
	Left,
	Down,
	Right
};

public enum PowerMove
{
	FourPerRow,
	FourPerColumn,
	FiveOrMorePerRow,
	FiveOrMorePerColumn,
	Intersection,
};

internal enum VersionCheckStatus
{
	VersionCheckStatus_Idle,
	VersionCheckStatus_Started,
	VersionCheckStatus_NewVersionFound,
};

/// <summary>
/// Count is 6, one past Sad, and is not itself a state.
/// </summary>
public enum EMivilinState
{
	Idle,
	Sick,
	Anxious,
	Hungry,
	Happy,
	Sad,
	Count
};

/// <summary>
/// Values are explicit: YellowTile sits at 14 after Hammer, and None is 15. The colour tiles do not
/// match EColorType (BlueTile is 1, EColorType.Blue is 0), so converting between them needs a table
/// or an offset rather than a cast.
/// </summary>
public enum EUIObjectiveTypes
{
	Score = 0,
	BlueTile = 1,
	GreenTile = 2,
	OrangeTile = 3,
	PinkTile = 4,
	WhiteTile = 5,
	Mud = 6,
	CropBlueberry = 7,
	CropStrawberry = 8,
	CropCarrot = 9,
	CropPotato = 10,
	Logs = 11,
	Rope = 12,
	Hammer = 13,
	YellowTile = 14,
	None = 15,
};

public enum EMarkerState
{
	Blank,
	Inactive,
	Born,
	Active
};

public enum ELevelType
{
	ScoreAttack,
	TimeAttack,
	Mud,
	Alchemy,
	GrowCrops,
	Feed
};

public enum ELimitType
{
	NoLimit,
	MoveLimit,
	TimeLimit
};

/// <summary>
/// Count is 6, the number of mount points before it.
/// </summary>
public enum EMountType
{
	Ground,
	Head,
	Neck,
	RightHand,
	Header,
	Edible,
	Count
};

/// <summary>
/// Normal is 0, the ten pair combos take 1 to 10, None is 11 and Count is 12, so Count also counts
/// None.
/// </summary>
public enum EPowerTileEffectType
{
	Normal,
	PotPotCombo,
	PotBoxCombo,
	PotBookCombo,
	PotTNTCombo,
	BoxBoxCombo,
	BoxBookCombo,
	BoxTNTCombo,
	BookBookCombo,
	BookTNTCombo,
	TNTTNTCombo,
	None,
	Count
};

public enum EGalsafenSlot
{
	Hat,
	Top,
	Bottom,
	Shoes,
	Accessory,
	Count
};

public enum EMivilinAnimTriggers
{
	Idle01,
	Idle02,
	Talk01,
	Talk02,
	HoldingItem,
	Walk,
	Run,
	Timber,
	BrainyHit,
	Jokey,
	HandyTalks,
	Handy,
	Greedy,
	TimberEnd,
	BrainyDizzy,
	Finished,
	EvilLaugh,
	Blank,
	TalkHoldingItem,
	IdleHoldingItem,
	IdleG,
	IdleG2,
	TalkG,
	TalkG2,
	IdleHoldLong,
	TalkHoldingItem2
};

public enum EMivilinAnimTrigger
{
	Happy,
	Happy2,
	Happy3,
	Sad,
	Sad2,
	Eat,
	Mad,
	Excited,
	Header,
	Impatient,
	Flinch,
	PokeLaugh,
	Sick2,
	Count,
};

/// <summary>
/// The six colours are 0 to 5. None (6) and All (7) come before Count, which makes Count 8 rather
/// than the number of colours.
/// </summary>
public enum EColorType
{
	Blue,
	Green,
	Orange,
	Pink,
	White,
	Yellow,
	None,
	All,
	Count
};

/// <summary>
/// The trailing comments give each part's implicit value, and ShoeR and ShoeL continue as 12 and
/// 13.
/// </summary>
public enum EGalsafenPart
{
	Hat,
	Dress, //1
	ArmR_U, //2
	ArmR_L, //3
	ArmL_U, //4
	ArmL_L, //5
	UpperBody, //6
	LowerBody, //7
	LegR_U, //8
	LegR_L, //9
	LegL_U, //10
	LegL_L, //11
	ShoeR,
	ShoeL,
};

/// <summary>
/// The trailing numbers are the implicit values. Inserting a member before the end shifts every
/// later value and leaves those comments stale.
/// </summary>
public enum EGalsafenAnimTriggers
{
	Inactivity,
	ThreeChain,
	SixChain,
	EarningPowerTile,
	CollectingItem,
	LevelComplete,
	LevelFail,
	Celebrate, //7
	Anxious, //8
	Idle, //9
	Idle01, //10
	Idle02, //11
	Idle03, //12
	Walk, //13
	Yawn, //14
	Sad, //15
	Happy01,//16
	Happy02,//17
	Dance,//18
	Talk01,//19
	Talk02,//20
	Cry,//21
	Sweep,//22
	Potion,//23
	Stopwatch,//24
	Pose,//25
	SadStop, // 26
	Impatient,// 27
	HoldBroomTalk,// 28
	HoldBroomIdle,// 29
};

/// <summary>
/// None is 0 and RegularTile is 1. The grouped kinds run through Hammer at 24, making Count 25.
/// </summary>
public enum EBlockType
{
	None,
	RegularTile,
	PowerTileHorizontal,
	PowerTileVertical,
	PowerTileGiftbox,
	PowerTileGiftboxDelay,
	PowerTileSpellbook,
	PowerTileSpellbookDelay,
	PuzzleItem,

	HourGlass,
	Flytrap,

	CropBlueberry,
	CropStrawberry,
	CropCarrot,
	CropPotato,
	Flowers,
	Basket,

	Rubble,

	Ice,
	Whirlpool,
	Flood,
	Ants,

	Firework,
	TNT,
	Hammer,

	Count
};

public enum EClothingType
{
	Hat,
	Dress,
	Skirt,
	Top,
	Bottom,
	Pants,
	Shoes,
	ShoesWithSocks,
	AccHat,
	AccHead,
	AccNeck,
	AccWings,
	AccHand,
	Count,
}

public enum EAccessoryType
{
	Hat,
	Glasses,
	Neck,
	Wings,
	Bracelet,
	Count,
};

/// <summary>
/// Many names repeat in ParticleEffectType but at other positions: FlyingBlue is 15 here and
/// ParticleEffect_FlyingBlue is 17 there, because that enum starts with None and has extra entries.
/// </summary>
public enum ESpriteEffectType
{
	GiftboxCloud,
	GiftboxCloudBig,
	PotionCloud,
	PotionCloudBig,
	PotionLiquid,
	PotionLiquidBig,
	Beam,
	DestroyTile,
	Transition,
	Sparkle,
	TNT,
	FlyingGiftbox,
	FlyingPotHorizontal,
	FlyingPotVertical,
	Impact,
	FlyingBlue,
	FlyingGreen,
	FlyingOrange,
	FlyingPink,
	FlyingWhite,
	FlyingBlueberry,
	FlyingStrawberry,
	FlyingCarrot,
	FlyingPotato,
	FlyingLogs,
	FlyingRope,
	FlyingHammer,
	AttackOrb,
	Butterflies,
	Count
};

public enum EBannerPhrases
{
	Phrase0,
	Phrase1,
	Phrase2,
	Phrase3,
	Phrase4,
	Phrase5,
	Phrase6
};

public enum EGridType
{
	Wall,
	Spawner,
	Gap,
	Exit,
	Count
};

public enum LevelCompletedType
{
	Won,
	Lost,
	Quit
};

/// <summary>
/// EndGameMode lacks FireworkExplode, so from FireworkNumBlocks onward the two enums differ by one
/// (4 here, 3 there).
/// </summary>
public enum EndGameState
{
	None,
	PowerBlockClear,
	PowerBlockGeneration,
	FireworkExplode,
	FireworkNumBlocks,
	FireworkAllBlocks
};

/// <summary>
/// SocialServiceType_Count is 4.
/// </summary>
public enum SocialServiceType
{
	SocialServiceType_Facebook,
	SocialServiceType_Gamecenter,
	SocialServiceType_Hive,
	SocialServiceType_Twitter,
	SocialServiceType_Count
};

public enum EndGameMode
{
	None,
	PowerBlockClearMode,
	PowerBlockGenerationMode,
	FireworkNumBlocksMode,
	FireworkAllBlocksMode,
};

public enum EVictoryType
{
	Score,
	TileClear,
	TileDrop,
};

public enum MatchThreeGameState
{
	None,
	Dragging,
	SelectBlock,
	ResolveMoves,
	RevertMoves,
	CheckMatches,
	BoosterAnim,
	ClearMatches,
	FadeBlocks,
	Falling,
	Stalemate,
	Victory,
	Fail,
	WaitingForTutorial,
	PlayingWinAnimation
};

/// <summary>
/// The Revert members mirror the four moves in the same order, so each revert value is its move
/// plus 4 (Up is 1, RevertUp is 5).
/// </summary>
public enum MoveState
{
	None,
	Up,
	Down,
	Left,
	Right,
	RevertUp,
	RevertDown,
	RevertLeft,
	RevertRight,
	CheckMatches,
	ClearMatches,
	FadeBlocks,
	Falling
};

public enum EAudioClips
{
	Audio_Confirm,
	Audio_Cancel,
	Audio_Error,
	Audio_Button,
	Audio_ViewChange,
	Audio_PurchaseCoins,
	Audio_PurchaseStars,
	Audio_SpendCoins,
	Audio_SpendStars,
	Audio_ObstacleFixedSound,
	Audio_FlowerSound,
	Audio_LevelActivate,
	Audio_LevelAppear,
	Audio_LevelSelected,
	Audio_EpisodeComplete,
	Audio_BloomTime1
};

public enum LorvalorItemState
{
	Display,
	Eating,
};

public enum ParticleEffectType
{
	ParticleEffect_None,
	ParticleEffect_Destroyed,
	ParticleEffect_Transition,
	ParticleEffect_SwapFail,
	ParticleEffect_Sparkle,
	ParticleEffect_TNT,
	ParticleEffect_Horizontal,
	ParticleEffect_HorizontalBig,
	ParticleEffect_Vertical,
	ParticleEffect_VerticalBig,
	ParticleEffect_GiftBox,
	ParticleEffect_GiftBoxBig,
	ParticleEffect_Spellbook,
	ParticleEffect_FlyingGiftbox,
	ParticleEffect_FlyingPotHorizontal,
	ParticleEffect_FlyingPotVertical,
	ParticleEffect_Impact,
	ParticleEffect_FlyingBlue,
	ParticleEffect_FlyingGreen,
	ParticleEffect_FlyingOrange,
	ParticleEffect_FlyingPink,
	ParticleEffect_FlyingWhite,
	ParticleEffect_FlyingBlueberry,
	ParticleEffect_FlyingStrawberry,
	ParticleEffect_FlyingCarrot,
	ParticleEffect_FlyingPotato,
	ParticleEffect_FlyingLogs,
	ParticleEffect_FlyingRope,
	ParticleEffect_FlyingHammer,
	ParticleEffect_Butterflies
};

/// <summary>
/// Tutorial events 1 to 17 take values 15 to 31, and EventCodeCount is 43.
/// </summary>
public enum EventCode
{
	EventCode_BoosterPurchased,
	EventCode_BoosterPurchasedFailed,
	EventCode_GateEncountered,
	EventCode_GateProgress,
	EventCode_GateCleared,
	EventCode_LifeLost,
	EventCode_LifePurchased,
	EventCode_LevelStarted,
	EventCode_LevelCompleted,
	EventCode_OptionsToggled,
	EventCode_SessionLength,
	EventCode_CinematicComplete,
	EventCode_InviteFriend,
	EventCode_GiftReceived,
	EventCode_GiftSent,
	EventCode_TutorialEvent1,
	EventCode_TutorialEvent2,
	EventCode_TutorialEvent3,
	EventCode_TutorialEvent4,
	EventCode_TutorialEvent5,
	EventCode_TutorialEvent6,
	EventCode_TutorialEvent7,
	EventCode_TutorialEvent8,
	EventCode_TutorialEvent9,
	EventCode_TutorialEvent10,
	EventCode_TutorialEvent11,
	EventCode_TutorialEvent12,
	EventCode_TutorialEvent13,
	EventCode_TutorialEvent14,
	EventCode_TutorialEvent15,
	EventCode_TutorialEvent16,
	EventCode_TutorialEvent17,
	EventCode_SessionBegan,
	EventCode_StoreEnter,
	EventCode_StoreLeave,
	EventCode_StoreViewItem,
	EventCode_MainMenuEnter,
	EventCode_MainMenuLeave,
	EventCode_HelpMenuEnter,
	EventCode_HelpMenuLeave,
	EventCode_ClothingPurchased,
	EventCode_IAP,
	EventCode_WardrobeVisited,
	EventCodeCount
}

/// <summary>
/// Explicit values run from 0 to 6, and DataIndex_Count equals 7, the number of entries.
/// </summary>
internal enum DataIndex
{
	DataIndex_InteractSaltIndex = 0,
	DataIndex_InteractQuerySaltIndex = 1,
	DataIndex_GamestateSaltIndex = 2,
	DataIndex_GlobalSaveKeyIndex = 3,
	DataIndex_GlobalSaveSaltIndex = 4,
	DataIndex_SaveKeyIndex = 5,
	DataIndex_SaveSaltIndex = 6,
	DataIndex_Count = 7
}

public enum LoginEventType
{
	LoginEventType_Login,
	LoginEventType_Logout,
	LoginEventType_Count
}

public enum LastPurchaseUI
{
	Unknown,
	PreGame,
	GameHud,
	Nag,
	BoosterShop,
	CostumeShop
}
