/*
 * Resolves combat damage and the health state it drives. InstantDamageCharacter rolls skill
 * damage, applies critical, armor and resist, logs the breakdown and passes the result to
 * ModifyVitality. ModifyVitality clamps vitality and calls MarkCharacterIfOutOfVitality, which
 * only flags a character to be downed or killed; KillOrDownMarkedCharacters later applies those
 * flags, and the diehard perk can revive the character instead. Movement, evade buttons and debug
 * test buttons round it out. Most side effects such as UI refresh, logging, sounds and animation
 * are skipped while `simulate` is set, so the same rules can run without showing anything.
 */
using System;
using UnityEngine;

public partial class HeroCombat : MonoBehaviour
{
	/// <summary>
	/// Returns false and leaves damage untouched when the skill has no positive maxdamage;
	/// otherwise writes the final damage and critical flag through the ref parameters and applies
	/// the damage. Resist is a percentage of the rolled (possibly critical) damage, taken before
	/// armor is subtracted. For example, damage 20, armor 5 and resist 25% give a resist of
	/// round(0.25*20)=5 and a final damage of 20-(5+5)=10.
	/// </summary>
	private bool InstantDamageCharacter(CombatCharacter attacker, CombatCharacter targetChar, Skill skill, bool skillBlocked, int skillResistPercent, ref int damage, ref bool critical)
	{
		if(skill.maxdamage == 0) return false;
		if(skill.maxdamage < 0)
		{
			CombatDebug("negative damage for skill "+skill.GetName(), true);
			return false;
		}
		int randomDamage = attacker.GetSkillDamage(skill);

		int totalDamage = 0;
		int numbdamage = 0;
		// The roll is only shown as a public roll for non-player attackers outside simulation;
		// numbdamage receives the random number for the log.
		bool numbph = !attacker.player && !simulate;
		// No critical test is made when the rolled damage is zero or less.
		critical = randomDamage>0 ? Game.Test(attacker.GetSkillCritical(skill, true), out numbdamage, numbph) : false;
		// In the first round of tutorialCombat2, one specific character always lands a critical.
		if(tutorialCombat2 && roundcount==1 && attacker.character.GetUID()=="recsCECmuCAdeKTca") critical = true;
		if(testAttack==TestAttack.ForceCrit) critical = true;
        if (critical) totalDamage = Mathf.RoundToInt(CombatTweak.CriticalDamageRate * randomDamage);

		damage = critical ? totalDamage : randomDamage;
		int totalArmor = targetChar.GetArmor(skill, skillBlocked, true, true);
		int totalResist = 0;
		// Rounded to whole points, so a small resist on small damage can round to zero.
		if(skillResistPercent>0) totalResist = Mathf.RoundToInt((skillResistPercent/100f)*damage);
		damage = damage-(totalArmor+totalResist);
		// Armor plus resist larger than the damage floors it at zero instead of healing the
		// target.
		if(damage<0) damage = 0;
		CombatVerboseLog("finaldamage="+damage+(critical ? ", criticalDamage="+totalDamage : ", randomDamage="+randomDamage)+", armor="+totalArmor+", resist="+totalResist, true);
		// A critical that armor fully absorbs is not reported as a critical to the caller.
		if(damage==0) critical = false;

		if(!simulate)
		{
			string log;
			if(critical) 
			{
				log = TextTemplate.GetText(TextTemplateType.CombatLog, "CriticalDamage", true);
				String.Replace(ref log, "%skill%", SkillFormat(skill));
				String.Replace(ref log, "%damage%", LogDamage(damage+" critical DMG"));
				String.Replace(ref log, "%target%", LogCharName(targetChar));
				String.Replace(ref log, "%random%", numbdamage);
				String.Replace(ref log, "%test%", attacker.GetSkillCritical(skill, true));
			}
			else
			{
				log = TextTemplate.GetText(TextTemplateType.CombatLog, "DamageRoll", true);
				String.Replace(ref log, "%skill%", SkillFormat(skill));
				String.Replace(ref log, "%damage%", LogDamage(damage+" DMG"));
				String.Replace(ref log, "%target%", LogCharName(targetChar));
				String.Replace(ref log, "%random%", numbdamage);
				String.Replace(ref log, "%test%", attacker.GetSkillCritical(skill, true));
			}
			CombatLog(log);
			CombatVerboseLog("damage calculation");
			CombatVerboseLog("damage base: ["+skill.mindamage+"-"+skill.maxdamage+"] random: "+randomDamage);
			if(critical) CombatVerboseLog("damage critical: "+totalDamage);
			// Armor without skill or block, so the cover and block lines below show how the total
			// was reached.
			CombatVerboseLog("armor base: "+targetChar.GetArmor(null, false, true, true));
			CombatVerboseLog("armor cover: "+(IsCoverCharacter(targetChar, true) ? CombatTweak.ArmorCoverBonus : 0));
			CombatVerboseLog("armor block: "+(skillBlocked ? CombatTweak.ArmorBlockBonus : 0));
			CombatVerboseLog("armor total: "+totalArmor);
			CombatVerboseLog("resist percent: "+skillResistPercent+"%");
			CombatVerboseLog("resist total: "+totalResist);
			CombatVerboseLog("damage total: "+damage+" = "+(damage+totalArmor+totalResist)+" - "+(totalArmor+totalResist));
			// Computed before ModifyVitality runs, so it shows the expected vitality rather than
			// the clamped result.
			CombatVerboseLog("result vitality: "+(targetChar.GetVitality(true)-damage)+" = "+targetChar.GetVitality(true)+" - "+damage);
		}
		
		// Runs in simulation too; only the logging above is skipped.
		ModifyVitality(targetChar, -damage);
		return true;
	}

