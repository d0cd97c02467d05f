/*
 * Defines an event choice: its script text, the DependencyBlock that gates it, test and combat
 * settings, and five ChoiceAction outcomes (next, success, fail, end and auto). ChoiceAction
 * bundles outcome flags and two enum values with lists of steps, events and typed actions. Both
 * classes call Reset from their constructor, so no list or nested object starts out null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChoiceAction
{
    public bool exists;
    public bool gameover;
    public bool wingame;
    public bool leave;
    public bool stay;

    public bool removecontraband;
    public ChoiceAttribute choiceAttribute;
    public TaskStatus taskstatus;

    /// <summary>
    /// Reset assigns new empty lists here rather than clearing the existing ones, so lists that
    /// other code already holds are not emptied.
    /// </summary>
    public List<EventStep> steps;
    public List<GameEvent> events;
    public List<JournalAction> journals;
    public List<PerkAction> perks;
    public List<GoodsAction> goods;
    public List<GearAction> gears;
    public List<ItemAction> items;
    public List<FactionAction> factions;
    public List<EquipmentAction> equipments;
    public List<CharacterAction> characters;
    public List<PassengerAction> passengers;
    public List<NodeAction> nodes;
    public List<RegionAction> regions;
    public List<LineAction> lines;
    public List<RumorAction> rumors;
    public List<PropertyAction> properties;
    public List<TaskAction> tasks;
    public List<LeaderAction> leaders;
    public List<VariableAction> vars;
    public List<AchievementAction> achievements;

    public ChoiceAction() => Reset();

    /// <summary>
    /// Sets every flag to false and both enums to None, then swaps in a new empty list for each
    /// collection.
    /// </summary>
    public void Reset()
    {
        exists = false;
        gameover = false;
        wingame = false;
        leave = false;
        stay = false;
        removecontraband = false;
        choiceAttribute = ChoiceAttribute.None;
        taskstatus = TaskStatus.None;
        steps = new List<EventStep>();
        events = new List<GameEvent>();
        journals = new List<JournalAction>();
        perks = new List<PerkAction>();
        goods = new List<GoodsAction>();
        gears = new List<GearAction>();
        items = new List<ItemAction>();
        factions = new List<FactionAction>();
        equipments = new List<EquipmentAction>();
        characters = new List<CharacterAction>();
        passengers = new List<PassengerAction>();
        nodes = new List<NodeAction>();
        regions = new List<RegionAction>();
        lines = new List<LineAction>();
        rumors = new List<RumorAction>();
        properties = new List<PropertyAction>();
        tasks = new List<TaskAction>();
        leaders = new List<LeaderAction>();
        vars = new List<VariableAction>();
        achievements = new List<AchievementAction>();
    }
}

[System.Serializable]
public class EventChoice
{
    [ReadOnlyTextArea]
    public string script;
    [HideInInspector]
    public string rawscript;
    /// <summary>
    /// Reset does not touch crypted, so the flag keeps its current value across a Reset.
    /// </summary>
    public bool crypted;
    public DependencyBlock dependency;
    public ChoiceTest test;
    public ChoiceCombat combat;
    public ChoiceCrewCombat crewcombat;
    public ChoiceAction next;
    public ChoiceAction success;
    public ChoiceAction fail;
    public ChoiceAction end;
    public ChoiceAction auto;
    public List<CustomScript> customs;

    public bool hidden;
    public HeroSelect heroselect;
    public string description;


    /// <summary>
    /// This field is private and not part of Reset. It stays null until SetAutoDependencyBlock is
    /// called, and Unity serialization does not store it.
    /// </summary>
    private DependencyBlock autoDependency;

    public EventChoice() => Reset();

    /// <summary>
    /// Creates a new nested object for every member. References held elsewhere to the old
    /// dependency block or outcomes stop being part of this choice.
    /// </summary>
    public void Reset()
    {
        description = "";
        script = "";
        rawscript = "";
        hidden = false;
        heroselect = new HeroSelect();
        dependency = new DependencyBlock();
        test = new ChoiceTest();
        combat = new ChoiceCombat();
        crewcombat = new ChoiceCrewCombat();
        next = new ChoiceAction();
        success = new ChoiceAction();
        fail = new ChoiceAction();
        end = new ChoiceAction();
        auto = new ChoiceAction();
        customs = new List<CustomScript>();
    }

    /// <summary>
    /// Passes description through draveVel.YX.Instead and writes the result back into the field
    /// before returning it. Each call therefore works on the previous call's output rather than on
    /// the text first assigned.
    /// </summary>
    public string GetDescription()
    {
        draveVel.YX YX = new draveVel.YX();
        description = YX.Instead(description);

        return description;
    }

    public DependencyBlock GetAutoDependencyBlock() => autoDependency;
    /// <summary>
    /// Calling this with no argument sets the stored block back to null, so GetAutoDependencyBlock
    /// then returns null.
    /// </summary>
    public void SetAutoDependencyBlock(DependencyBlock autoDependency = null) => this.autoDependency = autoDependency;
}
