/*
 * Defines HFChance, the bundle of odds and supply range shared with foraging, along with the
 * hunting tuning values. CalculateHuntingChances derives the four hunting shares and a supply cap
 * from the node's hunting roll values, the caravan's Scout, Morale and HuntingBase properties and
 * the Venatoris role. It returns a certain fail when the node has no positive roll value.
 * GetHFGoodsCollection picks the goods a hunt or forage yields from the current node's regions,
 * and GetNodeHuntingForagingModifier maps a region factor to a min/max pair.
 */
using System.Linq;
using UnityEngine;

public class HFChance
{
    public HFType type;
    public CriticalTest criticalTest;
    public int minValue, maxValue;

    /// <summary>
    /// minValue and maxValue are the supply range carried with the roll. Both calculators in this
    /// code leave the minimum at 0.
    /// </summary>
    public HFChance(HFType type, CriticalTest criticalTest, int minValue = 0, int maxValue = 0)
    {
        this.type = type;
        this.criticalTest = criticalTest;
        this.minValue = minValue;
        this.maxValue = maxValue;
    }
}

public class HuntingTweak
{
    // Visual

    public static string HuntingForagingTitle = "Acquire Supplies";
    public static string OddJobsTitle = "Odd Jobs";

    // Chances

    public static int CritFailScoutLossMinPercent = 0;
    public static int CritFailScoutLossMaxPercent = 100;
    public static int FailScoutLossMinPercent = 0;
    public static int FailScoutLossMaxPercent = 25;

    public static float ScoutFactorBase = 20;
    public static float ScoutFactor = 2.5f;
    public static float MaxSupplyFactor = 28;
    public static float MinPercent = 0.05f;
    public static float MaxPercent = 0.55f;
    public static float MinPercentVenatoris = 0.2f;
    public static float MaxPercentVenatoris = 0.6f;
    public static float CritSuccessDiv = 4;
    public static float CritSuccessDivVenatoris = 3;
    public static float CritFailDiv = 2;
    public static float CritFailDivVenatoris = 1;

    public static float ChanceDecreaseFail = 0.7f;
    public static float ChanceDecreaseSuccess = 0.4f;
    public static float ChanceDecreaseCriticalSuccess = 0.25f;

    public static int HuntingMoveCost = 2;
    public static int HuntingVigorCost = 1;

    /// <summary>
    /// Factor 1, and any factor outside 1 to 5, gives 0/0. Higher factors widen the max from 0.25
    /// up to 0.6, while the min stops rising at 0.15.
    /// </summary>
    public static void GetNodeHuntingForagingModifier(int regionfactor, out float min, out float max)
    {
        switch (regionfactor)
        {
            case 1:
                min = 0f;
                max = 0f;
                break;
            case 2:
                min = 0.1f;
                max = 0.25f;
                break;
            case 3:
                min = 0.15f;
                max = 0.35f;
                break;
            case 4:
                min = 0.15f;
                max = 0.5f;
                break;
            case 5:
                min = 0.15f;
                max = 0.6f;
                break;
            default:
                min = 0f;
                max = 0f;
                break;
        }
    }

    /// <summary>
    /// Walks the current node's regions in order and takes the goods of the first region found in
    /// the hunting or foraging table. Later matching regions are never consulted.
    /// </summary>
    public static Goods GetHFGoodsCollection(bool hunting)
    {
        Goods resource = null;
        foreach (Region region in Game.game.caravan.curNode.GetRegions())
        {
            if (hunting)
            {
                switch (region.GetUID())
                {
                    case "regc7593RiuE9be1e002":
                        resource = Goods.FindByUID("recxn5ESSNCsMIBeY");
                        break;
                    case "reg2ccR3LeQM869c602Q":
                        resource = Goods.FindByUID("recwQOd8WchagDcDr");
                        break;
                    case "regg3UN3Ldwu184d8007":
                        resource = Goods.FindByUID("reckFlWvJvYwZE9In");
                        break;
                }
            }
            else
            {
                switch (region.GetUID())
                {
                    case "reg9QeY3LePpq69c602N":
                    case "regDDfb3LgESs69c600G":
                        resource = Goods.FindByUID("recXBbsTcL9QtPzPM");
                        break;
                }
            }

            // If the region is good for hunting or foraging then stop the loop
            if (resource != null)
                break;
        }

        // If it's not good for foraging return the default for gatherable foods, otherwise hunting
        if (resource == null)
            resource = hunting ? Goods.FindByUID("recN3mY5kNNaEVqPo") : Goods.FindByUID("rec16RnDlcIkslmQA");

        return resource;
    }

