/*
 * Declares the shared enumerations: game modes, lobby buttons and forms, item, wear, weapon and
 * accessory kinds, currency sources, social statuses, loading stages, language ids and the numeric
 * result codes in Errors. A member without an explicit value counts up by one from the member
 * before it, or starts at 0 if it is first, so inserting a member renumbers every later member of
 * that enum. Several enums give a second name to an existing value, and Errors carries two
 * complete naming sets over one number range. Enums with matching member names do not always share
 * numbers, so converting between them needs a mapping rather than a cast.
 */
using UnityEngine;

internal enum WinnerType
{
	Me,
	Opponent
}

/// <summary>
/// Every member has an explicit value, so reordering lines keeps each mode's number; None = 0 is
/// also what default(GameType) and an unset field hold.
/// </summary>
internal enum GameType
{
	None = 0,
	Deathmatch = 1,   
	TeamMode = 2,
	GuildMode = 3,
	Lobby = 4,
	Tournament = 5,
    DuelMode = 6,
    Survival = 7
}

/// <summary>
/// Numbered by position from StartGameButton = 0, so GuildWarsButton is 18; a member inserted in
/// the middle shifts the id of every button after it.
/// </summary>
internal enum LobbyBirdId
{
	StartGameButton = 0,
	DeathMatchButton,
	TeamModeButton,
	LobbyReward,
	CreatePersonButton,
	InviteButton,
	InviteFriendsButton,
	ContinueButton,
	PauseButton,
	DailyRewardButton,
	NotEnougthContinue,
	SettingsControlContinue,
	SettingsSoundContinue,
	TournamentButton,
	DuelButton,
    CreateGuildButton,
	DailyQuestContinue,
    SurvivalButton,
    GuildWarsButton,
}

/// <summary>
/// None is -1, so Ammo is 0 and HealthBottle is 2; default(LocationItem) is therefore Ammo, not
/// None, and an unset field reads as Ammo.
/// </summary>
internal enum LocationItem
{
    None = -1,
    Ammo,
    Bird,
    HealthBottle,
    EnergyBottle,
}

/// <summary>
/// Worn slots use 1 to 8 and weapon slots start at 1000, which keeps the two groups apart; MiniGun
/// is set to 1013 directly rather than counted.
/// </summary>
internal enum WearType
{
    None = 0,
    Gloves = 1,
    Ceiling = 2,
    Boots = 3,
    Body = 4,
    Head = 5,
    Leg = 6,
    Face = 7,
    Ring = 8,
    WeaponPrimary = 1000,
    WeaponSecondary = 1001,
    MiniGun = 1013
}

internal enum ArmourType
{
	None = 0,
	Head,
	Chest,
	Hands,
	Legs,
	Feet,
}

internal enum ArtifactType
{
	None = 0,
	Sword,
	AxeOne,
	Bow,
	Arbalet,
	Hummer,
	MegaBlaster,
	EchoMachine,
	Ring,
	Cloak,
	Buckler,
}

internal enum OffencesType
{
	None = 0,
	Insults,
	MobbingThreats,
	Religion,
	EtnosHatred,
	GameRulesOffense,
	Advertising,
	VulgarNick,
	AccountSaleFight,
}

/// <summary>
/// Lower numbers are more severe, from fatal (0) to trace (5); exception sits at 6, above trace, so
/// a test such as level &lt;= warning includes fatal, error and warning but not exception.
/// </summary>
internal enum ErrorLevel
{
	fatal = 0,
	error = 1,
	warning = 2,
	info = 3,
	debug = 4,
	trace = 5,
    exception = 6
}

internal enum IndicatorSlot
{
    None,
    Health,
    Energy,
    Equip,
    Booster,
}

internal enum IndicatorAlign
{
    None,
    Left,
    Right,
    Center
}

/// <summary>
/// Numbered Low 0, High 1, Mid 2, so numeric order does not follow height; compare members by name.
/// </summary>
internal enum BoosterPlace
{
    Low,
    High,
    Mid
}

internal enum PlayerUIState
{
    Base,
    Zoom
}

/// <summary>
/// Count takes the next number after the eight kinds (AdrenalinJet 0 through HealthBottle 7), so
/// Count is 8 and can size an array indexed by kind, and MaxOnLocation is the same 8; new kinds
/// must go before Count to keep this true.
/// </summary>
internal enum IndicatorType
{
    AdrenalinJet,
    EpoJet,
    FocusJet,
    NanoCoatingJet,
    FirstAidKit,
    Maximizer,
    FlakJacket,
    HealthBottle,
    Count,
    MaxOnLocation = Count,
}

public enum GetCurrencySource
{
    None = 0,
    SlotsMiniGame = 1,
    MatchReward = 2,
    Purchase = 3,
    RegistrationBonus = 4,
    RetentionReward = 5,
    AchievementReward = 6,
    DailyQuestReward = 7,
    TournamentReward = 8,
    FriendGift = 9,
    GameWithFriendReward = 10,
    WinnerGameReward = 11,
    Cheat = 12,
    SurvivleTimeBonus = 13,
    PaymentOffer = 14,
    GoldForFriend = 15,
    FyberPrize = 16
}

