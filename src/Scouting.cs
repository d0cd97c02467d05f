/*
 * Tracks scouting results for the nodes next to the caravan. RefreshNeighbour clears old results,
 * builds one ScoutNode per neighbour of a node, and sends scouts to compute each node's event and
 * crew-combat chances and pick its event. SendScout spends the movement points of the connecting
 * line while it computes, then restores Move and March. MoveToNode copies one node's result into
 * selectedNode, which PullScoutNode hands out only once. Flags on scout nodes are shown, hidden or
 * destroyed here. The static game field must be set before scouts are sent.
 */
using UnityEngine;
using System.Collections.Generic;

public class Scouting
{
    /// <summary>
    /// Icon index pair for each scout type; in every entry shown, both halves of the pair are
    /// equal.
    /// </summary>
    public static Dictionary<ScoutType, (int, int)> iconIndexes = new Dictionary<ScoutType, (int, int)>()
    {
        { ScoutType.EventTask, (14, 14) },
        { ScoutType.Combat, (13, 13) },
        { ScoutType.Nothing, (12, 12) },
        { ScoutType.Hunting, (38, 38) },
        { ScoutType.Foraging, (39, 39) },
        { ScoutType.Exploration, (17, 17) }
    };

    /// <summary>
    /// Shared by all instances; SendScout reads game.caravan, so this must be assigned before any
    /// scouts are sent.
    /// </summary>
    public static Game game;

    private List<ScoutNode> scoutNodes;
    private ScoutNode selectedNode;

    /// <summary>
    /// Set true only by SendScouts(true) and cleared by Reset, so HasResult reports whether an
    /// activated scouting has run since the last reset.
    /// </summary>
    private bool result;
    private bool visibleflags;

    public Scouting()
    {
        scoutNodes = new List<ScoutNode>();
        result = false;
    }

    /// <summary>
    /// Replaces the current list. A save whose node uid does not resolve is skipped, so the
    /// restored list can be shorter than the saved one.
    /// </summary>
    public void Load(List<ScoutNodeSave> scoutSaves)
    {
        scoutNodes.Clear();

        foreach (ScoutNodeSave scoutSave in scoutSaves)
        {
            Node node = Node.FindByUID(scoutSave.node);

            if (node)
            {
                ScoutNode scoutNode = new ScoutNode();
                scoutNodes.Add(scoutNode);

                scoutNode.node = node;
                scoutNode.gameEvent = GameEvent.FindByUID(scoutSave.gameEvent);
                scoutNode.eventChance = scoutSave.eventChance;
                scoutNode.ccChance = scoutSave.ccChance;
                scoutNode.fakeChance = scoutSave.fakeChance;
                scoutNode.scouts = scoutSave.scouts;
                scoutNode.success = scoutSave.success;
                scoutNode.fail = scoutSave.fail;
                scoutNode.critSuccess = scoutSave.critSuccess;
                scoutNode.critFail = scoutSave.critFail;
                scoutNode.scoutloss = scoutSave.scoutloss;
                scoutNode.calculated = scoutSave.calculated;
            }
        }
    }

    /// <summary>
    /// Reuses an existing ScoutNode for a neighbour if there is one, and marks every neighbour
    /// uncalculated so the next SendScout recomputes it.
    /// </summary>
    private void BuildScoutNodes(Node forNode)
    {
        Node[] neighbours = forNode.GetNeighbours();

        foreach (Node neighbour in neighbours)
        {
            ScoutNode scoutNode = this.GetScoutNode(neighbour);

            if (scoutNode == null)
            {
                scoutNode = new ScoutNode();
                this.AddScoutNode(scoutNode);
            }

            scoutNode.node = neighbour;
            scoutNode.calculated = false;
        }
    }

    public void AddScoutNode(ScoutNode scoutNode)
    {
        scoutNodes.Add(scoutNode);
    }

