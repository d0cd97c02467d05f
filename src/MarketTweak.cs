using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Market tuning: local stock and prices of goods, equipment and crew, imports, sell rates,
/// faction reputation worth and node conditions. Goods stock is counted in units, a stack being
/// the goods' qtyPerSlot.
/// </summary>
public class MarketTweak
{
    /// <summary>
    /// Movement points of a day's travel.
    /// </summary>
    public static int MovementPointPerDays = 12;

    public static int GenerateMarketAfterDays = 30;
    public static int GenerateMansioAfterDays = 7;
    public static int MaximumImportNodes = 3;
    /// <summary>
    /// Share of the stock that a day's refresh moves toward the usual stock.
    /// </summary>
    public static float RefreshQtyRate = 0.1f;
    public static float DynamicPriceRangeFactor = 0.5f;
    public static float DynamicPriceElasticityFactor = 1.5f;
    /// <summary>
    /// Share of the usual stock that the stock of a day may differ by.
    /// </summary>
    public static float QtyRangeRate = 0.3f;
    /// <summary>
    /// Share of the price added by each day of an import's travel, for the cheapest goods; the
    /// most valuable stacks pay half of it.
    /// </summary>
    public static float ImportPricePerDay = 0.04f;

    // Sell rate: the share of the price a market pays
    public static float BaseSellRate = 0.5f;
    public static float SellRatePerLevel = 0.03f;
    public static float SellRatePerDemand = 0.04f;
    public static float MaxSellRate = 0.9f;
    public static float ContrabandSellRate = 0.85f;
    public static float BeastBaseSellRate = 0.6f;
    public static float ReputationToMoneyPerTier = 8f;

    // Node conditions
    public static float MaxNodeConditionRate = 0.3f;
    public static int ConditionRenewChance = 10;
    public static int ConditionUpdateMinDays = 10;
    public static int ConditionUpdateMaxDays = 30;
    public static int ConditionMinDuration = 10;
    public static int ConditionMaxDuration = 25;
    public static int ConditionMinProtection = 10;
    public static int ConditionMaxProtection = 20;
    public static int NodeConditionDaysHistory = 180;

    // The prologue's first market, and what the tutorial asks the player to hold before leaving
    public static int PrologueSupplyMinQty = 100;
    public static int PrologueSupplyMaxQty = 200;
    public static int PrologueSupplyPrice = 2;
    public static int PrologueMetalQty = 10;
    public static int PrologueMetalPrice = 15;
    public static int PrologueMetalLeaveQty = 5;
    public static int PrologueSupply = 150;

    // By SourceLevelCategory: None, MainSource, Surplus, SelfSufficient, NeedABitMore, Partial,
    // Dependent, FullyDependent, NotMuchInterest, OnDemand, NotOnSupply, NotOnDemand, Food
    private static readonly float[] SourcePriceFactors = { 1f, 0.7f, 0.8f, 0.95f, 1.05f, 1.1f, 1.25f, 1.4f, 0.9f, 1.3f, 1.5f, 0.85f, 1f };
    private static readonly float[] LocalStacks = { 0f, 12f, 9f, 6f, 4f, 3f, 1f, 0f, 2f, 1f, 0f, 1f, 5f };
    private static readonly float[] ImportStacks = { 0f, 0f, 0f, 0f, 0f, 0f, 3f, 2f, 0f, 2f, 1f, 0f, 0f };
    private static readonly int[] Demands = { 2, 0, 1, 2, 3, 3, 4, 5, 1, 5, 4, 0, 3 };

    /// <summary>
    /// Categories whose goods the settlement brings in from the nearest producers.
    /// </summary>
    public static bool IsImportCategory(SourceLevelCategory category)
    {
        return category == SourceLevelCategory.Dependent || category == SourceLevelCategory.FullyDependent
            || category == SourceLevelCategory.OnDemand || category == SourceLevelCategory.NotOnSupply;
    }

    private static float GetSettlementSizeFactor(SettlementType settlementType)
    {
        switch (settlementType)
        {
            case SettlementType.City: return 1.5f;
            case SettlementType.Town:
            case SettlementType.Harbour: return 1.2f;
            case SettlementType.Village: return 0.8f;
            case SettlementType.OasisCamp: return 0.6f;
            case SettlementType.Encampment: return 0.5f;
            default: return 0f;
        }
    }

    private static float GetRarityQtyFactor(WareRarity rarity)
    {
        switch (rarity)
        {
            case WareRarity.Ample: return 1.5f;
            case WareRarity.Limited: return 0.6f;
            case WareRarity.Rare: return 0.35f;
            case WareRarity.VeryRare: return 0.2f;
            case WareRarity.UltraRare: return 0.1f;
            default: return 1f;
        }
    }

