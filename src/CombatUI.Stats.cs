#define SHOW_PRIVATE
#define SHOW_PUBLIC
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class CombatUI : MonoBehaviour {

	//===========================================================================
	private void UpdateStatSide(UIClosedSide uiSide, CombatCharacter cchar, CombatCharacter ochar, Character depchar = null) {
		//-----------------------------------------
		bool skipTurnVisible = heroCombat.IsEnabledSkipTurn() && ((IsPlayerControlSide(uiSide, cchar)) || (Game.IsTest() && heroCombat.autofight.fight == FightMode.BothPlayer)) && (cchar == heroCombat.stepChar) && !heroCombat.IsEvading;
		//-----------------------------------------
		if (uiSide.newFrame != null && uiSide.newEnemyFrame != null) {
			if (cchar == null || heroCombat.IsPlayerCharacter(cchar)) {
				uiSide.newFrame.SetActive(true);
				uiSide.newEnemyFrame.SetActive(false);
			} else {
				uiSide.newEnemyFrame.SetActive(true);
				uiSide.newFrame.SetActive(false);
			}
		}
		//-----------------------------------------
		int boostBlocked = heroCombat.IsEnabledBoost();
		if (!IsPlayerControlSide(uiSide, cchar)) boostBlocked |= 2;
		//-----------------------------------------
		CombatPosition cpos = null;
		if (cchar != null) cpos = heroCombat.GetCharacterPosition(cchar.position, cchar.player);
		//-----------------------------------------
		int stati = 0;
		int resi = 0;
		int effs = 0;
		if (cchar == null && depchar == null || heroCombat.selectSkill != null && heroCombat.selectSkill.type == SkillType.Self && ((uiSide == uiClosedLeft && !heroCombat.stepChar.player) || (uiSide == uiClosedRight && heroCombat.stepChar.player))) {
			if (VisualTweak.ShowEmptyCharacterSheet) {
				if (uiSide == uiClosedLeft && hideLeftFrame == 0) hideLeftFrame = Time.frameCount + 5;
				else if (uiSide == uiClosedRight && hideRightFrame == 0) hideRightFrame = Time.frameCount + 5;
			}
			uiSide.name.text = "";
			uiSide.skillName.text = "";
			for (int i = 0; i < CLOSED_STAT_ROWS; i++) uiSide.statRows[i].Update("", "", null, "", "");
			for (; effs < 3; effs++) {
				Game.UpdateSprite(uiSide.effectIcons[effs], null, false);
				tooltip.UpdateLink(uiSide.side + "EffIcon" + (effs + 1).ToString(), "");
			}
			if (uiSide == uiClosedRight) for (; resi < 2; resi++) uiSide.resRows[resi].Update("", "", null, null);
			//
			Game.UpdateSprite(uiSide.icon, null, false);
			uiSide.Show(false);

			uiSide.ShowForfeit(false);
			uiSide.ShowInfo(false);
			uiSide.ShowBoost(false);
			uiSide.buff.SetActive(false);
			uiSide.debuff.SetActive(false);
			uiSide.dot.SetActive(false);
			uiSide.immob.SetActive(false);
			uiSide.leader.SetActive(false);
			uiSide.elite.SetActive(false);
			return;
		}
		//-----------------------------------------
		if (cchar != null) {
			if (uiSide == uiClosedLeft) hideLeftFrame = 0;
			else if (uiSide == uiClosedRight) hideRightFrame = 0;
			if (uiSide.buttonForfeit) {
				if (Time.time > uiSide.forfeitHideTime || heroCombat.uiStepChar != prevLeftChar) uiSide.ShowForfeit(false);
			}
			//-----------------------------------------
			Skill skill = heroCombat.selectSkill;
			bool leftSide = (uiSide == uiClosedLeft);
			bool closed = true;

			bool skillenabled = heroCombat.IsSkillEnabled((!leftSide && ochar != null) ? ochar : cchar, skill);
			//-----------------------------------------
			FormatRow vit = FormatVitality(cchar, ochar, skill, leftSide, closed, skillenabled);
			FormatRow arm = FormatArmor(cchar, ochar, skill, leftSide, closed, skillenabled);
			FormatRow evd = FormatEvade(cchar, ochar, skill, leftSide, closed, skillenabled);
			FormatRow blc = FormatBlock(cchar, ochar, skill, leftSide, closed, skillenabled);
			FormatRow pow = FormatPower(cchar, ochar, skill, leftSide, closed, skillenabled);
			FormatRow act = FormatAction(cchar, ochar, skill, leftSide, closed, skillenabled);
			//
			string cname = cchar.GameName();
			uiSide.name.text = "<size=" + ((cname.Length > 22) ? 2200 / cname.Length : 100) + "%>" + cname + "</size>";
			uiSide.generalStatHolder.SetActive(skill == null || uiSide == uiClosedRight);
			uiSide.skillStatHolder.SetActive(skill != null);
			if (skill) uiSide.skillName.text = (cchar == heroCombat.stepChar) ? skill.GameName(true) : "Expected Damage";
			else uiSide.skillName.text = "";
			//
			if (cchar.IsObstacle()) {
				uiSide.statRows[stati++].Update("DUR", vit.text, vit.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), "Durability");
				uiSide.statRows[stati++].Update("HRD", arm.text, arm.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), "Hardness");
			} else {
				uiSide.statRows[stati++].Update("VIT", vit.text, vit.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("VIT"));
				uiSide.statRows[stati++].Update("ARM", arm.text, arm.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("ARM"));
			}
			uiSide.statRows[stati++].Update("EVD", evd.text, evd.color, "", "");
			tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("EVD"));
			uiSide.statRows[stati++].Update("BLC", blc.text, blc.color, "", "");
			tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("BLC"));
			uiSide.statRows[stati++].Update("POW", pow.text, pow.color, "", "");
			tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("POW"));
			uiSide.statRows[stati++].Update("ACT", act.text, act.color, "", "");
			tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("ACT"));
			//
			if (skill && skill.group != SkillGroup.Movement) {
				FormatRow dmg = FormatDamage(cchar, ochar, skill, leftSide, closed, skillenabled);
				FormatRow acc = FormatAccuracy(cchar, ochar, skill, leftSide, closed, skillenabled);
				FormatRow crt = FormatCritical(cchar, ochar, skill, leftSide, closed, skillenabled);
				//
				if (cchar != heroCombat.stepChar) {
					//iterate the right hand skill effects
					if (uiSide == uiClosedRight) {
						List<EffectResistType> restyp = skill.GetSkillEffectResistTypeList();
						for (; resi < 2 && resi < restyp.Count; resi++) {
							int res = cchar.GetResist(restyp[resi]);
							int colorIndex = 1;
							if (res > 0 && ochar != null && ochar.gchar.perks.HasPerk(Perk.FindByUID("recc1oSzqmvZzS0Gv"))) {
								res = Mathf.Max(0, res - 15);
								colorIndex = 0;
							}
							uiSide.resRows[resi].Update("", res.ToString() + "%", GetResistIcon(restyp[resi]), colorTable[colorIndex]);
						}
					}

					//iterate the effect category icons
				} else {
					List<EffectCategory> cats = skill.GetSkillEffectCategoryList();
					for (; effs < 3 && effs < cats.Count; effs++) {
						EffectCategory category = cats[effs];
						Game.UpdateSprite(uiSide.effectIcons[effs], GetEffectCategoryIcon(category), false);
						tooltip.UpdateLink(uiSide.side + "EffIcon" + (effs + 1).ToString(), CombatCharacter.FormatEffects(skill.effects, Colorize.Tooltip, "\n", category, cchar.character.GetGameCharacter()));
					}
				}
				uiSide.statRows[stati++].Update("DMG", dmg.text, dmg.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("DMG"));
				uiSide.statRows[stati++].Update("ACC", acc.text, acc.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("ACC"));
				if (uiSide == uiClosedRight) uiSide.statRows[stati++].Update("", "", null, "", "");
				else uiSide.statRows[stati++].Update("EFF", "", null, "", "");
				uiSide.statRows[stati++].Update("CRT", crt.text, crt.color, "", "");
				tooltip.UpdateLink(uiSide.side + "stat" + stati.ToString(), Tooltip.GetDescription("CRT"));
			} else {
				uiSide.statRows[stati++].Update("", "", null, "", "");
				uiSide.statRows[stati++].Update("", "", null, "", "");
				uiSide.statRows[stati++].Update("", "", null, "", "");
				uiSide.statRows[stati++].Update("", "", null, "", "");
			}
			for (; effs < 3; effs++) {
				Game.UpdateSprite(uiSide.effectIcons[effs], null, false);
				tooltip.UpdateLink(uiSide.side + "EffIcon" + (effs + 1).ToString(), "");
			}
			if (uiSide == uiClosedRight) for (; resi < 2; resi++) uiSide.resRows[resi].Update("", "", null, null);
			//
			Game.UpdateSprite(uiSide.icon, cchar.character.GetIcon(), !cchar.player);
			uiSide.Show(true);

			uiSide.buttonSkip.gameObject.SetActive(skipTurnVisible);
			uiSide.blockImage.SetActive(cchar.defend == DefendType.Block && !heroCombat.IsEvading);
			uiSide.evadeImage.SetActive(cchar.defend == DefendType.Evade && !heroCombat.IsEvading);
			uiSide.buttonBoost.gameObject.SetActive(!heroCombat.IsEvading && IsPlayerControlSide(uiSide, cchar) && (!heroCombat.anyTutorialCombat || !Tutorial.status.disableCombatLeader));
			uiSide.boostOffImage.SetActive(boostBlocked == 0 && !heroCombat.IsBoostSkill());
			uiSide.boostOnImage.SetActive(boostBlocked == 0 && heroCombat.IsBoostSkill());
			uiSide.boostDisabledImage.SetActive(boostBlocked != 0);
			uiSide.ShowInfo(IsEnabledToggleUI());

			bool controlEnabled = IsPlayerControlSide(uiSide, cchar);
			if (uiSide.buttonSkills != null) {
				List<Skill> skills = Skill.GetPool();
				List<Skill> skillsSkills = new List<Skill>();
				foreach (Skill pskill in skills) {
					if (heroCombat.IsSkillAvailable(cchar, pskill) && !pskill.IsMove()) skillsSkills.Add(pskill);
				}
				Skill.SortSkillsByAnimID(ref skillsSkills);
				while (skillsSkills.Count < 4) skillsSkills.Add(null);;
				foreach (Skill pskill in skills) {
					if (heroCombat.IsSkillAvailable(cchar, pskill) && pskill.IsMove()) skillsSkills.Add(pskill);
				}

				for (int i = 0; i < uiSide.buttonSkills.Count; i++) {
					UIButtonSkill button = uiSide.buttonSkills[i];
					if (i >= skillsSkills.Count || skillsSkills[i] == null) button.SetSkill(null, SkillAvail.NullReference, null, false);
					else {
						Skill bskill = skillsSkills[i];
						SkillAvail avail = controlEnabled ? heroCombat.GetSkillEnabledDetails(cchar, bskill) : SkillAvail.ControlDisabled;

						//while evading only move skills are usable
						if (heroCombat.IsEvading) {
							if (bskill.IsMove()) avail = SkillAvail.Avail;
							else avail = SkillAvail.ControlDisabled;
						}

						bool highlightUsableTargetSkill = false;
						if (HeroCombat.HighlightUsableSkillsOnTarget && !heroCombat.IsAnyTargetSelected) {
							CombatPosition pos = null;
							foreach (CombatPosition cp in heroCombat.allPos) { if (cp.select) { pos = cp; break; } }
							if (pos != null && heroCombat.GetAvailablePositionsForSkill(cchar, bskill).Contains(pos)) highlightUsableTargetSkill = true;
						}

						Skill boostskill = heroCombat.GetBoostSkill(bskill);
						button.SetSkill(boostskill, avail, cchar, highlightUsableTargetSkill);

						bool selected = Skill.IsSameSkill(bskill, skill) || (bskill.IsMove() && heroCombat.IsEvading);
						bool active = selected && heroCombat.IsTargetSelected();
						button.Select(selected);
						button.Active(active);

						bool boosted = heroCombat.IsBoostSkillAvailable(bskill);
						button.Boost(boosted);
					}
				}
			}
			//--------------------
			uiSide.buff.SetActive(cchar.HasEffectCategory(EffectCategory.Buff));
			uiSide.debuff.SetActive(cchar.HasEffectCategory(EffectCategory.Debuff));
			uiSide.dot.SetActive(cchar.HasEffectCategory(EffectCategory.DOT) || cchar.HasEffectCategory(EffectCategory.HOT));
			uiSide.immob.SetActive(cchar.HasEffectCategory(EffectCategory.Imped));
			uiSide.leader.SetActive(cchar.ccUnit != null && cchar.ccUnit.IsLeader());
			uiSide.elite.SetActive(cchar.ccUnit != null && cchar.ccUnit.IsElite() && !cchar.ccUnit.IsLeader());
			//
			tooltip.UpdateLink(uiSide.side + "BuffIcon", GetBuffTooltip(cchar));
			tooltip.UpdateLink(uiSide.side + "DebuffIcon", GetDebuffTooltip(cchar));
			tooltip.UpdateLink(uiSide.side + "DotIcon", GetDOTTooltip(cchar, cpos));
			tooltip.UpdateLink(uiSide.side + "ImmobIcon", GetImpedTooltip(cchar));
			tooltip.UpdateLink(uiSide.side + "LeaderIcon", Tooltip.GetDescription("CombatLeaderIcon"));
			tooltip.UpdateLink(uiSide.side + "EliteIcon", Tooltip.GetDescription("CombatEliteIcon"));
			tooltip.UpdateLink(uiSide.side + "ButtonBlock", controlEnabled ? Tooltip.GetDescription("CharacterBlockButton") : "");
			tooltip.UpdateLink(uiSide.side + "ButtonEvade", controlEnabled ? Tooltip.GetDescription("CharacterEvadeButton") : "");
			var boostText = Tooltip.GetDescription("CharacterBoostButton");
			String.Replace(ref boostText, "%cost%", CombatTweak.BoostResourceFulnessCost);
			AppendRFTooltipDescription(ref boostText, boostBlocked);
			tooltip.UpdateLink(uiSide.side + "BoostOff", boostText);
			tooltip.UpdateLink(uiSide.side + "BoostOn", boostText);
			tooltip.UpdateLink(uiSide.side + "BoostDisabled", boostText);
			return;
		}
		//-----------------------------------------
		if (depchar != null) {
			if (uiSide == uiClosedLeft) hideLeftFrame = 0;
			else if (uiSide == uiClosedRight) hideRightFrame = 0;
			Character gchar = depchar;
			string cname = gchar.GameName();
			uiSide.name.text = "<size=" + ((cname.Length > 20) ? 2000 / cname.Length : 100) + "%>" + cname + "</size>";
			uiSide.skillName.text = "";
			if (gchar.obstacle) {
				uiSide.statRows[stati++].Update("DUR", gchar.vitality, colorTable[1], "", "");
				uiSide.statRows[stati++].Update("HRD", gchar.armor, colorTable[1], "", "");

			} else {
				uiSide.statRows[stati++].Update("VIT", gchar.vitality, colorTable[1], "", "");
				uiSide.statRows[stati++].Update("ARM", gchar.armor, colorTable[1], "", "");
			}
			uiSide.statRows[stati++].Update("EVD", gchar.evade.ToString() + "%", colorTable[1], "", "");
			uiSide.statRows[stati++].Update("BLC", gchar.block.ToString() + "%", colorTable[1], "", "");
			uiSide.statRows[stati++].Update("POW", gchar.power, colorTable[1], "", "");
			uiSide.statRows[stati++].Update("ACT", gchar.actions, colorTable[1], "", "");
			for (; effs < 3; effs++) {
				Game.UpdateSprite(uiSide.effectIcons[effs], null, false);
				tooltip.UpdateLink(uiSide.side + "EffIcon" + (effs + 1).ToString(), "");
			}
			if (uiSide == uiClosedRight) for (; resi < 2; resi++) uiSide.resRows[resi].Update("", "", null, null);
			//
			Game.UpdateSprite(uiSide.icon, gchar.GetIcon(), !gchar.IsPlayer());
			uiSide.Show(true);
			uiSide.buff.SetActive(false);
			uiSide.debuff.SetActive(false);
			uiSide.dot.SetActive(false);
			uiSide.immob.SetActive(false);
			uiSide.leader.SetActive(false);
			uiSide.elite.SetActive(false);
		}
	}
	//===========================================================================
	public string GetFieldTooltip(CombatCharacter cchar) {
		if (fieldTooltipCached == null) {
			fieldTooltipCached = Tooltip.GetDescription("CombatField");
			String.ReplaceColors(ref fieldTooltipCached, Colorize.Tooltip);
		}
		string tooltip = fieldTooltipCached;
		if (cchar.IsObstacle()) String.Replace(ref tooltip, "VIT", "DUR");
		String.Replace(ref tooltip, "%vit%", cchar.GetVitality(true));
		String.Replace(ref tooltip, "%maxvit%", cchar.GetMaxVitality());
		String.Replace(ref tooltip, "%pow%", cchar.GetPower(true));
		String.Replace(ref tooltip, "%maxpow%", cchar.GetMaxPower());
		return tooltip;
	}
	public string GetBuffTooltip(CombatCharacter cchar) {
		List<ActiveEffect> ceffects = cchar.GetActiveEffects(EffectCategory.Buff);
		List<ActiveEffect> creffects = cchar.GetActiveReflexEffects(EffectCategory.Buff);
		string tooltip = CombatCharacter.GetEffectIconDescription(ceffects.Count > 0 ? CombatSprite.Buff : CombatSprite.Unknown, "BUFF", Tooltip.blue, creffects.Count > 0 ? CombatSprite.Debuff : CombatSprite.Unknown, "ATTACKER RECEIVES", Tooltip.red);
		String.Replace(ref tooltip, "%Effects%", CombatCharacter.FormatEffects(ceffects, Colorize.Tooltip));
		String.Replace(ref tooltip, "%ReflexEffects%", CombatCharacter.FormatEffects(creffects, Colorize.Tooltip, "\n", heroCombat.stepChar != cchar ? heroCombat.stepChar : null));

		return tooltip;
	}
	public string GetDebuffTooltip(CombatCharacter cchar) {
		List<ActiveEffect> ceffects = cchar.GetActiveEffects(EffectCategory.Debuff);
		List<ActiveEffect> creffects = cchar.GetActiveReflexEffects(EffectCategory.Debuff);
		string tooltip = CombatCharacter.GetEffectIconDescription(ceffects.Count > 0 ? CombatSprite.Debuff : CombatSprite.Unknown, "DEBUFF", Tooltip.red, creffects.Count > 0 ? CombatSprite.Buff : CombatSprite.Unknown, "ATTACKER RECEIVES", Tooltip.blue);
		String.Replace(ref tooltip, "%Effects%", CombatCharacter.FormatEffects(ceffects, Colorize.Tooltip, "\n", heroCombat.stepChar != cchar ? heroCombat.stepChar : null, cchar.tauntedBy != null ? cchar.tauntedBy : null));
		String.Replace(ref tooltip, "%ReflexEffects%", CombatCharacter.FormatEffects(creffects, Colorize.Tooltip));

		return tooltip;
	}
	public string GetDOTTooltip(CombatCharacter cchar){
		string tooltip = CombatCharacter.GetEffectIconDescription(CombatSprite.DOT, "OVER TIME EFFECTS", Tooltip.purple, CombatSprite.Unknown, "", "");
		String.Replace(ref tooltip, "%Effects%", CombatCharacter.FormatEffects(cchar.GetActiveEffects(EffectCategory.DOT, EffectCategory.HOT), Colorize.Tooltip));

		return tooltip;
	}
	public string GetDOTTooltip(CombatCharacter cchar, CombatPosition cpos) {
		string tooltip = CombatCharacter.GetEffectIconDescription(CombatSprite.DOT, "OVER TIME EFFECTS", Tooltip.purple, CombatSprite.Unknown, "", "");
		List<ActiveEffect> effects = new List<ActiveEffect>();
		if (cchar != null) effects.AddRange(cchar.GetActiveEffects(EffectCategory.DOT, EffectCategory.HOT));
		if (cpos != null) effects.AddRange(cpos.activeEffects.Where(c => c.effect.category == EffectCategory.DOT || c.effect.category == EffectCategory.HOT));
		String.Replace(ref tooltip, "%Effects%", CombatCharacter.FormatEffects(effects, Colorize.Tooltip));
		
		return tooltip;
	}
	public string GetImpedTooltip(CombatCharacter cchar){
		string tooltip = CombatCharacter.GetEffectIconDescription(CombatSprite.Impediment, "IMPEDIMENT", Tooltip.orange, CombatSprite.Unknown, "", "");
		String.Replace(ref tooltip, "%Effects%", CombatCharacter.FormatEffects(cchar.GetActiveEffects(EffectCategory.Imped), Colorize.Tooltip));

		return tooltip;
	}

	//===========================================================================
	// Formating Accessories
	private FormatRow FormatVitality(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[1];
		string vitColorTag = GetColorTag(cchar.GetPropertyMod(EffectStat.VIT));
		var backVit = VisualTweak.Black;
		bText += "<color=" + vitColorTag + ">" + heroCombat.GetRealVitality(cchar).ToString() + "</color>/<color=" + backVit + ">" + cchar.GetMaxVitality().ToString() + "</color>";
		return new FormatRow(bText, bColor);
	}
	private FormatRow FormatDownedVit(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[cchar.GetPropertyMod(EffectStat.VIT)];
		return new FormatRow(bText + heroCombat.GetDownedVitality(cchar).ToString() + "/" + cchar.gchar.GetDownedMaxVitality().ToString(), bColor);
	}
	private FormatRow FormatRegeneration(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[1];
		return new FormatRow(bText + cchar.GetRegeneration().ToString(), bColor);
	}
	private FormatRow FormatPowerRegeneration(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[1];
		return new FormatRow(bText + cchar.GetPowerRegeneration().ToString(), bColor);
	}
	private FormatRow FormatAction(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[cchar.GetPropertyMod(EffectStat.ACT)];
		return new FormatRow(bText + cchar.GetActions().ToString(), bColor);
	}
	private FormatRow FormatPower(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[cchar.GetPropertyMod(EffectStat.POW)];
		return new FormatRow(bText + cchar.GetPower(true).ToString() + "/" + cchar.GetMaxPower().ToString(), bColor);
	}
	private FormatRow FormatInitiative(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[cchar.GetPropertyMod(EffectStat.INI)];
		return new FormatRow(bText + cchar.GetInitiative(true).ToString(), bColor);
	}
	private FormatRow FormatArmor(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		Color bColor = colorTable[1];
		int bVal;
		if (leftSide || ochar == null || skill == null) {
			int bValDefault = cchar.GetArmor();
			bVal = bValDefault;
		} else {
			int bValDefault = cchar.GetArmor();
			bVal = cchar.GetArmor(skill, false, false, true);
			bColor = GetColorFromValueChange(bValDefault, bVal);
		}
		return new FormatRow(bVal.ToString(), bColor);
	}
	private FormatRow FormatEvade(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		Color bColor = colorTable[1];
		int bTest;
		int bDef;
		if (leftSide || ochar == null || skill == null) {
			bDef = cchar.GetEvade(null);
			bTest = bDef;
		} else {
			bDef = cchar.GetEvade(null);
			bTest = cchar.GetEvade(skill, true);
			bColor = GetColorFromValueChange(bDef, bTest);
		}
		return new FormatRow(bTest.ToString() + "%", bColor);
	}
	private FormatRow FormatBlock(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		Color bColor = colorTable[1];
		int bTest;
		int bDef;
		if (leftSide || ochar == null || skill == null) {
			bDef = cchar.GetBlock(null);
			bTest = bDef;
		} else {
			bDef = cchar.GetBlock(null);
			bTest = cchar.GetBlock(skill, true);
			bColor = GetColorFromValueChange(bDef, bTest);
		}
		return new FormatRow(bTest.ToString() + "%", bColor);
	}
	private Color GetColorFromValueChange(int valdefault, int valmod, bool invert = false) {
		if (valmod == valdefault) return colorTable[1];
		if (valmod < valdefault) {
			if (!invert) return colorTable[0];
			return colorTable[2];
		}

		if (!invert) return colorTable[2];
		return colorTable[0];
	}
	private FormatRow FormatAccuracy(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[1];
		int bTest = 0, bDef = 0;
#if SHOW_PRIVATE
		bool infinite = false;
		if (skillenabled || leftSide || !closed) {
			if (leftSide || !closed) {
				if (cchar == heroCombat.stepChar) {
					bDef = cchar.GetAccuracy(skill, ref infinite);
					bTest = bDef;
				} else {
					bDef = ochar.GetAccuracy(skill, ref infinite);
					bTest = ochar.GetAccuracy(skill, ref infinite, true);
					if (cchar != null && heroCombat.IsCoverCharacter(cchar)) bTest = Skill.ApplyMarksman(ochar, cchar, skill, bTest);
					bColor = GetColorFromValueChange(bDef, bTest);
				}

			} else {
				if (cchar == heroCombat.stepChar) {
					bDef = cchar.GetAccuracy(skill, ref infinite);
					bTest = bDef;
				} else {
					bDef = ochar.GetAccuracy(skill, ref infinite);
					bTest = ochar.GetAccuracy(skill, ref infinite, true);
					if (cchar != null && heroCombat.IsCoverCharacter(cchar)) bTest = Skill.ApplyMarksman(ochar, cchar, skill, bTest);
					bColor = GetColorFromValueChange(bDef, bTest);
				}
			}
			bText = infinite ? "100%" : bTest.ToString() + "%";
		} else bText = "-";
#endif
		return new FormatRow(bText, bColor);
	}
	private FormatRow FormatDamage(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled) {
		string bText = "";
		Color bColor = colorTable[1];
		int bTest = 0, bDef = 0;
		int bMinDamage = 0, bMaxDamage = 0;

		if (skillenabled || leftSide || !closed) {
			if (leftSide || !closed) {
#if SHOW_PRIVATE
				if (heroCombat.stepChar == cchar) {
					bMinDamage = cchar.GetSkillDamage(skill, true, false);
					bMaxDamage = cchar.GetSkillDamage(skill, false, true);
				} else {
					bMinDamage = ochar.GetSkillExpectedDamage(skill, cchar, true, false);
					bMaxDamage = ochar.GetSkillExpectedDamage(skill, cchar, false, true);
				}
				bDef = bMinDamage;
				bTest = bMaxDamage;
#endif
			} else {
#if SHOW_PRIVATE
				if (heroCombat.stepChar == cchar) {
					bMinDamage = cchar.GetSkillDamage(skill, true, false);
					bMaxDamage = cchar.GetSkillDamage(skill, false, true);
				} else {
					bMinDamage = ochar.GetSkillExpectedDamage(skill, cchar, true, false);
					bMaxDamage = ochar.GetSkillExpectedDamage(skill, cchar, false, true);
				}

				bDef = bMinDamage;
				bTest = bMaxDamage;
				if (bDef < 0) bDef = 0;
				if (bTest < 0) bTest = 0;
				bColor = (bDef != bMinDamage || bTest != bMaxDamage) ? colorTable[3] : colorTable[1];
#endif
			}
			bText = bDef == bTest ? bDef.ToString() : bDef.ToString() + "-" + bTest.ToString();
		} else bText = "-";
		return new FormatRow(bText, bColor);
	}
}