    /// <summary>
    /// A linear search by node reference; returns null when the node has not been scouted.
    /// </summary>
    public ScoutNode GetScoutNode(Node node)
    {
        foreach (ScoutNode scoutNode in scoutNodes)
        {
            if (scoutNode.node == node)
                return scoutNode;
        }

        return null;
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers affect this object.
    /// </summary>
    public List<ScoutNode> GetScoutNodes()
    {
        return scoutNodes;
    }

    /// <summary>
    /// SendScout skips nodes that are already calculated, so calling this again only computes new
    /// or reset nodes.
    /// </summary>
    public void SendScouts(bool activate)
    {
        foreach (ScoutNode scoutNode in scoutNodes)
            SendScout(scoutNode, activate);

        if (activate)
            this.result = true;
    }

    /// <summary>
    /// With the tweak on, the shown chance reveals the outcome: 100 if an event was picked,
    /// otherwise 0. Without it, a real 0 or 100 is shown exactly, and anything else is jittered by
    /// half its size. For chance 40, the offset comes from Game.GetRandom(-20, 20), so an offset of
    /// 15 gives 55. The result is clamped to 1..99, so an uncertain chance never shows as certain.
    /// For chance 1, both bounds are 0 by integer division, so it stays 1.
    /// </summary>
    private int CalculateFakeChance(ScoutNode scoutNode)
    {
        if (ScoutingTweak.FakeChance)
        {
            if (scoutNode.gameEvent)
                return 100;
            else
                return 0;
        }

        int chance = scoutNode.eventChance;

        if (chance == 0 || chance == 100)
            return chance;

        int fake = chance + Game.GetRandom(-chance / 2, chance / 2);
        if (fake < 1) fake = 1; else if (fake > 99) fake = 99;

        return fake;
    }

    /// <summary>
    /// Failed or critically failed scouting leaves every chance at 0. The exploration inputs are
    /// fixed to false here, so explorationChance only changes through the success branch's
    /// non-high-priority path.
    /// </summary>
    public void CalculateChances(ScoutNode scoutNode, out int eventChance, out int ccChance, out int explorationChance, out int nothingChance,
        out bool eventHP, out bool crewcombatHP, out bool explorationHP)
    {
        eventChance = 0;
        ccChance = 0;
        explorationChance = 0;
        nothingChance = 0;

        eventHP = false;
        crewcombatHP = false;
        explorationHP = false;

        if (scoutNode.fail || scoutNode.critFail)
            return;

        GameEvent gameEvent = scoutNode.gameEvent;

        // The event reference is tested as a bool; a crew-combat event counts only as crew combat,
        // never as an ordinary event.
        bool hasEvent = !!gameEvent && !gameEvent.IsCrewCombat();
        bool hasCrewCombat =  !!gameEvent && gameEvent.IsCrewCombat();
        bool hasExploration = false;

        bool highPriorityEvent = hasEvent && gameEvent.IsHighPriority();
        bool highPriorityCrewCombat = hasCrewCombat && gameEvent.IsHighPriority();
        bool highPriorityExploration = false;

        bool hasHighPriority = highPriorityEvent || highPriorityCrewCombat || highPriorityExploration;

        bool randomEvent = !hasCrewCombat && (!!gameEvent && gameEvent.IsRandom());
        bool randomCrewCombat = hasCrewCombat && (!!gameEvent && gameEvent.IsRandom());
        bool randomExploration = false;

        bool noEventOrCCorExp = !(hasEvent || hasCrewCombat || hasExploration);

        // On a critical success, high-priority outcomes are certain, and random ones become
        // certain only when no high-priority outcome exists. When there is no event at all,
        // nothing is certain.
        if (scoutNode.critSuccess)
        {
            if (highPriorityEvent) eventChance = 100;
            if (highPriorityCrewCombat) ccChance = 100;
            if (highPriorityExploration) explorationChance = 100;

            if (!hasHighPriority)
            {
                if (randomEvent) eventChance = 100;
                if (randomCrewCombat) ccChance = 100;
                if (randomExploration) explorationChance = 100;
            }

            if (noEventOrCCorExp)
                nothingChance = 100;
        }
        else if (scoutNode.success)
        {
            if (highPriorityEvent) eventChance = 100;
            if (highPriorityCrewCombat) ccChance = 100;
            if (highPriorityExploration) explorationChance = 100;

            if (!hasHighPriority)
            {
                if (randomEvent) eventChance = scoutNode.eventChance;
                if (randomCrewCombat) ccChance = scoutNode.ccChance;
                if (randomExploration) explorationChance = scoutNode.explorationChance;
            }

            // The remainder goes to nothing, clamped to 0..100. A random event at 30 leaves 70,
            // and a high-priority event at 100 leaves 0.
            nothingChance = 100 - (ccChance + explorationChance + eventChance);

            if (nothingChance > 100)
                nothingChance = 100;

            if (nothingChance < 0)
                nothingChance = 0;
        }

        // A high-priority flag is set only when the outcome is high priority and its chance
        // reached 100.
        eventHP = highPriorityEvent && eventChance == 100;
        crewcombatHP = highPriorityCrewCombat && ccChance == 100;
        explorationHP = false;
    }

    /// <summary>
    /// calculated is set before any work, so each node is computed at most once until
    /// BuildScoutNodes clears the flag.
    /// </summary>
    private void SendScout(ScoutNode scoutNode, bool fromExplore)
    {
        if (scoutNode.calculated)
            return;

        scoutNode.calculated = true;

        // Move and March are saved here and written back at the end, so the cost of the line
        // subtracted below holds only during the chance and event calls.
        int move = game.caravan.GetProperty(Prop.Move);
        int march = game.caravan.GetProperty(Prop.March);

        Line line = Node.FindLineByNodes(game.caravan.curNode, scoutNode.node);

        if (line)
            game.caravan.SubtractMovementPoints(line.GetMovementPoints());

        scoutNode.eventChance = game.caravan.GetEventChance();
        scoutNode.ccChance = game.caravan.GetCrewCombatChance();
        scoutNode.explorationChance = 0;
        // Candidate frequencies are passed from HighPriority down to VeryRare, together with the
        // chances just computed.
        scoutNode.gameEvent = game.caravan.PickEvent(scoutNode.node, new List<EventFreq> { EventFreq.HighPriority, EventFreq.Preferred, EventFreq.Common, EventFreq.Rare, EventFreq.VeryRare }, fromExplore, scoutNode.eventChance, scoutNode.ccChance);
        // The fake chance is derived from the chance and event set just above, so it must come
        // after them and before normalizing.
        scoutNode.fakeChance = CalculateFakeChance(scoutNode);

        scoutNode.NormalizeChances();

        game.caravan.SetProperty(Prop.Move, move, false);
        game.caravan.SetProperty(Prop.March, march, false);
    }

    /// <summary>
    /// Copies only the chances and the event into a new ScoutNode, so a later Reset or recompute
    /// does not change the selection. Nothing happens for a node that was not scouted.
    /// </summary>
    public void MoveToNode(Node node)
    {
        ScoutNode scoutNode = GetScoutNode(node);
        
        if (scoutNode == null)
            return;

        selectedNode = new ScoutNode();
        selectedNode.node = node;
        selectedNode.eventChance = scoutNode.eventChance;
        selectedNode.ccChance = scoutNode.ccChance;
        selectedNode.explorationChance = scoutNode.explorationChance;
        selectedNode.fakeChance = scoutNode.fakeChance;
        selectedNode.gameEvent = scoutNode.gameEvent;
    }

    /// <summary>
    /// Hands the selection out once and clears it. Asking for any other node returns null and
    /// leaves the selection in place.
    /// </summary>
    public ScoutNode PullScoutNode(Node node)
    {
        if (selectedNode != null && selectedNode.node == node)
        {
            ScoutNode temp = selectedNode;
            selectedNode = null;

            return temp;
        }

        return null;
    }

    public bool IsVisibleFlags()
    {
        return visibleflags;
    }

    /// <summary>
    /// The visibility is recorded even when no node has a flag; nodes without a flag are skipped.
    /// </summary>
    public void ShowFlags(bool show = true)
    {
        visibleflags = show;

        foreach (ScoutNode scoutNode in scoutNodes)
            if (scoutNode.flag)
                scoutNode.flag.SetActive(show);
    }

    /// <summary>
    /// Flag objects are always destroyed. With clear false, the scout nodes and their results stay
    /// but lose their flags, and result goes back to false either way.
    /// </summary>
    public void Reset(bool clear = true)
    {
        foreach (ScoutNode scoutNode in scoutNodes)
        {
            if (scoutNode.flag)
                MonoBehaviour.Destroy(scoutNode.flag);

            scoutNode.flag = null;
        }

        if (clear)
            scoutNodes.Clear();

        result = false;
    }

    public bool HasResult()
    {
        return result;
    }

    /// <summary>
    /// The order matters: Reset(true) empties the list so BuildScoutNodes creates fresh nodes, then
    /// SendScouts(false) computes them without setting result.
    /// </summary>
    public void RefreshNeighbour(Node node)
    {
        Reset(true);
        BuildScoutNodes(node);
        SendScouts(false);
    }
}
