/*
 * Represents one action scheduled for a given day, with a fired flag and one typed field per kind
 * of action. The day constructor leaves every kind null so the caller can fill one. The save
 * constructor rebuilds from a ScheduledEventActionSave and picks the field by the record's type
 * string, so it sets at most one of them. It drops node, region and line actions whose targets can
 * no longer be found, so a loaded action never points at a missing map object.
 */
using UnityEngine;

public class ScheduledEventAction
{
    /// <summary>
    /// The save constructor copies this flag, so an action that has already fired stays marked
    /// after a load.
    /// </summary>
    public bool fired;
    public int daystamp;

    // types:
    public JournalAction journalAction;
    public PerkAction perkAction;
    public GoodsAction goodsAction;
    public GearAction gearAction;
    public ItemAction itemAction;
    public EquipmentAction equipmentAction;
    public CharacterAction characterAction;
    public PassengerAction passengerAction;
    public AchievementAction achievementAction;
    public NodeAction nodeAction;
    public RegionAction regionAction;
    public LineAction lineAction;
    public FactionAction factionAction;
    public RumorAction rumorAction;
    public PropertyAction propertyAction;
    public TaskAction taskAction;
    public LeaderAction leaderAction;
    public VariableAction variableAction;

    /// <summary>
    /// Every action field starts null; an action built here does nothing until the caller assigns
    /// one of them.
    /// </summary>
    public ScheduledEventAction(int daystamp)
    {
        fired = false;
        this.daystamp = daystamp;

        journalAction = null;
        perkAction = null;
        goodsAction = null;
        gearAction = null;
        itemAction = null;
        equipmentAction = null;
        characterAction = null;
        passengerAction = null;
        achievementAction = null;
        nodeAction = null;
        regionAction = null;
        lineAction = null;
        factionAction = null;
        rumorAction = null;
        propertyAction = null;
        taskAction = null;
        leaderAction = null;
        variableAction = null;
    }

    public ScheduledEventAction(ScheduledEventActionSave eventActionSave)
    {
        fired = eventActionSave.fired;
        daystamp = eventActionSave.daystamp;

        // Each comparison checks a different type string, so only the matching field is built and
        // the rest get null; a record with type "goods", for example, sets only goodsAction. If
        // the type matches none of these strings or the map checks below, the action has no kind
        // at all.
        variableAction = (eventActionSave.type == "variable") ? new VariableAction(eventActionSave.variableAction) : null;
        journalAction = (eventActionSave.type == "journal") ? new JournalAction(eventActionSave.journalAction) : null;
        perkAction = (eventActionSave.type == "perk") ? new PerkAction(eventActionSave.perkAction) : null;
        goodsAction = (eventActionSave.type == "goods") ? new GoodsAction(eventActionSave.goodsAction) : null;
        gearAction = (eventActionSave.type == "gear") ? new GearAction(eventActionSave.gearAction) : null;
        itemAction = (eventActionSave.type == "item") ? new ItemAction(eventActionSave.itemAction) : null;
        equipmentAction = (eventActionSave.type == "equipment") ? new EquipmentAction(eventActionSave.equipmentAction) : null;
        characterAction = (eventActionSave.type == "character") ? new CharacterAction(eventActionSave.characterAction) : null;
        passengerAction = (eventActionSave.type == "passenger") ? new PassengerAction(eventActionSave.passengerAction) : null;
        factionAction = (eventActionSave.type == "faction") ? new FactionAction(eventActionSave.factionAction) : null;
        rumorAction = (eventActionSave.type == "rumor") ? new RumorAction(eventActionSave.rumorAction) : null;
        propertyAction = (eventActionSave.type == "property") ? new PropertyAction(eventActionSave.propertyAction) : null;
        taskAction = (eventActionSave.type == "task") ? new TaskAction(eventActionSave.taskAction) : null;
        leaderAction = (eventActionSave.type == "leader") ? new LeaderAction(eventActionSave.leaderAction) : null;

        // The map-bound kinds start null and are filled only if their target still resolves.
        nodeAction = null;
        regionAction = null;
        lineAction = null;

        // A node action is rebuilt only when its node uid is set and Node.FindByUID finds that
        // node; otherwise the action is dropped.
        if (eventActionSave.type == "node" && eventActionSave.nodeAction.node != null && Node.FindByUID(eventActionSave.nodeAction.node))
            nodeAction = new NodeAction(eventActionSave.nodeAction);

        if (eventActionSave.type == "region" && eventActionSave.regionAction.region != null && Region.FindByUID(eventActionSave.regionAction.region))
            regionAction = new RegionAction(eventActionSave.regionAction);

        // A line action needs every listed line to resolve. For lines ["a", "b"] with "b" unknown,
        // check becomes false and lineAction stays null. An empty list leaves check true, so the
        // action is kept, while a null list skips the whole block.
        if (eventActionSave.type == "line" && eventActionSave.lineAction.lines != null)
        {
            bool check = true;

            foreach (string lineUID in eventActionSave.lineAction.lines)
                if (!Line.FindByUID(lineUID))
                    check = false;

            if (check)
                lineAction = new LineAction(eventActionSave.lineAction);
        }
    }
}
