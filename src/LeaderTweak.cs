using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leader tuning: insight prices of the leader's stats and of prowess, proficiency prices of
/// perks, and the resourcefulness actions (enhance, encourage, traverse, deputy change).
/// </summary>
public class LeaderTweak
{
    /// <summary>
    /// Proficiency granted by each insight spent on prowess.
    /// </summary>
    public static int InsightToProficiency = 2;
    public static int CostOfCombatAbility = 2;

    // Event choice enhance: resourcefulness cost and percent added to the test chance
    public static int CostOfEnhance1 = 1;
    public static int CostOfEnhance2 = 2;
    public static int EnhanceBonus1 = 10;
    public static int EnhanceBonus2 = 20;

    // Encourage at camp: resourcefulness cost, morale gained, days until it can be used again
    public static int CostOfEncourage = 2;
    public static int EffectOfEncourage = 1;
    public static int FreqOfEncourageActive = 3;

    // Traverse: resourcefulness cost, march points turned into movement, days between uses
    public static int CostOfTraverse = 2;
    public static int EffectOfTraverse = 4;
    public static int FreqOfTraverseActive = 3;

    public static int RoleChangeRFCost = 1;

    /// <summary>
    /// The perks that the Leader1 step of the prologue tutorial lets the player raise.
    /// </summary>
    public static List<string> tutorialPerksEnabled = new List<string> { "perk-command", "perk-endurance" };

    /// <summary>
    /// Insight to raise the maximum resourcefulness by one from max.
    /// </summary>
    public static int GetResourcefulnessCost(int max) => Mathf.Max(1, max - 1);

    /// <summary>
    /// Insight to raise the authority by one from authority.
    /// </summary>
    public static int GetAuthorityCost(int authority) => Mathf.Max(1, authority + 1);

    /// <summary>
    /// Insight to raise prowess from one level to another: each level costs its number, so 1 to 3
    /// costs 2 + 3.
    /// </summary>
    public static int GetProwessCost(int from, int to)
    {
        int cost = 0;
        for (int level = from + 1; level <= to; level++) cost += level;
        return cost;
    }

    /// <summary>
    /// Proficiency to raise a perk from one level to another, less the discount. A level costs
    /// the perk's cost of that level (its number when the perk gives none); with combat traits,
    /// each combat trait or ability level already owned adds one to every level.
    /// </summary>
    public static int GetPerkCost(Perk perk, int from, int to, int discount, int combatSkillsTraits)
    {
        int cost = 0;
        for (int level = from + 1; level <= to; level++)
        {
            int levelCost = perk != null && perk.costs.Count >= level ? perk.costs[level - 1] : level;
            cost += levelCost + combatSkillsTraits;
        }
        return Mathf.Max(0, cost - discount);
    }
}
