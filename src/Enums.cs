/*
 * Declares the enumerations shared by the event checks, combat, input, UI and economy code. Every
 * member has an explicit number, so a member's value does not depend on where it is listed, and
 * several enums leave gaps or list members out of numeric order. Wherever an enum is cast to or
 * from int, these numbers are what is produced or accepted. Many enums put an Unknown or None
 * member at 0, which is also what an uninitialised field of that type holds.
 */
#nullable disable
/// <summary>
/// Success is 0, so default(FailReason) and an unset field read as Success rather than Unknown. The
/// other members run from 1 to 77 with no gaps.
/// </summary>
public enum FailReason
{
	Success = 0,
	Unknown = 1,
	NullEvent = 2,
	TestEvent = 3,
	Readiness = 4,
	OccurenceNotMatch = 5,
	CategoryNotMatch = 6,
	MaxTrigger = 7,
	TriggerFrequency = 8,
	Contraband = 9,
	NotContraband = 10,
	DirectEvent = 11,
	OnlyExplore = 12,
	AmbushCamp = 13,
	Build = 14,
	News = 15,
	NodeCondition = 16,
	NodeUnrest = 17,
	VisitedNode = 18,
	CityEventTypeLeave = 19,
	CityEventTypeEnter = 20,
	CityEventTypeNone = 21,
	CityEventTypeStartCamp = 22,
	CityEventTypeEndCamp = 23,
	RegionNews = 24,
	RegionUnrest = 25,
	VisitedRegion = 26,
	RegionDoesNotMatch = 27,
	/// <summary>
	/// These members match the comparison members of Relation by name but not by number or order.
	/// Relation.Less is 3, and adding 28 to it gives 31, which is VariableGreater here, not
	/// VariableLess. Mapping between the two enums therefore needs an explicit switch and not
	/// arithmetic on the int values.
	/// </summary>
	VariableUnknownRelation = 28,
	VariableEqual = 29,
	VariableNotEqual = 30,
	VariableGreater = 31,
	VariableGreaterOrEqual = 32,
	VariableLess = 33,
	VariableLessOrEqual = 34,
	SomeOrLogic = 35,
	IsPrologue = 36,
	IsVanilla = 37,
	Date = 38,
	Perk = 39,
	DeployableCompanion = 40,
	CompanionExists = 41,
	MissingCompanion = 42,
	CompanionHealth = 43,
	CompanionStat = 44,
	EventTriggerCount = 45,
	Codex = 46,
	Faction = 47,
	Rumor = 48,
	ComitatusProperty = 49,
	CompanionProperty = 50,
	CrewProperty = 51,
	LeaderProperty = 52,
	CCProperty = 53,
	CharacterStatusProperty = 54,
	CompanionStatusProperty = 55,
	Task = 56,
	JournalAny = 57,
	JournalQuality = 58,
	JournalObjective = 59,
	SettlementType = 60,
	LeaderCalling = 61,
	LeaderRace = 62,
	LeaderBackground = 63,
	LeaderAmbition = 64,
	Goods = 65,
	Item = 66,
	Gear = 67,
	Equipment = 68,
	Passenger = 69,
	EventFilter = 70,
	POILogic = 71,
	SettlementLogic = 72,
	Camping = 73,
	TaskLevel = 74,
	TaskStatus = 75,
	TaskType = 76,
	Achievement = 77
}

/// <summary>
/// Most states come in Avail/Target pairs on consecutive numbers, such as MoveAvail 1 with
/// MoveTarget 2, up to RFAvail 7 with RFTarget 8. The Field states from 9 onward do not follow that
/// pairing.
/// </summary>
public enum FieldHighlight
{
	None = 0,
	MoveAvail = 1,
	MoveTarget = 2,
	EnemyAvail = 3,
	EnemyTarget = 4,
	FriendlyAvail = 5,
	FriendlyTarget = 6,
	RFAvail = 7,
	RFTarget = 8,
	FieldSelect = 9,
	FieldAvail = 10,
	FieldActive = 11,
	EmptyTarget = 12,
	OffTarget = 13,
	Immovable = 14
}

/// <summary>
/// BothPlayer is 0, so an unset FightMode field means BothPlayer.
/// </summary>
public enum FightMode
{
	BothPlayer = 0,
	AI = 1,
	BothAI = 2
}

/// <summary>
/// Values are not positions: casting Rare to int yields 30, not 1. No member is 0, so
/// default(FreqChance) has no name and Enum.IsDefined reports false for it.
/// </summary>
public enum FreqChance
{
	VeryRare = 5,
	Rare = 30,
	Common = 100
}

/// <summary>
/// The digit in each name is the member's position, while its value is a separate number: Fresh2 is
/// listed third but (int)Fresh2 is 22. Values rise with the digit, so comparing two members
/// numerically orders them the same way. No member has the value 0.
/// </summary>
public enum FreshCategoryDay
{
	Fresh0 = 5,
	Fresh1 = 12,
	Fresh2 = 22,
	Fresh3 = 35,
	Fresh4 = 55
}

public enum GameLogType
{
	People = 0,
	Chart = 1,
	Codex = 2,
	Journal = 3,
	Faction = 4,
	Gear = 5,
	Lock = 6,
	Date = 7,
	Warning = 8
}