    /// <summary>
    /// How a node condition changes the price and the stock of a goods (of any ware when goods is
    /// null).
    /// </summary>
    private static void GetConditionFactors(NodeCondition condition, Goods goods, out float price, out float qty)
    {
        GoodsCatGroup group = goods ? goods.GetCategoryGroup() : GoodsCatGroup.Unknown;
        bool food = group == GoodsCatGroup.Foods;
        price = 1f;
        qty = 1f;
        switch (condition)
        {
            case NodeCondition.MushroomInfection:
            case NodeCondition.MushroomRot:
            case NodeCondition.DeathWatchBeetleAttack:
            case NodeCondition.LowProduction: price = 1.15f; qty = 0.7f; break;
            case NodeCondition.Overflow:
            case NodeCondition.GoodProduction:
            case NodeCondition.TCExtraChitin: price = 0.85f; qty = 1.4f; break;
            case NodeCondition.Prosperity: price = 1.1f; qty = 1.2f; break;
            case NodeCondition.Recession: price = 0.85f; qty = 0.9f; break;
            case NodeCondition.MerkatusGames:
            case NodeCondition.Festivities:
            case NodeCondition.LightFestival: price = food ? 1.2f : 1.05f; qty = food ? 0.85f : 1f; break;
            case NodeCondition.VillaExpansion: price = group == GoodsCatGroup.Raw || group == GoodsCatGroup.Crafted ? 1.15f : 1f; break;
            case NodeCondition.MilitaryDrafting: price = group == GoodsCatGroup.Metals ? 1.25f : 1f; qty = group == GoodsCatGroup.Metals ? 0.8f : 1f; break;
            case NodeCondition.ColdWinter:
            case NodeCondition.FoodShortage: price = food ? 1.3f : 1f; qty = food ? 0.6f : 1f; break;
            case NodeCondition.Famine: price = food ? 1.6f : 1f; qty = food ? 0.3f : 0.9f; break;
            case NodeCondition.SocialDisease:
            case NodeCondition.RunnigBowels:
            case NodeCondition.CrimsonRash: price = 1.05f; qty = 0.85f; break;
            case NodeCondition.Epidemic:
            case NodeCondition.BlackRot: price = 1.2f; qty = 0.6f; break;
            case NodeCondition.SadirarOpensUp:
            case NodeCondition.TectumCarvosUpgrade: price = 0.95f; qty = 1.2f; break;
            case NodeCondition.CommonerStrike:
            case NodeCondition.ConspiringSlaves: price = 1.1f; qty = 0.7f; break;
            case NodeCondition.CommonerRevolt:
            case NodeCondition.SlaveRevolt: price = 1.25f; qty = 0.4f; break;
            case NodeCondition.Inaccessible1: price = 1.1f; qty = 0.8f; break;
            case NodeCondition.Inaccessible2: price = 1.2f; qty = 0.6f; break;
            case NodeCondition.Inaccessible3: price = 1.3f; qty = 0.4f; break;
            case NodeCondition.ClosedOff: price = 1.3f; qty = 0.3f; break;
            case NodeCondition.MarketClosed: qty = 0f; break;
        }
    }

    private static float GetConditionsQtyFactor(List<ConditionEntry> conditions, Goods goods)
    {
        float factor = 1f;
        foreach (ConditionEntry entry in conditions)
        {
            GetConditionFactors(entry.condition, goods, out float price, out float qty);
            factor *= qty;
        }
        return factor;
    }

    private static float GetConditionsPriceFactor(List<ConditionEntry> conditions, Goods goods)
    {
        float factor = 1f;
        foreach (ConditionEntry entry in conditions)
        {
            GetConditionFactors(entry.condition, goods, out float price, out float qty);
            factor *= price;
        }
        return factor;
    }

    /// <summary>
    /// Stock of a goods: 1 and 2 give the bounds of its usual range, 0 the stock of the day (the
    /// middle of the range when simulated), changed by the conditions of the node and, for
    /// imported goods, of the source.
    /// </summary>
    public static int GetLocalQtyGoods(Node node, string uid, int daystamp, bool noImport, List<ConditionEntry> conditions, List<ConditionEntry> importConditions,
        SourceLevelCategory category, SettlementType settlementType, WareRarity rarity, bool contraband, bool simulate, int variant = 0)
    {
        Goods goods = Goods.FindByUID(uid);
        int stackSize = goods ? Mathf.Max(1, goods.GetStackSize()) : 1;
        bool imported = !noImport && IsImportCategory(category);
        float stacks = (imported ? ImportStacks[(int)category] : LocalStacks[(int)category])
            * GetSettlementSizeFactor(settlementType) * GetRarityQtyFactor(rarity) * (contraband ? 0.5f : 1f);
        float min = stacks * (1f - QtyRangeRate) * stackSize;
        float max = stacks * (1f + QtyRangeRate) * stackSize;
        if (variant == 1) return Mathf.RoundToInt(min);
        if (variant == 2) return Mathf.RoundToInt(max);
        float qty = simulate ? (min + max) / 2f : Game.GetFloatRandom(min, max);
        qty *= GetConditionsQtyFactor(conditions, goods);
        if (imported) qty *= GetConditionsQtyFactor(importConditions, goods);
        return Mathf.Max(0, Mathf.RoundToInt(qty));
    }

