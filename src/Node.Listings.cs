/*
 * Generates and filters what a settlement node offers: mercenary and trade task quotas, rumors,
 * passengers, and the goods attached to trade tasks. The availability checks compare per-type
 * counts of tasks already listed against a small quota, and a faction's own UID can raise that
 * quota by one for the task types it favours. Rumor and passenger generation follow the same
 * pattern. The pool is split into rarity buckets, Fixed entries are taken first, the remaining
 * slots are filled by rarity rolls, and the results are appended or swapped in at the
 * per-settlement cap. GenerateGoodsForTask fills a trade TaskInstance's goods list and returns
 * false when no suitable goods exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Node : MonoBehaviour
{
    //===============================================================================
    // 2022/12/05 Task Planner
    private void GetListedMercenaryTaskTypes(Faction faction, out int escortOrDeliver, out int eliminate, out int conquerOrDefend, out int abductOrRescueOrCapture, out int pillageOrDestroy, out int sabotageOrAssassinate)
    {
        // All six outputs are zeroed first, so a node with no matching tasks reports zeros for
        // every group.
        escortOrDeliver = 0;
        eliminate = 0;
        conquerOrDefend = 0;
        abductOrRescueOrCapture = 0;
        pillageOrDestroy = 0;
        sabotageOrAssassinate = 0;
        // Counts come from the caravan's current node through game.caravan.curNode, not from this
        // node's own taskInstances, so the result reflects wherever the caravan stands when this
        // is called.
        foreach (var ta in game.caravan.curNode.taskInstances)
        {
            // Only instances of the given faction that carry a mercenary task are counted; trade
            // and exploration instances are ignored here.
            if (ta.faction == faction && ta.mercenaryTask != null)
            {
                // Task types share counters in the same pairs and triples that
                // IsMercenaryTaskTypeAvailable tests against. For example, one Escort and one
                // Deliver listed give escortOrDeliver = 2. A type with no case below is not
                // counted at all.
                switch (ta.mercenaryTask.type)
                {
                    case MercenaryTaskType.Escort:
                    case MercenaryTaskType.Deliver:
                        escortOrDeliver++;
                        break;
                    case MercenaryTaskType.Eliminate:
                        eliminate++;
                        break;
                    case MercenaryTaskType.Conquer:
                    case MercenaryTaskType.Defend:
                        conquerOrDefend++;
                        break;
                    case MercenaryTaskType.Abduct:
                    case MercenaryTaskType.Rescue:
                    case MercenaryTaskType.Capture:
                        abductOrRescueOrCapture++;
                        break;
                    case MercenaryTaskType.Pillage:
                    case MercenaryTaskType.Destroy:
                        pillageOrDestroy++;
                        break;
                    case MercenaryTaskType.Sabotage:
                    case MercenaryTaskType.Assasinate:
                        sabotageOrAssassinate++;
                        break;
                }
            }
        }
    }
    //===============================================================================
    private bool IsTradeTaskTypeAvailable(TradeTask task, Faction faction, bool force = false, int extraTasks = 5, int supplyRunTasks = 0, int procureTasks = 0, int restockTasks = 0, int distributeTasks = 0)
    {
        // With force set, the passed-in counts are discarded and recounted from the listed tasks.
        // The recount uses task.faction rather than the faction parameter, so the two can differ.
        if (force)
            GetListedTradeTaskTypes(task.faction, out supplyRunTasks, out procureTasks, out restockTasks, out distributeTasks);
        // The incoming value is turned into a base quota of max(1 - extraTasks, 0). The default 5
        // gives 0, and so does any value of 1 or more. Only 0 gives 1, and a negative input gives
        // more.
        extraTasks = Mathf.Max(1 - extraTasks, 0);
        int extraTypeFactor = 0;
        // The faction UID is compared as a plain string, and each group of UIDs grants +1 to the
        // quota for the task types listed in its case. A faction that is not listed gets no bonus.
        switch (faction.GetUID())
        {
            case "recdy5SaWaerSK2kV":
            case "recVHSxTnZc47E3vc":
                if (task.type == TradeTaskType.SupplyRun)
                    extraTypeFactor++;
                break;
            case "reclXBoZGM0sdIEzK":
            case "rec3KrHbFI1xZe3co":
                if (task.type == TradeTaskType.DistributionRun)
                    extraTypeFactor++;
                break;
            case "recAFyEzsKe4eYkbl":
            case "rec3V8PqyNH08aZpA":
                if (task.type == TradeTaskType.SupplyRun || task.type == TradeTaskType.DistributionRun)
                    extraTypeFactor++;
                break;
            case "recdOz37GyvKVwWUP": //isvitar.state
            case "recNGDEWucEfHuFam":
            case "recw47XlRNaEcWXIg":
                if (task.type != TradeTaskType.SupplyRun)
                    extraTypeFactor++;
                break;
            case "rec9qVlgo8eghEmpi": //merchant
            case "recm1WS5iMiJT6tFE": //local
                if (task.type == TradeTaskType.ProcurementJob)
                    extraTypeFactor++;
                break;
        }
        // A type is refused once its listed count is strictly greater than the quota. With the
        // default extraTasks and a +1 faction bonus, the quota is 1: one listed SupplyRun still
        // passes, and two make this return false. Types other than these four always pass.
        if (task.type == TradeTaskType.SupplyRun && supplyRunTasks > (extraTasks + extraTypeFactor))
            return false;
        if (task.type == TradeTaskType.ProcurementJob && procureTasks > (extraTasks + extraTypeFactor))
            return false;
        if (task.type == TradeTaskType.RestockErrand && restockTasks > (extraTasks + extraTypeFactor))
            return false;
        if (task.type == TradeTaskType.DistributionRun && distributeTasks > (extraTasks + extraTypeFactor))
            return false;
        return true;
    }

    private bool IsMercenaryTaskTypeAvailable(MercenaryTask task, Faction faction, bool force = false, int extraTasks = 50, int escortOrDeliver = 0, int eliminate = 0, int conquerOrDefend = 0, int abductOrRescueorCapture = 0, int pillageOrDestroy = 0, int sabotageOrAssassinate = 0)
    {
        // As in the trade check, force replaces the caller's counts with a fresh tally, here for
        // the faction parameter itself.
        if (force)
            GetListedMercenaryTaskTypes(faction, out escortOrDeliver, out eliminate, out conquerOrDefend, out abductOrRescueorCapture, out pillageOrDestroy, out sabotageOrAssassinate);
        // Same quota rule as for trade tasks. The default of 50 also yields a base of 0, so most
        // callers get a quota of just the faction bonus.
        extraTasks = Mathf.Max(1 - extraTasks, 0);
        int extraTypeFactor = 0;
        bool avail = true;

        // Each case adds at most one to the quota, even when the task matches several of the
        // listed types, because the counter is only incremented once per branch.
        switch (faction.GetUID())
        {
            case "recdy5SaWaerSK2kV":
                if (task.type == MercenaryTaskType.Capture || task.type == MercenaryTaskType.Eliminate)
                    extraTypeFactor++;
                break;
            case "recVHSxTnZc47E3vc":
                if (task.type == MercenaryTaskType.Eliminate)
                    extraTypeFactor++;
                break;
            case "reclXBoZGM0sdIEzK":
            case "rec3KrHbFI1xZe3co":
                if (task.type == MercenaryTaskType.Abduct)
                    extraTypeFactor++;
                break;
            case "recAFyEzsKe4eYkbl":
            case "rec3V8PqyNH08aZpA":
                if (task.type == MercenaryTaskType.Assasinate || task.type == MercenaryTaskType.Sabotage)
                    extraTypeFactor++;
                break;
            case "recw47XlRNaEcWXIg":
                if (task.type == MercenaryTaskType.Assasinate || task.type == MercenaryTaskType.Sabotage || task.type == MercenaryTaskType.Pillage || task.type == MercenaryTaskType.Conquer)
                    extraTypeFactor++;
                break;
            case "recNGDEWucEfHuFam":
                if (task.type == MercenaryTaskType.Pillage || task.type == MercenaryTaskType.Conquer || task.type == MercenaryTaskType.Capture)
                    extraTypeFactor++;
                break;                
            case "recdOz37GyvKVwWUP":
                if (task.type == MercenaryTaskType.Defend || task.type == MercenaryTaskType.Conquer)
                    extraTypeFactor++;
                break;
            case "rec9qVlgo8eghEmpi": //merchant
            case "recm1WS5iMiJT6tFE": //local
                if (task.type == MercenaryTaskType.Deliver || task.type == MercenaryTaskType.Escort)
                    extraTypeFactor++;
                break;
        }
        // Each type is checked against the counter it shares with its paired types. Any other
        // type falls to the default case and is reported unavailable.
        switch (task.type)
        {
            case MercenaryTaskType.Escort:
            case MercenaryTaskType.Deliver:
                // Escort and Deliver share one counter, so a listed Escort also counts against a
                // new Deliver.
                if (escortOrDeliver > (extraTasks + extraTypeFactor)) avail = false;
                break;
            case MercenaryTaskType.Eliminate:
                if (eliminate > (extraTasks + extraTypeFactor)) avail = false;
                break;
            case MercenaryTaskType.Defend:
            case MercenaryTaskType.Conquer:
                if (conquerOrDefend > (extraTasks + extraTypeFactor)) avail = false;
                break;
            case MercenaryTaskType.Abduct:
            case MercenaryTaskType.Rescue:
            case MercenaryTaskType.Capture:
                if (abductOrRescueorCapture > (extraTasks + extraTypeFactor)) avail = false;
                break;
            case MercenaryTaskType.Pillage:
            case MercenaryTaskType.Destroy:
                if (pillageOrDestroy > (extraTasks + extraTypeFactor)) avail = false;
                break;
            case MercenaryTaskType.Sabotage:
            case MercenaryTaskType.Assasinate:
                if (sabotageOrAssassinate > (extraTasks + extraTypeFactor)) avail = false;
                break;
            default:
                avail = false;
                break;
        }
        return avail;
    }
    
    private bool IsTaskListed(TradeTask task)
    {
        foreach (TaskInstance ta in taskInstances)
        {
            // A trade task counts as listed only when an instance has the same UID and exactly one
            // destination node. An instance with the same UID but several destinations does not
            // block another listing.
            if (ta.tradeTask != null && ta.tradeTask.GetUID() == task.GetUID() && ta.tradeTask.destNodes.Count == 1)
                return true;
        }
        return false;
    }
    private bool IsTaskListed(MercenaryTask task)
    {
        return false;
    }
    private bool IsTaskListed(ExplorationTask task)
    {
        foreach (TaskInstance ta in taskInstances)
        {
            // Exploration tasks match on UID alone, with no condition on destinations.
            if (ta.explorationTask != null && ta.explorationTask.GetUID() == task.GetUID())
                return true;
        }
        return false;
    }
    public List<TaskInstance> GetTaskInstances()
    {
        // Returns the node's own list object rather than a copy, so changes made by callers alter
        // this node's listings.
        return taskInstances;
    }
    public List<Passenger> GetPassengers()
    {
        // Same as above: the live passenger list is returned, and GenerateNewPassengers adds to it
        // and removes from it in place.
        return passengers;
    }
    //===============================================================================
    /// <summary>
    /// Generates new set of rumors if needed.
    /// </summary>
    void GenerateNewRumors()
    {
        // The need flag is read before RefreshAvailRumors runs, and the refresh happens even when
        // no generation follows, so existing rumors still get pruned on every call.
        bool isNeed = IsNeedGenerateNewRumors();
        Console.Debug("node.GenerateNewRumors (" + GetName() + ") need=" + isNeed, 0);
        RefreshAvailRumors();

        if (!isNeed)
            return;
        // The generate day is updated before numNewRumors reads rumorGenerateDay, so the value
        // tested below is the one after this update.
        UpdateRumorGenerateDay();
        List<Rumor> fixed_open = new List<Rumor>();
        List<Rumor> common_open = new List<Rumor>();
        List<Rumor> rare_open = new List<Rumor>();
        List<Rumor> veryrare_open = new List<Rumor>();
        // Rumors already on this node are skipped. Each remaining available rumor lands in at most
        // one bucket by rarity, and any other rarity value is dropped.
        foreach (Rumor rum in Rumor.GetPool(false))
        {
            if (rum.IsAvailable(null))
            {
                if (IsRumorListed(rum))
                    continue;
                if (rum.rarity == Rarity.Fixed)
                    fixed_open.Add(rum);
                if (rum.rarity == Rarity.Common)
                    common_open.Add(rum);
                if (rum.rarity == Rarity.Rare)
                    rare_open.Add(rum);
                if (rum.rarity == Rarity.VeryRare)
                    veryrare_open.Add(rum);
            }
        }

        // Shuffling lets the later picks simply take index 0 (or the last index for fixed rumors)
        // while still being random.
        fixed_open.Shuffle();
        common_open.Shuffle();
        rare_open.Shuffle();
        veryrare_open.Shuffle();

        // A full set of MaxRumorPerSettlement is drawn when rumorGenerateDay equals 1. Otherwise
        // only one rumor is drawn per generation.
        int numNewRumors = (rumorGenerateDay == 1) ? MaxRumorPerSettlement : 1;
        List<Rumor> tempRumors = new List<Rumor>();
        if (fixed_open.Count > 0)
        {
            // rumors.Count does not change inside this loop, so either every fixed rumor is taken
            // or none is. Each fixed rumor taken lowers numNewRumors, which can go negative and
            // then skips the random fill below.
            for (int i = fixed_open.Count - 1; i >= 0 && rumors.Count < MaxRumorPerSettlement; i--) //fixed don't generate new
            {
                Rumor rum = fixed_open[i];
                tempRumors.Add(rum);
                fixed_open.Remove(rum);
                numNewRumors--;
            }
        }
        int numTempRumors = 0;
        // An attempt whose rolled bucket is empty adds nothing but still uses one of the 100
        // tries. The cap ends the loop when the buckets run dry.
        for (int i = 0; numTempRumors < numNewRumors && rumors.Count < MaxRumorPerSettlement && i < 100; i++)
        {
            // A roll of 5 or less draws from very rare, 30 or less from rare, and anything higher
            // from common. A higher roll never falls back to the other buckets.
            int seed = Game.GetRandom(0, 100);
            if (seed <= 5) //5% veryrares
            {
                if (veryrare_open.Count > 0)
                {
                    tempRumors.Add(veryrare_open[0]);
                    veryrare_open.RemoveAt(0);
                    numTempRumors++;
                }
            }
            else if (seed <= 30) //25% rares
            {
                if (rare_open.Count > 0)
                {
                    tempRumors.Add(rare_open[0]);
                    rare_open.RemoveAt(0);
                    numTempRumors++;
                }
            }
            else if(common_open.Count > 0)//65% commons
            {
                tempRumors.Add(common_open[0]);
                common_open.RemoveAt(0);
                numTempRumors++;
            }
        }
        // The cap is tested once, and then the whole batch, fixed rumors included, is appended in
        // reverse pick order.
        if (rumors.Count < MaxRumorPerSettlement)
        {
            for (int i = tempRumors.Count - 1; i >= 0; i--)
            {
                Rumor rum = tempRumors[i];
                tempRumors.Remove(rum);
                rumors.Add(rum);
            }
        }
        else
        {
            // At the cap, exactly one random slot may change. The candidate is read from index 0
            // of a shuffled bucket without being removed, and the unused tempRumors are discarded.
            int index = Game.GetRandom(0, MaxRumorPerSettlement);
            // A fixed rumor can only be replaced by another fixed rumor, so fixed slots are never
            // lost to a rarity roll.
            if (rumors[index].rarity == Rarity.Fixed)
            {
                if (fixed_open.Count > 0)
                    rumors[index] = fixed_open[0];
            }
            else
            {
                int seed = Game.GetRandom(0, 100);
                if (seed <= 5) //5% veryrares
                {
                    if (veryrare_open.Count > 0)
                        rumors[index] = veryrare_open[0];
                }
                else if (seed <= 30) //25% rares
                {
                    if (rare_open.Count > 0)
                        rumors[index] = rare_open[0];
                }
                else //65% commons
                {
                    if (common_open.Count > 0)
                        rumors[index] = common_open[0];
                }
            }
        }
        
    }
    /// <summary>
    /// Generates new set of available passengers if needed.
    /// </summary>
    void GenerateNewPassengers()
    {
        bool isNeed = IsNeedGenerateNewPassengers();
        Console.Debug("node.GenerateNewPassengers (" + GetName() + ") need=" + isNeed, 0);
        // Expiry runs before the early return, so stale passengers are removed on every call, not
        // only when new ones are generated.
        RefreshAvailPassengers(); // expire
        if (!isNeed)
            return;
        // Generate new passengers
        List<Passenger> fixed_open = new List<Passenger>();
        List<Passenger> common_open = new List<Passenger>();
        List<Passenger> rare_open = new List<Passenger>();
        List<Passenger> veryrare_open = new List<Passenger>();
        foreach (Passenger pas in Passenger.GetPool(false))
        {
            // IsAvailable is called with true here, whereas rumors pass null. Passengers already
            // listed on this node are excluded.
            if (pas.IsAvailable(true))
            {
                if (IsPassengerListed(pas))
                    continue;
                if (pas.rarity == Rarity.Fixed)
                    fixed_open.Add(pas);
                if (pas.rarity == Rarity.Common)
                    common_open.Add(pas);
                if (pas.rarity == Rarity.Rare)
                    rare_open.Add(pas);
                if (pas.rarity == Rarity.VeryRare)
                    veryrare_open.Add(pas);
            }
        }
        fixed_open.Shuffle();
        common_open.Shuffle();
        rare_open.Shuffle();
        veryrare_open.Shuffle();
        int avail_passengers = fixed_open.Count + common_open.Count + rare_open.Count + veryrare_open.Count;
        // At least every open fixed passenger is counted, otherwise the requested number capped by
        // what exists. For example, with 2 fixed, 3 common, 1 rare and a request of 4: avail is 6,
        // min gives 4, and max(2, 4) gives 4.
        int numNewPassengers = Mathf.Max(fixed_open.Count,Mathf.Min(avail_passengers, GetNumPassengersToGenerate()));
        // Unlike rumors, the generate day is updated after the count is computed, and
        // GetNumPassengersToGenerate has already been read.
        UpdatePassengerGenerateDay();
        List<Passenger> tempPassengers = new List<Passenger>();
        if (fixed_open.Count > 0)
        {
            // All open fixed passengers are always queued. Continuing the example, 4 - 2 leaves 2
            // slots for random picks.
            for (int i = fixed_open.Count - 1; i >= 0; i--) //fixed don't generate new
            {
                Passenger pas = fixed_open[i];
                tempPassengers.Add(pas);
                fixed_open.Remove(pas);
                numNewPassengers--;
            }
        }
        // Fixed passengers already present also consume the count. One existing fixed passenger
        // would cut the example to a single random pick, and the total can go negative, which
        // skips the fill.
        foreach (Passenger pas in passengers)
            if (pas.rarity == Rarity.Fixed)
                numNewPassengers--;
        int numTempPassengers = 0;
        // The rarity roll matches the rumor fill: empty buckets waste a try, and 100 tries bound
        // the loop.
        for (int i = 0; numTempPassengers < numNewPassengers && i < 100; i++)
        {
            int seed = Game.GetRandom(0, 100);
            if (seed <= 5) //5% veryrares
            {
                if (veryrare_open.Count > 0)
                {
                    tempPassengers.Add(veryrare_open[0]);
                    veryrare_open.RemoveAt(0);
                    numTempPassengers++;
                }
            }
            else if (seed <= 30) //25% rares
            {
                if (rare_open.Count > 0)
                {
                    tempPassengers.Add(rare_open[0]);
                    rare_open.RemoveAt(0);
                    numTempPassengers++;
                }
            }
            else if (common_open.Count > 0)//65% commons
            {
                tempPassengers.Add(common_open[0]);
                common_open.RemoveAt(0);
                numTempPassengers++;
            }
        }

        // select and remove/replace pasengers here
        for (int i = tempPassengers.Count - 1; i >= 0; i--)
            if(passengers.Count < MaxPassengerPerSettlement)
            {
                Passenger pas = tempPassengers[i];
                tempPassengers.Remove(pas);
                // A passenger whose Randomize returns false is removed from the batch and silently
                // dropped.
                if (pas.Randomize())
                    passengers.Add(pas);
            }            
            else{

                // if maximum passengers reached replace another
                List<Passenger> selectablepassengers = GetAvailPassengers();
                // When the node is full, the candidates come from GetAvailPassengers, shuffled.
                // Only non-fixed passengers can be displaced, and the first successful Randomize
                // of the newcomer triggers the swap.
                selectablepassengers.Shuffle();
                bool replaced = false;
                Passenger replacement = tempPassengers[i];
                foreach (Passenger pas2 in selectablepassengers)
                    if (pas2.rarity != Rarity.Fixed)
                    {
                        int chance = Game.GetRandom(0, 100);
                        // Randomize is retried once per non-fixed candidate until it succeeds, so
                        // a failing newcomer can be tried several times.
                        if (replacement.Randomize())
                        {
                            passengers.Remove(pas2);
                            passengers.Add(replacement);
                            tempPassengers.Remove(replacement);
                            replaced = true;
                            break;
                        }
                    }
                // A fixed newcomer that displaced no one is still added if Randomize succeeds,
                // which takes the list past MaxPassengerPerSettlement.
                if (!replaced)
                {
                    // fixed don't generate new
                    if(replacement.rarity == Rarity.Fixed && replacement.Randomize())
                    {
                        passengers.Add(replacement);
                        tempPassengers.Remove(replacement);
                        replaced = true;
                    }
                }
            }
        foreach (Passenger pas in passengers)
        {
            // Markers are added for every passenger on the node, including those kept from earlier
            // generations.
            pas.AddMarker();
        }
    }
    //===============================================================================
    #region Goods
    // 2022/12/05 Trade Task
    private int GetGoodsPenalty(Goods goods, Node destNode)
    {
        // A missing goods entry gives a penalty of 0, which callers treat as "try another node or
        // skip".
        if (!goods)
            return 0;

        if (!destNode)
        {
            Debug.LogWarning("destNode == null for " + goods.GetName());
            return 0;
        }
        // The local price at the destination is used. Above 10 it is cut down to a multiple of
        // ten, so 47 becomes 40 and 8 stays 8.
        int avgPrice = goods.GetPrice(PriceMode.Local, destNode);
        if (avgPrice > 10)
            avgPrice = Mathf.RoundToInt((int)(avgPrice / 10)) * 10;
        return avgPrice;
    }

    //===============================================================================
    private bool GenerateGoodsForTask(TaskInstance taskInstance, Node curNode, Node destNode, Faction faction, int taskLevel, ref int numStacks, ref int shipmentWorth, ref int distance, int extraTasks)
    {
        // Non-trade tasks succeed at once, and the ref outputs are left unchanged.
        if (!taskInstance.IsTradeTask())
            return true;
        // The ref outputs are written as the method goes, so distance and numStacks are set even
        // when it later returns false.
        distance = destNode.GetMovementDistanceFrom(curNode);
        float distanceFactor = distance / 100.0f;
        // Example with taskLevel 2 and distance 300 (distanceFactor 3): the inner term is 2 +
        // 2*1.5 - 1.5 = 3.5, the outer max with 4 gives 4, so maxNumStacks is 4.
        int maxNumStacks = Mathf.RoundToInt(Mathf.Max(2.0f + taskLevel, 2 + taskLevel * Mathf.Max(1.0f, (1.0f + taskLevel) / 2.0f) - distanceFactor / 2.0f)); //modifying type should modify the worth
        // Continuing with extraTasks 0: 4 - 1 - 3/3 = 2, so minNumStacks is 2. The floor of 1
        // keeps long trips at one stack or more.
        int minNumStacks = Mathf.Max(Mathf.RoundToInt(maxNumStacks - taskLevel / 2.0f - distanceFactor / (1 + extraTasks + taskLevel)), 1);
        // The upper bound is pulled down to minNumStacks + extraTasks. The example gives min(2, 4)
        // = 2, so numStacks is fixed at 2.
        maxNumStacks = Mathf.Max(1, Mathf.Min(minNumStacks + extraTasks, maxNumStacks));
        int maxNumDiffGoods = Mathf.Min(1 + taskLevel, TaskTweak.MaxDifferentKindOfGoods);
        numStacks = Game.GetRandomIncludeMax(minNumStacks, maxNumStacks);
        int numDiffGoods = Game.GetRandomIncludeMax(1, maxNumDiffGoods);
        if (Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
            Debug.Log("taskInstance=" + taskInstance.tradeTask + " curNode=" + curNode.GetName() + " destNode=" + destNode.GetName() + " faction=" + faction.GetName() + "\n taskLevel=" + taskLevel + " tpye=" + taskInstance.tradeTask.type + " numStacks=" + numStacks);
        taskInstance.goodsList = new List<GoodsQty>();

        //factions interests differ, faction_levels lists have different rarow thresholds for goods,
        //source factors differ depending if node is origin, destination, or node in-between
        float factionIntTypeFactor = 1; //the higher the task the more influence faction interest has
        int curTypeFactor = 6; //the larger type factor the harder (currently requires 5+) to find goods to take
        int destTypeFactor = 4; //the larger this type factor the harder (currently requires 5+) to find settlements that will accept delivery of goods
        // A minimum category gap between destination and source that grows with distance and is
        // capped at 6. distanceFactor 2 gives 3 + 1 = 4.
        int sourceCatDifTypeFactor = Mathf.RoundToInt(Mathf.Min(6.0f, 3.0f + distanceFactor / 2.0f));
        bool wareAndRawReversed = true;
        // The task type sets how strongly faction interest weighs in the rank and how strict the
        // source and destination category limits are. A type without a case keeps the defaults
        // above.
        switch (taskInstance.tradeTask.type)
        {
            case TradeTaskType.SupplyRun ://-merchant, -local, -isvitarstate, -isvitarrunners, -vostokstate, -myrmezircompany, -myrmezircommune, -dorozhnmytniki, -biolab
                factionIntTypeFactor = 1;
                curTypeFactor = curTypeFactor;
                destTypeFactor = destTypeFactor;
                wareAndRawReversed = false;
            break;
            case TradeTaskType.ProcurementJob:// -merchant, -local, -dorozhnmytniki, -biolab
                factionIntTypeFactor = 1;
                curTypeFactor = 4;
                destTypeFactor = 4;
                wareAndRawReversed = true;
            break;
            case TradeTaskType.RestockErrand ://-merchant, -local, -dorozhnmytniki, -biolab
                factionIntTypeFactor = 2.5f;
                curTypeFactor = 6;
                destTypeFactor = 4;
                wareAndRawReversed = false;
            break;
            case TradeTaskType.DistributionRun:
                factionIntTypeFactor = 1.5f;
                curTypeFactor = 5;
                destTypeFactor = 4;
                wareAndRawReversed = true;
            break;
        }
        // This overrides the type's source limit to 6 and halves the required category gap using
        // integer division, so 5 becomes 2.
        if (faction.IsAbolitionists())
        {
            curTypeFactor = 6;
            sourceCatDifTypeFactor /= 2;
        }
        List<Goods> selGoodsList = new List<Goods>();
        string shortListedGoods = "";
        if (taskInstance.tradeTask.type == TradeTaskType.SupplyRun)
        {
            //take one or two from curNode, sell a couple at destNode. i.e. Settlement->Health Care
            Goods rootGoods = Goods.FindByUID("recLzfwGh4KAMHQrP");
            // Candidates are the child entries of a single root goods record, looked up by UID.
            // Random-type goods are skipped.
            List<Goods> newSortedGoodsList = new List<Goods>();
            foreach (Goods goods in rootGoods.goodsCollection)
                if (!goods.IsRandom())
                {
                    int curSourceCat = (int)goods.GetSourceLevelCategory(curNode);
                    int destSourceCat = (int)goods.GetSourceLevelCategory(destNode);
                    // Example: source category 2 and destination category 7 with a gap requirement
                    // of 4 pass, since 2 <= 6 and 7 - 2 = 5 >= 4.
                    if (curSourceCat <= curTypeFactor && destSourceCat - curSourceCat >= sourceCatDifTypeFactor)
                        newSortedGoodsList.Add(goods);
                }
            // With no candidate, the method returns false, after goodsList has already been
            // replaced with an empty list.
            if (newSortedGoodsList.Count == 0)
                return false;
            newSortedGoodsList.Shuffle();
            int maxRetries = 100;
            // Each pass adds one stack until the stack total reaches numStacks. The retry cap
            // stops the loop when penalties keep coming out as 0.
            for (int i = 0; i < maxRetries; i++)
            {
                if (GoodsQty.GetStackCount(ref taskInstance.goodsList) >= numStacks)
                    break;
                Goods selGoods = null;
                // New goods kinds are drawn until numDiffGoods distinct entries exist. After that,
                // picks repeat goods already taken, weighted by how often each was added, because
                // selGoodsList keeps duplicates.
                if (taskInstance.goodsList.Count < numDiffGoods)
                    selGoods = newSortedGoodsList[Game.GetRandom(0, newSortedGoodsList.Count)];
                else if (selGoodsList.Count > 0)
                    selGoods = selGoodsList[Game.GetRandom(0, selGoodsList.Count)];
                else
                    Debug.LogWarning("taskInstance.goodsList.Count=" + taskInstance.goodsList.Count + " < numDiffGoods=" + numDiffGoods + " no goods selected");

                if (selGoods != null)
                {
                    int stackSize = selGoods.GetStackSize();
                    int amount = GetGoodsPenalty(selGoods, destNode);

                    // A zero penalty at the destination falls back to the caravan's current node.
                    // If that is also 0, the pick is skipped and the try is spent.
                    if (amount == 0)
                    {
                        amount = GetGoodsPenalty(selGoods, Game.game.caravan.curNode);

                        Debug.LogWarning("penalty == 0 for " + selGoods.GetName() + " with destnode= " + (destNode ? destNode.GetName() : "null") + " trying sourceNode " + Game.game.caravan.curNode.GetName() + " result=" + amount);
                        if (amount == 0)
                            continue;
                    }
                    // The stored value is the penalty scaled by PenaltyMultiplier. It is set only
                    // when the Add succeeds.
                    if (GoodsQty.Add(ref taskInstance.goodsList, selGoods, stackSize))
                    {
                        selGoodsList.Add(selGoods);
                        GoodsQty.SetValue(ref taskInstance.goodsList, selGoods, Mathf.RoundToInt(TaskTweak.PenaltyMultiplier * amount));
                    }
                }
            }
        }
        else
        {
            int numProfitGaugingTiers = 3;
            int numShortListFactors = 3;
            int selIndShortList = -1;
            int bupIndShortList = -1;
            int bupNumShortList = 0;
            List<List<Goods>> shortLists = new List<List<Goods>>();
            // Nine lists are created, but the tier loop below only fills indices 0, 1, 3 and 4.
            for (int i = 0; i < numProfitGaugingTiers * numShortListFactors; i++)
                shortLists.Add(new List<Goods>());
            List<Goods> goodsShuffle = new List<Goods>();
            // This is a pre-filter over the whole goods pool. Rarity and faction interest decide
            // what reaches the per-goods checks below.
            foreach (Goods goods in Goods.GetPool(false)) //checks if goods is fit for further consideration
            {
                if (!goods.IsRandom())
                {
                    // Rarer goods need lower task levels. For example, a ware rarity of 7 passes
                    // only at taskLevel 0 or 1.
                    if ((int)goods.GetWareRarity() + taskLevel > 8) //filters out waregoods based off of taskLevel
                    {
                        if (Game.build.IsDebug() && Game.IsTest() && TaskTweak.TradeTaskTesting)
                            Debug.LogWarning("skipped " + goods.GetName() + " rarity=" + goods.GetWareRarity() + " while taskLevel=" + taskLevel);
                        continue;
                    }
                    // The integer interest must exceed factionIntTypeFactor - 1.5. A factor of 1
                    // admits interest 0 and up, and 2.5 admits 2 and up.
                    if (goods.GetFactionInterests(faction) > (factionIntTypeFactor - 1.5f))
                            goodsShuffle.Add(goods);
                }
            }

            if (goodsShuffle.Count == 0)
            {
                Debug.LogWarning(faction.GetName(false) + " " + taskInstance.tradeTask.GetUID() + " " + taskInstance.tradeTask.type + " goodsShuffle.Count == 0 while taskLevel=" + taskLevel);
                return false;
            }
            goodsShuffle.Shuffle();

            // Goods are tested in shuffled order, so which shortlist fills first, and therefore
            // which goods can be chosen, varies between calls.
            foreach (Goods goods in goodsShuffle)
            {
                int factionInterest = goods.GetFactionInterests(faction);
                int curSourceCat = (int)goods.GetSourceLevelCategory(curNode);
                int destSourceCat = (int)goods.GetSourceLevelCategory(destNode);


                //faction interest affects goods availability
                //goods source level affects avail depending on curNode AND destNode
                //rate of profitability determines if goods are available to take and where/how much to take
                if (curSourceCat > curTypeFactor) //if cursCat is too high, reject, especially if this is supply run
                {
                    if (Game.IsTest() && Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                        Debug.Log("absolute source check (curSourceCat > curTypeFactor) failed " + goods.GetName() + "'s curSourceCat=" + curSourceCat + " vs curTypeFactor=" + curTypeFactor + "" +
                            " | factionIntTypeFactor=" + factionIntTypeFactor + " factionInterest=" + factionInterest +
                            " destnode=" + destNode.GetName() + " destSourceCat=" + destSourceCat + " - destTypeFactor=" + destTypeFactor);
                    continue;
                }
                // Destination category 11 is always rejected. Category 8 is rejected only for the
                // types that set wareAndRawReversed.
                if ((destSourceCat < destTypeFactor || (destSourceCat == 8 && wareAndRawReversed)) || destSourceCat == 11) //if dest cat is too low, reject
                {// for task type like derkhulVillage task type, dest goods will not have cat 8
                    if (Game.IsTest() && Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                        Debug.Log("absolute demand check failed " + goods.GetName() + "'s factionIntTypeFactor=" + factionIntTypeFactor + " factionInterest=" + factionInterest +
                              " destnode=" + destNode.GetName() + " destSourceCat=" + destSourceCat + " - curSourceCat=" + curSourceCat + " + curTypeFactor=" + curTypeFactor + "" +
                              " - destTypeFactor=" + destTypeFactor);
                    continue;
                }
                // The same gap rule as the supply-run filter: destination minus source must reach
                // sourceCatDifTypeFactor.
                if ((destSourceCat - curSourceCat) < sourceCatDifTypeFactor) //if the dif in cats is too low, reject
                {
                    if (Game.IsTest() && Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                        Debug.Log("relative demand (destSourceCat-curSourceCat < sourceCatDifTypeFactor) check failed " + goods.GetName() + "'s factionIntTypeFactor=" + factionIntTypeFactor + " factionInterest=" + factionInterest +
                            " destnode=" + destNode.GetName() + " destSourceCat=" + destSourceCat + " - curSourceCat=" + curSourceCat + " + curTypeFactor=" + curTypeFactor + 
                            " vs sourceCatDifTypeFactor=" + sourceCatDifTypeFactor + 
                            " | destTypeFactor=" + destTypeFactor);
                    continue;
                }
                int startPrice = goods.GetPrice();
                // Example for ProcurementJob (factor 1, source and destination limits 4 and 4)
                // with interest 0, destination 7 and source 2: 0 + 5 + 0 gives a rank of 5.
                int goodsRank = Mathf.RoundToInt(factionIntTypeFactor * factionInterest +
                    (destSourceCat - curSourceCat) + (curTypeFactor - destTypeFactor));
                if (Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                {
                    Debug.Log(goods.GetName() + "'s goodsrank=" + goodsRank + " vs 6-i=" + (6 - numShortListFactors) + "(" + (goodsRank >= 6 - numShortListFactors) + ") destNode=" + destNode.GetName() + " destSourceCat=" + destSourceCat);
                    Debug.Log(goods.GetName() + "'s factionIntTypeFactor=" + factionIntTypeFactor + " factionInterest=" + factionInterest + " destSourceCat=" + destSourceCat + "- curSourceCat=" + curSourceCat + "+ curTypeFactor=" + curTypeFactor + " - destTypeFactor=" + destTypeFactor);
                }
                // With three shortlist factors, the entry bar is a rank of 3. The shortlists below
                // demand 5 or 4.
                if (goodsRank < 6 - numShortListFactors) //6-numShortListFactors closer to zero, easier to pass
                { //if goods interest is too low, reject
                    if (Game.IsTest() && Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                        Debug.Log("goodsrank check failed " + goods.GetName() + "'s goodsrank=" + goodsRank + " vs 6-i=" + (6 - numShortListFactors) + "(" + (goodsRank >= 6 - numShortListFactors) + ") taskLevel=" + taskLevel);
                    continue;
                }
                int profit = goods.GetProfitFactor();
                // Outer profit window. With taskLevel 1 and extraTasks 0 the exponent is max(2, 4,
                // 2) = 4, so 60 + 6*(81 + 3) = 564, plus 30 for a single stack.
                int profitMaxLimit = Mathf.RoundToInt(60.0f + 6.0f *
                    ((Mathf.Pow(taskLevel + 2, Mathf.Max(2, 4 - extraTasks, 3 - taskLevel)) + numProfitGaugingTiers)))
                    + (numStacks == 1 ? 30 : 0);
                // Example with distanceFactor 2 and taskLevel 1: 30 + 2*2 = 34. The profit must
                // lie strictly between the two limits.
                int profitMinLimit = Mathf.Max(0, Mathf.RoundToInt(30.0f + distanceFactor * (taskLevel + 1)));

                if (profit >= profitMaxLimit || profit <= profitMinLimit) //if goods is either unprofitable (or losing money) or too profitable, reject
                {
                    if (Game.IsTest() && Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                        Debug.Log("profit range check failed " + goods.GetName() + "'s goodsrank=" + goodsRank + " vs 6-i=" + (6 - numShortListFactors) + "(" + (goodsRank >= 6 - numShortListFactors) + ") taskLevel=" + taskLevel +
                            "" +
                            " profitMinLimit(" + profitMinLimit + ") < " + profit + " < profitMaxLimit(" + profitMaxLimit + ") - " + (profit > profitMinLimit && profitMaxLimit > profit));
                    continue;
                }

                // Tiers 1 and 2 use tighter windows based on taskLevel + 1. The example gives a
                // maximum of 162 or 168 and a minimum of 46 - 10i, that is 36 or 26. Once a list
                // is chosen, later goods skip this loop entirely.
                for (int i = 1; i < numProfitGaugingTiers && selIndShortList == -1; i++)
                {
                    profitMaxLimit = Mathf.RoundToInt(60.0f + 6.0f *
                        ((Mathf.Pow(taskLevel + 1, Mathf.Max(2, 4 - extraTasks, 3 - taskLevel)) + i))) + (numStacks == 1 ? 30 : 0);
                    profitMinLimit = Mathf.Max(0, Mathf.RoundToInt(40.0f + distanceFactor * (taskLevel + 2)) - 10 * i);
                    for (int j = 1; j < numShortListFactors; j++)
                    {
                        // Tier i and rank factor j map to index (i-1)*3 + (j-1). j = 1 needs a
                        // rank of 5 or more, and j = 2 needs 4 or more.
                        int indShortList = (i - 1) * numShortListFactors + (j - 1);
                        if (goodsRank >= 6 - j && profit < profitMaxLimit && profit > profitMinLimit)
                            shortLists[indShortList].Add(goods);
                        else if (Game.IsTest() && Game.build.IsDebug() && TaskTweak.TradeTaskTesting)
                            Debug.Log("taskLevel=" + taskLevel + " ShortList[" + indShortList + "].Count=" + shortLists[indShortList].Count + " maxNumDiffGoods=" + maxNumDiffGoods + "" +
                                " " + goods.GetName() + "'s goodsrank=" + goodsRank + " vs 6-i=" + (6 - j) + "(" + (goodsRank >= 6 - j) + ") destNode=" + destNode.GetName() + " destSourceCat=" + destSourceCat
                                + " profitMinLimit(" + profitMinLimit + ") < " + profit + " < profitMaxLimit(" + profitMaxLimit + ") " + (profit > profitMinLimit && profitMaxLimit > profit) + ")");
                        // The first list to hold more than maxNumDiffGoods entries is chosen.
                        // Until then, the largest list seen so far is kept as the backup.
                        if (shortLists[indShortList].Count > maxNumDiffGoods)
                        {
                            selIndShortList = indShortList;
                            break;
                        }
                        else if (shortLists[indShortList].Count > bupNumShortList)
                        {
                            bupNumShortList = shortLists[indShortList].Count;
                            bupIndShortList = indShortList;
                        }
                    }
                }
            }
            // The backup is used only when no list went past the threshold. If every list stayed
            // empty, it is still -1.
            if (selIndShortList == -1)
                selIndShortList = bupIndShortList; //it could be -1 but in that case this does nothing
            if (selIndShortList == -1) //if there are no goods to pick, reject
            {
                return false;
            }
            else
            {
                // The number of distinct goods cannot exceed the chosen list, so a list of 2
                // limits a planned 3 kinds to 2.
                numDiffGoods = Mathf.Min(shortLists[selIndShortList].Count, numDiffGoods);
                shortListedGoods = "";
                foreach (Goods goods in shortLists[selIndShortList])
                    shortListedGoods += " " + goods.GetName() + ";";
                int maxRetries = 100;
                // Same fill loop as the supply run, drawing from the chosen shortlist, with the
                // same penalty fallback and skip.
                for (int i = 0; i < maxRetries; i++)
                {
                    if (GoodsQty.GetStackCount(ref taskInstance.goodsList) >= numStacks)
                        break;
                    Goods selGoods = null;
                    if (taskInstance.goodsList.Count < numDiffGoods)
                        selGoods = shortLists[selIndShortList][Game.GetRandom(0, shortLists[selIndShortList].Count)];
                    else if (selGoodsList.Count > 0)
                        selGoods = selGoodsList[Game.GetRandom(0, selGoodsList.Count)];
                    else
                        Debug.LogWarning("taskInstance.goodsList.Count=" + taskInstance.goodsList.Count + " < numDiffGoods=" + numDiffGoods + " no goods selected");

                    if (selGoods)
                    {
                        int stackSize = selGoods.GetStackSize();
                        int amount = GetGoodsPenalty(selGoods, destNode);

                        if (amount == 0)
                        {
                            amount = GetGoodsPenalty(selGoods, Game.game.caravan.curNode);

                            Debug.LogWarning("penalty == 0 for " + selGoods.GetName() + " with destnode= " + (destNode ? destNode.GetName() : "null") + " trying sourceNode " + Game.game.caravan.curNode.GetName() + " result=" + amount);
                            if (amount == 0)
                                continue;
                        }
                        if (GoodsQty.Add(ref taskInstance.goodsList, selGoods, stackSize))
                        {
                            selGoodsList.Add(selGoods);
                            GoodsQty.SetValue(ref taskInstance.goodsList, selGoods, Mathf.RoundToInt(TaskTweak.PenaltyMultiplier * amount));
                        }
                    }
                }
            }
        }
        // The worth is computed with the destination node. If every pick had a zero penalty,
        // goodsList is empty, the worth is 0, and the method still returns true.
        shipmentWorth = GoodsQty.GetWorth(ref taskInstance.goodsList, true, destNode);
        if (Game.IsTest() && Game.build.IsDebug())
        {
            // In test builds the destination-based worth is compared with the plain worth, and a
            // warning is logged when it is over 1.5 times as large.
            int paOldWorth = GoodsQty.GetWorth(ref taskInstance.goodsList, false, null);
            if (shipmentWorth > paOldWorth * 1.5f)
                Debug.LogWarning("old shipmentWorth=" + paOldWorth + " vs new shipmentWorth=" + shipmentWorth);
        }
        if (Game.build.IsDebug())
        {
            string goodsList = "";
            foreach (GoodsQty gaq in taskInstance.goodsList)
                goodsList += gaq.goods.GetName() + ", ";
            string selectedGoodsList = "";
            foreach (Goods goods in selGoodsList)
                selectedGoodsList += goods.GetName() + ", ";
            // A zero worth is logged together with the final list, the picks and the shortlist,
            // which shows where the selection came up empty.
            if (shipmentWorth  == 0)
                Debug.LogWarning("goodslist=" + goodsList + " vs selectedGoodsList=" + selectedGoodsList + " vs shortListedGoods=" + shortListedGoods + " shipmentWorth=" + shipmentWorth + " for " + taskInstance.GetUID() + "(" + faction.GetName(false) + " on " + GetName());
        }
        return true;
    }
    #endregion
}