/// <summary>
/// Hero is a second name for Person (0), so the two compare equal, and ToString on 0 may print
/// either name.
/// </summary>
internal enum EntityType
{
	Person = 0,
	Ammo = 1,
	Weapon = 2,
	WeaponPart = 3,
	Effect = 4,
	Bird = 5,
	Booster = 6,
	Turret = 7,
	Accessory = 8,
	Hero = Person,
}

internal enum DamageReason
{
	PrimaryWeapon = 0,
	SecondaryWeapon = 1,
	Afterburn = 2,
	Healing = 3,
}

/// <summary>
/// Values 1 and 2 are separate bits, so Health | Level gives 3 and each can be tested with a mask.
/// </summary>
internal enum PropertyFlags
{
	Health = 1,
	Level = 2
}

internal enum FxBehaviour
{
    Base = 0,
    FireTarget = 1,
    StandBy = 2,
    PlasmaRay = 3,
    FireTargetMovable = 4,
    ShotFx = 5,
    Flame = 6,
}

/// <summary>
/// Combinable bits: Shop | Accessory is 3. Weapon and Attachments are the same two shop kinds
/// (LobbyShopForm.SetShopType). Discount, Premium and Gold are not bits but shop filter ids, the
/// Id of a filter in the shop data (FormManager.OpenShopFilter): Discount is the sale filter 10,
/// Premium 8, Gold 6 (as CurrencyShopType.Gold).
/// </summary>
[System.Flags]
internal enum FilterType 
{
    Shop = 1,
    Accessory = 2,   
    Weapon = Shop,
    Attachments = Accessory,
    /// <summary>
    /// Under [Flags] the filter ids are still tested as bit sets: Discount is 10 (binary 1010) and
    /// Gold is 6 (binary 0110), and both hold Accessory's bit 2, so HasFlag(Accessory) is true for
    /// them; only an equality test tells a filter id apart from the bits.
    /// </summary>
    Discount = 10,
    Premium = 8,
    Gold = 6,
}

/// <summary>
/// Lobby is 1 here but 0 in LoadingType, and Location is 2 here but 1 there, so convert between the
/// two enums by name, not by casting the number.
/// </summary>
internal enum LoadingStage
{
    Server = 0,
    Lobby = 1,
    Location = 2,
}

internal enum LoadingType
{
    Lobby = 0,
    Location = 1,
}

/// <summary>
/// Values are Windows locale identifiers (LCIDs), with the primary language in the low ten bits and
/// the sublanguage in the bits above: 1033 (0x0409) is language 0x09 with sublanguage 1, and 2052
/// (0x0804) is language 0x04 with sublanguage 2.
/// </summary>
internal enum Codepages : int
{
	Arabic = 1025, // 0x00000401  1025 Arabic
	Bulgarian = 1026, // 0x00000402  1026 Bulgarian
	Taiwanese = 1028, // 0x00000404  1028 Taiwanese
	Czech = 1029, // 0x00000405  1029 Czech
	Danish = 1030, // 0x00000406  1030 Danish
	German = 1031, // 0x00000407  1031 German
	Greek = 1032, // 0x00000408  1032 Greek
	English = 1033, // 0x00000409  1033 English
	Spanish = 1034, // 0x0000040a  1034 Castilian - Spanish
	Finnish = 1035, // 0x0000040b  1035 Finnish
	French = 1036, // 0x0000040c  1036 French
	Hungarian = 1038, // 0x0000040e  1038 Magyar - Hungarian
	Italian = 1040, // 0x00000410  1040 Italian
	Japanese = 1041, // 0x00000411  1041 Japanese
	Korean = 1042, // 0x00000412  1042 Korean
	Dutch = 1043, // 0x00000413  1043 Dutch
	Norway = 1044, // 0x00000414  1044 Norwegian and Bokmål
	Polish = 1045, // 0x00000415  1045 Polish
	Brazilian = 1046, // 0x00000416  1046 Brazilian Portuguese
	Romanian = 1048, // 0x00000418  1048 Romanian
	Russian = 1049, // 0x00000419  1049 Russian
	Croatian = 1050, // 0x0000041a  1050 Croatian
	Swedish = 1053, // 0x0000041d  1053 Swedish
	Thai = 1054, // 0x0000041e  1054 Thai
	Turkish = 1055, // 0x0000041f  1055 Turkish and Ottoman
	Indonesian = 1057, // 0x00000421  1057 Indonesian
	Slovenian = 1060, // 0x00000424  1060 Slovenian
	Latvian = 1062, // 0x00000426  1062 Latvian
	Lithuanian = 1063, // 0x00000427  1063 Lithuanian
	Farsi = 1065, // 0x00000429  1065 Farsi
	Vietnamese = 1066, // 0x0000042a  1066 Vietnamese
	Chinese = 2052, // 0x00000804  2052 Simplified Chinese
	Portuguese = 2070, // 0x00000816  2070 Portuguese
	Serbian = 2074
}