	/// <summary>
	/// Adds value (negative for damage) to vitality and keeps it between 0 and the wounded maximum.
	/// vitChangedLastTurn records any loss, but a heal is recorded only if the character was not
	/// already at full vitality. For example, healing +5 at full vitality stores 0.
	/// </summary>
	public void ModifyVitality(CombatCharacter cchar, int value)
	{
		CombatPosition cpos = GetCharacterPosition(cchar);
		// Refreshes the bar only when the character has a position whose field has a scene object.
		if(cpos!=null && cpos.field!=null && cpos.field.fieldGO!=null) cpos.field.cposO.UpdateHealthAndPowerBarByValue();
		// Taken before the change so a heal can be told apart from a heal on a full character.
		bool before = cchar.GetVitalityRate()==1f;
		if(value<0)
		{
			// Invulnerability blocks only losses; heals still apply.
			if(!invulnerability) cchar.vitality += value; else if(!simulate) CombatVerboseLog("skip "+value+" damage (invulnerability on)");
		}
		else cchar.vitality += value;
		if(cchar.vitality<0) 
		{
			CombatVerboseLog("vitality correction to minimum (0)");
			cchar.vitality = 0;
		}
		else if(cchar.vitality>cchar.GetWoundedMaxVitality())
		{
			CombatVerboseLog("vitality correction to maximum ("+cchar.GetWoundedMaxVitality()+")");
			cchar.vitality = cchar.GetWoundedMaxVitality();
		}
		if(cchar.player) cchar.gchar.UpdateVitality(cchar);
		if(game.crewCombat.IsRunning() && cchar.ccUnit!=null && !cchar.player) cchar.ccUnit.companionFightVit = cchar.vitality;
		// Only flags the character; the actual down or kill happens in KillOrDownMarkedCharacters
		// or later steps.
		MarkCharacterIfOutOfVitality(cchar);
		if(value<0) cchar.vitChangedLastTurn = value; 
		else if(value>0)
		{
			if(!before) cchar.vitChangedLastTurn = value; else cchar.vitChangedLastTurn = 0;
		}
		else cchar.vitChangedLastTurn = 0;
	}

	/// <summary>
	/// Clamps power to the range 0 to GetMaxPower, so overflow in either direction is absorbed.
	/// </summary>
	private void ModifyPower(CombatCharacter cchar, int value)
	{
		cchar.power += value;
		if(cchar.power<0) cchar.power = 0;
		if(cchar.power>cchar.GetMaxPower()) cchar.power = cchar.GetMaxPower();
	}

	/// <summary>
	/// A character already downed, marked to skip the downed state, or an obstacle is flagged for
	/// death; anyone else is flagged to be downed.
	/// </summary>
	private void MarkCharacterIfOutOfVitality(CombatCharacter cchar)
	{
		if(cchar.GetVitality(true) > 0) return;
		if(cchar.IsDowned() || cchar.character.skipdowned || cchar.IsObstacle()) KillCharacter(cchar, CharKillType.Normal, false, true);
		else DownCharacter(cchar);
	}