/// <summary>
/// Unknown is 0, so an unset GameMode is Unknown rather than Prologue or Vanilla.
/// </summary>
public enum GameMode
{
	Unknown = 0,
	Prologue = 1,
	Vanilla = 2
}

/// <summary>
/// Values rise by one in listed order, from Loading at 0 to UnloadingCombat at 22. A numeric
/// comparison between two phases therefore matches their order in this list. A phase inserted
/// between two others has no free number between them, so keeping that ordering would mean
/// renumbering every later member by hand.
/// </summary>
public enum GamePhase
{
	Loading = 0,
	Starting = 1,
	Disclaimer = 2,
	DisclaimerEnd = 3,
	StartLogoVideo = 4,
	LogoVideo = 5,
	FirstQuote = 6,
	FirstQuoteStop = 7,
	StartIntroVideo = 8,
	IntroVideo = 9,
	StartMainMenu = 10,
	MainMenu = 11,
	NewGameQuote = 12,
	NewGameQuoteStop = 13,
	VanillaQuote = 14,
	VanillaQuoteStop = 15,
	CampFire = 16,
	VagrusCreation = 17,
	StartNewGame = 18,
	Playing = 19,
	LoadingCombat = 20,
	HeroCombat = 21,
	UnloadingCombat = 22
}

/// <summary>
/// Unknown is 0, so an unset gear category is Unknown rather than Weapon.
/// </summary>
public enum GearCategory
{
	Unknown = 0,
	Weapon = 1,
	Armor = 2,
	Misc = 3
}

/// <summary>
/// Unknown and All take 0 and 1, then the groups jump to 100 to 103. Values 2 to 99 are unused, so
/// casting any int in that range gives an unnamed value.
/// </summary>
public enum GoodsCatGroup
{
	Unknown = 0,
	All = 1,
	Foods = 100,
	Raw = 101,
	Metals = 102,
	Crafted = 103
}

/// <summary>
/// The int 1 is RawMaterials here but All in GoodsCatGroup, so the two enums cannot be converted
/// into each other by cast.
/// </summary>
public enum GoodsCategory
{
	Unknown = 0,
	RawMaterials = 1,
	CraftedGoods = 2,
	Food = 3,
	Drinks = 4,
	OtherFoodLike = 5,
	Supply = 6,
	Crystals = 7,
	Metal = 8,
	UltraRareMetal = 9,
	RareCrafted = 10
}

public enum HFType
{
	Hunting = 0,
	Foraging = 1,
	OddJobs = 2,
	Healing = 3,
	Scout = 4
}

/// <summary>
/// None is 0, so an unset restriction means None.
/// </summary>
public enum HealRestriction
{
	None = 0,
	NoMPOption = 1,
	NoHeal = 2
}

/// <summary>
/// Unknown is 0, so an unset Health value is Unknown rather than Maximum.
/// </summary>
public enum Health
{
	Unknown = 0,
	Maximum = 1,
	AnyHurt = 2,
	Hurt = 3,
	Wounded = 4,
	SeverelyWounded = 5,
	MortallyWounded = 6,
	MarkedToKill = 7,
	HealAction = 8
}

public enum HeroSelectMode
{
	None = 0,
	Select = 1,
	Deselect = 2
}

/// <summary>
/// This enum shares many member names with Prop but not their numbers: Vigor is 1 here and 7 in
/// Prop, and INI is 29 here and 243 in Prop. Converting between the two must go by name or an
/// explicit map, never by casting through int.
/// </summary>
public enum ImpactProperty
{
	Unknown = 0,
	Vigor = 1,
	Morale = 2,
	Nutrition = 3,
	Obedience = 4,
	Move = 5,
	MaxMove = 6,
	March = 7,
	MaxMarch = 8,
	Stash = 9,
	Cargo = 10,
	Fighter = 11,
	Outrider = 12,
	Scout = 13,
	Beast = 14,
	Worker = 15,
	Slave = 16,
	Mount = 17,
	FighterOnly = 18,
	Crew = 19,
	CrewGuardCons = 20,
	FighterCons = 21,
	OutriderCons = 22,
	ScoutCons = 23,
	BeastCons = 24,
	WorkerCons = 25,
	SlaveCons = 26,
	MountCons = 27,
	ScoutingBase = 28,
	/// <summary>
	/// INI comes before VIT in this block, whereas in Prop it comes after BLC. Only the RES members
	/// keep the same relative order in both enums.
	/// </summary>
	INI = 29,
	VIT = 30,
	ARM = 31,
	EVD = 32,
	BLC = 33,
	ACT = 34,
	ACC = 35,
	POW = 36,
	DMG = 37,
	CRT = 38,
	RESFire = 39,
	RESElectric = 40,
	RESMind = 41,
	RESCold = 42,
	RESMagic = 43,
	RESImped = 44,
	RESBleed = 45,
	RESPoison = 46,
	RESAll = 47
}

public enum InitialType
{
	Unknown = 0,
	Base = 1,
	Race = 2,
	Goal = 3,
	Ambition = 4,
	Background = 5
}