/// <summary>
/// FireTarget is 1 both here and in FxBehaviour, but PlasmaRay is 2 here and 3 there, so a cast
/// between the two enums changes the meaning from 2 upward.
/// </summary>
public enum ShotBehaviourTemp
{
	Standard = 0,
	FireTarget = 1,
	PlasmaRay = 2,
}

internal enum GuiSceneType
{
	Common,
	Lobby,
	Location,
	Start,
	Auth,
	Tutorial,
}

/// <summary>
/// Counts Send 1, Sended 2, Recieve 3, Recieved 4; GroupStatus, LocationFriendStatus and
/// GuildStatus below all put their Recieved at 3.
/// </summary>
internal enum GiftStatus
{
	None = 0,
	Send,
	Sended,
	Recieve,
    Recieved
}

internal enum GroupStatus
{
	None = 0,
	Invitable,
	Invited,
	Recieved,
	InTeam
}

internal enum LocationFriendStatus
{
    None = 0,
    Invitable,
    Invited,
    Recieved,
    Friends
}

/// <summary>
/// Silent is pinned at 4, the same number that counting on from Guild (3) would give; a member
/// inserted before it would also get 4 and share Silent's value.
/// </summary>
internal enum FriendCallback
{
	Normal = 0,
	Gift,
	Group,
    Guild,
    Silent = 4
}

internal enum LoginBlockReason
{
	NoBlock = 0,
	SpeedHack,
	PersonTypeHack,
	UnlimitedAmmoHack,
    AdminBlock,
}

/// <summary>
/// Numbered by position from Location = 0, so default(FormType) is Location and inserting a form
/// shifts the number of every form after it.
/// </summary>
internal enum FormType
{
	Location,
	Lobby,
    CreatePersonForm,
	Top,
	Settings,
	SettingsControls,
	SettingsLanguage,
	SettingsSound,
    SettingsName,
    SettingsControlsLocation,
    SettingsSoundLocation,
    Pause, 
    SelectGameMode,
    TeamModeGame,
    DeathmatchGame,
    DuelGame,
    TournamentGame,
    SurvivalGame,
    GuildWarsGame,
	ShareWithFriends,
    Rating,
	Achievements,
	Rank,
    DailyReward,
    RatingLocation,
    Shop,
    RankLocation,
    Reward,
    Respawn,
	SettingsKeyConfig,
	SettingsKeyConfigLocation,
	LobbyFriendsForm,
	LobbyGroupSearchForm,
    MessageBox,
    NotEnough,
    Minigame,
    TournamentForm,
    TournamentInfoForm,
	DontForgetForm,
	CreateGuildForm,
	AuthForm,
	GuildForm,
	GuildRatingForm,
	CurrencyForm,
	LocationCurrencyForm,
	GuildOptionsForm,
	TutorialForm,
	RatingTutorial,
	DailyQuestForm,
	LocationDailyQuestForm,
	SpecialOffer,
	SpecialItemOffer,
	PaymentConfirm,
	GuildTreasureForm,
	LobbySurvivalForm,
	GuildWarForm,
	FreeAwardForm,
	StartGameShop,
	Login,
	RateApp,
	WatchVideo
}

/// <summary>
/// Gold is 6 and Emerald is 7, and Money is a second name for 7; Gold matches FilterType.Gold,
/// which is also 6.
/// </summary>
internal enum CurrencyShopType
{
	Gold = 6,
	Emerald = 7,
	Money = Emerald,
}

internal enum GuildStatus
{
	None = 0,
	Invitable,
	Invited,
	Recieved,
	InGuild,
	Delete
}

internal enum GuildRequestStatus
{
	None = 0,
	Join,
	Requested,
	Recieve
}

internal enum GuildChallengeStatus
{
	Invite = 0,
	Invited,
	Receive
}
/// <summary>
/// None is -1, so Friends is 0 and default(FreeButtonType) reads as Friends.
/// </summary>
internal enum FreeButtonType
{
	None = -1,
	Friends,
	Gifts,
	Like,
	GameGroup,
	FreeEmeralds,
	Advertisement,
}