	/// <summary>
	/// Applies the pending down and kill flags to every living character. revivedDuringClash is
	/// cleared first, so it only lists diehard revivals from this pass. A character flagged both
	/// ways is downed first, then killed.
	/// </summary>
	private void KillOrDownMarkedCharacters()
	{
		revivedDuringClash.Clear();
		foreach(CombatCharacter cchar in characters)
		{
			if(cchar.IsDead()) continue;
			if(cchar.IsMarkedToDown()) DownCharacter(cchar, true);
			if(cchar.IsMarkedToKill()) 
			{
				// When the selected skill needs time before the clash, the destruction is delayed.
				if(selectSkill!=null && SkillNeedsTimeBeforeClash(selectSkill)) KillCharacter(cchar, CharKillType.Instant, false, true);
				else KillCharacter(cchar, CharKillType.Instant);
			}
		}
	}

	/// <summary>
	/// Normal only sets killFlag, with an optional delayed kill decal; Instant and Destroy mark the
	/// character dead and remove it at once. Destroy skips both the diehard test and setting
	/// vitality to 1. A second call on a dead character does nothing, and a repeated Normal call
	/// does not log again.
	/// </summary>
	private void KillCharacter(CombatCharacter cchar, CharKillType killType = CharKillType.Normal, bool simpleRemove = false, bool delayed = false)
	{
		if(cchar.IsDead()) return;
		if(!simulate) combatUI.InvalidateUI();
		RemoveOverwatchForCharacter(cchar);
		bool diehardSuccess = false;
		// Diehard can save a non-player character once per combat from any kill except Destroy.
		if(killType!=CharKillType.Destroy && !cchar.player && !cchar.usedDiehard && cchar.gchar.perks.HasPerk(Perk.FindByUID("recLnryS33Ho2N1wb")))
		{
			int numbdiehard;
			if(simulate) diehardSuccess = Game.Test(CombatTweak.DiehardChance, out numbdiehard, false);
			else diehardSuccess = Game.Test(CombatTweak.DiehardChance, out numbdiehard, true);
			if(diehardSuccess) 
			{
				// Revives at DiehardVitRate of max vitality and clears every down and kill flag so
				// that later passes treat the character as standing.
				cchar.vitality = Mathf.RoundToInt(CombatTweak.DiehardVitRate*cchar.gchar.GetMaxVitality(true));
				cchar.gchar.UpdateVitality(cchar);
				if(!simulate) AddHealDecale(cchar);
				revivedDuringClash.Add(cchar);
				cchar.wasDowned = true;
				cchar.usedDiehard = true;
				cchar.dead = false;
				cchar.killFlag = false;
				cchar.downed = false;
				cchar.downFlag = false;
				if(!simulate)
				{
					string diehardLog = TextTemplate.GetText(TextTemplateType.CombatLog, "DiehardSuccess", true);
					String.Replace(ref diehardLog, "%character%", LogCharName(cchar));
					String.Replace(ref diehardLog, "%random%", numbdiehard);
					String.Replace(ref diehardLog, "%test%", CombatTweak.DiehardChance);
					CombatLog(diehardLog);
				}
				return;
			}
			else
			{
				if(!simulate)
				{
					string diehardLog = TextTemplate.GetText(TextTemplateType.CombatLog, "DiehardFail", true);
					String.Replace(ref diehardLog, "%character%", LogCharName(cchar));
					String.Replace(ref diehardLog, "%random%", numbdiehard);
					String.Replace(ref diehardLog, "%test%", CombatTweak.DiehardChance);
					CombatLog(diehardLog);
				}
			}
		}

		if(killType==CharKillType.Normal)
		{
			if(!cchar.killFlag)
			{
				cchar.killFlag = true;
				if(!simpleRemove)
				{
					if(!simulate)
					{
						CombatVerboseLog(cchar.GetName()+" flagged to kill");
						if(delayed) StartCoroutine(new KillDecaleRoutine(0) { owner = this, cchar = cchar });
						else 
						{
							AddKillDecale(cchar);
							PlaySfx(SfxAsset.Defeated, 0f, 1f);
						}
					}
					if(!simulate && killType!=CharKillType.Destroy)
					{
						string killLog = TextTemplate.GetText(TextTemplateType.CombatLog, "KillCharacter", true);
						String.Replace(ref killLog, "%character%", LogCharName(cchar));
						CombatLog(killLog);
					}
				}
			}
		}
		else
		{
			cchar.dead = true;
			if(killType!=CharKillType.Destroy)
			{
				// Dead non-destroyed characters keep 1 vitality.
				cchar.vitality = 1;
				cchar.gchar.UpdateVitality(cchar);
			}
			if(game.crewCombat.IsRunning() && cchar.ccUnit!=null && killType!=CharKillType.Destroy) cchar.ccUnit.Kill(false);
			if(!simulate)
			{
				if(delayed) DestroyCharacter(cchar, true);
				else DestroyCharacter(cchar);
				if(cchar==selectChar) SetSelectChar(null, true);
			}
			if(!simulate) RefreshIniOrder();
		}
	}