public enum JournalMarkerType
{
	None = 0,
	Rnd = 1,
	Fix = 2
}

/// <summary>
/// Any (1) is listed before the specific objective states 2 to 5, and None (0) is the default.
/// </summary>
public enum JournalObjective
{
	None = 0,
	Any = 1,
	Assigned = 2,
	Ready = 3,
	Completed = 4,
	Failed = 5
}

public enum JournalType
{
	Unknown = 0,
	Quality = 1,
	Objective = 2
}

/// <summary>
/// This enum is marked [System.Serializable]. None is its last member at 4, not 0, so
/// default(KeyGroup) is General.
/// </summary>
[System.Serializable]
public enum KeyGroup
{
	General = 0,
	Chart = 1,
	Event = 2,
	Combat = 3,
	None = 4
}

/// <summary>
/// This enum is marked [System.Serializable]. Every value from 0 to 60 is used exactly once, so a
/// new key needs 61 or above to avoid a duplicate. Enum.GetValues returns members sorted by value,
/// not in the order listed here.
/// </summary>
[System.Serializable]
public enum KeyType
{
	None = 0,
	CloseUI = 1,
	LoadGame = 2,
	MainMenu = 3,
	Help = 4,
	SendBugReport = 5,
	EnterSettlement = 6,
	ScoutUI = 7,
	CodexUI = 8,
	JournalUI = 9,
	/// <summary>
	/// NotesUI is 56 even though it is listed between 9 and 10, so in a value-sorted list it comes
	/// after DevDebug (55). QuickCamp (57) and HuntForage (58) below are likewise listed out of
	/// numeric order.
	/// </summary>
	NotesUI = 56,
	LeaderUI = 10,
	ChartUI = 11,
	PriceHistoryUI = 12,
	CrewUI = 13,
	CharUI = 14,
	CargoUI = 15,
	RoleUI = 16,
	StoryUI = 17,
	MarketUI = 18,
	MansioUI = 19,
	FactionUI = 20,
	GameLogUI = 21,
	LeaveSettlement = 22,
	CharacterGear = 23,
	CharacterStory = 24,
	CharacterPerk = 25,
	NodeTrackToggle = 26,
	CampUI = 27,
	QuickCamp = 57,
	HuntForage = 58,
	ChartLeft = 28,
	ChartRight = 29,
	ChartDown = 30,
	ChartUp = 31,
	ChartZoomIn = 32,
	ChartZoomOut = 33,
	ChartMarkToggle = 34,
	EventScrollUp = 35,
	EventScrollDown = 36,
	EndEvent = 37,
	EndEventTest = 38,
	CombatUseSkill = 39,
	CombatSwitchTarget = 40,
	CombatInspire = 41,
	CombatBoost = 42,
	CombatEmpower = 43,
	CombatAid = 44,
	CombatPrepare = 45,
	CombatForfeit = 46,
	CombatSheet = 47,
	CombatLog = 48,
	CombatCancelTest = 49,
	CombatScaleUpTest = 50,
	CombatScaleDownTest = 51,
	CombatPauseTest = 52,
	CombatFightModeTest = 53,
	DevConsole = 54,
	DevDebug = 55,
	Escape = 59,
	Pause = 60
}

public enum LeaderTab
{
	Perks = 0,
	PerkSummary = 1,
	Factions = 2,
	StatusEffects = 3
}

/// <summary>
/// Goods is 0, so an unset LootCat field means Goods.
/// </summary>
public enum LootCat
{
	Goods = 0,
	Item = 1,
	Mount = 2,
	Beast = 3,
	Slave = 4,
	Money = 5,
	Extracted = 6,
	ReclaimedMount = 7
}

/// <summary>
/// None is 0, so an unset MMButton is None.
/// </summary>
public enum MMButton
{
	None = 0,
	Continue = 1,
	Resume = 2,
	NewGame = 3,
	LoadGame = 4,
	SaveGame = 5,
	Options = 6,
	Credits = 7,
	Extras = 8,
	QuitGame = 9,
	ExitToMainMenu = 10
}

public enum MarketCategory
{
	Cargo = 0,
	Equipment = 1,
	Faction = 2
}

public enum MenuType
{
	Unknown = 0,
	Crew = 1,
	Cargo = 2,
	Character = 3,
	Role = 4,
	Story = 5,
	Mansio = 6,
	Market = 7,
	Leader = 8,
	Codex = 9,
	Journal = 10,
	CampFire = 11,
	MainMenu = 12,
	Camp = 13,
	Chart = 14,
	MiniCaravan = 15,
	Calendar = 16,
	GameLog = 17,
	Caravan = 18,
	Scout = 19,
	GameOver = 20,
	HeroSelect = 21,
	CrewCombat = 22,
	VagrusCreation = 23,
	Faction = 24,
	PriceHistory = 25,
	TimeLimit = 26,
	WinGame = 27
}

public enum MercenaryTaskType
{
	Unknown = 0,
	Defend = 1,
	Conquer = 2,
	Escort = 3,
	Abduct = 4,
	Rescue = 5,
	Eliminate = 6,
	Deliver = 7,
	Pillage = 8,
	Capture = 9,
	Bounty = 10,
	Destroy = 11,
	Assasinate = 12,
	Sabotage = 13,
	BringBack = 14,
	Guard = 15,
	MilitaryEscort = 16,
	PassengerTransport = 17
}