    public static HFChance CalculateHuntingChances(Node node = null)
    {
        int critFailChance = 0;
        int failChance = 100;
        int successChance = 0;
        int critSuccessChance = 0;
        int minValue = 0;
        int maxValue = 0;

        HFNodeChance huntingNodeChance = node != null ? node.GetHuntingChance() : Game.game.caravan.curNode.GetHuntingChance();

        if (huntingNodeChance != null && huntingNodeChance.rnd > 0)
        {
            // A node max of 0 zeroes the cap, which makes the scout-based term of maxValue 0.
            float maxCap = huntingNodeChance.max == 0 ? 0 : 1 + (huntingNodeChance.rnd / 2);
            float scout = Game.game.caravan.GetProperty(Prop.Scout, true);
            int morale = Game.game.caravan.GetProperty(Prop.Morale, true);
            bool venatoris = Game.game.caravan.role.HasRole(RoleType.Venatoris);

            // Low morale adds to the critical-fail numerator: morale 2 without Venatoris gives 2 +
            // 2 = 4.
            float critFail = (venatoris ? CritFailDivVenatoris : CritFailDiv) + (morale < 4 ? 4 - morale : 0);
            float critSuccess = venatoris ? CritSuccessDivVenatoris : CritSuccessDiv;
            float maxPercent = (venatoris ? MaxPercentVenatoris : MaxPercent);
            maxPercent = Mathf.Min(maxPercent, (2 * maxPercent + huntingNodeChance.max) / 3);
            // This is a weighted average rather than a floor, so the node min pulls the minimum
            // toward itself: a base of 0.05 with a node min of 0.15 gives 0.25 / 3 ≈ 0.083.
            float minPercent = (2 * (venatoris ? MinPercentVenatoris : MinPercent) + huntingNodeChance.min) / 3;

            float huntingFactor = 0.25f + (Game.game.caravan.GetProperty(Prop.HuntingBase, true) / 50f);
            // No scouts gives a factor of 0, so the success share falls back to minPercent.
            float scoutFactor = scout > 0 ? Mathf.Pow(1 + (scout / 10f), 0.3f) : 0;
            // Morale 4 gives exactly 1, and lower morale gives less than 1.
            float moraleFactor = Mathf.Pow(((morale + 1) / 5f), 0.15f);

            float successChance_ = huntingFactor * huntingNodeChance.rnd * scoutFactor * moraleFactor;

            // Takes the smallest of 999, a node-based ceiling and a scout-based term. Scout 10
            // with a cap of 1.5 gives 1.5 × 10^0.99 × 28 ≈ 410.
            maxValue = Mathf.RoundToInt(Mathf.Min(new float[] { 999, (huntingNodeChance.max + huntingNodeChance.rnd / 8) * MaxSupplyFactor * 150, maxCap * Mathf.Pow(scout, 1 - (scout / 1000f)) * MaxSupplyFactor }));
            // The max is applied last, so maxPercent wins if it is below minPercent.
            float successPercent = Mathf.Min(Mathf.Max(successChance_, minPercent), maxPercent);

            // Critical fail falls as success rises: a numerator of 4 with success 0.4 gives 10,
            // and with success 0.1 gives 40.
            critFailChance = Mathf.RoundToInt(critFail / successPercent);
            // With divisor 4 and success 0.4, critical success is 10, success is round(80 × 0.4) =
            // 32, and fail takes the remaining 48.
            critSuccessChance = Mathf.RoundToInt((100f * successPercent) / critSuccess);
            successChance = Mathf.RoundToInt((100 - critFailChance - critSuccessChance) * successPercent);

            failChance = 100 - successChance - critFailChance - critSuccessChance;

            if (Game.IsTest())
            {
                if (critFailChance + critSuccessChance + successChance + failChance != 100)
                {
                    Debug.Log("Hunting chances do not add up to 100. " +
                        "critFailChance=" + critFailChance + " " +
                        "critSuccessChance" + critSuccessChance + " " +
                        "successChance=" + successChance + " " +
                        "failChance=" + failChance + " " +
                        "Total=" + (critFailChance + critSuccessChance + successChance + failChance));
                }
            }
        }

        return new HFChance(HFType.Hunting, new CriticalTest(critFailChance, failChance, successChance, critSuccessChance), minValue, maxValue);
    }
}
