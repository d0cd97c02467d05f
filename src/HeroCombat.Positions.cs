/*
 * Runs the turn and board side of combat. It advances turns, clears skill-selection state, and
 * buffers and flushes a rich-text combat log. It decides whether the player or the AI controls a
 * character, and maps characters onto six numbered slots per side, including characters that span
 * several slots. Each frame it moves, scales, layers and fades every living character. It also
 * turns clicks on board positions into deployment, evasion, skill targeting or rally-field
 * actions. The `simulate` flag, the acting `stepChar`, `selectSkill`, `selectedSkillTargets` and
 * the `allPos`/`playerPos`/`enemyPos` slot arrays are shared by nearly every method. When
 * `simulate` is set, UI updates and log writes are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class HeroCombat : MonoBehaviour {

	/// <summary>
	/// Clears the previous step's selection, flushes pending log rows and refreshes cover effects
	/// before looking for the next acting character. When no next character is found,
	/// `needNextRound` is raised instead. `turnCount` increases on every call, simulated or not.
	/// </summary>
	private void NextTurn () {
		if (!simulate) CombatVerboseLog("NextTurn()");
		if (!simulate) combatUI.InvalidateUI();
		status = CombatStatus.TurnStart;
		if (!simulate) simResult = null;
		DumpCombatLog();
		ResetSkill();
		BoostSkill();
		SetSelectChar (null);
		UpdateCoverEffects();
		// When simulating, the `||` short-circuits, so `CheckEndOfCombat` is not called and the
		// next character is always searched for.
		if (simulate || !CheckEndOfCombat()) {
			bool hasNext = GetNextCharacter(null);
			if (!hasNext)
				needNextRound = true;
		}
		if (!simulate) 
			UpdateAllCharacterPassiveAnim();
		turnCount++;
	}

	/// <summary>
	/// Returns all per-step skill selection to its starting point, with move and chain phases back
	/// at 1. UI widgets and position swap flags are reset only outside simulation. Pass
	/// `resetStatus` true to also drop `status` back to `TurnStart`. `NextTurn` sets that status
	/// itself and so uses the default.
	/// </summary>
	public void ResetSkill(bool resetStatus=false) {
		curLevelSelectSkill = null;
		selectSkill = null;
		preSkill = null;
		extraMovePos = null;
		movePhase = 1;
		chainPhase = 1;
		selectedSkillTargets.Clear();
		lastSelectedTarget = null;
		lastSelectedRFChar = null;
		overWatchPause = false;
		UpdateReflexEffects();
		if (!simulate) {
			combatUI.DestroySkillName();
			combatUI.RFReset();
			combatUI.InvalidateUI();
			foreach (CombatPosition cp in allPos) cp.swap = false;
		}
		if (resetStatus)
			status = CombatStatus.TurnStart;
	}

	private void NextMovePhase() {
		if (!simulate) CombatVerboseLog("NextMovePhase()");
		movePhase++;
		if (!simulate) CombatVerboseLog("movePhase: " + movePhase);
	}

	/// <summary>
	/// Replaces both lists with new instances, leaves stack mode off, and discards anything not yet
	/// flushed.
	/// </summary>
	void ClearCombatLog() {
		combatLogRows = new List<CombatLogRow>();
		combatLogStack = new List<CombatLogRow>();
		combatLogStackMode = false;
	}
	/// <summary>
	/// The Log* helpers wrap text in Unity rich-text colour and bold tags. Damage and power loss
	/// use the same colour.
	/// </summary>
	string LogDamage(string str) {
		return "<color=#922><b>" + str + "</b></color>";
	}
	string LogHealing(string str) {
		return "<color=#292><b>" + str + "</b></color>";
	}
	string LogAddPower(string str) {
		return "<color=#960><b>" + str + "</b></color>";
	}
	string LogSubPower(string str) {
		return "<color=#922><b>" + str + "</b></color>";
	}
	string LogNextTurnCharName(CombatCharacter cchar) {
		return "<color=#960><b>" + cchar.GameName() + "</b></color>";
	}
	string LogCharName(CombatCharacter cchar) {
		if (cchar == null) return "";
		return "<color=#000><b>" + cchar.GameName() + "</b></color>";
	}
	/// <summary>
	/// Italic name plus a trailing space, so the result can be placed directly before following
	/// text.
	/// </summary>
	string ResurcefulnessFormat(string name) {
		return "<i>" + name + "</i> ";
	}
	string SkillFormat(Skill skill) {
		return "<i>" + skill.GameName(false) + "</i> ";
	}
	string PerkFormat(Perk perk) {
		return "<i>" + perk.GetName() + "</i> ";
	}
	/// <summary>
	/// Rows are first added to `combatLogStack`. While `combatLogStackMode` is true they wait for
	/// the next `DumpCombatLog`, for example the one in `NextTurn`. Otherwise they are flushed at
	/// once.
	/// </summary>
	void CombatLog(string text="", bool bulletpoint=true, string color="" ) {
		if (simulate) return;
		combatUI.InvalidateUI();
		CombatLogRow row = new CombatLogRow(text, bulletpoint, color);
		combatLogStack.Add(row);
		if (!combatLogStackMode) DumpCombatLog();
	}
	/// <summary>
	/// Always echoes to the debug console outside simulation. A visible row is added only when
	/// `verboseLog` is on. Its dump also flushes any rows held by stack mode and turns stack mode
	/// off.
	/// </summary>
	public void CombatVerboseLog(string text, bool bulletpoint=true, string color="" ) {
		if (simulate) return;
		Console.Debug("[COMBAT] "+ text);
		if (!verboseLog) return;
		CombatLogRow row = new CombatLogRow(text, bulletpoint, color);
		combatLogStack.Add(row);
		DumpCombatLog();
	}
	/// <summary>
	/// Moves stacked rows into the visible log, then removes at most one oldest row per call. With
	/// `MaxLogRows` 50 and 49 rows, adding one row gives 50, which reaches the limit, so the oldest
	/// is dropped and 49 remain. The large `y` increase pushes the scroll view to its bottom.
	/// </summary>
	void DumpCombatLog() {
		if (simulate) return;
		combatLogStackMode = false;
		foreach(CombatLogRow row in combatLogStack) combatLogRows.Add(row);
		combatLogStack.Clear();
		if (CombatTweak.MaxLogRows > 0 & combatLogRows.Count >= CombatTweak.MaxLogRows)
			combatLogRows.RemoveAt(0);
		scrollPosition = new Vector2(scrollPosition.x, scrollPosition.y + 100000f);
	}
	/// <summary>
	/// A `maxrows` of 0 returns every row. Otherwise only the newest rows are returned. For
	/// example, 30 rows with `maxrows` 10 gives `first` = 20 and returns rows 20–29. With `maxrows`
	/// 50, `first` is clamped from -20 to 0. Each row gets its own colour tag when `color` is
	/// non-empty and ends with a newline.
	/// </summary>
	public string GetCombatLog(int maxrows=0) {
		string str = "";

		int last = combatLogRows.Count;
		int first = (maxrows == 0) ? 0 : last - maxrows;
		if (first < 0) first = 0;
		
		for (int i = first; i < last; i++) {
			CombatLogRow row = (CombatLogRow)combatLogRows[i];
			if (row.color.Length > 0) str += "<color="+row.color+">";
			str += row.text;
			if (row.color.Length > 0) str += "</color>";
			str += "\n";	
		}		
		return str;
	}

	public bool IsAnyRFActive() {
		return (combatUI.uiLeader.aidBtn.IsActive() || combatUI.uiLeader.empowerBtn.IsActive() || combatUI.uiLeader.inspireBtn.IsActive() || combatUI.uiLeader.prepareBtn.IsActive());
	}
	/// <summary>
	/// True when at least one leader button is active and its matching CanUse check returns 0 for
	/// this character. A result of 0 is what the code counts as usable.
	/// </summary>
	public bool IsCharacterAvailForActiveRF(CombatCharacter cchar) {
		if ((combatUI.uiLeader.aidBtn.IsActive() && CanUseAid(cchar)==0) ||
			(combatUI.uiLeader.empowerBtn.IsActive() && CanUseEmpower(cchar)==0) ||
			(combatUI.uiLeader.inspireBtn.IsActive() && CanUseInspire(cchar)==0) ||
			(combatUI.uiLeader.prepareBtn.IsActive() && CanUsePrepare(cchar)==0)
			) return true;
		return false;
	}

	/// <summary>
	/// Returns the first living combat character wrapping `character`, or null when all are dead or
	/// absent.
	/// </summary>
	CombatCharacter FindCombatCharacter(Character character) {
		foreach(CombatCharacter cc in characters) {
			if (cc.character == character && !cc.IsDead()) return cc;
		}
		return null;
	}
	/// <summary>
	/// Characters for which `CharacterIsInitial` is true cannot be removed. `ClickOnPosition`
	/// relies on this during deployment.
	/// </summary>
	public bool IsCharacterRemovable(Character character) {
		if (character == null) return false;
		if (CharacterIsInitial(character)) return false;
		return true;
	}

	public bool IsPlayerCharacter(CombatCharacter cchar) {
		if (cchar == null) return false;
		return cchar.player;
	}
	public bool IsAIControlCharacter(CombatCharacter cchar) {
		return !IsPlayerControlCharacter(cchar);
	}
	/// <summary>
	/// For player-side characters, control goes to the AI only in `BothAI` mode. The exception is a
	/// character targeted by an active control skill, which stays with the player only in
	/// `BothPlayer` mode. Enemy-side characters are player-controlled only in `BothPlayer` mode.
	/// Because `IsAIControlCharacter` is the plain negation, a null character counts as
	/// AI-controlled, so `IsAITurn` is true when `stepChar` is null.
	/// </summary>
	public bool IsPlayerControlCharacter(CombatCharacter cchar) {
		if (cchar == null) return false;
		if (cchar.player) {
			if (controlSkill.active && controlSkill.target == cchar) return autofight.fight == FightMode.BothPlayer;
			if (autofight.fight == FightMode.BothAI) return false;
			return true;
		}
		// hack to ensure that if you switch to boost mode with your turn in mid, you can control again your character
		if (autofight.fight == FightMode.BothPlayer) return true;

		return false;
	}
	public bool IsPlayerTurn() {
		return IsPlayerControlCharacter(stepChar);
	}
	public bool IsAITurn() {
		return IsAIControlCharacter(stepChar);
	}

	public bool IsSkillControlCharacter(CombatCharacter cchar) {
		if (controlSkill.active && controlSkill.target == cchar) return true;
		
		return false;
	}


	bool IsCharacterVisualCoverBy(CombatCharacter cchar1, CombatCharacter cchar2) {
		if (cchar1 == null || cchar2 == null) return false;
		if (cchar1 == cchar2) return false;
		if (!IsSameRow(cchar1, cchar2)) return false;
		int line1 = GetLineIndex(cchar1);
		int line2 = GetLineIndex(cchar2);
		return (line1-line2 == 1);
	}
	/// <summary>
	/// True only for two different characters on the same side, with `cchar1` in the front row and
	/// `cchar2` in the back row.
	/// </summary>
	bool IsCharacterLogicalCoverBy(CombatCharacter cchar1, CombatCharacter cchar2) {
		if (cchar1 == null || cchar2 == null) return false;
		if (cchar1 == cchar2) return false;
		if (cchar1.player != cchar2.player) return false;
		if (IsFrontRow(cchar1) && IsBackRow(cchar2)) return true;
		return false;
	}


	/// <summary>
	/// A character counts as transformed if any of its active effects has the `Transformed`
	/// subcategory.
	/// </summary>
	public static bool IsTransformedCharacter(CombatCharacter cchar) {
		foreach (ActiveEffect ae in cchar.activeEffects) {
			if (ae.effect.subcategory == EffectSubCategory.Transformed) return true;
		}
		return false;
	}


	/// <summary>
	/// Multiplies the board's `charSize` by up to three factors. The first is the character's own
	/// scale, subject to the animation and clash conditions below. The second is the animation
	/// scale, used only when animated and not in clash. The third is one zoom factor: the clash
	/// factor during clash, otherwise the top, middle or bottom line factor, whichever matches
	/// first.
	/// </summary>
	float GetCharacterScale(CombatCharacter cchar) {
		float scale = combatBoard.charSize;
		// basic char scale, skip during hit/skill anim
		if (!cchar.HasAnimation() || (cchar.anim.type != AnimType.Idle && (IsClashStatus(false) || selectSkill == null || !SkillNeedsTimeBeforeClash(selectSkill) || cchar.anim.type != AnimType.Hit)) || IsClashStatus(false))
			scale *= cchar.character.scale;
		// animation override
		if (cchar.HasAnimation() && !IsClashStatus(false))
			scale *= cchar.character.GetAnimScale();
		// character zoom factor
		if  (IsClashStatus(false)) scale *= VisualTweak.ClashCharacterScale;
		else if (IsTopLine(cchar)) scale *= VisualTweak.TopCharacterScale;
		else if (IsMidLine(cchar)) scale *= VisualTweak.MiddleCharacterScale;
		else if (IsBottomLine(cchar)) scale *= VisualTweak.BottomCharacterScale;
		return scale;
	}
	/// <summary>
	/// Returns 1 when nothing is targeted, when this character's slot is a target, or when the slot
	/// is flagged `offTarget`. Otherwise the character is dimmed in two cases: the player controls
	/// the acting character and the first target is on this character's side, or during a skill's
	/// prepare phase for everyone except the acting character.
	/// </summary>
	float GetCharacterSelectionOpacity(CombatCharacter cchar, bool skillPreparePhase) {
		if (selectedSkillTargets.Count == 0) return 1f;
		CombatPosition cpos = GetCharacterPosition(cchar);
		foreach(CombatPosition cpos2 in selectedSkillTargets) if (cpos2 == cpos) return 1f;
		if (cpos.offTarget) return 1f;
		if ((IsPlayerControlCharacter(stepChar) && selectedSkillTargets[0].player == cchar.player) || (skillPreparePhase && stepChar != cchar)) 
			return VisualTweak.CharacterCoverageOpacity;
		return 1f;
	}

	/// <summary>
	/// Fires `UseOverwatch` for each slot whose overwatch `execute` flag is set, in `allPos` order.
	/// </summary>
	void TriggerOverWatch() {
		foreach (CombatPosition cp in allPos) {
			if (cp.overwatch.execute) UseOverwatch(cp);
		}
	}


	/// <summary>
	/// Runs every frame for each living character. It picks a sorting order, chooses a target
	/// position and smoothing step, moves the container, sets a mirrored scale, orders decales and
	/// bars, and computes opacity before applying colour, visibility and animation.
	/// </summary>
	void UpdateCharacters() {
		foreach (CombatCharacter cchar in characters) {
			if (cchar.IsDead()) continue;
			int sortingOrder = GetPositionSortingOrder(GetCombatPosition(cchar));
			// Clash P hases, override global position
			if (Time.time >= cchar.clash.startTime) {
				// The attacker keeps its clash sorting order after `endTime` for as long as its
				// animation is not idle.
				if (Time.time <= cchar.clash.endTime || (cchar.clash.attacker && cchar.GetAnimType()!=AnimType.Idle)) {
					float xoffset = cchar.clash.position.x / 45f * 0f;
					float yoffset = cchar.clash.position.y / 25f * 100f;
					// Higher clash positions draw behind lower ones. For example, `y` = 5 gives
					// `yoffset` 20 and order 980, and an attacker adds 700 to reach 1680.
					sortingOrder = Mathf.RoundToInt (1000f-yoffset + xoffset);
					if (cchar.clash.attacker) sortingOrder += 700; // interleaving up and down
				}
			}

			// The smoothing step is 0.15 inside the clash window, 0.025 while returning in
			// `ClashEndAnim`, and 0.05 otherwise. During `BeforeTurnEnd`, `Recursive` or
			// `holdClashAnim`, the target is left unchanged, so characters stay where the clash
			// put them.
			float increment;
			if (Time.time >= cchar.clash.startTime && Time.time < cchar.clash.endTime) {
				cchar.targetPosition = cchar.clash.position;
				increment = 0.15f;
			} else {
				if (status == CombatStatus.ClashEndAnim) {
					cchar.targetPosition = GetCharacterTransformPosition(cchar);
					increment = 0.025f;
				} else {
					if (status != CombatStatus.BeforeTurnEnd && status != CombatStatus.Recursive && holdClashAnim == false) {
						cchar.targetPosition = GetCharacterTransformPosition(cchar);
					}
					increment = 0.05f;
				}
			}
			// `instantPosition` is a one-shot flag: it snaps the container to its target once and
			// is then cleared.
			if (cchar.instantPosition) {
				cchar.instantPosition = false;
				cchar.containerPosition = cchar.targetPosition;
			} else if (cchar.containerPosition != cchar.targetPosition) {
				// The step is divided by `CombatSpeed`, so a speed of 2 halves the step passed to
				// `SmoothVector`.
				cchar.containerPosition = Game.SmoothVector( cchar.containerPosition, cchar.targetPosition, increment/CombatSpeed, float.PositiveInfinity);
			}
			cchar.containerGO.transform.localPosition = cchar.containerPosition + 0.33f * GetRandomShake() + cchar.floatingVector;

			// Placed here instead of BuildGO because of Random.value use
			if (cchar.HasAnimation()) {
				cchar.idleGO.transform.localPosition = cchar.character.GetIdleAnimOffset();
				cchar.idleGO.transform.localScale = Vector3.one;
			}

			float realScale = GetCharacterScale(cchar);
			// Enemies get a negative x scale, which mirrors them to face the player side.
			float sign = cchar.player? 1:-1;
			cchar.containerGO.transform.localScale = new Vector3(realScale*sign,realScale,realScale);

			// character position
			cchar.characterGO.GetComponent<Renderer>().sortingOrder = sortingOrder;
			SetCharacterDecaleSortingOrder(cchar, sortingOrder);
			if (!simulate)	GetCharacterPosition(cchar).field.cposO.Update_HealthBar_EffectBar_SortingOrder(cchar);

			// character DISPLAY: selection/non-selection + decales + shadow + color/cloak + visibility + anim + invert + scale
			bool skillPreparePhase = (selectSkill!=null && (status == CombatStatus.SkillDelay) && (selectSkill.prepareAnim != AnimType.None));
			float opacity = combatBoard.GetCharOpacity() * GetCharacterSelectionOpacity(cchar, skillPreparePhase);
			// hack for attacker and target to override charcoverage opacity
			if (IsClashStatus() && (cchar.clash.attacker || cchar.clash.target)) opacity = 1f;
			// surprise : charcoverage wins again, to give an interesting preview for trap mortal char with 3HP left
			if (cchar.IsMarkedToKill() && IsClashStatus()) {
				if (Time.time >= cchar.clash.startTime && Time.time < cchar.clash.endTime) {
					float progress =(Time.time - cchar.clash.startTime) / (cchar.clash.endTime - cchar.clash.startTime);
					cchar.clash.opacity = 1f - 0.75f * progress;
					cchar.clash.opacity = Mathf.Clamp(cchar.clash.opacity, 0f, 1f);
					opacity *= cchar.clash.opacity;
					int progress100 = (int)(100f * progress);
					if (VisualTweak.BlinkingKilledCharacter && Game.Test(progress100)) opacity = 0f;
				} else {
					opacity = 0f;
				}
			}
			UpdateCharacterColor(cchar, opacity);
			UpdateCharacterVisibility(cchar);
			UpdateAnim(cchar);
			cchar.UpdateAnimSortingOrder(sortingOrder);

		}
	}

	/// <summary>
	/// A skill needs time before the clash if it has a pre-movement or a prepare animation. Hit
	/// animations are then still shown and scaled like idle ones.
	/// </summary>
	bool SkillNeedsTimeBeforeClash(Skill skill) {
		return (skill.NeedsPreMovement() || skill.prepareAnim != AnimType.None);
	}
	/// <summary>
	/// Outside clash status, the character's animation is shown only when it has one and is idle,
	/// or is in a hit animation while the selected skill needs time before the clash.
	/// </summary>
	void UpdateCharacterVisibility(CombatCharacter cchar) {
		if (IsClashStatus()) {
			// non idle animation is shown during attack animation
			if (IsClashStatus(false)) cchar.ShowAnimation(false);
			// idle animation is showns during hit/death anim
			else if (cchar.HasAnimation() && cchar.anim.type == AnimType.Idle) cchar.ShowAnimation(true);
			// no death in combat
			else cchar.ShowAnimation(false);
		} else {
			if (cchar.anim.type == AnimType.Idle || (cchar.anim.type == AnimType.Hit && selectSkill!=null && SkillNeedsTimeBeforeClash(selectSkill)))
			{
				if (cchar.HasAnimation()) cchar.ShowAnimation(true);
				else cchar.ShowAnimation(false);
			} else {
				cchar.ShowAnimation(false);
			}
		}
	}

	/// <summary>
	/// Front-of-character decales draw 99 layers above the character and behind-character decales
	/// one layer below. All other decales share its order. The value is applied to the decale's
	/// renderer and to every child renderer. Null entries are skipped.
	/// </summary>
	void SetCharacterDecaleSortingOrder(CombatCharacter cchar, int sortingOrder) {
		foreach (GameObject decale in cchar.decales) {
			if (decale == null) continue;
			int order = sortingOrder;
			Decale decaleComponent = decale.GetComponent<Decale>();
			if (decaleComponent.order == DecaleOrder.FrontOfCharacter) order += 99;
			else if (decaleComponent.order == DecaleOrder.BehindCharacter) order -= 1;
			Renderer r = decale.GetComponent<Renderer>();
			if (r != null) r.sortingOrder = order;
			foreach (Renderer rr in decale.GetComponentsInChildren<Renderer>()) rr.sortingOrder = order;
		}
	}

	/// <summary>
	/// Starts from white and uses the active background's colour correction. The first
	/// per-character entry whose asset reference matches this character overrides it. Alpha comes
	/// from the opacity clamped to 0–1.
	/// </summary>
	void UpdateCharacterColor(CombatCharacter cchar, float opacity) {
		Color c = Color.white;
		if (activeCombatBack && activeCombatBack.local) {
			c = activeCombatBack.local.colorCorrection;
			foreach (CharacterColorCorrection cc in activeCombatBack.local.characterColors) {
				if (cc.character.GetAssetRef() == cchar.character.GetAssetRef()) {
					c = cc.color;
					break;
				}
			}
		}
		c.a = Mathf.Clamp(opacity, 0f, 1f);
		cchar.SetColor(c);
	}


	/// <summary>
	/// Component-wise mean. An empty list divides 0 by a count of 0, which gives NaN components.
	/// </summary>
	Vector3 CalcVectorsAverage(List<Vector3> veclist) {
		Vector3 vec = new Vector3(0,0,0);
		foreach (Vector3 v in veclist) {
			vec.x += v.x;
			vec.y += v.y;
			vec.z += v.z;
		}
		vec.x /= veclist.Count;
		vec.y /= veclist.Count;
		vec.z /= veclist.Count;
		return vec;
	}
	/// <summary>
	/// Averages the world points of every slot the character covers, each lowered by 0.22 per line.
	/// The line is `((position-1)%6)/2`: slots 1–2 give 0, 3–4 give 1 and 5–6 give 2. A double
	/// character at slots 3 and 4 ends up midway between them, lowered by 0.22.
	/// </summary>
	Vector3 GetCharacterTransformPosition(CombatCharacter cchar) {
		List<Vector3> vl = new List<Vector3>();
		List<int> poslist = GetCharacterLayoutPositions(cchar);
		foreach (int i in poslist) {
			CombatPosition cpos = GetCharacterPosition(i, cchar.player);
			Vector3 vec = cpos.GetObjectPosition();
			int line = ((cpos.position-1) % 6) / 2;
			vec = new Vector3(vec.x, vec.y + (line * -0.22f), vec.z);
			vl.Add(vec);
		}
		return CalcVectorsAverage(vl);
	}

	/// <summary>
	/// Positions are 1-based and the arrays are 0-based, so position 1 maps to index 0. Position 0
	/// or a position past the array end throws.
	/// </summary>
	public CombatPosition GetCharacterPosition(int pos, bool player = true) {
		if (player) return playerPos[pos-1];
		return enemyPos[pos-1];
	}
	/// <summary>
	/// `cchar.position` is the character's anchor slot. For multi-slot characters, that is the
	/// first slot they cover.
	/// </summary>
	public CombatPosition GetCharacterPosition(CombatCharacter cchar) {
		if (cchar == null) return null;
		if (cchar.player) return playerPos[cchar.position-1];
		return enemyPos[cchar.position-1];
	}

	CombatPosition GetCombatPosition(int pos, bool player) {
		if (player) return playerPos[pos-1];
		return enemyPos[pos-1];
	}
	CombatPosition GetCombatPosition(CombatCharacter cchar) {
		if (cchar == null) return null;
		return GetCombatPosition(cchar.position, cchar.player);
	}
	/// <summary>
	/// `GetPositionByName` returning 0 means the name is unknown, and null is returned.
	/// </summary>
	CombatPosition GetCombatPosition(string name, bool player) {
		int pos = GetPositionByName(name);
		if (pos == 0) return null;
		return GetCombatPosition(pos, player);
	}

	/// <summary>
	/// Marks every slot occupied by the acting character or its slave as active. Multi-slot
	/// characters mark all their slots, because `GetCharacterAtPosition` matches any covered slot.
	/// </summary>
	void SetActivePosition() {
		ClearAllActivePos();
		if (stepChar != null) {
			CombatCharacter slave = GetStepSlaveCharacter();
			foreach (CombatPosition cpos in allPos) {
				CombatCharacter cchar = GetCharacterAtPosition(cpos);
				if (cchar == stepChar) cpos.active = true;
				else if (cchar != null && cchar == slave) cpos.active = true;
			}
		}
	}
	/// <summary>
	/// A slot is reserved when a living character covers it.
	/// </summary>
	void SetReservedPosition() {
		ClearAllReservedPos();
		foreach(CombatPosition cpos in allPos) 
			if (GetCharacterAtPosition(cpos) != null) cpos.reserved = true;
	}

	bool IsFreePosition(CombatPosition cpos) {
		if (GetCharacterAtPosition(cpos) != null) return false;
		return true;
	}
	/// <summary>
	/// Unlike `GetCharacterAtPosition`, this does not skip dead characters, so slots of dead
	/// entries still count as used.
	/// </summary>
	List<int> GetUsedPositions(bool player) {
		List<int> posl = new List<int>();
		foreach (CombatCharacter cchar in characters) if (cchar.player==player && cchar.character != null) posl.AddRange(GetCharacterLayoutPositions(cchar));
		return posl;
	}
	/// <summary>
	/// Slots 1 to 6 that are not in the used list. For example, used slots {1,2,5} leave {3,4,6}.
	/// </summary>
	List<int> GetFreePositions(bool player) {
		List<int> usedPositions = GetUsedPositions(player);
		List<int> freePositions = new List<int>();
		for (int f=1; f<=6; f++) {
			bool found = false;
			foreach (int u in usedPositions) if (f == u) found = true;
			if (!found) freePositions.Add(f);
		}
		return freePositions;
	}
	/// <summary>
	/// Returns 0 when the side is full. Otherwise it returns a free slot picked through
	/// `Game.GetRandom(0, count)`.
	/// </summary>
	int GetRandomFreePosition(GameObject go, bool player) {
		List<int> freePositions = GetFreePositions(player);
		int freePositionIndex = freePositions.Count; 
		if (freePositionIndex == 0) return 0;
		int randomFreePositionIndex = Game.GetRandom(0, freePositionIndex);
		return freePositions[randomFreePositionIndex];
	}

	/// <summary>
	/// The acting character's side uses multipliers 8–13 and the other side 2–7, so any slot on the
	/// acting side draws above every enemy slot. Friendly slot 1 gives 8×`MAX_LAYERS_PER_ANIM`,
	/// while enemy slot 6 gives 7×. With no acting character, both sides use the lower range.
	/// </summary>
	public int GetPositionSortingOrder(CombatPosition cpos) {
		bool player = (stepChar == null)? false : cpos.player == stepChar.player;
		int sortingOrder = MAX_LAYERS_PER_ANIM * ((player)? (7 + cpos.position): (1 + cpos.position));
		return sortingOrder;
	}

	public CombatPosition GetCombatPositionByFieldGO(GameObject go) {
		// A click on `TargetBottom` is resolved through its grandparent, which is compared with
		// each field object.
		if (go.name == "TargetBottom") {
			GameObject parent = go.transform.parent.parent.gameObject;
			foreach (CombatPosition current in allPos) {
				if (current.field.fieldGO == parent) return current;
			}
		} else {
			foreach(CombatPosition current in allPos) {
				if(current.field.fieldGO == go) return current;
			}
		}
		return null;
	}

	void ClearAllActivePos() {
		foreach(CombatPosition current in allPos) current.active = false;
	}
	void ClearAllReservedPos() {
		foreach(CombatPosition current in allPos) current.reserved = false;
	}
	void ClearAllAvailPos() {
		foreach(CombatPosition current in allPos) current.avail = false;
	}
	CombatPosition GetFirstSelectedPosition() {
		foreach (CombatPosition cpos in allPos) if (cpos.select) return cpos;
		return null;
	}

	public void ClearAllSelectPos() {
		foreach (CombatPosition cpos in allPos)
		{
			cpos.select = false;
			cpos.selectEmpty = false;
			cpos.offTarget = false;
			cpos.immovable = false;
		}
	}

	void ClearAllEvadeCharPos() {
		foreach (CombatPosition cpos in allPos) cpos.evadeChar = false;
	}
	void ClearAllAvailEvadePos() {
		foreach (CombatPosition cpos in allPos) cpos.availEvade = false;
	}
	void ClearAllUsedEvadePos() {
		foreach (CombatPosition cpos in allPos) cpos.usedEvade = false;
	}



	CombatCharacter GetCharacterAtPosition(int pos, bool player) {
		CombatPosition cpos = GetCharacterPosition(pos, player);
		return GetCharacterAtPosition(cpos);
	}
	/// <summary>
	/// Expands the anchor slot into consecutive covered slots. A double character at 3 covers
	/// {3,4}; a four-slot character at 1 covers {1,2,3,4}. An unhandled layout returns an empty
	/// list.
	/// </summary>
	public List<int> GetCharacterLayoutPositions(CombatCharacter cchar) {
		List<int> poslist = new List<int>();
		switch (cchar.character.layout) {
			case CharacterLayout.SinglePos:
				poslist.Add(cchar.position);
				break;
			case CharacterLayout.DoublePos:
				poslist.Add(cchar.position);
				poslist.Add(cchar.position + 1);
				break;
			case CharacterLayout.FourPos:
				poslist.Add(cchar.position);
				poslist.Add(cchar.position + 1);
				poslist.Add(cchar.position + 2);
				poslist.Add(cchar.position + 3);
				break;
			case CharacterLayout.SixPos:
				poslist.Add(cchar.position + 0);
				poslist.Add(cchar.position + 1);
				poslist.Add(cchar.position + 2);
				poslist.Add(cchar.position + 3);
				poslist.Add(cchar.position + 4);
				poslist.Add(cchar.position + 5);
				break;
		}
		return poslist;
	}
	/// <summary>
	/// Same expansion as above, but anchored on a candidate deployment slot rather than the
	/// character's current slot.
	/// </summary>
	List<int> GetDeployCharacterLayoutPositions(Character character, CombatPosition cpos) {
		List<int> poslist = new List<int>();
		switch (character.layout) {
		case CharacterLayout.SinglePos:
			poslist.Add(cpos.position);
			break;
		case CharacterLayout.DoublePos:
			poslist.Add(cpos.position);
			poslist.Add(cpos.position + 1);
			break;
		case CharacterLayout.FourPos:
			poslist.Add(cpos.position);
			poslist.Add(cpos.position + 1);
			poslist.Add(cpos.position + 2);
			poslist.Add(cpos.position + 3);
			break;
		case CharacterLayout.SixPos:
			poslist.Add(cpos.position + 0);
			poslist.Add(cpos.position + 1);
			poslist.Add(cpos.position + 2);
			poslist.Add(cpos.position + 3);
			poslist.Add(cpos.position + 4);
			poslist.Add(cpos.position + 5);
			break;
		}
		return poslist;
	}
	/// <summary>
	/// Returns the first living character on the slot's side that covers it, in `characters` order.
	/// Single-slot characters are matched directly, without building a list.
	/// </summary>
	public CombatCharacter GetCharacterAtPosition(CombatPosition cpos) {
		if (cpos == null) return null;
		foreach (CombatCharacter cchar in characters) {
			if (cchar.IsDead() || cchar.player != cpos.player) continue;
			if (cchar.character.layout == CharacterLayout.SinglePos) {
				if (cchar.position != cpos.position) continue;
				return cchar;
			}
			List<int> poslist = GetCharacterLayoutPositions(cchar);
			foreach (int p in poslist) {
				if (p == cpos.position) return cchar;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns true when no evaders remain or when the current evader has free nearby slots. If the
	/// current evader has none, it is dropped as failed and false is returned. Each false removes
	/// one character from `evadeCharacters`, so the `while` loops in the caller end.
	/// </summary>
	bool GetEvadeAvailPositions(ref List<CombatPosition> availPositions) {
		activeEvadeCharacter = GetNextEvadeCharacter();
		if (activeEvadeCharacter == null)
			return true;
		CombatPosition evadeCpos = GetCombatPosition(activeEvadeCharacter);
		availPositions = GetNearFreePositions(evadeCpos, evadeTargetPositions);
		if (availPositions.Count == 0) {
			NextActiveEvadeCharacter(false);
			return false;
		}
			
		return true;
	}
	/// <summary>
	/// Marks the evader and its reachable slots. Nothing more happens unless `evadeTarget`, which
	/// defaults to null, is one of those slots. When it is, the move is recorded, the evader is
	/// marked successful, and the next evader with options is prepared.
	/// </summary>
	void SelectEvadeTargetPosition(CombatPosition evadeTarget=null) {
		if (activeEvadeCharacter != null) GetCombatPosition(activeEvadeCharacter).evadeChar = true;
		List<CombatPosition> availPositions = new List<CombatPosition>();
		while (!GetEvadeAvailPositions(ref availPositions));
		bool evadeFound = false;
		foreach (CombatPosition cp in availPositions) {
			cp.availEvade = true;
			if (cp == evadeTarget) evadeFound = true;
		}
		foreach (CombatPosition cp in evadeTargetPositions) cp.usedEvade = true;
		if (!evadeFound) {
			return;
		}
		CombatVerboseLog(activeEvadeCharacter.GetName() + " evades from " + GetPositionName(GetCharacterPosition(activeEvadeCharacter), false) + " to " + GetPositionName(evadeTarget, false) + " (by player)");
		evadeTargetPositions.Add(evadeTarget);
		activeEvadeCharacter.evadePosition = evadeTarget;
		NextActiveEvadeCharacter(true);
		while (!GetEvadeAvailPositions(ref availPositions));
	}

	/// <summary>
	/// Returns false when another UI layer is on top, when the slot is null, during a tutorial
	/// hold, or while waiting for a clash. The last friendly or hostile click is recorded before
	/// the clash check. Deployment, evasion, skill targeting and rally-field modes are then tried
	/// in that order.
	/// </summary>
	public bool ClickOnPosition(CombatPosition cpos, bool removeEnabled=true, bool hovering = false, bool oneClickEnabled = true, bool usingMouse=true) {
		combatUI.InvalidateUI();
		if (!combatUI.IsTop()) return false;
		if (cpos == null) return false;
		if ((anyTutorialCombat) && Tutorial.IsWaitForHoldAnyKey()) return false;
		ClearAllSelectPos();
		if (stepChar != null) {
			if (cpos.player == stepChar.player) 
				lastClickedPositionFriendly = cpos;
			else
				lastClickedPositionHostile = cpos;
		}
		CombatCharacter cchar = GetCharacterAtPosition (cpos);
 		if (status == CombatStatus.WaitForClash) return false;

		// player deployment phase
		if (status == CombatStatus.PlayerDeployment) {
			bool charDone = false;
			// During deployment, a click deploys the selected character if the slot accepts it.
			// Otherwise it removes a removable character standing there. Either action selects the
			// slot.
			if (IsDeployPositionAvailable(cpos, deploySelectChar, false)) {
				DeployCharacter(deploySelectChar, cpos, false);
				charDone = true;
			} else if (removeEnabled && cchar != null && IsCharacterRemovable(cchar.character)) {
				KillCharacter(cchar, CharKillType.Destroy, false);
				charDone = true;
			}
			if (charDone) SelectPosition(cpos);				
			return charDone;
		}
		// skill active and evading characters : only player can complete evasions
		if (selectSkill && IsEvading) {
			if (cpos.availByType) {
				CombatCharacter cchar2 = GetCharacterAtPosition(cpos);
				if (cchar2 == null || IsMobileEvade(cchar2)) {
					// First click display the position to allow a correct selection
					if (lastSelectedTarget != cpos) {
						ClearAllSelectPos();
						lastSelectedTarget = cpos;
						cpos.select = true;
						if (cchar2 != null && cchar2 != activeEvadeCharacter) {
							cpos.swap = false;
							movePhase = 1;
							// A different character picked up by the move no longer gets its own
							// evasion turn.
							if (evadeCharacters.Contains(cchar2)) evadeCharacters.Remove(cchar2);
						}
						selectedSkillTargets.Clear();
						selectedSkillTargets.Add(cpos);
						if (!hovering) PlaySfx(SfxAsset.Confirm);
						// With oneClick, if we find right target we directly lanch the action
						if (game.settings.pubSettings.combatOneClick && oneClickEnabled) {
							if (cchar2 != null) charactersMovedDuringEvade.Add(cchar2);
							StartSkill();
						}
					} else {
						if (cchar2 != null) charactersMovedDuringEvade.Add(cchar2);
						// if the player is able to LMB the selected target again, it means that it is in hoverselect/simpleselect
						StartSkill();
					}
				}
			}
		// normal skill selection in player phase
		} else if (selectSkill) {
			bool hoverTarget = false;
			// in area target, we accept all avail pos if the mouse is over any
			if (usingMouse && game.settings.pubSettings.combatAreaTarget && selectSkill.target != SkillTarget.Single) {
				foreach (CombatPosition cp in allPos) {
					if (cp.availByType && combatUI.IsHoverPosition(cp, true)) {
						hoverTarget = true; break;
					}
				}
			}
			if (hoverTarget || IsSkillEnabledForPosition (cpos)) {
				bool targetOK = SelectSkillTargetPositions(selectSkill, cpos, usingMouse);
				if (targetOK) StartSkill();
				else {
					// With oneClick, if we find right target we directly lanch the action unless hovering
					if (oneClickEnabled && game.settings.pubSettings.combatOneClick && SelectSkillTargetPositions(selectSkill, cpos, usingMouse)) StartSkill();
					if (!hovering) PlaySfx(SfxAsset.Confirm);
				}
				CombatVerboseLog(GetPositionName(cpos, false) + " field selected to execute " + selectSkill.GetName());
				// Move skills start at once when neither one-click nor move confirmation is
				// enabled.
				if (!game.settings.pubSettings.combatOneClick && !CombatTweak.ConfirmMoveSkill && selectSkill.IsMove()) {
					StartSkill();
					PlaySfx(SfxAsset.Move);
				} 
			} else {
				// Clicking an invalid slot cancels the skill and reopens the skill popup, unless
				// the acting character is under a control skill.
				if (!IsSkillControlCharacter(stepChar)) {
					ResetSkill(true);
					CreateSkillPopupStepChar();
				}
			}
		// player selects a rally field target instead of a skill
		} else if (IsAnyRFActive()) {
			if (IsCharacterAvailForActiveRF(cchar)) {
				if (cchar != null && !showTestUI) {
					bool block = SelectRFTargetCharacter(cchar);
					if (block) {
						if (!game.settings.pubSettings.combatHoverSelect || !hovering) UseRF(cchar);
					} else if (game.settings.pubSettings.combatOneClick && oneClickEnabled) UseRF(cchar);
				}
			} else {
				// Clicking a character that the active rally field cannot use resets it, except
				// when the click is a hover with hover-select on.
				if (!game.settings.pubSettings.combatHoverSelect || !hovering) combatUI.RFAndSkillReset();
			}
		} else {
			if (!hovering) PlaySfx(SfxAsset.Target);
		}

		// Any branch that reaches here selects the slot, unless the acting character is under a
		// control skill.
		if (!IsSkillControlCharacter(stepChar)) SelectPosition(cpos);
		return true;
	}

	CombatCharacter GetNextEvadeCharacter() {
		if (evadeCharacters.Count == 0) return null;
		// The evader chosen is the first in `SortByInitiative` order.
		List<CombatCharacter> turn = SortByInitiative(evadeCharacters);
		return turn[0];
	}
	/// <summary>
	/// Stores the outcome and removes the evader from the queue. `activeEvadeCharacter` is not
	/// cleared here; the next `GetEvadeAvailPositions` call replaces it.
	/// </summary>
	void NextActiveEvadeCharacter(bool defendSuccess) {
		if (activeEvadeCharacter != null) {
			CombatVerboseLog(activeEvadeCharacter.GetName() + " wait for evade from " + GetPositionName(GetCharacterPosition(activeEvadeCharacter), false));
			activeEvadeCharacter.defendSuccess = defendSuccess;
			evadeCharacters.Remove(activeEvadeCharacter);
		}
	}

}