    /// <summary>
    /// Unit price of a goods before the stock moves it: the base price by how much the settlement
    /// needs it and by its conditions. Imported goods cost what the cheapest source asks with the
    /// travel (importPrice); where import is optional the cheaper of the two holds.
    /// </summary>
    public static int GetLocalPriceGoods(Node node, string uid, int daystamp, bool noImport, List<ConditionEntry> conditions, List<ConditionEntry> importConditions,
        SourceLevelCategory category, SettlementType settlementType, int basePrice, WareRarity rarity, int importLocalPrice, float importPrice, float importDistanceFactor, bool simulate)
    {
        Goods goods = Goods.FindByUID(uid);
        float price = basePrice * SourcePriceFactors[(int)category] * GetConditionsPriceFactor(conditions, goods);
        if (!noImport && importLocalPrice > 0)
        {
            float imported = importPrice > 0f ? importPrice : importLocalPrice * importDistanceFactor;
            price = IsImportCategory(category) ? imported : Mathf.Min(price, imported);
        }
        return Mathf.Max(1, Mathf.RoundToInt(price));
    }

    /// <summary>
    /// Price factor of the travel from a source: each day adds ImportPricePerDay, less for
    /// valuable stacks (stackWorthFactor 0 to 1).
    /// </summary>
    public static float GetImportPriceDistanceFactor(int distance, float stackWorthFactor)
    {
        float days = (float)distance / MovementPointPerDays;
        return 1f + days * ImportPricePerDay * (1f - 0.5f * Mathf.Clamp01(stackWorthFactor));
    }

    /// <summary>
    /// A condition of the importing node on the price (localModifierFactor) and the amount
    /// (localTraitsModifierFactor) of the ware it brings in.
    /// </summary>
    public static void GetImportLocalModifierFactors(NodeCondition condition, string uid, ref float localModifierFactor, ref float localTraitsModifierFactor)
    {
        GetConditionFactors(condition, Goods.FindByUID(uid), out float price, out float qty);
        localModifierFactor *= price;
        localTraitsModifierFactor *= qty;
    }

    public static int GetLocalPriceEquipment(Node node, string uid, List<ConditionEntry> conditions, SettlementType settlementType, int basePrice, int stackSize)
    {
        // Smaller settlements ask more for equipment.
        float sizeFactor = GetSettlementSizeFactor(settlementType);
        float price = basePrice * (sizeFactor > 0f ? 1.2f - 0.15f * sizeFactor : 1.2f) * GetConditionsPriceFactor(conditions, null);
        return Mathf.Max(1, Mathf.RoundToInt(price));
    }

    /// <summary>
    /// Pieces of equipment on sale, at most 3: 1 and 2 give the bounds of the usual range, 0 the
    /// stock of the day.
    /// </summary>
    public static int GetLocalQtyEquipment(Node node, string uid, List<ConditionEntry> conditions, SettlementType settlementType, WareRarity rarity, bool contraband, int stackSize, int variant)
    {
        int max = Mathf.Clamp(Mathf.RoundToInt(2f * GetSettlementSizeFactor(settlementType) * GetRarityQtyFactor(rarity) * (contraband ? 0.5f : 1f)), 0, 3);
        int min = Mathf.Max(0, max - 1);
        if (variant == 1) return min;
        if (variant == 2) return max;
        return Mathf.Clamp(Mathf.RoundToInt(Game.GetRandomIncludeMax(min, max) * GetConditionsQtyFactor(conditions, null)), 0, 3);
    }

    /// <summary>
    /// Price of one crew member or animal at the node's mansio: smaller mansios ask more, and
    /// slaves are cheaper where slavery is common.
    /// </summary>
    public static int GetLocalPriceCrew(Node node, Crew crew)
    {
        float price = crew.price * (1f + (6 - node.GetMansioLevel()) * 0.05f);
        if (crew.prop == Prop.Slave && node.GetSlavery() >= 3) price *= 0.8f;
        return Mathf.Max(1, Mathf.RoundToInt(price));
    }

