/*
 * Holds conditions, such as those an EventChoice carries in its dependency field: twenty-six lists
 * of typed dependency entries, trigger-count and day-frequency ranges, and groups of flags for
 * contraband, camp, daytime, point of interest and settlement. Both constructors run Reset first,
 * so every list exists before anything is appended. The copy constructor duplicates another block,
 * and AddDependencyBlock uses it to build a merged block without changing either input.
 * GetMaxTrigger and GetDayFreq roll a value from their range once and cache it in private fields,
 * which copies carry over.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DependencyBlock
{
    /// <summary>
    /// Reset starts each list empty. The copy and merge code appends entries one at a time from
    /// these lists, so a null list in a source block would make those foreach loops throw.
    /// </summary>
    public List<AchievementDependency> achievements;
    public List<BuildDependency> builds;
    public List<NodeDependency> nodes;
    public List<RegionDependency> regions;
    public List<EventDependency> events;
    public List<CodexDependency> codexes;
    public List<FactionDependency> factions;
    public List<RumorDependency> rumors;
    public List<PropertyDependency> properties;
    public List<TaskDependency> tasks;
    public List<GeneralTaskDependency> generaltasks;
    public List<JournalDependency> journals;
    public List<PerkDependency> perks;
    public List<GoodsDependency> goods;
    public List<GearDependency> gears;
    public List<PassengerDependency> passengers;
    public List<ItemDependency> items;
    public List<EquipmentDependency> equipments;
    public List<CharacterDependency> characters;
    public List<CallingDependency> callingtypes;
    public List<RaceDependency> racetypes;
    public List<AmbitionDependency> ambitiontypes;
    public List<BackgroundDependency> backgroundtypes;
    public List<SettlementDependency> settlements;
    public List<VariableDependency> vars;
    public List<DateDependency> dates;

    /// <summary>
    /// Bounds read only by GetMaxTrigger, which passes maxTriggerMin and maxTriggerMax + 1 to
    /// Game.GetRandom. Both are 0 after Reset.
    /// </summary>
    public int maxTriggerMin;
    public int maxTriggerMax;
    /// <summary>
    /// Bounds read only by GetDayFreq, which passes dayFreqMin and dayFreqMax + 1 to
    /// Game.GetRandom. Both are 0 after Reset.
    /// </summary>
    public int dayFreqMin;
    public int dayFreqMax;
    public bool direct;
    public bool onlyexplore;

    /// <summary>
    /// Each condition is a group made of a bool, a _logic_not flag and a _logic_or flag, and poi
    /// and settlement each add an int value. Within this class these fields are only reset and
    /// copied, never read to make a decision.
    /// </summary>
    public bool contraband;
    public bool contraband_logic_not;
    public bool contraband_logic_or;
    public bool camp;
    public bool camp_logic_not;
    public bool camp_logic_or;
    public bool daytime;
    public bool daytime_logic_not;
    public bool daytime_logic_or;
    public bool poi;
    public int poi_value;
    public bool poi_logic_not;
    public bool poi_logic_or;
    public bool settlement;
    public int settlement_value;
    public bool settlement_logic_not;
    public bool settlement_logic_or;

    /// <summary>
    /// Cached rolls, where 0 means not rolled yet. A roll that lands on 0 therefore looks unrolled
    /// and is rolled again on the next call. Unity serialization skips these fields because they
    /// are private and lack SerializeField, and Reset does not clear them.
    /// </summary>
    private int maxTrigger;
    private int dayFreq;

    /// <summary>
    /// Through Reset, a fresh block gets empty lists and zeroed ranges and flags.
    /// </summary>
    public DependencyBlock() => Reset();

    /// <summary>
    /// Copies every public field plus the two cached rolls, so the copy returns the same
    /// GetMaxTrigger and GetDayFreq results without rolling again. Reset runs first so that the
    /// copy gets its own new List objects, and the source's entries are appended into them. Neither
    /// the source nor any of its lists may be null.
    /// </summary>
    public DependencyBlock(DependencyBlock dependencyBlock)
    {
        Reset();
        this.maxTriggerMin = dependencyBlock.maxTriggerMin;
        this.maxTriggerMax = dependencyBlock.maxTriggerMax;
        this.dayFreqMin = dependencyBlock.dayFreqMin;
        this.dayFreqMax = dependencyBlock.dayFreqMax;
        this.direct = dependencyBlock.direct;
        this.onlyexplore = dependencyBlock.onlyexplore;
        this.contraband = dependencyBlock.contraband;
        this.contraband_logic_not = dependencyBlock.contraband_logic_not;
        this.contraband_logic_or = dependencyBlock.contraband_logic_or;
        this.camp = dependencyBlock.camp;
        this.camp_logic_not = dependencyBlock.camp_logic_not;
        this.camp_logic_or = dependencyBlock.camp_logic_or;

        this.daytime = dependencyBlock.daytime;
        this.daytime_logic_not = dependencyBlock.daytime_logic_not;
        this.daytime_logic_or = dependencyBlock.daytime_logic_or;

        this.poi = dependencyBlock.poi;
        this.poi_value = dependencyBlock.poi_value;
        this.poi_logic_not = dependencyBlock.poi_logic_not;
        this.poi_logic_or = dependencyBlock.poi_logic_or;

        this.settlement = dependencyBlock.settlement;
        this.settlement_value = dependencyBlock.settlement_value;
        this.settlement_logic_not = dependencyBlock.settlement_logic_not;
        this.settlement_logic_or = dependencyBlock.settlement_logic_or;

        // Without these two lines the copy would start at 0 and roll its own values, which could
        // differ from the source's.
        this.maxTrigger = dependencyBlock.maxTrigger;
        this.dayFreq = dependencyBlock.dayFreq;
        // Entries are appended in source order, so each copied list keeps the order of the
        // original.
        foreach (AchievementDependency achievement in dependencyBlock.achievements) this.achievements.Add(achievement);
        foreach (BuildDependency build in dependencyBlock.builds) this.builds.Add(build);
        foreach (NodeDependency node in dependencyBlock.nodes) this.nodes.Add(node);
        foreach (RegionDependency region in dependencyBlock.regions) this.regions.Add(region);
        foreach (VariableDependency variable in dependencyBlock.vars) this.vars.Add(variable);
        foreach (DateDependency date in dependencyBlock.dates) this.dates.Add(date);
        foreach (PerkDependency perk in dependencyBlock.perks) this.perks.Add(perk);
        foreach (CharacterDependency character in dependencyBlock.characters) this.characters.Add(character);
        foreach (EventDependency evt in dependencyBlock.events) this.events.Add(evt);
        foreach (CodexDependency codex in dependencyBlock.codexes) this.codexes.Add(codex);
        foreach (FactionDependency faction in dependencyBlock.factions) this.factions.Add(faction);
        foreach (RumorDependency rumor in dependencyBlock.rumors) this.rumors.Add(rumor);
        foreach (PropertyDependency property in dependencyBlock.properties) this.properties.Add(property);
        foreach (TaskDependency task in dependencyBlock.tasks) this.tasks.Add(task);
        foreach (GeneralTaskDependency generaltask in dependencyBlock.generaltasks) this.generaltasks.Add(generaltask);
        foreach (JournalDependency journal in dependencyBlock.journals) this.journals.Add(journal);
        foreach (SettlementDependency settlement in dependencyBlock.settlements) this.settlements.Add(settlement);
        foreach (CallingDependency calling in dependencyBlock.callingtypes) this.callingtypes.Add(calling);
        foreach (RaceDependency race in dependencyBlock.racetypes) this.racetypes.Add(race);
        foreach (AmbitionDependency ambita in dependencyBlock.ambitiontypes) this.ambitiontypes.Add(ambita);
        foreach (BackgroundDependency background in dependencyBlock.backgroundtypes) this.backgroundtypes.Add(background);
        foreach (GoodsDependency good in dependencyBlock.goods) this.goods.Add(good);
        foreach (ItemDependency item in dependencyBlock.items) this.items.Add(item);
        foreach (EquipmentDependency equipment in dependencyBlock.equipments) this.equipments.Add(equipment);
        foreach (GearDependency gear in dependencyBlock.gears) this.gears.Add(gear);
        foreach (PassengerDependency passenger in dependencyBlock.passengers) this.passengers.Add(passenger);
    }

    /// <summary>
    /// Rolls when nothing is cached or when forceRandomize is true; otherwise it returns the stored
    /// value. Example: with maxTriggerMin 1 and maxTriggerMax 3, the first call stores the result
    /// of Game.GetRandom(1, 4), and later calls return that same value. The single | evaluates both
    /// operands, but here that only reads two values.
    /// </summary>
    public int GetMaxTrigger(bool forceRandomize = false) { if (maxTrigger == 0 | forceRandomize) maxTrigger = Game.GetRandom(maxTriggerMin, maxTriggerMax + 1); return maxTrigger; }
    /// <summary>
    /// Uses the same caching as GetMaxTrigger. For example, dayFreqMin 5 and dayFreqMax 10 lead to
    /// Game.GetRandom(5, 11) on the first call, and that result is kept afterwards.
    /// </summary>
    public int GetDayFreq(bool forceRandomize = false) { if (dayFreq == 0 | forceRandomize) dayFreq = Game.GetRandom(dayFreqMin, dayFreqMax + 1); return dayFreq; }

    /// <summary>
    /// Assigns new empty lists instead of clearing the old ones, so any list a caller already holds
    /// keeps its entries. maxTrigger and dayFreq are not touched here. A block reset after a
    /// nonzero roll keeps returning that old value until a call passes forceRandomize.
    /// </summary>
    public void Reset()
    {
        achievements = new List<AchievementDependency>();
        builds = new List<BuildDependency>();
        nodes = new List<NodeDependency>();
        regions = new List<RegionDependency>();
        events = new List<EventDependency>();
        codexes = new List<CodexDependency>();
        factions = new List<FactionDependency>();
        rumors = new List<RumorDependency>();
        properties = new List<PropertyDependency>();
        tasks = new List<TaskDependency>();
        generaltasks = new List<GeneralTaskDependency>();
        journals = new List<JournalDependency>();
        perks = new List<PerkDependency>();
        goods = new List<GoodsDependency>();
        gears = new List<GearDependency>();
        passengers = new List<PassengerDependency>();
        items = new List<ItemDependency>();
        equipments = new List<EquipmentDependency>();
        characters = new List<CharacterDependency>();
        callingtypes = new List<CallingDependency>();
        racetypes = new List<RaceDependency>();
        backgroundtypes = new List<BackgroundDependency>();
        ambitiontypes = new List<AmbitionDependency>();
        settlements = new List<SettlementDependency>();
        vars = new List<VariableDependency>();
        dates = new List<DateDependency>();

        maxTriggerMin = 0;
        maxTriggerMax = 0;
        dayFreqMin = 0;
        dayFreqMax = 0;
        direct = false;
        onlyexplore = false;

        contraband = false;
        contraband_logic_or = false;
        contraband_logic_not = false;
        camp = false;
        camp_logic_or = false;
        camp_logic_not = false;
        daytime = false;
        daytime_logic_or = false;
        daytime_logic_not = false;
        poi = false;
        poi_value = 0;
        poi_logic_or = false;
        poi_logic_not = false;
        settlement = false;
        settlement_value = 0;
        settlement_logic_or = false;
        settlement_logic_not = false;
    }

    /// <summary>
    /// Returns a new block that copies this one, including its ranges, flags and cached rolls, with
    /// depBlock's list entries appended after this block's own. depBlock's ranges, flags and cached
    /// rolls are ignored, and neither input changes. Entries are not deduplicated, so merging a
    /// block with itself doubles every list. Example: if this.nodes has 2 entries and
    /// depBlock.nodes has 3, the result has 5, with this block's entries first.
    /// </summary>
    public DependencyBlock AddDependencyBlock(DependencyBlock depBlock)
    {
        DependencyBlock newDepBlock = new DependencyBlock(this);

        foreach (AchievementDependency achievement in depBlock.achievements) newDepBlock.achievements.Add(achievement);
        foreach (BuildDependency build in depBlock.builds) newDepBlock.builds.Add(build);
        foreach (NodeDependency node in depBlock.nodes) newDepBlock.nodes.Add(node);
        foreach (RegionDependency region in depBlock.regions) newDepBlock.regions.Add(region);
        foreach (VariableDependency variable in depBlock.vars) newDepBlock.vars.Add(variable);
        foreach (DateDependency date in depBlock.dates) newDepBlock.dates.Add(date);
        foreach (PerkDependency perk in depBlock.perks) newDepBlock.perks.Add(perk);
        foreach (CharacterDependency character in depBlock.characters) newDepBlock.characters.Add(character);
        foreach (EventDependency evt in depBlock.events) newDepBlock.events.Add(evt);
        foreach (CodexDependency codex in depBlock.codexes) newDepBlock.codexes.Add(codex);
        foreach (FactionDependency faction in depBlock.factions) newDepBlock.factions.Add(faction);
        foreach (RumorDependency rumor in depBlock.rumors) newDepBlock.rumors.Add(rumor);
        foreach (PropertyDependency property in depBlock.properties) newDepBlock.properties.Add(property);
        foreach (TaskDependency task in depBlock.tasks) newDepBlock.tasks.Add(task);
        foreach (GeneralTaskDependency generaltask in depBlock.generaltasks) newDepBlock.generaltasks.Add(generaltask);
        foreach (JournalDependency journal in depBlock.journals) newDepBlock.journals.Add(journal);
        foreach (SettlementDependency settlement in depBlock.settlements) newDepBlock.settlements.Add(settlement);
        foreach (CallingDependency calling in depBlock.callingtypes) newDepBlock.callingtypes.Add(calling);
        foreach (RaceDependency race in depBlock.racetypes) newDepBlock.racetypes.Add(race);
        foreach (BackgroundDependency background in depBlock.backgroundtypes) newDepBlock.backgroundtypes.Add(background);
        foreach (AmbitionDependency ambita in depBlock.ambitiontypes) newDepBlock.ambitiontypes.Add(ambita);
        foreach (GoodsDependency good in depBlock.goods) newDepBlock.goods.Add(good);
        foreach (ItemDependency item in depBlock.items) newDepBlock.items.Add(item);
        foreach (EquipmentDependency equipment in depBlock.equipments) newDepBlock.equipments.Add(equipment);
        foreach (GearDependency gear in depBlock.gears) newDepBlock.gears.Add(gear);
        foreach (PassengerDependency passenger in depBlock.passengers) newDepBlock.passengers.Add(passenger);

        return newDepBlock;
    }
}
