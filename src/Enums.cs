// The game's small top-level enums, one block each, written from the values their callers use.

/// <summary>
/// How something died; passed to ControlBase.Die and to the combo and achievement counters.
/// </summary>
public enum DieMode
{
	Alone,
	SmashCharacter,
	Shock,
	Telefrag,
	Bomb,
	Shot,
	Arrow,
	SmashTile,
	Hook,
	Frozen,
	FrozenPlayer,
	SqueezeTile,
	Fire,
	Trapped,
	UnfrozenByPlayer,
	UnfrozenByEnemy,
	Freeze_Player,
	Freeze_Enemy,
	TrapSaw,
	Cleanup
}

/// <summary>
/// Main menu screens (UIManagerMain.EnterGameState / LeaveGameState).
/// </summary>
public enum GameState
{
	Null,
	Intro,
	Start,
	Fall,
	FallEndless,
	Map,
	EndlessMode,
	UpChallenges,
	ChallengesList,
	ChallengesMap,
	Settings,
	EnterCodeDialog,
	Achievements,
	Suits,
	RankingsLevel,
	RankingTopFriends,
	MigrationConnection,
	MigrationDialog
}

/// <summary>
/// Store overlay tabs (UIStoreScreen.OpenStore).
/// </summary>
public enum StoreTab
{
	Null,
	Tokens,
	OutOfLives,
	Stickers,
	OneTimeOffer,
	SpecialOffer,
	SuitDetails,
	SuitDetailsOffer,
	XperiaPromo,
	PromoCodeSpecialSuits,
	PromoCodeDragon,
	PromoCodeUnicorn,
	PromoCodeDino,
	PromoCodeTokens,
	PromoCodeGoldenHeart
}

/// <summary>
/// Sticker album screens (UIManagerAlbum).
/// </summary>
public enum AlbumState
{
	Null,
	ViewAlbum,
	FirstTutorial,
	DuplicatesTutorial,
	ExchangeDuplicates,
	CompletePageTutorial,
	ViewNotifications,
	ViewPicture,
	SwipePack,
	OpenPack,
	ShowPack,
	BuyPack,
	TradeSticker,
	ShowSticker
}

/// <summary>
/// Saves store achievements as int, so new entries go just before MAX and none is ever reordered.
/// MAX is the end marker, not an achievement.
/// </summary>
public enum Achievement
{
	KILL_BOSS_ALL,
	STARS_ALL,
	ALBUM_PAGE_1,
	ALBUM_PAGE_6,
	ALBUM_PAGE_ALL,
	LEVEL_UP_FIRST,
	LEVEL_UP_10,
	LEVEL_UP_50,
	LEVEL_UP_100,
	POINTS_12000,
	POINTS_25000,
	POINTS_30000,
	GEM_LEVEL_5000,
	GEM_LEVEL_10000,
	GEM_LEVEL_15000,
	CHESTS_10,
	CHESTS_50,
	CHESTS_100,
	COMBO_3,
	COMBO_9,
	COMBO_12,
	COMBO_15,
	COMBO_SMASH,
	COMBO_SQUEEZE,
	COMBO_TELEFRAG,
	KILL_ENEMY_50,
	KILL_ENEMY_100,
	KILL_ENEMY_150,
	KILL_ENEMY_200,
	KILL_ENEMY_500,
	KILL_ENEMY_1000,
	KILL_BOSS_NO_DAMAGE,
	INVITE_FRIENDS,
	ENDLESS_DIST_500,
	ENDLESS_DIST_2000,
	ENDLESS_DIST_10000,
	ENDLESS_DIST_20000,
	ENDLESS_DIST_PERFECT_100,
	ENDLESS_DIST_PERFECT_500,
	ENDLESS_DIST_PERFECT_1000,
	ENDLESS_DIST_PERFECT_5000,
	ENDLESS_DIST_TWO_MINUTES_200,
	ENDLESS_DIST_TWO_MINUTES_250,
	ENDLESS_DIST_TWO_MINUTES_300,
	ENDLESS_CHESTS_5,
	ENDLESS_CHESTS_10,
	ENDLESS_CHESTS_50,
	ENDLESS_ENEMIES_100,
	ENDLESS_ENEMIES_500,
	ENDLESS_ENEMIES_2000,
	ENDLESS_DIST_100_GEMS_8000,
	ENDLESS_DIST_100_GEMS_10000,
	ENDLESS_DIST_100_GEMS_12000,
	ENDLESS_COMBO_3X,
	ENDLESS_COMBO_5X,
	ENDLESS_COMBO_7X,
	ENDLESS_COMBO_10X,
	ENDLESS_COMBO_14X,
	ENDLESS_SUIT_SUPER_1,
	ENDLESS_SUIT_SUPER_3,
	ENDLESS_SUIT_SUPER_9,
	UPGRADED_SUIT_1,
	UPGRADED_SUIT_3,
	UPGRADED_SUIT_9,
	MAX
}