    /// <summary>
    /// Crew members or animals of a kind for hire or sale at the node's mansio. Slavery 1 forbids
    /// the slave trade; animals of a kind the mansio does not keep are not offered.
    /// </summary>
    public static int GetLocalQtyCrew(Node node, Prop prop, int slavery, BeastType beastType)
    {
        int level = node.GetMansioLevel();
        bool kept = beastType == BeastType.Unknown || node.mansioBeasts.Count == 0 || node.mansioBeasts.Contains(beastType);
        switch (prop)
        {
            case Prop.Fighter:
            case Prop.Outrider: return level;
            case Prop.Scout: return (level + 1) / 2;
            case Prop.Worker: return 2 * level;
            case Prop.Slave: return slavery == 1 ? 0 : level * Mathf.Max(1, slavery);
            case Prop.Mount: return kept ? 2 * level : 0;
            case Prop.Beast: return kept ? level : 0;
            default: return 0;
        }
    }

    /// <summary>
    /// Share of the price that a settlement of this level pays for goods of the category: a
    /// producer pays little, a settlement that needs the goods close to the price.
    /// </summary>
    public static float GetBaseSellRate(int settlementLevel, SourceLevelCategory category)
    {
        return Mathf.Clamp(BaseSellRate + SellRatePerLevel * settlementLevel + SellRatePerDemand * Demands[(int)category], BaseSellRate, MaxSellRate);
    }

    public static float GetPriceSellRate(int settlementLevel, SourceLevelCategory category, float factor, string uid)
    {
        float rate = GetBaseSellRate(settlementLevel, category) * factor;
        Goods goods = Goods.FindByUID(uid);
        if (goods && goods.IsContraband()) rate *= ContrabandSellRate;
        return Mathf.Min(0.95f, rate);
    }

    /// <summary>
    /// What the market pays for goods of unit price price.
    /// </summary>
    public static int GetSellPrice(int price, Node node, string uid, bool isBeast, SourceLevelCategory category, int settlementLevel, bool factionOffer)
    {
        if (isBeast) return GetSellPrice(price, true, settlementLevel);
        float rate = GetPriceSellRate(settlementLevel, category, factionOffer ? 1.1f : 1f, uid);
        return Mathf.Max(price > 0 ? 1 : 0, Mathf.RoundToInt(price * rate));
    }

    /// <summary>
    /// What the market or mansio pays for equipment, crew and animals (isBeast: mounts and
    /// beasts) of price price.
    /// </summary>
    public static int GetSellPrice(int price, bool isBeast, int settlementLevel)
    {
        float rate = Mathf.Min(MaxSellRate, (isBeast ? BeastBaseSellRate : BaseSellRate) + SellRatePerLevel * settlementLevel);
        return Mathf.Max(price > 0 ? 1 : 0, Mathf.RoundToInt(price * rate));
    }

    /// <summary>
    /// Money worth of one reputation point with a faction offer of this tier.
    /// </summary>
    public static float GetReputationToMoney(int tier)
    {
        return ReputationToMoneyPerTier * Mathf.Max(1, tier);
    }

    /// <summary>
    /// For faction offers: rarer goods stand a higher price limit and come in smaller amounts;
    /// contraband more so.
    /// </summary>
    public static void GetRarityModifier(WareRarity rarity, bool contraband, ref float priceLimitFactor, ref float qtyFactor)
    {
        float qty = GetRarityQtyFactor(rarity);
        priceLimitFactor *= 1f / Mathf.Sqrt(qty);
        qtyFactor *= Mathf.Sqrt(qty);
        if (contraband)
        {
            priceLimitFactor *= 1.2f;
            qtyFactor *= 0.7f;
        }
    }

    /// <summary>
    /// Conditions come once the game has gone on for the mode's start period.
    /// </summary>
    public static bool IsEnableConditions()
    {
        int startDay = Game.IsPrologue() ? GeneralSettings.Conditions_StartDayCountPrologue : GeneralSettings.Conditions_StartDayCountVanilla;
        return Game.game.calendar.GetDayCount() >= startDay;
    }

    /// <summary>
    /// Days a new condition lasts (minDays), and the days after that in which no other comes
    /// (maxDays).
    /// </summary>
    public static void GetConditionRandomDuration(out int minDays, out int maxDays)
    {
        minDays = Game.GetRandomIncludeMax(ConditionMinDuration, ConditionMaxDuration);
        maxDays = Game.GetRandomIncludeMax(ConditionMinProtection, ConditionMaxProtection);
    }
}
