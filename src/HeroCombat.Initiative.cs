/*
 * Orders combat turns and keeps up effects from round to round. InitRound ticks position and
 * character effects and rolls initiative for each character through CharacterInitRound. It then
 * raises prepared characters to the top and fills the shared iniCharacters list with
 * SortByInitiative. GetNextCharacter reads that list from the front, spends one action per pick
 * and sets stepChar. RebuildIniOrder and RebuildIniOrderForCharacter reorder the list mid-round
 * while keeping each character's stored random roll. Effects run through ExecuteEffect for
 * positions and ExecuteStatEffect for characters, and log groups are collected only outside
 * simulation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// This is the Internal Combat System Class of HeroC
/// </summary>
public partial class HeroCombat : MonoBehaviour
{
	/// <summary>
	/// Scans the effect pool in its own order and returns the linkTo of the first effect the
	/// character carries that falls in the evade range (evade true) or the resist range (evade
	/// false). It returns EffectLink.None when no such effect is found.
	/// </summary>
	EffectLink GetDiminishLevel(CombatCharacter cchar, bool evade)
	{
		foreach (EffectProp prop in EffectProp.GetPool(false))
		{
			if (cchar.HasEffect(prop))
			{
				// The range test is a plain enum comparison, so every level between the 10 and 100
				// members counts as a match.
				if (evade && prop.linkTo >= EffectLink.CombatDiminishingReturnsEvade10 && prop.linkTo <= EffectLink.CombatDiminishingReturnsEvade100)
					return prop.linkTo;
				else if (!evade && prop.linkTo >= EffectLink.CombatDiminishingReturnsResist10 && prop.linkTo <= EffectLink.CombatDiminishingReturnsResist100)
					return prop.linkTo;
			}
		}
		return EffectLink.None;
	}

	/// <summary>
	/// Adds every effect of each CombatTrait perk the character holds at level 1 or more, with no
	/// skill as the source.
	/// </summary>
	void AddPerkEffects(CombatCharacter cchar)
	{
		foreach (PerkEntry entry in cchar.gchar.perks.GetEntriesByType(PerkType.CombatTrait))
		{
			if (entry.GetLevel(true) >= 1)
			{
				foreach (EffectProp effect in entry.perk.effectProps)
					AddEffect(cchar, null, entry.perk, effect, false);
			}
		}
	}

	/// <summary>
	/// SORT CHARACTERS BY INITIATIVE
	/// </summary>
	List<CombatCharacter> SortByInitiative(List<CombatCharacter> charlist, bool roundstart = false)
	{
		// Builds the turn list in passes, one pass per possible action. Pass k takes each alive
		// character that still has an action k to spend, so a character with 2 actions and none
		// used appears twice, once in pass 0 and once in pass 1. The pass count is the highest
		// GetMaxActions over the whole characters list.
		List<CombatCharacter> iniCharacters = new List<CombatCharacter>();
		int maxactions = 0;
		for (int i = 0; i < characters.Count; i++)
			if (characters[i].GetMaxActions() > maxactions)
				maxactions = characters[i].GetMaxActions();

		CombatCharacter lockedTurn = null;

		//loop through more actions
		for (int actionIndex = 0; actionIndex < maxactions; actionIndex++)
		{
			//initiative entry by side
			List<CombatCharacter> iniEntryPlayerActiveOnly = new List<CombatCharacter>();
			List<CombatCharacter> iniEntryEnemyActiveOnly = new List<CombatCharacter>();
			//loop through chars
			foreach (CombatCharacter cchar in charlist)
			{
				// While the turn is locked, the current step character is kept out of the passes
				// and put back at the front afterwards. This happens only for its first
				// occurrence.
				if (lockturn && lockedTurn == null && cchar == stepChar)
				{
					lockedTurn = cchar;
					continue;
				}
				int charmaxactions = cchar.GetMaxActions();
				// usedActions < actionIndex + 1 skips passes already spent, so a character with 2
				// max actions and 1 used joins only pass 1.
				if (cchar.IsAlive() && cchar.GetMaxActions() > actionIndex && cchar.usedActions < actionIndex + 1)
				{
					iniEntryPlayerActiveOnly.Add(cchar);
				}
			}
			if (iniEntryPlayerActiveOnly.Count > 1)
				iniEntryPlayerActiveOnly.Sort(delegate (CombatCharacter a, CombatCharacter b)
				{
					// Order is descending inirandom, then active before inactive, then higher INI
					// property, then player before non-player, then ascending asset ref. Example:
					// a.inirandom 15 and b.inirandom 20 give r = 1, so b sorts first.
					int r = b.inirandom.CompareTo(a.inirandom);
					if (r == 0)
						if (b.IsActive() && !a.IsActive())
							r = 1;
						else if (!b.IsActive() && a.IsActive())
							r = -1;
					if (r == 0)
						r = b.gchar.GetProperty(ImpactProperty.INI, true).CompareTo(a.gchar.GetProperty(ImpactProperty.INI, true));
					if (r == 0)
						if (b.player && !a.player)
							r = 1;
						else if (!b.player && a.player)
							r = -1;
					if (r == 0)
						r = a.character.GetAssetRef().CompareTo(b.character.GetAssetRef());
					return r;
				});
			if (iniEntryEnemyActiveOnly.Count > 1)
				iniEntryEnemyActiveOnly.Sort(delegate (CombatCharacter a, CombatCharacter b)
				{
					int r = b.inirandom.CompareTo(a.inirandom);
					if (r == 0)
						if (b.IsActive() && !a.IsActive())
							r = 1;
						else if (!b.IsActive() && a.IsActive())
							r = -1;
					if (r == 0)
						r = b.gchar.GetProperty(ImpactProperty.INI, true).CompareTo(a.gchar.GetProperty(ImpactProperty.INI, true));
					if (r == 0)
						if (b.player && !a.player)
							r = 1;
						else if (!b.player && a.player)
							r = -1;
					if (r == 0)
						r = a.character.GetUID().CompareTo(b.character.GetUID());
					return r;
				});

			foreach (CombatCharacter cchar in iniEntryPlayerActiveOnly)
				iniCharacters.Add(cchar);
			foreach (CombatCharacter cchar in iniEntryEnemyActiveOnly)
				iniCharacters.Add(cchar);


		}

		// Clears the change markers so RecalculateIniOrderForCharacters only picks up initiative
		// changes made after this sort.
		for (int i = 0; i < charlist.Count; i++)
			charlist[i].initiativeChangedLastTurn = 0;

		if (lockturn && lockedTurn != null)
			iniCharacters.Insert(0, lockedTurn);

		return iniCharacters;
	}

	/// <summary>
	/// Replaces iniCharacters with a fresh sort of all characters. The log splits inirandom into
	/// current initiative plus random part, so 18 with initiative 10 prints "INI 10+8 (18)".
	/// </summary>
	void InitiativeSortByIniRandom(bool roundstart = false)
	{
		iniCharacters = SortByInitiative(characters, roundstart);
		foreach (CombatCharacter character in iniCharacters)
			if (character.IsActive())
				CombatVerboseLog(character.GetName() + " INI " + character.GetInitiative(true).ToString() + "+"
				+ (character.inirandom - character.GetInitiative(true)).ToString() + " (" + character.inirandom.ToString() + ")");
	}

	/// <summary>
	/// Per-round setup. Usage caps are reset, position effects run, each living character and each
	/// obstacle has its effects ticked and executed with round-start rules, and initiative is
	/// rolled and sorted. Finally the stuck counters are updated and characters marked during
	/// upkeep are killed or downed.
	/// </summary>
	void InitRound()
	{
		maxBoostUsage = CombatTweak.BoostMaxUsagePerRound;
		maxAidUsage = CombatTweak.AidMaxUsagePerRound;
		maxEmpowerUsage = CombatTweak.EmpowerMaxUsagePerRound;
		maxInspireUsage = CombatTweak.InspireMaxUsagePerRound;
		maxPrepareUsage = CombatTweak.PrepareMaxUsagePerRound;

		foreach (CombatPosition cpos in allPos)
			PositionNextRound(cpos);
		foreach (CombatCharacter cchar in characters)
			//man tenho q colocar esse versao p tanto matar obstaculos no round start
			if (cchar.IsObstacle()
			|| cchar.IsAlive())
			{
				CharacterNextRound(cchar);
				textDecales.Clear();
				CharacterExecuteStatEffects(cchar, false, true);
				ShowDigitTextDecales();
			}
		// A side stays stuck unless at least one of its characters returns true from
		// CharacterInitRound.
		bool enemystuck = true;
		bool playerstuck = true;
		foreach (CombatCharacter cchar in characters)
			if (CharacterInitRound(cchar))
				if (cchar.player)
					playerstuck = false;
				else
					enemystuck = false;
		// Takes the highest rolled inirandom among active characters so that prepared characters
		// can be placed one above it.
		int maxiniwithoutprepare = 0;
		foreach (CombatCharacter cchar in characters)
			if (cchar.IsActive() && cchar.inirandom > maxiniwithoutprepare)
				maxiniwithoutprepare = cchar.inirandom;
		foreach (CombatCharacter cchar in characters)
			if (cchar.IsActive() && cchar.prepare)
			{
				// Example: if the top roll is 22, every prepared character gets 23. Several
				// prepared characters tie, and the comparator decides between them. The prepare
				// flag is consumed here.
				cchar.inirandom = maxiniwithoutprepare + 1;
				cchar.prepare = false;
			}

		//special adjust in tut 2
		if (tutorialCombat2 && roundcount == 1)
		{
			// The character matched by this UID is set one above the prepared characters for this
			// round.
			foreach (CombatCharacter cchar in characters)
				if (cchar.character.GetUID() == "recsCECmuCAdeKTca") //dwarf
					cchar.inirandom = maxiniwithoutprepare + 2; //has to be after the prepare char to gain the initiative boost
		}

		// Sorting must come after the prepare and tutorial adjustments, because inirandom is the
		// primary sort key.
		InitiativeSortByIniRandom(true);

		if (enemystuck)
			autofight.enemyStuckedRounds++;
		else
			autofight.enemyStuckedRounds = 0;
		if (playerstuck)
			autofight.playerStuckedRounds++;
		else
			autofight.playerStuckedRounds = 0;

		KillOrDownMarkedCharacters();
		combatUI.SetInitiativeOrderDisplay();
	}
	#region.[[[[[[==========================DS==========================]]]]]]

	/// <summary>
	/// Found a bug related to prepare chars going first shortly after eachother (if you wanted).
	/// This function is made to address that issue by rearranging the initiative order per character
	/// with the priorly inserted osolated prepare char taken into account
	/// </summary>

	void RebuildIniOrderForCharacter(CombatCharacter prepareChar)
	{
		//Shift characters initiative by -2
		bool foundChar = false;
		// Moves prepareChar to index 1, just behind the current step character at index 0. Every
		// other entry after index 0 loses 2 inirandom, and prepareChar gets stepChar's value minus
		// 1. Example: [S20, A18, P15, B10] becomes [S20, P19, A16, B8], which a later resort
		// keeps. Only the first occurrence of prepareChar is removed.
		for (int iIniChar = 1; iIniChar < iniCharacters.Count; iIniChar++)
		{
			CombatCharacter iniChar = iniCharacters[iIniChar];
			if (iniChar == prepareChar && foundChar == false)
			{
				iniCharacters.RemoveAt(iIniChar);
				foundChar = true;
				// Stepping back after RemoveAt makes the entry that slid into this slot get
				// visited.
				iIniChar--;
				continue;
			}

			iniChar.inirandom -= 2;
		}

		iniCharacters.Insert(1, prepareChar);
		prepareChar.inirandom = stepChar.inirandom - 1;
	}

	/// <summary>
	/// Refreshes inirandom for characters whose initiative changed, re-sorts the turn list and
	/// animates the initiative bar into the new order.
	/// </summary>
	public void RebuildIniOrder()
	{
		RecalculateIniOrderForCharacters();
		InitiativeSortByIniRandom();
		combatUI.UpdateInitiativeWithAnimation(true, lockturn, lockturn);
	}

	void RecalculateIniOrderForCharacters()
	{
		// When the turn is locked, the step character is left as it is.
		for (int iIniChar = 0; iIniChar < characters.Count; iIniChar++)
		{
			// For characters that are alive and have a change in initiative, update their inirandom because that is the one that is used to sort the ini order.
			if (characters[iIniChar].IsActive() && characters[iIniChar].initiativeChangedLastTurn != 0 && !(lockturn && characters[iIniChar] == stepChar))
			{
				// Keeps the round's random roll and swaps in the current initiative. Example:
				// initiative 10 plus roll 8 gave 18, and after a +3 initiative change the value
				// becomes 21.
				characters[iIniChar].inirandom = characters[iIniChar].GetInitiative(true) + characters[iIniChar].initiative_RandomComponent_AtTurn;

				//Had to put this here due to vexina skills swapping places with other characters.
				if (characters[iIniChar].GetMaxActions() == 0)
				{
					characters[iIniChar].initiative_RandomComponent_AtTurn = 0;
					characters[iIniChar].inirandom = 0;
				}
			}
		}
	}

	/// <summary>
	/// Drops dead characters and any entry with no actions left. The step character is kept even at
	/// zero actions.
	/// </summary>
	void RefreshIniOrder()
	{
		// Walking backwards lets RemoveAt run without skipping the next entry.
		for (int i = iniCharacters.Count - 1; i >= 0; i--)
		{
			CombatCharacter iniChar = iniCharacters[i];
			if (!iniChar.IsAlive() || (iniChar != stepChar && iniChar.GetActions() <= 0))
				iniCharacters.RemoveAt(i);
		}

		combatUI.InvalidateUI();
	}

	/// <summary>
	/// GET NEXT CHARACTER
	/// This function is responsible for handling which turn will take place
	/// </summary>

	bool GetNextCharacter(CombatCharacter forceChar = null)
	{
		// Loops until a character that can act holds the turn, or until the list runs out.
		// Inactive picks are removed and the loop tries again. Sources are checked in this order:
		// pending evade characters, a forced character, the locked step character, then the
		// initiative list.
		if (!simulate)
			combatUI.InvalidateUI();

		bool takeTurn = false;
        while (true)
		{
			CombatCharacter nextChar = null;
			if (!anyTutorialCombat || !pauseAI)
			{
				ClearAllSelectPos();

				lastClickedPositionFriendly = null;
				lastClickedPositionHostile = null;

			}
			// Evading holds only while a queued evade character actually has somewhere to move.
			// With no evade positions it falls through to normal turn order.
			IsEvading = evadeCharacters != null && evadeCharacters.Count > 0;
			List<CombatPosition> movepositions = null;
			if (IsEvading)
			{
				SetSelectChar(null);

				if (GetEvadePositions(GetCharacterPosition(evadeCharacters[0])).Count == 0)
					IsEvading = false;
			}

			if (!IsEvading)
			{
				charactersMovedDuringEvade.Clear();
			}

			if (IsEvading)
			{
				nextChar = evadeCharacters[0];
				if (!simulate)
				{
					if (combatUI.temporarayActualIniIcon != null && combatUI.temporarayActualIniIcon.buttonHolder != null)
						Destroy(combatUI.temporarayActualIniIcon.buttonHolder);
					combatUI.CreateOneTemporaryIinitiativeIcon(nextChar);
				}

				activeEvadeCharacter = nextChar;
				evadeCharacters.RemoveAt(0);
				nextChar.waitForTurn = true;
				stepChar = nextChar;

				// Selects the first available move skill so that the evade turn opens with its
				// movement targets ready.
				foreach (Skill skill in Skill.GetPool())
					if (IsSkillAvailable(nextChar, skill, false) && skill.IsMove())
					{
						SelectSkill(skill);
						break;
					}

				// The targets are copied here and restored after CharacterNextTurn, so the evade
				// move targets chosen now stay selected.
				movepositions = new List<CombatPosition>(selectedSkillTargets);

				status = CombatStatus.EvadeSelection;
			}
			else if (forceChar != null)
			{
				nextChar = forceChar;
			}
			else if (lockturn)
			{
				nextChar = stepChar;
			}
			else
			{
				bool removedFirst = false;
				// The entry at index 0 belongs to the turn just finished. It is read once, and
				// when the scan reaches index 1 it is removed and the index steps back. iniChar
				// was already captured, so the next read of index 1 is the entry that was
				// originally third.
				for (int i = 0; i < iniCharacters.Count; i++)
				{
					CombatCharacter iniChar = iniCharacters[i];

					if (iniChar == null)
					{
						// No more initiative turns left in the round.
						break;
					}

					if (i == 1 && !removedFirst)
					{
						iniCharacters.RemoveAt(0);
						removedFirst = true;
						i--;
					}


					if (!simulate)
					{
						if (combatUI.temporarayActualIniIcon != null && combatUI.temporarayActualIniIcon.buttonHolder != null)
							Destroy(combatUI.temporarayActualIniIcon.buttonHolder);
						combatUI.MoveIniButtonsToTheirPositions(true, lockturn);

					}

					int maxactions = iniChar.GetMaxActions();

					// An entry is picked if it is waiting for its turn and still has unused
					// actions.
					if (iniChar.waitForTurn && iniChar.usedActions < iniChar.GetMaxActions())
					{
						if (iniChar.usedActions >= iniChar.GetMaxActions())
							iniChar.waitForTurn = false;

						iniChar.prepare = false;

						// Taking the turn spends one action, clamped at zero, and counts it in
						// usedActions. SortByInitiative relies on usedActions to decide which
						// passes a character joins.
						iniChar.actions--;
						if (iniChar.actions < 0) iniChar.actions = 0;
						iniChar.usedActions++;
						bool refreshcovereffects = false;
                        // Stunned characters whose inirandom lies between the picked character and
                        // the previous step character have had their slot passed over. Their
                        // expired TargetNextTurn effects are removed here. With no step character,
                        // the upper bound is unlimited.
                        int maxini = stepChar == null ? int.MaxValue : stepChar.inirandom;
						foreach (CombatCharacter cchar in characters)
							if (cchar.IsStunned() && cchar.inirandom < maxini && cchar.inirandom >= iniChar.inirandom)
								for (int n = 0; n < cchar.activeEffects.Count; n++)
									if (cchar.activeEffects[n].effect.duration == EffectDuration.TargetNextTurn && cchar.activeEffects[n].remainTurns <= 0)
									{
										refreshcovereffects = true;
										cchar.activeEffects.RemoveAt(n);
										n--;
									}

						if (refreshcovereffects)
							UpdateCoverEffects();

						nextChar = iniChar;
						break;
					}
					// Entries that are skipped are flagged to wait, so they can be picked on a
					// later call.
					iniChar.waitForTurn = true;
				}
			}

			// A null pick means no turns are left in the round, so the list is cleared.
			SetStepChar(nextChar);
			if (stepChar == null)
			{
				iniCharacters.Clear();
				break;
			}

			// In simulation, control returns as soon as the turn passes to the side that is not
			// being simulated.
			if (simulate && stepChar.player != isPlayerSimulate)
			{
				break;
			}

			if (!simulate)
			{
				// The AI gets a delay before it selects a skill. CreateSkillPopupStepCharRoutine
				// waits for that time.
				if (IsAIControlCharacter(stepChar))
				{
					if (stepChar.IsActive())
						autofight.nextUpdate = Game.GetTime() + autofight.AIdelayForSelectSkill;
				}
			}

			CharacterNextTurn(stepChar);


			if (IsEvading)
			{
				if (movepositions != null)
					selectedSkillTargets = new List<CombatPosition>(movepositions);
			}

			// Only an active step character ends the search with a turn. Otherwise its entry and
			// icons are dropped and the loop continues.
			if (stepChar.IsActive())
			{
				takeTurn = true;
				break;
			}

			CheckEndOfCombat();

			if (!simulate) combatUI.UpdateInitiative();

			iniCharacters.RemoveAt(0);
			if (!simulate) combatUI.RemoveCharacterInitiativeIcons(stepChar);

			// A locked turn is used once, and the lock is released even when the character could
			// not act.
			if (lockturn)
			{
				lockturn = false;
				break;
			}

			// avoid infinite loop due to stunned character
			if (forceChar != null)
				break;
		}

		if (!simulate & takeTurn)
			StartCoroutine(CreateSkillPopupStepCharRoutine());

		return takeTurn;
	}
	#endregion.[[[[[[==========================DF==========================]]]]]]


	#region.[[[[[[==========================DS==========================]]]]]]
	/// <summary>
	/// INIT CARACTER ROUND
	/// This class is resposible for calculating the initiative based on the random Test and the rival players initiative
	/// </summary>

	bool CharacterInitRound(CombatCharacter cchar)
	{
		// Rolls a character's initiative for the new round. It returns false for dead or AI-stuck
		// characters, and InitRound uses that result for the stuck counters. Actions are reset,
		// with a minimum of 1.
		cchar.inirandom = 0;
		cchar.inirandom2 = 0;
		cchar.inirandom3 = 0;
		cchar.waitForTurn = true;

		cchar.ResetActions();
		if (cchar.actions == 0) cchar.actions = 1;
		int ini = cchar.GetInitiative(true);
		int rndIni = Game.GetRandom(CombatTweak.IniMinRandom, CombatTweak.IniMaxRandom + 1);
		// Tutorial rounds replace the random roll with fixed values for specific character UIDs.
		// For some UIDs the value depends on whether the character is in the front or back row.
		if (tutorialCombat1 && roundcount == 1)
		{

			if (cchar.character.GetUID() == "recfSBrZsFHDEJdnL"
				|| cchar.character.GetUID() == "rec7I2MGx4UEhOmzX"
				|| cchar.character.GetUID() == "recCJxEIxlZB0BuGL"
				|| cchar.character.GetUID() == "recP5Wmf9F8z3Jbv3")
				if (IsFrontRow(cchar))
					rndIni = 24;
			if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh") //scout
				rndIni = 18;
			if (cchar.character.GetUID() == "recjJ0jIPl4e6aI81") //Priest
				rndIni = 12;

			if ((cchar.character.GetUID() == "recfSBrZsFHDEJdnL"
				|| cchar.character.GetUID() == "rec7I2MGx4UEhOmzX"
				|| cchar.character.GetUID() == "recCJxEIxlZB0BuGL"
				|| cchar.character.GetUID() == "recP5Wmf9F8z3Jbv3")
				&& IsBackRow(cchar))
				rndIni = 6;
		}
		else if (tutorialCombat1 && roundcount == 2)
		{
			if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh") //scout
				rndIni = 24;

		}
		else if (tutorialCombat2 && roundcount == 1)
		{

			if (cchar.character.GetUID() == "recjJ0jIPl4e6aI81") //Priest
				rndIni = 25;
			if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh") //scout
				rndIni = 12;
		}
		// set final initiative
		if (cchar.IsActive())
		{
			// The roll is stored so that RecalculateIniOrderForCharacters can rebuild inirandom
			// after the initiative stat changes.
			cchar.initiative_RandomComponent_AtTurn = rndIni;

			// Example: initiative 10 with a roll of 8 gives inirandom 18.
			cchar.inirandom = ini + rndIni;
			// Had to put this here due to vexina skills swapping places with other characters.
			if (cchar.GetMaxActions() == 0)
			{
				cchar.initiative_RandomComponent_AtTurn = 0;
				cchar.inirandom = 0;
			}
		}
		else
		{
			cchar.initiative_RandomComponent_AtTurn = 0;
			cchar.inirandom = 0;
		}
		if (!cchar.IsAlive())
			return false;
		// Extra action slots get lower values. With inirandom 18, a second action gets 13 and a
		// third gets 8, and neither can drop below 1.
		if (cchar.actions == 2)
			cchar.inirandom2 = Mathf.Max(1, cchar.inirandom - 5);
		if (cchar.actions == 3)
			cchar.inirandom3 = Mathf.Max(1, cchar.inirandom - 10);

		if (cchar.AIstucked)
			return false;
		return true;
	}
	#endregion.[[[[[[==========================DF==========================]]]]]]



	/// <summary>
	/// Adds the effect to the group for its skill, or starts a new group. An effect with no skill
	/// never joins an existing group, so each one gets its own.
	/// </summary>
	void AddEffectLogGroupBySkill(ActiveEffect acteffect, ref List<EffectGroup> effectGroups)
	{
		EffectGroup entry = null;
		foreach (EffectGroup effgroup in effectGroups)
			if (effgroup.skill == acteffect.skill && acteffect.skill != null)
			{
				entry = effgroup;
				break;
			}
		if (entry == null)
		{
			entry = new EffectGroup();
			entry.skill = acteffect.skill;
			entry.effects = new List<ActiveEffect>();
			effectGroups.Add(entry);
		}
		entry.effects.Add(acteffect);
	}

	/// <summary>
	/// Logs the stun source outside simulation, then applies the stun. SetImmobilized and WithDraw
	/// below follow the same pattern.
	/// </summary>
	void SetStunned(CombatCharacter cchar, ActiveEffect acteffect)
	{
		if (!simulate)
		{
			AddEffectLogGroupBySkill(acteffect, ref characterEffectGroups);
			combatUI.InvalidateUI();
		}
		StunCharacter(cchar);
	}

	void WithDraw(CombatCharacter cchar, ActiveEffect acteffect)
	{
		if (!simulate)
		{
			AddEffectLogGroupBySkill(acteffect, ref characterEffectGroups);
			combatUI.InvalidateUI();
		}
		WithDrawCharacter(cchar);
	}

	void SetImmobilized(CombatCharacter cchar, ActiveEffect acteffect)
	{
		if (!simulate)
		{
			AddEffectLogGroupBySkill(acteffect, ref characterEffectGroups);
			combatUI.InvalidateUI();
		}
		ImmobilizeCharacter(cchar);
	}

	/// <summary>
	/// Buffs and debuffs are applied on every call. DOT and HOT ticks only happen at round start
	/// and never on the first execution, so an effect does not tick when it lands. Stun, immobilize
	/// and withdraw are also applied only after the first execution.
	/// </summary>
	void ExecuteStatEffect(CombatCharacter cchar, ActiveEffect acteffect, bool firstExec, bool isRoundStart, bool reflexive)
	{

		EffectProp effect = acteffect.effect;
		string txt;

		CombatVerboseLog("ExecuteStatEffect(" + (reflexive ? "reflexive" : "standard") + ") " + cchar.GetName() + " "
			+ effect.category.ToString() + "(" + effect.subcategory.ToString() + ") " + String.FormatModValue(effect.mod, 1) + " " + effect.stat.ToString());

		if (effect.category == EffectCategory.Buff || effect.category == EffectCategory.Debuff)
			cchar.ApplyStatEffect(effect);

		switch (effect.category)
		{
			case EffectCategory.DOT:
				// The log and decale show the negated mod, while ModifyVitality and ModifyPower
				// receive the mod unchanged.
				if (!firstExec && isRoundStart)
				{
					if (!simulate)
					{
						txt = TextTemplate.GetText(TextTemplateType.CombatLog, "DOT" + effect.stat.ToString());
						String.Replace(ref txt, "%skill%", acteffect.skill ? SkillFormat(acteffect.skill) : "");
						String.Replace(ref txt, "%resisttype%", acteffect.effect.resisttype.ToString());
						String.Replace(ref txt, "%damage%", LogDamage((-effect.mod.value).ToString() + " " + (effect.stat == EffectStat.VIT ? "DMG" : effect.stat.ToString())));
						String.Replace(ref txt, "%target%", LogCharName(cchar));
						CombatLog(txt);
					}
					// Invulnerability blocks only VIT ticks. A POW tick still applies.
					if (effect.stat == EffectStat.VIT && !invulnerability)
					{
						ModifyVitality(cchar, effect.mod.value);
						textDecales.Add(new TextDecale(cchar, DecaleType.Digit, -effect.mod.value, DigitColor.Damage));
					}
					else
						if (effect.stat == EffectStat.POW)
					{
						ModifyPower(cchar, effect.mod.value);
						textDecales.Add(new TextDecale(cchar, DecaleType.Digit, -effect.mod.value, DigitColor.PowerMinus, true));
					}
				}
				break;
			case EffectCategory.HOT:
				if (!firstExec && isRoundStart)
				{
					if (!simulate)
					{
						txt = TextTemplate.GetText(TextTemplateType.CombatLog, "HOT");
						String.Replace(ref txt, "%target%", LogCharName(cchar));

						if (effect.stat == EffectStat.VIT)
							String.Replace(ref txt, "%value%", LogHealing("gains " + effect.mod.value.ToString() + " " + effect.stat.ToString()));
						else if (effect.stat == EffectStat.POW)
							String.Replace(ref txt, "%value%", LogAddPower("gains " + effect.mod.value.ToString() + " " + effect.stat.ToString()));

						string heal = "";
						if (acteffect.skill) heal = SkillFormat(acteffect.skill);
						else if (acteffect.perk) heal = PerkFormat(acteffect.perk);
						String.Replace(ref txt, "%skill%", heal);
						CombatLog(txt);
					}
					if (effect.stat == EffectStat.VIT)
					{
						ModifyVitality(cchar, effect.mod.value);
						textDecales.Add(new TextDecale(cchar, DecaleType.Digit, effect.mod.value, DigitColor.Healing));
					}
					else
					if (effect.stat == EffectStat.POW)
					{
						ModifyPower(cchar, effect.mod.value);
						textDecales.Add(new TextDecale(cchar, DecaleType.Digit, effect.mod.value, DigitColor.PowerPlus));
					}
				}
				break;
			case EffectCategory.Buff:
				break;
			case EffectCategory.Debuff:
				break;
			case EffectCategory.SpecDamage:
				break;
			case EffectCategory.Imped:
				break;
		}

		if (!firstExec)
		{
			switch (effect.subcategory)
			{
				case EffectSubCategory.Stun:
					SetStunned(cchar, acteffect);
					break;
				case EffectSubCategory.Immobilize:
					SetImmobilized(cchar, acteffect);
					break;
				case EffectSubCategory.Withdraw:
					WithDraw(cchar, acteffect);
					break;
			}
		}
	}

	/// <summary>
	/// Runs a position effect on the character standing there. It returns "execute" for effects
	/// that target the position and "infect" for effects that spread. PositionNextRound checks the
	/// "infect" flag to decide on its logging.
	/// </summary>
	string ExecuteEffect(CombatPosition cpos, CombatCharacter cchar, ActiveEffect acteffect)
	{
		string retFlags = "";
		string txt;

		if (!simulate)
			AddEffectLogGroupBySkill(acteffect, ref positionEffectGroups);

		// Only DOT and HOT effects go through the immunity and resist checks. Other categories
		// leave resisted false and always execute.
		if (acteffect.skill.effectTarget == SkillEffectTarget.Position)
		{

			bool resisted = false;
			bool immuned = false;
			List<EffectImmunityType> immunes = new List<EffectImmunityType>();
			int playercheck = cchar.GetResist(acteffect.effect.resisttype);
			int rolltaken = 1;
			if (cchar != null)
				if (acteffect.effect.category == EffectCategory.DOT || acteffect.effect.category == EffectCategory.HOT)

				{
					// The character is immune if any of its immunity effects shares an immunity
					// type with the incoming effect. The first shared type is recorded for the
					// log.
					foreach (ActiveEffect activeEffect in cchar.activeEffects)
					{
						if (activeEffect.effect.subcategory == EffectSubCategory.Immunity)
						{
							EffectImmunityType[] score = (
								from r in activeEffect.effect.immunitytypes
								join otherR in acteffect.effect.immunitytypes on r equals otherR
								select r
						   ).ToArray();
							if (score.Count() > 0)
							{
								if (!immunes.Contains(score[0]))
									immunes.Add(score[0]);
								immuned = true;
								break;
							}
						}
					}

					if (!immuned)
					{
						// ForceHit test mode skips the resist roll.
						if (testAttack == TestAttack.ForceHit)
						{
							rolltaken = MAX_LAYERS_PER_ANIM;
							CombatVerboseLog("Resist disabled (force hit)");
						}
						else
						{
							bool victim = !cchar.player && !simulate;
							// A successful test means the target resisted.
							if (Game.Test(playercheck, out rolltaken, victim))
							{
								CombatVerboseLog("Resist test success (" + rolltaken.ToString() + " to " + playercheck.ToString() + ")");
								resisted = true;
							}
							else
							{
								CombatVerboseLog("Resist test fail (" + rolltaken.ToString() + " to " + playercheck.ToString() + ")");
								resisted = false;
							}
						}

						// A character that cannot move counts as resisting Imped effects.
						if (!cchar.IsMobile() && acteffect.effect.category == EffectCategory.Imped)
						{
							resisted = true;
							rolltaken = 1;
							playercheck = MAX_LAYERS_PER_ANIM;
						}
						// When the neighbor in front was pushed, or the one behind was pulled, and
						// that neighbor cannot move, the resist message is not logged.
						bool ImpactedByPushPull = (acteffect.effect.category == EffectCategory.Imped && ((cchar.IsBackRow() && GetCharacterFrontOf(cchar) != null && GetCharacterFrontOf(cchar).pushed && !GetCharacterFrontOf(cchar).IsMobile()) || (cchar.IsFrontRow() && GetCharacterBehindOf(cchar) != null && GetCharacterBehindOf(cchar).pulled && !GetCharacterBehindOf(cchar).IsMobile()))); //Debug: else imped immunization will be ignored when being pushed or pulled

						if (resisted && !simulate && !ImpactedByPushPull)
						{
							txt = TextTemplate.GetText(TextTemplateType.CombatLog, resisted ? "Resist" : "ResistFail");
							String.Replace(ref txt, "%target%", LogCharName(cchar));
							String.Replace(ref txt, "%resisttype%", acteffect.effect.resisttype.ToString());
							String.Replace(ref txt, "%skill%", SkillFormat(acteffect.skill));
							String.Replace(ref txt, "%random%", rolltaken);
							String.Replace(ref txt, "%test%", playercheck);
							CombatLog(txt);
						}
					}
				}
			if (immuned && immunes.Count > 0 && !simulate)
			{
				foreach (EffectImmunityType immune in immunes)
				{
					txt = TextTemplate.GetText(TextTemplateType.CombatLog, "Immune");
					String.Replace(ref txt, "%target%", LogCharName(cchar));
					String.Replace(ref txt, "%immunetype%", immune.ToString());
					String.Replace(ref txt, "%skill%", SkillFormat(acteffect.skill));
					CombatLog(txt);
				}
			}

			else
			if (!resisted)
			{
				// Decales are cleared before the effect runs so that only its own digits are
				// shown. The effect runs with round-start rules so DOT and HOT ticks apply.
				textDecales.Clear();
				ExecuteStatEffect(cchar, acteffect, false, true, false);
				ShowDigitTextDecales();
			}
			retFlags += "execute";
		}
		else
			if (acteffect.skill.effectTarget == SkillEffectTarget.Spread)
		{
			// The skill's previous effect is removed first so the spread effect is replaced rather
			// than stacked.
			RemoveEffect(cchar, acteffect.skill);
			AddEffect(cchar, acteffect.skill, null, acteffect.effect, true);
			retFlags += "infect";
		}

		return retFlags;
	}


	/// <summary>
	/// Advances a position's effects by one round and runs each effect that is due on the occupant.
	/// Expired effects are removed, and a summary is logged outside simulation.
	/// </summary>
	void PositionNextRound(CombatPosition cpos)
	{
		string txt;
		CombatCharacter cchar = GetCharacterAtPosition(cpos);

		if (!simulate)
		{
			positionEffectGroups = new List<EffectGroup>();
			characterEffectGroups = new List<EffectGroup>();
		}

		string retflags = "";
		// remainDelay counts down first. remainTurns only counts down once the delay has run out,
		// and the effect runs while remainTurns stays at 0 or more.
		foreach (ActiveEffect acteffect in cpos.activeEffects)
		{
			acteffect.remainDelay--;
			if (acteffect.remainDelay <= 0)
			{
				acteffect.remainTurns--;
				if (acteffect.remainTurns >= 0 && cchar != null)
					retflags = ExecuteEffect(cpos, cchar, acteffect);
			}
		}

		bool rem;
		// Removal restarts the foreach each time, because removing from a collection during
		// foreach enumeration throws.
		do
		{
			rem = false;
			foreach (ActiveEffect acteffect in cpos.activeEffects)
				if (acteffect.remainTurns < 0)
				{
					cpos.RemoveEffect(acteffect);
					rem = true;
					break;
				}
		} while (rem);

		if (!simulate)
		{
			foreach (EffectGroup entry in positionEffectGroups)
			{
				// Shows the longest remaining duration plus one. For example, a highest
				// remainTurns of 2 is shown as 3.
				int fremturns = 0;
				foreach (ActiveEffect effect in entry.effects)
					if (effect.remainTurns > fremturns)
						fremturns = effect.remainTurns;
				++fremturns;

				txt = TextTemplate.GetText(TextTemplateType.CombatLog, "SkillEffectOnField");
				String.Replace(ref txt, "%field%", GetPositionName(cpos, false));
				String.Replace(ref txt, "%skill%", SkillFormat(entry.skill));
				String.Replace(ref txt, "%remain%", CombatCharacter.FormatRemainTurns(fremturns));
				CombatLog(txt);
			}

			// retflags holds the result of the last executed effect only.
			if (retflags == "infect")
			{
				foreach (EffectGroup entry in characterEffectGroups)
				{
					txt = TextTemplate.GetText(TextTemplateType.CombatLog, "InfectedField");
					String.Replace(ref txt, "%field%", GetPositionName(cpos, false));
					String.Replace(ref txt, "%skill%", SkillFormat(entry.skill));
					String.Replace(ref txt, "%target%", LogCharName(cchar));
					CombatLog(" field " + GetPositionName(cpos, false) +
					" uses " + SkillFormat(entry.skill) + " on " + LogCharName(cchar));
				}
			}
			foreach (EffectGroup entry in characterEffectGroups)
			{
				txt = TextTemplate.GetText(TextTemplateType.CombatLog, "SkillEffectOnFieldCharacter");
				String.Replace(ref txt, "%target%", LogCharName(cchar));
				String.Replace(ref txt, "%skill%", SkillFormat(entry.skill));
				String.Replace(ref txt, "%field%", GetPositionName(cpos, false));
				CombatLog(txt);
			}
		}

		//in case dot killed a character inside a position
		if (cchar != null)
			MarkCharacterIfOutOfVitality(cchar);
	}

	/// <summary>
	/// Records each character's cover state before a skill resolves.
	/// </summary>
	void SaveAllCharacterValuesBeforeSkill()
	{
		foreach (CombatCharacter cchar in characters)
			cchar.beforeSkill.covered = IsCoverCharacter(cchar, false);
	}

	/// <summary>
	/// An AI-controlled step character waits until autofight.nextUpdate before its skill popup
	/// opens. Player characters get the popup at once.
	/// </summary>
	IEnumerator CreateSkillPopupStepCharRoutine()
	{
		if (!simulate
			&& IsAIControlCharacter(stepChar))
		{
			float time = Game.GetTime();
			if (time < autofight.nextUpdate)
				yield return new WaitForSeconds(Mathf.Max(0, autofight.nextUpdate - time));
		}
		CreateSkillPopupStepChar();
	}

	void CreateSkillPopupStepChar()
	{
		//battle.combatUI.skillPopupDelay for some reason is not delayed when it inits
		combatUI.skillPopupDelay = 0f;
		combatUI.CreateSkillPopup(stepChar);
	}

	/// <summary>
	/// Advances the character's normal effects and reflex effects by one round and removes any that
	/// have expired. Clearing an effect also clears the flag it set, such as stunned, withDrawn,
	/// immobilized or tauntedBy. An expired negative ACT effect also resets
	/// negativeActionEffectOnCharacter.
	/// </summary>
	void CharacterNextRound(CombatCharacter cchar)
	{
		foreach (ActiveEffect acteffect in cchar.activeEffects)
		{
			acteffect.remainDelay--;
			if (acteffect.remainDelay <= 0)
				acteffect.remainTurns--;
		}

		// Each removal restarts the scan, because the collection changes while it is being
		// enumerated.
		bool remove;
		do
		{
			remove = false;
			foreach (ActiveEffect acteffect in cchar.activeEffects)
				if (acteffect.remainTurns < 0)
				{
					cchar.RemoveEffect(acteffect);
					remove = true;
					if (acteffect.effect.subcategory == EffectSubCategory.Stun)
						cchar.stunned = false;
					if (acteffect.effect.subcategory == EffectSubCategory.Withdraw)
						cchar.withDrawn = false;
					if (acteffect.effect.subcategory == EffectSubCategory.Immobilize)
						cchar.immobilized = false;
					if (acteffect.effect.subcategory == EffectSubCategory.Taunt)
						cchar.tauntedBy = null;
					if (acteffect.effect.stat == EffectStat.ACT && acteffect.effect.mod.value < 0)
					{
						// Incapacitated character can take their turns again
						cchar.negativeActionEffectOnCharacter = 0;
					}
					break;
				}
		} while (remove);


		foreach (ActiveEffect acteffect in cchar.activeReflexEffects)
		{
			acteffect.remainDelay--;
			if (acteffect.remainDelay <= 0)
				acteffect.remainTurns--;
		}
		do
		{
			remove = false;
			foreach (ActiveEffect acteffect in cchar.activeReflexEffects)
				if (acteffect.remainTurns < 0)
				{
					cchar.RemoveReflexEffect(acteffect);
					remove = true;
					break;
				}
		} while (remove);
	}

	/// <summary>
	/// Rebuilds the character's stats from its active effects. At a turn start that is neither a
	/// round start nor a first execution, expired TargetNextTurn effects are removed first and
	/// cover is refreshed.
	/// </summary>
	void CharacterExecuteStatEffects(CombatCharacter cchar, bool firstExec, bool isRoundStart)
	{
		string txt;
		if (!simulate)
		{
			characterEffectGroups = new List<EffectGroup>();
		}
		if (!isRoundStart && !firstExec)
		{
			bool refreshcovereffects = false;
			for (int i = 0; i < cchar.activeEffects.Count; i++)
				if (cchar.activeEffects[i].effect.duration == EffectDuration.TargetNextTurn && cchar.activeEffects[i].remainTurns <= 0)
				{
					refreshcovereffects = true;
					cchar.activeEffects.RemoveAt(i);
					i--;
				}

			if (refreshcovereffects)
				UpdateCoverEffects();
		}
		// Stat effects are reset and then every effect that is due is applied again, so buffs do
		// not add up across repeated calls.
		cchar.ResetStatEffects();
		foreach (ActiveEffect acteffect in cchar.activeEffects)
			if (acteffect.remainDelay <= 0)
			{
				// turnTotalDamage adds the vitality lost to each effect. A healing effect lowers
				// the total.
				int prevvitality = cchar.GetVitality(true);
				ExecuteStatEffect(cchar, acteffect, firstExec, isRoundStart, false);
				cchar.turnTotalDamage += prevvitality - cchar.GetVitality(true);
			}
		//execute perks
		if (cchar.gchar.HasPerk("Impervious")
			&& !cchar.HasImmunity(EffectImmunityType.NonMagicalAttack))
		{
			// Impervious puts its perk effects back unless the character has a Materialize effect
			// or already has NonMagicalAttack immunity.
			bool hasmaterialize = false;
			for (int i = 0; i < cchar.activeEffects.Count; i++)
				if (cchar.activeEffects[i].effect.subcategory == EffectSubCategory.Materialize)
					hasmaterialize = true;

			if (!hasmaterialize)
			{
				for (int i = 0; i < cchar.gchar.perks.GetEntries().Count; i++)
					if (cchar.gchar.perks.GetEntries()[i].GetName() == "Impervious")
					{
						foreach (EffectProp effect in cchar.gchar.perks.GetEntries()[i].perk.effectProps)
							AddEffect(cchar, null, cchar.gchar.perks.GetEntries()[i].perk, effect, false);
						break;
					}
			}
		}
		//log preferably the if involving negative effects after this loop
		if (!simulate & firstExec)
			foreach (EffectGroup entry in characterEffectGroups)
			{
				// Only a first execution logs the new effect groups. The remaining duration is
				// shown as the highest remainTurns plus one.
				int fremturns = 0;
				foreach (ActiveEffect effect in entry.effects)
					if (effect.remainTurns > fremturns)
						fremturns = effect.remainTurns;
				++fremturns;
				txt = TextTemplate.GetText(TextTemplateType.CombatLog, "Effects");
				String.Replace(ref txt, "%target%", LogCharName(cchar));
				String.Replace(ref txt, "%effect%", SkillFormat(entry.skill));
				String.Replace(ref txt, "%remain%", CombatCharacter.FormatRemainTurns(fremturns));
				CombatLog(txt);
			}
	}
}