/// <summary>
/// Holds two naming sets over one number range. The PascalCase members come first, then SUCCESS = 0
/// restarts the count and the UPPER_SNAKE members reuse the numbers, so Errors.Success ==
/// Errors.SUCCESS. Codes are grouped by explicit starting values (100, 1000, 2000, 2100, 2200 and
/// on). Where names share a value, ToString or Enum.GetName may return either one, and two such
/// names cannot both be case labels in one switch.
/// </summary>
internal enum Errors
{
	Success,
	LogicError,
	InputError,
	UnknownError,
	WLSIsOffline,
	ServerStatusError,
	AlreadySuccess,
	/// <summary>
	/// Later members count on from 100: NotEnoughMoney is 101 and NotEnoughEmerald is 102, the same
	/// values as NOT_ENOUGH_MONEY and NOT_ENOUGH_EMERALD below.
	/// </summary>
	NotEnoughRights = 100,
	NotEnoughMoney,
	NotEnoughEmerald,
	PersonNotFound,
	LoginNotFound,
	UncorrectNick,
	WrongNick,
	NickAlreadyExist,
	IncorrectNick,
	PrisonersCountExceeded,
	PersAlreadyInGame,
	LoginHaveDebt,
	TryHackEnter,
	AddPersonCandidateToQueueFaild,
	NoPlaceOnMap,
	WaitForQueue,
	AllowLogin,
	NotFoundThisRarityItems,
	BonusPackNotFound,
	BonusPackNoItems,
    EmptyStringError,
    AlreadyAvailable,
    ThereIsAForbiddenSymbol,
	NotAllowedLanguageOrSymbol,
	ServerIsOffline,
	MapNotAvailable,
	NotEnoughRank,
    NotEnoughPremium,
	NotEnoughTournamentLifes,
	NotEnoughTournamentTime,
	CanNotDownTarif = 1000,
	ConfirmCredit,
	CanNotExceedCredit,
	ResourceServerUploadFail,
	AlreadyLoading,
	FileIsTooBig,
	InvalidFileFormat,
	FileSizeError,
	BadPassword,
	AlreadyOnline,
	Invalid,
	MustPayCredit,
	LoginExists,
	LoginNameTooShort,
	RealNameTooShort,
	EMailRegistered,
	RegisterCodeNeeded,
	BadRegisterCode,
	RegistrationClosed,
	SecondRegustrationCode,
	NoChangesMade,
	NewEMailAlreadyWaiting,
	FeatureAlreadyBuy,
	HomeAlreadyBuy, 
    LoginBadClientType,
	NegativeBalanceError = 2000,
	OpponentNegativeBalanceError,
	Forgery,
	ActionForbidForObserver,
	/// <summary>
	/// The ten arena members take 2100 to 2109, so CapacityError counts on to 2110; the second set
	/// has an equally long arena run, so CAPACITY_ERROR is also 2110.
	/// </summary>
	ArenaOpenMakeStakeForm = 2100,
	ArenaStakeOnOpponent,
	ArenaInviterDesertir,
	ArenaInviterNotEnoughMoney,
	ArenaTargetDesertir,
	ArenaTargetNotEnoughMoney,
	ArenaLevelsTooDiffetent,
	ArenaInviterAtQueue,
	ArenaTargetAtQueue,
	ArenaImpossible,
	CapacityError,
	WeightError,
	PrisonerCannotTrade,
	CannotTradeWithPrisoner,
	BoundedError,
	ResurrectorTooFar,
	JailerTooFar,
	SellerTooFar,
	TargetTooFar,
	TargetIgnorYou,
	TargetNotFound,
	DinamicMapObject,
	AddMyselfToFriends,
	AddMyselfToIgnorList,
	FreePlaceError = 2200,
	StackError,
	StackSizeError,
	LevelError,
	SocialStatusError,
	WarStatusError,
	SkillsError,
	AmmoError,
	EqualWeaponError,
	PlaceBusyError,
	TwoHandedWeaponError,
	NoWeaponError, 
	AmmoNotNeededError,
	IncompatibleAmmoError,
	OldAmmoFreePlaceError,
	TwoHandWeaponSkillNeeded,
	ItemIsBroke,
	ArmourTypeError,
	PetInBattle,
	PetTypeIdError,
	NotAvailableSlot,
	InadmissibleSlot,
	NullReferenceExeption,
	IncorrectPlace, 
	PetDressedSameItemType,
	LockTypeError,
	InsuranceCountError,
	MountCooldownError,
	ReputationError,
	NoPlaceForSecondary,
	BagIsFull, 
	RecipientNotFound = 2231,
	SendSelfProhibited,
	RepeatedMailReturn,
	MailNotEmpty,
	MailRequisitioned,
	IsSystemMail,
	AvailableDataError,
	NeedLearnPrimarySkill,
	PkLevelTooBig,
	ExchangeItemError,
	RepairNothing,
	NotEnoughItemsForUpdate,
	PriceError,
	ItemCantBeTransformed,
	ItemForTransformNotFound,
	TransformTypeIsNotSupported,
	ConfirmError,
	CantBeInsured,
	ShouldBePassive,
	QuestNotFinished,
	MaxTrackedQuestCount,
	AlreadyInGuild = 2252,
	AlreadyInGuildNotAuthorized,
	PersonAlreadyInGuild,
	GuildNotAuthorized,
	PersonOffline,
	CantDeleteGuildCreator,
	CantChangeCreatorRank,
	CantPromote,
	CantDemote,
	MaxSizeReached,
	GuildNameExist,
	IncorrectGuildName,
	TargetHasGroup,
	TooManyGroupMates,
	CanNotAddSelf,
	TargetAlreadyInYourGroup,
	FriendExists,
	AlreadyInPrison,
	NotInPrison,
	PageCountIsMax,
	SexError,
	LuckError,
	BadPeriod = 2300,
	ItemNotExists,
	ItemCountExceeded,
	BuyOwnLotProhibited,
	BadAuctionNumber,
	BadBidSize,
	BadBidStep,
	NotEnoughArrowCount,
	NotEnoughAmmoCount,
	PetHaveAssets,
	PetActive,
	PriceTypeError,
	WrongPriceType,
	ItemInAuction,
	RepeatBid,
	CooldownNotFinished,
	BadTarget,
	NeedConfirm,
	NoEffect,
	NotEnoughMana,
	NoWear,
	NoWeapon,
	CanNotUseForThisTarget,
	PersonBusy,
	MapObjectInPoint,
	MonsterInPoint,
	PersonInPoint,
	PetInPoint,
	AnavailablePoint,
	NeedTargetMana,
	LotSomeoneBuys,
	NoSetAsset,
	NoAssetInMount,
	/// <summary>
	/// InvalidPetType is 2399 and InvalidGrowthType is 2400, the value that INVALID_PET_GROWTH_TYPE
	/// also uses.
	/// </summary>
	InvalidPetType = 2399,
	InvalidGrowthType = 2400,
	Pet2GenCanNotReproduce,
	PetLowLevelForReproduce,
	ExceedReproduceCounter,
	OwnerLowLevelForPetReproduce,
	NeedVariousPetOwnerForReproduce,
	NeedIdenticalPetType,
	IdenticalSexErrorForReproduce,
	OwnerInJail,
	OwnerNegativeBalance,
	NotSuitableItemType,
	WrongLevelOfPetsForCombine,
	NeedTwoPetsForCombine,
	NeedKeyForCombine,
	DifferentGenerationOfPets,
	PetCombineFailed,
	PetCombineAlreadyStarted,
	NoPets,
	AlreadyAdvance,
	PersonRunAway,
	ReproduceCanceled,
	SelfRunAwayWarning,
	SelfRunAwayError,
	WaitForPetOwnerAnswer,
	ManyReproducesError,
	InterruptByOtherSide,
	IsNotPet,	
	SecondPersonOffline,
	RenameError,
	PetIsDead,
	OutsiderPetError,
	TransientItem,
    UpgradeReject,
	PersonFromAnotherServer = 2500,
	PersonOnCrossServer = 2501,
	CreationResultSendToPost = 2502,
	CreationResultLost = 2503,
	CancelMoveItemError = 2600,
	BuySkillError,
	GameServerIsDisable = 2700,
	GameServerWait,
	GamePersonNotRequire,
	GamePersonLeaver,
	GameInability,
	GameDisable,
	GameGroupSize,
	GameInabilityPvPPvE,
	NoHorseToJump = 2800,
	RecoveryLogin,
	LoginOffline,
    SocketCreationFailed = 2900,
    SocketAlreadyMax,
    SocketLowUpgradeLevel,
    /// <summary>
    /// Has no value of its own, so it counts on from SocketCreationFailed = 2900: SocketAlreadyMax
    /// is 2901, SocketLowUpgradeLevel 2902 and ITEM_LOCK 2903.
    /// </summary>
    ITEM_LOCK,

