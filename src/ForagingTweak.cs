/*
 * Computes the foraging odds and supply cap for a node and returns them as an HFChance holding a
 * CriticalTest. In a settlement camp, with no foragers selected, or on a node without a positive
 * foraging roll value, it returns a certain fail (0/100/0/0) with a zero range. Otherwise the node
 * values, forager workforce, ForagingBase, morale, obedience and the Venatoris role set a success
 * share. That share is clamped, critical bands are split off, and fail takes the rest. Passing all
 * treats both slaves and workers as foraging and passes all to the camp's crew counts.
 */
using System.Linq;
using UnityEngine;

public class ForagingTweak
{
    // Chances

    public static float WorkerSlaveFactorBase = 10;
    public static float WorkerSlaveFactor = 0.5f;
    public static float MaxSupplyFactor = 4;
    public static float MinPercent = 0;
    public static float MaxPercent = 0.6f;
    public static float MinPercentVenatoris = 0.15f;
    public static float MaxPercentVenatoris = 0.6f;
    public static float CritSuccessFactor = 0.1f;
    public static float CritFailFactor = 0.1f;

    public static int ForagingMoveCost = 2;
    public static int ForagingVigorCost = 1;

    public static float ChanceDecreaseFail = 0.7f;
    public static float ChanceDecreaseSuccess = 0.4f;
    public static float ChanceDecreaseCriticalSuccess = 0.25f;

    public static HFChance CalculateForagingChances(bool all = false, Node node = null)
    {
        int critFailChance = 0;
        int failChance = 100;
        int successChance = 0;
        int critSuccessChance = 0;
        int minValue = 0;
        int maxValue = 0;

        HFNodeChance foragingNodeChance = node != null ? node.GetForagingChance() : Game.game.caravan.curNode.GetForagingChance();
        bool foragingSlaves = all || Game.game.camp.foragingSlaves;
        bool foragingWorkers = all || Game.game.camp.foragingWorkers;

        if ((foragingSlaves || foragingWorkers) && !Game.game.camp.IsSettlementCamp() && foragingNodeChance != null && foragingNodeChance.rnd > 0)
        {
            float maxCap = foragingNodeChance.max == 0 ? 0 : 1 + foragingNodeChance.rnd;

            int morale = Game.game.caravan.GetProperty(Prop.Morale, true);
            int obedience = Game.game.caravan.GetProperty(Prop.Obedience, true);

            int foragerCount = Game.game.camp.GetForagingCrew(all);
            float foragerWorkforce = Game.game.camp.GetForagingWorkforce(all);
            // Grows slowly with workforce: a workforce of 10 gives 4^0.28 ≈ 1.47. No workforce
            // gives 0, which leaves the success share to the floors below.
            float foragingFactor = foragerWorkforce > 0 ? Mathf.Pow(2f + (foragerWorkforce / 5f), 0.28f) : 0;
            // Never below 0.5, so a zero or negative ForagingBase still counts as 0.5.
            float foragingBase = Mathf.Max(0.5f, 0.5f + (Game.game.caravan.GetProperty(Prop.ForagingBase, true) / 50f));

            // A node max of 0 makes the cap 0 and so zeroes the supply range. Otherwise, for
            // example, rnd 1 with workforce 10 gives 2 × 10 × 4 = 80, and the result never exceeds
            // 999.
            maxValue = Mathf.RoundToInt(Mathf.Min(999, maxCap * foragerWorkforce * MaxSupplyFactor));

            float critSuccessFactor = CritSuccessFactor;
            float critFailFactor = CritFailFactor;

            // Without Venatoris, low morale (workers) and low obedience (slaves) raise the
            // critical-fail factor, and both can stack; morale 2 gives × 1.5. With Venatoris, the
            // critical-success factor grows by at least 25 percent, since foragingBase is at least
            // 0.5.
            if (!Game.game.caravan.role.HasRole(RoleType.Venatoris))
            {
                if (foragingWorkers && morale < 4)
                    critFailFactor *= 1f + ((4f - morale) / 4f);

                if (foragingSlaves && obedience < 4)
                    critFailFactor *= 1f + ((4f - obedience) / 4f);
            }
            else
                critSuccessFactor *= 1f + (foragingBase / 2f);

            // Blends the cap toward the node max without exceeding MaxPercent: a node max of 0.3
            // gives (1.2 + 0.3) / 3 = 0.5.
            float maxPercent = Mathf.Min(MaxPercent, (2 * MaxPercent + foragingNodeChance.max) / 3);
            // The floor is the larger of MinPercent and the node min, so a positive node
            // min raises it.
            float minPercent = Mathf.Max(MinPercent, foragingNodeChance.min);

            float successChance_ = foragingBase * foragingNodeChance.rnd * foragingFactor;
            // The max is applied last, so the cap wins if the floor exceeds it.
            float successPercent = Mathf.Min(Mathf.Max(new float[] { 0.01f, successChance_, minPercent }), maxPercent);

            // Example with both factors at 0.1 and success at 0.4: critical fail is 6, critical
            // success 4, success round(90 × 0.4) = 36, and fail takes the remaining 54. Each
            // critical band is capped at 25.
            critFailChance = Mathf.Min(25,Mathf.RoundToInt(100f * critFailFactor * (1f - successPercent)));
            critSuccessChance = Mathf.Min(25,Mathf.RoundToInt(100f * critSuccessFactor * successPercent));
            successChance = Mathf.RoundToInt((100 - critFailChance - critSuccessChance) * successPercent);
            failChance = 100 - successChance - critFailChance - critSuccessChance;

            // When Game.IsTest is true, the intermediate values are logged, and a warning is
            // raised if the four shares do not total 100.
            if (Game.IsTest())
            {
                Debug.Log("foragingFactor=" + foragingBase + " " +
                    "foragingNodeChance.rnd=" + foragingNodeChance.rnd + " " +
                    "foragerWorkforceFactor=" + foragingFactor);

                Debug.Log("CritFailChance=" + critFailChance + " " +
                    "critSuccessChance" + critSuccessChance + " " +
                    "successChance=" + successChance + " " +
                    "failChance=" + failChance + " " +
                    "Total=" + (critFailChance + critSuccessChance + successChance + failChance));

                Debug.Log("_successChance=" + successChance_ + " fsuccessChance" + successPercent);
                Debug.Log("critFailFactor=" + critFailFactor + " " +
                    "critSuccessFactor" + critSuccessFactor + " " +
                    "maxSuccessChance=" + maxPercent + " " +
                    "minSuccessChance=" + minPercent);
            }

            if (Game.IsTest() && critFailChance + critSuccessChance + successChance + failChance != 100)
            {
                Debug.LogWarning("Foraging chances do not add up to 100. " +
                    "critFailChance=" + critFailChance + " " +
                    "critSuccessChance" + critSuccessChance + " " +
                    "successChance=" + successChance + " " +
                    "failChance=" + failChance + " " +
                    "Total=" + (critFailChance + critSuccessChance + successChance + failChance));
            }
        }

        return new HFChance(HFType.Foraging, new CriticalTest(critFailChance,failChance,successChance,critSuccessChance), minValue, maxValue);
    }
}
