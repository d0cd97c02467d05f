using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Totals for one side after a simulated attack; buffScore and debuffScore are left at their
/// default zero.
/// </summary>
public class StatResult
{
	public int aliveCount;
	public int instantKillCount;
	public int downToKillCount;
	public int downCount;
	public float positionScore;

	public float instantDamage;
	public float instantHealing;
	public float instantArmor;
	public float instantPowerDmg;
	public float instantPowerHeal;

	public float effectDamage;

	public float buffScore;
	public float debuffScore;

	public StatResult()
	{
		aliveCount = 0;
		instantKillCount = 0;
		downToKillCount = 0;
		downCount = 0;
		positionScore = 0;

		instantDamage = 0;
		instantHealing = 0;
		instantArmor = 0;
		instantPowerDmg = 0;
		instantPowerHeal = 0;

		effectDamage = 0;
	}
}

public class AiTweak
{
	public static float UseSkillDelay = 0.1f;
	public static int DefaultTacticalLevel = 2;
	/// <summary>
	/// Only processors above 2000 MHz scale work up; for example 3000 MHz gives factor 1.2.
	/// </summary>
	public static float IterationFactor = SystemInfo.processorFrequency > 2000 ? 1 + SystemInfo.processorFrequency / 15000f : 1;
	public static int IterationPerFrame = (int)Mathf.RoundToInt(8 * IterationFactor);

	public static int GetIterations(CombatCharacter attacker)
	{
		if (Game.IsTest())
			return 75;

		float calculatedIterations = 50 * IterationFactor;
		// Example with factor 1 and tactical level 2: 50 + 50*2/6 = 66.67, rounded to 67; capped
		// at 150.
		return Mathf.Min(Mathf.RoundToInt(calculatedIterations + calculatedIterations * attacker.character.GetTacticalLevel() / 6f), 150);
	}

	/// <summary>
	/// Lower tactical levels judge by best case, level 2 by mean, levels 3 and 4 by spread-weighted
	/// skew when positive.
	/// </summary>
	public static float SortingDecision(CombatCharacter attacker, bool instant, float avgscore, float maxscore, float skewscore)
	{
		switch (attacker.character.GetTacticalLevel())
		{
			case 1: return maxscore;
			case 2: return avgscore;
			case 3: case 4:
			{
				if (skewscore > 0)
					return skewscore;
				else
					return avgscore;
			}
			default: return avgscore;
		}
	}

	public static CombatPosition CoverDecision(List<CombatCharacter> coverCharacters)
	{
		if (coverCharacters.Count == 0)
			return null;

		float maxHealth = -1;
		CombatCharacter maxCharacter = null;
		foreach (CombatCharacter c in coverCharacters)
		{
			// Effective health weights vitality by half the armor; armor 2 and vitality 10 gives
			// 20.
			float health = (1 + c.GetArmor(null, false, true, true) / 2) * c.GetVitality();
			if (health > maxHealth)
			{
				maxHealth = health;
				maxCharacter = c;
			}
		}
		// Only reached if every candidate's health is at most -1.
		if (maxCharacter == null)
			maxCharacter = coverCharacters[Game.GetRandom(0, coverCharacters.Count)];
		
		CombatPosition maxPos = Game.game.herocombat.GetCharacterPosition(maxCharacter);
		// Returns the position behind the sturdiest character, i.e. where to take cover.
		return Game.game.herocombat.GetBehindOf(maxPos);
	}

	public static CombatPosition RangedPreferenceDecision(List<CombatPosition> availRangedPositions)
	{
		if (availRangedPositions.Count == 0)
			return null;

		CombatPosition decidedPosition = null;
		float minAvgDamage = 100000;
		foreach (CombatPosition cpos in availRangedPositions)
		{
			List<CombatCharacter> attackers = Game.game.herocombat.GetCharactersCanAttackPosition(cpos);
			float avgDamage;
			if (attackers.Count == 0)
				avgDamage = -1;
			else
			{
				avgDamage = 0;
				foreach (CombatCharacter cchar in attackers)
					avgDamage += cchar.character.GetAvgDmg();
			}

			if (avgDamage < minAvgDamage)
			{
				minAvgDamage = avgDamage;
				decidedPosition = cpos;
			}
		}

		if (decidedPosition == null)
			decidedPosition = availRangedPositions[Game.GetRandom(0, availRangedPositions.Count)];
		
		return decidedPosition;
	}