	/// <summary>
	/// Setting 0 again restarts the numbering; C# allows duplicate enum values, so names from here
	/// on can share a number with a name above.
	/// </summary>
	SUCCESS = 0,
	LOGIC_ERROR = 1,
	INPUT_ERROR = 2,
	UNKNOWN_ERROR = 3,
	WLS_IS_OFFLINE = 4,
	SERVER_STATUS_ERROR = 5,
	ALREADY_SUCCESS = 6,

	//Информация о доступе
	NOT_ENOUGH_RIGHTS = 100,
	NOT_ENOUGH_MONEY = 101,
	NOT_ENOUGH_EMERALD = 102,
	PERSON_NOT_FOUND = 103,
	LOGIN_NOT_FOUND = 104,
	UNCORRECT_NICK = 105,
	INVALID_PERS_NAME = 106,
	PERSON_ALREADY_EXISTS = 107,
	INCORRECT_NICK = 108,
	PRISONERS_COUNT_EXCEEDED = 109,
	PERS_ALREADY_IN_GAME = 110,
	LOGIN_HAVE_DEBT = 111,
	TRY_HACK_ENTER = 112,
	ADD_PERS_CANDIDATE_TO_QUEUE_FAILD = 113,
	NO_PLACE_ON_MAP = 114,
	WAIT_FOR_QUEUE = 115,
	ALLOW_LOGIN = 116,
	NOT_FOUND_THIS_RARITY_ITEMS = 117,
	BONUS_PACK_NOT_FOUND = 118,
	BONUS_PACK_NO_ITEMS = 119,
    EMPTY_STRING_ERROR = 120,
    ALREADY_AVAILABLE = 121,
    THERE_IS_FORBIDDEN_SYMBOL = 122,
    NOT_ALLOWED_LANGUAGE_OR_SYMBOL = 123,