public enum MixedPerkType
{
	Unknown = 0,
	Profession = 1,
	Attribute = 2,
	CombatAbility = 3,
	CombatPerk = 4,
	Deputy = 5
}

public enum ModType
{
	Unknown = 0,
	AddValue = 1,
	AddPercent = 2,
	SetValue = 3,
	TargetValue = 4,
	Function = 5
}

/// <summary>
/// Unknown is 0 and the twelve months take 1 to 12 in listed order. A 1-based month number
/// therefore casts straight to its member: (MonthName)3 is Caldarius. A value of 0 or 13 and above
/// is not a named month.
/// </summary>
public enum MonthName
{
	Unknown = 0,
	Sergoros = 1,
	Leto = 2,
	Caldarius = 3,
	Cendanius = 4,
	Obscuris = 5,
	Nerudis = 6,
	Xevarum = 7,
	Vyndemis = 8,
	Aestamort = 9,
	Vigilus = 10,
	Velum = 11,
	Facta = 12
}

/// <summary>
/// Female is 0, so an unset NameGender field is Female, not Both.
/// </summary>
public enum NameGender
{
	Female = 0,
	Male = 1,
	Both = 2
}

/// <summary>
/// Values are spread in bands of ten with gaps, such as 11 to 14, 21 to 23 and 41 to 49, so most
/// numbers below 100 are not members. NumCondition at 100 is above every other value.
/// </summary>
public enum NodeCondition
{
	None = 0,
	Neutral = 1,
	MushroomInfection = 11,
	MushroomRot = 12,
	DeathWatchBeetleAttack = 13,
	LowProduction = 14,
	Overflow = 21,
	Prosperity = 22,
	GoodProduction = 23,
	Recession = 31,
	MerkatusGames = 41,
	Festivities = 42,
	LightFestival = 43,
	VillaExpansion = 44,
	MilitaryDrafting = 45,
	ColdWinter = 46,
	FoodShortage = 48,
	Famine = 49,
	SocialDisease = 51,
	RunnigBowels = 52,
	CrimsonRash = 53,
	Epidemic = 58,
	BlackRot = 59,
	SadirarOpensUp = 61,
	TectumCarvosUpgrade = 62,
	TCExtraChitin = 63,
	CommonerStrike = 71,
	CommonerRevolt = 72,
	ConspiringSlaves = 78,
	SlaveRevolt = 79,
	Inaccessible1 = 87,
	Inaccessible2 = 88,
	Inaccessible3 = 89,
	ClosedOff = 98,
	MarketClosed = 99,
	NumCondition = 100
}

public enum NodeTitleOffset
{
	Bottom = 0,
	BottomLeft = 1,
	BottomRight = 2,
	Top = 3,
	TopLeft = 4,
	TopRight = 5
}

/// <summary>
/// Either is 0, so an unset side is Either.
/// </summary>
public enum ObstalcePlacementSide
{
	Either = 0,
	Player = 1,
	Enemy = 2
}

public enum Opposition
{
	Unknown = 0,
	Attacker = 1,
	Defender = 2
}

/// <summary>
/// Default is 0, and the numbered levels take 1 to 4, matching their names. None and Unknown come
/// after them at 5 and 6 rather than at 0. A check such as level &gt; Level4 therefore also matches
/// None and Unknown.
/// </summary>
public enum POILevel
{
	Default = 0,
	Level1 = 1,
	Level2 = 2,
	Level3 = 3,
	Level4 = 4,
	None = 5,
	Unknown = 6
}

/// <summary>
/// No member has the value 7. DefaultPOI (11) and ResetPOI (99) sit above the place kinds, and
/// ResetPOI shares the number 99 with SettlementType.ResetSettlement.
/// </summary>
public enum POIType
{
	None = 0,
	Oasis = 1,
	RuinMinor = 2,
	RuinMajor = 3,
	RuinSunken = 4,
	FortMinor = 5,
	FortMajor = 6,
	FortTowers = 8,
	Mines = 9,
	Quarries = 10,
	DefaultPOI = 11,
	ResetPOI = 99
}

/// <summary>
/// The combined members 4 to 6 are values in their own right, not sums of 1 to 3.
/// AddAssignedRemoveReady is 5, while AddAssigned plus AddReady would be 4, which is
/// AddAssignedRemovePrepReady. The enum is not marked [Flags].
/// </summary>
public enum PassengerUse
{
	Unknown = 0,
	AddAssigned = 1,
	AddPrepReady = 2,
	AddReady = 3,
	AddAssignedRemovePrepReady = 4,
	AddAssignedRemoveReady = 5,
	AddPrepReadyRemoveReady = 6,
	NoPass = 7
}

