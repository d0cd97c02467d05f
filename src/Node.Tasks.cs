/*
 * Generates this node's task offers for one faction. GeneratePotentialTradeTasks and
 * GeneratePotentialMercenaryTasks sort each faction's eligible templates into one list per level,
 * 0 through TaskTweak.MaximumLevel. The Generate methods then index those lists by level, so the
 * Potential methods must fill them first. A Generate method picks a level near the requested
 * range, tries to build one TaskInstance with destination, marker, expiry, reputation and payment,
 * and appends the first valid one to taskInstances. If no level has any candidate, that task
 * type's chance weight is taken out of the shared total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.EventSystems.EventTrigger;

public partial class Node : MonoBehaviour
{
    /// <summary>
    /// Makes up to two passes over the levels that still have candidates, trying each trade
    /// template on each level until one becomes a valid instance. The pools are passed by
    /// reference, so a template rejected here is removed and later calls do not try it again. A
    /// template that is accepted is removed as well.
    /// </summary>
    private bool GenerateTradeTask(ref List<List<TradeTask>> tradeTasks, Faction faction, int minTaskLevel, int maxTaskLevel, ref int tradeTaskChance, ref int totalChance, int extraTasks)
    {
        // Only this type's weight is zeroed here, and totalChance is left as it is.
        if (!TaskTweak.TradeTasks) { tradeTaskChance = 0; return false; }

        Node curNode = game.caravan.curNode;

        List<int> levelList = new List<int>();
        // Every index up to MaximumLevel is read, so tradeTasks must already hold MaximumLevel + 1
        // inner lists.
        for (int i = 0; i <= TaskTweak.MaximumLevel; i++) if (tradeTasks[i].Count > 0) levelList.Add(i);

        if (levelList.Count == 0)
        {
            // For example, with totalChance 100 and tradeTaskChance 30, the total becomes 70 and
            // the trade weight becomes 0. The total is floored at zero.
            totalChance = Mathf.Max(0, totalChance - tradeTaskChance);
            tradeTaskChance = 0;
            return false;
        }

        int taskLevel = -1;

        // Pass j widens the accepted level window by j on each side. With min 2 and max 3, pass 0
        // accepts levels 2–3 and pass 1 accepts 1–4. Levels already tried in pass 0 are tried
        // again, but without the templates that were removed.
        for (int j = 0; j < 2; j++)
        {
            levelList.Shuffle();

            foreach (int i in levelList)
            {
                if (i < minTaskLevel - j || i > maxTaskLevel + j) continue;

                taskLevel = i;
                List<TradeTask> tradeTasksOfLevel = tradeTasks[taskLevel];

                if (tradeTasksOfLevel == null || tradeTasksOfLevel.Count == 0) continue;

                // The loop runs backwards so that RemoveAt on the current index does not shift
                // entries that have not been visited yet.
                for (int taskIndex = tradeTasksOfLevel.Count - 1; taskIndex >= 0; taskIndex--)
                {
                    TradeTask tradeTask = tradeTasksOfLevel[taskIndex];
       

                    if(Game.build.IsDebug() && Game.IsTest())
                        Debug.LogWarning("Trying to generate " + tradeTask.type.ToString() + "(" + tradeTask.GetUID() + ") for " + tradeTask.faction.GetName(false) + " on " + GetName() + " while tasklevel=" + taskLevel + " and tradeTasks[taskLevel].Count=" + tradeTasks[taskLevel].Count);

                    // A template that is already listed here can never succeed in this pool, so it
                    // is dropped from the pool and not just skipped.
                    if (IsTaskListed(tradeTask)) //also checks schedule and repeatdelay
                    {
                        if(Game.build.IsDebug()) Debug.Log("IsTaskListed failed for " + tradeTask.GetUID() + " of " + tradeTask.faction.GetName(false) + " on " + GetName());
                            
                        tradeTasksOfLevel.RemoveAt(taskIndex);
                        continue;
                    }

                    // Passes the real extraTasks allowance. The pre-filter in
                    // GeneratePotentialTradeTasks passed 100 instead.
                    if (!IsTradeTaskTypeAvailable(tradeTask, faction, true, extraTasks)) //checks if it was listed earlier and marked it with a repeat delay, also checks numberof
                    {
                        if (Game.build.IsDebug()) Debug.Log("Too many " + tradeTask.type.ToString() + " for " + tradeTask.faction.GetName(false) + " vs " + tradeTask.GetUID());
                        tradeTasksOfLevel.RemoveAt(taskIndex);
                        continue;
                    }

                    // A template with no reachable destination is dropped for good from this pool.
                    List<Node> possibleDestNodes = tradeTask.GetAvailableDestinationNodes();

                    if (possibleDestNodes == null || possibleDestNodes.Count == 0)
                    {
                        tradeTasksOfLevel.RemoveAt(taskIndex);
                        continue;
                    }
                    Node destNode = null;
                    // One instance is reused for every destination tried. Reputation and expiry
                    // are set only while they are still zero, so values set during an earlier
                    // destination attempt carry over to later ones.
                    TaskInstance taskInstance = new TaskInstance(tradeTask, taskLevel, curNode);

                    possibleDestNodes.Shuffle();
                    foreach (Node p in possibleDestNodes)
                    {
                        destNode = p;

                        // The caravan's current node never counts as a destination, because the
                        // trip would have no distance.
                        if (destNode == null || destNode == curNode)
                        {
                            if (Game.build.IsDebug()) Debug.Log(((destNode == null) ? "No Destination Node found" : "curNode and destination node the same=" + curNode.GetName()) + " for " + tradeTask.GetUID());
                            continue;
                        }

                        int maxNumberOfStacks = 0; 
                        int maxShipmentWorth = 0;
                        int maxCargoSpace = 0;

                        if (!GenerateGoodsForTask(taskInstance, curNode, destNode, faction, taskLevel, ref maxNumberOfStacks, ref maxShipmentWorth, ref maxCargoSpace, extraTasks))
                        {
                            if (Game.build.IsDebug()) Debug.Log("GenerateGoodsForTask failed for " + tradeTask.GetUID() + " " + tradeTask.type.ToString() + " on " + GetName());
                            continue;
                        }

                        // Reputation = min(5, stacks + 1) × (level − tier + 2), clamped to 0–10.
                        // For example, 2 stacks at level 3 with tier 2 gives 3 × 3 = 9. 4 stacks
                        // at level 3 with tier 1 gives 5 × 4 = 20, which is capped at 10. A level
                        // two or more below the tier gives 0.
                        if (taskInstance.factionReputation == 0)
                            taskInstance.factionReputation = Mathf.Max(0, Mathf.Min(Mathf.Min(5, maxNumberOfStacks + 1) * ((taskLevel - faction.GetTier()) + 2), 10));

                        // Stays at 2 only when expireDays was already set, because in that case
                        // the out parameter is never written.
                        float travelCostX = 2f;

                        if (taskInstance.expireDays == 0)
                            taskInstance.expireDays = TaskTweak.GetTradeTaskExpireDays(taskLevel, maxCargoSpace, out travelCostX);

                        bool contraband = taskInstance.HasContraband();

                        int payment = TaskTweak.GetTradeTaskCommission(faction, taskLevel, maxNumberOfStacks, maxCargoSpace, maxShipmentWorth, travelCostX, contraband);


                        // A commission under 100 sends the loop on to the next shuffled
                        // destination instead of dropping the template.
                        if (payment < 100) continue;

                        // This is the highest allowed ratio of commission to shipment worth. A
                        // plain trade run allows 0.7 plus the learning-curve term, and a supply
                        // run with contraband allows 1.5 + 1.25 plus the same term.
                        float maxPaymentRatio = 
                            (contraband ? 1.5f : 0) //premium payment for carrying things like slaves
                            + ((taskInstance.tradeTask.type == TradeTaskType.SupplyRun) ? 1.25f : 0.7f)
                            + 0.5f * GeneralSettings.GetLearningCurveFactor(1f, false);

                        float paymentRatio = 1f;

                        bool eligable = false;

                        // Runs up to five checks and cuts the payment by 10% between them. With
                        // worth 1000, payment 1000 and cap 0.9: the ratio is 1.0, which is over
                        // the cap by 0.1, so the payment drops to 900, the ratio becomes 0.9 and
                        // the offer is accepted at 900. With payment 1300 the ratio is over by
                        // 0.4, so the task is abandoned at once.
                        for (int m = 0; m <= 4; m++)
                        {
                            // If maxShipmentWorth is 0, a positive payment divided by it gives
                            // positive infinity. The check at the 0.27 step then always breaks, so
                            // the destination is never eligible.
                            paymentRatio = payment / (float)maxShipmentWorth;

                            if (maxPaymentRatio >= paymentRatio)
                            {
                                eligable = true;
                                break;
                            }

                            // The fifth check is the last one, so the payment is not cut after it.
                            if (m == 4) break;

                            if (Game.build.IsDebug())
                            {
                                string log = "";

                                foreach (GoodsQty gq in taskInstance.goodsList) log += gq.qty.ToString() + " * " + gq.goods.GetName() + ", ";

                                Debug.LogWarning("iteration=" + m + " paymentRatio=" + paymentRatio + " vs maxPaymentRatio=" + maxPaymentRatio + " payment=" + payment + " vs shipmentWorth=" + maxShipmentWorth +
                                " for " + faction.GetName(false) + " with " + tradeTask.GetUID() + " " + tradeTask.type.ToString() + " on " + GetName() + " to " + destNode.GetName() + " while numberOfStacks=" + maxNumberOfStacks
                                + " and goods:" + log);
                            }

                            // A ratio more than 0.27 above the cap is judged too far off for the
                            // 10% cuts to close the gap.
                            if (paymentRatio - maxPaymentRatio > 0.27f) break;

                            payment = Mathf.RoundToInt(payment * 0.9f);
                        }

                        if (!eligable) continue;

                        // The first destination that passes sets both payment and destNode, and
                        // the destination loop stops.
                        taskInstance.payment = payment;
                        taskInstance.destNode = destNode;
                        break;
                    }
                    // No destination passed, so the template cannot work here and is removed.
                    if (taskInstance.destNode == null)
                    {
                        tradeTasksOfLevel.RemoveAt(taskIndex);
                        continue;
                    }
                    if (taskInstance.IsValid())
                    {
                        taskInstance.AddMarker();

                        // When the marker fails, the template is skipped but stays in the pool, so
                        // a later call may try it again.
                        if (taskInstance.GetMarker() == null)
                        {
                            Debug.LogWarning("Could not generate taskmarker for " + tradeTask.GetUID() + " on " + GetName());
                            continue;
                        }

                        // The task is listed on this node and removed from the pool, so this pool
                        // cannot offer it twice.
                        taskInstances.Add(taskInstance);
                        tradeTasksOfLevel.RemoveAt(taskIndex);

                        return true;
                    }
                    // An invalid instance also leaves the template in the pool.
                    if (Game.build.IsDebug()) Debug.LogWarning("(taskInstance.IsValid() == false");
                }
            }
        }
        // Neither pass found a usable template. In this case the chance weights are left
        // unchanged.
        return false;
    }




    /// <summary>
    /// Collects the target nodes of the caravan's tasks that are not completed or failed. Unless
    /// taskHolderOnly is set, it also adds those of every instance listed on this node, and those
    /// instances are not filtered by status. Center nodes are kept only when faction is null or
    /// matches, while target nodes are never filtered by faction. Both lists may contain
    /// duplicates.
    /// </summary>
    private List<Node> GetUsedTargetNodes(out List<Node> centerNodes, bool taskHolderOnly = false, Faction faction = null)
    {
        List<Node> usedTargetNodes = new List<Node>();
        centerNodes = new List<Node>();

        foreach (TaskInstance curTask in game.caravan.taskHolder.GetTasks())
        {
            if (curTask.GetStatus() == TaskStatus.Completed || curTask.GetStatus() == TaskStatus.Failed) continue;

            if (curTask.centerNode != null)
                if (faction == null || faction == curTask.faction) centerNodes.Add(curTask.centerNode);

            if (curTask.targetNodes != null)
            {
                foreach (Node targetNode in curTask.targetNodes)
                {
                    usedTargetNodes.Add(targetNode);
                }
            }
        }

        if (taskHolderOnly)
            return usedTargetNodes;

        foreach (TaskInstance curTask in GetTaskInstances())
        {
            if (curTask.centerNode != null)
                if (faction == null || faction == curTask.faction) centerNodes.Add(curTask.centerNode);

            if (curTask.targetNodes != null)
            {
                foreach (Node targetNode in curTask.targetNodes)
                {
                    usedTargetNodes.Add(targetNode);
                }
            }
            
        }
        return usedTargetNodes;
    }


    /// <summary>
    /// Picks a center node among the central distances of this node, then draws target nodes in
    /// range around it. Returns null if the task takes no interim targets, or if no center yields
    /// enough targets. Returns an empty list when centralDistances is empty or no center qualifies.
    /// selectedCenterNode is non-null only when a list of targets is returned.
    /// </summary>
    public List<Node> CalculateTargetNodes(out Node selectedCenterNode, MercenaryTask mTask, int taskLevel, int factionPresense, List<Node> usedCenterNodes, List<Node> usedNodes)
    {
        selectedCenterNode = null;

        if (mTask.IsNoInterimTargets()) return null;

        List<Node> result = new List<Node>();

        // Without precomputed central distances there are no candidate centers to search.
        if (centralDistances == null || centralDistances.Count == 0)
        {
            Debug.LogWarning("centralDistances == null " + (centralDistances == null) + " centralDistances.Count=" + (centralDistances == null ? 0 : centralDistances.Count) + " for " + mTask.GetUID() + " on " + GetName());
            return result;
        }

        List<Region> targetRegions = new List<Region>();

        string regionsLog = "";

        foreach (string tr in mTask.GetTargetRegions())
        {
            Region reg = Region.FindByUID(tr);

            if (reg)
            {
                targetRegions.Add(reg);
                regionsLog += " " + reg.GetName() + ";";
            }
        }

        List<Node> usableCenterNodes = new List<Node>();

        Node curNode = Game.game.caravan.curNode;

        // Despite their names, each min value is an upper bound and each max value a lower bound.
        // At level 1 the distance to the nearest settlement must be 6–28, and the distance to this
        // node must be 15 to (15 + presence) × 3. With presence 2 that upper bound is 51.
        int minSettlementMovepoints = (6 + taskLevel) * (3 + taskLevel);
        int maxSettlementMovepoints = (2 + taskLevel) * (1 + taskLevel);

        int minMovepoints = (14 + taskLevel + factionPresense) * (2 + taskLevel); 
        int maxMovepoints = (4 + taskLevel) * (2 + taskLevel);

        foreach (NodeDistance nodeDistance in centralDistances)
        {
            Node node = nodeDistance.node;

            if (!node)
            {
                Debug.LogWarning("Node == null on " + GetName() + " node for " + mTask.GetUID());
                continue;
            }

            // Settlements and unbuilt nodes cannot serve as centers.
            if (!node.IsBuilt() || node.IsSettlement()) continue;

            if (node.nearSettlement == null)
            {
                Debug.LogWarning("nearSettlement null for " + mTask.GetUID() + " centerNode " + node.GetName());
                continue;
            }

            if (node.nearSettlement.node == null)
            {
                Debug.LogWarning("nearSettlement.node null for " + mTask.GetUID() + " centerNode " + node.GetName());
                continue;
            }

           

            if (targetRegions != null && targetRegions.Count > 0)
            {
                bool correctRegion = false;

                // Only the node's first region is compared with the target regions.
                Region region = node.GetRegions()[0];

                foreach (Region treg in targetRegions)
                    if (treg == region) correctRegion = true;

                if (!correctRegion) continue;
            }
            
            bool alreadyUsed = false;

            foreach (Node used in usedCenterNodes) if (node == used) { alreadyUsed = true; break; }

            if (alreadyUsed) continue;

            // A candidate is rejected if it is an excluded center node or lies within 50 movement
            // points of one.
            foreach (string ex in mTask.GetExcludedCenterNodes())
            {
                Node exNode = Node.FindByUID(ex);                

                if (exNode)
                {
                    if (node == exNode) { alreadyUsed = true; break; }
                    
                    if (node.GetMovementDistanceFrom(exNode) < 50) { alreadyUsed = true; break; }
                }
            }

            if (alreadyUsed) continue;



            // Both conditions must hold: the distance to the nearest settlement and the distance
            // from this node must each fall inside their window.
            if (node.nearSettlement.movepoints <= minSettlementMovepoints && node.nearSettlement.movepoints >= maxSettlementMovepoints
                && nodeDistance.movepoints <= minMovepoints && nodeDistance.movepoints >= maxMovepoints)

                usableCenterNodes.Add(node);
        }

        if (usableCenterNodes.Count == 0)
        {
            return result;
        }

        usableCenterNodes.Shuffle();

        List<Node> nodePool = new List<Node>();

        mTask.GetTargetRange(out float rangeMin, out float rangeMax, taskLevel);

        int numTargets = mTask.GetNumberOfTargets(taskLevel);

        // A target count of −1 means "as many as found". 1000 then acts as a cap and sets the size
        // at which the pool gets filtered.
        bool infinite = numTargets == -1;

        int numberRequired = infinite ? 1000 : numTargets;

        foreach (Node selectableNode in usableCenterNodes) 
        {

            nodePool.Clear();
            result.Clear();
            // The center is set before trying it. The failure check at the end clears it again if
            // nothing worked.
            selectedCenterNode = selectableNode;

            // targetRegions is not reset between centers. When the task names no regions, every
            // later center reuses the region added for the first center tried.
            if (targetRegions != null && targetRegions.Count == 0)
            {
                Region r = selectableNode.GetRegions()[0];
                if (r) targetRegions.Add(r);
            }
            
 
            if (targetRegions != null && targetRegions.Count > 0)
            {
                List<Node> allTargetNodesInRange = selectableNode.GetNodesInRange(rangeMax, rangeMin, true, true, null, targetRegions);

                if(infinite && allTargetNodesInRange.Count > numberRequired)
                    Debug.LogWarning("alltarget nodesInRange over 1000. Review range! (" + rangeMin + "-" + rangeMax + ")");

                bool poolFiltered = false;

                foreach (Node tNode in allTargetNodesInRange)
                {
                    poolFiltered = false;
                    // Targets must be built, must not be points of interest, and must lie at least
                    // 5 + (level + 2) × 5 from a settlement. At level 1 that is 20 movement
                    // points.
                    if (tNode.IsPOI() || !tNode.IsBuilt() || tNode.nearSettlement.movepoints < 5 + (taskLevel + 2) * 5) continue;                    

                    // Targets closer to the caravan than the lower central bound (maxMovepoints)
                    // are not added to the pool.
                    if (tNode.GetMovementDistanceFrom(curNode) >= maxMovepoints) nodePool.Add(tNode); 
                    
                    // Once the pool holds more than four times the required count, used nodes are
                    // filtered out early. If enough remain, a random subset of the required size
                    // is taken and scanning stops.
                    if (nodePool.Count > 4 * numberRequired)
                    {
                        FilterNodePool(ref nodePool, usedNodes);
                        poolFiltered = true;

                        if (nodePool.Count >= numberRequired)
                        {
                            nodePool.Shuffle();
                            nodePool.RemoveRange(numberRequired, nodePool.Count - numberRequired);
                            result = nodePool;
                            break;
                        }
                    }
                }                

                // After a full scan, a fixed count needs enough nodes, while the unlimited case
                // accepts any non-empty pool. Used nodes are filtered out before the pool is
                // checked again.
                if (nodePool.Count >= numberRequired || (infinite && nodePool.Count > 0))
                {
                    if (!poolFiltered) FilterNodePool(ref nodePool, usedNodes);

                    if (nodePool.Count >= numberRequired || (infinite && nodePool.Count > 0))
                    {
                        nodePool.Shuffle();
                        // Trims to the required count after shuffling, so the kept nodes are a
                        // random subset.
                        if (nodePool.Count > numberRequired) nodePool.RemoveRange(numberRequired, nodePool.Count - numberRequired);
                        result = nodePool;
                        break;
                    }
                    else if (nodePool.Count == 0 && Game.build.IsDebug()) Debug.Log("nodePool empty for " + GetUID() + " " + GetName() + " around " + selectableNode.GetName() + " rangeMin/Max=" + rangeMin + "/" + rangeMax);
                }
            }
        }

        if (nodePool.Count >= numberRequired && result.Count < numberRequired && Game.build.IsDebug())
            Debug.LogWarning("Nodepool.Count=" + nodePool.Count + " but result.Count=" + result.Count + " less than numTargets=" + numberRequired + " for mercenarytask= " + GetUID() + " around " + selectedCenterNode.GetName());

        // Fails as a whole, and clears the center, unless the count is met or an unlimited task
        // found at least one target.
        if (result.Count < numberRequired && !(infinite && result.Count > 0))
        {
            selectedCenterNode = null;
            return null;
        }

        result.Shuffle();

        return result;

    }

    /// <summary>
    /// Rebuilds the pool without any node found in excludeNodes, keeping the original order, and
    /// replaces the caller's list through ref. Each pool node is compared with every excluded node.
    /// </summary>
    public void FilterNodePool(ref List<Node> nodePool, List<Node> excludeNodes)
    {
        List<Node> result = new List<Node>();
        bool skip;

        foreach (Node n in nodePool)
        {
            skip = false;

            foreach(Node e in excludeNodes)
                if (n == e) { skip = true; break; }

            if (!skip) result.Add(n);
        }
            

        nodePool = result;
    }

    /// <summary>
    /// Picks a single level by widening the level window, then tries each template on that level
    /// only, in pool order, until one yields a valid instance. Unlike the trade path, it never
    /// removes templates from the pool.
    /// </summary>
    private bool GenerateMercenaryTask(ref List<List<MercenaryTask>> mercenaryTasks, Faction faction, int minTaskLevel, int maxTaskLevel, ref int mercenaryTaskChance, ref int totalChance, int extraTasks)
    {
        if (!TaskTweak.MercenaryTasks) { mercenaryTaskChance = 0; return false; }

        List<int> levelList = new List<int>();
        for (int i = 0; i <= TaskTweak.MaximumLevel; i++) levelList.Add(i);

        int taskLevel = -1;

        // Pass j accepts levels from minTaskLevel − j to maxTaskLevel + j. The first shuffled
        // level in that window with candidates is taken, and the passes stop once one is found.
        for (int j = 0; j <= TaskTweak.MaximumLevel; j++)
        {
            levelList.Shuffle();

            foreach (int i in levelList)
            {
                if (i < minTaskLevel - j || i > maxTaskLevel + j || mercenaryTasks[i].Count <= 0) continue;

                taskLevel = i;
                break;
            }

            if (taskLevel > -1) break;
        }


        // For example, with total 100 and mercenary chance 40, the total becomes 60 and the
        // mercenary weight 0.
        if (taskLevel == -1)
        {
            totalChance = Mathf.Max(0, totalChance - mercenaryTaskChance);
            mercenaryTaskChance = 0;
            return false;
        }

        Node curNode = game.caravan.curNode;

        // Both lists cover the caravan's tasks and the instances already listed here, so new
        // targets and centers avoid them.
        List<Node> alreadyUsedTargetNodes = GetUsedTargetNodes(out List<Node> alreadyUsedCenterNodes);

        foreach (MercenaryTask mTask in mercenaryTasks[taskLevel])
        {
            if (!mTask.IsAvailable()) continue;

            // In testing mode the listed and quota checks run only after the instance is built, at
            // the checks near the end of the loop.
            if (!TaskTweak.MercenaryTaskTesting && IsTaskListed(mTask)) continue; //also checks schedule and repeatdelay
            
            if (!TaskTweak.MercenaryTaskTesting && !IsMercenaryTaskTypeAvailable(mTask, faction, true, extraTasks)) continue;
            
            //pool outside of min-max range around range of center node will be used

            Node selectedCenterNode; //house/interim target ops/patrol/escort/escort cow

            // The faction level is passed in as presence, which raises the upper bound on distance
            // from this node.
            List<Node> targetNodes = CalculateTargetNodes(out selectedCenterNode, mTask, taskLevel, GetFactionLevel(faction), alreadyUsedCenterNodes, alreadyUsedTargetNodes);

            Node destinationNode = mTask.GetRandomDestinationNode(taskLevel, null, faction);

            MercenaryTaskType type = mTask.type;

            // Escort and Deliver may go ahead without targets if a destination exists. Every other
            // type needs targets.
            if (targetNodes == null || targetNodes.Count == 0)
            {
                if (type == MercenaryTaskType.Escort || type == MercenaryTaskType.Deliver)
                {
                    if (destinationNode == null)
                    {
                        if (Game.build.IsDebug())
                            Debug.Log("No target or destination node found for task " + mTask.GetTitle() + " level=" + taskLevel + " " + faction.GetName(false) + " on " + GetName());
                        continue;
                    }
                }
                else
                {
                    if (Game.build.IsDebug())
                        Debug.Log("No target node found for task " + mTask.GetUID() + " " + mTask.GetTitle() + " level=" + taskLevel + " " + faction.GetName(false) + " on " + GetName());
                    continue;
                }
            } 
            else if (selectedCenterNode == null)
            {
                // Targets without a center are treated as unusable.
                Debug.LogWarning("No selectedCenterNode while target node found for task " + mTask.GetUID() + " " + mTask.GetTitle() + " level=" + taskLevel + " " + faction.GetName(false) + " on " + GetName());
                continue;
            }            

            // The first target node, when there is one, is given as context for choosing the
            // opponent.
            Faction opposingFaction = mTask.GetRandomOpposingFaction(taskLevel, targetNodes != null && targetNodes.Count > 0 ? targetNodes[0] : null);

            Faction opposingFactionForRep = mTask.GetRandomOpposingFactionForRep();

            if (!opposingFaction) continue;

            // When no separate reputation faction is drawn, the opponent's factionRep is used.
            if (!opposingFactionForRep) opposingFactionForRep = opposingFaction.factionRep;

            // An encounter target below 1 skips the template.
            int encounterTarget = mTask.GenerateEncounterTarget(taskLevel, out float encounterRatio); //sets enemytarget also

            if (encounterTarget < 1)
            {
                if (Game.build.IsDebug())
                    Debug.LogWarning("encounterTarget < 1 (" + encounterTarget + ") for " + mTask.GetUID() + " on " + GetName());

                continue;
            }



            TaskInstance taskInstance = new TaskInstance(mTask, taskLevel, encounterTarget, curNode, faction, targetNodes);
            taskInstance.centerNode = selectedCenterNode;
            taskInstance.opposingFaction = opposingFaction;

            if(opposingFactionForRep)
                taskInstance.opposingFactionForRep = opposingFactionForRep;

            // A passenger is drawn even when the template lists none. It is checked and used only
            // when the passenger list is non-empty.
            Passenger passenger = mTask.GetAvailablePassenger(null);

            if (mTask.GetPassengers() != null && mTask.GetPassengers().Count > 0) //passenger
            {
                // A passenger already tied to another instance cannot be reused.
                if (passenger == null || passenger.taskInstance != null) continue; 

                if (taskInstance.passenger != null)
                {
                    Debug.LogWarning("taskpassenger (" + taskInstance.passenger.GetUID() + ") vs passenger (" + passenger.GetUID() + ") already assigned to taskinstance " + taskInstance.GetUID()
                    + (taskInstance.passenger.taskInstance != null ? " vs " + taskInstance.passenger.taskInstance?.ToString() +  "passenger.taskinstance" : ""));
                    continue;
                }

                if (!passenger.RandomizeForTask(taskInstance))
                {
                    Debug.LogWarning("passenger.RandomizeForTask failed for " + taskInstance.GetUID());
                    continue;
                }

                // The back-link from passenger to instance is set only once the instance is
                // listed, just before the method returns true.
                passenger.Initialize();
                taskInstance.passenger = passenger;
            }
            

            if (destinationNode != null) taskInstance.destNode = destinationNode;

            // The marker is placed before any fallback destination is chosen, because the fallback
            // depends on the marker node.
            taskInstance.AddMarker();

            if (taskInstance.GetMarker() == null)
            {
                if (Game.build.IsDebug())
                Debug.LogWarning("Could not generate taskmarker for " + mTask.GetUID() + " on " + GetName());
                continue;
            }

            
            

            // This second draw is made relative to the marker node rather than with no reference
            // node.
            if (!taskInstance.IsValid(true) && destinationNode == null) //caution might overwrite type.escort/deliver then
            {
                destinationNode = mTask.GetRandomDestinationNode(taskLevel, taskInstance.GetMarkerNode(), faction); //some missions can have a destination or not. based on that first is random and then fallback
            }

            // For types other than Abduct, an instance that is still invalid falls back to the
            // caravan's current node as destination, provided the marker lies elsewhere. An Abduct
            // task, or a marker on the current node, leads to a skip instead.
            if (type != MercenaryTaskType.Abduct && !taskInstance.IsValid(true) && destinationNode == null && taskInstance.GetMarkerNode() != curNode)
            {
                destinationNode = curNode; //invalid if not different
            }
            else if (!taskInstance.IsValid(true) && destinationNode == null)
            {
                if (Game.build.IsDebug())
                    Debug.LogWarning("No destNode for " + mTask.GetUID() + " on " + GetName() + " with markernode=" + ((taskInstance.GetMarkerNode() != null) ? taskInstance.GetMarkerNode().GetName() : " missing"));

                continue;
            } 
            
            // The marker is placed again with the destination, which may change the marker node
            // read below.
            if(destinationNode != null)
            {
                taskInstance.destNode = destinationNode;

                taskInstance.AddMarker(true);
            }            
            
            // An instance with no matching flavor text is logged and skipped.
            if (taskInstance.GetPotentialMercenaryFlavorTexts(false).Count == 0)
            {
                string msg = "No potential flavor text for " + mTask.type.ToString() + " " + mTask.GetUID() + " while faction="
                + faction.GetName(false) + " and opponent faction=" + opposingFaction.GetName(false);
                
                if (taskInstance.passenger != null)
                    msg += " with " + taskInstance.passenger.GameName() + " as passenger";

                if(targetNodes != null && targetNodes.Count > 0) msg += " w targetnode= " + targetNodes[0].GetName() + " " + targetNodes[0].GetLocationName(true, true) + (destinationNode != null ? " then on" : "");

                if (destinationNode != null) 
                    msg += " to " + destinationNode.GetName();

                Debug.LogWarning(msg);
                continue;
            }        

            if (TaskTweak.MercenaryTaskTesting && IsTaskListed(mTask))
            {
                //also checks schedule and repeatdelay
                continue;
            }

            if (TaskTweak.MercenaryTaskTesting && !IsMercenaryTaskTypeAvailable(mTask, faction, true, extraTasks))
            {
                //checks if it was listed earlier and marked it with a repeat delay, also checks numberof
                if (Game.build.IsDebug()) Debug.Log("Too many " + mTask.type.ToString() + " for " + faction.GetName(false) + " vs " + mTask.GetUID());
                continue;
            }

            Node markerNode = taskInstance.GetMarkerNode(true);

            if (markerNode == null) continue;

            if (targetNodes != null && targetNodes.Count > 0)
            {
                // More targets than nodes in marker range add the excess to the encounter ratio.
                // For example, 6 targets over 4 nodes gives 1.5, so the ratio rises by 0.5.
                float dupMod = ((float)targetNodes.Count / Mathf.Max(1f, taskInstance.GetMarker().GetNodesInMarkerRange()));

                if (dupMod > 1f)
                    encounterRatio += dupMod - 1f;
            }
                
            int distance = markerNode.GetMovementDistanceFrom(curNode);

            int destinationDistance = 0;

            // When the marker is on a settlement, destinationDistance stays 0.
            if (!markerNode.IsSettlement() && destinationNode != null)
            {
                if(markerNode != destinationNode)
                    destinationDistance = markerNode.GetMovementDistanceFrom(destinationNode);
                else
                {
                    // Tries the nearest-settlement lookup with 4 and then with 1.
                    NodeDistance nd = markerNode.GetNearestSettlementDistance(4);
                    if (nd == null) nd = markerNode.GetNearestSettlementDistance(1);

                    // Scales the settlement distance by max(1, 3.75 − level / 2). For 8 movement
                    // points to a level 2 settlement that is 8 × 2.75 = 22. From level 6 on, the
                    // factor is 1.
                    if(nd != null) destinationDistance = Mathf.RoundToInt(nd.movepoints * Mathf.Max(1, 3.75f - (nd.node.GetSettlementLevel() / 2f)));
                }
                   
            }

            int passengerCost = 0;

            int recommendedPassTarget = 0;

            PassengerUse passUse = mTask.GetPassengerUse();

            if (passUse != PassengerUse.NoPass)
            {
                recommendedPassTarget = mTask.GeneratePassengersTarget(passenger, taskLevel);

                if (recommendedPassTarget < 1) continue;

                taskInstance.SetPassengersTarget(recommendedPassTarget);

                // The passenger use decides which legs cost food: both legs, only the trip to the
                // marker, or only the marker-to-destination leg. Uses not listed here cost 0.
                switch (passUse)
                {
                    case PassengerUse.AddAssigned:
                        passengerCost = distance + destinationDistance;
                        break;
                    case PassengerUse.AddAssignedRemovePrepReady:
                    case PassengerUse.AddAssignedRemoveReady:
                        passengerCost = distance;
                        break;
                    case PassengerUse.AddPrepReady:
                    case PassengerUse.AddReady:
                    case PassengerUse.AddPrepReadyRemoveReady:
                        passengerCost = destinationDistance;
                        break;
                }

                // Cost = leg movement points × passenger target × default consumption × 2, divided
                // by movement points per day, then rounded.
                passengerCost = Mathf.RoundToInt(passengerCost * recommendedPassTarget * passenger.defaultConsumption * 2f / MarketTweak.MovementPointPerDays); //started being too stringent

                if (Game.build.IsDebug() && TaskTweak.MercenaryTaskTesting)
                    Debug.Log(passenger.GameName() + " passengerCost=" + passengerCost +
                    (destinationNode == null ? " to " + markerNode.GetName() : " from " + markerNode.GetName() + " to " + destinationNode.GetName()) +
                    " while passTarget=" + recommendedPassTarget + " for " + mTask.GetUID() + " on " + GetName());
            }
            else if (passenger != null)
                Debug.Log(passenger.GameName() + " passUse == null");

            // Escort and Deliver divide the full distance by max(1, 4 − truncated ratio), so 40
            // points at ratio 0.5 gives 10 and at ratio 2.3 gives 20. Abduct and Rescue add the
            // destination leg only when the ratio is at least 1.5. Other types use the full sum.
            int espMovepoints = distance + destinationDistance;

            if (type == MercenaryTaskType.Escort || type == MercenaryTaskType.Deliver)
                espMovepoints /= Mathf.Max(1, 4 - (int)encounterRatio);
            //if dist 20 and encounterrati 0 esp 5 if encounter 1 x1.75 esp 11, encounter 2 x3,5 esp 25
            else if (type == MercenaryTaskType.Abduct || type == MercenaryTaskType.Rescue)
                espMovepoints = distance + (encounterRatio < 1.5f ? 0 : destinationDistance / Mathf.Max(1, 7 - (int)encounterRatio));



            if (distance < 10)
                Debug.Log ("distance=" + distance + " from " + curNode.GetName() + " to " + markerNode.GetName() + " vs in reverse=" + curNode.GetMovementDistanceFrom(markerNode));

            // The middle of this range becomes the enemy defense that the payment is based on.
            taskInstance.csDefRange = mTask.GetCSPlusDefenseRange(taskLevel, encounterRatio, espMovepoints, opposingFaction.IsImpervious());

            int enemyDef = taskInstance.csDefRange.GetMiddleInt();

            // A defense under 40 rejects the template, and 40–49 is raised to 50 for the payment.
            // The stored csDefRange keeps its original value.
            if (enemyDef < 50)
            {
                if (enemyDef < 40) continue;

                enemyDef = 50;
            }

            float travelCostX = 1f;

            taskInstance.expireDays = TaskTweak.GetMercenaryTaskExpireDays(taskLevel, distance + destinationDistance, encounterRatio, out travelCostX);

            // Reputation = clamp(5 × (level − tier + 3), 0, 30). For example, level 2 with tier 1
            // gives 20, and level 4 with tier 0 gives 35, capped at 30.
            taskInstance.factionReputation = Mathf.Clamp(Mathf.RoundToInt(5 * ((taskLevel - faction.GetTier()) + 3)), 0, 30);

            bool contraband = taskInstance.HasContraband();

            int payment = TaskTweak.GetMercenaryTaskCommission(faction, taskLevel, 
                Mathf.Max(1f, encounterRatio), espMovepoints, enemyDef,
                travelCostX, contraband, passengerCost);

            // A commission under 100 skips this template, and the next one on the same level is
            // tried.
            if (payment < 100) { Debug.Log("payment=" + payment); continue; }

            taskInstance.payment = payment;

            if (!taskInstance.IsValid()) continue;

            taskInstances.Add(taskInstance);
            
            // This back-link marks the passenger as taken for later draws.
            if(taskInstance.passenger != null) taskInstance.passenger.taskInstance = taskInstance;

            if (targetNodes != null && taskInstance.targetNodes.Count > 0)
            {
                foreach(Node t in taskInstance.targetNodes)
                     alreadyUsedTargetNodes.Add(t);
            }

            if (Game.build.IsDebug() && TaskTweak.MercenaryTaskTesting)
            {
                string targetLog = "taskinstance selected:" + mTask.GetUID() + " of " + faction.GetName(false) + " from " + curNode.GetName() + " to ";

                if (targetNodes != null && taskInstance.targetNodes.Count > 0)
                {
                    for(int i = 0; i < targetNodes.Count; i++)
                        targetLog += (i + 1) + ") " + targetNodes[i].GetName() + "; ";
                }
                else
                    targetLog += (taskInstance.GetDestinationNode() != null ? taskInstance.GetDestinationNode().GetName() : " null. No target or destination node");

                Debug.Log(targetLog);
            }

            // Only the first successful template is listed per call.
            return true;
        }
        return false;
    }




    /// <summary>
    /// Chooses a level the same way as the mercenary path, but with no early exit, so the last pass
    /// that finds a level decides. No instance is built, and false is returned either way.
    /// </summary>
    private bool GenerateExplorationTask(ref List<List<ExplorationTask>> explorationTasks, Faction faction, int minTaskLevel, int maxTaskLevel, ref int explorationChance, ref int totalChance, int extraTasks)
    {
        // An empty explorationTasks list, or exploration being disabled, returns early without
        // changing the chance weights.
        if (!TaskTweak.ExplorationTasks) return false;
        if (explorationTasks.Count == 0) return false;

        List<int> levelList = new List<int>();
        for (int i = 0; i <= TaskTweak.MaximumLevel; i++) levelList.Add(i);

        int taskLevel = -1;

        for (int j = 0; j <= TaskTweak.MaximumLevel; j++)
        {
            levelList.Shuffle();

            foreach (int i in levelList)
            {
                if (i < minTaskLevel - j || i > maxTaskLevel + j || explorationTasks[i].Count <= 0) continue;

                taskLevel = i;
                break;
            }
        }

        // For example, total 50 with exploration 10 becomes 40, and the exploration weight becomes
        // 0.
        if (taskLevel == -1)
        {
            totalChance = Mathf.Max(0, totalChance - explorationChance);
            explorationChance = 0;
            return false;
        }


        return false;
    }




    /// <summary>
    /// Appends MaximumLevel + 1 level lists, so tradeTasks is expected to be empty on entry, or its
    /// indices would not line up. Keeps templates of exactly this faction that are available,
    /// within type quotas, and not yet listed.
    /// </summary>
    private void GeneratePotentialTradeTasks(ref List<List<TradeTask>> tradeTasks, ref int numberOfAvailableTradeTasks, Faction faction)
    {
        for (int i = 0; i <= TaskTweak.MaximumLevel; i++) tradeTasks.Add(new List<TradeTask>());

        int supplyRunTasks, procureTasks, restockTasks, distributeTasks;

        // Type counts are computed once and passed to each quota check rather than recounted per
        // template.
        GetListedTradeTaskTypes(faction, out supplyRunTasks, out procureTasks, out restockTasks, out distributeTasks);

        foreach (TradeTask possibleTask in TradeTask.GetPool())
        {
            if (possibleTask.GetFaction() != faction) continue;

            if (!possibleTask.IsAvailable()) continue;

            // Uses an allowance of 100 extra tasks here. The tight quota check runs later in
            // GenerateTradeTask with the real allowance.
            if (!IsTradeTaskTypeAvailable(possibleTask, faction, false, 100, supplyRunTasks, procureTasks, restockTasks, distributeTasks))
            {
                if (Game.build.IsDebug()) Debug.Log(possibleTask.GetUID() + " failed IsTradeTaskTypeAvailable check on " + GetName());
                continue;
            }
                

            if (IsTaskListed(possibleTask))
            {
                if (Game.build.IsDebug()) Debug.Log(possibleTask.GetUID() + " failed IsTaskListed check on " + GetName());
                continue;
            }

            bool taskAdded = false;

            // A template valid on several levels goes into each of those lists, but the counter
            // rises only once for it.
            for(int p = 0; p <= TaskTweak.MaximumLevel; p++) 
            if (possibleTask.HasLevel(p))
            {
                    tradeTasks[p].Add(possibleTask);

                taskAdded = true;
            }

            if (taskAdded) numberOfAvailableTradeTasks++; //just for log
        }        
    }

    /// <summary>
    /// Builds the mercenary counterpart of the trade pools, matching faction through IsFactionMatch
    /// rather than by equality. When mercenary tasks are disabled it adds no level lists at all, so
    /// callers then find the outer list empty.
    /// </summary>
    private void GeneratePotentialMercenaryTasks(ref List<List<MercenaryTask>> mercenaryTasks, ref int numberOfAvailableMercenaryTasks, Faction faction)
    {
        if (!TaskTweak.MercenaryTasks) return;
        // Generating list of Mission that could be generated here

        //limit according to faction, quest requirements completed, cooldown and exclusion

        for (int i = 0; i <= TaskTweak.MaximumLevel; i++) mercenaryTasks.Add(new List<MercenaryTask>());

        int escortOrDeliver, eliminate, conquerOrDefend, abductOrRescueOrCapture, pillageOrDestroy, sabotageOrAssassinate;

        GetListedMercenaryTaskTypes(faction, out escortOrDeliver, out eliminate, out conquerOrDefend, out abductOrRescueOrCapture, out pillageOrDestroy, out sabotageOrAssassinate);

        foreach (MercenaryTask possibleTask in MercenaryTask.GetPool())
        {
            // Templates for other factions are skipped before the availability, quota and listed
            // checks.
            if (!possibleTask.IsFactionMatch(faction)) continue;

            if (!possibleTask.IsAvailable()) continue;

            if (!IsMercenaryTaskTypeAvailable(possibleTask, faction, false, 100, escortOrDeliver, eliminate, conquerOrDefend, abductOrRescueOrCapture, pillageOrDestroy, sabotageOrAssassinate))
            {
                continue;
            }

            if (IsTaskListed(possibleTask)) continue;

            //checks if it was listed earlier and marked it with a repeat delay. also max tasks per day = any 

            bool taskAdded = false;

            // The same template object can sit on several level lists at once.
            for (int p = 0; p <= TaskTweak.MaximumLevel; p++)
            {                
                if (possibleTask.HasLevel(p))
                {
                    mercenaryTasks[p].Add(possibleTask);

                    taskAdded = true;
                }
            }
            
            if (taskAdded) numberOfAvailableMercenaryTasks++; //just for log

        }

    }
}