	/// <summary>
	/// Without instant, only marks the character (cchar.Down) and returns, so it can be called many
	/// times before KillOrDownMarkedCharacters. With instant, it applies the downed state, sets
	/// vitality to the downed maximum and then may trigger diehard for player characters. Dead,
	/// already downed, kill-flagged and obstacle characters are ignored.
	/// </summary>
	private void DownCharacter(CombatCharacter cchar, bool instant = false)
	{
		if(cchar.IsDead() || cchar.IsDowned() || cchar.IsMarkedToKill() || cchar.IsObstacle()) return;
		if(!simulate) combatUI.InvalidateUI();

		if(!instant) 
		{
			if(!cchar.IsMarkedToDown()) 
			{
				cchar.Down();
				if(!simulate) CombatVerboseLog(cchar.GetName()+" flagged to down");
			}
			return;
		}

		bool tutorialDowned = false;
		// In the prologue tutorial, outside tutorialCombat1, a downed player character shows the
		// tutorial and cannot use diehard.
		if(!simulate && GetCombatPosition(cchar).player && Game.IsPrologueTutorial() && !tutorialCombat1)
		{
			tutorialDowned = true;
			ShowTutorialDowned();
		}
		RemoveOverwatchForCharacter(cchar);
		RemoveCounterAttackFromCharacter(cchar);
		cchar.downed = true;
		cchar.vitality = cchar.gchar.GetDownedMaxVitality();
		cchar.gchar.UpdateVitality(cchar);
		UpdateCoverEffects();

		//DIEHARD ACTIVATION
		if(!tutorialDowned && cchar.player && !cchar.usedDiehard && cchar.gchar.perks.HasPerk(Perk.FindByUID("recLnryS33Ho2N1wb")))
		{
			int numbdiehard;
			bool diehardSuccess = Game.Test(CombatTweak.DiehardChance, out numbdiehard, false);
			if(diehardSuccess)
			{
				cchar.vitality = Mathf.RoundToInt(CombatTweak.DiehardVitRate*cchar.gchar.GetMaxVitality(true));
				cchar.gchar.UpdateVitality(cchar);
				revivedDuringClash.Add(cchar);
				cchar.wasDowned = true;
				cchar.usedDiehard = true;
				cchar.dead = false;
				cchar.killFlag = false;
				cchar.downed = false;
				cchar.downFlag = false;
				if(!simulate)
				{
					string diehardLog = TextTemplate.GetText(TextTemplateType.CombatLog, "DiehardSuccess", true);
					String.Replace(ref diehardLog, "%character%", LogCharName(cchar));
					String.Replace(ref diehardLog, "%random%", numbdiehard);
					String.Replace(ref diehardLog, "%test%", CombatTweak.DiehardChance);
					CombatLog(diehardLog);
				}
				return;
			}
			else
			{
				if(!simulate)
				{
					string diehardLog = TextTemplate.GetText(TextTemplateType.CombatLog, "DiehardFail", true);
					String.Replace(ref diehardLog, "%character%", LogCharName(cchar));
					String.Replace(ref diehardLog, "%random%", numbdiehard);
					String.Replace(ref diehardLog, "%test%", CombatTweak.DiehardChance);
					CombatLog(diehardLog);
				}
			}
		}

		if(!simulate)
		{
			// The down message is left out when the character is a pending counter attacker.
			if(counterAttacks.Count<=0 || !IsCharacterCounterAttacker(cchar))
			{
				string downLog = TextTemplate.GetText(TextTemplateType.CombatLog, "DownCharacter", true);
				String.Replace(ref downLog, "%character%", LogCharName(cchar));
				CombatLog(downLog);
			}
		}

		if(!simulate) SetAnimPhase(cchar, AnimType.Downed);
		if(!simulate) RefreshIniOrder();


		// If the downed maximum leaves no vitality, the character is killed straight away with a
		// Normal kill.
		if(cchar.GetVitality(true)>0) return;
		KillCharacter(cchar);
	}