/// <summary>
/// This enum is not marked [Flags], but in the first four values bit 1 separates the Inactive
/// members from the Active ones and bit 0 separates Empty from Fill. For example, ActiveFill is 3,
/// which is 2 + 1. HiddenLevel at 4 lies outside that pattern.
/// </summary>
public enum PerkButtonStatus
{
	InactiveEmpty = 0,
	InactiveFill = 1,
	ActiveEmpty = 2,
	ActiveFill = 3,
	HiddenLevel = 4
}

public enum PerkGroup
{
	Vagrus = 0,
	Comitatus = 1,
	Companion = 2
}

public enum PerkType
{
	Unknown = 0,
	Attribute = 1,
	Profession = 2,
	CombatTrait = 3,
	CaravanRole = 4,
	Leadership = 5,
	Quality = 6
}

public enum PriceBorderType
{
	Normal = 0,
	Green = 1,
	Red = 2,
	Gray = 3
}

public enum PriceMode
{
	None = 0,
	Local = 1,
	Base = 2
}

public enum ProfessionType
{
	None = 0,
	Alchemy = 1,
	Arcane = 2,
	Crafting = 3,
	Knowledge = 4,
	Trading = 5,
	Physical = 6,
	Charm = 7,
	Outdoors = 8,
	Rogue = 9,
	Science = 10
}

