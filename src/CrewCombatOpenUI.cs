using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The opening view of the crew combat screen: the enemy groups, the choice to fight, to flee (a
/// defender) or to move on (an attacker), then the goal of the fight.
/// </summary>
public class CrewCombatOpenUI
{
    public static Game game;
    // Slots of the enemy groups shown on the opening view
    public static readonly int[] OpenEnemyIndices = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

    CrewCombat crewCombat;
    GameObject holder;
    GameObject goalHolder;
    List<CrewCircleGroup> enemyGroups = new List<CrewCircleGroup>();

    public CrewChoiceBlock choiceFight;
    public CrewChoiceBlock choiceFlee;
    public CrewChoiceBlock choiceMoveOn;
    public List<GameObject> goalInstances = new List<GameObject>();

    public CrewCombatOpenUI(CrewCombatUI crewCombatUI, GameObject holder)
    {
        this.holder = holder;
        crewCombat = game.crewCombat;
        for (int i = 0; i < OpenEnemyIndices.Length; i++)
        {
            CrewCircleGroup circle = new CrewCircleGroup(holder.transform.Find("Enemies/" + (i + 1)).gameObject, false);
            circle.TooltipInitialize(crewCombatUI.tooltip, "crewcombat", holder);
            circle.Show(false);
            enemyGroups.Add(circle);
        }
        choiceFight = new CrewChoiceBlock(holder.transform.Find("Choices/Fight").gameObject, ClickFight);
        choiceFlee = new CrewChoiceBlock(holder.transform.Find("Choices/Flee").gameObject, ClickFlee);
        choiceMoveOn = new CrewChoiceBlock(holder.transform.Find("Choices/MoveOn").gameObject, ClickMoveOn);
        goalHolder = holder.transform.Find("Goals").gameObject;
        goalHolder.SetActive(false);
    }

    /// <summary>
    /// Puts the group in the slot; a null group empties a free slot. False for a slot that does not
    /// exist; result tells whether the group now stands in the slot.
    /// </summary>
    public bool GroupLink(CrewCombatGroup group, int index, out bool result)
    {
        result = false;
        if (index < 0 || index >= enemyGroups.Count) return false;
        CrewCircleGroup circle = enemyGroups[index];
        if (group == null)
        {
            if (circle.crewCombatGroup == null) circle.Show(false);
            return true;
        }
        if (circle.crewCombatGroup == group) result = true;
        else if (circle.crewCombatGroup == null) result = circle.LinkCrewCombatGroup(group, CrewSlotCategory.Enemy);
        if (result) circle.Show(true);
        return true;
    }

    void ClickFight()
    {
        crewCombat.SetStatus(CrewCombatStatus.OpenGoal);
        BuildGoals();
        if (Game.IsAnyTutorial()) game.caravan.ShowTutorialCrewCombatGoals();
    }

    void ClickFlee()
    {
        crewCombat.GoFlee();
    }

    void ClickMoveOn()
    {
        crewCombat.GoMoveOn();
    }

    /// <summary>
    /// A choice for each goal the player can fight for.
    /// </summary>
    void BuildGoals()
    {
        DestroyGoals();
        GameObject prefab = Resources.Load<GameObject>("CrewCombat/Prefab/GoalEntry");
        foreach (CrewCombatAttribute attribute in crewCombat.ListGoalAttributes())
        {
            GameObject instance = Object.Instantiate(prefab, goalHolder.transform);
            instance.transform.Find("Holder/Title").GetComponent<TextMeshProUGUI>().text = attribute.GetTitle();
            instance.transform.Find("Holder/Button").GetComponent<ButtonUI>().SetClickMethod(ClickGoal, attribute);
            goalInstances.Add(instance);
        }
    }

    void DestroyGoals()
    {
        foreach (GameObject instance in goalInstances) Object.Destroy(instance);
        goalInstances.Clear();
    }

    void ClickGoal(CrewCombatAttribute attribute)
    {
        crewCombat.SetGoalAttribute(attribute, CrewSide.Player);
        DestroyGoals();
        crewCombat.GoFight();
    }

    public void Update()
    {
        bool open = crewCombat.IsOpen() || crewCombat.IsOpenGoal();
        holder.SetActive(open);
        if (!open) return;
        choiceFight.Show(crewCombat.IsOpen());
        choiceFlee.Show(crewCombat.IsOpen() && crewCombat.IsPlayerDefender());
        choiceMoveOn.Show(crewCombat.IsOpen() && crewCombat.IsPlayerAttacker());
        choiceFight.Update();
        choiceFlee.Update();
        choiceMoveOn.Update();
        goalHolder.SetActive(crewCombat.IsOpenGoal());
    }

    /// <summary>
    /// The groups animate every frame while the view is shown.
    /// </summary>
    public void UpdateAlways()
    {
        if (!holder.activeSelf) return;
        foreach (CrewCircleGroup circle in enemyGroups) circle.Update();
    }
}
