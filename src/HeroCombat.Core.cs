using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class HeroCombat : MonoBehaviour
{
	//# Reach of skills ##########################################################################

	/// <summary>
	/// The positions the character can use the skill on. For the stepping character the chain
	/// phases count: a Pre skill first offers its move positions, then its targets from the chosen
	/// move position; a Post skill offers its move positions in phase 2. from replaces the
	/// character's own position, ignoreChain asks for the skill's targets alone.
	/// </summary>
	public List<CombatPosition> GetAvailablePositionsForSkill(CombatCharacter cchar, Skill skill, CombatPosition from = null, bool ignoreChain = false)
	{
		List<CombatPosition> result = new List<CombatPosition>();
		if (cchar == null || !skill || allPos == null) return result;
		if (!ignoreChain && cchar == stepChar)
		{
			if (IsEvading && skill.IsMove()) return GetEvadePositions(GetCharacterPosition(cchar));
			if ((skill.extraType == SkillExtraType.Pre && chainPhase == 1) || (skill.extraType == SkillExtraType.Post && chainPhase == 2))
				return GetAvailableExtraMovePosition(cchar, skill);
			if (skill.extraType == SkillExtraType.Pre && chainPhase == 2 && from == null) from = extraMovePos;
		}
		if (from == null) from = GetCharacterPosition(cchar);
		foreach (CombatPosition cpos in allPos)
		{
			if (skill.group == SkillGroup.Movement)
			{
				if (!IsMoveSkillEnabledForPosition(from, cpos)) continue;
				if (skill.extraAction != SkillExtraAction.None && skill.extraAction != SkillExtraAction.Move && from != cpos && !TestAvailableExtraMovePosition(from, skill, cpos)) continue;
				if (cchar.character.layout != CharacterLayout.SinglePos && from != cpos && !IsHugeCharacterEnabledMoveTo(cchar.character.layout, from, cpos)) continue;
				result.Add(cpos);
			}
			else if (TestAvailablePosition(cpos, cchar, skill, from, true))
				result.Add(cpos);
		}
		return result;
	}

	/// <summary>
	/// Marks the positions of the stepping character's skill: availByType on the positions the
	/// skill can be used on, avail also on every cell of a character standing there. A simulated
	/// choice brings its planned extra move and chain phase along.
	/// </summary>
	void UpdateAvailablePositionsForSkill(Skill skill, SimResult simResult = null)
	{
		foreach (CombatPosition cpos in allPos)
		{
			cpos.avail = false;
			cpos.availByType = false;
		}
		if (!skill || stepChar == null) return;
		if (simResult != null && simResult.extraMovePos != null)
		{
			extraMovePos = simResult.extraMovePos;
			chainPhase = simResult.chainPhase;
		}
		foreach (CombatPosition cpos in GetAvailablePositionsForSkill(stepChar, skill))
		{
			cpos.availByType = true;
			SetAvailPosition(cpos);
		}
	}

	/// <summary>
	/// Whether a skill of cchar used from the position from reaches cpos. Friendly skills stay on
	/// the side of from (Neighboring ones on near slots, Other ones never on the user), enemy
	/// skills go to the other side; melee needs both ends at the front line, a back slot counting
	/// as front line while no standing character is in front of it, and reaches the near lines
	/// only. With checkField the skill's field rule must hold for what stands on cpos.
	/// </summary>
	bool TestAvailablePosition(CombatPosition cpos, CombatCharacter cchar, Skill skill, CombatPosition from, bool checkField)
	{
		if (cpos == null || from == null || cchar == null || !skill) return false;
		CombatCharacter target = GetCharacterAtPosition(cpos);
		bool self = cpos == from || (target != null && target == cchar);
		bool friendly = cpos.player == from.player;
		switch (skill.type)
		{
			case SkillType.Self:
				if (!self) return false;
				break;
			case SkillType.FNeighboringOther:
				if (!friendly || self || !IsNearPosition(from, cpos)) return false;
				break;
			case SkillType.FNeighboringAny:
				if (!friendly || (!self && !IsNearPosition(from, cpos))) return false;
				break;
			case SkillType.FRangedAny:
				if (!friendly) return false;
				break;
			case SkillType.FRangedOther:
				if (!friendly || self) return false;
				break;
			case SkillType.EMelee:
				if (friendly || !IsFrontLine(from) || !IsFrontLine(cpos)) return false;
				if (Mathf.Abs(GetLineIndex(from.position) - GetLineIndex(cpos.position)) > 1) return false;
				break;
			case SkillType.ERangedAny:
			case SkillType.ERangedLOS:
				if (friendly) return false;
				break;
			case SkillType.All:
				break;
			default:
				return false;
		}
		if (!checkField) return true;
		switch (skill.field)
		{
			case SkillField.Any: return true;
			case SkillField.Empty: return target == null;
			case SkillField.CharAndObstacle: return target != null && (target.IsAlive() || (target.IsObstacle() && !target.IsMarkedToKill()));
			case SkillField.CharacterNotDowned: return target != null && target.IsAlive() && !target.IsDowned();
			default: return target != null && target.IsAlive();
		}
	}

	bool IsFrontLine(CombatPosition cpos)
	{
		if (IsFrontRow(cpos)) return true;
		CombatCharacter front = GetCharacterFrontOf(cpos);
		return front == null || front.IsDowned() || front == GetCharacterAtPosition(cpos);
	}

	/// <summary>
	/// A move neighbour of from on the same side: a near slot that is not the mover's own cell,
	/// and for a multi-cell mover one its whole layout fits in.
	/// </summary>
	public bool IsFriendlyNeighboringOtherAvail(CombatPosition from, CombatPosition to)
	{
		if (from == null || to == null || from == to || !IsNearPosition(from, to)) return false;
		CombatCharacter mover = GetCharacterAtPosition(from);
		if (mover == null) return true;
		if (GetCharacterAtPosition(to) == mover) return false;
		return mover.character.layout == CharacterLayout.SinglePos || IsHugeCharacterEnabledMoveTo(mover.character.layout, from, to);
	}

	/// <summary>
	/// Whether the multi-cell character standing on from can be anchored at to: the anchor is a
	/// front slot, its cells stay on the board and are empty or its own.
	/// </summary>
	bool IsHugeCharacterEnabledMoveTo(CharacterLayout layout, CombatPosition from, CombatPosition to)
	{
		CombatCharacter mover = GetCharacterAtPosition(from);
		if (mover == null || to == null || to.player != from.player || to.position == mover.position) return false;
		if (!IsFrontRow(to) || to.position + (int)layout - 1 > 6) return false;
		for (int pos = to.position; pos < to.position + (int)layout; pos++)
		{
			CombatCharacter cchar = GetCharacterAtPosition(pos, to.player);
			if (cchar != null && cchar != mover) return false;
		}
		return true;
	}

	/// <summary>
	/// Where the extra move of a Pre or Post skill (or a move skill) may go from the position
	/// from: the slot in front or behind, a near slot of the same row for a side move, an empty
	/// near slot, or any near slot. An occupied slot means a swap, so its occupant must be a
	/// single-cell character that can move or is downed.
	/// </summary>
	bool TestAvailableExtraMovePosition(CombatPosition from, Skill skill, CombatPosition to)
	{
		if (from == null || to == null || from == to || from.player != to.player) return false;
		CombatCharacter mover = GetCharacterAtPosition(from);
		CombatCharacter occupant = GetCharacterAtPosition(to);
		if (occupant != null && occupant == mover) return false;
		switch (skill.extraAction)
		{
			case SkillExtraAction.MoveToFront:
				if (to != GetFrontOf(from)) return false;
				break;
			case SkillExtraAction.MoveToBack:
				if (to != GetBehindOf(from)) return false;
				break;
			case SkillExtraAction.SideMove:
				if (!IsSameRow(from, to) || !IsNearPosition(from, to)) return false;
				break;
			case SkillExtraAction.MoveToEmpty:
				if (occupant != null || !IsNearPosition(from, to)) return false;
				break;
			default:
				if (!IsNearPosition(from, to)) return false;
				break;
		}
		if (occupant != null && (occupant.character.layout != CharacterLayout.SinglePos || !(occupant.IsMobile() || occupant.IsDowned()))) return false;
		if (mover != null && mover.character.layout != CharacterLayout.SinglePos) return occupant == null && IsHugeCharacterEnabledMoveTo(mover.character.layout, from, to);
		return true;
	}

	int GetAvailableTargetsFromPositionSkillPhase2(CombatCharacter cchar, CombatPosition cpos, Skill skill)
	{
		return GetAvailableTargetListFromPositionSkillPhase2(cchar, cpos, skill).Count;
	}

	/// <summary>
	/// How many opponents the character could attack from the position with its skills.
	/// </summary>
	public int GetAvailableTargetsFromPosition(CombatCharacter cchar, CombatPosition cpos)
	{
		int count = 0;
		if (cchar == null || cpos == null) return count;
		List<Skill> skills = cchar.gchar.GetSkillsForCChar(cchar.prowess);
		foreach (CombatCharacter target in characters)
		{
			if (target.player == cchar.player || !target.IsAlive()) continue;
			foreach (Skill skill in skills)
			{
				if (skill.IsEnemy() && TestAvailablePosition(GetCharacterPosition(target), cchar, skill, cpos, true))
				{
					count++;
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The active characters of the other side that reach the position with an attack skill,
	/// whatever stands there now.
	/// </summary>
	public List<CombatCharacter> GetCharactersCanAttackPosition(CombatPosition cpos)
	{
		List<CombatCharacter> result = new List<CombatCharacter>();
		foreach (CombatCharacter cchar in characters)
		{
			if (cchar.player == cpos.player || !cchar.IsActive()) continue;
			foreach (Skill skill in cchar.gchar.GetSkillsForCChar(cchar.prowess))
			{
				if (skill.IsEnemy() && TestAvailablePosition(cpos, cchar, skill, GetCharacterPosition(cchar), false))
				{
					result.Add(cchar);
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// A free back slot next to the character for a ranged fighter: with onlyIfCover one behind the
	/// sturdiest standing ally of the front row, else the one the fewest opponents can reach.
	/// </summary>
	CombatPosition FindRangedPosition(CombatCharacter cchar, bool onlyIfCover = true)
	{
		CombatPosition from = GetCharacterPosition(cchar);
		List<CombatPosition> positions = new List<CombatPosition>();
		List<CombatCharacter> covers = new List<CombatCharacter>();
		foreach (CombatPosition cpos in allPos)
		{
			if (!IsBackRow(cpos) || GetCharacterAtPosition(cpos) != null || !IsFriendlyNeighboringOtherAvail(from, cpos)) continue;
			CombatCharacter front = GetCharacterFrontOf(cpos);
			if (front != null && front != cchar && !front.IsDowned()) covers.Add(front);
			else if (onlyIfCover) continue;
			positions.Add(cpos);
		}
		return onlyIfCover ? AiTweak.CoverDecision(covers) : AiTweak.RangedPreferenceDecision(positions);
	}

	//# Skills in progress ########################################################################

	/// <summary>
	/// Called by name once the skill delay is over: runs the selected skill on the selected
	/// targets, the next step of a recursive skill without charging the boost again.
	/// </summary>
	void InvokeUseSkill()
	{
		UseSkill(stepChar, selectSkill, selectedSkillTargets, status != CombatStatus.Recursive);
	}

	/// <summary>
	/// Moves a recursive skill of the character on to its next step and selects it with its
	/// targets. False when there is none, it stopped (misses, its count, its targets dead) or the
	/// character cannot act. In simulation the caller runs the step, else it runs after a delay.
	/// </summary>
	bool DoRecursiveSkill(CombatCharacter cchar)
	{
		if (cchar == null || cchar.recursiveSkill == null) return false;
		RecursiveSkill recursive = cchar.recursiveSkill;
		recursive.count++;
		recursive.RefreshStop(simulate);
		if (recursive.stop || !cchar.IsActive() || recursive.IsAllTargetDead() || status == CombatStatus.CombatEnd)
		{
			// A simulation keeps it: the simulated step records the recursive skill it used.
			if (!simulate) cchar.recursiveSkill = null;
			return false;
		}
		selectSkill = recursive.GetSkill();
		selectedSkillTargets = new List<CombatPosition>(recursive.GetTargets());
		if (simulate) return true;
		PrepareDefendsForSkill(cchar, selectSkill, selectedSkillTargets);
		Invoke("InvokeUseSkill", AiTweak.UseSkillDelay);
		return true;
	}

	/// <summary>
	/// Carries out the moves queued after the clash. A move of a character that cannot be moved
	/// (downed ones unless the action ignores that) is dropped, together with the other moves of
	/// its action, which are the two halves of a swap.
	/// </summary>
	void ExecutePostActions()
	{
		if (afterClashActionList == null) return;
		foreach (AfterClashAction action in afterClashActionList)
		{
			bool blocked = false;
			foreach (CharacterPostAction post in action.charlist)
				if (post.moveTo != null && (post.cchar.IsDead() || !(post.cchar.IsMobile() || (post.ignoreDowned && post.cchar.IsDowned()))))
					blocked = true;
			if (blocked) continue;
			foreach (CharacterPostAction post in action.charlist)
				if (post.moveTo != null) MoveCharacter(post.cchar, post.moveTo);
		}
		UpdateCoverEffects();
		// The real combat shows the damage of the actions after this; a simulation is done with them.
		if (simulate) afterClashActionList = null;
	}

	/// <summary>
	/// Waits for the clash in which the character dies, then removes its objects.
	/// </summary>
	IEnumerator DestroyCharacterDelayed(CombatCharacter cchar)
	{
		while (status != CombatStatus.ClashStart) yield return null;
		yield return new WaitForSeconds(clashDuration / CombatSpeed);
		DestroyCharacter(cchar);
	}

	//# Turn ####################################################################################

	public bool IsEnabledSkipTurn()
	{
		if (stepChar == null || IsEvading) return false;
		if (status != CombatStatus.TurnStart && status != CombatStatus.SkillUsage) return false;
		return !(anyTutorialCombat && Tutorial.status.disableSkipTurn);
	}

	/// <summary>
	/// Ends the stepping character's turn without acting; a control skill ends with it.
	/// </summary>
	public void SkipTurn()
	{
		if (stepChar == null) return;
		if (!simulate)
		{
			CombatVerboseLog(stepChar.GetName() + " skips the turn");
			PlaySfx(SfxAsset.SkipTurn);
		}
		if (controlSkill.active) StopControlSkill();
		ResetSkill(false);
		status = CombatStatus.TurnEnd;
	}

	public bool IsBoostSkill()
	{
		return skillBoost;
	}

	/// <summary>
	/// Switches the boost of the selected skill; a new turn starts with it off.
	/// </summary>
	public void BoostSkill(bool boost = false)
	{
		skillBoost = boost;
	}

	/// <summary>
	/// Whether the boost raises this skill now to its next level.
	/// </summary>
	public bool IsBoostSkillAvailable(Skill skill)
	{
		return skill && GetBoostSkill(skill) != skill;
	}

	//# Overwatch ###############################################################################

	public bool IsOverwatchCharacter(CombatCharacter cchar)
	{
		foreach (CombatPosition cpos in allPos)
			if (cpos.overwatch.cchar != null && cpos.overwatch.cchar == cchar) return true;
		return false;
	}

	/// <summary>
	/// Removes every overwatch the character keeps.
	/// </summary>
	void RemoveOverwatchForCharacter(CombatCharacter cchar, bool verbose = false)
	{
		foreach (CombatPosition cpos in allPos)
		{
			if (cpos.overwatch.cchar == null || cpos.overwatch.cchar != cchar) continue;
			if (verbose) CombatVerboseLog(cchar.GetName() + " stops watching " + GetPositionName(cpos, true));
			cpos.overwatch.cchar = null;
			cpos.overwatch.skill = null;
			cpos.overwatch.execute = false;
		}
	}

	/// <summary>
	/// The first watched position that someone has stepped on.
	/// </summary>
	CombatPosition GetExecutingOverwatch()
	{
		foreach (CombatPosition cpos in allPos)
			if (cpos.overwatch.execute && cpos.overwatch.cchar != null) return cpos;
		return null;
	}

	/// <summary>
	/// The watcher uses its overwatch skill on the opponent that stepped on the position, once;
	/// an ally stepping there leaves the watch in place. While a clash runs it waits its turn.
	/// </summary>
	void UseOverwatch(CombatPosition cpos)
	{
		if (IsClashStatus()) return;
		CombatCharacter watcher = cpos.overwatch.cchar;
		Skill skill = cpos.overwatch.skill;
		CombatCharacter target = GetCharacterAtPosition(cpos);
		cpos.overwatch.execute = false;
		if (watcher != null && target != null && target.player == watcher.player) return;
		cpos.overwatch.cchar = null;
		cpos.overwatch.skill = null;
		if (watcher == null || !skill || target == null || !watcher.IsActive()) return;
		CombatVerboseLog(watcher.GetName() + " overwatch on " + GetPositionName(cpos, true) + " triggered by " + target.GetName());
		List<CombatPosition> targets = new List<CombatPosition> { cpos };
		PrepareDefendsForSkill(watcher, skill, targets);
		UseSkill(watcher, skill, targets);
	}

	//# Simulation ##############################################################################

	/// <summary>
	/// Scores a simulated run from the side of its first character: kills, downs, damage, armor
	/// and power taken from opponents count for it, the same on its own side against it, healing
	/// the other way round; effects by their damage score, positions by their change.
	/// </summary>
	void EvaluateAttack(SimStatus simstat)
	{
		CombatCharacter attacker = GetRealCharacter(simstat.firstChar);
		if (attacker == null) return;
		foreach (CombatCharacter schar in simCombat.characters)
		{
			CombatCharacter rchar = GetRealCharacter(schar);
			StatResult sr = schar.player == attacker.player ? simstat.friend : simstat.enemy;
			bool killed = schar.IsDead() || schar.IsMarkedToKill();
			if (!killed) sr.aliveCount++;
			if (rchar == null)
			{
				sr.positionScore += AiTweak.CalculatePositionChangeScore(attacker, schar, schar, simCombat, true);
				continue;
			}
			bool downedBefore = rchar.IsDowned() || rchar.IsMarkedToDown();
			if (killed && !(rchar.IsDead() || rchar.IsMarkedToKill()))
			{
				if (downedBefore) sr.downToKillCount++;
				else sr.instantKillCount++;
			}
			else if (!killed && !downedBefore && (schar.IsDowned() || schar.IsMarkedToDown())) sr.downCount++;
			int vitality = schar.GetVitality() - rchar.GetVitality();
			if (vitality < 0) sr.instantDamage -= vitality;
			else sr.instantHealing += vitality;
			sr.instantArmor += rchar.GetArmor(null, false, false) - schar.GetArmor(null, false, false);
			int power = schar.GetPower() - rchar.GetPower();
			if (power < 0) sr.instantPowerDmg -= power;
			else sr.instantPowerHeal += power;
			sr.effectDamage += AiTweak.CalculateEffectDamageScore(attacker, rchar, schar, new List<ActiveEffect>(), new List<ActiveEffect>(), new List<ActiveEffect>());
			sr.positionScore += AiTweak.CalculatePositionChangeScore(attacker, rchar, schar, simCombat);
		}
		StatResult e = simstat.enemy, f = simstat.friend;
		simstat.damageScore = AiTweak.CalculateDamageScore(
			e.instantKillCount - f.instantKillCount, e.downToKillCount - f.downToKillCount, e.downCount - f.downCount,
			e.instantDamage - f.instantDamage, f.instantHealing - e.instantHealing, e.instantArmor - f.instantArmor,
			e.instantPowerDmg - f.instantPowerDmg, f.instantPowerHeal - e.instantPowerHeal,
			e.effectDamage - f.effectDamage, f.positionScore - e.positionScore);
	}

	/// <summary>
	/// Points the simulated choice at the positions of the real combat; its recursive skill is
	/// rebuilt on them, not yet used. The choice succeeds when its target is found there.
	/// </summary>
	void ConvertPositionsFromSimulatedSpace(SimResult result)
	{
		if (result.selectedTarget != null) result.selectedTarget = GetRealPosition(result.selectedTarget);
		result.success = result.selectedTarget != null;
		if (result.extraMovePos != null) result.extraMovePos = GetRealPosition(result.extraMovePos);
		RecursiveSkill recursive = result.recursiveSkill;
		if (recursive == null) return;
		List<CombatPosition> targets1 = recursive.skill1targets.ConvertAll(GetRealPosition);
		List<CombatPosition> targets2 = recursive.skill2targets == recursive.skill1targets ? targets1 : recursive.skill2targets.ConvertAll(GetRealPosition);
		result.recursiveSkill = new RecursiveSkill(this, recursive.skill1, recursive.skill2, recursive.accuracy, targets1, targets2) { mincount = recursive.mincount, maxcount = recursive.maxcount };
	}
}