	public static CombatPosition MeleePreferenceDecision(List<CombatPosition> availMeleePositions)
	{
		if (availMeleePositions.Count == 0)
			return null;

		CombatPosition decidedPosition = null;
		float minPlayerVitality = 100000;
		foreach (CombatPosition cpos in availMeleePositions)
		{
			// Chooses the position whose reachable opponent has the lowest vitality; positions
			// with no attackers never win.
			foreach (CombatCharacter cchar in Game.game.herocombat.GetCharactersCanAttackPosition(cpos))
			{
				float playerVitality = cchar.GetVitality();
				if (playerVitality < minPlayerVitality)
				{
					minPlayerVitality = playerVitality;
					decidedPosition = cpos;
				}
			}
		}

		if (decidedPosition == null)
			decidedPosition = availMeleePositions[Game.GetRandom(0, availMeleePositions.Count)];
		
		return decidedPosition;
	}

	public static float CalculateDamageScore(int instantKillCount, int downToKillCount, int downCount,
		float instantDamage, float instantHealing, float instantArmor, float instantPowerDmg, float instantPowerHeal,
		float effectDamage, float positionScore)
	{
		float score = 0;

		// Bonus applies only in that build; note it is subtracted for downed kills and added for
		// downing.
		int ExtraEnemyScore = Game.build.IsOfficeRats() ? 500 : 0;

		score += (6) * instantKillCount;
		// With PrioritizeKillingDowned set, 500 is subtracted regardless of downToKillCount.
		score += (3) * downToKillCount - (CombatTweak.PrioritizeKillingDowned ? ExtraEnemyScore : 0);
		score += (4) * downCount + (CombatTweak.PrioritizeDowningOpponent ? ExtraEnemyScore : 0);
		score += (1) * positionScore;

		score += (1) * instantDamage;
		score += (1) * instantHealing;
		score += (1) * instantArmor;
		// Power changes count less than health changes: 0.5 for damage, 0.4 for healing.
		score += (0.5f) * instantPowerDmg;
		score += (0.4f) * instantPowerHeal;

		score += (1) * effectDamage;

		return score;
	}

	public static float GetAvgDamage(CombatCharacter cchar)
	{
		return cchar.character.GetAvgDmg();
	}

	public static float GetExpectedDamageFactor(CombatCharacter cchar)
	{
		return 0.2f * cchar.character.GetTacticalLevel();
	}

	public static float GetExpectedDamage(CombatCharacter cchar)
	{
		return GetAvgDamage(cchar) * GetExpectedDamageFactor(cchar);
	}

	public static bool IsExpectedDamage(CombatCharacter attacker, float damageScore)
	{
		return damageScore >= GetExpectedDamage(attacker);
	}

	// score = score - better to self
	// score + better to enemy
	static float GetEffectDamageScore(CombatCharacter attacker, CombatCharacter cchar, bool beforeSkill = false)
	{
		bool attackerIsPlayer = attacker.player;
		bool cchar1IsPlayer = cchar.player;

		float score = 0;
		foreach (ActiveEffect ae in cchar.activeEffects)
		{
			float factor1 = ae.effect.GetDamageScore(cchar, ae.remainTurns, beforeSkill);
			float score1 = 1 * factor1;
			score += score1;
		}
		float buffScore = 0;
		foreach (ActiveEffect ae in cchar.activeReflexEffects)
		{
			float factor1 = ae.effect.GetDamageScore(cchar, ae.remainTurns, beforeSkill);
			float score1 = 1 * factor1;
			buffScore += score1;
		}

		score += buffScore;

		return score;
	}