	/// <summary>
	/// Works on downed or down-flagged characters only. Vitality is reset to WakeVitalityRate of
	/// the character's base vitality, never below 1; for example, a rate of 0.3 on base 1 rounds to
	/// 0 and becomes 1.
	/// </summary>
	private void WakeCharacter(CombatCharacter cchar, bool verbose = true)
	{
		if(!cchar.IsDowned() && !cchar.IsMarkedToDown()) return;
		if(!simulate) combatUI.InvalidateUI();

		cchar.Wake();
		cchar.vitality = Mathf.RoundToInt(CombatTweak.WakeVitalityRate*cchar.character.vitality);
		if(cchar.vitality==0) cchar.vitality = 1;
		cchar.gchar.UpdateVitality(cchar);
		UpdateCoverEffects();
		if(!simulate && verbose)
		{
			string wakeLog = TextTemplate.GetText(TextTemplateType.CombatLog, "WakeCharacter", true);
			String.Replace(ref wakeLog, "%character%", LogCharName(cchar));
			CombatLog(wakeLog);
		}
		if(!simulate) SetAnimPhase(cchar, AnimType.Idle);

		// The initiative order is rebuilt only if the woken character still has actions left.
		if(!simulate && cchar.GetActions()>0) RefreshIniOrder();
	}

	/// <summary>
	/// Downed characters count as having no vitality even though their vitality field is above
	/// zero.
	/// </summary>
	public int GetRealVitality(CombatCharacter cchar)
	{
		if(cchar.IsDowned()) return 0; else return cchar.GetVitality(true);
	}

	/// <summary>
	/// Caps vitality at the downed maximum, for example 12 vitality with a downed maximum of 5
	/// gives 5.
	/// </summary>
	public int GetDownedVitality(CombatCharacter cchar)
	{
		int downedMax = cchar.gchar.GetDownedMaxVitality();
		if(cchar.vitality>downedMax) return downedMax;
		return cchar.vitality;
	}

	private void WithDrawCharacter(CombatCharacter cchar)
	{
		if(cchar.IsDead() || cchar.IsStunned() || cchar.IsWithDrawn() || cchar.IsMarkedToKill() || cchar.IsObstacle()) return;
		if(!simulate) combatUI.InvalidateUI();
		RemoveOverwatchForCharacter(cchar);
		cchar.withDrawn = true;
	}

	private void StunCharacter(CombatCharacter cchar)
	{
		if(cchar.IsDead() || cchar.IsStunned() || cchar.IsMarkedToKill() || cchar.IsObstacle()) return;
		if(!simulate) combatUI.InvalidateUI();
		RemoveOverwatchForCharacter(cchar);
		cchar.stunned = true;
	}

	private void ImmobilizeCharacter(CombatCharacter cchar)
	{
		if(cchar.IsDead() || cchar.IsImmobilized() || cchar.IsMarkedToKill() || cchar.IsObstacle()) return;
		if(!simulate) combatUI.InvalidateUI();
		cchar.immobilized = true;
	}
	
	/// <summary>
	/// Clears the swap flag on the target position, then exchanges the two occupants and ends the
	/// skill. The mover's old position is read before the first move, because after it
	/// GetCharacterPosition would return the new one.
	/// </summary>
	private void MoveSwap(CombatCharacter cchar, CombatPosition cpos) 
	{
		cpos.swap = false;
		CombatCharacter targetCchar = GetCharacterAtPosition(cpos);
		CombatPosition stepCpos = GetCharacterPosition(cchar);
		MoveCharacter(cchar, cpos);
		MoveCharacter(targetCchar, stepCpos);
		
		status = CombatStatus.SkillEnd;
	}

