/*
 * Defines two serializable records: ScheduledEventActionSave turns a runtime ScheduledEventAction
 * into a storable form, and TutorialStatus is a flat set of boolean switches with their starting
 * values. The save constructor copies the fired flag and day stamp. It then reads the typed action
 * fields in a fixed order and stops at the first one that is not null. That action is wrapped in
 * its matching save object and tagged with a type string, so the save holds at most one action and
 * the tag tells a reader which field to use.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class ScheduledEventActionSave
{
	public bool fired = false;
	public int daystamp;
	/// <summary>
	/// Lowercase tag naming the single action field that was filled, such as "goods" for
	/// goodsAction. It stays null when the source had none of the typed actions set, and then every
	/// action field below is null too.
	/// </summary>
	public string type;

	/// <summary>
	/// The constructor fills at most one of the following fields; the others keep their null
	/// default.
	/// </summary>
	public VariableActionSave variableAction;
	public JournalActionSave journalAction;
	public PerkActionSave perkAction;
	public GoodsActionSave goodsAction;
	public GearActionSave gearAction;
	public ItemActionSave itemAction;
	public EquipmentActionSave equipmentAction;
	public CharacterActionSave characterAction;
	public PassengerActionSave passengerAction;
	public NodeActionSave nodeAction;
	public RegionActionSave regionAction;
	public LineActionSave lineAction;
	public FactionActionSave factionAction;
	public RumorActionSave rumorAction;
	public PropertyActionSave propertyAction;
	public TaskActionSave taskAction;
	public LeaderActionSave leaderAction;

	public ScheduledEventActionSave(ScheduledEventAction scheduledEventAction)
	{
		// fired and daystamp are copied before the chain, so they are kept even when no typed
		// action matches.
		fired = scheduledEventAction.fired;
		daystamp = scheduledEventAction.daystamp;

		// The else-if chain gives priority by position. If the source carried both a goodsAction
		// and an itemAction, goods is checked first, so type becomes "goods", goodsAction is
		// wrapped and itemAction is left out of the save. Reordering these branches changes which
		// action survives in that case.
		if (scheduledEventAction.variableAction != null)
		{
			type = "variable";
			variableAction = new VariableActionSave(scheduledEventAction.variableAction);
		}
		else if (scheduledEventAction.journalAction != null)
		{
			type = "journal";
			journalAction = new JournalActionSave(scheduledEventAction.journalAction);
		}
		else if (scheduledEventAction.perkAction != null)
		{
			type = "perk";
			perkAction = new PerkActionSave(scheduledEventAction.perkAction);
		}
		else if (scheduledEventAction.goodsAction != null)
		{
			type = "goods";
			goodsAction = new GoodsActionSave(scheduledEventAction.goodsAction);
		}
		else if (scheduledEventAction.gearAction != null)
		{
			type = "gear";
			gearAction = new GearActionSave(scheduledEventAction.gearAction);
		}
		else if (scheduledEventAction.itemAction != null)
		{
			type = "item";
			itemAction = new ItemActionSave(scheduledEventAction.itemAction);
		}
		else if (scheduledEventAction.equipmentAction != null)
		{
			type = "equipment";
			equipmentAction = new EquipmentActionSave(scheduledEventAction.equipmentAction);
		}
		else if (scheduledEventAction.characterAction != null)
		{
			type = "character";
			characterAction = new CharacterActionSave(scheduledEventAction.characterAction);
		}
		else if (scheduledEventAction.passengerAction != null)
		{
			type = "passenger";
			passengerAction = new PassengerActionSave(scheduledEventAction.passengerAction);
		}
		else if (scheduledEventAction.nodeAction != null)
		{
			type = "node";
			nodeAction = new NodeActionSave(scheduledEventAction.nodeAction);
		}
		else if (scheduledEventAction.regionAction != null)
		{
			type = "region";
			regionAction = new RegionActionSave(scheduledEventAction.regionAction);
		}
		else if (scheduledEventAction.lineAction != null)
		{
			type = "line";
			lineAction = new LineActionSave(scheduledEventAction.lineAction);
		}
		else if (scheduledEventAction.factionAction != null)
		{
			type = "faction";
			factionAction = new FactionActionSave(scheduledEventAction.factionAction);
		}
		else if (scheduledEventAction.rumorAction != null)
		{
			type = "rumor";
			rumorAction = new RumorActionSave(scheduledEventAction.rumorAction);
		}
		else if (scheduledEventAction.propertyAction != null)
		{
			type = "property";
			propertyAction = new PropertyActionSave(scheduledEventAction.propertyAction);
		}
		else if (scheduledEventAction.taskAction != null)
		{
			type = "task";
			taskAction = new TaskActionSave(scheduledEventAction.taskAction);
		}
		else if (scheduledEventAction.leaderAction != null)
		{
			type = "leader";
			leaderAction = new LeaderActionSave(scheduledEventAction.leaderAction);
		}
	}
}

/// <summary>
/// Each flag starts at its initializer value on construction. Most features begin enabled, while
/// the news, rumor, map panel, game log, march, equipment and leader-close switches begin disabled,
/// as do the disable and checkpoint flags.
/// </summary>
[System.Serializable]
public class TutorialStatus
{
	public bool nodeActionsEnabled = true;
	public bool moveEnabled = true;
	public bool moveBackEnabled = true;
	public bool enterSettlementEnabled = true;
	public bool campEnabled = true;
	public bool exploreEnabled = true;
	public bool scoutEnabled = true;
	public bool silentcamp = false;
	public bool autoSupplyEnabled = false;
	public bool miniRoleEnabled = true;
	public bool miniCaravanEnabled = true;
	public bool calendarEnabled = true;
	public bool storyEnabled = true;
	public bool marketEnabled = true;
	public bool factionEnabled = true;
	public bool mansioEnabled = true;
	public bool crewEnabled = true;
	public bool cargoEnabled = true;
	public bool charEnabled = true;
	public bool roleEnabled = true;
	public bool leaveEnabled = true;
	public bool newsEnabled = false;
	public bool rumorEnabled = false;
	public bool mapCodexEnabled = false;
	public bool mapJournalEnabled = false;
	public bool mapChartEnabled = false;
    public bool mapPriceHistoryEnabled = false;
    public bool mapLeaderEnabled = false;
	public bool gameLogEnabled = false;
	public bool marchEnabled = false;
	public bool nodeClickable = true;
	public bool stickyCloseEnabled = true;
	public bool commonEventsEnabled = true;
	public bool eventChoicesEnabled = true;
	public bool equipmentMountEnabled = false;
	public bool equipmentMarketEnabled = false;
	public bool leaderCloseEnabled = false;
    public bool leaderRestricted = false;
    /// <summary>
    /// With no initializer, this takes the bool default of false, like the flags set to false
    /// explicitly.
    /// </summary>
    public bool leaderAllDisabled;
    public bool charPerkEnabled = true;
	public bool perkCloseEnabled = true;
	public bool disableAllPlayerSkill = false;
    public bool disableSkipTurn = false;
    public bool disableToggleUI = false;
    public bool disableCombatLeader = false;
    public bool checkPoint3Saved = false;
    public bool checkPoint6Saved = false;
    public bool checkPoint7Saved = false;
    public bool checkPoint8Saved = false;
    public bool checkPoint9Saved = false;
    public bool save119 = false;
    public bool scrapHeapEnterSettlement = false;
    public bool forcePickEvent = false;
    public bool gameOver = false;
    public bool campCancelEnabled = false;
}
