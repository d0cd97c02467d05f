/*
 * Keeps a node's market stock and the day stamps that decide when its market, rumors, passengers,
 * faction offers and tasks are regenerated. GenerateResources is the entry point. For full
 * settlements it calls GenerateOrRefreshProducts, which either rebuilds the product list through
 * GenerateProductsAtDay and GenerateMarket or, while the market is still fresh, only drifts
 * quantities in RefreshProductQtys. Each generation step stores a day count, either in a field or
 * in a per-faction TaskGenerateDay or OfferGenerateDay record, and the IsNeedGenerate checks
 * compare today's day count against it, with 0 meaning never generated. The latest buy price, sell
 * price and quantity of each cargo goods is kept in lastMarketList, and any open market, mansio or
 * faction UI is refreshed after regeneration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Node : MonoBehaviour
{
    /// <summary>
    /// Returns true when at least one import node had ware uid on record, and fills the out values
    /// from the cheapest one. Each candidate's price is read as of the day it would have left that
    /// node, which is today minus the travel days. That price is scaled by the local modifier
    /// factors taken from nodeConditionSource and by a distance factor, and the lowest result wins.
    /// The winner's conditions on its departure day replace nodeConditionImport.
    /// </summary>
    private bool GetImportLocalPrice(string uid, ref List<ConditionEntry> nodeConditionSource, ref List<ConditionEntry> nodeConditionImport, out int importLocalPrice, out float importPrice, out float importPriceDistanceFactor, out int importDistance, int basePrice)
    {
        List<Node> importNodes = GetImportNodes(uid, MarketTweak.MaximumImportNodes);
        string importLogStr = "Import Nodes(" + importNodes.Count.ToString() + ")\n";
        foreach (Node node in importNodes)
            importLogStr += node.GetName() + "\n";
        Console.WareDebug(importLogStr);
        // Start values. The first candidate with a lower computed price replaces them. If no node
        // has the ware, the out values keep these defaults and false is returned.
        importPrice = 1000000;
        importLocalPrice = 0;
        importPriceDistanceFactor = 0;
        importDistance = 0;

        Node nodeFrom;
        // Distances are measured from a real settlement: this node if it is one, otherwise its
        // nearest settlement, whose move points to this node are added below.
        if (IsSettlement() && !IsOutpost())
            nodeFrom = this;
        else
            nodeFrom = nearSettlement.node;

        bool buyapprove = false;
        Node nodeSettlement = null;

        int day = 0;
        int importCount = 1;
        foreach (Node node in importNodes)
        {
            int importDist = nodeFrom.GetMovementDistanceFrom(node, false);
            // A distance of 0 in one direction makes the code try the reverse direction.
            if (importDist == 0)
                importDist = node.GetMovementDistanceFrom(nodeFrom, false);
            // Adds the extra leg only when measuring from the nearest settlement. For example, 30
            // points to the import node plus 12 to reach this node gives 42.
            int moreDistance = nodeFrom != this ? nearSettlement.movepoints : 0;
            importDist += moreDistance;
            // Integer division truncates. At 10 points per day, 42 points give 4 days, so the ware
            // is read as it was four days ago.
            int importDays = importDist / MarketTweak.MovementPointPerDays;
            int dayFrom = game.calendar.GetDayStamp() - importDays;
            int importLocalPriceTest;
            int localImportFactorSum;
            int importPriceTest;
            if (node.GetWareAtDay(uid, dayFrom, out importLocalPriceTest, out localImportFactorSum, out importPriceTest, false, false))
            {
                Goods goods = Goods.FindByUID(uid);
                int baseStackSize = goods.GetStackSize();
                float localModifierFactor = 1;
                float localTraitsModifierFactor = 1;
                foreach (ConditionEntry conditionSource in nodeConditionSource)
                    MarketTweak.GetImportLocalModifierFactors(conditionSource.condition, uid, ref localModifierFactor, ref localTraitsModifierFactor);
                float importPriceDistBase = MarketTweak.GetImportPriceDistanceFactor(importDist, goods.GetStackWorthFactor(0.25f));
                // Delivered price is the local modifier times the source's local price times the
                // distance factor. For example, 1.2 × 50 × 1.1 = 66.
                float importPriceTestCache = localModifierFactor * importLocalPriceTest * importPriceDistBase;
                Console.WareDebug("Import (" + importCount.ToString() + ") " + node.GetName() + " ware=" + Game.GetWareName(uid, true) + " importLocalPrice=" + importLocalPriceTest.ToString()
                            + " importDistance=" + (importDist - moreDistance).ToString() + " additionalDistance=" + moreDistance.ToString() + " importDays=" + importDays.ToString()
                            );
                importCount++;
                // Strict less-than, so on a tie the node earlier in importNodes is kept.
                if (importPriceTestCache < importPrice)
                {
                    buyapprove = true;
                    nodeSettlement = node;
                    day = dayFrom;
                    importLocalPrice = importLocalPriceTest;
                    importDistance = importDist;
                    importPriceDistanceFactor = importPriceDistBase;
                    importPrice = importPriceTestCache;
                    // Overwritten on every improvement, so after the loop it holds the conditions
                    // of the cheapest node on its departure day.
                    nodeConditionImport = node.GetConditions(dayFrom);
                }
            }
        }
        if (buyapprove)
        {
            Console.WareDebug("Import from " + nodeSettlement.GetName()
                            + " importLocalPrice=" + importLocalPrice.ToString()
                            + " importPrice=" + importPrice.ToString()
                            + " importDistance=" + importDistance.ToString());
            string importConditionStr = "Import Conditions(" + nodeConditionImport.Count.ToString() + ")\n";
            foreach (ConditionEntry conditionEntry in nodeConditionImport)
                importConditionStr += Console.FormatConditionEntry(conditionEntry, day);
            Console.WareDebug(importConditionStr);
        }
        return buyapprove;
    }
    /// <summary>
    /// Sorts products in place. Faction offers come first, then supply goods, then everything else.
    /// Faction offers are ordered by name, then buy offers before sell offers, then buy-enabled
    /// first, then price. All ties then fall through to sell-enabled first, buy-enabled first and
    /// name ascending. Comparing b with a on a bool puts true first, because false sorts below
    /// true.
    /// </summary>
    private void SortProducts()
    {
        products.Sort(delegate (MarketProduct a, MarketProduct b)
        {
            // Primary sorting: faction offers on top.

            int compare = b.IsFaction().CompareTo(a.IsFaction());

            // Reached only when both products are faction offers or both are not.
            if (compare == 0)
                // Supply goods are second, normal goods after. 
                compare = b.IsSupply().CompareTo(a.IsSupply());

            // Faction offers are sorted by name, then buy offers first
            if (compare == 0 && a.IsFaction())
            {
                if (compare == 0)
                    compare = a.GetName().CompareTo(b.GetName());

                if (compare == 0)
                    compare = b.buy.CompareTo(a.buy);

                if (compare == 0)
                    compare = MarketUI.IsBuyEnabled(b).CompareTo(MarketUI.IsBuyEnabled(a));

                // Buy offers show the highest buyPrice first, and sell offers the lowest first.
                if (compare == 0)
                    if (a.buy)
                        compare = b.buyPrice.CompareTo(a.buyPrice);
                    else
                        compare = a.buyPrice.CompareTo(b.buyPrice);
            }

            // These last keys apply to every product pair still tied, faction or not.
            if (compare == 0)
                compare = MarketUI.IsSellEnabled(b).CompareTo(MarketUI.IsSellEnabled(a));

            if (compare == 0)
                compare = MarketUI.IsBuyEnabled(b).CompareTo(MarketUI.IsBuyEnabled(a));

            if (compare == 0)
                compare = a.GetName().CompareTo(b.GetName());

            return compare;
        });
    }

    /// <summary>
    /// Returns the factions that can report this node's prices to the caravan. The list is empty
    /// when the prices are already known as of today. A faction needs market info tier 1 or higher
    /// and presence both here and at the caravan's node. Tier 1 also needs the known prices to be
    /// older than the caravan's travel days plus 2, capped at 10; tier 2 needs them older than 2
    /// days. Higher tiers have no age check. For example, 40 points at 10 per day rounds to 6, so
    /// tier 1 factions appear once the prices are 7 or more days old.
    /// </summary>
    public List<Faction> GetMarketPriceFactionList()
    {
        List<Faction> priceFactionList = new List<Faction>();
        int lastKnownPriceDay = GetLastKnownMarketPriceDay();
        int daycount = Game.game.calendar.GetDayCount();
        if (lastKnownPriceDay == daycount)
            return priceFactionList;

        Node node = Game.game.caravan.curNode;
        int dist = node.GetMovementDistanceFrom(this);
        // List of factions which knows about this node's market prices
        foreach (Faction faction in Faction.GetPool())
        {
            int tier = faction.GetMarketInfoTier();
            if (tier < 1)
                continue;
            if (tier == 1 && daycount - lastKnownPriceDay <= Mathf.Min(10, Mathf.RoundToInt(dist / (float)MarketTweak.MovementPointPerDays + 2)))
                continue;
            if (tier == 2 && daycount - lastKnownPriceDay <= 2)
                continue;

            if(HasFactionPresence(faction) && node.HasFactionPresence(faction))
                priceFactionList.Add(faction);
        }

        return priceFactionList;
    }
    /// <summary>
    /// Before the first generation (stamp 0), the count is half the mansio level, at least 1. After
    /// that it is one per GetPassengerAfterDays elapsed, rounded, so 14 days at a 7-day interval
    /// gives 2. The stamp is set to tomorrow, so on the same day the elapsed value is -1, which
    /// rounds to 0. The result is capped at MaxPassengerPerSettlement.
    /// </summary>
    public int GetNumPassengersToGenerate()
    {
        int passengers = Mathf.Max(1, Mathf.RoundToInt(GetMansioLevel() / 2));
        int curday = game.calendar.GetDayCount();
        int assumday = curday - passengerGenerateDay;
        int assumcount = passengerGenerateDay == 0
                        ? passengers
                        : Mathf.RoundToInt(assumday / (float)GetPassengerAfterDays());
        return Mathf.Min(MaxPassengerPerSettlement, assumcount);
    }

    /// <summary>
    /// The target is 2 when GetTradeOfferTier sets reacher_offer. Otherwise it is half the faction
    /// level plus twice the trade tier; for example, level 5 and tier 2 give 2 + 4 = 6. The first
    /// time, or on regenerate, the full target is used. Otherwise one offer is counted per
    /// GetOfferAfterDays elapsed. The result is the smallest of that count, the target and
    /// MaxFactOffersPerSettlement.
    /// </summary>
    public int GetNumFactionOffersToGenerate(Faction faction, bool regenerate = false)
    {

        bool reacher_offer = false;
        int trade_offer_tier = faction.GetTradeOfferTier(out reacher_offer);

        int offers = reacher_offer
                    ? 2
                    : GetFactionLevel(faction) / 2 + (2 * trade_offer_tier);

        int tasklastday = GetOfferGenerateDay(faction);
        int curday = game.calendar.GetDayCount();
        int assumday = curday - tasklastday;
        int assumcount = tasklastday == 0 || regenerate
                        ? offers
                        : Mathf.RoundToInt(assumday / (float)GetOfferAfterDays(faction));

        return Mathf.Min(new int[] { assumcount, offers, TradeOfferTweak.MaxFactOffersPerSettlement });
    }
    /// <summary>
    /// settlementdefault is the faction level plus the faction tier minus 2, or minus 1 with a
    /// task-related deputy, with the added part floored at 0. For example, level 3 and tier 4
    /// without a deputy give 3 + 2 = 5. Elapsed days are divided by the task interval clamped to at
    /// least 1. The result is the smallest of that count, settlementdefault and
    /// MaxFactTasksPerSettlement.
    /// </summary>
    public int GetNumFactionTasksToGenerate(Faction faction, out int settlementdefault, bool regenerate = false)
    {

        settlementdefault = GetFactionLevel(faction)
                    + Mathf.Max(faction.GetTier() + (TaskTweak.HasTaskRelatedDeputy() ? -1 : -2), 0);

        int tasklastday = GetTaskGenerateDay(faction);
        int curday = game.calendar.GetDayCount();
        int assumday = curday - tasklastday;
        int assumcount = tasklastday == 0 || regenerate
                        ? settlementdefault
                        : Mathf.RoundToInt(assumday / (float)Mathf.Max(1, GetTaskAfterDays(faction)));

        return Mathf.Min(new int[] { assumcount, settlementdefault, TaskTweak.MaxFactTasksPerSettlement });
    }
    /// <summary>
    /// 7 minus the mansio level, but never below PassengerTweak.GenerateAfterDays.
    /// </summary>
    public int GetPassengerAfterDays()
    {
        return Mathf.Max(7 - GetMansioLevel(), PassengerTweak.GenerateAfterDays);
    }
    /// <summary>
    /// 10 minus the faction level, so level 4 waits 6 days. A result of exactly 0, at level 10, is
    /// replaced by 10.
    /// </summary>
    public int GetOfferAfterDays(Faction faction)
    {
        int offerafter = 10 - GetFactionLevel(faction);
        if (offerafter == 0)
            offerafter = 10;
        return offerafter;
    }
    public int GetTaskAfterDays(Faction faction)
    {
        // At faction level 6 or above this is 0 or negative, which makes the elapsed-days check
        // pass every day. GetNumFactionTasksToGenerate then treats it as 1 day.
        return 6 - GetFactionLevel(faction);
    }
    public int GetRumorGenerateDay() { return rumorGenerateDay; }
    public int GetPassengerGenerateDay() { return passengerGenerateDay; }
    public int GetChanceGenerateDay() { return chanceGenerateDay; }
    /// <summary>
    /// 0 means the faction has no record yet, and the IsNeedGenerate checks treat that as never
    /// generated.
    /// </summary>
    public int GetTaskGenerateDay(Faction faction) 
    {
        TaskGenerateDay ftg = FindTaskGenerateDay(faction);
        if (ftg == null)
            return 0;
        return ftg.day;
    }
    public int GetOfferGenerateDay(Faction faction)
    {
        OfferGenerateDay otg = FindOfferGenerateDay(faction);
        if (otg == null)
            return 0;
        return otg.day;
    }
    public int GetMarketGenerateDay() { return marketGenerateDay; }
    public int GetMansioGenerateDay() { return mansioGenerateDay; }
    /// <summary>
    /// Only moves forward. An equal or older day count is ignored, so the default 0 never lowers
    /// the stored day.
    /// </summary>
    public void UpdateLastKnownMarketPriceDay(int dayCount = 0)
    {
        if (dayCount <= GetLastKnownMarketPriceDay())
            return;
        this.lastKnownMarketPriceDay = dayCount;
    }
    /// <summary>
    /// Converts a calendar day stamp into a day count first, so both update paths store the same
    /// unit.
    /// </summary>
    public void UpdateLastKnownMarketPriceDayStamp(int dayStamp = 0)
    {
        this.UpdateLastKnownMarketPriceDay(game.calendar.GetDayCount(dayStamp));
    }
    /// <summary>
    /// -1 means today. Like the known-price day, the market day only advances.
    /// </summary>
    private void UpdateMarketGenerateDay(int _dayCount = -1)
    {
        int dayCount = _dayCount == -1 ? Game.game.calendar.GetDayCount() : _dayCount;
        if (dayCount <= GetMarketGenerateDay())
            return;
        this.marketGenerateDay = dayCount;
    }
    private void UpdateRumorGenerateDay()
    {
        // Stores tomorrow's day count. The elapsed check in IsNeedGenerateNewRumors starts from -1
        // today, so with an interval of 3, generation on day 10 is repeated on day 15 at the
        // earliest.
        rumorGenerateDay = game.calendar.GetDayCount() + 1;
    }
    private void UpdatePassengerGenerateDay()
    {
        passengerGenerateDay = game.calendar.GetDayCount() + 1;
    }
    public void UpdateMansioGenerateDay()
    {
        mansioGenerateDay = game.calendar.GetDayCount() + 1;
    }
    /// <summary>
    /// Linear search. Returns the first record for the faction, or null.
    /// </summary>
    private TaskGenerateDay FindTaskGenerateDay(Faction faction)
    {
        foreach(TaskGenerateDay tgd in taskGenerateDays)
            if (tgd.faction == faction)
                return tgd;
        return null;
    }
    /// <summary>
    /// Creates the faction's record on first use and otherwise refreshes it. The new record's day
    /// is set by the TaskGenerateDay constructor.
    /// </summary>
    private void UpdateTaskGenerateDay(Faction faction)
    {
        TaskGenerateDay tgd = FindTaskGenerateDay(faction);
        if(tgd == null)
        {
            taskGenerateDays.Add(new TaskGenerateDay(faction));
            return;
        }
        tgd.Refresh();
    }
    private OfferGenerateDay FindOfferGenerateDay(Faction faction)
    {
        foreach (OfferGenerateDay otd in offerGenerateDays)
            if (otd.faction == faction)
                return otd;
        return null;
    }
    /// <summary>
    /// With reset, an existing record is refreshed in reset mode and a missing one is not created.
    /// </summary>
    private void UpdateOfferGenerateDay(Faction faction, bool reset = false)
    {
        OfferGenerateDay otd = FindOfferGenerateDay(faction);
        if (otd != null)
        {
            otd.Refresh(reset);
            return;
        }
        if(!reset)
            offerGenerateDays.Add(new OfferGenerateDay(faction));
    }
    /// <summary>
    /// The market is stale when it was never generated, or when more than GenerateMarketAfterDays
    /// days have passed. With an interval of 5, a market generated on day 10 is rebuilt on day 16,
    /// not day 15.
    /// </summary>
    private bool IsNeedGenerateProducts(int simulatedDay = -1)
    {
        int dayCount = simulatedDay == -1 ? game.calendar.GetDayCount() : simulatedDay;
        Console.Debug("node.IsNeedGenerateProducts (" + GetName() + ") marketGenerateDay=" + marketGenerateDay.ToString() + " dayCount=" + dayCount.ToString());

        if (marketGenerateDay == 0)
        {
            return true;
        }
        return dayCount - GetMarketGenerateDay() > MarketTweak.GenerateMarketAfterDays;
    }
    private bool IsNeedGenerateNewRumors()
    {
        if (rumorGenerateDay == 0)
        {
            return true;
        }
        return game.calendar.GetDayCount() - rumorGenerateDay > RumorTweak.GenerateAfterDays;
    }
    private bool IsNeedGenerateNewPassengers()
    {
        if (passengerGenerateDay == 0)
        {
            return true;
        }
        return game.calendar.GetDayCount() - passengerGenerateDay > GetPassengerAfterDays();
    }
    public bool IsNeedGenerateMansioProducts()
    {
        if (mansioGenerateDay == 0)
        {
            return true;
        }
        return game.calendar.GetDayCount() - mansioGenerateDay > MarketTweak.GenerateMansioAfterDays;
    }
    /// <summary>
    /// Offers and tasks use &gt;=, unlike the strict &gt; in the market, rumor, passenger and
    /// mansio checks. So an interval of 6 regenerates exactly 6 days after the stamp.
    /// </summary>
    private bool IsNeedGenerateNewOffers(Faction faction)
    {
        OfferGenerateDay otd = FindOfferGenerateDay(faction);
        bool debug = Game.build.IsDebug();
        if(otd == null || otd.day == 0)
        {
            return true;
        }
        return game.calendar.GetDayCount() - otd.day >= GetOfferAfterDays(faction);
    }
    private bool IsNeedGenerateNewTasks(Faction faction)
    {
        TaskGenerateDay tgd = FindTaskGenerateDay(faction);
        if (tgd == null)
        {
            return true;
        }
        if(tgd.day == 0)
        {
            return true;
        }
        return game.calendar.GetDayCount() - tgd.day >= GetTaskAfterDays(faction);
    }
    /// <summary>
    /// Wraps every current task instance in a TaskInstanceSave, in list order.
    /// </summary>
    public List<TaskInstanceSave> GetTaskInstanceSaveList()
    {
        List<TaskInstanceSave> tasklist = new List<TaskInstanceSave>();
        foreach (TaskInstance ti in taskInstances)
            tasklist.Add(new TaskInstanceSave(ti));

        return tasklist;
    }
    /// <summary>
    /// Non-POI nodes return at once, with a warning in test builds. Full settlements (not outposts)
    /// refresh or rebuild their market. Mansio-enabled nodes regenerate rumors and passengers.
    /// Faction-enabled nodes regenerate tasks without a type filter, passing firstEnter on.
    /// Whichever of the market, mansio and faction UIs is open is then refreshed to show the new
    /// lists.
    /// </summary>
    public void GenerateResources(bool newday = false, bool firstEnter = false)
    {
        Console.Debug("node.GenerateResources (" + GetName() + ")");
        if (!IsPOI())
        {
            if (Game.IsTest())
            {
                Debug.LogWarning("node.GenerateResources invited for (" + GetName() + ") which is not a POI");
            }
            return;
        }
        if (IsSettlement() && !IsOutpost())
            GenerateOrRefreshProducts(newday);
        if (IsMansioEnabled())
        {
            GenerateNewRumors();
            GenerateNewPassengers();
        }
        if (IsFactionEnabled())
        {
            GenerateNewTasks(TaskType.None, firstEnter);
        }
        if (BaseUIEx.IsOpenMarketUI)
        {
            game.caravan.marketUI.RefreshMarket();
        }
        if (BaseUIEx.IsOpenMansioUI)
        {
            game.caravan.mansioUI.FillMansioProducts(false);
        }
        if (BaseUIEx.IsOpenFactionUI)
        {
            game.caravan.factionUI.RefreshTasks(false);
        }
    }
    /// <summary>
    /// Rebuilds products from scratch for a day count, with -1 meaning today. It adds one Cargo
    /// product per non-random goods and one Equipment product per equipment, each priced and
    /// stocked by GetWareAtDay at that day stamp. In the prologue, the node with a fixed UID gets
    /// set supply and PrologueMetal values from MarketTweak and a set price for one equipment.
    /// Faction offers are generated between the cargo and equipment passes.
    /// </summary>
    private void GenerateMarket(int dayCount = -1)
    {
        products.Clear();

        int buyPrice;
        int sellPrice;
        int qty;
        MinMax qtyRange, defQtyRange;

        int daystamp = dayCount == -1 ? game.calendar.GetDayStamp() : game.calendar.GetDayStamp(dayCount);

        foreach (Goods goods in Goods.GetPool())
        {
            if (goods.IsRandom())
                continue;
            GetWareAtDay(goods.GetID(), daystamp, out buyPrice, out sellPrice, out qty, out qtyRange, out defQtyRange);
            if(Game.IsPrologue() && this.GetUID() == "nod5n8z3KmLqu035000y")
            if (goods.IsSupply())
            {
                qtyRange = new MinMax(MarketTweak.PrologueSupplyMinQty, MarketTweak.PrologueSupplyMaxQty);
                defQtyRange = new MinMax(0, MarketTweak.PrologueSupplyMaxQty);
                qty = Game.GetRandom(MarketTweak.PrologueSupplyMinQty, MarketTweak.PrologueSupplyMaxQty);
                buyPrice = MarketTweak.PrologueSupplyPrice;
                sellPrice = MarketTweak.PrologueSupplyPrice;
            }
            else if (goods.GetID() == "recHk3MurPB26y3sg")
            {
                qtyRange = new MinMax(MarketTweak.PrologueMetalQty, MarketTweak.PrologueMetalQty);
                defQtyRange = new MinMax(0, MarketTweak.PrologueMetalQty);
                qty = MarketTweak.PrologueMetalQty;
                buyPrice = MarketTweak.PrologueMetalPrice;
                sellPrice = MarketTweak.PrologueMetalPrice;
            }

            int basePrice = buyPrice;
            // The non-faction price comes from MarketTweak.GetSellPrice, using the buy price, this
            // node, the goods' source level category and the settlement level.
            int basePriceForNonFaction = MarketTweak.GetSellPrice(basePrice, this, goods.GetID(), false, goods.GetSourceLevelCategory(this), this.GetSettlementLevel(), false);
            // Logs a warning only; the price is kept. It fires when the buy price is above half
            // the catalog value of one slot. For example, a price of 10 with 20 per slot warns
            // above 100.
            if (buyPrice > goods.price * goods.qtyPerSlot * 0.5f)
                UnityEngine.Debug.LogWarning("price for " + goods.GetName() + " is " + buyPrice.ToString() + " in " + GetName());
            MarketProduct mp = new MarketProduct(MarketCategory.Cargo, goods, qty, qtyRange, defQtyRange, basePrice, basePriceForNonFaction, sellPrice);
            products.Add(mp);
            // Only goods with both prices positive go into lastMarketList.
            if(mp.buyPrice > 0 && mp.sellPrice > 0)
                AddLastMarket(goods, daystamp, basePrice, basePriceForNonFaction, qty);
        }
        // Offers are generated only for the live day, not when a past day is being rebuilt.
        if(daystamp == game.calendar.GetDayStamp())
            GenerateNewOffers(true);
        foreach (Equipment equipment in Equipment.GetPool())
        {
            GetWareAtDay(equipment.GetID(), daystamp, out buyPrice, out sellPrice, out qty, out qtyRange, out defQtyRange);
            if (Game.IsPrologue() && this.GetUID() == "nod5n8z3KmLqu035000y" && equipment.GetID() == "recHULW7KmxoKAk0e")
            {
                qty = 1;
                buyPrice = 80;
            }
            int basePrice = buyPrice;
            int basePriceForNonFaction = MarketTweak.GetSellPrice(buyPrice, false, this.GetSettlementLevel());
            // Equipment stock is capped at 3, with a warning.
            if (qty > 3)
            {
                UnityEngine.Debug.LogWarning(equipment.GetName() + " qty higher than 3 vs " + qty.ToString());
                qty = 3;
            }
            MarketProduct mp = new MarketProduct(MarketCategory.Equipment, equipment, qty, qtyRange, basePrice, basePriceForNonFaction);
            products.Add(mp);
        }
    }
    /// <summary>
    /// Returns the first record for uid, or null.
    /// </summary>
    public LastMarket FindLastMarket(string uid)
    {
        foreach (LastMarket mh in lastMarketList)
            if (mh.uid == uid)
                return mh;
        return null;
    }
    private void AddLastMarket(Goods goods, int daystamp, int buyPrice, int sellPrice, int qty)
    {
        if (!goods.IsSupply() && buyPrice == 1)
            return; // For prison without prisoners
        // Keeps one record per goods: it is created on first sight and refreshed after that.
        LastMarket mh = FindLastMarket(goods.GetID());
        if(mh == null)
        {
            lastMarketList.Add(new LastMarket(goods, daystamp, buyPrice, sellPrice, qty));
            return;
        }
        mh.Refresh(daystamp, buyPrice, sellPrice, qty);
    }
    /// <summary>
    /// Converts an older history list. For each goods in the pool, it scans from the end and keeps
    /// only the last matching entry. Goods with no entry get no record.
    /// </summary>
    public void LoadOldMarketHistoryList(List<MarketHistory> marketHistoryList)
    {
        lastMarketList = new List<LastMarket>();
        foreach (Goods goods in Goods.GetPool())
        {
            for(int i = marketHistoryList.Count - 1; i >= 0; i--)
            {
                MarketHistory mh = marketHistoryList[i];
                if (mh.uid == goods.GetID())
                {
                    lastMarketList.Add(new LastMarket(goods, mh.daystamp, mh.buyPrice, mh.sellPrice, mh.qty));
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Forces a rebuild at the given day count, bypassing both the staleness check and the
    /// newer-market guard. This also stores that day's cargo in lastMarketList.
    /// </summary>
    public void GenerateMissingGoodsPriceHistory(int marketGenerateDay)
    {
        UnityEngine.Debug.Log("node.GenerateMissingGoodsPriceHistory (" + GetName() + ") lastMarketPriceDayStamp=" + marketGenerateDay.ToString());
        GenerateOrRefreshProducts(false, marketGenerateDay, true);
    }
    /// <summary>
    /// Uses the given list as it is, with an empty list in place of null so later lookups can
    /// iterate it.
    /// </summary>
    public void LoadLastMarket(List<LastMarket> lastMarketList)
    {
        this.lastMarketList = lastMarketList;
        if (this.lastMarketList == null)
            this.lastMarketList = new List<LastMarket>();
    }
    public List<LastMarket> GetLastMarketList()
    {
        return this.lastMarketList;
    }
    /// <summary>
    /// Drifts quantities instead of rebuilding. First it prunes stale faction offers. Then each
    /// product steps once per elapsed day, or only once when its quantity is already in its default
    /// range. Cargo moves toward the middle of its default range. Faction buy offers may gain
    /// stacks, and equipment may change by one. Quantities are floored at 0, cargo prices and
    /// history are updated, and the list is re-sorted.
    /// </summary>
    private void RefreshProductQtys(int days = 1)
    {
        int lastDay = GetMarketGenerateDay();
        // Moves the market stamp to today, only forward, before the drift.
        UpdateMarketGenerateDay();

        List<Faction> factions = new List<Faction>();
        // Removes invalid faction offers and, because regenerate is true, may generate new ones
        // for the affected factions before this pass.
        RefreshAvailOffers(true);
        foreach (MarketProduct prod in products)
        {
            int daysToGenerate = days;
            int chance = 0;
            float defMin, defMax;
            prod.defQtyRange.GetFloatRange(out defMin, out defMax);
            float defAvgRange = (defMin + defMax) / 2f;

            // When the quantity is already inside the default range, per TestRangeFloat, only one
            // day of drift is applied however many days have passed.
            bool atDefQty = prod.defQtyRange.TestRangeFloat(prod.qty, true);
            if (atDefQty)
                daysToGenerate = 1;
            if (prod.category == MarketCategory.Faction)
            {
                factions.Add(prod.faction);
                if (!prod.buy)
                    continue;
                // Faction buy offers instead count days since the faction's last offer generation,
                // at least 1.
                daysToGenerate = Mathf.Max(1, game.calendar.GetDayCount() - GetOfferGenerateDay(prod.faction));
                int stackSize = prod.goods.GetStackSize();
                int lastOffer = 0;
                // defMax becomes the number of extra stacks still allowed. For example, a max of 5
                // with 40 units at stack size 20 leaves 3.
                defMax -= prod.qty / stackSize;
                for (int i = 0; i < daysToGenerate; i++)
                {
                    // Two chances per day to add a stack, passed to Game.Test as 15 times the
                    // average range and as the average itself; an average of 2 gives 30 and 2.
                    if (Game.Test(Mathf.RoundToInt(15f * defAvgRange)))
                        lastOffer++;
                    if (Game.Test(Mathf.RoundToInt(defAvgRange)))
                        lastOffer++;
                    // Once past the allowed count, the gain is clamped and the loop stops.
                    if (lastOffer > defMax)
                    {
                        lastOffer = (int)defMax; // Because of local faction factor
                        break;
                    }
                }
                if(lastOffer > 0)
                    prod.qty += lastOffer * stackSize;
            }
            if (prod.category == MarketCategory.Cargo)
            {
                for (int i = 0; i < daysToGenerate; i++)
                {
                    // A random reference from the default range is averaged with the stock, with
                    // half the reference as a floor. At or below the range midpoint the step is
                    // positive, and above it negative.
                    float refQty = prod.defQtyRange.GetRandomFloat();
                    float avgQty = Mathf.Max((prod.qty + refQty) / 2f, refQty / 2f);
                    float sign = avgQty <= defAvgRange ? 1 : -1;
                    if (avgQty > 1)
                        sign *= MarketTweak.RefreshQtyRate; // In case of blocked supply chain, we don't want to damage the avgQty too much
                    if (atDefQty && avgQty >= 10) // In case of long way travel
                        sign *= 0.5f;
                    // Example: stock 2, reference 10 and midpoint 8 give an average of 6 and sign
                    // +1. At a RefreshQtyRate of 0.5 that becomes round(3) = 3.
                    chance = Mathf.RoundToInt(sign * avgQty);
                    // For small stock and a small range: below an average range of 1, a random 1
                    // to qty−1 (at least 1) is removed. Otherwise two coin flips add −1, 0 or +1
                    // to the step.
                    if (prod.qty < 5 && defAvgRange < 5f)
                    {
                        if (defAvgRange < 1f)
                            chance = -Game.GetRandom(1, Mathf.Max(1, prod.qty - 1));
                        else
                        {
                            chance += Game.Test(50) ? -1 : 0;
                            chance += Game.Test(50) ? 0 : 1;
                        }
                    }
                    prod.qty += chance;
                }
            }
            if (prod.category == MarketCategory.Equipment) { 
                // The chance grows with stock, as (qty+1) × RefreshQtyRate × 100. Stock 1 at a
                // rate of 0.1 gives 20. When it passes, stock rises by 1 if a random default-range
                // value is at least 0.9 above it. Otherwise it falls by 1 only while above 1.
                if (Game.Test(Mathf.RoundToInt(((prod.qty + 1) * MarketTweak.RefreshQtyRate) * 100)))
                {
                    float refQty = prod.defQtyRange.GetRandomFloat();
                    if (refQty - prod.qty > 0.9f) chance = 1;
                    else if (prod.qty > 1) chance = -1;
                    prod.qty += chance;
                    if (prod.qty > 3)
                    {
                        Debug.LogWarning(prod.equipment.GetName() + " qty higher than 3 vs " + prod.qty.ToString());
                        prod.qty = 3;
                    }
                }
            }
            // Floors every category at 0, including after the random removals above.
            prod.qty = Mathf.Max(0, prod.qty);
            if (prod.category == MarketCategory.Cargo)
            {
                // Cargo prices are recomputed through the market UI only when that UI exists.
                if(game.caravan.marketUI != null)
                    game.caravan.marketUI.UpdateGoodsPrice(prod);
                // Add the history of this goods
                if (prod.buyPrice > 0 && prod.sellPrice > 0)
                {
                    if (prod.buyPrice > prod.goods.price * prod.goods.qtyPerSlot * 0.5f)
                        UnityEngine.Debug.LogWarning("price for " + prod.goods.GetName() + " is " + prod.buyPrice.ToString() + " in " + GetName());
                    AddLastMarket(prod.goods, game.calendar.GetDayStamp(), prod.buyPrice, prod.sellPrice, prod.qty);
                }
            }
        }
        // The list holds one entry per faction offer product, so a faction with several offers is
        // refreshed once for each.
        foreach (Faction faction in factions)
            UpdateOfferGenerateDay(faction);
        SortProducts();
    }
    /// <summary>
    /// Also records dayCount as the last known price day. When the market is not stale and not
    /// forced, only quantities drift. That is 1 day on a new-day tick, otherwise the days since the
    /// market stamp, and nothing when that is below 1, such as on a same-day revisit. Stale or
    /// forced markets are rebuilt at dayCount.
    /// </summary>
    public void GenerateOrRefreshProducts(bool newday, int simulatedDay = -1, bool force = false)
    {
        int dayCount = simulatedDay == -1 ? game.calendar.GetDayCount() : simulatedDay;

        // For market price cache info
        this.UpdateLastKnownMarketPriceDay(dayCount);
        bool IsNeedGenerateProd = force || IsNeedGenerateProducts(dayCount);
        Console.Debug("node.GenerateOrRefreshProducts (" + GetName() + ") newday=" + newday.ToString() + " need=" + IsNeedGenerateProd.ToString());

        if (!IsNeedGenerateProd)
        {
            int days = newday ? 1 : dayCount - GetMarketGenerateDay();
            Console.Debug("node.GenerateOrRefreshProducts (" + GetName() + ") newday=" + newday.ToString() + " days=" + days.ToString());
            if (days >= 1)
                RefreshProductQtys(days);
            return;
        }
        GenerateProductsAtDay(dayCount, force);
    }
    /// <summary>
    /// Rebuilds for today without forcing, so the newer-market guard still applies.
    /// </summary>
    private void GenerateProducts()
    {
        GenerateProductsAtDay(Game.game.calendar.GetDayCount(), false);
    }
    /// <summary>
    /// Unless forced, does nothing when the stored market day is later than dayCount, so a replay
    /// of an earlier day cannot replace a newer market. Otherwise it stamps the day, rebuilds and
    /// sorts.
    /// </summary>
    private void GenerateProductsAtDay(int _dayCount = -1, bool force = false)
    {
        int dayCount = _dayCount == -1 ? Game.game.calendar.GetDayCount() : _dayCount;
        if(!force && GetMarketGenerateDay() > dayCount)
            return;
        UpdateMarketGenerateDay(dayCount);
        GenerateMarket(dayCount);
        SortProducts();
    }
    public void RefreshAvailRumors()
    {
        // Iterates backwards so that removing an entry does not shift unvisited ones.
        for (int i = rumors.Count - 1; i >= 0; i--)
        {
            Rumor curr = rumors[i];
            if (!curr.IsAvailable())
                rumors.Remove(curr);
        }
    }
    /// <summary>
    /// Removes passengers who are unavailable or who fail a destination check, in a backwards pass.
    /// A destination fails when it is missing, is this node, is at distance 0, is not set, or fails
    /// the build's access test. The last two kinds of removal log a warning.
    /// </summary>
    public void RefreshAvailPassengers()
    {
        for (int i = passengers.Count - 1; i >= 0; i--)
        {
            Passenger cur = passengers[i];
            if (!cur.IsAvailable())
                passengers.Remove(cur);
            else if (cur.GetDestNode() == null || cur.GetDestNode() == this || cur.GetDistance() == 0 || !cur.HasDestination())
            {
                Debug.LogWarning("Destination node issue for passenger " + cur.GetUID() + " on " + GetName());
                passengers.Remove(cur);
            }
            else if (cur.GetDestNode() != null && !Game.build.TestAccess(cur.GetDestNode().access))
            {
                Debug.LogWarning("Destination node (" + cur.GetDestNode()?.ToString() + ") not in " + Game.build.BuildAccess.ToString() + " build for passenger " + cur.GetUID() + " on " + GetName());
                passengers.Remove(cur);
            }
        }
    }

    /// <summary>
    /// Walks faction offers backwards and drops those failing the contraband, size, reputation,
    /// tier or value checks, collecting factions that need new offers. With generateNewAsWell,
    /// factions with a positive trade tier but no current offers are collected too. Each collected
    /// faction's offer stamp is reset, and with regenerate new offers are generated for exactly
    /// those factions.
    /// </summary>
    public void RefreshAvailOffers(bool regenerate, bool generateNewAsWell = false)
    {
        List<Faction> regen_factions = new List<Faction>();
        for (int i = products.Count - 1; i >= 0; i--)
        {
            MarketProduct cur = products[i];
            if (cur.category == MarketCategory.Faction)
            {
                if (cur.goods.contraband && !cur.faction.GetContrabandSell())
                    products.Remove(cur);
                if (cur.normalizedPrice > 49)
                    products.Remove(cur); // We don't need big wander offer
                if (GetFactionLevel(cur.faction) < 1)
                    products.Remove(cur); // In case of too low reputation
                bool reacher_offer = false;
                int trade_offer_tier = cur.faction.GetTradeOfferTier(out reacher_offer);
                // Example with an offer of tier 3: a faction now at tier 1 loses it and
                // regenerates; at tier 2 with stock left, it is kept and the faction regenerates;
                // at tier 4, the faction regenerates.
                if (cur.offerTier != trade_offer_tier)
                {
                    if (trade_offer_tier < 1 || cur.offerTier - trade_offer_tier > 1)
                    {
                        products.Remove(cur); //This offer is no longer available (reputation lost, war, captured)
                        if (!regen_factions.Contains(cur.faction)) regen_factions.Add(cur.faction);
                    }
                    else if (cur.offerTier - trade_offer_tier > 0 && cur.qty != 0)
                    {
                        if (!regen_factions.Contains(cur.faction)) regen_factions.Add(cur.faction); //New offers should be generated in one-level-lower trade offer tier.
                    }
                    else if (trade_offer_tier>cur.offerTier && !regen_factions.Contains(cur.faction))
                        regen_factions.Add(cur.faction); //Upgrade offers to even higher tier
                }
                // If faction offer is not valuable vs money, we remove it

                if ( cur.normalizedPrice > 2 + (cur.buyPrice - cur.sellPrice)*(cur.buy?1:-1) / MarketTweak.GetReputationToMoney(1))
                {
                    // The reputation cost may exceed 2 by at most the money advantage converted at
                    // the level-1 rate. That advantage is buyPrice minus sellPrice for buy offers
                    // and the reverse for sell offers. For example, an advantage of 300 at 100 per
                    // point allows a cost of up to 5.
                    Debug.Log("reputation cost for faction offer too high. Reputation=" + cur.normalizedPrice 
                        + " vs " + ((cur.buyPrice - cur.sellPrice) * (cur.buy ? 1 : -1) / MarketTweak.GetReputationToMoney(1)) + " [discount=" + ((cur.buyPrice - cur.sellPrice) * (cur.buy ? 1 : -1)).ToString() 
                        + " / lvl1 exchange=" + MarketTweak.GetReputationToMoney(1) + "]");
                    products.Remove(cur);
                }
            }
        }
        if (generateNewAsWell)
        {
            bool reacher_offer = false;
            foreach (Faction faction in Faction.GetPool())
                if (faction.GetTradeOfferTier(out reacher_offer) > 0 && CountFactionOffers(faction) == 0)
                    if (!regen_factions.Contains(faction)) regen_factions.Add(faction);
        }
        if (regen_factions.Count > 0)
        {
            foreach (Faction regen_faction in regen_factions)
                UpdateOfferGenerateDay(regen_faction, true);
            if (regenerate)
                GenerateNewOffers(false, regen_factions);
        }
    }
    /// <summary>
    /// Runs a backwards pass over task instances. With a regenTaskType, it removes only tasks of
    /// that type and checks nothing else. Otherwise it removes invalid or unavailable tasks. On
    /// first entry it also removes tasks whose target node is reserved by GetUsedTargetNodes, or
    /// whose marker node is among the caravan's marker nodes. A removed task's passenger is
    /// re-initialized when the task is not active.
    /// </summary>
    public void RefreshAvailTasks(TaskType regenTaskType = TaskType.None, bool firstEnter = false)
    {
        List<Node> reservedNode;
        List<Node> reservedTaskTargetNode = GetUsedTargetNodes(out reservedNode, true);
        // Marker nodes are fetched only on first entry; otherwise the list stays empty.
        List<Node> reservedMarkerNode = firstEnter?Game.game.caravan.GetMarkerNodes(firstEnter):new List<Node>();
        for (int i = taskInstances.Count - 1; i >= 0; i--)
        {
            bool removeTask = false;
            TaskInstance taskInstance = taskInstances[i];
            if (regenTaskType != TaskType.None)
            {
                if (regenTaskType == taskInstance.taskType)
                    removeTask = true;
            }
            else if (!taskInstance.IsValid())
                removeTask = true;
            else if (!taskInstance.IsAvailable())
                removeTask = true;
            else if (firstEnter)
            {
                if (taskInstance.targetNodes != null)
                {
                    foreach (Node curr in taskInstance.targetNodes)
                    {
                        foreach (Node node in reservedTaskTargetNode)
                        {
                            if (node == curr)
                            {
                                Debug.Log(taskInstance.GetUID() + " removed due to targetNode match for " + curr.GetName());
                                removeTask = true;
                                // This break leaves only the innermost loop; the task is already
                                // marked for removal.
                                break;
                            }
                        }
                    }
                }
                Node markerNode = taskInstance.GetMarkerNode(true);
                if (markerNode != null)
                {
                    foreach (Node node in reservedMarkerNode)
                    {
                        if (node == markerNode)
                        {
                            Debug.Log(taskInstance.GetUID() + " removed due to markerRandomNode match for " + markerNode.GetName());
                            removeTask = true;
                            break;
                        }
                    }
                }
            }
            if (removeTask)
            {
                taskInstances.Remove(taskInstance);
                if(taskInstance.passenger!=null && !taskInstance.IsActive())
                    taskInstance.passenger.Initialize();
            }
        }
        
    }
    /// <summary>
    /// The excess is the faction's tasks plus planned new ones minus settlementdefault. For
    /// example, 4 + 2 − 5 removes 1. Tasks are picked from a shuffled copy, so random tasks of that
    /// faction, and of that type unless it is None, are removed until the excess reaches 0.
    /// </summary>
    public void RemoveTaskIfNeeded(Faction faction, TaskType taskType, int settlementdefault, int numberOfNewTasks = 0)
    {
        int tasksToRemove = CountTaskInstances(faction) + numberOfNewTasks - settlementdefault;
        if (tasksToRemove < 1)
            return;
        if (Game.build.IsDebug()) Debug.Log("tasksToRemove=" + tasksToRemove.ToString() + " CountTaskInstances(faction)=" + CountTaskInstances(faction).ToString() + " " + faction.GetName(false) + " numberOfNewTasks=" + numberOfNewTasks.ToString() + " settlementdefault=" + settlementdefault.ToString() + " taskType=" + taskType.ToString());
        // Shuffles a copy, so taskInstances keeps its order and removing from it does not disturb
        // this loop.
        List<TaskInstance> taskInstanceShuffleList = new List<TaskInstance>();
        foreach (TaskInstance TI in taskInstances)
            taskInstanceShuffleList.Add(TI);
        ListExtensions.Shuffle<TaskInstance>(taskInstanceShuffleList);
        for (int i = taskInstanceShuffleList.Count - 1; i >= 0; i--)
        {
            TaskInstance cur = taskInstanceShuffleList[i];
            if (taskType == TaskType.None || cur.taskType == taskType)
            {
                if (cur.faction == faction)
                {
                    taskInstances.Remove(cur);
                    if (cur.passenger != null && !cur.IsActive())
                        cur.passenger.Initialize();
                    tasksToRemove--;
                }
                if (tasksToRemove < 1)
                    break;
            }
        }
    }
    /// <summary>
    /// A null faction counts every task.
    /// </summary>
    public int CountTaskInstances(Faction faction = null)
    {
        int taskCount = 0;
        if (faction == null)
            return taskInstances.Count;
        foreach (TaskInstance ti in taskInstances)
            if (ti.faction == faction)
                taskCount++;
        return taskCount;
    }
    /// <summary>
    /// Matches by reference.
    /// </summary>
    private bool IsRumorListed(Rumor checkrumor)
    {
        foreach(Rumor rumor in rumors)
            if(rumor == checkrumor)
                return true;
        return false;
    }
    /// <summary>
    /// Matches by full name, so a different passenger object with the same name counts as listed.
    /// </summary>
    private bool IsPassengerListed(Passenger checkpass)
    {
        foreach (Passenger pass in passengers)
            if (pass.GetFullName() == checkpass.GetFullName())
                return true;
        return false;
    }
    /// <summary>
    /// Counts the faction's trade tasks by type from the caravan's current node's task list, not
    /// this node's. Tasks without a tradeTask, or of other types, are skipped.
    /// </summary>
    private void GetListedTradeTaskTypes(Faction faction, out int supplyRunTasks, out int procureTasks, out int restockTasks, out int  distributeTasks)
    {
        supplyRunTasks = 0;
        procureTasks = 0;
        restockTasks = 0;
        distributeTasks = 0;
        foreach(TaskInstance ti in game.caravan.curNode.taskInstances)
        {
            if (ti.faction != faction) continue;
            if (ti.tradeTask == null) continue;
            switch (ti.tradeTask.type)
            {
                case TradeTaskType.SupplyRun:
                    supplyRunTasks++;
                    break;
                case TradeTaskType.ProcurementJob:
                    procureTasks++;
                    break;
                case TradeTaskType.RestockErrand:
                    restockTasks++;
                    break;
                case TradeTaskType.DistributionRun:
                    distributeTasks++;
                    break;
            }
        }
    }

}