	//Сообщения тарифа
	CAN_NOT_DOWN_TARIFF = 1000,
	CONFIRM_CREDIT,
	TO_BIG_CREDIT_FOR_TARIFF_TYPE,
	RESOURCE_SERVER_UPLOAD_FAIL,
	FILE_ALREADY_LOADING,
	FILE_IS_TOO_BIG,
	INVALID_FILE_FORMAT,
	FILE_DIMENSIONS_ERROR,
	BAD_PASSWORD,
	ALREADY_ONLINE,
	INVALID,
	MAST_PAY_CREDIT,
	ERROR_LOGIN_EXISTS,
	ERROR_LOGIN_NAME_TOO_SHORT,
	ERROR_REAL_NAME_TOO_SHORT,
	ERROR_EMAIL_EXISTS,
	ERROR_REGISTER_CODE_NEEDED,
	ERROR_BAD_REGISTER_CODE,
	ERROR_REGISTERATION_CLOSED,
	ERROR_SECOND_REGISTER_CODE,
	ERROR_NO_CHANGES_MADE,
	ERROR_NEW_EMAIL_ALREADY_WAITING,
	FEATURE_ALREADY_BUY,
    HOME_ALREADY_BUY,
    LOGIN_CAN_NOT_USE_THIS_CLIENT,

	//Цезарь
	NEGATIVE_BALANCE_ERROR = 2000,
	OPPONENT_NEGATIVE_BALANCE_ERROR,
	FORGERY_ERROR,
	ACTION_FORBID_FOR_OBSERVER,

	//Арена
	ARENA_OPEN_MAKE_STAKE_FORM = 2100,
	ARENA_STAKE_ON_OPPONENT,
	ARENA_INVITER_DESERTIR,
	ARENA_INVITER_NOT_ENOUGH_MONEY,
	ARENA_TARGET_DESERTIR,
	ARENA_TARGET_NOT_ENOUGH_MONEY,
	ARENA_LEVELS_TOO_DIFFERENT,
	ARENA_INVITER_AT_QUEUE,
	ARENA_TARGET_AT_QUEUE,
	ARENA_IMPOSSIBLE,

	CAPACITY_ERROR,
	WEIGHT_ERROR,
	PRISONER_CANNOT_TRADE,
	CANNOT_TRADE_WITH_PRISONER ,
	BOUNDED_ERROR,
	RESURRECTOR_TOO_FAR,
	JAILER_TOO_FAR,
	SELLER_TOO_FAR,
	TARGET_TOO_FAR,  
	TARGET_IGNOR_YOU,
	TARGET_NOT_FOUND,
	DINAMIC_MAP_OBJECT,
	TARGET_IN_SINGLE_GAME,
	TARGET_IN_MULTIPLAYER_GAME,

	FREE_PLACE_ERROR = 2200,
	STACK_ERROR,
	STACK_SIZE_ERROR,
	LEVEL_ERROR,
	SOCIAL_STATUS_ERROR,
	WAR_STATUS_ERROR,
	SKILLS_ERROR,
	AMMO_ERROR,
	EQUAL_WEAPON_ERROR,
	PLACE_BUSY_ERROR,
	TWO_HANDED_WEAPON_ERROR,
	NO_WEAPON_ERROR, 
	AMMO_NOT_NEEDED_ERROR,
	INCOMPATIBLE_AMMO_ERROR,
	OLD_AMMO_FREE_PLACE_ERROR,
	NO_TWO_HANDED_SKILL,
	ITEM_IS_BROKE,
	ARMOUR_TYPE_ERROR,
	PET_IN_BATTLE,
	PET_TYPE_ERROR,
	NOT_AVAILABLE_SLOT,
	INADMISSIBLE_SLOT,
	NULL_REFERENCE_EXEPTION,
	INCORRECT_PLACE, 	
	PET_DRESSED_SAME_ITEM_TYPE,
	LOCK_TYPE_ERROR,
	INSURANCE_COUNT_ERROR,
	MOUNT_COOLDOWN_ERROR,
	REPUTATION_ERROR,
	NO_PLACE_FOR_SECONDARY,
	BAG_IS_FULL, 