/// <summary>
/// In-level cutscenes: C1 level start, C2/C3 level end, C4 boss intro, CE endless.
/// </summary>
public enum CutsceneState
{
	None,
	NoCutScene,
	C1_Dig,
	C1_Fall,
	C1_Stay,
	C2_Move,
	C2_Dig,
	C2_Open,
	C2_Wait,
	C2_End,
	C3_Wait,
	C3_Victory,
	C4_FocusBoss,
	C4_FocusPlayer,
	C4_WaitBoss,
	C4_WaitPlayer,
	CE1_EndlessStart,
	CE2_EndlessEnd
}

public enum GameMode
{
	Story,
	Challenge,
	Endless,
	BonusStage
}

/// <summary>
/// Scenery layer tile ids. The level files are written from these numbers. Fixed by the code:
/// 0 is empty, 2..5 (STONE..CRYSTAL) is solid support, 74..77 are the four teleport colours; the
/// gaps are ids other layers or the code use (9, 10, 14, 16, 66, 68).
/// </summary>
public enum IndexScenery
{
	EMPTY = 0,
	EARTH = 1,
	STONE = 2,
	BOULDER = 3,
	CRATE = 4,
	CRYSTAL = 5,
	EARTH2 = 6,
	SPONGE = 7,
	CLOUD = 9,
	ICE = 11,
	PLATFORM_SIMPLE = 12,
	SPIKES_TOP = 13,
	SPIKES_BOTTOM_HANGING = 15,
	DRAIN = 17,
	DRUM = 18,
	BONUS = 19,
	// Consecutive, in TrapSide order after subtracting TRAP_SAW_WALL_LEFT.
	TRAP_SAW_WALL_LEFT = 20,
	TRAP_SAW_WALL_RIGHT = 21,
	TRAP_SAW_WALL_UP = 22,
	TRAP_SAW_WALL_DOWN = 23,
	// TELEPORT_BLUE + (int)TeleportColor.
	TELEPORT_BLUE = 74
}

/// <summary>
/// Entities layer tile ids. Fixed by the code: 9 golden star, 10 normal star, 14 boss wall,
/// 54 key, 79 suit power-up spot, 81 endless end bonus, and the bonus stage's two random items: 82 the chest
/// (always placed; the stage's one key opens it) and 61 the sticker pack (the stamp, which the bonus stage always
/// shows). GEM_RED and ENEMY_YELLOW start ranges as long as GridWorld's prefab arrays.
/// </summary>
public enum IndexEntities
{
	STAR_GOLD = 9,
	STAR_NORMAL = 10,
	PILLAR_FIRST = 24,
	BOSS_FOREMAN = 25,
	CHEST = 82,
	CHECKPOINT = 27,
	FLOWER = 28,
	FLOWER_RESPAWN = 29,
	COLLECTABLE = 61,
	TOKEN = 31,
	GEM_RED = 33,
	MONKEY_BLUE = 41,
	MONKEY_GREEN = 42,
	MONKEY_YELLOW = 43,
	OPT_NEWROOM = 45,
	OPT_MINUS = 46,
	FRUIT_RED = 49,
	FRUIT_BLUE = 50,
	FRUIT_GREEN = 51,
	FRUIT_YELLOW = 52,
	OPT_PLUS = 53,
	KEY = 54,
	OPT_ZOOM_PLUS = 55,
	OPT_ZOOM_MINUS = 56,
	ENEMY_YELLOW = 100
}

/// <summary>
/// IA layer tile ids. Also in that layer: teleport block ids, 32/40 and 47/48 (mirrored pairs),
/// 63, 64, 70 (world 8 boss) and 80 + (int)Gadget (suit power-ups).
/// </summary>
public enum IndexIA
{
	CLOUD_FIXED = 65,
	CLOUD_RIGHT = 67,
	CLOUD_LEFT = 69,
	TRAP_SAW_WALL_COUNTER_CLOCKWISE = 71
}

/// <summary>
/// Liquid layer tile ids. Also in that layer: 57/58 water, 87 lava, 88 area separator.
/// </summary>
public enum IndexLiquid
{
	DRUM_BEGIN = 59,
	DRUM_END = 60,
	FLOWER_SPAWN = 62,
	FLOWER_RESPAWN = 72
}

public enum IndexRespawn
{
	TILE = 73
}

/// <summary>
/// Endless run screens (UIManagerEndless).
/// </summary>
public enum InGameState
{
	Null,
	Playing,
	Pause,
	Continue,
	EndOfLevelCount,
	EndOfLevelHighScore,
	EndOfLevelRankings
}

/// <summary>
/// Steps of the end-of-run score count.
/// </summary>
public enum ScoreState
{
	Null,
	CountScore,
	ShowPoints,
	ShowBonus,
	ShowHearts,
	NewHighScore,
	CountXP,
	ShowXP
}

/// <summary>
/// World 3 boss tentacle states (TentacleBoss3).
/// </summary>
public enum TentacleState
{
	Searching,
	Waiting,
	AttackForward,
	AttackStay,
	AttackBackward,
	Resting,
	BossHit
}

public enum TileMove
{
	None,
	Fall,
	Left,
	Right
}

/// <summary>
/// Effect played when GridWorld.SetTile places a tile.
/// </summary>
public enum SetTileFX
{
	None,
	Fall,
	PushLeft,
	PushRight
}