	/// <summary>
	/// A move skill can take two clicks. An empty square, the mover's own square, or any pick in
	/// phase 2 completes the move; a downed occupant is swapped with the mover. A standing occupant
	/// picked in phase 1 is remembered as firstMovePos, and the next pick moves it.
	/// </summary>
	private void MoveSkill(CombatPosition cpos)
	{
		CombatCharacter targetCchar = GetCharacterAtPosition(cpos); 
		if(targetCchar==null || targetCchar==stepChar || movePhase==2) //check move phase
		{
			if(movePhase==2)
			{
				// In phase 2, the character at firstMovePos goes to the second pick and the mover
				// takes firstMovePos.
				MoveCharacter(GetCharacterAtPosition(firstMovePos), cpos);
				MoveCharacter(stepChar, firstMovePos);
			}
			else MoveCharacter(stepChar, cpos);
			status = CombatStatus.SkillEnd;
		}
		else if(targetCchar!=null && targetCchar.IsDowned())
		{
			CombatPosition stepCpos = GetCombatPosition(stepChar);
			MoveCharacter(stepChar, cpos);
			MoveCharacter(targetCchar, stepCpos);
			status = CombatStatus.SkillEnd;
		}
		else if(movePhase==1)
		{
			NextMovePhase();
			selectedSkillTargets.Clear();
			firstMovePos = cpos;
		}
	}
	
	/// <summary>
	/// Moving onto a square covered by an overwatch marks that overwatch to fire, and the mover
	/// loses any overwatch it held. Cover is then recalculated for the mover.
	/// </summary>
	private void MoveCharacter(CombatCharacter cchar, CombatPosition cpos, bool verbose=true)
	{
		if(!simulate) combatUI.InvalidateUI();
		if(!simulate && verbose)
		{
			string moveLog;
			if(IsSkillControlCharacter(cchar))
			{
				moveLog = TextTemplate.GetText(TextTemplateType.CombatLog, "MoveControl", true);
				String.Replace(ref moveLog, "%character%", LogCharName(cchar));
				String.Replace(ref moveLog, "%field%", GetPositionName(cpos));
			}
			else
			{
				moveLog = TextTemplate.GetText(TextTemplateType.CombatLog, "Move", true);
				String.Replace(ref moveLog, "%character%", LogCharName(cchar));
				String.Replace(ref moveLog, "%field%", GetPositionName(cpos));
			}
			CombatLog(moveLog);
		}
		cchar.MoveTo(cpos);
		if(cpos.overwatch.cchar!=null) cpos.overwatch.execute = true;
		RemoveOverwatchForCharacter(cchar);
		UpdateCoverEffects(cchar);
	}

	public bool IsNeedUpdateUI()
	{
		// No UI update in simulation, when hidden, or during a fast fight where AI controls both
		// sides.
		if(simulate || !show) return false;
		else if(autofight.fight==FightMode.BothAI && IsFastBothAI()) return false;
		return true;
	}

	private Vector2 GetCharacterUIoffset(Vector3 menuPos, CombatPosition cpos, bool rightSide)
	{
		// Screen points from the camera have y measured from the bottom, while GUI rects measure
		// from the top, so y is flipped.
		Vector2 offset = new Vector2(menuPos.x, Screen.height-menuPos.y);
		// Player-side and enemy-side characters are offset in opposite directions, scaled with the
		// UI.
		if(cpos.player) offset.x += rightSide ? 50f*Game.UIScale : -110f*Game.UIScale;
		else offset.x += rightSide ? -200f*Game.UIScale: 30f*Game.UIScale;
		return offset;
	}

	private void UpdateEvadeCharacterUI()
	{
		CombatCharacter combatChar = activeEvadeCharacter;
		if(combatChar==null) return;
		float width = 70f*Game.UIScale;
		float height = 25f*Game.UIScale;

		CombatPosition combatPos = GetCharacterPosition(combatChar);
		Vector3 menuPos = Camera.main.WorldToScreenPoint(combatPos.GetObjectPosition());
		Vector2 offset = GetCharacterUIoffset(menuPos, combatPos, false);
		Rect characterRect = new Rect(offset.x, offset.y, width, height);
		UpdateEvadeButtons(combatChar, characterRect);
	}

	/// <summary>
	/// Draws a cancel button one button-height above the rect; pressing it moves on to the next
	/// evade character.
	/// </summary>
	private void UpdateEvadeButtons(CombatCharacter cchar, Rect rect)
	{
		int x = (int)(13f*Game.UIScale);
		float cx = rect.x;
		float cy = rect.y;
		cy -= rect.height+2f*Game.UIScale;
		GUIStyle centerStyle = new GUIStyle();
		centerStyle.alignment = TextAnchor.MiddleCenter;
		centerStyle.fontSize = 4*x;
		centerStyle.normal.textColor = Color.black;

		if(IsNeedPlayerInput() && GUIButton("CANCEL", ref cx, ref cy, rect.width, rect.height, x)) NextActiveEvadeCharacter(false);
	}

