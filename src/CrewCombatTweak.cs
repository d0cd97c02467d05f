/*
 * Tuning values and helper formulas for crew combat, all static, with the public fields open to
 * change at run time. The helpers compute the drop chance factor, a perk-based loot factor,
 * scenario loot multipliers, enemy hit points, damage and ward factors per critical test result,
 * and per-group intervals for round animations. Several helpers read live state through Game.game,
 * so they need an active caravan or combat.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrewCombatTweak
{
  public static bool OfferItemsEnabled = true;
  public static bool DealWithTheEnemyEnabled = true;
  public static int CritialMarginFight = 12;
  public static float CritialMarginHeal = 0.25f;
  public static int UseMedkitChance = 10;
  public static float DropChanceFactor = 2.5f;
  public static int HealResourcefulnessCost = 2;
  public static int StopForHealMoveCost = 2;
  public static int CommandRFCost = 2;
  public static List<Prop> HealOrder = new List<Prop>()
  {
    Prop.Passenger,
    Prop.Companion,
    Prop.Outrider,
    Prop.Fighter,
    Prop.Scout,
    Prop.Worker,
    Prop.Slave
  };
  public static int DamageCSFactor = 10;
  public static int WardDefFactor = 7;
  public static float EliteCSFactor = 1.25f;
  public static float EliteDefFactor = 2f;
  public static float DoublePoDefFactor = 2f;
  public static float WoundedCSFactor = 0.5f;
  public static float WoundedDefFactor = 0.5f;
  public static float FleeCSFactor = 0.25f;
  public static float FleeDefFactor = 0.5f;
  public static int FightingPassengerCS = 4;
  public static int FightingPassengerDef = 1;
  public static int MaximumEnemyLeaders = 1;
  public static int MaximumEnemyElites = 3;
  public static int MaximumEnemyCharacters = 9;
  public static int MinimumEnemyAttributes = 2;
  public static int MaximumEnemyAttributes = 4;
  public static int MinimumPlayerAttributes = 1;
  public static int MaximumPlayerAttributes = 256;
  public static int DefaultGrit = 15;
  public static int DefaultWorth = 5;
  public static float MoneyCargoFactor = 0.15f;
  /// <summary>
  /// These private repeat and min/max totals feed only GetRoundAnimationFrequency, which clamps
  /// each category's total animation time between them.
  /// </summary>
  private static float RoundAnimationDamageRepeat = 1f;
  private static float RoundAnimationDamageMinTotalDuration = 2f;
  private static float RoundAnimationDamageMaxTotalDuration = 18f;
  private static float RoundAnimationKillRepeat = 1.25f;
  private static float RoundAnimationKillMinTotalDuration = 2f;
  private static float RoundAnimationKillMaxTotalDuration = 15f;
  private static float RoundAnimationTakenRepeat = 1f;
  private static float RoundAnimationTakenMinTotalDuration = 1f;
  private static float RoundAnimationTakenMaxTotalDuration = 12f;
  private static float RoundAnimationHealRepeat = 1f;
  private static float RoundAnimationHealMinTotalDuration = 2f;
  private static float RoundAnimationHealMaxTotalDuration = 12f;
  public static float RoundAnimationBeginDelay = 1.2f;
  public static float RoundAnimationHealDelay = 0.3f;
  public static float RoundAnimationHealWait = 1.5f;
  public static float RoundAnimationDamageDelay = 0.3f;
  public static float RoundAnimationDamageWait = 0.3f;
  public static float RoundAnimationTakenDelay = 0.3f;
  public static float RoundAnimationTakenWait = 0.3f;
  public static float RoundAnimationKillDelay = 0.3f;
  public static float RoundAnimationKillWait = 0.3f;
  public static float RoundAnimationEndWait = 2f;
  public static float RoundAnimationVibrationBeginDelay = 0.5f;
  public static float RoundAnimationVibrationRepeat = 0.2f;
  public static float RoundAnimationVibrationDurationPerGroup = 0.2f;
  public static float RoundAnimationVibrationStrengthX = 8f;
  public static float RoundAnimationVibrationStrengthY = 4f;
  public static float RoundTextAnimScale = 0.7f;
  public static float RoundTextAnimDuration = 0.8f;
  public static float DefeatTextShow = 0.5f;
  public static float DefeatTextHide = 2.5f;

  /// <summary>
  /// Base 2.5 plus three times the learning-curve factor; for example, a factor of 0.5 gives 4.0.
  /// </summary>
  public static float GetDropChanceFactor()
  {
    return CrewCombatTweak.DropChanceFactor + 3f * GeneralSettings.GetLearningCurveFactor(1f);
  }

  /// <summary>
  /// HuntingBase plus 25, capped at 100, then scaled to 0 to 2. HuntingBase 0 gives 0.5, 35 gives
  /// 1.2, and 75 or more gives 2.0.
  /// </summary>
  public static float GetFactorBasedOnPerks()
  {
    return (float) Mathf.Min(25 + Game.game.caravan.GetProperty(Prop.HuntingBase), 100) / 100f * 2f;
  }

  /// <summary>
  /// Only scenario 4 changes the factor; every other scenario returns 1. Examples: Goods after a
  /// victory with no abort gives 2 × 1.5 = 3. Mount with a Flee abort gives 1.5 × 2.5 = 3.75.
  /// </summary>
  public static float GetLootVariable(
    LootCat cat,
    CrewCombatAbort abort,
    int scenario,
    bool victory)
  {
    float factor = 1f;
    switch (scenario)
    {
      case 4:
        switch (cat)
        {
          case LootCat.Goods:
          case LootCat.Beast:
            factor *= 2f;
            break;
          case LootCat.Mount:
          case LootCat.Slave:
          case LootCat.ReclaimedMount:
            factor *= 1.5f;
            break;
        }
        // With no abort, only a victory adds a multiplier; the abort-reason switch is skipped.
        if (abort == null)
        {
          if (victory)
            factor *= 1.5f;
          break;
        }
        switch (abort.reason)
        {
          case AbortReason.Retreat:
            factor *= 1.5f;
            break;
          case AbortReason.Flee:
            factor *= 2.5f;
            break;
          case AbortReason.Disengage:
            factor *= 1.25f;
            break;
        }
        break;
    }
    return factor;
  }

  /// <summary>
  /// maxvit/20 + 1, rounded with Mathf.RoundToInt, which rounds halves to even. For example, 100
  /// gives 6 and 50 gives 3.5, which rounds to 4.
  /// </summary>
  public static int GetEnemyHitPoints(int maxvit)
  {
    return Mathf.RoundToInt((float) maxvit / 20f + 1f);
  }

  /// <summary>
  /// Fills five damage and ward factors from a critical test result. When the player attacks, the
  /// result is mirrored (a Success reads the Fail row, a CritSuccess reads the CritFail row). An
  /// unknown result leaves all factors at 0. Target damage is then halved by a combat attribute and
  /// multiplied by 1.3 in an ambush. A flee fight further changes all five factors.
  /// </summary>
  public static void GetDamageDistribution(
    CriticalTestResult _testResult,
    bool playerIsAttacker,
    out float attackerDMGFactor,
    out float defenderDMGFactor,
    out float targetDMGFactor,
    out float attackerWardFactor,
    out float defenderWardFactor,
    bool fleeFight)
  {
    CriticalTestResult criticalTestResult = CriticalTestResult.Success;
    attackerDMGFactor = 0.0f;
    defenderDMGFactor = 0.0f;
    targetDMGFactor = 0.0f;
    attackerWardFactor = 0.0f;
    defenderWardFactor = 0.0f;
    if (playerIsAttacker)
    {
      switch (_testResult)
      {
        case CriticalTestResult.Fail:
          criticalTestResult = CriticalTestResult.Success;
          break;
        case CriticalTestResult.Success:
          criticalTestResult = CriticalTestResult.Fail;
          break;
        case CriticalTestResult.CritSuccess:
          criticalTestResult = CriticalTestResult.CritFail;
          break;
        case CriticalTestResult.CritFail:
          criticalTestResult = CriticalTestResult.CritSuccess;
          break;
      }
    }
    else
      criticalTestResult = _testResult;
    switch (criticalTestResult)
    {
      case CriticalTestResult.Fail:
        attackerDMGFactor = 1f;
        defenderDMGFactor = 0.75f;
        targetDMGFactor = 1f;
        attackerWardFactor = 0.5f;
        defenderWardFactor = 1f;
        break;
      case CriticalTestResult.Success:
        attackerDMGFactor = 1f;
        defenderDMGFactor = 1f;
        targetDMGFactor = 0.5f;
        attackerWardFactor = 0.25f;
        defenderWardFactor = 1.5f;
        break;
      case CriticalTestResult.CritSuccess:
        attackerDMGFactor = 0.5f;
        defenderDMGFactor = 1.25f;
        targetDMGFactor = 0.0f;
        attackerWardFactor = 0.25f;
        defenderWardFactor = 2f;
        break;
      case CriticalTestResult.CritFail:
        attackerDMGFactor = 0.75f;
        defenderDMGFactor = 0.25f;
        targetDMGFactor = 1.75f;
        attackerWardFactor = 0.75f;
        defenderWardFactor = 0.5f;
        break;
      default:
        targetDMGFactor = 0.0f;
        break;
    }
    CrewCombat crewCombat = Game.game.crewCombat;
    if (crewCombat != null && crewCombat.HasAttribute("recIylqNd2SVjjoJb"))
      targetDMGFactor *= 0.5f;
    if (crewCombat.IsAmbush())
      targetDMGFactor *= 1.3f;
    // A chase factor of 0 leaves the factors undivided, which avoids a division by zero.
    float fleeChaseFactor = crewCombat.GetFleeChaseFactor();
    if (!fleeFight)
      return;
    // Traced for the Success row with chase factor 2: attacker (1 − 0.2)/2 = 0.4, defender (1 −
    // 0.4) × 0.55 = 0.33, wards 0.5 and 0.75, target 0.5/2 = 0.25, then multiplied by 2 plus a
    // random float.
    attackerDMGFactor -= 0.2f;
    attackerDMGFactor = (double) fleeChaseFactor == 0.0 ? attackerDMGFactor : attackerDMGFactor / fleeChaseFactor;
    defenderDMGFactor -= 0.4f;
    defenderDMGFactor *= 0.55f;
    attackerWardFactor *= 2f;
    defenderWardFactor *= 0.5f;
    targetDMGFactor = (double) fleeChaseFactor == 0.0 ? targetDMGFactor : targetDMGFactor / fleeChaseFactor;
    targetDMGFactor *= 2f + Game.GetFloatRandom();
  }

  public static bool IsCrewCombatRole(RoleType roleType)
  {
    return roleType == RoleType.GuardCaptain || roleType == RoleType.MarauderPrime;
  }

  /// <summary>
  /// For each category, total time = repeat × group count, clamped to that category's min and max,
  /// and the interval = total / groups, or 0 with no groups. For damage, 3 groups give 3 s and 1 s
  /// each. One group is raised to 2 s, giving a 2 s interval. Thirty groups are cut to 18 s, giving
  /// 0.6 s each.
  /// </summary>
  public static void GetRoundAnimationFrequency(
    int damagedGroups,
    int killedGroups,
    int takenGroups,
    int healedGroups,
    out float damageRepeat,
    out float killRepeat,
    out float takenRepeat,
    out float healRepeat)
  {
    float damageDuration = CrewCombatTweak.RoundAnimationDamageRepeat * (float) damagedGroups;
    if ((double) damageDuration < (double) CrewCombatTweak.RoundAnimationDamageMinTotalDuration)
      damageDuration = CrewCombatTweak.RoundAnimationDamageMinTotalDuration;
    if ((double) damageDuration > (double) CrewCombatTweak.RoundAnimationDamageMaxTotalDuration)
      damageDuration = CrewCombatTweak.RoundAnimationDamageMaxTotalDuration;
    float killDuration = CrewCombatTweak.RoundAnimationKillRepeat * (float) killedGroups;
    if ((double) killDuration < (double) CrewCombatTweak.RoundAnimationKillMinTotalDuration)
      killDuration = CrewCombatTweak.RoundAnimationKillMinTotalDuration;
    if ((double) killDuration > (double) CrewCombatTweak.RoundAnimationKillMaxTotalDuration)
      killDuration = CrewCombatTweak.RoundAnimationKillMaxTotalDuration;
    float takenDuration = CrewCombatTweak.RoundAnimationTakenRepeat * (float) takenGroups;
    if ((double) takenDuration < (double) CrewCombatTweak.RoundAnimationTakenMinTotalDuration)
      takenDuration = CrewCombatTweak.RoundAnimationTakenMinTotalDuration;
    if ((double) takenDuration > (double) CrewCombatTweak.RoundAnimationTakenMaxTotalDuration)
      takenDuration = CrewCombatTweak.RoundAnimationTakenMaxTotalDuration;
    float healDuration = CrewCombatTweak.RoundAnimationHealRepeat * (float) healedGroups;
    if ((double) healDuration < (double) CrewCombatTweak.RoundAnimationHealMinTotalDuration)
      healDuration = CrewCombatTweak.RoundAnimationHealMinTotalDuration;
    if ((double) healDuration > (double) CrewCombatTweak.RoundAnimationHealMaxTotalDuration)
      healDuration = CrewCombatTweak.RoundAnimationHealMaxTotalDuration;
    damageRepeat = damagedGroups > 0 ? damageDuration / (float) damagedGroups : 0.0f;
    killRepeat = killedGroups > 0 ? killDuration / (float) killedGroups : 0.0f;
    takenRepeat = takenGroups > 0 ? takenDuration / (float) takenGroups : 0.0f;
    healRepeat = healedGroups > 0 ? healDuration / (float) healedGroups : 0.0f;
  }
}