	public static float CalculatePositionChangeScore(CombatCharacter attacker, CombatCharacter cchar1, CombatCharacter cchar2, HeroCombat simCombat, bool summoned = false)
	{
		float score = 0;
		
		if (attacker == null || attacker.character == null)
			return score;

		int attackerTactical = attacker.character.GetTacticalLevel();

		bool cchar1IsPlayer = cchar1.player;

		bool isCover1 = Game.game.herocombat.IsCoverCharacter(cchar1);
		bool isCover2 = simCombat.IsCoverCharacter(cchar2);

		// Row value scales with health fraction and at least 2 average damage; full health and 4
		// damage gives 1.5*4 = 6.
		float rowRow = (cchar1.GetVitalityRate() / 2 + 1) * Mathf.Max(2, GetAvgDamage(cchar1));
		// A row outside acceptable scores 0; preferred rows get 1.5 times, merely acceptable ones
		// half.
		float score1r = (cchar1.AtAcceptableRow() ? rowRow : 0) * (cchar1.AtPreferredRow() ? 1.5f : 0.5f);
		float score2r = (cchar2.AtAcceptableRow() ? rowRow : 0) * (cchar2.AtPreferredRow() ? 1.5f : 0.5f);
		// cchar1 is measured on the live combat and cchar2 on simCombat, so this compares before
		// and after the move.
		float score1b = Mathf.Pow(Game.game.herocombat.GetAvailableTargetsFromPosition(cchar1, Game.game.herocombat.GetCharacterPosition(cchar1)), 0.3f) * rowRow;
		float score2b = Mathf.Pow(simCombat.GetAvailableTargetsFromPosition(cchar2, simCombat.GetCharacterPosition(cchar2)), 0.3f) * rowRow;

		float BCscore1 = isCover1 ? 1 : 0;
		float BCscore2 = isCover2 ? 1 : 0;
		BCscore1 *= !cchar1.character.IsMeleePreference() ? 2 : 0.1f;
		BCscore1 *= cchar1.character.IsRangedPreference() ? 1.5f : 1;
		BCscore1 *= 1.5f - cchar1.GetVitalityRate() / 2;
		// Cover bonus is zero for tactical level 1 (max with 0), 0.5 at level 2, 2 at level 3.
		BCscore1 *= Mathf.Max(0, 1.5f * attackerTactical - 2.5f);
		BCscore2 *= !cchar2.character.IsMeleePreference() ? 2 : 0.1f;
		BCscore2 *= cchar2.character.IsRangedPreference() ? 1.5f : 1;
		BCscore2 *= 1.5f - cchar2.GetVitalityRate() / 2;
		BCscore2 *= Mathf.Max(0, 1.5f * attackerTactical - 2.5f);

		// A summoned character has no previous position, so only the new placement counts.
		score += score2r - (summoned ? 0 : score1r);
		score += BCscore2 - (summoned ? 0 : BCscore1);
		score += score2b - (summoned ? 0 : score1b);

		if (attacker != cchar1)
			score *= attackerTactical / 3.0f;

		bool isTest = Game.IsTest();

		return score;
	}

	public static float CalculateEffectDamageScore(CombatCharacter attacker, CombatCharacter cchar1, CombatCharacter cchar2,
		List<ActiveEffect> addedEffects, List<ActiveEffect> refreshedEffects, List<ActiveEffect> removedEffects)
	{

		// The before state is scored with beforeSkill set, so the result is the effect change
		// caused by the skill.
		float e1s = GetEffectDamageScore(attacker, cchar1, true);
		float e2s = GetEffectDamageScore(attacker, cchar2);

		// added or refreshed effect
		foreach (ActiveEffect ae2 in cchar2.activeEffects)
		{
			bool potentiallyAdded = true;
			bool isRefreshed = false;
			foreach (ActiveEffect ae1 in cchar1.activeEffects)
			{
				if (ae1.effect == ae2.effect)
				{
					potentiallyAdded = false;
					// Same effect with no longer duration counts neither as added nor refreshed.
					if (ae1.remainTurns >= ae2.remainTurns)
					{
						// old effect time sustained
					}
					else
					{
						// old effect refreshed
						isRefreshed = true;
					}
					break;
				}
			}
			if (potentiallyAdded)
				addedEffects.Add(ae2);
			if (isRefreshed)
				refreshedEffects.Add(ae2);
		}
		foreach (ActiveEffect ae2 in cchar2.activeReflexEffects)
		{
			bool potentiallyAdded = true;
			bool isRefreshed = false;
			foreach (ActiveEffect ae1 in cchar1.activeReflexEffects)
			{
				if (ae1.effect == ae2.effect)
				{
					potentiallyAdded = false;
					if (ae1.remainTurns >= ae2.remainTurns)
					{
						// old effect time sustained
					}
					else
					{
						// old effect refreshed
						isRefreshed = true;
					}
					break;
				}
			}
			if (potentiallyAdded)
				addedEffects.Add(ae2);
			if (isRefreshed)
				refreshedEffects.Add(ae2);
		}
		
		// removed effect
		foreach (ActiveEffect ae1 in cchar1.activeEffects)
		{
			bool removed = true;
			foreach (ActiveEffect ae2 in cchar2.activeEffects)
			{
				if (ae1.effect == ae2.effect)
				{
					removed = false;
					break;
				}
			}
			if (removed)
				removedEffects.Add(ae1);
		}
		foreach (ActiveEffect ae1 in cchar1.activeReflexEffects)
		{
			bool removed = true;
			foreach (ActiveEffect ae2 in cchar2.activeReflexEffects)
			{
				if (ae1.effect == ae2.effect)
				{
					removed = false;
					break;
				}
			}
			if (removed)
				removedEffects.Add(ae1);
		}

		// Positive means the effects after the skill score higher than before.
		return e2s - e1s;
	}

