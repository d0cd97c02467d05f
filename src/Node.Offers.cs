/*
 * Generates and presents a settlement node's faction work and handles its map display and clicks.
 * GenerateNewTasks decides how many tasks each present faction gets and draws their types by
 * weighted chance. GenerateNewOffers scores every goods item per faction into buy and sell market
 * offers, and AddOffer merges them into the shared products list. GetAvailTaskInstances filters
 * and sorts task instances for display. UpdateMultiRanges, Refresh (polled from Update) and Click
 * keep the range flags, visuals and the caravan's movePath in step, with FindLineByNodes resolving
 * the line between two neighbouring nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Vagrus.UI;

public partial class Node : MonoBehaviour
{
    /// <summary>
    /// Refreshes the node's existing tasks, then goes through each available faction that is due
    /// for tasks, or every faction when a task type is being regenerated. For each, it works out a
    /// task count and per-type weights and builds shuffled per-level candidate lists. It then makes
    /// up to 50 weighted draws, each asking a type-specific generator for one task, until the count
    /// is reached or the weights run out.
    /// </summary>
    public void GenerateNewTasks(TaskType regenTaskType = TaskType.None, bool firstEnter = false)
    {
        Console.Debug("node.GenerateNewTasks (" + GetName() + ") with " + "Trade=" + TaskTweak.TradeTasks + " Mercenary=" + TaskTweak.MercenaryTasks + " MercenaryTaskTesting=" + TaskTweak.MercenaryTaskTesting + " Exploration=" + TaskTweak.ExplorationTasks, 0);

        // A regeneration request bypasses IsNeedGenerateNewTasks, so every faction present here is
        // processed.
        bool regen = regenTaskType != TaskType.None;

        // Runs before the faction loop with the same regen type and firstEnter flag, so the counts
        // below see the refreshed task set.
        RefreshAvailTasks(regenTaskType, firstEnter);

        foreach (Faction faction in Faction.GetAvailableFactions())
        if (IsNeedGenerateNewTasks(faction) || regen)
        {
            // Level is the faction's presence at this node; a faction with zero presence is
            // skipped entirely and is not met.
            int level = GetFactionLevel(faction);
            if (level != 0)
            {
                faction.Meet();

                // Abolitionists need tier 1 or higher before they offer tasks here.
                int tier = faction.GetTier();
                if (faction.IsAbolitionists() && tier < 1)
                    continue;
                if ((TaskTweak.TradeTaskTesting || TaskTweak.MercenaryTaskTesting) && Game.IsTest() && tier < 0) // TestVersion code
                    continue;

                {
                    int numOldTasks;
                    // numOldTasks comes back through the out parameter; together with numTasks it
                    // lets RemoveTaskIfNeeded drop tasks of any type (TaskType.None) before new
                    // ones are added.
                    int numTasks = GetNumFactionTasksToGenerate(faction, out numOldTasks, regen);

                    RemoveTaskIfNeeded(faction, TaskType.None, numOldTasks, numTasks);
                    // The generation day is stamped here, before any candidate is found, so a
                    // faction that ends up with no tasks is still treated as served.
                    UpdateTaskGenerateDay(faction);

                    int factionFactor = faction.GetTrade();
                    int mercenaryFactor = faction.GetMercenary();
                    int explorationFactor = faction.GetExploration();

                    // Each type weight is numTasks times the faction factor, plus DeputyRoleBonus
                    // when the leader has the matching role perk or calling. Example: numTasks 3,
                    // trade factor 2, bonus 1 gives numTrade 3 * 3 = 9.
                    int numTrade = numTasks * (factionFactor + ((game.leader.GetPerkLevel(Role.ToPerk(RoleType.SuperCargo), false, false, false, true, true, false) > 0 || game.leader.GetCallingType() == CallingType.Trader) ? TaskTweak.DeputyRoleBonus : 0));
                    int numMercenary = numTasks * (mercenaryFactor + ((game.leader.GetPerkLevel(Role.ToPerk(RoleType.MarauderPrime), false, false, false, true, true, false) > 0 || game.leader.GetCallingType() == CallingType.Mercenary) ? TaskTweak.DeputyRoleBonus : 0));
                    int numExploration = numTasks * (explorationFactor + ((game.leader.GetPerkLevel(Role.ToPerk(RoleType.TreasureHunter), false, false, false, true, true, false) > 0 || game.leader.GetCallingType() == CallingType.Explorer) ? TaskTweak.DeputyRoleBonus : 0));

                    // The three weights sum to totalChance, and taskChanceForTask is its ceiling
                    // share per task. Example: totalChance 20 with numTasks 3 gives ceil(6.67) =
                    // 7. Each successful task later subtracts that share from its type and from
                    // the total, so a type drains as it is used.
                    int totalChance = numTrade + numMercenary + numExploration;

                    //resolve chance gap
                    int taskChanceForTask = Mathf.CeilToInt((float)totalChance / numTasks);

                    //adjust chance by TaskTweak
                    int tradeTaskChance = numTrade;
                    // The per-type chances start as the raw weights and are then reshaped by the
                    // branches below; in every branch they still add up to totalChance.
                    int mercenaryTaskChance = numMercenary;
                    int explorationTaskChance = numExploration;
                    // When regenerating one type, that type receives the whole weight and the
                    // others receive none.
                    if (regenTaskType != TaskType.None)
                    {
                        tradeTaskChance = explorationTaskChance = mercenaryTaskChance = 0;
                        if (regenTaskType == TaskType.Trade)
                            tradeTaskChance = totalChance;
                        else if (regenTaskType == TaskType.Mercenary)
                            mercenaryTaskChance = totalChance;
                        else if (regenTaskType == TaskType.Exploration)
                            explorationTaskChance = totalChance;
                    }
                    else if (!TaskTweak.TradeTasks)
                    {
                        // With trade tasks switched off, the mercenary type takes the entire
                        // weight.
                        tradeTaskChance = 0;
                        mercenaryTaskChance = totalChance;
                        explorationTaskChance = 0;
                    }
                    else if (!TaskTweak.MercenaryTasks)
                    {
                        // With mercenary tasks switched off, the trade type takes the entire
                        // weight.
                        tradeTaskChance = totalChance;
                        mercenaryTaskChance = 0;
                        explorationTaskChance = 0;
                    }
                    else if (!TaskTweak.ExplorationTasks)
                    {
                        Game.game.calendar.GetDayCount(0, 0);
                        // This branch runs only when trade and mercenary tasks are both on and
                        // exploration is off, and it folds the exploration weight into the other
                        // two. A learning-curve factor strictly between 0 and 1 also shifts part
                        // of the mercenary weight to trade.
                        float learningCurveFactor = GeneralSettings.GetLearningCurveFactor(0.5f, false);
                        if (learningCurveFactor > 0 && learningCurveFactor < 1)
                        {
                            float learningFactor = Game.IsEasyMode() ? 0.6f : 0.3f;
                            // The share moved is learningFactor times the curve factor, clamped to
                            // [0.01, learningFactor]. Example: normal mode 0.3 with a curve of 0.5
                            // gives 0.15, so a mercenary weight of 12 moves RoundToInt(1.8) = 2 to
                            // trade.
                            float learningCurve = Mathf.Clamp(learningFactor * learningCurveFactor, 0.01f, learningFactor);
                            tradeTaskChance += Mathf.RoundToInt(mercenaryTaskChance * learningCurve);
                        }
                        // About half of the exploration weight goes to trade. Example: exploration
                        // 8 adds RoundToInt(4.21) = 4.
                        tradeTaskChance += Mathf.RoundToInt(explorationTaskChance / 1.9f);

                        // Mercenary takes whatever remains, so the sum stays equal to totalChance.
                        mercenaryTaskChance = totalChance - tradeTaskChance;
                        explorationTaskChance = 0;
                    }

                    int minLevel = 0;
                    // These are only starting values; each trade or mercenary draw recomputes its
                    // own level window.
                    int maxLevel = TaskTweak.MaximumLevel;

                    int numTradeTasks = 0;
                    int numMercenaryTasks = 0;

                    // Each outer list is indexed by task level 0..MaximumLevel. The shuffle below
                    // relies on the generators filling that many inner lists whenever they report
                    // a non-zero count.
                    List<List<TradeTask>> potentialTradeTasks = new();
                    List<List<MercenaryTask>> potentialMercenaryTasks = new();
                    List<List<ExplorationTask>> potentialExplorationTasks = new();

                    // Only the trade and mercenary candidate lists are filled here; numTradeTasks
                    // and numMercenaryTasks receive the candidate totals by ref.
                    if (TaskTweak.TradeTasks)
                        GeneratePotentialTradeTasks(ref potentialTradeTasks, ref numTradeTasks, faction);
                    if (TaskTweak.MercenaryTasks)
                        GeneratePotentialMercenaryTasks(ref potentialMercenaryTasks, ref numMercenaryTasks, faction);

                    // A faction cannot get more tasks than there are candidates.
                    numTasks = Mathf.Min(numTasks, numTradeTasks + numMercenaryTasks);

                    // With no candidates the faction is skipped, although its old tasks have
                    // already been trimmed and its day stamped above.
                    if (numTasks < 1)
                    {
                        if (numTradeTasks == 0 && numMercenaryTasks == 0 && Game.build.IsDebug())
                            Debug.Log("No Trade or Mercenary task found for " + faction.GetName(false) + " addNumTasks=" + numTasks + " on " + GetName());
                        continue;
                    }

                    //shuffle potential lists
                    if (numTradeTasks > 0)
                        for (int i = 0; i <= TaskTweak.MaximumLevel; i++)
                            potentialTradeTasks[i].Shuffle();
                    // Shuffling each level bucket varies which candidate a generator picks from
                    // that level.
                    if (numMercenaryTasks > 0)
                        for (int i = 0; i <= TaskTweak.MaximumLevel; i++)
                            potentialMercenaryTasks[i].Shuffle();

                    //set final new trade level + choose a task type to generate
                    int numGeneratedTasks = 0;
                    // The loop makes at most 50 attempts, and failed attempts do not count toward
                    // numTasks. The attempt index q also feeds the level window, so repeated
                    // failures slowly widen the allowed levels.
                    for (int q = 0; numGeneratedTasks < numTasks && q < 50; q++)
                    {
                        if (totalChance <= 0) break;

                        TaskType taskType = TaskType.None;
                        // The roll is inclusive on both ends and is compared against cumulative
                        // bands. Example: trade 9, mercenary 6, exploration 5 (total 20); a roll
                        // of 12 fails 12 <= 9, then 12 - 9 = 3 <= 6 picks Mercenary.
                        int random = Game.GetRandomIncludeMax(0, totalChance);
                        // For trade, maxLevel = round(min(5, max(0, tier) + generated/2 + q/20,
                        // level + factor/2.1)) and minLevel = round(max(0, min(tier - 2, maxLevel
                        // - generated/2 - q/20))). Example: tier 2, 2 generated, q 4, level 3,
                        // factor 2 gives max = round(min(5, 3.2, 3.95)) = 3 and min = round(max(0,
                        // min(0, 1.8))) = 0. The mercenary window has no presence cap and uses
                        // tier rather than tier - 2 as its lower bound.
                        if (random <= tradeTaskChance)
                        { maxLevel = Mathf.RoundToInt(Mathf.Min(new float[] { 5f, Mathf.Max(0, tier) + numGeneratedTasks / 2f + q / 20f, level + factionFactor / 2.1f })); minLevel = Mathf.RoundToInt(Mathf.Max(0, Mathf.Min(tier - 2, maxLevel - numGeneratedTasks / 2f - q / 20f))); taskType = TaskType.Trade; }
                        else if (random - tradeTaskChance <= mercenaryTaskChance)
                        { maxLevel = Mathf.RoundToInt(Mathf.Min(5f, Mathf.Max(0, tier) + numGeneratedTasks / 2f + q / 20f)); minLevel = Mathf.RoundToInt(Mathf.Max(0, Mathf.Min(tier, maxLevel - numGeneratedTasks / 2f - q / 20f))); taskType = TaskType.Mercenary; }
                        else if (random - tradeTaskChance - mercenaryTaskChance <= explorationTaskChance)
                        { Debug.LogWarning("random task selection reached Exploration"); taskType = TaskType.Exploration; }
                        else { Debug.LogWarning("random task selection failed while totalChance=" + totalChance + " tradeTaskChance=" + tradeTaskChance + " mercenaryTaskChance=" + mercenaryTaskChance + " explorationTaskChance=" + explorationTaskChance); taskType = TaskType.Trade; }

                        switch (taskType)
                        {
                            case TaskType.Trade:
                                // The generator receives the chances by ref and may adjust them
                                // itself. Its last argument is max(0, min(50 - q, numTradeTasks -
                                // numTasks)); for example, 10 candidates, 3 tasks and q 5 give 7.
                                // On success, one task's share of weight is consumed.
                                if (GenerateTradeTask(ref potentialTradeTasks, faction, minLevel, maxLevel, ref tradeTaskChance, ref totalChance, Mathf.Max(0, Mathf.Min(50 - q, numTradeTasks - numTasks))))
                                {
                                    tradeTaskChance -= taskChanceForTask;
                                    totalChance -= taskChanceForTask;
                                    numGeneratedTasks++;
                                }
                                break;
                            case TaskType.Mercenary:
                                // This mirrors the trade case, except the last argument min(50 -
                                // q, numMercenaryTasks - numTasks) is not floored at zero.
                                if (GenerateMercenaryTask(ref potentialMercenaryTasks, faction, minLevel, maxLevel, ref mercenaryTaskChance, ref totalChance, Mathf.Min(50 - q, numMercenaryTasks - numTasks)))
                                {
                                    mercenaryTaskChance -= taskChanceForTask;
                                    totalChance -= taskChanceForTask;
                                    numGeneratedTasks++;
                                }
                                break;
                            case TaskType.Exploration:
                                // Exploration draws reuse whatever level window the previous draw
                                // left and pass 0 as the last argument.
                                if (GenerateExplorationTask(ref potentialExplorationTasks, faction, minLevel, maxLevel, ref explorationTaskChance, ref totalChance, 0))
                                {
                                    explorationTaskChance -= taskChanceForTask;
                                    totalChance -= taskChanceForTask;
                                    numGeneratedTasks++;
                                }
                                break;
                            case TaskType.None:
                                totalChance--;
                                break;
                        }
                    }
                }
            }
        }
    }

    //select candidate + reject by condition
    public void GenerateNewOffers(bool refresh = true, List<Faction> newOffersFactions = null)
    {
        // Optionally refreshes existing offers, then builds new faction offers for each listed
        // faction. A faction must have trade of at least 1, non-zero presence and an offer tier of
        // at least 1, and it must be due for offers. Each eligible goods item is scored into buy
        // candidates (three availability bands plus "almost" offers) or sell candidates (three
        // standing bands). The bands are then added in a fixed order, each capped by the earlier
        // bands' candidate counts, and the products are sorted at the end.
        if (refresh)
            RefreshAvailOffers(false);

        // These out targets are shared across the goods loop and refilled by GetWareAtDay for each
        // goods item that reaches the pricing block.
        int stock;
        int normalizedPrice;
        int hardUnits;
        float maxUnits;
        MinMax minQty;
        MinMax maxQty;

        int daystamp = game.calendar.GetDayStamp();

        // A null or empty list means every faction in the pool.
        if (newOffersFactions == null || newOffersFactions.Count == 0)
            newOffersFactions = Faction.GetPool();

        foreach (Faction faction in newOffersFactions)
        {
            int tradeDiplomat = faction.GetTrade();

            if (tradeDiplomat < 1)
                continue;

            int level = GetFactionLevel(faction);
            if (level == 0)
                continue;

            bool tradeOfferUnlimited_result = false;
            int offerTier = faction.GetTradeOfferTier(out tradeOfferUnlimited_result);
            if (offerTier < 1)
                continue;

            // The count is read before the due check, so it is computed even for factions that are
            // skipped.
            int numOffers = GetNumFactionOffersToGenerate(faction);

            if (!IsNeedGenerateNewOffers(faction))
                continue;

            // The generation day is stamped only after every eligibility check has passed.
            UpdateOfferGenerateDay(faction);

            List<Goods> goodsCollection;
            Goods goodsFound = Goods.FindByUID("recLzfwGh4KAMHQrP");
            // The unlimited-offer flag switches the candidate goods to the collection held by one
            // specific goods entry, and the faction is skipped if that entry cannot be found.
            if (tradeOfferUnlimited_result && goodsFound == null)
                continue;

            if (tradeOfferUnlimited_result)
                goodsCollection = goodsFound.goodsCollection;
            else
                goodsCollection = Goods.GetPool();

            //list of buy goods MarketProduct
            List<MarketProduct> aggroOffers = new List<MarketProduct>();
            // Buy candidates are banded by availFactor: above 2, 1 to 2, or 0, with "almost"
            // offers kept separately.
            List<MarketProduct> jojoOffers = new List<MarketProduct>();
            List<MarketProduct> junkyardOffers = new List<MarketProduct>();
            List<MarketProduct> almostOffers = new List<MarketProduct>();

            //list of sell goods MarketProduct
            List<MarketProduct> superEliteOffers = new List<MarketProduct>();
            // Sell candidates are banded by presence plus interest: above 6, 5 to 6, or 4 and
            // below.
            List<MarketProduct> semiEliteOffers = new List<MarketProduct>();
            List<MarketProduct> dodgyOffers = new List<MarketProduct>();

            foreach (Goods _goods in goodsCollection)
            {
                // Random goods are never offered, and contraband is offered only by factions that
                // sell contraband.
                if (_goods.IsRandom())
                    continue;

                if (_goods.contraband && !faction.GetContrabandSell())
                    continue;

                int factionInterest = _goods.GetFactionInterests(faction);
                SourceLevelCategory sourceCat = _goods.GetSourceLevelCategory(this);
                int sourceLevel = (int)sourceCat;

                // totalChance = presence + trade + interest - source level, and availFactor =
                // max(0, 4 - source level). Example: presence 3, trade 2, interest 1, source 2
                // give totalChance 4 and availFactor 2.
                int totalChance = level + tradeDiplomat + factionInterest - sourceLevel;
                int availFactor = Mathf.Max(0, 4 - sourceLevel);
                // levelFactor = sqrt(30 / max(20, profit factor)), so it is about 1.22 at a profit
                // factor of 20 or less and 0.5 at 120. maxQtyFactor is levelFactor times the
                // smallest of four caps. Example with interest 1, availFactor 2, tier 2, presence
                // 3, source 2, totalChance 4: min(8, 18, 6, 6.25) = 6, and 6 * 1.22 rounds to 7.
                float levelFactor = Mathf.Pow(30f / Mathf.Max(20f, (float)_goods.GetProfitFactor()), 0.5f);
                int maxQtyFactor = Mathf.RoundToInt(levelFactor * Mathf.Min(
                    (factionInterest + availFactor / 2f + offerTier / 3f) * level,
                    (8 - sourceLevel + level) * offerTier,
                    totalChance + offerTier,
                    Mathf.Pow(Mathf.Max(0.5f + offerTier, 2f + offerTier - sourceLevel), 2f)
                ));

                // Only debug builds log these two named goods.
                if (Game.build.IsDebug())
                    if (_goods.GetName() == "Flavo Crystal" || _goods.GetName() == "Ceruleus Crysta")
                        Debug.Log(_goods.GetName() + " for " + faction.GetName(false) + " on " + GetName() + " profitFactor=" + levelFactor + "* (factionInterest+availFactor/2f+offerTier/3f)*factionPresence=" + ((factionInterest + availFactor / 2f + offerTier / 3f) * level) + "\n (8-sourceCat+factionPresence)*offerTier=" + ((8 - sourceLevel + level) * offerTier) + " factionInfluence+offerTier=" + (totalChance + offerTier) + " Mathf.Pow(Mathf.Max(0.5f+offerTier,2f+offerTier-sourceCat),2f)=" + Mathf.Pow(Mathf.Max(0.5f + offerTier, 2f + offerTier - sourceLevel), 2f));

                float priceFactor = Mathf.Max(0.2f, Mathf.Pow(1f - offerTier * (tradeDiplomat + level * (factionInterest + 1f) * 4f) / 500f, 0.5f));
                // sellRate is the market's sell ratio for this settlement level and source
                // category, and it serves as the floor for the faction's price modifiers below.
                float sellRate = MarketTweak.GetPriceSellRate(GetSettlementLevel(), sourceCat, 1f, _goods.GetID());
                float priceGap = 1f - sellRate;
                // Buy prices get a discount that grows with levelFactor, tier and totalChance, but
                // never go below 0.92 or sellRate + 0.05. Sell prices get a premium capped at 1.2.
                // Example in a test build (random term 0): levelFactor 1, tier 2, totalChance 4
                // give 1.04 - 0.024 = 1.016 for buying and 1.024 for selling.
                float buyFactionModifier = Mathf.Max(0.92f, sellRate + 0.05f, 1.04f - levelFactor * ((Game.IsTest() ? 0 : Game.GetRandom(1, 5 + 3 * offerTier)) + (2 * offerTier + 2) * totalChance) / 1000f);
                float sellFactionModifier = Mathf.Min(1.2f, 1f + levelFactor * ((Game.IsTest() ? 0 : Game.GetRandom(1, 5 + 3 * offerTier)) + (2 * offerTier + 2) * totalChance) / 1000f);
                float sellRateAlt = Mathf.Min(0.95f, sellRate * sellFactionModifier);

                bool buy = true;
                // Offers are built only for goods the faction has interest in, or for every goods
                // item in the unlimited collection.
                if (tradeOfferUnlimited_result || factionInterest >= 1)
                {
                    int basePrice = _goods.GetPrice(PriceMode.Base, null);
                    int stackSize = _goods.GetStackSize();
                    float rarityPriceFactor = 1f;
                    float rarityQtyFactor = 1f;
                    MarketTweak.GetRarityModifier(_goods.rarity, _goods.IsContraband(), ref rarityPriceFactor, ref rarityQtyFactor);
                    // The price threshold scales the base price by rarity and by 0.5 + (tier +
                    // interest) / 10. Example: base 100, rarity factor 1, tier 2, interest 1 give
                    // 80.
                    int outlierThreshold = Mathf.RoundToInt(rarityPriceFactor * basePrice * (0.5f + (offerTier + factionInterest) / 10f));

                    // This fills today's ware data for the goods; maxQty is kept from it, while
                    // minQty and hardUnits are replaced just below.
                    GetWareAtDay(_goods.GetID(), daystamp, out stock, out normalizedPrice, out hardUnits, out minQty, out maxQty, true, false);
                    int buyPrice = Caravan.GetRoundedMoneyNoChanger(normalizedPrice * stackSize);
                    int sellPrice = Caravan.GetRoundedMoneyNoChanger(MarketTweak.GetSellPrice(normalizedPrice, this, _goods.GetID(), false, sourceCat, GetSettlementLevel(), false) * stackSize);

                    // The quantity factor is clamp(totalChance * tier * rarityQty, 1, maxQtyFactor
                    // * rarityQty), or just the tier in the unlimited case. Example: clamp(8, 1,
                    // 7) = 7 gives units round(5.83) = 6 to round(8.4) = 8, and hardUnits is the
                    // stack size times a random value in that range.
                    float extraQtyFactor = tradeOfferUnlimited_result ? offerTier : Mathf.Clamp(totalChance * offerTier * rarityQtyFactor, 1f, maxQtyFactor * rarityQtyFactor);
                    float minUnits = Mathf.Max(1, Mathf.RoundToInt(tradeOfferUnlimited_result ? offerTier : extraQtyFactor / 1.2f));
                    maxUnits = Mathf.RoundToInt(tradeOfferUnlimited_result ? offerTier : extraQtyFactor * 1.2f);
                    minQty = new MinMax(minUnits, maxUnits);
                    hardUnits = stackSize * Mathf.RoundToInt(minQty.GetRandomFloat());

                    // The faction-modified prices replace the plain market prices for everything
                    // that follows.
                    int buyPriceAlt = Caravan.GetRoundedMoneyNoChanger(normalizedPrice * buyFactionModifier * stackSize);
                    int sellPriceAlt = Caravan.GetRoundedMoneyNoChanger(normalizedPrice * sellRateAlt * stackSize);
                    buyPrice = buyPriceAlt;
                    sellPrice = sellPriceAlt;

                    // Looks up any existing offer from this faction for this goods, one per
                    // direction, so it can be updated instead of duplicated.
                    MarketProduct offerBuy = FindProduct(faction, _goods, true);
                    MarketProduct offerSell = FindProduct(faction, _goods, false);

                    // A buy offer requires a price below the threshold and totalChance > 6 - 1.5 *
                    // tier; a highly available faction instead gets 1.25 times the threshold.
                    // Example: tier 2 needs totalChance above 3. The "almost" case uses tier + 1,
                    // so it needs above 1.5. It only counts when the stricter test fails, the
                    // offer is not exotic, and the tier is below 3.
                    bool highlyAvailFaction = level + factionInterest > 6;
                    bool exoticOffer = tradeOfferUnlimited_result && (_goods.IsSupply() || offerTier > 1 && sourceLevel < 7);
                    bool buyOffer = (highlyAvailFaction && normalizedPrice < 1.25f * outlierThreshold)
                        || (normalizedPrice < outlierThreshold && totalChance > 6f - 1.5f * offerTier);
                    bool almostBuyOffer = buyOffer || (normalizedPrice < outlierThreshold && totalChance > 6f - 1.5f * (offerTier + 1));
                    bool almostOffer = !buyOffer && almostBuyOffer && !exoticOffer && offerTier < 3;

                    if (Game.build.IsDebug())
                        if (_goods.GetName() == "Flavo Crystal" || _goods.GetName() == "Ceruleus Crysta")
                            Debug.Log(_goods.GetName() + " for " + faction.GetName(false) + " offerTier=" + offerTier + " on " + GetName() + " buyPrice=" + buyPrice + " vs buyPriceAlt=" + buyPriceAlt + " sellPrice=" + sellPrice + " vs sellPriceAlt=" + sellPriceAlt + "\n extraQtyFactor=" + extraQtyFactor
                                + " factionPriceFactor=" + priceFactor + " sellRate=" + sellRate + " vs _sellRate=" + sellRateAlt + " priceGap=" + priceGap + " buyFactionModifier=" + buyFactionModifier + " sellFactionModifier=" + sellFactionModifier
                                + "\n buyOffer=" + buyOffer + " almostBuyOffer=" + almostBuyOffer + " almostOffer=" + almostOffer + " w/ sourceCat=" + sourceLevel + " normalizedPrice=" + normalizedPrice + " vs. pricelimit=" + outlierThreshold + " extraQtyFactor=" + extraQtyFactor + " maxQtyFactor=" + maxQtyFactor + " factionPresence=" + level + " factionInterest=" + factionInterest + " offerTier=" + offerTier + " qty=" + hardUnits
                                );

                    int offerTierAlt = offerTier;
                    if (exoticOffer || offerBuy != null || almostBuyOffer)
                    {
                        // An "almost" offer carries no quantity and is listed one tier higher than
                        // the faction's current tier.
                        if (almostOffer)
                        {
                            hardUnits = 0;
                            offerTierAlt++;
                            minQty = new MinMax(0f, 0f);
                        }

                        // The reputation discount is min(max(20, 3% of price times the tier), the
                        // cost cap times the reputation rate). The cost is then recomputed from
                        // the discount actually achieved after money rounding, and is at least 1.
                        // Example: buyPrice 1000 at tier 2 gives a discount of max(20, 60) = 60
                        // whenever the cap exceeds 60.
                        int reputationCost = buyPrice > 9990 ? 9 : 10000;
                        float reputationBonus = reputationCost * MarketTweak.GetReputationToMoney(offerTierAlt);
                        int reputationPrice = Caravan.GetRoundedMoneyNoChanger(buyPrice - Mathf.Min(Mathf.Max(20f, buyPrice * 0.03f * offerTierAlt), reputationBonus));
                        reputationBonus = buyPrice - reputationPrice;
                        reputationCost = Mathf.Max(1, Mathf.RoundToInt(reputationBonus / MarketTweak.GetReputationToMoney(offerTierAlt)));

                        if (offerBuy != null)
                        {
                            // An existing buy offer is refreshed only when its tier changes. Its
                            // held quantity is rescaled to the new range: round(newMid * oldQty /
                            // stack / max(1, oldDefMid)) stacks. Example with a stack of 1: new
                            // middle 7, old quantity 4, old default middle 8 give round(3.5) = 4.
                            if (offerBuy.offerTier != offerTierAlt)
                            {
                                offerBuy.qty = stackSize * Mathf.RoundToInt(minQty.GetMiddleFloat() * offerBuy.qty / stackSize / Mathf.Max(1f, offerBuy.defQtyRange.GetMiddleFloat()));
                                offerBuy.UpdateOffer(minQty, maxQty, buyPrice, reputationPrice, reputationCost);
                                offerBuy.SetFaction(faction, buy, offerTierAlt);
                            }
                        }
                        else
                        {
                            // A new buy offer is filed into "almost" or into a band by
                            // availFactor; these bands decide how many get added later.
                            offerBuy = new MarketProduct(MarketCategory.Faction, _goods, hardUnits, minQty, maxQty, buyPrice, reputationPrice, reputationCost);
                            offerBuy.SetFaction(faction, buy, offerTierAlt);

                            if (almostOffer) almostOffers.Add(offerBuy);
                            else if (availFactor > 2) aggroOffers.Add(offerBuy);
                            else if (availFactor > 0) jojoOffers.Add(offerBuy);
                            else junkyardOffers.Add(offerBuy);
                        }
                    }

                    // The sell path runs when no buy offer exists, or when the faction is highly
                    // available, and never for unlimited collections. It needs presence to exceed
                    // interest by at least 2, interest of at least 1, a non-food source category
                    // of 4 or more, and a non-supply goods.
                    if (offerBuy == null || highlyAvailFaction)
                        if (!tradeOfferUnlimited_result)
                        {
                            buy = false;
                            hardUnits = 0;
                            if (level - factionInterest >= 2 && sourceCat != SourceLevelCategory.Food && sourceLevel >= 4 && factionInterest >= 1 && !_goods.IsSupply())
                            {
                                bool notImportable = false;
                                // If any of up to MaximumImportNodes import nodes sources the
                                // goods at category 3 or lower within 10 * (5 - category) movement
                                // points, no sell offer is made. Example: category 2 within 30
                                // points blocks it. Distance is measured from here, falling back
                                // to the reverse direction when the result is below 1.
                                foreach (Node node in GetImportNodes(_goods.GetID(), MarketTweak.MaximumImportNodes))
                                {
                                    int movPoints = GetMovementDistanceFrom(node, false);
                                    if (movPoints < 1)
                                        movPoints = node.GetMovementDistanceFrom(this, false);

                                    int srcCat = (int)_goods.GetSourceLevelCategory(node);
                                    if (srcCat <= 3 && movPoints < (10 * (5 - srcCat)))
                                    {
                                        notImportable = true;
                                        break;
                                    }
                                }

                                // A sell offer also needs the market sell value to beat the
                                // threshold, unless the faction is highly available.
                                if (!notImportable && ((int)(normalizedPrice * sellRate) > outlierThreshold || highlyAvailFaction))
                                {
                                    int reputationCostAlt = sellPrice > 9514.286f ? 9 : 10000;
                                    float reputationBonus = reputationCostAlt * MarketTweak.GetReputationToMoney(offerTier);
                                    // This mirrors the buy-side reputation math, but adds a
                                    // premium to the sell price instead of taking a discount,
                                    // using the faction's own tier.
                                    int reputationPriceAlt = Caravan.GetRoundedMoneyNoChanger(sellPrice + Mathf.Min(Mathf.Max(20f, sellPrice * 0.03f * offerTier), reputationBonus));
                                    reputationBonus = reputationPriceAlt - sellPrice;
                                    reputationCostAlt = Mathf.Max(1, Mathf.RoundToInt(reputationBonus / MarketTweak.GetReputationToMoney(offerTier)));

                                    if (offerSell != null)
                                    {
                                        // Unlike buy offers, an existing sell offer is always
                                        // updated, and its held quantity is left unchanged.
                                        offerSell.UpdateOffer(minQty, maxQty, sellPrice, reputationPriceAlt, reputationCostAlt);
                                        offerSell.SetFaction(faction, buy, offerTier);
                                    }
                                    else
                                    {
                                        offerSell = new MarketProduct(MarketCategory.Faction, _goods, hardUnits, minQty, maxQty, sellPrice, reputationPriceAlt, reputationCostAlt);
                                        offerSell.SetFaction(faction, buy, offerTier);
                                        if (level + factionInterest > 6) superEliteOffers.Add(offerSell);
                                        else if (level + factionInterest > 4) semiEliteOffers.Add(offerSell);
                                        else dodgyOffers.Add(offerSell);
                                    }
                                }
                            }
                        }
                }
            }

            // Every top-band buy candidate is added. The middle and bottom bands fill only what
            // numOffers leaves after the earlier bands' candidate counts, and "almost" offers take
            // at most 4, within 6 minus all three counts. Example: numOffers 5, aggro 2, jojo 4
            // add 3 jojo offers and no junkyard offers.
            aggroOffers.Shuffle();
            for (int i = 0; i < aggroOffers.Count; i++)
                AddOffer(aggroOffers[i]);

            jojoOffers.Shuffle();
            for (int i = 0; i < jojoOffers.Count && i < numOffers - aggroOffers.Count; i++)
                AddOffer(jojoOffers[i]);

            junkyardOffers.Shuffle();
            for (int i = 0; i < junkyardOffers.Count && i < numOffers - aggroOffers.Count - jojoOffers.Count; i++)
                AddOffer(junkyardOffers[i]);

            almostOffers.Shuffle();
            for (int i = 0; i < almostOffers.Count && i < 4 && i < 6 - aggroOffers.Count - jojoOffers.Count - junkyardOffers.Count; i++)
                AddOffer(almostOffers[i]);

            // Every top sell candidate is added, and the other two bands share level / 1.5 + tier
            // slots minus the earlier candidate counts. Example: presence 3 and tier 2 give 4
            // slots.
            superEliteOffers.Shuffle();
            for (int i = 0; i < superEliteOffers.Count; i++)
                AddOffer(superEliteOffers[i]);

            semiEliteOffers.Shuffle();
            for (int i = 0; i < semiEliteOffers.Count && i < level / 1.5f + offerTier - superEliteOffers.Count; i++)
                AddOffer(semiEliteOffers[i]);

            dodgyOffers.Shuffle();
            for (int i = 0; i < dodgyOffers.Count && i < level / 1.5f + offerTier - superEliteOffers.Count - semiEliteOffers.Count; i++)
                AddOffer(dodgyOffers[i]);
        }

        // Sorting runs once after every faction has been processed.
        SortProducts();
    }

    /// <summary>
    /// Adds an offer after removing any faction offer it would duplicate; null is ignored.
    /// </summary>
    void AddOffer(MarketProduct product)
    {
        if (product == null)
            return;

        RemoveSimilarOffers(product);

        products.Add(product);
    }

    void RemoveSimilarOffers(MarketProduct _product)
    {
        // A match means a faction offer with the same faction, goods and direction. The loop walks
        // backwards so that removals do not shift entries it has yet to visit.
        for (int i = products.Count - 1; i >= 0; i--)
        {
            MarketProduct prod = products[i];
            if (prod.category == MarketCategory.Faction)
                if (_product.faction == prod.faction)
                    if (_product.goods == prod.goods)
                        if (_product.buy == prod.buy)
                        {
                            Debug.Log(prod.goods.GetName() + " offer from " + prod.faction.GetName(false) + " removed due to existing offer match. Prior=" + prod.offerTier + " vs new=" + _product.offerTier + " offerTier");
                            products.Remove(prod);
                        }
        }
    }

    /// <summary>
    /// Returns the node's own list rather than a copy, so callers see and affect later changes.
    /// </summary>
    public List<Rumor> GetAvailRumors()
    {
        return rumors;
    }

    public List<Passenger> GetAvailPassengers()
    {
        return passengers;
    }

    /// <summary>
    /// TaskType.None acts as "all types".
    /// </summary>
    bool TaskTypeFilter(TaskType taskFilter, TaskInstance taskInstance)
    {
        if (taskFilter == TaskType.None)
            return true;

        return taskFilter == taskInstance.taskType;
    }

    /// <summary>
    /// Returns a new list of filtered task instances in the requested order. FactionRelation builds
    /// three sections in this order: positive reputation within the faction tier, zero reputation
    /// within the tier, and tasks above the faction tier regardless of reputation. Tasks within the
    /// tier that have negative reputation fall into none of them. A sorting order not handled by
    /// the switch yields an empty list.
    /// </summary>
    public List<TaskInstance> GetAvailTaskInstances(SortingOrder sortingOrder, TaskType taskFilter)
    {
        List<TaskInstance> list = new List<TaskInstance>();

        switch (sortingOrder)
        {
            case SortingOrder.FactionRelation:
                //process faction tasks in sectional group (reputated, unreputated, locked)
                List<TaskInstance> reputatedList = new List<TaskInstance>();
                foreach (TaskInstance task in taskInstances)
                    if (task.GetFactionReputation() > 0)
                        if (task.GetLevel() <= task.faction.GetTier())
                            if (TaskTypeFilter(taskFilter, task))
                                reputatedList.Add(task);

                List<TaskInstance> unReputatedList = new List<TaskInstance>();
                foreach (TaskInstance task in taskInstances)
                    if (task.GetFactionReputation() == 0)
                        if (task.GetLevel() <= task.faction.GetTier())
                            if (TaskTypeFilter(taskFilter, task))
                                unReputatedList.Add(task);

                List<TaskInstance> lowFactionTierList = new List<TaskInstance>();
                foreach (TaskInstance task in taskInstances)
                    if (task.GetLevel() > task.faction.GetTier())
                        if (TaskTypeFilter(taskFilter, task))
                            lowFactionTierList.Add(task);

                // Sorted by reputation descending, then faction tier descending, then task level
                // descending, then task name ascending.
                reputatedList.Sort(delegate (TaskInstance a, TaskInstance b)
                {
                    int reputationCompare = b.GetFactionReputation().CompareTo(a.GetFactionReputation());
                    if (reputationCompare == 0) //if have same faction reputation
                    {
                        int tierCompare = b.faction.GetTier().CompareTo(a.faction.GetTier());
                        if (tierCompare == 0) // if have same faction Tier
                        {
                            int levelCompare = b.GetLevel().CompareTo(a.GetLevel());
                            if (levelCompare == 0) //with the same faction reputation and tier, high TaskLevel task first
                                return string.Compare(a.GetName(), b.GetName());
                            else
                                return levelCompare;
                        }
                        else
                            return tierCompare;
                    }
                    else
                        return reputationCompare;
                });

                // Sorted by faction tier descending, then task level descending, then name
                // ascending.
                unReputatedList.Sort(delegate (TaskInstance a, TaskInstance b)
                {
                    int tierCompare = b.faction.GetTier().CompareTo(a.faction.GetTier());
                    if (tierCompare == 0) // if have same faction Tier
                    {
                        int levelCompare = b.GetLevel().CompareTo(a.GetLevel());
                        if (levelCompare == 0) //with the same faction reputation and tier, high TaskLevel task first                        
                            return string.Compare(a.GetName(), b.GetName());
                        else
                            return levelCompare;
                    }
                    else
                        return tierCompare;
                });

                lowFactionTierList.Sort(delegate (TaskInstance a, TaskInstance b)
                {
                    int tierCompare = b.faction.GetTier().CompareTo(a.faction.GetTier());
                    if (tierCompare == 0) // if have same faction Tier
                    {
                        int levelCompare = b.GetLevel().CompareTo(a.GetLevel());
                        if (levelCompare == 0) //with the same faction reputation and tier, high TaskLevel task first                        
                            return string.Compare(a.GetName(), b.GetName());
                        else
                            return levelCompare;
                    }
                    else
                        return tierCompare;
                });

                list.AddRange(reputatedList);
                list.AddRange(unReputatedList);
                list.AddRange(lowFactionTierList);
                break;
            case SortingOrder.FactionName:
            case SortingOrder.TaskLevel: //task level
                switch (sortingOrder)
                {
                    case SortingOrder.FactionName:
                        // Sorted by faction name ascending, with higher task levels first within a
                        // faction.
                        foreach (TaskInstance task in taskInstances)
                            if (TaskTypeFilter(taskFilter, task))
                                list.Add(task);

                        list.Sort(delegate (TaskInstance a, TaskInstance b)
                        {
                            int value = string.Compare(a.faction.GetName(false), b.faction.GetName(false));
                            if (value == 0) //if have same faction
                                return b.GetLevel().CompareTo(a.GetLevel()); // high TaskLevel Task first
                            else //faction name sort
                                return value;
                        });
                        break;
                    case SortingOrder.TaskLevel:
                        // Sorted by task level descending, with faction names alphabetical within
                        // a level.
                        foreach (TaskInstance task in taskInstances)
                            if (TaskTypeFilter(taskFilter, task))
                                list.Add(task);

                        list.Sort(delegate (TaskInstance a, TaskInstance b)
                        {
                            int value = b.GetLevel().CompareTo(a.GetLevel());   // high TaskLevel Task first
                            if (value == 0) //if have same task level
                                return string.Compare(a.faction.GetName(false), b.faction.GetName(false)); //alphabetical order
                            else
                                return value;
                        });
                        break;

                }
                break;
        }
        return list;
    }

    public string GetDescription()
    {
        return Game.FormatText(description);
    }

    public bool IsInsideMovementRange()
    {
        return insideMovementRange;
    }

    public bool IsInsideMarchMovementRange()
    {
        return insideMarchMovementRange;
    }

    public bool IsInsidePlanningRange()
    {
        return insidePlanningRange;
    }

    /// <summary>
    /// Clears all three flags on every built pooled node, then sets them from the lists. Each entry
    /// is resolved through poolUid, so the flag lands on the pooled instance and unknown uids are
    /// ignored. Only the planning range also marks nodes as seen. The lists are passed by ref but
    /// are only read.
    /// </summary>
    public static void UpdateMultiRanges(
        ref List<Node> nodesInPlanningRange, ref List<Node> nodesInMarchMovementRange, ref List<Node> nodesInMovementRange)
    {
        foreach (Node node in pool)
            if (node.IsBuilt())
            {
                node.insidePlanningRange = false;
                node.insideMarchMovementRange = false;
                node.insideMovementRange = false;
            }

        foreach (Node _node in nodesInPlanningRange)
            if (poolUid.ContainsKey(_node.uid))
            {
                Node node = poolUid[_node.uid];

                if (node.IsBuilt())
                {
                    node.insidePlanningRange = true;
                    node.MarkAsSeen();
                }
            }

        foreach (Node _node in nodesInMarchMovementRange)
            if (poolUid.ContainsKey(_node.uid))
            {
                Node node = poolUid[_node.uid];

                if (node.IsBuilt())
                    node.insideMarchMovementRange = true;
            }

        foreach (Node _node in nodesInMovementRange)
            if (poolUid.ContainsKey(_node.uid))
            {
                Node node = poolUid[_node.uid];

                if (node.IsBuilt())
                    node.insideMovementRange = true;
            }
    }

    public int GetMovDistanceOnPath()
    {
        return movDistanceOnPath;
    }

    void UpdateColor(bool insidePlanningRange, bool insideMarchMovementRange, bool insideMovementRange)
    {
        // The shadow renderer may be absent; the caravan's route colouring decides the actual
        // colours.
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        SpriteRenderer spriteRendererShadow = shadowNode ? shadowNode.GetComponent<SpriteRenderer>() : null;

        game.caravan.UpdateRouteColor(
            spriteRenderer, spriteRendererShadow, activePath, partOfPath, movDistanceOnPath, insidePlanningRange, insideMarchMovementRange, insideMovementRange, seen, this, null);
    }

    /// <summary>
    /// Polled every frame, and a refresh happens only when the caravan reports one is needed.
    /// </summary>
    void Update()
    {
        if (game.caravan.IsNeedRefresh())
            Refresh();
    }

    void DestroyCanvas()
    {
        if (canvas)
        {
            // Clearing the reference lets a later Refresh create a fresh canvas.
            Destroy(canvas);
            canvas = null;
        }
    }

    void DestroyShadow()
    {
        if (shadowNode)
        {
            Destroy(shadowNode);
            shadowNode = null;
        }
    }

    /// <summary>
    /// The game object's active state follows visibility. The shadow and route colour are refreshed
    /// only while visible. The canvas shows for visible points of interest, or in test builds for
    /// nodes in march range; the flag tells CreateCanvas which case applies.
    /// </summary>
    void Refresh()
    {
        bool visible = IsVisible();

        gameObject.SetActive(visible);

        if (visible)
        {
            CreateShadow();
            UpdateColor(insidePlanningRange, insideMarchMovementRange, insideMovementRange);
        }
        else
            DestroyShadow();

        bool visibleCanvas = Game.IsTest() && IsInsideMarchMovementRange();

        if ((visible && IsPOI()) || visibleCanvas)
            CreateCanvas(visibleCanvas);
        else
            DestroyCanvas();
    }

    public void RemoveMissingLines()
    {
        // Walks backwards so RemoveAt does not skip entries; Unity's null check also catches
        // destroyed lines.
        for (int i = lines.Count - 1; i >= 0; i--)
            if (lines[i] == null)
                lines.RemoveAt(i);
    }

    public string GetUID()
    {
        return uid;
    }

    /// <summary>
    /// Input needs a stationary caravan, the caravan on top (optionally checking the mouse) and a
    /// visible node.
    /// </summary>
    bool IsInputEnabled(bool checkMouseOver)
    {
        if (game.caravan.moving)
            return false;

        if (!game.caravan.IsTop(checkMouseOver))
            return false;

        if (!IsVisible())
            return false;

        return true;
    }

    public static bool IsMenuOpen()
    {
        return radialUI != null || radialUI2 != null;
    }

    /// <summary>
    /// A click is ignored while input is disabled, caravan UI or an event is open, or the game-over
    /// or time-limit UI is shown. Clicking a node already on the path trims the path back to it;
    /// otherwise the path is replaced by a newly found one. The radial menu is rebuilt afterwards
    /// in either case.
    /// </summary>
    public void Click(List<Node> forceUsePath = null, bool checkInputEnabled = true)
    {
        if (Game.IsInputDisabled())
            return;

        if (checkInputEnabled && !IsInputEnabled(true))
            return;

        if (BaseUIEx.IsOpenCaravanUI || game.IsActiveEvent())
            return;

        if (game.caravan.IsOpenGameOverUI())
            return;

        if (game.caravan.IsOpenTimeLimitUI())
            return;

        game.caravan.InvalidateUI();

        CloseRadialUI();

        //test already in path
        bool isOnPath = false;
        // With a forced path the current path is always replaced.
        if (forceUsePath == null)
            foreach (Node node in game.caravan.movePath)
                if (node == this)
                    isOnPath = true;

        if (isOnPath)
        {
            Node lastNode = null;
            int i;
            // Walks back from the end of the path to this node, unmarking each line passed.
            // Example: path A, B, C, D with B clicked unmarks D-C and C-B and stops at i = 1;
            // RemoveRange(2, 2) leaves A, B, and B is re-marked as the end.
            for (i = game.caravan.movePath.Count - 1; i >= 0; i--)
            {
                Node node = game.caravan.movePath[i];

                if (lastNode)
                    FindLineByNodes(node, lastNode).MarkAsPath(false);

                lastNode = node;

                if (node == this)
                    break;
            }

            game.caravan.movePath.RemoveRange(i + 1, game.caravan.movePath.Count - 1 - i);
            game.caravan.movePath[game.caravan.movePath.Count - 1].MarkAsPath(true);
        }
        else
        {
            bool found = false;
            // The forced path, or the result of the first pathfinding mode, is tried first, then
            // the other mode. A path is accepted only if it is non-empty, fits the maximum
            // planning movement and ends at this node.
            List<Node> path = forceUsePath != null ? forceUsePath : game.caravan.PathFinding(this, true);
            if (path.Count > 0 && GetPathMovePoints(path, 0) <= game.caravan.GetMaxPlanningMovement() && path[path.Count - 1] == this)
                found = true;

            if (!found)
            {
                path = game.caravan.PathFinding(this, false);
                if (path.Count > 0 && GetPathMovePoints(path, 0) <= game.caravan.GetMaxPlanningMovement() && path[path.Count - 1] == this)
                    found = true;
            }

            if (found)
            {
                // movDistanceOnPath accumulates line costs from the start. Example: line costs 3
                // and 2 give 0, 3 and 5.
                game.caravan.ClearPath();

                Node lastNode = null;
                int movPoints = default;
                foreach (Node node in path)
                {
                    if (lastNode)
                    {
                        Line line = FindLineByNodes(lastNode, node);
                        line.MarkAsPath(true);
                        movPoints += line.movpoints;
                    }

                    node.movDistanceOnPath = movPoints;
                    node.MarkAsPath(true);
                    game.caravan.movePath.Add(node);

                    lastNode = node;
                }

            }
        }

        game.caravan.UpdateEndOfPathNode();

        DestroyRadials();

        CreateRadials(this);
    }

    void InvalidateUI()
    {
        game.caravan.InvalidateUI();
    }

    /// <summary>
    /// Searches node1's lines for one touching node2, returning null if there is none. A destroyed
    /// line is reported through Game.Exception.
    /// </summary>
    public static Line FindLineByNodes(Node node1, Node node2)
    {
        foreach (Line line in node1.lines)
        {
            if (!line)
                Game.Exception("Node " + node1.GetName() + " uid=" + node1.GetUID() + " missing line");

            if (line.node1 == node2 || line.node2 == node2)
                return line;
        }

        return null;
    }

    /// <summary>
    /// Uses nodeDistances if it has entries, otherwise poiDistances, otherwise returns null. It
    /// picks the settlement with the fewest movepoints at or above the given level, keeping the
    /// first on ties; entries at 65536 or more are never chosen.
    /// </summary>
    public NodeDistance GetNearestSettlementDistance(int settlementLevel = 4)
    {
        int minDist = 65536;
        NodeDistance nodeDist = null;

        List<NodeDistance> dist;
        if (nodeDistances != null && nodeDistances.Count > 0)
            dist = nodeDistances;
        else if (poiDistances != null && poiDistances.Count > 0)
            dist = poiDistances;
        else
            return null;

        foreach (NodeDistance _nodeDist in dist)
        {
            if (_nodeDist == null || _nodeDist.node == null)
                continue;

            if (_nodeDist.node.IsSettlement() && _nodeDist.node.GetSettlementLevel() >= settlementLevel)
                if (_nodeDist.movepoints < minDist)
                {
                    minDist = _nodeDist.movepoints;
                    nodeDist = _nodeDist;
                }
        }

        return nodeDist;
    }

    /// <summary>
    /// Returns the cheapest adjacent line cost, or 65536 when the node has no lines.
    /// </summary>
    public int GetNearestMovPoints()
    {
        int minDistance = 65536;

        foreach (Line line in lines)
        {
            if (line.movpoints < minDistance)
                minDistance = line.movpoints;
        }

        return minDistance;
    }
}