/// <summary>
/// Values rise by one in listed order, from None at 0 to Equipment at 300. A current value usually
/// sits directly before its maximum, for example Morale 1 with MaxMorale 2, or VIT 238 with MAXVIT
/// 239.
/// </summary>
public enum Prop
{
	None = 0,
	Morale = 1,
	MaxMorale = 2,
	Nutrition = 3,
	MaxNutrition = 4,
	Obedience = 5,
	MaxObedience = 6,
	Vigor = 7,
	MaxVigor = 8,
	Move = 9,
	ActMove = 10,
	MaxMove = 11,
	March = 12,
	ActMarch = 13,
	MaxMarch = 14,
	Stash = 15,
	Cargo = 16,
	FreeCargoSlots = 17,
	WorkerCargo = 18,
	SlaveCargo = 19,
	FighterCargo = 20,
	ScoutCargo = 21,
	MountCargo = 22,
	OutriderCargo = 23,
	BeastCargo = 24,
	Items = 25,
	Equipments = 26,
	ScoutingBase = 27,
	HuntingBase = 28,
	OddJobsBase = 29,
	ForagingBase = 30,
	HealingBase = 31,
	ImperialCriminal = 32,
	DragonlandsCriminal = 33,
	IrafonsFavour = 34,
	HiringFeeFactor = 35,
	SlaveBuyFactor = 36,
	SlaveSellFactor = 37,
	BeastBuyFactor = 38,
	BeastSellFactor = 39,
	FighterOutpost = 40,
	ScoutOutpost = 41,
	WorkerOutpost = 42,
	SlaveOutpost = 43,
	MountOutpost = 44,
	BeastOutpost = 45,
	FighterOPDiffToOpt = 46,
	ScoutOPDiffToOpt = 47,
	CrewWorkingOPDiffToOpt = 48,
	MountOPDiffToOpt = 49,
	BeastOPDiffToOpt = 50,
	TotalOPDiffToOpt = 51,
	TotalOPCrewImbalance = 52,
	CrewArmedOutpost = 53,
	CrewWorkingOutpost = 54,
	CrewTotalOutpost = 55,
	TotalWorkforceOutpost = 56,
	TotalWorkforceNeedOutpost = 57,
	DefenseOutpost = 58,
	SuppliesOutpost = 59,
	MoneyOutpost = 60,
	MoraleOutpost = 61,
	ObedienceOutpost = 62,
	SaltCache = 63,
	OutpostProductivity = 64,
	Fighter = 65,
	FighterOnly = 66,
	Outrider = 67,
	Scout = 68,
	Beast = 69,
	Worker = 70,
	Slave = 71,
	Mount = 72,
	FreeMount = 73,
	Crew = 74,
	CrewWOSlave = 75,
	CrewMountBeast = 76,
	CrewArmed = 77,
	CrewGuard = 78,
	CrewWorking = 79,
	CrewWOOutrider = 80,
	CrewTotal = 81,
	CrewOutriderSplitTotal = 82,
	CrewCompanion = 83,
	CrewCompanionTotal = 84,
	CrewOutriderSplitCompanionTotal = 85,
	CrewCompanionPassenger = 86,
	CrewCompanionPassengerTotal = 87,
	CrewOutriderSplitCompanionPassengerTotal = 88,
	CrewArmedCompanion = 89,
	Supply = 90,
	Supplies = 91,
	Money = 92,
	Changer = 93,
	Lyrg = 94,
	Bross = 95,
	Resourcefulness = 96,
	MaxResourcefulness = 97,
	Authority = 98,
	MaxAuthority = 99,
	Renown = 100,
	MaxRenown = 101,
	Insight = 102,
	MaxInsight = 103,
	UnpaidDays = 104,
	BeastMammal = 105,
	BeastReptile = 106,
	BeastInsectoid = 107,
	Tests = 108,
	Days = 109,
	PromiseDouble = 110,
	ConsumptionRation = 111,
	FighterConsumption = 112,
	OutriderConsumption = 113,
	CrewGuardConsumption = 114,
	ScoutConsumption = 115,
	BeastConsumption = 116,
	WorkerConsumption = 117,
	SlaveConsumption = 118,
	MountConsumption = 119,
	HeroConsumption = 120,
	PassengerConsumption = 121,
	TotalConsumption = 122,
	FighterUpkeep = 123,
	OutriderUpkeep = 124,
	CrewGuardUpkeep = 125,
	ScoutUpkeep = 126,
	BeastUpkeep = 127,
	WorkerUpkeep = 128,
	SlaveUpkeep = 129,
	MountUpkeep = 130,
	HeroUpkeep = 131,
	PassengerUpkeep = 132,
	TotalUpkeep = 133,
	FighterWorkforceNeed = 134,
	OutriderWorkforceNeed = 135,
	CrewGuardWorkforceNeed = 136,
	ScoutWorkforceNeed = 137,
	BeastWorkforceNeed = 138,
	WorkerWorkforceNeed = 139,
	SlaveWorkforceNeed = 140,
	MountWorkforceNeed = 141,
	HeroWorkforceNeed = 142,
	PassengerWorkforceNeed = 143,
	TotalWorkforceNeed = 144,
	WorkerWorkforce = 145,
	SlaveWorkforce = 146,
	FighterWorkforce = 147,
	ScoutWorkforce = 148,
	CrewWorkforce = 149,
	PassengerWorkforce = 150,
	TotalWorkforce = 151,
	GeneralCamp = 152,
	SettlementCamp = 153,
	Companion = 154,
	DeployableCompanion = 155,
	Heroselect = 156,
	Passenger = 157,
	Deputies = 158,
	CCDeputies = 159,
	DisciplineModifier = 160,
	DisciplineUsed = 161,
	LiberateUsed = 162,
	CargoWorth = 163,
	CargoWorthWOStash = 164,
	EquipmentWorth = 165,
	ItemWorth = 166,
	ComitatusWorth = 167,
	ComitatusWorthWOTasks = 168,
	SupplyEquivalent = 169,
	CombatStrength = 170,
	CombatStrengthFightingCrew = 171,
	CombatStrengthEnemy = 172,
	EnchantedStrength = 173,
	EnchantedStrengthEnemy = 174,
	ImperviousDefense = 175,
	ImperviousDefenseEnemy = 176,
	Defense = 177,
	DefenseFightingCrew = 178,
	DefenseEnemy = 179,
	CSplusDEF = 180,
	CSplusDEFFightingCrew = 181,
	PlayerIsAttacker = 182,
	PlayerIsDefender = 183,
	PlayerBaseDMG = 184,
	EnemyBaseDMG = 185,
	PlayerBaseWard = 186,
	EnemyBaseWard = 187,
	DamageCSFactor = 188,
	DamageCSFactorEnemy = 189,
	WardDefFactor = 190,
	WardDefFactorEnemy = 191,
	CritFailMargin = 192,
	CritSuccessMargin = 193,
	Grit = 194,
	Crave = 195,
	CraveEnemy = 196,
	WorthEnemy = 197,
	EnemyCS = 198,
	EnemyEliteCS = 199,
	EnemyDef = 200,
	EnemyEliteDef = 201,
	CompanionCS = 202,
	CompanionDef = 203,
	FighterCS = 204,
	FighterDef = 205,
	ScoutCS = 206,
	ScoutDef = 207,
	OutriderCS = 208,
	OutriderDef = 209,
	WorkerCS = 210,
	WorkerDef = 211,
	SlaveCS = 212,
	SlaveDef = 213,
	MountCS = 214,
	MountDef = 215,
	BeastCS = 216,
	BeastDef = 217,
	Ambush = 218,
	AmbushEnemy = 219,
	Vigilance = 220,
	VigilanceEnemy = 221,
	Flee = 222,
	FleeEnemy = 223,
	Chase = 224,
	ChaseEnemy = 225,
	Settle = 226,
	Pacify = 227,
	StrengthRate = 228,
	PlayerStrengthRate = 229,
	VoraxDLC = 230,
	Demo = 231,
	Prowess = 232,
	MaxProwess = 233,
	Loyalty = 234,
	MaxLoyalty = 235,
	LoyaltyTier = 236,
	Proficiency = 237,
	/// <summary>
	/// The combat stat block runs from 238 to 258 and adds MAXVIT and MAXPOW, which have no
	/// counterpart in ImpactProperty's stat block.
	/// </summary>
	VIT = 238,
	MAXVIT = 239,
	ARM = 240,
	EVD = 241,
	BLC = 242,
	INI = 243,
	ACT = 244,
	ACC = 245,
	POW = 246,
	MAXPOW = 247,
	DMG = 248,
	CRT = 249,
	RESFire = 250,
	RESElectric = 251,
	RESMind = 252,
	RESCold = 253,
	RESMagic = 254,
	RESImped = 255,
	RESBleed = 256,
	RESPoison = 257,
	RESAll = 258,
	SaleAmount = 259,
	Goods = 260,
	EnchantedDamageOutput = 261,
	EnchantedDamageInput = 262,
	ImperviousWardOutput = 263,
	ImperviousWardInput = 264,
	VitalityOutput = 265,
	VitalityInput = 266,
	AttackBaseOutput = 267,
	AttackBaseInput = 268,
	DefenseBaseOutput = 269,
	DefenseBaseInput = 270,
	ChaseBaseCombat = 271,
	FleeBaseCombat = 272,
	FleeBaseCombatEnemy = 273,
	ChaseBaseCombatEnemy = 274,
	Bunk = 275,
	SendToLocation = 276,
	TravelTo = 277,
	NewTravelTo = 278,
	Torches = 279,
	Heliocyanin = 280,
	Quickmoves = 281,
	Marl = 282,
	Bravery7 = 283,
	Bravery = 284,
	Recklessness = 285,
	Boldness = 286,
	Luck = 287,
	Welfare = 288,
	DaysDormant = 289,
	DaysRiding = 290,
	DaysWalking = 291,
	RidingSpeed = 292,
	WalkingSpeed = 293,
	Heal = 294,
	PeopleCount = 295,
	PeopleBarterPower = 296,
	Men = 297,
	Beasts = 298,
	Dice = 299,
	Equipment = 300
}