	public static bool IsSelfCoverLogic(Character character)
	{
		return character.tacticalLevel >= 2;
	}

	public static int GetAttackPoolDepth(Character character)
	{
		int tacticalLevel = character.GetTacticalLevel();

		// Tactical level 1 chooses among up to 6 options; level 6 and above only the best.
		return Mathf.Max(1, 7 - tacticalLevel);
	}

	public static bool AttackPoolScoreFilter(CombatCharacter attacker, float damageScore, float poolMaxDamageScore)
	{
		// Keeps outcomes above 50% of the best score plus 10% per tactical level; level 2 needs
		// over 70%.
		float score = poolMaxDamageScore * (0.5f + 0.1f * attacker.character.GetTacticalLevel());

		if (damageScore > score)
			return true;

		return false;
	}

	public static bool MoveAndAttackDecision(CombatCharacter attacker, float attackNowDamage, float attackAfterMoveDamage)
	{
		float avgDamage = GetExpectedDamage(attacker);
		// Moving first must more than double the better of the immediate damage and expected
		// damage.
		if (attackAfterMoveDamage > 2 * Mathf.Max(attackNowDamage, avgDamage))
		{
			return true;
		}
		return false;
	}

	public static bool SwapOrAttackDecision(CombatCharacter attacker, CombatCharacter swapCharacter, float swapScore, float damageScore, bool reachExpectedDamage)
	{
		HeroCombat heroCombat = Game.game.herocombat;
		if (heroCombat.IsCoverCharacter(attacker) && heroCombat.IsCoverCharacter(attacker))
			return false;

		float dealingFury = damageScore * (attacker.character.actions + attacker.GetActions());
		// Swapping uses one action, so saved value counts one action fewer than dealing damage.
		float savedFury = swapScore * (attacker.character.actions + attacker.GetActions() - 1);
		float expectedReceiveFury = GetExpectedDamage(swapCharacter) * (swapCharacter.character.actions + swapCharacter.GetActions());

		if ((savedFury - dealingFury) > expectedReceiveFury)
		{
			return true;
		}
		
		return false;
	}

	public static bool SkipTurnDecision(CombatCharacter attacker, float damageScore)
	{
		// Also skips when power rate plus score stays under 0.25.
		if (damageScore < 0 || attacker.GetPowerRate() + damageScore < 0.25f)
		{
			return true;
		}

		return false;
	}

	public static bool SwapOrStepToPreferredRowDecision(CombatCharacter attacker, CombatCharacter friend, float swapScore, CombatPosition backPosition, CombatPosition frontPosition, bool hasNearByEnemy)
	{
		// The back option counts as enabled when a front position exists.
		bool enableBack = frontPosition != null;

		if (attacker.character.HasRowPreference() && friend.character.HasRowPreference() && attacker.GetRowPreference() != friend.GetRowPreference())
		{
			// if my bc/ra preference is not same as friend, try swap if i'm not in preferred row
			if (!attacker.AtPreferredRow() && !friend.AtPreferredRow())
			{
				return true;
			}
		}
		else if (!attacker.character.HasRowPreference() && friend.character.HasRowPreference() && !friend.AtPreferredRow())
		{
			if (friend.character.IsMeleePreference() && !enableBack && !friend.IsWoundedInCombat())
			{
				return true;
			}
			if (friend.character.IsRangedPreference() && !enableBack)
			{
				return true;
			}
		}
		else if (attacker.character.HasRowPreference())
		{
			// if my bc/ra preference is same as friend or friend has no pref
			// if i'm in same preferred row with enemy, prevent swap
			if (!attacker.AtPreferredRow() || !hasNearByEnemy)
			{
				// Swap only if friend has no preference or both sit in the back row.
				if (!friend.character.HasRowPreference() || (attacker.IsBackRow() && friend.IsBackRow()))
				{
					if (attacker.character.IsMeleePreference() && !enableBack && !attacker.IsWoundedInCombat())
					{
						return true;
					}
					if (attacker.character.IsRangedPreference() && !enableBack)
					{
						return true;
					}
				}
			}
		}

		return false;
	}
}
