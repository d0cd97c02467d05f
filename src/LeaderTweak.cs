using System.Collections.Generic;
using UnityEngine;

public class LeaderTweak
{
    // Proficiency granted by each insight spent on prowess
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

    public static List<string> tutorialPerksEnabled = new List<string> { "perk-command", "perk-endurance" };

    // Insight to raise the maximum resourcefulness or the authority by one, and prowess by levels
    public static int GetResourcefulnessCost(int max) => Mathf.Max(1, max - 1);

    public static int GetAuthorityCost(int authority) => Mathf.Max(1, authority + 1);

    public static int GetProwessCost(int from, int to)
    {
        int cost = 0;
        for (int level = from + 1; level <= to; level++) cost += level;
        return cost;
    }

    // Proficiency for perk levels: each costs the perk's cost (else its number) plus combatSkillsTraits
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