	RECIPIENT_NOT_FOUND = 2231,
	SEND_SELF_PROHIBITED,
	REPEATED_MAIL_RETURN,
	MAIL_HAS_ASSET,
	MAIL_REQUISITIONED,
	IS_SYSTEM_MAIL,
	AVAILABLE_DATA_ERROR,
	NEED_PRIMARY_SKILL,
	PK_LEVEL_TOO_BIG,
	EXCHANGE_ITEM_ERROR,
	REPAIRE_DONT_NEED,
	NOT_ENOUGH_ITEMS_FOR_UPDATE,
	PRICE_ERROR,
	CANT_UPGRADE_ERROR,
	ITEM_FOR_UPGRADE_NOT_FOUND,
	UPGRADE_TYPE_IS_NOT_SUPPORTED,
	CCNFIRM_ERROR,
	ITEM_CANT_BE_INSURED,
	SHOULD_BE_PASSIVE,
	QUEST_NOT_FINISHED,
	MAX_TRACKED_QUEST_COUNT,
	ALREADY_IN_GUILD_ERROR = 2252,
	IN_GUILD_NOT_AUTH_ERROR,
	PERS_IN_SOME_GUILD_ERROR,
	NOT_AUTH_GUILD_ERROR,
	PERS_OFFLINE_ERROR,
	CANT_DEL_CREATOR_ERROR,
	CANT_RANK_CREATOR_ERROR,
	CANT_PROMOTE_ERROR,
	CANT_DEMOTE_ERROR,
	MAX_SIZE_REACHED_ERROR,
	GUILD_NAME_EXIST_ERROR,
	INCORRECT_GUILD_NAME_ERROR,
	TARGET_HAS_GROUP,
	TOO_MANY_GROUP_MATES,
	CANT_ADD_SELF,
	ALREADY_IN_YOUR_GROUP_ERROR,
	FRIEND_EXISTS,
	ROLE_CAN_ERROR,
	TARGET_ALREADY_IN_GUILD,
	GUILD_REQUEST_NOT_FOUND,
	ALREADY_HAVE_REQUEST_ERROR,
	GUILD_NOT_FOUND,
	LOW_RATING_FOR_GUILD,
	EXCLUDE_ERROR,
	BAD_PERIOD = 2300,
	ITEM_NOT_EXISTS,
	ITEM_COUNT_EXCEEDED,
	BUY_OWN_LOT_PROHIBITED,
	BAD_AUCTION_NUMBER,
	BAD_BID_SIZE,
	BAD_BID_STEP,
	NOT_ENOUGH_ARROW_COUNT,
	NOT_ENOUGH_AMMO_COUNT,
	PET_HAVE_ASSETS,
	PET_ACTIVE,
	MONEY_COTEGORY_ERROR,
	NPC_ERROR_CURRENCY,
	ITEM_IN_AUCTION,
	REPEAT_BID,
	COOLDOWN_NOT_FINISHED,
	BAD_TARGET,
	NEED_CONFIRM,
	NO_EFFECT,
	NOT_ENOUGH_MANA,
	NO_WEAR,
	NO_WEAPON,
	CAN_NOT_USE_FOR_THIS_TARGET,
	PERSON_BUSY = 2322,
	MAP_OBJECT_IN_POINY = 2324,
	MONSTER_IN_POINY,
	PERSON_IN_POINY,
	PET_IN_POINY,
	ANAVAILABLE_POINT,
	LOT_SOMEONE_BUYS = 2330,
	NOT_ENOUGH_PLACE_IN_BAG = 2336,
	NO_ASSET_IN_MOUNT = 2332,
	ASSET_ALREADY_ON_ANVIL,
	NOT_POSSIBLE_ANVIL,
	MAX_ANVIL_ERROR,
	NOT_ENOUGH_SPACE,
	INVALID_PET_GROWTH_TYPE = 2400,
	PET_2_GEN_CAN_NOT_REPRODUCE,
	PET_LOW_LEVEL_FOR_REPRODUCE,
	EXCEED_REPRODUCE_COUNTER,
	OWNER_LOW_LEVEL_FOR_PET_REPRODUCE,
	NEED_VARIOUS_PET_OWNER_FOR_REPRODUCE,
	NEED_IDENTICAL_PET_TYPE,
	IDENTICAL_SEX_ERROR_FOR_REPRODUCE,
	OWNER_IN_JAIL,
	OWNER_NEGATIVE_BALANCE,
	NOT_SUITABLE_ITEM_TYPE,
	WRONG_LEVEL_OF_PETS_FOR_COMBINE,
	NEED_TWO_PETS_FOR_COMBINE,
	NEED_KEYS_FOR_COMBINE,
	DIFFERENT_GENERATION_OF_PETS,
	PET_COMBINE_FAILED,
	PET_COMBINE_ALREADY_STARTED,
	NO_PETS,
	ALREADY_ADVANCE,
	PERSON_RUN_AWAY,
	REPRODUCE_CANCELED,
	SELF_RUN_AWAY_WARNING,
	SELF_RUN_AWAY_ERROR,
	WAIT_FOR_PET_OWNER_ANSWER,
	MANY_REPRODUCES_ERROR,
	INTERRUPT_BY_OTHER_SIDE,
	IS_NO_PET,
	SECOND_PERSON_OFFLINE,
	RENAME_ERROR,
	PET_IS_DEAD,
	OUTSIDER_PET_ERROR,
	TRANSIENT_ITEM_ERROR,
	PERSON_FROM_ANOTHER_SERVER = 2500,
	PERSON_ON_CROSS_SERVER = 2501,
	CREATION_RESULT_SEND_TO_POST = 2502,
	CANCEL_MOVE_ITEM_ERROR = 2600,
	BUY_SKILL_ERROR,
	PERSON_STUNNED,
	NEED_TO_KILL_GUARDS,
	TIME_IS_OVER,
	GAME_SERVER_IS_DISABLE = 2700,
	GAME_SERVER_WAIT,
	GAME_PERSON_NOT_REQUIRE,
	GAME_PERSON_LEAVER,
	GAME_INABILITY,
	GAME_DISABLE,
	/// <summary>
	/// These land on 2800 and 2801, the values of NoHorseToJump and RecoveryLogin above, so those
	/// pairs compare equal.
	/// </summary>
	YOUR_GUILD_IS_NOT_IN_TOP_1_DAYS = 2800,
	YOUR_GUILD_IS_NOT_IN_TOP_1_WEEK,
}

