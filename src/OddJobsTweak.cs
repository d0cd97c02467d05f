/*
 * Odd-jobs tuning for camp: a crew-share factor and a chance table built from settlement level,
 * assigned crew, workforce and the OddJobsBase property.
 */
using UnityEngine;

public class OddJobsTweak
{
    public static int GetCrewFactor(int oddJobsCrew)
    {
        // Gives 1 when odd-jobs crew exceed a fifth of CrewCompanion and 0 otherwise: 3 of 10
        // gives 1, while 2 of 10 gives 0.
        return Mathf.RoundToInt(((float)oddJobsCrew / Game.game.caravan.GetProperty(Prop.CrewCompanion, true) > 0.2f)?1:0);
    }

    public static float MaxPaymentFactor = 4;
    public static float SettlementFactor = 6;

    /// <summary>
    /// Example with settlement level 2, crew 10, workforce 10 and OddJobsBase 20: death 3, success
    /// 42, nohelp 8, fail 47, and payment from 0 to 48.
    /// </summary>
    public static HFChance CalculateOddJobsChances()
    {
        int settlementLevel = Game.game.caravan.curNode.GetSettlementLevel();
        int crew = Game.game.camp.GetOddJobsCrew();
        float workforce = Game.game.camp.GetOddJobsWorkforce();
        int oddjobsBase = Game.game.caravan.GetProperty(Prop.OddJobsBase, true);
        // OddJobsBase acts as a percent boost, so 20 makes the volume 1.2.
        float volume = 1f + Game.game.caravan.GetProperty(Prop.OddJobsBase, true) / 100f;

        int death = Mathf.RoundToInt(3f * crew / workforce);
        int success = Mathf.Max(10, Mathf.RoundToInt(SettlementFactor * (settlementLevel + 5f) - crew + oddjobsBase / 2f));
        int nohelp = Mathf.RoundToInt(Mathf.Min(success / 5f, Mathf.Max(success / 10f, (float)oddjobsBase)) * (float)workforce / crew);
        // Fail takes whatever remains of 100 after the other three outcomes.
        int fail = 100 - death - success - nohelp;
        int min = 0;
        int max = Mathf.RoundToInt(crew * MaxPaymentFactor * volume);

        return new HFChance(HFType.OddJobs, new CriticalTest(death, fail, success, nohelp), min, max);
    }
}