public enum PropertyDurationType
{
	None = 0,
	Persistent = 1,
	Days = 2
}

public enum PropertyEventAccess
{
	Unknown = 0,
	ReadOnly = 1,
	Write = 2,
	NoAccess = 3,
	WriteOnly = 4
}

public enum PropertyImplStage
{
	Unknown = 0,
	Draft = 1,
	TempRFT = 2,
	TempOK = 3,
	FinalRFT = 4,
	FinalOK = 5,
	NeedsRework = 6,
	ToPlugin = 7,
	Implemented = 8,
	Deprecated = 9,
	New = 10,
	PendingByBug = 11
}

public enum PropertyRelatedType
{
	Instant = 0,
	Permanent = 1
}

public enum PropertyTarget
{
	None = 0,
	Leader = 1,
	Companion = 2,
	Comitatus = 3,
	Crew = 4,
	CrewCombat = 5
}

public enum PropertyTargetCategory
{
	Any = 0,
	Caravan = 1,
	Companion = 2
}

public enum PropertyType
{
	Unknown = 0,
	Numeric = 1,
	Status = 2
}

public enum QtyType
{
	General = 0,
	Market = 1
}

/// <summary>
/// Human at 19 is a separate member from the Human-prefixed members 1 to 9. A test for equality
/// with Human does not match HumanImperial or the other Human-prefixed members.
/// </summary>
public enum RaceType
{
	Unknown = 0,
	HumanImperial = 1,
	HumanTarkian = 2,
	HumanDajmahan = 3,
	HumanAshman = 4,
	HumanSharduk = 5,
	HumanBandul = 6,
	HumanSadirar = 7,
	HumanKalani = 8,
	HumanTainted = 9,
	Dwarf = 10,
	HalfElf = 11,
	Dragonkin = 12,
	Orc = 13,
	Ithil = 14,
	DarkElf = 15,
	Kalrish = 16,
	Demonkin = 17,
	Undead = 18,
	Human = 19,
	Wraith = 20,
	Beast = 21
}

/// <summary>
/// Unknown is 0, so an unset Rarity is Unknown rather than Common.
/// </summary>
public enum Rarity
{
	Unknown = 0,
	Common = 1,
	Rare = 2,
	VeryRare = 3,
	EventOnly = 4,
	Fixed = 5,
	FactionOnly = 6
}

public enum RefreshReason
{
	Unknown = 0,
	NotImplemented = 1,
	Available = 2,
	Perk = 3,
	RFCost = 4,
	Freq = 5
}

/// <summary>
/// True and NotTrue (7 and 8) follow the six comparisons, and Unknown at 0 is the default.
/// </summary>
public enum Relation
{
	Unknown = 0,
	Equal = 1,
	NotEqual = 2,
	Less = 3,
	LessOrEqual = 4,
	Greater = 5,
	GreaterOrEqual = 6,
	True = 7,
	NotTrue = 8
}

public enum RewardFilter
{
	All = 0,
	HideClaimed = 1,
	HideInactive = 2
}

public enum RoadType
{
	NoRoad = 0,
	PavedRoad = 1,
	DirtRoad = 2
}

/// <summary>
/// Values 3, 6 and 8 are unused, so the roles do not form a contiguous range. Casting each int from
/// 1 to 12 to RoleType would yield three unnamed values.
/// </summary>
public enum RoleType
{
	Unknown = 0,
	GuardCaptain = 1,
	Scoutmaster = 2,
	ChiefHandler = 4,
	SlaveDriver = 5,
	MarauderPrime = 7,
	SuperCargo = 9,
	Venatoris = 10,
	TreasureHunter = 11,
	Spellweaver = 12
}

/// <summary>
/// Members are numbers, not positions, and they are listed out of numeric order: Event (14) comes
/// before CrewCombat (13). No member is 0, so default(ScoutSprite) is unnamed. The plain and HP
/// variants are not a fixed distance apart: Event to EventHP is 23, CrewCombat to CrewCombatHP is
/// 22, and Exploration to ExplorationHP is 17.
/// </summary>
public enum ScoutSprite
{
	Nothing = 12,
	Event = 14,
	CrewCombat = 13,
	Exploration = 17,
	EventHP = 37,
	CrewCombatHP = 35,
	ExplorationHP = 34,
	HuntingIcon = 38,
	ForagingIcon = 39,
	FoodAndWater = 40,
	Materials = 41
}

