/*
 * Plain enums used across the game for skills, tasks, terrain, weather, test overrides, text
 * templates, value operations, wares and sorting, with no behavior of their own. Most members take
 * implicit values counted from zero in declaration order, so inserting or reordering a member
 * shifts every later implicit value, while a few members pin explicit numbers and leave gaps.
 */
using System;
using UnityEngine;

using Vagrus;

public enum SkillTarget
{
    None,
    Single,
    TwoInOneRow,
    Square,
    RowAny,
    RowFront,
    RowBack,
    Line,
    OneSide,
    BothSides,
    /// <summary>
    /// Pinned at 11 while BothSides takes 9 implicitly, so no member has the value 10.
    /// </summary>
    LineFarthest = 11,
    LineForemost = 12,
}

public enum SkillType
{
    None,
    EMelee,
    ERangedAny,
    ERangedLOS,
    Self,
    FNeighboringOther,
    FRangedAny,
    /// <summary>
    /// Pinned at 8 while None through FRangedAny take 0 to 6, so 7 is unused.
    /// </summary>
    All = 8,
    FRangedOther = 9,
    FNeighboringAny = 10
}

public enum TaskCard
{
    None,
    CargoMissing,
    CargoSlots,
    Consumption,
    DefendTime,
    Encounter,
    EnemyType,
    Fighters,
    LateDelivery,
    Passengers,
    Opponent,
    Risk,
    Strength,
    Penalty,
    Time,
    Workforce,
    WorkforceNeed
}

public enum TaskCategory
{
    Unknown = 0,
    Trade,
    Mercenary,
    Explorer
}

public enum TaskFilterMode
{
    Filter,
    ShowAll,
    HideAll,
    /// <summary>
    /// None is last with value 3, so default(TaskFilterMode) is Filter rather than None.
    /// </summary>
    None
}

public enum TaskStatus
{
    None,
    Generated,
    Assigned,
    PrepReady,
    Ready,
    Completed,
    Failed
}

public enum TaskType
{
    None,
    Trade,
    Mercenary,
    Exploration,
    Passenger
}

public enum TerrainType
{
    Inherited,
    Terrain1,
    Terrain2,
    Terrain3,
    Terrain4
}

public enum TestAttack
{
    Force,
    ForceHit,
    ForceCrit,
    ForceMiss,
    ForceBlock,
    ForceEvade,
}

public enum TestResult
{
    Normal,
    AlwaysSuccess,
    AlwaysFail,
}

public enum WeatherType
{
    Weather1,
    Weather2,
    Weather3,
    Weather4
}

public enum TextSprite
{
    Changer,
    Lyrg,
    Bross
}

public enum TradeTaskType
{
    Unknown,
    DistributionRun,
    ProcurementJob,
    SupplyRun,
    RestockErrand
}

public enum TextTemplateType
{
    Unknown,
    General,
    MainMenu,
    GameLog,
    CombatLog,
    Market,
    CrewCombat,
    VagrusCreation,
    CampFire,
    Deputy,
    TipOfTheDay,
    Epilogue
}

public enum TutorialType
{
    Unknown,
    Tutorial,
    Narration
}

public enum ValueType
{
    Unknown,
    SetValue,
    MinValue,
    MaxValue,
    AddValue,
    SetPercent,
    MinPercent,
    MaxPercent,
    AddPercent
}

public enum VariableScope
{
    Global,
    Local,
    Both
}

public enum WareQtyCategory
{
    Unknown = 0,
    Event,
    Faction,
    Mansio1,
    Mansio2,
    Mansio3,
    Mansio4,
    Mansio5,
    Mansio6,
    Slavery1,
    Slavery2,
    /// <summary>
    /// Slavery2 falls on 10 implicitly, so pinning Slavery3 at 12 leaves 11 unused; the Contraband
    /// members follow at 13 to 15.
    /// </summary>
    Slavery3 = 12,
    Contraband1 = 13,
    Contraband2 = 14,
    Contraband3 = 15
}

public enum WareRarity
{
    Unknown,
    Ample,
    Common,
    Limited,
    Rare,
    VeryRare,
    UltraRare
}

public enum WeekName
{
    Unknown,
    Week1,
    Week2,
    Week3,
    Week4,
    Week5
}

public enum SortingOrder
{
    Relevant,
    FactionName,
    TaskLevel,
    /// <summary>
    /// None sits at 3 between TaskLevel and FactionRelation, so the default value is Relevant.
    /// </summary>
    None,
    FactionRelation
}

public enum SourceLevelCategory
{
    None,
    MainSource,
    Surplus,
    SelfSufficient,
    NeedABitMore,
    Partial,
    Dependent,
    FullyDependent,
    NotMuchInterest,
    OnDemand,
    NotOnSupply,
    NotOnDemand,
    Food
}