	/// <summary>
	/// Debug panel, toggled by the X/O button. Each button advances y as it is drawn. The attack
	/// test button steps through TestAttack values in declaration order and wraps from ForceEvade
	/// back to Force. The fight button cycles through BothPlayer, AI and BothAI, with its label
	/// naming the current mode.
	/// </summary>
	private void ShowTestButtons(ref float x, ref float y, float width, float height, int fontSize)
	{
		float cx = x;
		float buttonWidth = width*0.5f;
		if(Game.GUIButton(showTestUI ? "X" : "O", ref cx, ref y, 25f, height, fontSize, "right")) showTestUI = !showTestUI;
		if(!showTestUI) return;
		if(Game.IsSlowMotion()) GUI.color = Color.green; else GUI.color = Color.white;
		if(Game.GUIButton("SLOW", ref cx, ref y, buttonWidth, height, fontSize, "right")) {Game.SlowMotion(!Game.IsSlowMotion()); CombatVerboseLog("[slowmotion "+(Game.IsSlowMotion() ? "on": "off")+"]");}
		GUI.color = Color.white;
		if(Game.IsPaused())
		{
			if(Game.GUIButton(">>", ref cx, ref y, buttonWidth, height, fontSize, "right")) {Game.Pause(false); CombatVerboseLog("[continue]");}
		}
		else
		{
			if(Game.GUIButton("||", ref cx, ref y, buttonWidth, height, fontSize, "right")) {Game.Pause(true); CombatVerboseLog("[pause]");}
		}
		GUI.color = !invulnerability ? Color.white : new Color(1f, 0.25f, 0.25f, 1f);
		if(Game.GUIButton("NO DAMAGE", ref cx, ref y, width, height, fontSize, "right")) {invulnerability = !invulnerability; CombatVerboseLog("[invulnerability "+(invulnerability ? "on": "off")+"]");}
		GUI.color = lockturn ? Color.green : Color.white;
		if(Game.GUIButton("LOCK TURN", ref cx, ref y, width, height, fontSize, "right")) {lockturn = !lockturn; CombatVerboseLog("[lockturn "+(lockturn ? "on": "off")+"]");}
		GUI.color = testAttack==TestAttack.Force ? Color.white : Color.green;
		if(Game.GUIButton(testAttack.ToString(), ref cx, ref y, width, height, fontSize, "right")) {if(testAttack==TestAttack.ForceEvade) testAttack = TestAttack.Force; else testAttack = (TestAttack)(((int)testAttack)+1); CombatVerboseLog("[testAttack "+testAttack.ToString()+"]");}
		GUI.color = Color.white;
		if(verboseLog) GUI.color = Color.green; else GUI.color = Color.white;
		if(Game.GUIButton("VERBOSE", ref cx, ref y, width, height, fontSize, "right")) verboseLog = !verboseLog;
		GUI.color = Color.white;
		if(autofight.fight==FightMode.BothPlayer)
		{
			if(Game.GUIButton("MANUAL", ref cx, ref y, width, height, fontSize, "right")) {autofight.fight = FightMode.AI; CombatVerboseLog("[autofight "+autofight.fight.ToString()+"]");}
		}
		else if(autofight.fight==FightMode.AI)
		{
			if(Game.GUIButton("AI", ref cx, ref y, width, height, fontSize, "right")) {autofight.fight = FightMode.BothAI; CombatVerboseLog("[autofight "+autofight.fight.ToString()+"]");}
		}
		else if(autofight.fight==FightMode.BothAI)
		{
			if(Game.GUIButton("AUTO", ref cx, ref y, width, height, fontSize, "right")) {autofight.fight = FightMode.BothPlayer; CombatVerboseLog("[autofight "+autofight.fight.ToString()+"]");}
		}
		GUI.color = Color.grey;
		// Status display only; the press result is ignored.
		Game.GUIButton(status.ToString(), ref cx, ref y, 150f, height, fontSize, "right");
		GUI.color = Color.white;
		y += height+2f*Game.UIScale;
	}

	/// <summary>
	/// Input is blocked while a simulation is processing, while exiting, or while autofailTime is
	/// still positive.
	/// </summary>
	public bool IsInputEnabled()
	{
		if(IsSimulateProcessing()) return false;
		if(onExiting) return false;
		if(autofailTime>0f) return false;
		return true;
	}

}