/// <summary>
/// Values are 0 and 1, not the 2800 and 2801 of the matching Errors codes, so an Errors value
/// cannot be cast to this enum.
/// </summary>
internal enum MessageBoxContent
{
	YourGuildIsNotInTop1Days = 0,
	YourGuildIsNotInTop1Week
}

internal enum ChannelEvents
{
	ChatMessage
}

internal enum ChatMessageType
{
	Person,
	Clan,
	Channel,
	Group,
	Trade,
	Administration
}

internal enum ChatMessageLoginType
{
	Authorized = 0,
	Unauthorized
}

internal enum ProfileViewType
{
	Location = 0,
	Lobby
}

/// <summary>
/// Primary is 1 here, while WearType.WeaponPrimary is 1000 and DamageReason.PrimaryWeapon is 0, so
/// the three enums cannot be swapped by number.
/// </summary>
internal enum WeaponSlot
{
	None,
	Primary,
	Secondary,
}

/// <summary>
/// Counted from Sale = 0; Inventory (11) comes after Last (10), so Last is not the highest value.
/// </summary>
internal enum ShopCategoryId
{
	Sale,
	Runes,
	Accessories,
	Boosters,
	Mainform,
	VIP,
	Tariff,
	Home,
	Horse,
	CurrencyForm,
	Last,
	Inventory,
}

internal enum PayItemGameScene
{
	Location,
	Lobby,
	Inventory,
	MainForm
}

/// <summary>
/// Shares names with AccessoryModelType but not their order: Barrel is 4 here and 0 there, Grip 1
/// here and 2 there, so convert by name.
/// </summary>
internal enum AccessoryType
{
	None,
	Grip,
	SideGrip,
	Stock,
	Barrel,
	Lens,
	Lasersight,
	Flashlight,
	EnergyBattery,
	GunHelp,
	ScopeHelp,
	Suppressor,
	Head,
}

internal enum PriceType
{
	None,
	Gold,
	Silver
}

internal enum TransactionError
{
	TransactionIdInProcessError = 4001,
}

internal enum PayItemType
{
	CanBuy,
	Bought,
	OwnedByMe,
	CanNotBuyForMe,
	CanNotBuy,
	MayBuyMore,
    NotInTariff
}

internal enum PriceCipher
{
	None,
	Default,
	Alternate
}

/// <summary>
/// BarrelColor and AccessoryColor list the same six colours in the same order, Orange 0 to Red 5,
/// so a cast between them keeps the colour.
/// </summary>
internal enum BarrelColor
{
	Orange,
	DarkViolet,
	Green,
	Blue,
	Pink,
	Red
}

internal enum AccessoryColor
{
	Orange,
	DarkViolet,
	Green,
	Blue,
	Pink,
	Red
}

internal enum TakeAccessoryReason
{
	NONE,
	IN_MAIL,
	MOVE_TO_AUCTION,
	NEW_COLOR,
	REMOVE_ACCESSORY
}

public enum AccessoryModelType
{
	Barrel,
	Stock,
	Grip,
	Sight,
	Flashlight,
	BatteryHelper,
	Suppressor,
	ScopeHelper,
	GunHelper,
	SideGrip
}

/// <summary>
/// none, success and stealth are 0, 1 and 2 in both this enum and UseLocationItemResult; from 3 on
/// the two differ (moneyError versus loockError).
/// </summary>
public enum BuyLocationItemResult 
{
	none,
	success,
	stealth,
	moneyError,
	durabilityFull
}

public enum UseLocationItemResult 
{
	none,
	success,
	stealth,
	loockError,
	slotsFull
}

/// <summary>
/// Values rise from USER to ADMIN, so a test such as level &gt;= MODERATOR also admits ADMIN.
/// </summary>
public enum ChatLevel
{
	USER = 0,
	MODERATOR = 1,
	ADMIN = 2
}

public enum NotEnoughType
{
    RespawnAfterDeath,
    RespawnBundles,
    ContinueButton,
    NotEnough,
    MiniGameAmmo,
    ShotAmmo
}

public enum ChatType
{
	AllChat,
	PrivateChat,
	ClanChat
}

public enum TransitionPortalFxType
{
	dribble,
	exit
}
