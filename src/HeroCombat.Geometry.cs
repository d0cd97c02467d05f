/*
 * Runs the end of a clash: it kills or downs marked characters, hands control to any queued
 * counter-attacks, returns characters to passive animation and schedules EndClash. It also holds
 * the effect, decale and board-geometry helpers these steps and other combat code call. Each side
 * has cells 1 to 6, where odd numbers are the front row and even numbers the back row, and each
 * pair (1-2, 3-4, 5-6) is a line from top to bottom. Neighbours are therefore one cell apart for
 * front and back, and two apart for above and below. Counter-attacks work through shared fields:
 * ExecuteCounterAttacks saves the interrupted attack once and swaps in each queued counter, and
 * ResumeCounterAttack restores the saved attack.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public partial class HeroCombat : MonoBehaviour
{
	/// <summary>
	/// Runs instead of ending the clash while counter-attacks are still queued. It holds the clash
	/// animation, keeps the targets in their clash pose longer and moves status to BeforeTurnEnd.
	/// </summary>
	private void PrepareNextSkillPhase()
	{
		CombatVerboseLog("PrepareNextSkillPhase", true);

		// hold animation until end turn
		holdClashAnim = true;

		KillOrDownMarkedCharacters();

		foreach (CombatPosition target in clashInfo.targets)
		{
			CombatCharacter cchar = GetCharacterAtPosition(target);
			if (cchar != null)
			{
				// Each occupied target gets three return durations added; for example, with
				// clashReturnDuration 0.5 its endTime grows by 1.5.
				cchar.clash.endTime += clashReturnDuration * 3;
			}
		}

		status = CombatStatus.BeforeTurnEnd;

		DumpCombatLog();

		// Both clash-closing paths start this revive decale routine with argument 0 and this
		// component as owner.
		StartCoroutine(new ReviveDecaleRoutine(0) { owner = this });
	}

	private void PrepareEndClash()
	{
		KillOrDownMarkedCharacters();

		// Queued counters take priority, so the hold flag stays set and none of the clash-end
		// steps below run yet.
		if (CounterAttacksPending())
		{
			PrepareNextSkillPhase();
			return;
		}

		// stop hold animation until end of clash
		holdClashAnim = false;

		CombatVerboseLog("PrepareEndClash", true);
		status = CombatStatus.ClashEndAnim;

		InitCamera(false);
		combatBoard.PrepareEndClash();

		// Every character that is not dead runs its clash end. Obstacles and living characters go
		// back to passive animation unless their clash animation is held.
		foreach (CombatCharacter cchar in characters)
		{
			if (!cchar.IsDead())
			{
				CharacterEndClash(cchar);
			}

			if ((cchar.IsObstacle() || cchar.IsAlive()) && !IsHoldClashAnim(cchar))
			{
				CharacterSetPassiveAnim(cchar);
			}
		}
		
		// Invoke by name calls EndClash after clashReturnDuration seconds, which leaves time for
		// the return animations before status becomes ClashEnd.
		Invoke("EndClash", clashReturnDuration);

		DumpCombatLog();

		StartCoroutine(new ReviveDecaleRoutine(0) { owner = this });
	}

	private void AfterClashEnd()
	{
		status = CombatStatus.AfterClashEnd;
	}

	/// <summary>
	/// A null list means nothing is pending. After the post actions run, a damage digit appears
	/// only for living characters flagged showDamage. Setting the list to null afterwards makes
	/// each batch run once.
	/// </summary>
	private void UpdateAfterClash()
	{
		if (afterClashActionList == null)
		{
			return;
		}

		ExecutePostActions();
		foreach (AfterClashAction action in afterClashActionList)
		{
			foreach (CharacterPostAction post in action.charlist)
			{
				CombatCharacter cchar = post.cchar;
				if (post.showDamage && cchar.IsAlive())
				{
					AddTextDecale(cchar, DecaleType.Digit, post.damage, DigitColor.None, 0f, false);
				}
			}
		}
		afterClashActionList = null;
	}

	/// <summary>
	/// Final step of the chain that PrepareEndClash schedules: it closes the board clash, removes
	/// the background blur and sets ClashEnd.
	/// </summary>
	private void EndClash()
	{
		combatBoard.EndClash();
		SetBlurBackground(false);

		CombatVerboseLog("Clash End", true);

		status = CombatStatus.ClashEnd;
	}
	
	/// <summary>
	/// A null skill, such as an effect from a perk, skips both skill checks, so only a null
	/// character is refused. Obstacles accept effects only from CharAndObstacle skills. Other
	/// targets need a skill aimed at Character, CharAndObstacle or Spread. The effect argument is
	/// not read.
	/// </summary>
	private  bool CanAddEffectToCharacter(CombatCharacter cchar, Skill skill,  EffectProp effect)
    {
	    if (cchar == null)
	    {
		    return false;
	    }
	    
	    if (cchar.IsObstacle() && skill != null
					               && skill.effectTarget != SkillEffectTarget.CharAndObstacle)
	    {
		    return false;
	    }

	    if (skill != null && skill.effectTarget != SkillEffectTarget.Character
	                           && skill.effectTarget != SkillEffectTarget.CharAndObstacle
	                           && skill.effectTarget != SkillEffectTarget.Spread)
	    {
		    return false;
	    }

	    return true;
    }
	/// <summary>
	/// A cell accepts effects only from Position or Spread skills. Spread is the one target type
	/// that both this check and the character check accept.
	/// </summary>
	private  bool CanAddEffectToPosition(CombatPosition cpos, Skill skill,  EffectProp effect)
	{
		if (cpos == null)
		{
			return false;
		}
		
		if (skill.effectTarget != SkillEffectTarget.Position && 
		    skill.effectTarget != SkillEffectTarget.Spread)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Applies an effect according to its subcategory. Reflexive effects go on the reflex list.
	/// Cleanse removes a whole category and adds nothing. Taunt first clears existing taunts, so a
	/// character carries one taunt at a time. Materialize first strips one NonMagicalAttack
	/// immunity. Where the skill tests false, the ActiveEffect is built from the perk instead.
	/// Returns false only when CanAddEffectToCharacter refuses the target.
	/// </summary>
	private bool AddEffect(CombatCharacter cchar, Skill skill, Perk perk, EffectProp effect, bool showdecale = true, CombatCharacter attacker = null)
	{
		if (!CanAddEffectToCharacter(cchar, skill, effect))
		{
			return false;
		}

		GameCharacter attackerGchar = null;
		// Duration can depend on the attacker's game character; without an attacker, GetDuration
		// receives null.
		if (attacker != null)
		{
			attackerGchar = attacker.gchar;
		}
		
		if (effect.subcategory == EffectSubCategory.Reflexive)
		{
			cchar.AddReflexEffect(new ActiveEffect(skill, effect, effect.GetDuration(attackerGchar), effect.delay), showdecale);
		}
		else if (effect.subcategory == EffectSubCategory.Cleanse)
		{
			cchar.RemoveEffect(effect.category);
		}
		else if (effect.subcategory == EffectSubCategory.Taunt)
		{
			cchar.RemoveEffectsBySubcategory(effect.subcategory);
			ActiveEffect ae = skill
				? new ActiveEffect(skill, effect, effect.GetDuration(attackerGchar), effect.delay)
				: new ActiveEffect(perk, effect, effect.GetDuration(attackerGchar), effect.delay);
			cchar.AddEffect(ae, showdecale);
		}
		else if (effect.subcategory == EffectSubCategory.Materialize)
		{
			// when Materialize is applied, it removes the first NonMagicalAttack immunity
			if (cchar.HasImmunity(EffectImmunityType.NonMagicalAttack))
			{
				// The loop stops at the first match, so only one immunity is removed, and the list
				// is not indexed again after it shrinks.
				for (int i = 0; i < cchar.activeEffects.Count; i++)
				{
					if (cchar.activeEffects[i].effect.subcategory == EffectSubCategory.Immunity && 
					    cchar.activeEffects[i].effect.immunitytypes.Contains(EffectImmunityType.NonMagicalAttack))
					{
						cchar.RemoveEffect(cchar.activeEffects[i]);
						break;
					}
				}
			}
			ActiveEffect ae = skill
				? new ActiveEffect(skill, effect, effect.GetDuration(attackerGchar), effect.delay)
				: new ActiveEffect(perk, effect, effect.GetDuration(attackerGchar), effect.delay);
			cchar.AddEffect(ae, showdecale);
		}
		else
		{
			ActiveEffect ae = skill
				? new ActiveEffect(skill, effect, effect.GetDuration(attackerGchar), effect.delay)
				: new ActiveEffect(perk, effect, effect.GetDuration(attackerGchar), effect.delay);
			cchar.AddEffect(ae, showdecale);
		}
		
		return true;
	}

	/// <summary>
	/// Removes the skill's effects from both the regular and the reflex lists, so the caller need
	/// not know which list holds them.
	/// </summary>
	private bool RemoveEffect(CombatCharacter cchar, Skill skill)
	{
		if (cchar == null)
		{
			return false;
		}
		cchar.RemoveEffect(skill);
		cchar.RemoveReflexEffect(skill);

		return true;
	}
	
	/// <summary>
	/// The effect's subcategory decides which list it is removed from, in the same way AddEffect
	/// routes Reflexive effects.
	/// </summary>
	private bool RemoveEffect(CombatCharacter cchar, EffectProp effect)
	{
		if (cchar == null)
		{
			return false;
		}

		if (effect.subcategory == EffectSubCategory.Reflexive)
			cchar.RemoveReflexEffect(effect);
		else
			cchar.RemoveEffect(effect);

		return true;
	}

	/// <summary>
	/// Cell version of AddEffect. A match means an effect with the same airtableUID and decides
	/// between refreshing and adding.
	/// </summary>
	private bool AddEffect(CombatPosition cpos, Skill skill, EffectProp effect, CombatCharacter attacker = null)
	{
		if (!CanAddEffectToPosition(cpos, skill, effect))
		{
			return false;
		}

		GameCharacter attackerGchar = null;
		if (attacker != null)
		{
			attackerGchar = attacker.gchar;
		}
		
		// if it has not been already added by previous target type(s)
		bool targetAlreadyFound = false;
		// The same effect is not stacked on a cell. If it is already present with fewer turns
		// left, its duration is refreshed, and only when no instance is present is a new one
		// added. An existing instance with equal or longer duration is kept as it is.
		foreach (ActiveEffect ae2 in cpos.activeEffects)
		{
			if (effect.airtableUID == ae2.effect.airtableUID)
			{
				// For example, an existing instance with 1 turn left and a new duration of 3 is
				// raised to 3, while one with 4 turns left stays at 4.
				if (ae2.remainTurns < effect.GetDuration(attackerGchar))
					ae2.remainTurns = effect.GetDuration(attackerGchar);
				targetAlreadyFound = true;
			}
		}
		
		if (!targetAlreadyFound)
		{
			cpos.AddEffect(new ActiveEffect(skill, effect, effect.GetDuration(attackerGchar), effect.delay));
		}
		
		return true;
	}


	/// <summary>
	/// A non-reflexive effect only logs an error and is still added. Unlike the Reflexive branch of
	/// AddEffect, this path refuses the effect when any active Immunity effect shares an immunity
	/// type with it.
	/// </summary>
	private bool AddReflexEffect(CombatCharacter cchar, Skill skill, EffectProp effect, bool showdecale = true, CombatCharacter attacker = null)
	{
		if (effect.subcategory != EffectSubCategory.Reflexive)
		{
			Debug.LogError("can't add reflex effect (subcategory=" + effect.subcategory + ")");
		}

		if (!CanAddEffectToCharacter(cchar, skill, effect))
		{
			return false;
		}

		foreach (ActiveEffect ae in cchar.activeEffects)
		{
			if (ae.effect.subcategory == EffectSubCategory.Immunity)
			{
				// For example, an immunity listing {NonMagicalAttack} against an effect listing
				// NonMagicalAttack gives an intersection of 1, and the add is refused.
				int c = ae.effect.immunitytypes.Intersect(effect.immunitytypes).ToArray().Count();
				if (c > 0)
				{
					// if immune, do not try to add reflex
					return false;
				}
			}
		}

		GameCharacter attackerGchar = null;
		if (attacker != null)
		{
			attackerGchar = attacker.gchar;
		}

		cchar.AddReflexEffect(new ActiveEffect(skill, effect, effect.GetDuration(attackerGchar), effect.delay), showdecale);

		return true;
	}

	private bool RemoveReflexEffect(CombatCharacter cchar, Skill skill)
	{
		if (cchar == null)
		{
			return false;
		}

		cchar.RemoveReflexEffect(skill);

		return true;
	}

	/// <summary>
	/// Builds one "mod stat " chunk per reflex effect, each with a trailing space. With no stat,
	/// the category is shown with the resist type for Resistance effects, or with the subcategory
	/// otherwise. Returns an empty string when there are no reflex effects.
	/// </summary>
	private string FormatCharacterReflexEffects(CombatCharacter cchar)
	{
		string str = "";

		foreach (ActiveEffect ae in cchar.activeReflexEffects)
		{
			EffectProp ep = ae.effect;
			string resistName = ep.subcategory == EffectSubCategory.Resistance ? ep.resisttype.ToString() : ep.subcategory.ToString();
			string stat = ep.stat == EffectStat.None ? ep.category + "(" + resistName + ")" : ep.stat.ToString();

			str += String.FormatModValue(ep.mod) + " " + stat + " ";
		}

		return str;
	}

	/// <summary>
	/// With beforeSkillValue, returns the snapshot taken before the skill. Otherwise a character is
	/// covered only when it stands in the back row and the cell at position - 1 holds a different
	/// character that is not downed.
	/// </summary>
	public bool IsCoverCharacter(CombatCharacter cchar, bool beforeSkillValue = false)
	{
		if (beforeSkillValue)
			return cchar.beforeSkill.covered;

		if (IsFrontRow(cchar))
			return false;

		var charbehind = GetCharacterAtPosition(GetFrontOf(cchar));
		if (charbehind == null)
			return false;
		
		if (charbehind.IsDowned())
			return false;
		
		if (charbehind == cchar)
		{	
			Debug.LogWarning("Character covering for themselves");
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Checks the characters directly above and below (position ± 2 on the same side). A
	/// Defender-linked effect on either sets the result, and an Intervene-linked effect sets
	/// guarded; both can be true at once.
	/// </summary>
	public bool IsDefendedCharacter(CombatCharacter cchar, out bool guarded)
	{
		bool defended = false;
		guarded = false;
		if (GetCharacterAboveOf(cchar) != null)
		{
			foreach (ActiveEffect ae in GetCharacterAboveOf(cchar).activeEffects)
			{
				if (ae.effect.linkTo == EffectLink.Defender)
					defended = true;
				if (ae.effect.linkTo == EffectLink.Intervene)
					guarded = true;
			}
		}

		if (GetCharacterBelowOf(cchar) != null)
		{
			foreach (ActiveEffect ae in GetCharacterBelowOf(cchar).activeEffects)
			{
				if (ae.effect.linkTo == EffectLink.Defender)
					defended = true;
				if (ae.effect.linkTo == EffectLink.Intervene)
					guarded = true;
			}
		}

		return defended;
	}

	/// <summary>
	/// Only Overwatch skills can hide their target. The target is hidden when there is no attacker,
	/// or when the attacker is not the player and combatAreaTarget is off. A player attacker always
	/// sees the target.
	/// </summary>
	public bool IsHiddenTarget(Skill skill, CombatCharacter attacker = null)
	{
		if (skill == null)
			return false;

		if (skill.group != SkillGroup.Overwatch)
			return false;

		if (attacker == null || (!attacker.player && !game.settings.pubSettings.combatAreaTarget))
		{
			return true;
		}

		return false;
	}
	
	private  bool CounterAttacksPending()
	{
		return counterAttacks.Count > 0;
	}
	
	/// <summary>
	/// Linear search: returns true when any queued counter-attack belongs to this character.
	/// </summary>
	private bool IsCharacterCounterAttacker(CombatCharacter cchar)
	{
		int i = 0;
		while (i < counterAttacks.Count && cchar != counterAttacks[i].Attacker)
		{
			++i;
		}
		return i < counterAttacks.Count;
	}

	/// <summary>
	/// Expects at least one queued counter-attack, since entry 0 is read. The original attacker,
	/// skill and targets are saved only on the first call, so chained counters still resume the
	/// first attack. Counters run first-in first-out, each against one target.
	/// </summary>
	public void ExecuteCounterAttacks()
	{
		// initialization : memorize info of original clash for future resume
		if (attackAfterCounter == null)
		{
			attackAfterCounter = new CounterAttackSkillInterrupt(stepChar, selectSkill, selectedSkillTargets);
			counterAttackInProgress = true;
		}

		// fetch next counter-attack
		CounterAttack atk = counterAttacks[0];
		counterAttacks.RemoveAt(0);

		// prepare and execute this counter-attack
		attackAfterCounter.LastSkillUsed = atk.Attacker.lastSkillUsed;
		stepChar = atk.Attacker;
		selectSkill = atk.Skill;
		selectedSkillTargets = new List<CombatPosition> { GetCharacterPosition(atk.Target) };
		status = CombatStatus.SkillStart;
		StartSkill();
	}

	/// <summary>
	/// The order matters here: lastSkillUsed is written to the current stepChar, the last
	/// counter-attacker, before stepChar is switched back to the saved attacker.
	/// </summary>
	private void ResumeCounterAttack()
	{
		if (counterAttackInProgress && attackAfterCounter != null)
		{
			stepChar.lastSkillUsed = attackAfterCounter.LastSkillUsed;
			stepChar = attackAfterCounter.Attacker;
			selectSkill = attackAfterCounter.Skill;
			selectedSkillTargets =  attackAfterCounter.Targets;
			counterAttackInProgress = false;
			attackAfterCounter = null;
		}
	}

	/// <summary>
	/// Removes the character's first queued counter-attack, then strips three specific effects,
	/// matched by UID, from its active effects.
	/// </summary>
	private void RemoveCounterAttackFromCharacter(CombatCharacter cchar)
	{
		// if defending, remove counter attack
		if (IsCharacterInCounterAttackerList(cchar))
		{
			// The index search always finds an entry, because the list check above has already
			// passed.
			int i = 0;
			while (i < counterAttacks.Count && counterAttacks[i].Attacker != cchar)
			{
				++i;
			}
			counterAttacks.RemoveAt(i);
		}
		if (isEffectOnCharacter(cchar, "recVZAvjI7wkGZfZE") || isEffectOnCharacter(cchar, "recCDUtlhcBsIf9uv")
		                                                   || isEffectOnCharacter(cchar, "recD4yCVTtVRkNCHE"))
		{
			cchar.activeEffects.RemoveAll(t =>
				t.effect.airtableUID == "recVZAvjI7wkGZfZE" || t.effect.airtableUID == "recCDUtlhcBsIf9uv" ||
				t.effect.airtableUID == "recD4yCVTtVRkNCHE");
		}
	}

	/// <summary>
	/// Returns true when any active effect has the given airtableUID.
	/// </summary>
	private bool isEffectOnCharacter(CombatCharacter cchar, string effectAirTableUID)
	{
		int i = 0;
		while (i < cchar.activeEffects.Count && effectAirTableUID != cchar.activeEffects[i].effect.airtableUID)
		{
			++i;
		}

		return i < cchar.activeEffects.Count;
	}

	private bool IsCharacterInCounterAttackerList(CombatCharacter cchar)
	{
		int i = 0;
		while (i < counterAttacks.Count && counterAttacks[i].Attacker != cchar)
		{
			++i;
		}
		return i < counterAttacks.Count;
	}

	/// <summary>
	/// Does nothing while simulating. Shows every queued decale except digits, which
	/// ShowDigitTextDecales lays out. Block decales are dropped whenever any Critical decale is
	/// queued.
	/// </summary>
	private void ShowTextDecales()
	{
		if (simulate)
		{
			return;
		}
		
		// create critical text then other text but digit
		bool someone_critical = false;
		foreach (TextDecale td in textDecales)
		{
			if (td.type == DecaleType.Critical)
			{
				someone_critical = true;
			}
		}
		foreach (TextDecale td in textDecales)
		{
			if (td.type != DecaleType.Digit && !(td.type == DecaleType.Block && someone_critical))
			{
				AddTextDecale(td.cchar, td.type, td.num, td.digitColor, 0f, td.showSign);
			}
		}
	}

	private int GetCountDigitDecales()
	{
		int count = 0;
		foreach (TextDecale td in textDecales)
		{
			if (td.type == DecaleType.Digit)
			{
				++count;
			}
		}

		return count;
	}

	private void ShowDigitTextDecales()
	{
		if (simulate)
		{
			return;
		}
		
		const float dist = 2.5f;
		// Centres the digits horizontally 2.5 apart; for example, three digits land at -2.5, 0 and
		// 2.5, and a single digit lands at 0.
		float x = -dist * 0.5f * (GetCountDigitDecales() - 1);

		foreach (TextDecale td in textDecales)
		{
			if (td.type == DecaleType.Digit)
			{
				AddTextDecale(td.cchar, td.type, td.num, td.digitColor, x, td.showSign);
				x += dist;
			}
		}
	}

	/// <summary>
	/// Destroyed Unity objects compare as false. Walking the lists backwards keeps RemoveAt from
	/// skipping the entry after each removal.
	/// </summary>
	private void DecaleGarbageCollector()
	{
		// remove destroyed decales from characters
		foreach (CombatCharacter cchar in characters)
		{
			for (int i = cchar.decales.Count - 1; i >= 0; --i)
			{
				if (!cchar.decales[i])
				{
					cchar.decales.RemoveAt(i);
				}
			}
		}

		// remove destroyed decales from positions
		foreach (CombatPosition cpos in allPos)
		{
			for (int i = cpos.decales.Count - 1; i >= 0; --i)
			{
				if (!cpos.decales[i])
				{
					cpos.decales.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Destroys only non-text decales; the destroyed entries stay in the list until
	/// DecaleGarbageCollector drops them.
	/// </summary>
	private void CharacterKillAnimDecales(CombatCharacter cchar)
	{
		foreach (GameObject decale in cchar.decales)
		{
			if (decale)
			{
				if (!decale.GetComponent<Decale>().IsText())
					Destroy (decale);
			}
		}
	}

	/// <summary>
	/// Row comes from parity: position 4 gives 4 % 2 = 0, so it is in the back row, and position 3
	/// is in the front row.
	/// </summary>
	private bool IsFrontRow(int pos) { return (pos % 2) == 1; }
	public bool IsFrontRow(CombatPosition cpos) { return IsFrontRow(cpos.position); }
	public bool IsFrontRow(CombatCharacter cchar) { return IsFrontRow(cchar.position); }
	// note : Back row is even number
	private bool IsBackRow(int pos) { return (pos % 2) == 0; }
	public bool IsBackRow(CombatPosition cpos) { return IsBackRow(cpos.position); }
	public bool IsBackRow(CombatCharacter cchar) { return IsBackRow(cchar.position); }
	private bool IsTopLine(CombatPosition cpos) { return (GetLineIndex(cpos.position) == 1); }
	private bool IsTopLine(CombatCharacter cchar) { return (GetLineIndex(cchar.position) == 1); }
	private bool IsMidLine(CombatPosition cpos) { return (GetLineIndex(cpos.position) == 2); }
	private bool IsMidLine(CombatCharacter cchar) { return (GetLineIndex(cchar.position) == 2); }
	private bool IsBottomLine(CombatPosition cpos) { return (GetLineIndex(cpos.position) == 3); }
	private bool IsBottomLine(CombatCharacter cchar) { return (GetLineIndex(cchar.position) == 3); }

	/// <summary>
	/// Integer division pairs the cells: positions 5 and 6 both give 1 + 2 = 3, the bottom line.
	/// GetRowIndex gives 1 for front and 2 for back.
	/// </summary>
	private int GetLineIndex(int pos) { return (1 + ((pos - 1) / 2)); }
	public int GetLineIndex(CombatPosition cpos) { return GetLineIndex(cpos.position); }
	private int GetLineIndex(CombatCharacter cchar) { return GetLineIndex(cchar.position); }

	private int GetRowIndex(int pos) { return (2 - (pos % 2)); }
	private int GetRowIndex(CombatPosition cpos) { return GetRowIndex(cpos.position); }
	private int GetRowIndex(CombatCharacter cchar) { return GetRowIndex(cchar.position); }

	/// <summary>
	/// Cells on the same side share a row when their numbers have the same parity; for example, 1
	/// and 5 are both front.
	/// </summary>
	private bool IsSameRow(CombatPosition cpos1, CombatPosition cpos2)
	{
		if (cpos1.player != cpos2.player)
		{
			return false;
		}
		return ((cpos1.position - cpos2.position) % 2) == 0;
	}

	private bool IsSameRow(CombatCharacter cchar1, CombatCharacter cchar2)
	{
		if (cchar1.player != cchar2.player)
		{
			return false;
		}
		return ((cchar1.position - cchar2.position) % 2) == 0;
	}

	private bool IsSameLine(CombatPosition cpos1, CombatPosition cpos2) { return (GetLineIndex(cpos1.position) == GetLineIndex(cpos2.position)); }
	private bool IsSameLine(CombatCharacter cchar1, CombatCharacter cchar2) { return (GetLineIndex(cchar1.position) == GetLineIndex(cchar2.position)); }

	
	/// <summary>
	/// These lookups return null at the board edge or when the neighbouring cell is empty.
	/// </summary>
	public CombatCharacter GetCharacterFrontOf(CombatCharacter cchar)
	{
		CombatPosition cpos = GetFrontOf(cchar);
		if (cpos != null)
		{
			return GetCharacterAtPosition(cpos);
		}

		return null;
	}
	public CombatCharacter GetCharacterFrontOf(CombatPosition cpos)
	{
		CombatPosition cpos2 = GetFrontOf(cpos);
		if (cpos2 != null)
		{
			return GetCharacterAtPosition(cpos2);
		}

		return null;
	}

	public CombatCharacter GetCharacterBehindOf(CombatCharacter cchar)
	{
		CombatPosition cpos = GetBehindOf(cchar);
		if (cpos != null)
		{
			return GetCharacterAtPosition(cpos);
		}

		return null;
	}
	public CombatCharacter GetCharacterBehindOf(CombatPosition cpos)
	{
		CombatPosition cpos2 = GetBehindOf(cpos);
		if (cpos2 != null)
		{
			return GetCharacterAtPosition(cpos2);
		}

		return null;
	}

	private CombatCharacter GetCharacterAboveOf(CombatCharacter cchar)
	{
		CombatPosition cpos = GetAboveOf(cchar);
		if (cpos != null)
		{
			return GetCharacterAtPosition(cpos);
		}

		return null;
	}
	private CombatCharacter GetCharacterAboveOf(CombatPosition cpos)
	{
		CombatPosition cpos2 = GetAboveOf(cpos);
		if (cpos2 != null)
		{
			return GetCharacterAtPosition(cpos2);
		}

		return null;
	}

	private CombatCharacter GetCharacterBelowOf(CombatCharacter cchar)
	{
		CombatPosition cpos = GetBelowOf(cchar);
		if (cpos != null)
		{
			return GetCharacterAtPosition(cpos);
		}

		return null;
	}
	private CombatCharacter GetCharacterBelowOf(CombatPosition cpos)
	{
		CombatPosition cpos2 = GetBelowOf(cpos);
		if (cpos2 != null)
		{
			return GetCharacterAtPosition(cpos2);
		}

		return null;
	}

	/// <summary>
	/// A back-row cell's front neighbour is position - 1, for example 4 to 3; front-row cells have
	/// none.
	/// </summary>
	public CombatPosition GetFrontOf(CombatPosition cpos)
	{
		if (IsFrontRow(cpos))
		{
			return null;
		}
		
		return GetCombatPosition(cpos.position - 1, cpos.player);
	}
	private CombatPosition GetFrontOf(CombatCharacter cchar)
	{
		if (IsFrontRow(cchar))
		{
			return null;
		}
		
		return GetCombatPosition(cchar.position - 1, cchar.player);
	}

	public CombatPosition GetBehindOf(CombatPosition cpos)
	{
		if (IsBackRow(cpos))
		{
			return null;
		}
		
		return GetCombatPosition(cpos.position + 1, cpos.player);
	}
	public CombatPosition GetBehindOf(CombatCharacter cchar)
	{
		if (IsBackRow(cchar))
		{
			return null;
		}

		return GetCombatPosition(cchar.position + 1, cchar.player);
	}

	/// <summary>
	/// Above and below step by 2, for example 4 to 2 and 4 to 6; the top and bottom lines return
	/// null at their edges.
	/// </summary>
	private CombatPosition GetAboveOf(CombatPosition cpos)
	{
		if (IsTopLine(cpos))
		{
			return null;
		}
		
		return GetCombatPosition(cpos.position - 2, cpos.player);
	}
	private CombatPosition GetAboveOf(CombatCharacter cchar)
	{
		if (IsTopLine(cchar))
		{
			return null;
		}

		return GetCombatPosition(cchar.position - 2, cchar.player);
	}

	private CombatPosition GetBelowOf(CombatPosition cpos)
	{
		if (IsBottomLine(cpos))
		{
			return null;
		}
		
		return GetCombatPosition(cpos.position + 2, cpos.player);
	}
	private CombatPosition GetBelowOf(CombatCharacter cchar)
	{
		if (IsBottomLine(cchar))
		{
			return null;
		}

		return GetCombatPosition(cchar.position + 2, cchar.player);
	}

	/// <summary>
	/// Combines line and row, so position 3 becomes "Mid-Front", with "(Player)" or "(Enemy)" added
	/// when withSide is set.
	/// </summary>
	public string GetPositionName(CombatPosition cpos, bool withSide = false)
	{
		if (cpos == null) return "Unknown";
		string str = GetPositionName(cpos.position);
		if (withSide)
		{
			str += cpos.player ? "(Player)" : "(Enemy)";
		}
		return str;
	}
	
	/// <summary>
	/// The side comes from the character's cell; "(???)" appears when no cell is found.
	/// </summary>
	public string GetPositionName(CombatCharacter cchar, bool withSide = false)
	{
		if (cchar == null) return "Unknown";
		string str = GetPositionName(cchar.position);
		if (withSide)
		{
			CombatPosition cpos = GetCombatPosition(cchar);

			if (cpos != null)
			{
				str += cpos.player ? "(Player)" : "(Enemy)";
			}
			else
			{
				str += "(???)";
			}
		}
		return str;
	}

	private string GetPositionName(int pos)
	{
		string str = "";
		switch (GetLineIndex(pos))
		{
			case 1: str += "Top"; break;
			case 2: str += "Mid"; break;
			case 3: str += "Bottom"; break;
		}
		str += "-";
		str += IsFrontRow(pos) ? "Front" : "Back";
		return str;
	}

	/// <summary>
	/// Case-insensitive reverse of the cell numbering used above. Unknown names return 0, which is
	/// not a cell number.
	/// </summary>
	private static int GetPositionByName(string name)
	{
		switch (name.ToLower())
		{
			case "topfront": return 1;
			case "topback": return 2;
			case "midfront": return 3;
			case "midback": return 4;
			case "bottomfront": return 5;
			case "bottomback": return 6;
			default: return 0;
		}
	}
	private int GetRowByName(string name)
	{
		switch (name.ToLower())
		{
			case "front": return 1;
			case "back": return 2;
			default: return 0;
		}
	}
	private int GetLineByName(string name)
	{
		switch (name.ToLower())
		{
			case "top": return 1;
			case "mid": return 2;
			case "middle": return 2;
			case "bottom": return 3;
			default: return 0;
		}
	}

	/// <summary>
	/// Cells count as near when they differ and their lines are at most one apart, whatever their
	/// rows. For example, 1 is near 2, 3 and 4, and 3 is near every other cell.
	/// </summary>
	private bool IsNearPosition(int pos1, int pos2)
	{
		if (pos1 == pos2)
		{
			return false;
		}
		int row1 = GetLineIndex(pos1);
		int row2 = GetLineIndex(pos2);
		return Mathf.Abs(row1 - row2) <= 1;
	}
	private bool IsNearPosition(CombatPosition cpos1, CombatPosition cpos2)
	{
		if (cpos1.player == cpos2.player)
		{
			return IsNearPosition(cpos1.position, cpos2.position);
		}
		return false;
	}
	private bool IsNearPosition(CombatCharacter cchar1, CombatCharacter cchar2)
	{
		if (cchar1.player == cchar2.player)
		{
			return IsNearPosition(cchar1.position, cchar2.position);
		}
		return false;
	}
	private bool IsNearPosition(CombatPosition cpos, CombatCharacter cchar)
	{
		if (cpos.player == cchar.player)
		{
			return IsNearPosition(cpos.position, cchar.position);
		}
		return false;
	}

	private List<CombatPosition> GetNearPositions(CombatPosition cpos)
	{
		List<int> tmp = GetNearPositions(cpos.position);
		List<CombatPosition> poslist = new List<CombatPosition>();
		foreach (int pos in tmp)
		{
			poslist.Add(GetCombatPosition(pos, cpos.player));
		}
		return poslist;
	}
	private List<CombatPosition> GetNearPositions(CombatCharacter cchar)
	{
		List<int> tmp = GetNearPositions(cchar.position);
		List<CombatPosition> poslist = new List<CombatPosition>();
		foreach (int pos in tmp)
		{
			poslist.Add(GetCombatPosition(pos, cchar.player));
		}
		return poslist;
	}

	/// <summary>
	/// Scans cells 1 to 6, so the result from 5 is 3, 4 and 6.
	/// </summary>
	private List<int> GetNearPositions(int pos)
	{
		List<int> poslist = new List<int>();
		for (int i = 1; i <= 6; ++i)
		{
			if (IsNearPosition(pos, i))
			{
				poslist.Add(i);
			}
		}
		return poslist;
	}

	/// <summary>
	/// These overloads turn a missing list, or a list of characters, into reserved cells for the
	/// main overload.
	/// </summary>
	private List<CombatPosition> GetNearFreePositions(CombatPosition cpos)
	{
		List<CombatPosition> extraReservedPos = new List<CombatPosition>();
		return GetNearFreePositions(cpos, extraReservedPos);
	}

	private List<CombatPosition> GetNearFreePositions(CombatPosition cpos, List<CombatCharacter> extraReservedChar)
	{
		List<CombatPosition> extraReservedPos = new List<CombatPosition>();
		foreach (CombatCharacter c in extraReservedChar)
		{
			extraReservedPos.Add(GetCombatPosition(c));
		}
		return GetNearFreePositions(cpos, extraReservedPos);
	}

	/// <summary>
	/// Expects a character at cpos. A single-cell character needs an empty neighbour, while larger
	/// layouts ask IsHugeCharacterEnabledMoveTo. Reserved cells are always excluded.
	/// </summary>
	private List<CombatPosition> GetNearFreePositions(CombatPosition cpos, List<CombatPosition> extraReservedPos)
	{
		List<CombatPosition> tmp = GetNearPositions(cpos);
		List<CombatPosition> lst = new List<CombatPosition>();
		CombatCharacter cchar = GetCharacterAtPosition(cpos);

		foreach (CombatPosition cpos2 in tmp)
		{
			if (cchar.character.layout == CharacterLayout.SinglePos)
			{
				if (GetCharacterAtPosition(cpos2) != null)
				{
					continue;
				}
			}
			else
			{
				if (!IsHugeCharacterEnabledMoveTo(cchar.character.layout, cpos, cpos2))
				{
					continue;
				}
			}

			bool found = false;
			foreach (CombatPosition cpos3 in extraReservedPos)
			{
				if (cpos2 == cpos3)found = true;
			}
			if (!found)
				lst.Add(cpos2);
		}
		
		return lst;
	}

	/// <summary>
	/// Unlike GetNearFreePositions, an occupied cell stays available when its occupant can still be
	/// pushed aside during the evade.
	/// </summary>
	private List<CombatPosition> GetEvadePositions(CombatPosition cpos, List<CombatPosition> extraReservedPos = null)
	{
		CombatCharacter cchar = GetCharacterAtPosition(cpos);
		List<CombatPosition> ret = new List<CombatPosition>();

		foreach (CombatPosition cpos2 in GetNearPositions(cpos))
		{
			if (extraReservedPos != null && extraReservedPos.Contains(cpos2))
				continue;

			if (GetCharacterAtPosition(cpos2) != null && !IsMobileEvade(GetCharacterAtPosition(cpos2)))
				continue;

			if (cchar.character.layout == CharacterLayout.SinglePos)
			{
				ret.Add(cpos2);
			}
			else if (IsHugeCharacterEnabledMoveTo(cchar.character.layout, cpos, cpos2))
			{
				ret.Add(cpos2);
			}
		}

		return ret;
	}

	/// <summary>
	/// An occupant can be displaced if it is mobile, has not moved yet during this evade and takes
	/// one cell. A null (empty cell) counts as free.
	/// </summary>
	private bool IsMobileEvade(CombatCharacter cchar)
	{
		if (cchar != null)
			return cchar.IsMobile() && !charactersMovedDuringEvade.Contains(cchar) && cchar.character.layout == CharacterLayout.SinglePos;

		return true;
	}

	/// <summary>
	/// Returns the cells from 1 to 6 that are not in poslist; for example, {1, 4} gives {2, 3, 5,
	/// 6}.
	/// </summary>
	private List<int> GetInversePositionList(List<int> poslist)
	{
		List<int> ret = new List<int>();
		bool ok;
		for (int i = 1; i <= 6; i++)
		{
			ok = false;
			foreach (int pos in poslist)
			{
				if (pos == i)
				{
					ok = true;
				}
			}
			if (!ok)
			{
				ret.Add(i);
			}
		}
		return ret;
	}

	/// <summary>
	/// A maxhealing of 0 means no heal, and a negative value logs and returns false. Otherwise the
	/// roll uses minhealing and maxhealing + 1 as bounds and is returned through the ref parameter.
	/// Logging is skipped while simulating, but vitality still changes. For example, vitality 10
	/// with a roll of 4 logs "14 = 10 + 4".
	/// </summary>
	private bool InstantHealingCharacter(CombatCharacter attacker, CombatCharacter targetChar, Skill skill, ref int healing)
	{
		if (skill.maxhealing == 0)
		{
			return false;
		}
		if (skill.maxhealing < 0)
		{
			CombatDebug("negative healing for skill " + skill.GetName());
			return false;
		}

		healing = Game.GetRandom(skill.minhealing, skill.maxhealing + 1);

		if (!simulate)
		{
			string str = TextTemplate.GetText(TextTemplateType.CombatLog, "Healing");
			String.Replace(ref str, "%skill%", SkillFormat(skill));
			String.Replace(ref str, "%healing%", LogHealing("heals " + healing.ToString()));
			String.Replace(ref str, "%target%", LogCharName(targetChar));
			CombatLog(str);
			CombatVerboseLog("healing calculation");
			CombatVerboseLog("healing base: [" + skill.minhealing + "-" + skill.maxhealing + "] random: " + healing);
			CombatVerboseLog("result vitality: " + (targetChar.GetVitality() + healing) + " = " + targetChar.GetVitality() + " + " + healing);
		}

		ModifyVitality(targetChar, healing);

		return true;
	}
}
