/*
 * Turns keyboard shortcuts and button clicks into combat UI actions, lays out the combat sheets
 * and log, and wires the leader and deployment widgets. CheckHotKeys first checks that input,
 * clash, evasion and tutorial state allow input, then calls the same handlers the on-screen
 * buttons use: skill select, sheet and log toggles, resourcefulness (RF) button toggles, skip turn
 * and boost. The flags statClosed and combatLogClosed are shared state. They drive IsMaximized and
 * IsMinimized, the targets set in UpdateSheetPositions, and whether UpdateSkillPopup creates or
 * destroys the skill popup. UpdateLeader and the RF toggles rely on the buttons and bar lists that
 * FindLeaderComponents fills, and the deploy handlers rely on the widgets and circles that
 * FindStatComponents registers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class CombatUI : MonoBehaviour {
    /// <summary>
    /// Any of these guards returns before any shortcut is read, so no hotkey below fires while
    /// input is disabled, a clash is running, the hero is evading or a tutorial waits for a held
    /// key.
    /// </summary>
    private void CheckHotKeys() {
		if (Game.IsInputDisabled()) return;
		if (heroCombat.IsClashStatus()) return;
		if (heroCombat.IsEvading) return;
		if (heroCombat.anyTutorialCombat && Tutorial.IsWaitForHoldAnyKey()) return;

		// Skill selection.
		for (int i = 0; i < 5; ++i) {
			// Skill slots are zero-based and keys are one-based: pressing "3" on the main row or
			// keypad 3 selects slot 2.
			int keyNumber = i + 1;
			if (heroCombat.GetKeyDown(keyNumber.ToString()) || heroCombat.GetKeyDown(Game.GetKeypadKeyCode(keyNumber))) SkillSelectButton(i);
		}

		// Combat & skip turn
		if (heroCombat.GetKeyDown(KeyType.CombatSheet)) ToggleLeftSide();
		if (heroCombat.GetKeyDown(KeyType.CombatLog)) ToggleCombatLog();
		if (heroCombat.GetKeyDown(KeyType.CombatAid)) {
			// An availability check returns 0 when the action can be used; any other value is a
			// code that UpdateRFButtons passes to the button tooltip.
			if (0 == heroCombat.IsAidAvailable()) {
				// The button's state is read before RFAndSkillReset, because that reset turns all
				// four RF buttons off. Setting !active afterwards toggles only this button, so one
				// press arms it and a second press disarms it.
				var active = uiLeader.aidBtn.IsActive();
				RFAndSkillReset();
				uiLeader.aidBtn.SetActive(!active);
			}
		}
		if (heroCombat.GetKeyDown(KeyType.CombatEmpower)) {
			if (0 == heroCombat.IsEmpowervailable()) {
				var active = uiLeader.empowerBtn.IsActive();
				RFAndSkillReset();
				uiLeader.empowerBtn.SetActive(!active);
			}
		}
		if (heroCombat.GetKeyDown(KeyType.CombatInspire)) {
			if (0 == heroCombat.IsInspirevailable()) {
				var active = uiLeader.inspireBtn.IsActive();
				RFAndSkillReset();
				uiLeader.inspireBtn.SetActive(!active);
			}
		}
		if (heroCombat.GetKeyDown(KeyType.CombatPrepare)) {
			if (0 == heroCombat.IsPrepareAvailable()) {
				var active = uiLeader.prepareBtn.IsActive();
				RFAndSkillReset();
				uiLeader.prepareBtn.SetActive(!active);
			}
		}

		// The acting character is the step character when it belongs to the player; otherwise it
		// is the currently selected character.
		var activeChar = heroCombat.IsPlayerCharacter(heroCombat.stepChar) ? theStepChar : theSelectChar;

		// In test builds where both sides are player-driven, skip turn stays enabled even when the
		// left side is not under player control.
		bool enableSkipTurn = heroCombat.IsEnabledSkipTurn() && (IsPlayerControlSide(uiClosedLeft, activeChar) || (Game.IsTest() && heroCombat.autofight.fight == FightMode.BothPlayer));
		// Boost follows the same zero-means-allowed convention as the RF checks.
		bool enableBoost = heroCombat.IsEnabledBoost() == 0 && IsPlayerControlSide(uiClosedLeft, activeChar);

		// Forfeit takes two presses and works only in the closed-sheet layout. On a side whose
		// skip button is visible, the first press shows the forfeit button, and a press while it
		// is visible calls SkipTurn.
		if (enableSkipTurn && heroCombat.GetKeyDown(KeyType.CombatForfeit)) {
			if (statClosed) {
				// Continues only if at least one of the two forfeit buttons is set.
				if (uiClosedLeft.buttonForfeit || uiClosedRight.buttonForfeit) {
					if (uiClosedLeft.buttonSkip.gameObject.activeSelf) {
						if (uiClosedLeft.buttonForfeit.gameObject.activeSelf) SkipTurn(); else uiClosedLeft.ShowForfeit(true);
					}
					if (uiClosedRight.buttonSkip.gameObject.activeSelf) {
						if (uiClosedRight.buttonForfeit.gameObject.activeSelf) SkipTurn(); else uiClosedRight.ShowForfeit(true);
					}
				}
			}
		}

		if (enableBoost && heroCombat.GetKeyDown(KeyType.CombatBoost)) { SkillBoostButton(); }
  }

    /// <summary>
    /// Returns true whenever the log is open; with the log closed, it returns true only when the
    /// stat sheet is open.
    /// </summary>
    private bool IsMaximized() {
		return combatLogClosed ? !statClosed : true;
	}
	/// <summary>
	/// Always the opposite of IsMaximized: minimized means both the log and the stat sheet are
	/// closed.
	/// </summary>
	public bool IsMinimized() {
		return combatLogClosed ? statClosed : false;
	}

	private void UpdateSheetPositions() {
		// Update height.
		if (fullHolder.activeSelf) {
			// The full sheet's target height is -200 when closed and 974 when open, scaled by the
			// canvas; at scale 1.5 that gives -300 or 1461.
			float fullY = (statClosed ? -200 : 974) * canvas.scaleFactor;
			// Smoothing stops once the holder is approximately at the target, so a holder already
			// in place is not moved again.
			if (!Mathf.Approximately(fullHolder.transform.position.y, fullY)) {
				fullHolder.transform.position = Game.SmoothVector(fullHolder.transform.position, new Vector3(fullHolder.transform.position.x, fullY, 0), 0.02f, float.PositiveInfinity);
			}
		}

		// Left & right handling.
		if (statClosed) {
			closedHolder.SetActive(true);
			fullHolder.SetActive(false);
			// hideLeftFrame schedules a hide, and 0 means none is scheduled. Once Time.frameCount
			// reaches that frame, the left panel and sheet drop to -730 times the scale factor.
			if (hideLeftFrame != 0 && Time.frameCount >= hideLeftFrame) {
				uiClosedLeft.targetPosition = new Vector3(uiClosedLeft.basePosition.x, -730 * canvas.scaleFactor, 0);
				leftSheetTargetPos = new Vector3(leftSheetTargetPos.x, -730 * canvas.scaleFactor, 0);
			} else {
				uiClosedLeft.targetPosition = uiClosedLeft.basePosition;
				leftSheetTargetPos = leftSheetBasePos;
			}
			if (hideRightFrame != 0 && Time.frameCount >= hideRightFrame) {
				uiClosedRight.targetPosition = new Vector3(uiClosedRight.basePosition.x, -730 * canvas.scaleFactor, 0);
				rightSheetTargetPos = new Vector3(rightSheetTargetPos.x, -730 * canvas.scaleFactor, 0);
			} else {
				uiClosedRight.targetPosition = uiClosedRight.basePosition;
				rightSheetTargetPos = rightSheetBasePos;
			}
			// In the closed layout the center panel returns to its base position; in the open
			// layout it is raised to 730 times the scale factor.
			uiCenter.targetPosition = uiCenter.basePosition;
		} else {
			closedHolder.SetActive(false);
			fullHolder.SetActive(true);
			if (hideLeftFrame != 0 && Time.frameCount >= hideLeftFrame) {
				uiClosedLeft.targetPosition = new Vector3(uiClosedLeft.basePosition.x, -730 * canvas.scaleFactor, 0);
				leftSheetTargetPos = new Vector3(leftSheetTargetPos.x, -730 * canvas.scaleFactor, 0);
			} else {
				uiClosedLeft.targetPosition = uiClosedLeft.basePosition;
				// In the open layout a visible left sheet sits at 820 times the scale factor
				// instead of its base position.
				leftSheetTargetPos = new Vector3(leftSheetTargetPos.x, 820 * canvas.scaleFactor, 0);
			}
			if (hideRightFrame != 0 && Time.frameCount >= hideRightFrame) {
				uiClosedRight.targetPosition = new Vector3(uiClosedRight.basePosition.x, -730 * canvas.scaleFactor, 0);
			} else {
				uiClosedRight.targetPosition = uiClosedRight.basePosition;
				rightSheetTargetPos = new Vector3(rightSheetTargetPos.x, 820 * canvas.scaleFactor, 0);
			}
			uiCenter.targetPosition = new Vector3(uiCenter.basePosition.x, 730 * canvas.scaleFactor, 0);
		}

		// Closed log handling.
		if (combatLogClosed) {
			statClosed = true;
			closedHolder.SetActive(true);
			fullHolder.SetActive(false);
			if (hideLeftFrame != 0 && Time.frameCount >= hideLeftFrame) {
				uiClosedLeft.targetPosition = new Vector3(uiClosedLeft.basePosition.x, -730 * canvas.scaleFactor, 0);
				leftSheetTargetPos = new Vector3(leftSheetTargetPos.x, -730 * canvas.scaleFactor, 0);
			} else {
				uiClosedLeft.targetPosition = uiClosedLeft.basePosition;
				leftSheetTargetPos = leftSheetBasePos;
			}
			if (hideRightFrame != 0 && Time.frameCount >= hideRightFrame) {
				uiClosedRight.targetPosition = new Vector3(uiClosedRight.basePosition.x, -730 * canvas.scaleFactor, 0);
				rightSheetTargetPos = new Vector3(rightSheetTargetPos.x, -730 * canvas.scaleFactor, 0);
			} else {
				uiClosedRight.targetPosition = uiClosedRight.basePosition;
				rightSheetTargetPos = rightSheetBasePos;
			}
			uiCenter.targetPosition = uiCenter.basePosition;
		} else {
			// With the log open, the center is raised even when the stats are closed. For example,
			// with statClosed true and the log open, the center ends at 730 times the scale
			// factor, not at its base position.
			uiCenter.targetPosition = new Vector3(uiCenter.basePosition.x, 730 * canvas.scaleFactor, 0);
		}
	}

	private void OpenBothSide(bool open) {
		// Sets both flags to the same value, so the stat sheet and the log always open or close
		// together here.
		InvalidateUI();
		statClosed = !open;
		combatLogClosed = statClosed;
		// UpdateSkillPopup runs after the flags change, so it sees the new IsMaximized result.
		UpdateSkillPopup();
		// Both scrollers are moved to the bottom so the newest log entries are visible after the
		// layout switch.
		uiCenter.openLogScroller.ScrollToBottom();
		uiCenter.closeLogScroller.ScrollToBottom();
	}

	private bool IsEnabledToggleUI() {
		// Toggling is refused when a tutorial disables it, outside TurnStart, or on a turn that is
		// not the player's.
		if (heroCombat.anyTutorialCombat && Tutorial.status.disableToggleUI) return false;
		if (heroCombat.status != CombatStatus.TurnStart) return false;
		if (!heroCombat.IsPlayerTurn()) return false;
		return true;
	}

	private void ToggleBothSide() {
		// The UI is invalidated even when the toggle is refused.
		InvalidateUI();
		if (!IsEnabledToggleUI()) return;
		// Trace: if statClosed is false, it becomes true here; OpenBothSide(false) then keeps it
		// true and also sets combatLogClosed to true. The net effect is a single flip that keeps
		// both flags equal.
		statClosed = !statClosed;
		OpenBothSide(!statClosed);
	}

	/// <summary>
	/// Both side toggles act on the shared pair of flags; neither toggles one side on its own.
	/// </summary>
	private void ToggleLeftSide() { ToggleBothSide(); }

	private void ToggleRightSide() { ToggleBothSide(); }

	/// <summary>
	/// The change applies only to a player-controlled character whose step it currently is. Block
	/// and Evade swap with each other, and any other defend value is left as it is.
	/// </summary>
	private void ToggleLeftDefend() {
		if (heroCombat.IsClashStatus()) return;
		InvalidateUI();
		var ch = GetLeftCharacter();
		if (!heroCombat.IsPlayerControlCharacter(ch)) return;
		if (ch != heroCombat.stepChar) return;
		if (ch.defend == DefendType.Block) {
			ch.defend = DefendType.Evade;
		} else if (ch.defend == DefendType.Evade) {
			ch.defend = DefendType.Block;
		}
	}

	/// <summary>
	/// Same rule as ToggleLeftDefend, applied to the character on the right.
	/// </summary>
	private void ToggleRightDefend() {
		if (heroCombat.IsClashStatus()) return;
		InvalidateUI();
		var ch = GetRightCharacter();
		if (!heroCombat.IsPlayerControlCharacter(ch)) return;
		if (ch != heroCombat.stepChar) return;
		if (ch.defend == DefendType.Block) {
			ch.defend = DefendType.Evade;
		} else if (ch.defend == DefendType.Evade) {
			ch.defend = DefendType.Block;
		}
	}

	private void SkillActionButton() {
		InvalidateUI();
		heroCombat.SkillActionButton();
	}

	/// <summary>
	/// A cancel resets the skill selection only when the left side controls the step character and
	/// the hero is not evading.
	/// </summary>
	private void SkillCancelButton() {
		Console.ClickLog("combat.SkillCancelButton");
		InvalidateUI();
		if (IsPlayerControlSide(uiClosedLeft, theStepChar)) {
			if (!heroCombat.IsEvading)
				heroCombat.ResetSkill();
		}
	}

	/// <summary>
	/// Turns the boost state on or off, lets the combat logic recompute it, then refreshes each
	/// left skill button's boost marker from the new state.
	/// </summary>
	private void SkillBoostButton() {
		if (heroCombat.IsClashStatus()) return;
		if (heroCombat.IsEnabledBoost() != 0) return;
		Console.ClickLog("combat.SkillBoostButton");
		InvalidateUI();
		heroCombat.BoostSkill(!heroCombat.IsBoostSkill());
		heroCombat.UpdateBoostSkill();
		foreach (var bs in uiClosedLeft.buttonSkills) bs.Boost(heroCombat.IsBoostSkillAvailable(bs.skill));
	}

	/// <summary>
	/// idx indexes uiClosedLeft.buttonSkills; the hotkeys pass 0 to 4, so the list needs at least
	/// five entries.
	/// </summary>
	private void SkillSelectButton(int idx) {
		if (heroCombat.IsClashStatus()) return;
		if (heroCombat.IsEvading) return;
		InvalidateUI();
		var skill = uiClosedLeft.buttonSkills[idx].skill;
		// A skill is acted on only when a player-owned step character exists and the skill is both
		// available and enabled for it.
		if (heroCombat.stepChar != null && heroCombat.stepChar.player && heroCombat.IsSkillAvailable(heroCombat.stepChar, skill) &&
			heroCombat.IsSkillEnabled(heroCombat.stepChar, skill)) {
			// With toggle selection on, clicking the selected skill again deselects it. With
			// toggle selection off, clicking it again while a target is selected runs the action.
			// Any other click selects the skill.
			if (CombatTweak.ToggleSkillSelection && heroCombat.selectSkill == skill) {
				heroCombat.ResetSkill();
				return;
			} else if (!CombatTweak.ToggleSkillSelection && heroCombat.selectSkill == skill && heroCombat.IsTargetSelected()) {
				// The skill may be empty, in which case the log shows "null" instead of a name.
				Console.ClickLog("combat.SkillAction " + (skill ? skill.GetName() : "null"));
				SkillActionButton();
				return;
			}
			Console.ClickLog("combat.SelectSkill " + (skill ? skill.GetName() : "null"));
			heroCombat.SelectSkill(skill);
		}
	}

	private bool IsEnabledToggleCombatLog() {
		// Unlike the sheet toggle, the log toggle is limited only to TurnStart, not to the
		// player's turn or the tutorial flag.
		if (heroCombat.status != CombatStatus.TurnStart) return false;
		return true;
	}

	public void ToggleCombatLog() {
		InvalidateUI();
		if (!IsEnabledToggleCombatLog()) return;
		// Flips only the log; the stat sheet flag is left alone, so the layout can become
		// maximized or minimized.
		combatLogClosed = !combatLogClosed;
		Console.ClickLog("combat.ToggleCombatLog " + (combatLogClosed ? "minimize" : "open"));
		UpdateSkillPopup();
		uiCenter.openLogScroller.ScrollToBottom();
		uiCenter.closeLogScroller.ScrollToBottom();
		heroCombat.PlaySfx(SfxAsset.ToggleUI, 0, 1);
	}

	private void UpdateSkillPopup() {
		// The popup exists only in the minimized layout, and it is created only at TurnStart while
		// no skill is selected.
		if (IsMaximized()) {
			DestroySkillPopup();
		} else {
			if (heroCombat.status == CombatStatus.TurnStart && !heroCombat.selectSkill) {
				CreateSkillPopup(heroCombat.stepChar);
			}
		}
	}

	//============================================================================
	// LEADER COMPONENT.

	private void FindLeaderComponents() {
		// Each lookup depends on child names in the prefab; a missing child makes the .gameObject
		// access throw.
		GameObject canvasHolder = leaderHolder.transform.Find("Holder").gameObject;
		uiLeader.menuBtn = canvasHolder.transform.Find("Left/ButtonMenu").gameObject;
		uiLeader.objectiveBtn = canvasHolder.transform.Find("Left/ButtonObjective").gameObject;
		uiLeader.retreatBtn = canvasHolder.transform.Find("Left/ButtonRetreat").gameObject;
		var tooltipRF1 = canvasHolder.transform.Find("RF/TooltipHolderA").gameObject;
		var tooltipRF2 = canvasHolder.transform.Find("RF/TooltipHolderB").gameObject;
		tooltip.AddLink("combat", "LeaderMainMenuButton", Tooltip.GetDescription("LeaderMainMenuButton"), leaderHolder, uiLeader.menuBtn);
		tooltip.AddLink("combat", "LeaderObjectiveButton", Tooltip.GetDescription("LeaderObjectiveButton"), leaderHolder, uiLeader.objectiveBtn);
		tooltip.AddLink("combat", "LeaderRetreatButton", Tooltip.GetDescription("LeaderRetreatButton"), leaderHolder, uiLeader.retreatBtn);
		// The RF bar tooltips start with empty text, and UpdateRFBarTooltip fills them with the
		// current values.
		tooltip.AddLink("combat", "LeaderRFBarsA", "", leaderHolder, tooltipRF1);
		tooltip.AddLink("combat", "LeaderRFBarsB", "", leaderHolder, tooltipRF2);

		// Each RF button receives RFAndSkillReset and ConfirmRF as callbacks, along with its
		// tooltip key.
		uiLeader.aidBtn	= new ButtonRF("Aid",	canvasHolder.transform.Find("Right/ButtonAid").gameObject,	RFAndSkillReset, ConfirmRF, tooltip, "LeaderAidButton",		leaderHolder);
		uiLeader.empowerBtn	= new ButtonRF("Empower",	canvasHolder.transform.Find("Right/ButtonEmpower").gameObject,	RFAndSkillReset, ConfirmRF, tooltip, "LeaderEmpowerButton",	leaderHolder);
		uiLeader.inspireBtn	= new ButtonRF("Inspire",	canvasHolder.transform.Find("Right/ButtonInspire").gameObject,	RFAndSkillReset, ConfirmRF, tooltip, "LeaderInspireButton",	leaderHolder);
		uiLeader.prepareBtn	= new ButtonRF("Prepare",	canvasHolder.transform.Find("Right/ButtonPrepare").gameObject,	RFAndSkillReset, ConfirmRF, tooltip, "LeaderPrepareButton",	leaderHolder);

		// The lists are cleared first so that calling this setup again does not duplicate bars.
		uiLeader.rfbarsAct.Clear();
		uiLeader.rfbarsMax.Clear();
		// Collects pairs a1/m1, a2/m2 and so on until either name is missing. With a1 to a5 but
		// only m1 to m4, four pairs are kept.
		for (int i = 1; canvasHolder.transform.Find("RF/a" + i) && canvasHolder.transform.Find("RF/m" + i); i++) {
			uiLeader.rfbarsAct.Add(canvasHolder.transform.Find("RF/a" + i).gameObject);
			uiLeader.rfbarsMax.Add(canvasHolder.transform.Find("RF/m" + i).gameObject);
		}

		var menuButton = uiLeader.menuBtn.GetComponent<Button>();
		var objectiveButton = uiLeader.objectiveBtn.GetComponent<Button>();
		var retreatButton = uiLeader.retreatBtn.GetComponent<Button>();
		// With an alpha threshold of 0.5, clicks on the transparent parts of these button images
		// are ignored.
		menuButton.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
		objectiveButton.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
		retreatButton.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
		menuButton.onClick.AddListener(() => ButtonMainMenu());
		objectiveButton.onClick.AddListener(() => ButtonObjective());
		retreatButton.onClick.AddListener(() => ButtonRetreat());

		var faceHolder = canvasHolder.transform.Find("Face").gameObject;
		leaderFace = new LeaderFace(faceHolder, RaceType.Unknown, 0, null);
		leaderFace.UpdateFace(false);
	}

	private void ConfirmRF() {
		heroCombat.ConfirmRF();
	}

	private void UpdateLeader() {
		UpdateRFBar();
		UpdateRFBarTooltip();
		UpdateRFButtons();
	}

	private void UpdateRFBar() {
		int rfAct = game.caravan.GetProperty(Prop.Resourcefulness);
		int rfMax = game.caravan.GetProperty(Prop.MaxResourcefulness);

		int i = 0;
		// Bar i is 1-based. A max bar shows when slot i is within the maximum but not filled, and
		// an active bar shows when slot i is filled. With rfAct 2 and rfMax 5, active bars 1 and 2
		// and max bars 3 to 5 show.
		foreach (var gameObj in uiLeader.rfbarsMax) {
			i++;
			gameObj.SetActive(rfMax >= i && rfAct < i);
		}
		i = 0;
		foreach (var gameObj in uiLeader.rfbarsAct) {
			i++;
			gameObj.SetActive(rfAct >= i);
		}
	}

	private void UpdateRFBarTooltip() {
		int rfAct = game.caravan.GetProperty(Prop.Resourcefulness);
		int rfMax = game.caravan.GetProperty(Prop.MaxResourcefulness);

		// Fills the %max% and %current% placeholders, and both RF tooltip areas get the same text.
		string desc = Tooltip.GetDescription("LeaderRFBars").Replace("%max%", "" + rfMax).Replace("%current%", "" + rfAct);
		tooltip.UpdateLink("LeaderRFBarsA", desc);
		tooltip.UpdateLink("LeaderRFBarsB", desc);
  }

	private void ButtonMainMenu() {
		// Ignored while the test UI is shown or a clash is running.
		if (heroCombat.showTestUI) return;
		if (heroCombat.IsClashStatus()) return;
		Console.ClickLog("combat.ButtonMainMenu");
		game.caravan.OpenMainMenuUI(false, true);
	}

	private void ButtonObjective() {
		if (heroCombat.showTestUI) return;
		if (heroCombat.IsClashStatus()) return;
		Console.ClickLog("combat.ButtonObjective");
	}

	private void ButtonRetreat() {
		if (heroCombat.showTestUI) return;
		if (heroCombat.IsClashStatus()) return;
		Console.ClickLog("combat.ButtonRetreat");
	}

	private void UpdateRFButtons() {
		// The raw availability code goes to each tooltip, while SetAvail receives only whether
		// that code is 0.
		uiLeader.aidBtn.UpdateTooltip(this, heroCombat.IsAidAvailable());
		uiLeader.empowerBtn.UpdateTooltip(this, heroCombat.IsEmpowervailable());
		uiLeader.inspireBtn.UpdateTooltip(this, heroCombat.IsInspirevailable());
		uiLeader.prepareBtn.UpdateTooltip(this, heroCombat.IsPrepareAvailable());
		uiLeader.aidBtn.SetAvail(heroCombat.IsAidAvailable() == 0);
		uiLeader.empowerBtn.SetAvail(heroCombat.IsEmpowervailable() == 0);
		uiLeader.inspireBtn.SetAvail(heroCombat.IsInspirevailable() == 0);
		uiLeader.prepareBtn.SetAvail(heroCombat.IsPrepareAvailable() == 0);
	}

	public void RFAndSkillReset() {
		// During a clash nothing is reset, so the RF buttons and the skill selection are kept.
		if (heroCombat.IsClashStatus()) return;
		RFReset();
		heroCombat.ResetSkill();
	}

	public void RFReset() {
		InvalidateUI();
		// Disarms all four RF buttons and clears the selected positions.
		uiLeader.aidBtn.SetActive(false);
		uiLeader.empowerBtn.SetActive(false);
		uiLeader.inspireBtn.SetActive(false);
		uiLeader.prepareBtn.SetActive(false);
		heroCombat.ClearAllSelectPos();
	}

	//============================================================================
	// STAT COMPONENT.

	private void FindStatComponents(UIDeploySelect uiDeploySelect, Transform holderLeft, Transform holderRight) {
		uiDeploySelect.deployable = holderLeft.Find("Deployable").GetComponent<TMPro.TextMeshProUGUI>();
		uiDeploySelect.deployable.gameObject.SetActive(false);
		uiDeploySelect.leftArrowBtn = holderLeft.Find("ButtonLeftArrow").GetComponent<ButtonUI>();
		uiDeploySelect.leftArrowBtn.SetClickMethod(UIButtonLeftArrow);
		uiDeploySelect.rightArrowBtn = holderLeft.Find("ButtonRightArrow").GetComponent<ButtonUI>();
		uiDeploySelect.rightArrowBtn.SetClickMethod(UIButtonRightArrow);

		string where = "combat";
		uiDeploySelect.undeployables = holderLeft.Find("Undeployable").GetComponent<TMPro.TextMeshProUGUI>();
		uiDeploySelect.undeployables.gameObject.SetActive(false);
		uiDeploySelect.formation1Btn = holderLeft.Find("Formations/Button1").GetComponent<ButtonUI>();
		// Each lambda captures a fixed formation slot: 0, 1 or 2.
		uiDeploySelect.formation1Btn.SetClickMethod(() => LoadFormation(0));
		uiDeploySelect.formation2Btn = holderLeft.Find("Formations/Button2").GetComponent<ButtonUI>();
		uiDeploySelect.formation2Btn.SetClickMethod(() => LoadFormation(1));
		uiDeploySelect.formation3Btn = holderLeft.Find("Formations/Button3").GetComponent<ButtonUI>();
		uiDeploySelect.formation3Btn.SetClickMethod(() => LoadFormation(2));

        uiDeploySelect.formation1Btn.SetToggleMode(true);
        uiDeploySelect.formation2Btn.SetToggleMode(true);
        uiDeploySelect.formation3Btn.SetToggleMode(true);

        // Formation tooltip links start with empty text and attach to the parent of the left
        // holder.
        tooltip.AddLink(where, "formation1", "", holderLeft.parent.gameObject, uiDeploySelect.formation1Btn.gameObject, false);
        uiDeploySelect.formation1Btn.InitializeTooltip(where);

        tooltip.AddLink(where, "formation2", "", holderLeft.parent.gameObject, uiDeploySelect.formation2Btn.gameObject, false);
		uiDeploySelect.formation2Btn.InitializeTooltip(where);
		tooltip.AddLink(where, "formation3", "", holderLeft.parent.gameObject, uiDeploySelect.formation3Btn.gameObject, false);
		uiDeploySelect.formation3Btn.InitializeTooltip(where);

		uiDeploySelect.formationClearBtn = holderLeft.Find("Formations/ButtonClear").GetComponent<ButtonUI>();
		uiDeploySelect.formationClearBtn.SetClickMethod(ClearFormation);
		uiDeploySelect.formationRevertBtn = holderLeft.Find("Formations/ButtonRevert").GetComponent<ButtonUI>();
		uiDeploySelect.formationRevertBtn.SetClickMethod(RevertFormation);
		uiDeploySelect.formationSaveBtn = holderLeft.Find("Formations/ButtonSave").GetComponent<ButtonUI>();
		uiDeploySelect.formationSaveBtn.SetClickMethod(SaveFormation);
		// Runs after all formation buttons are assigned, because it reads them.
		UpdateFormationButtons();

		altCharUI = deploySelectHolder.transform.Find("CharUI2").GetComponent<Vagrus.UI.CharUI2>();
		// The alternate character panel is optional. Its close-button listeners are replaced so
		// that clicking only hides the panel.
		if (altCharUI) {
			var altCloseButton = altCharUI.transform.Find("Header").Find("ButtonClose").GetComponent<UnityEngine.UI.Button>();
			altCloseButton.onClick.RemoveAllListeners();
			altCloseButton.onClick.AddListener(() => altCharUI.gameObject.SetActive(false));
		}

		// The drag state is shared by all CompanionCircle instances, so it is reset before the
		// dummy and callbacks are registered again.
		CompanionCircle.ResetDrag();
		dragDummy = holderLeft.Find("Drag").GetComponent<CompanionCircle>();
		dragDummy.gameObject.SetActive(false);
		CompanionCircle.SetDragDummy(dragDummy);
		CompanionCircle.SetDragStateChangeCallback(OnDragStateChanged);
		CompanionCircle.SetHamburgerCallback(OpenCharacterUI);
		CompanionCircle.SetDefendCallback(ToggleDefendModeButton);
		CompanionCircle.EnableDrag(true);

		// Circles named "1" to "6" are appended in order, so list index 0 is slot 1.
		for (int i = 1; i <= 6; i++) {
			var circle = holderLeft.Find("CharacterIconHolder").Find(i.ToString()).gameObject.GetComponent<CompanionCircle>();
			circle.canvas = deploySelectHolder.GetComponent<Canvas>();
			uiDeploySelect.characters.Add(circle);
		}

        for (int i = 1; i <= 6; i++) {
			var circle = holderRight.Find("CharacterIconHolder").Find(i.ToString()).gameObject.GetComponent<CompanionCircle>();
			circle.canvas = deploySelectHolder.GetComponent<Canvas>();
			uiDeploySelect.enemyCharacters.Add(circle);
		}
	}

	public void CharacterUIStepButtonOverride_For_Enemies(CompanionCircle cc) {
		if (altCharUI != null) {
			ResetEnemyCharacterListindex(cc);
			// The enemy list is read once when the override is set, and the paging closures reuse
			// it. Paging does nothing during auto-continue or with one enemy or none.
			var enemyCharactersOnField = heroCombat.GetEnemyCharacters();
			altCharUI.OverridePagingButtons(
				() => { if (game.GetAutoContinue()) return; if (enemyCharactersOnField.Count > 1) { ChangeFocusToPreviousEnemyCharacter(); } },
				() => { if (game.GetAutoContinue()) return; if (enemyCharactersOnField.Count > 1) { ChangeFocusToNextEnemyCharacter(); } });
		}
	}

	public void CharacterUIStepButtonOverride_For_Companions(Character character) {
		if (altCharUI != null) {
			ResetCompanionCharacterListindex(character);
			altCharUI.OverridePagingButtons(
				() => {
					Game.game.sound.ClickSfx();
					if (deployCharacters.Count > 1) {
						// Moving back from index 0 wraps around: with four deploy characters,
						// index 0 becomes 3.
						companionCharacterListIndex--;
						if (companionCharacterListIndex < 0)
							companionCharacterListIndex = deployCharacters.Count - 1;
						CombatCharacter combatCharacter = null;
						// If the companion is on the battlefield, the panel shows its combat
						// character; otherwise it shows the game character. The shown companion is
						// then stored as previousUICharacter.
						combatCharacter = heroCombat.IsCompanionCharacterOnBattleField(deployCharacters[companionCharacterListIndex]);
						if (combatCharacter != null) {
							altCharUI.ApplyCharacter(combatCharacter, false, IsGearLocked(combatCharacter.character), heroCombat.IsTemporary(combatCharacter.character));
						} else {
							var ch = deployCharacters[companionCharacterListIndex];
							altCharUI.ApplyCharacter(ch.GetGameCharacter(), false, IsGearLocked(ch), heroCombat.IsTemporary(ch));
						}
						previousUICharacter = deployCharacters[companionCharacterListIndex];
					}
				},
				() => {
					Game.game.sound.ClickSfx();
					if (deployCharacters.Count > 1) {
						// Moving forward past the last index wraps to 0: with four deploy
						// characters, index 3 becomes 0.
						companionCharacterListIndex++;
						if (companionCharacterListIndex >= deployCharacters.Count)
							companionCharacterListIndex = 0;
						CombatCharacter combatCharacter = null;
						combatCharacter = heroCombat.IsCompanionCharacterOnBattleField(deployCharacters[companionCharacterListIndex]);
						if (combatCharacter != null) {
							altCharUI.ApplyCharacter(combatCharacter, false, IsGearLocked(combatCharacter.character), heroCombat.IsTemporary(combatCharacter.character));
						} else {
							var ch = deployCharacters[companionCharacterListIndex];
							altCharUI.ApplyCharacter(ch.GetGameCharacter(), false, IsGearLocked(ch), heroCombat.IsTemporary(ch));
						}
						previousUICharacter = deployCharacters[companionCharacterListIndex];
					}
				}
			);
		}
	}
}
