/*
 * Evaluates event and choice conditions against the live game. CheckBlock runs a DependencyBlock's
 * flag checks, then each dependency list through its Met overload, keeping the first plain failure
 * as the reason and folding OR results into groups keyed by blockidx. The DependencyLogic methods
 * feed the same Met overloads into Tally for the display of choices, counting OR successes and
 * marking plain failures through ref flags instead of returning one reason. Met overloads read the
 * caravan, leader and calendar through game and static lookups; AtLeast raises a data value of 0
 * to 1 wherever a count is asked for.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The conditions of events and choices. Every kind of dependency is tested by a Met function;
/// a block holds when all its plain conditions hold and, in every OR group (blockidx), one of the
/// OR conditions does. logic_not turns a condition around.
/// </summary>
public partial class GameEvent
{
	/// <summary>
	/// Why the block does not hold at node, or Success. gchar is the character asked about by
	/// character-bound conditions (Dependency.IsMet).
	/// </summary>
	public static FailReason CheckBlock(DependencyBlock b, GameEvent ev, Node node, CityEventType city, GameCharacter gchar = null)
	{
		// Each block flag fails at once when the state equals its logic_not: with contraband set
		// and no not, a cargo without contraband fails as NotContraband; with not, carrying
		// contraband fails as Contraband.
		if (b.contraband && game.caravan.cargo.HasContraband() == b.contraband_logic_not) return b.contraband_logic_not ? FailReason.Contraband : FailReason.NotContraband;
		// camp asks for camping, or with not for travelling; both ways report Camping.
		if (b.camp && game.camp.IsCamping() == b.camp_logic_not) return FailReason.Camping;
		// daytime is the reverse of camp: it holds while not camping, or with not while camping,
		// and also reports Camping.
		if (b.daytime && game.camp.IsCamping() != b.daytime_logic_not) return FailReason.Camping;
		// poi_value 0 accepts a POI of any level, else the level must equal it; a null node counts
		// as no POI, so under logic_not it passes.
		if (b.poi && (node && node.IsPOI() && (b.poi_value == 0 || (int)node.GetPOILevel() == b.poi_value)) == b.poi_logic_not) return FailReason.POILogic;
		// Same rule for settlements: settlement_value 0 takes any settlement level, and a null
		// node passes only under logic_not.
		if (b.settlement && (node && node.IsSettlement() && (b.settlement_value == 0 || node.GetSettlementLevel() == b.settlement_value)) == b.settlement_logic_not) return FailReason.SettlementLogic;

		// Only the first plain failure is kept, so the order of the lists below decides which
		// reason is reported.
		FailReason fail = FailReason.Success;
		// blockidx to whether any OR condition of that group held so far; a group exists only once
		// one of its OR conditions has been seen.
		Dictionary<int, bool> orGroups = new Dictionary<int, bool>();
		void Add(bool met, bool not, bool or, int blockidx, FailReason reason)
		{
			// logic_not inverts the result: met true with not true gives false.
			bool ok = met != not;
			// A group turns true once any member holds and never goes back: results false, true,
			// false for blockidx 2 leave the entry true.
			if (or) orGroups[blockidx] = ok || (orGroups.TryGetValue(blockidx, out bool group) && group);
			else if (!ok && fail == FailReason.Success) fail = reason;
		}
		// Adapts Met overloads that return a reason. When a negated condition fails, Met returned
		// Success, which cannot serve as the reason, so fallback is reported: a matching
		// NodeDependency under logic_not fails as Unknown.
		void AddReason(FailReason reason, bool not, bool or, int blockidx, FailReason fallback) =>
			Add(reason == FailReason.Success, not, or, blockidx, reason == FailReason.Success ? fallback : reason);

		// Without an event there is no task, so faction conditions with task prefixes find no
		// faction and fail.
		TaskInstance task = ev ? ev.GetEventTaskInstance() : null;
		foreach (AchievementDependency e in b.achievements) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Achievement);
		foreach (BuildDependency e in b.builds) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Build);
		foreach (NodeDependency e in b.nodes) AddReason(Met(e, node, city), e.logic_not, e.logic_or, e.blockidx, FailReason.Unknown);
		foreach (RegionDependency e in b.regions) AddReason(Met(e, node), e.logic_not, e.logic_or, e.blockidx, FailReason.RegionDoesNotMatch);
		foreach (EventDependency e in b.events) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.EventTriggerCount);
		foreach (CodexDependency e in b.codexes) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Codex);
		foreach (FactionDependency e in b.factions) Add(Met(e, task, node), e.logic_not, e.logic_or, e.blockidx, FailReason.Faction);
		foreach (RumorDependency e in b.rumors) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Rumor);
		// gchar reaches only property conditions, for properties aimed at a companion.
		foreach (PropertyDependency e in b.properties) AddReason(Met(e, gchar), e.logic_not, e.logic_or, e.blockidx, FailReason.ComitatusProperty);
		foreach (TaskDependency e in b.tasks) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Task);
		foreach (GeneralTaskDependency e in b.generaltasks) Add(Met(e, node, task), e.logic_not, e.logic_or, e.blockidx, FailReason.TaskStatus);
		foreach (JournalDependency e in b.journals) AddReason(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.JournalAny);
		foreach (PerkDependency e in b.perks) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Perk);
		// A fresh list takes the goods found, which CheckBlock does not use.
		foreach (GoodsDependency e in b.goods) Add(Met(e, new List<GoodsQty>()), e.logic_not, e.logic_or, e.blockidx, FailReason.Goods);
		foreach (GearDependency e in b.gears) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Gear);
		foreach (PassengerDependency e in b.passengers) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Passenger);
		foreach (ItemDependency e in b.items) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Item);
		foreach (EquipmentDependency e in b.equipments) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Equipment);
		foreach (CharacterDependency e in b.characters) AddReason(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.CompanionExists);
		foreach (CallingDependency e in b.callingtypes) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.LeaderCalling);
		foreach (RaceDependency e in b.racetypes) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.LeaderRace);
		foreach (AmbitionDependency e in b.ambitiontypes) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.LeaderAmbition);
		foreach (BackgroundDependency e in b.backgroundtypes) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.LeaderBackground);
		foreach (SettlementDependency e in b.settlements) Add(Met(e, node), e.logic_not, e.logic_or, e.blockidx, FailReason.SettlementType);
		foreach (VariableDependency e in b.vars) AddReason(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.VariableUnknownRelation);
		foreach (DateDependency e in b.dates) Add(Met(e), e.logic_not, e.logic_or, e.blockidx, FailReason.Date);

		// Plain failures are reported before OR groups; with no failures and no groups, an empty
		// block holds.
		if (fail != FailReason.Success) return fail;
		// Every group needs at least one member that held; the reason does not tell which group
		// failed.
		foreach (bool group in orGroups.Values) if (!group) return FailReason.SomeOrLogic;
		return FailReason.Success;
	}

	/// <summary>
	/// Counts one condition for the display of a choice: an OR condition that holds adds to
	/// successcount, a plain one marks normal and clears pool when it fails.
	/// </summary>
	static bool Tally(bool met, bool not, bool or, ref int successcount, ref bool normal, ref bool pool)
	{
		bool ok = met != not;
		// OR conditions only add to successcount; the caller decides how many successes it needs.
		if (or) { if (ok) successcount++; }
		else
		{
			// normal records that the choice has at least one plain condition.
			normal = true;
			// pool is only ever cleared here, never set back to true.
			if (!ok) pool = false;
		}
		return ok;
	}

	/// <summary>
	/// Same fallback rule as AddReason: Success when the condition holds, else Met's reason, or
	/// fallback when Met succeeded but logic_not turned it into a failure.
	/// </summary>
	static FailReason Tally(FailReason reason, FailReason fallback, bool not, bool or, ref int successcount, ref bool normal, ref bool pool) =>
		Tally(reason == FailReason.Success, not, or, ref successcount, ref normal, ref pool) ? FailReason.Success : reason == FailReason.Success ? fallback : reason;

	public bool EventDependencyLogic(EventDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool CodexDependencyLogic(CodexDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	/// <summary>
	/// Uses the event's own task and triggerNode, where CheckBlock is handed its node.
	/// </summary>
	public bool FactionDependencyLogic(DependencyType type, FactionDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e, GetEventTaskInstance(), triggerNode), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool RumorDependencyLogic(RumorDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	/// <summary>
	/// gchar is null here, so a companion property without a named character is read from the
	/// comitatus.
	/// </summary>
	public FailReason PropertyDependencyLogic(PropertyDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e, null), FailReason.ComitatusProperty, e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool TaskDependencyLogic(TaskDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	/// <summary>
	/// A null node falls back to triggerNode, as in NodeDependencyLogic.
	/// </summary>
	public bool GeneralTaskDependencyLogic(DependencyType type, Node node, TaskInstance taskInstance, GeneralTaskDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e, node ? node : triggerNode, taskInstance), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public FailReason NodeDependencyLogic(NodeDependency e, Node node, CityEventType city, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e, node ? node : triggerNode, city), FailReason.Unknown, e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public FailReason JournalDependencyLogic(JournalDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), FailReason.JournalAny, e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool PerkDependencyLogic(PerkDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public FailReason CharacterDependencyLogic(CharacterDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), FailReason.CompanionExists, e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool PassengerDependencyLogic(PassengerDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool CallingDependencyLogic(CallingDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool RaceDependencyLogic(RaceDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool BackgroundDependencyLogic(BackgroundDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool AmbitionDependencyLogic(AmbitionDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	/// <summary>
	/// A null calendar makes Met read the game's calendar.
	/// </summary>
	public bool DateDependencyLogic(DateDependency e, Calendar calendar, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e, calendar), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool AchievementDependencyLogic(AchievementDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool GoodsDependencyLogic(GoodsDependency e, ref int successcount, ref bool normal, ref bool pool, List<GoodsQty> goodslist, bool display = false) => Tally(Met(e, goodslist), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool GearDependencyLogic(GearDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool ItemDependencyLogic(ItemDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public bool EquipmentDependencyLogic(EquipmentDependency e, ref int successcount, ref bool normal, ref bool pool, bool display = false) => Tally(Met(e), e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);
	public FailReason VariableDependencyLogic(VariableDependency e, ref int successcount, ref bool normal, ref bool pool) => Tally(Met(e), FailReason.VariableUnknownRelation, e.logic_not, e.logic_or, ref successcount, ref normal, ref pool);

	//
	// One condition each. A count of 0 in the data asks for at least one.
	//

	static int AtLeast(int value) => Math.Max(1, value);

	/// <summary>
	/// equal compares the trigger count exactly, so value 0 with equal asks for an event never
	/// triggered; without equal, value 0 asks for at least one trigger.
	/// </summary>
	static bool Met(EventDependency e)
	{
		int count = GetTriggerCount(e.gameEvent);
		return e.equal ? count == e.value : count >= AtLeast(e.value);
	}

	static bool Met(CodexDependency e) => e.codex && e.codex.IsAvailable();

	/// <summary>
	/// The faction is the given one, or the faction (or the opponent) of the event's task; with a
	/// presence level its presence at the node counts, else the reputation.
	/// </summary>
	static bool Met(FactionDependency e, TaskInstance task, Node node)
	{
		// TaskFaction takes the task's faction, TaskOpponent its opposing faction, any other
		// prefix the named faction; a null task leaves no faction.
		Faction faction = e.prefix == FactionPrefix.TaskFaction ? task?.faction : e.prefix == FactionPrefix.TaskOpponent ? task?.GetOpposingFaction() : e.faction;
		if (!faction) return false;
		// A presence level replaces the reputation test entirely; with no node the condition
		// fails.
		if (e.factionpresence > 0) return node && node.HasFactionPresence(faction, e.factionpresence);
		// The reputation is compared with value as given, without AtLeast, so 0 asks for a
		// reputation that is not negative.
		return faction.GetReputation() >= e.value;
	}

	static bool Met(RumorDependency e) => game.caravan.rumorHolder.HasRumor(e.rumor);

	/// <summary>
	/// A status is held or not; a number is compared with value (equal, or at least). The property
	/// is the named companion's, gchar's for companion properties, else the comitatus'.
	/// </summary>
	static FailReason Met(PropertyDependency e, GameCharacter gchar)
	{
		// A row without a property reports Unknown as its reason.
		if (!e.property) return FailReason.Unknown;
		// A named character gives that companion; a companion-aimed property gives gchar, which
		// may be null; anything else reads the caravan.
		GameCharacter target = e.character ? game.caravan.GetGameCharacter(e.character) : e.property.target == PropertyTarget.Companion ? gchar : null;
		// A named companion who is not with the caravan fails before any property is read.
		if (e.character && target == null) return FailReason.MissingCompanion;
		// Statuses are held or not; value and equal play no part.
		if (e.property.type == PropertyType.Status)
		{
			if (target != null) return target.HasStatus(e.property) ? FailReason.Success : FailReason.CompanionStatusProperty;
			return game.caravan.HasStatus(e.property) ? FailReason.Success : FailReason.CharacterStatusProperty;
		}
		int value = target != null ? target.GetProperty(e.property.prop, true) : game.caravan.GetProperty(e.property.prop, true);
		// equal compares exactly, else at least AtLeast(value): value 0 then asks for 1 or more.
		if (e.equal ? value == e.value : value >= AtLeast(e.value)) return FailReason.Success;
		// The reason tells whose property fell short, the companion's or the comitatus'.
		return target != null ? FailReason.CompanionProperty : FailReason.ComitatusProperty;
	}

	/// <summary>
	/// The task is taken (any status) or has the status asked for.
	/// </summary>
	static bool Met(TaskDependency e)
	{
		TaskHolder tasks = game.caravan.taskHolder;
		// The first task reference set decides, trade before mercenary before exploration; none
		// set gives None.
		TaskStatus status = e.tradeTask ? tasks.GetStatus(e.tradeTask) : e.mercenaryTask ? tasks.GetStatus(e.mercenaryTask) : e.explorationTask ? tasks.GetStatus(e.explorationTask) : TaskStatus.None;
		// Status None in the data means taken in any status: the task's status only has to differ
		// from None.
		return e.status == TaskStatus.None ? status != TaskStatus.None : status == e.status;
	}

	static bool Met(GeneralTaskDependency e, Node node, TaskInstance task)
	{
		TaskHolder tasks = game.caravan.taskHolder;
		// The first field set decides the search: a mercenary type, else a level above 0, else the
		// status.
		if (e.mtasktype != MercenaryTaskType.Unknown) return tasks.FindActiveTask(node, e.mtasktype, task);
		if (e.level > 0) return tasks.FindActiveTask(node, e.level, task);
		return tasks.FindActiveTask(node, e.status, task);
	}

	/// <summary>
	/// A node visited, with news, in a condition or unrest; else being at the node (entering,
	/// leaving or camping there when so marked).
	/// </summary>
	static FailReason Met(NodeDependency e, Node node, CityEventType city)
	{
		Node target = Node.FindByUID(e.uid);
		// Visit, news, condition and unrest do not ask where the caravan is, and the first flag
		// set decides; visit goes by UID alone, the others need the node to exist.
		if (e.visit) return Node.IsVisited(e.uid) ? FailReason.Success : FailReason.VisitedNode;
		if (e.news) return target && game.caravan.newsHolder.HasNews(target) ? FailReason.Success : FailReason.News;
		if (e.condition != NodeCondition.None) return target && target.HasCondition(e.condition) ? FailReason.Success : FailReason.NodeCondition;
		if (e.unrest > 0) return target && target.GetUnrest() >= e.unrest ? FailReason.Success : FailReason.NodeUnrest;
		// Without those flags the caravan must be at this very node; the reason is Unknown
		// otherwise.
		if (!node || node.GetUID() != e.uid) return FailReason.Unknown;
		// Each set timing flag asks for its own city event type, so a row marks at most one timing
		// that can hold.
		if (e.enter && city != CityEventType.Enter) return FailReason.CityEventTypeEnter;
		if (e.leave && city != CityEventType.Leave) return FailReason.CityEventTypeLeave;
		if (e.startcamp && city != CityEventType.StartCamp) return FailReason.CityEventTypeStartCamp;
		if (e.endcamp && city != CityEventType.EndCamp) return FailReason.CityEventTypeEndCamp;
		return FailReason.Success;
	}

	static FailReason Met(RegionDependency e, Node node)
	{
		Region region = Region.FindByUID(e.uid);
		// An unknown region fails like a region that does not match.
		if (!region) return FailReason.RegionDoesNotMatch;
		List<Node> nodes = region.GetNodes();
		// Visit and news hold when any node of the region qualifies; unrest is read from the
		// region itself.
		if (e.visit) return nodes.Exists(n => n.IsVisited()) ? FailReason.Success : FailReason.VisitedRegion;
		if (e.news) return nodes.Exists(n => game.caravan.newsHolder.HasNews(n)) ? FailReason.Success : FailReason.RegionNews;
		if (e.unrest > 0) return region.GetUnrest() >= e.unrest ? FailReason.Success : FailReason.RegionUnrest;
		// Without flags, the node must lie in the region; a null node fails.
		return node && node.GetRegions().Contains(region) ? FailReason.Success : FailReason.RegionDoesNotMatch;
	}

	/// <summary>
	/// A quality reaches value; an objective has the objective asked for (Any: is under way or
	/// done).
	/// </summary>
	static FailReason Met(JournalDependency e)
	{
		Journal journal = Journal.FindByUID(e.journalID);
		// A missing journal fails as JournalAny.
		if (!journal) return FailReason.JournalAny;
		// Quality journals compare their quality with AtLeast(value) and ignore the objective.
		if (journal.IsQuality()) return journal.GetQuality() >= AtLeast(e.value) ? FailReason.Success : FailReason.JournalQuality;
		if (e.objective == JournalObjective.Any) return journal.IsAvailable() ? FailReason.Success : FailReason.JournalAny;
		return journal.GetObjective() == e.objective ? FailReason.Success : FailReason.JournalObjective;
	}

	/// <summary>
	/// The leader's perk must reach AtLeast(value), with the caravan's hero selection passed along.
	/// </summary>
	static bool Met(PerkDependency e) => game.leader.HasPerkSummary(e.perk, AtLeast(e.value), game.caravan.HasHeroSelect());

	/// <summary>
	/// The companion is with the caravan, and deployable, in the health and with the stat asked
	/// for when so marked.
	/// </summary>
	static FailReason Met(CharacterDependency e)
	{
		GameCharacter gchar = e.character ? game.caravan.GetGameCharacter(e.character) : null;
		if (gchar == null) return FailReason.MissingCompanion;
		if (e.deployable && !gchar.IsDeployable()) return FailReason.DeployableCompanion;
		// AnyHurt fails only at Maximum health, so any lower health passes; any other health must
		// match exactly.
		if (e.health != Health.Unknown && (e.health == Health.AnyHurt ? gchar.GetHealth() == Health.Maximum : gchar.GetHealth() != e.health)) return FailReason.CompanionHealth;
		// Stats are compared with value as given, without AtLeast.
		if (e.stat != CharacterStat.Unknown && GetStat(gchar, e.stat) < e.value) return FailReason.CompanionStat;
		return FailReason.Success;
	}

	static int GetStat(GameCharacter gchar, CharacterStat stat)
	{
		// Loyalty comes from the character's property and Health from the enum's number; an
		// unmapped stat reads 0.
		switch (stat)
		{
			case CharacterStat.Vitality: return gchar.GetVitality();
			case CharacterStat.Armor: return gchar.GetArmor();
			case CharacterStat.Evade: return gchar.GetEvade();
			case CharacterStat.Block: return gchar.GetBlock();
			case CharacterStat.Initiative: return gchar.GetInitiative();
			case CharacterStat.Accuracy: return gchar.GetAccuracy();
			case CharacterStat.Power: return gchar.GetPower();
			case CharacterStat.Loyalty: return gchar.GetProperty(Prop.Loyalty);
			case CharacterStat.Health: return (int)gchar.GetHealth();
		}
		return 0;
	}

	static bool Met(PassengerDependency e) => game.caravan.passengerHolder.Find(e.passenger);
	static bool Met(CallingDependency e) => game.leader.GetCallingType() == e.type;
	static bool Met(RaceDependency e) => game.leader.GetRaceType() == e.type;
	static bool Met(BackgroundDependency e) => game.leader.GetBackgroundType() == e.type;
	static bool Met(AmbitionDependency e) => game.leader.GetAmbitionType() == e.type;
	/// <summary>
	/// A null node never matches a settlement type.
	/// </summary>
	static bool Met(SettlementDependency e, Node node) => node && node.GetSettlementType() == e.type;
	static bool Met(AchievementDependency e) => e.achievement && e.achievement.IsUnlocked();

	static bool Met(BuildDependency e)
	{
		// The tutorial flag also asks for a tutorial to be running, before the build is checked.
		if (e.tutorial && !Game.IsAnyTutorial()) return false;
		switch (e.build)
		{
			case BuildType.Prologue: return Game.IsPrologue();
			case BuildType.Vanilla: return Game.IsVanilla();
			case BuildType.VanPro: return Game.IsPrologue() || Game.IsVanilla();
		}
		// Build types not listed hold in every build.
		return true;
	}

	static bool Met(DateDependency e, Calendar calendar = null)
	{
		// A given calendar is read, else the game's.
		calendar = calendar ?? game.calendar;
		int value;
		switch (e.type)
		{
			case DateDependencyType.Year: value = calendar.GetYear(); break;
			case DateDependencyType.Month: value = calendar.GetMonth(); break;
			case DateDependencyType.Week: value = calendar.GetWeek(); break;
			case DateDependencyType.DayOfWeek: value = calendar.GetDayOfWeek(); break;
			// Any other type compares the day stamp; value1 is the number compared with.
			default: value = calendar.GetDayStamp(); break;
		}
		return Compare(value, e.relation, e.value1);
	}

	/// <summary>
	/// Enough of the goods in the cargo; random goods take any goods held. The goods found are
	/// added to found.
	/// </summary>
	static bool Met(GoodsDependency e, List<GoodsQty> found)
	{
		// Random goods try every goods of the pool, skipping the random entries; the first to
		// reach the amount wins.
		List<Goods> candidates = e.goods.IsRandom() ? Goods.GetPool() : new List<Goods> { e.goods };
		foreach (Goods goods in candidates)
		{
			if (goods.IsRandom()) continue;
			// The stash flags are passed through, nostash inverted.
			int qty = game.caravan.cargo.CountGoodsQty(goods, !e.nostash, false, e.dostash);
			if (qty < AtLeast(e.value)) continue;
			found.Add(new GoodsQty(goods, qty));
			// Only the goods that met the amount are added, with the quantity held.
			return true;
		}
		return false;
	}

	static bool Met(GearDependency e) => game.caravan.gearHolder.GetCount(e.gear) >= AtLeast(e.value);
	static bool Met(ItemDependency e) => game.caravan.itemHolder.GetCount(e.item) >= AtLeast(e.value);

	/// <summary>
	/// With checkMount only mounted copies count; each mounted entry equal to the equipment adds
	/// one.
	/// </summary>
	static bool Met(EquipmentDependency e) => e.checkMount
		? game.caravan.equipmentHolder.GetMountedEquipments().FindAll(x => x == e.equipment).Count >= AtLeast(e.value)
		: game.caravan.equipmentHolder.GetCount(e.equipment) >= AtLeast(e.value);

	/// <summary>
	/// Compares the variable (0 when not set) with the value: as whole numbers when both are,
	/// else as text; True holds for a set, non-zero variable.
	/// </summary>
	static FailReason Met(VariableDependency e)
	{
		// An unset variable, or one with no value, reads as "0".
		string val = GetGlobalVariable(e.prop)?.val ?? "0";
		// The non-short-circuit & runs both parses, so a and b are always assigned; numbers is
		// true only when both texts are whole numbers.
		bool numbers = int.TryParse(val, out int a) & int.TryParse(e.value, out int b);
		bool ok;
		switch (e.relation)
		{
			// Any text other than "0" or empty counts as true, so "00" or "yes" holds.
			case Relation.True: ok = val != "0" && val.Length > 0; break;
			case Relation.NotTrue: ok = val == "0" || val.Length == 0; break;
			// As numbers "05" equals "5"; as text the match must be exact.
			case Relation.Equal: ok = numbers ? a == b : val == e.value; break;
			case Relation.NotEqual: ok = numbers ? a != b : val != e.value; break;
			// Unknown fails at once with its own reason.
			case Relation.Unknown: return FailReason.VariableUnknownRelation;
			// Less, Greater and the other orderings need two numbers; text values fail them.
			default: ok = numbers && Compare(a, e.relation, b); break;
		}
		if (ok) return FailReason.Success;
		// The failure is named after the relation; True and NotTrue fall through to
		// VariableNotEqual.
		switch (e.relation)
		{
			case Relation.Equal: return FailReason.VariableEqual;
			case Relation.NotEqual: return FailReason.VariableNotEqual;
			case Relation.Greater: return FailReason.VariableGreater;
			case Relation.GreaterOrEqual: return FailReason.VariableGreaterOrEqual;
			case Relation.Less: return FailReason.VariableLess;
			case Relation.LessOrEqual: return FailReason.VariableLessOrEqual;
		}
		return FailReason.VariableNotEqual;
	}

	static bool Compare(int a, Relation relation, int b)
	{
		// Shared by date and variable conditions; a relation outside these six gives false.
		switch (relation)
		{
			case Relation.Equal: return a == b;
			case Relation.NotEqual: return a != b;
			case Relation.Less: return a < b;
			case Relation.LessOrEqual: return a <= b;
			case Relation.Greater: return a > b;
			case Relation.GreaterOrEqual: return a >= b;
		}
		return false;
	}
}