public enum TilePush
{
	None,
	Left,
	Right
}

public enum TilePushResult
{
	Ok,
	Denied,
	TryDig,
	Move,
	Success
}

/// <summary>
/// Device-wide suit ownership (GameSaveData.GetSuitState); UnlockedNew until the suit is seen.
/// </summary>
public enum SuitState
{
	Locked,
	UnlockedNew,
	Unlocked
}

/// <summary>
/// Store group of a suit (SuitsAssets.m_suitTags): None for the token suits, Basic, Special for
/// the paid pack, Golden for the one-time offers.
/// </summary>
public enum SuitTag
{
	None,
	Basic,
	Golden,
	Special
}

/// <summary>
/// Per-player suit unlock, saved as int (0 locked, 1 unlocked); merging keeps the higher value.
/// </summary>
public enum SuitType
{
	Locked,
	Unlocked,
	ClassicPlus
}

/// <summary>
/// Reward plume shown over the play field (AnimPlume).
/// </summary>
public enum PlumeType
{
	Points,
	Gems,
	Stamps,
	Key,
	Chest,
	Monkey,
	Fruit,
	Token
}

public enum ChallengeMode
{
	Normal,
	FreeFall,
	RainbowFlower
}

/// <summary>
/// Saved as int; merging keeps the higher value, so the order is progress order.
/// </summary>
public enum ChallengeState
{
	Locked,
	UnlockedNew,
	Unlocked
}

/// <summary>
/// Saved as int; merging keeps the higher value, so the order is progress order.
/// </summary>
public enum WorldState
{
	Locked,
	UnlockedNew,
	Unlocked
}

/// <summary>
/// Saved as int; merging keeps the higher value, so the order is progress order.
/// </summary>
public enum LevelState
{
	Locked,
	UnlockedNew,
	UnlockedNeverPlayed,
	Unlocked
}

public enum StarType
{
	None,
	Normal,
	Golden
}

public enum HapticFeedbackType
{
	Tiny,
	Light,
	Medium,
	Strong,
	Success,
	Warning,
	Failure
}

/// <summary>
/// In-level tutorial hints (UIManagerHUD).
/// </summary>
public enum ShowTutorial
{
	None,
	BasicMove,
	BasicButtons,
	Super
}

/// <summary>
/// Steps of the story tutorial that leads the player to the first suit.
/// </summary>
public enum StorySuitTutorial
{
	Null,
	Stage_2,
	Stage_3,
	Stage_4,
	Stage_5
}

public enum SongType
{
	None,
	Level,
	Boss
}

public enum BootState
{
	Null,
	LoadMainMenu,
	ActivateScene
}

public enum FlowerState
{
	Idle,
	Growing,
	Ready,
	Taken
}

public enum PlatformAxis
{
	Horiz,
	Vert
}

public enum ExpBarType
{
	DoNotShow,
	Notification
}

/// <summary>
/// Endless glue pieces, loaded as "Glue_&lt;name&gt;_NNN": Normal fills space, PowerUp..PowerUp3
/// hold one to three suit power-ups, Key follows a block that has a key.
/// </summary>
public enum EndlessGlueType
{
	Normal,
	PowerUp,
	PowerUp2,
	PowerUp3,
	Key
}

public enum DailyRewardType
{
	Tokens,
	Packs,
	Lives
}

/// <summary>
/// Promo code answers; the server replies with the exact name.
/// </summary>
public enum PromoCodeResult
{
	Error,
	SpecialSuits,
	Dragon,
	Unicorn,
	Dino,
	Tokens,
	GoldenHeart
}

public enum FacebookState
{
	Null,
	RetrieveInfoServer,
	Ready
}

public enum AchievementTabState
{
	Locked,
	Unlocked,
	Unread
}

public enum AnimDeathMode
{
	FallForward,
	FallForwardInverse
}

/// <summary>
/// Bit index in the player's saved prize mask.
/// </summary>
public enum PlayerPrize
{
	FirstPurchase
}

public enum RecordTabType
{
	PlayerRecord
}

public enum FadeMode
{
	Null,
	In,
	Out
}

/// <summary>
/// Compared with QualitySettings.GetQualityLevel().
/// </summary>
public enum GraphicsQuality
{
	Low
}

/// <summary>
/// Fruit and monkey colours; indexes the fruit counters and the fruit HUD arrays.
/// </summary>
public enum MatchColor
{
	Red,
	Blue,
	Green,
	Yellow
}

/// <summary>
/// Indexes GridWorld.m_tileTeleport; IndexScenery.TELEPORT_BLUE + value is the scenery id.
/// </summary>
public enum TeleportColor
{
	Blue,
	Red,
	Green,
	Yellow
}

/// <summary>
/// Cross-promoted games (AskForNewGame, UIMoreGamesButton); "NewGame_Desc" + name is localised.
/// </summary>
public enum NewGame
{
	Game1,
	Game2
}

/// <summary>
/// Entity ids that bosses treat as walls.
/// </summary>
public enum ChangeableTileType
{
	BOSS4_WALL = 14
}