/// <summary>
/// Nothing is 0 here but 12 in ScoutSprite, so the two enums cannot be exchanged by cast.
/// </summary>
public enum ScoutType
{
	Nothing = 0,
	Combat = 1,
	Hunting = 2,
	Foraging = 3,
	Exploration = 4,
	EventTask = 5
}

public enum ScrollSide
{
	Left = 0,
	Right = 1
}

/// <summary>
/// Equal is 1 in both this enum and Relation, but 2 is PlusEqual here and NotEqual in Relation. The
/// two enums cannot be exchanged by cast.
/// </summary>
public enum SetRelation
{
	Unknown = 0,
	Equal = 1,
	PlusEqual = 2,
	MinusEqual = 3,
	MultiplyEqual = 4,
	DivEqual = 5
}

public enum SettlementSortBy
{
	Distance = 0,
	PriceDate = 1,
	Name = 2
}

/// <summary>
/// No member uses 8 to 98, and ResetSettlement at 99 sits apart from the settlement kinds 1 to 7.
/// </summary>
public enum SettlementType
{
	None = 0,
	Town = 1,
	Village = 2,
	City = 3,
	Encampment = 4,
	OasisCamp = 5,
	Harbour = 6,
	MansioOnly = 7,
	ResetSettlement = 99
}

/// <summary>
/// Each value from 0 to 37 is used once, so a new asset needs 38 or above.
/// </summary>
public enum SfxAsset
{
	None = 0,
	Confirm = 1,
	Blood = 2,
	Critical = 3,
	Move = 4,
	SkipTurn = 5,
	Target = 6,
	ToggleUI = 7,
	Defeated = 8,
	CombatDefeat = 9,
	CombatVictory = 10,
	CrewCombatFight = 11,
	CrewCombatStart = 12,
	CrewCombatDeath = 13,
	RoundStart = 14,
	Destroyed = 15,
	Retreat = 16,
	TargetHover = 17,
	Coins = 18,
	Click = 19,
	CaravanMove = 20,
	CloseBook = 21,
	DragDrop = 22,
	Error = 23,
	Mount = 24,
	Paper = 25,
	Paging = 26,
	NodeClick = 27,
	MarketUI = 28,
	StoryUI = 29,
	MansioUI = 30,
	DeputyAssign = 31,
	GeneralCamp = 32,
	SettlementCamp = 33,
	LeaveSettlement = 34,
	FactionUI = 35,
	EventHover = 36,
	CombatUndecided = 37
}

public enum SfxCategory
{
	None = 0,
	General = 1,
	Armor = 2,
	Groan = 3,
	Cheer = 4,
	Skill = 5,
	MissEvade = 6,
	Yell = 7
}

public enum SfxRoot
{
	Combat = 0,
	UI = 1
}

/// <summary>
/// Unlike the other enums here this one is internal, so it is visible only within its own assembly.
/// </summary>
internal enum SimPhase
{
	None = 0,
	Processing = 1,
	Finished = 2
}

public enum SkillAntiDefense
{
	None = 0,
	Overpowering = 1,
	Overwhelming = 2,
	ArmorPiercing = 3,
	Penetrating = 4,
	Accurate = 5,
	Precise = 6,
	Incorporeal = 7,
	Crushing = 8,
	Shattering = 9
}

/// <summary>
/// Avail is 0, so an unset SkillAvail field reads as Avail.
/// </summary>
public enum SkillAvail
{
	Avail = 0,
	NullReference = 1,
	NotEnoughPower = 2,
	CharacterImmobilized = 3,
	NoAvailPosition = 4,
	NoAvailMovementTarget = 5,
	DisabledByTutorial = 6,
	ControlDisabled = 7,
	NotEnoughVitality = 8,
	DependencyNotMet = 9
}

public enum SkillEffectTarget
{
	None = 0,
	Character = 1,
	Position = 2,
	Spread = 3,
	CharAndObstacle = 4
}

public enum SkillExtraAction
{
	None = 0,
	Move = 1,
	MoveToFront = 2,
	MoveToBack = 3,
	SideMove = 4,
	MoveToEmpty = 5
}

public enum SkillExtraType
{
	None = 0,
	Pre = 1,
	Post = 2
}

public enum SkillField
{
	None = 0,
	Any = 1,
	Empty = 2,
	Character = 3,
	CharAndObstacle = 4,
	CharacterNotDowned = 5
}

public enum SkillGroup
{
	None = 0,
	Movement = 1,
	Overwatch = 2,
	Recursive = 3,
	FollowUp = 4,
	FollowUpSameTarget = 5,
	Restricted = 6,
	BlockTriggered = 7,
	EvadeTriggered = 8,
	Random = 9,
	Summon = 10,
	SummonSingle = 11,
	Taunt = 12
}

public enum SkillProjectile
{
	None = 0,
	Arrow = 1
}
