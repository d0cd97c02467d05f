/*
 * Builds and refreshes the combat screen's interactive parts: the deployment bar of ally and enemy
 * circles, the critical-chance table cell, leader focus tooltip text, a test-only skill popup,
 * mouse hover detection and the highlight decals and status icons of every board position. During
 * deployment, dragging a circle feeds the hovered position into heroCombat, and each circle's
 * state and tooltip are recomputed from heroCombat's deployment rules. RaycastPositions keeps
 * mouseHoverPosition current, and IsHoverPosition, UpdateDeployDrag, OnDragStateChanged and the
 * field colouring all read it. UpdatePositionCircles walks every position, sets its tooltips and
 * icons, calls ColorizeFields (which asks GetFieldHighlight what state the cell is in), and sets
 * decal sorting orders. It finishes with a pass that gives multi-position characters one
 * consistent sorting order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public partial class CombatUI : MonoBehaviour
{
	/// <summary>
	/// Builds a one-column row showing a critical percentage, or "-" when there is no skill, or
	/// when the row is a closed right-side row and the skill is disabled. When cchar is the
	/// character taking its step, the skill's base critical is compared with cchar's own value,
	/// falling back to the base value if cchar is null. Otherwise ochar's value is compared with
	/// the second flag off and on. The colour comes from GetColorFromValueChange(orig, crit). For
	/// example, base 10 and character value 15 gives "15%" coloured for that change.
	/// </summary>
	private FormatRow FormatCritical(CombatCharacter cchar, CombatCharacter ochar, Skill skill, bool leftSide, bool closed, bool skillenabled)
	{
		string col1 = "";
		Color col1color = colorTable[1];
		int critPerc = 0;
		int origPerc = 0;
		// Needs a skill, plus either an enabled skill, the left side or an open row. A closed
		// right-side row with a disabled skill falls to "-".
		if (skill && (skillenabled || leftSide || closed == false))
		{
			if (leftSide || closed == false)
			{
				if (heroCombat.stepChar == cchar)
				{
					origPerc = skill.GetCritical();
					critPerc = cchar == null ? origPerc : cchar.GetSkillCritical(skill, false);
					col1color = GetColorFromValueChange(origPerc, critPerc, false);
				}
				else
				{
					origPerc = ochar.GetSkillCritical(skill, false);
					critPerc = ochar.GetSkillCritical(skill, true);
					col1color = GetColorFromValueChange(origPerc, critPerc, false);
				}
			}
			else
			{
				if (heroCombat.stepChar == cchar)
				{
					origPerc = skill.GetCritical();
					critPerc = cchar == null ? origPerc : cchar.GetSkillCritical(skill, false);
					col1color = GetColorFromValueChange(origPerc, critPerc, false);
				}
				else
				{
					origPerc = ochar.GetSkillCritical(skill, false);
					critPerc = ochar.GetSkillCritical(skill, true);
					col1color = GetColorFromValueChange(origPerc, critPerc, false);
				}
			}
			// The integer is shown with a percent sign, for example 15 becomes "15%".
			col1 = critPerc.ToString() + "%";
		}
		else
			col1 = "-";
		return new FormatRow(col1, col1color);
	}

	/// <summary>
	/// Treats result as bit flags and appends at most one reason, picked by fixed priority: 8, then
	/// 16, 4, 32, 2 and finally 64. For example, result 6 (bits 4 and 2) adds only the
	/// "LeaderInactiveRound" text. Any nonzero result first adds a blank line. A result of 1 or 128
	/// adds that blank line and no text.
	/// </summary>
	public void AppendRFTooltipDescription(ref string description, int result)
	{
		if (result != 0)
			description += "\n\n";
		if ((result & 8) != 0)
		{
			description += Tooltip.GetDescription("LeaderInactivePerk");
		}
		else if ((result & 16) != 0)
		{
			description += Tooltip.GetDescription("LeaderInactiveRF");
		}
		else if ((result & 4) != 0)
		{
			description += Tooltip.GetDescription("LeaderInactiveRound");
		}
		else if ((result & 32) != 0)
		{
			description += Tooltip.GetDescription("LeaderInactiveTarget");
		}
		else if ((result & 2) != 0)
		{
			description += Tooltip.GetDescription("LeaderInactiveEnemy");
		}
		else if ((result & 64) != 0)
		{
			description += Tooltip.GetDescription("LeaderInactiveNoNextLevel");
		}
	}

	/// <summary>
	/// Selects the dragged circle's character on every drag state change. Only on drag end over a
	/// board position is the drop forwarded to heroCombat as a click, after which the circle is
	/// refreshed to show the new deployed state.
	/// </summary>
	private void OnDragStateChanged(CompanionCircle deployChar, bool active)
	{
		SelectDeployCharacter(deployChar.GetCharacter());
		if (active == false && MouseHoverPosition != null)//end drag
		{
			heroCombat.ClickOnPosition(MouseHoverPosition, false, false, true, true);
			UpdateDeployChar(deployChar.GetCharacter(), deployChar);
		}
	}

	/// <summary>
	/// Returns the character name plus one status line, or an empty string for an empty circle.
	/// Enemy circles get the name only. Wound levels are checked before the circle state, so a
	/// wounded character that is also deployed shows the wound text. Order: mortally, severely,
	/// wounded, excluded, must deploy, deployed, and otherwise the default text.
	/// </summary>
	public string GetCircleTooltip(CompanionCircle circle)
	{
		Character character = circle.GetCharacter();
		if (character != null)
		{
			string tooltipStr = character.GameName(false);
			GameCharacter gchar = character.GetGameCharacter();
			if (circle.isEnemy)
				return tooltipStr;
			string did = "CombatDeploymentDefault";
			if (gchar.IsMortallyWounded())
			{
				did = "CombatDeploymentCompMortallyW";
			}
			else if (gchar.IsSeverelyWounded())
			{
				did = "CombatDeploymentCompSeverelyW";
			}
			else if (gchar.IsWounded())
			{
				did = "CombatDeploymentCompWounded";
			}
			else if (circle.State == CircleState.Excluded)
			{
				did = "CombatDeploymentCompNotAvailable";
			}
			else if (circle.State == CircleState.MustDeploy)
			{
				did = "CombatDeploymentMustDeploy";
			}
			else if (circle.State == CircleState.Dragged)
			{
				did = "CombatDeploymentCompDeployed";
			}
			tooltipStr += "\n" + Tooltip.GetDescription(did);
			return tooltipStr;
		}
		return "";
	}

	/// <summary>
	/// Works out the circle state from heroCombat. A deployed character is Dragged, or MustDeploy
	/// if heroCombat will not let it be removed. An undeployed character is Draggable, or Excluded
	/// if it cannot be deployed. Enemy circles always become Enemy. SetState runs before the
	/// tooltip is added because GetCircleTooltip reads circle.State.
	/// </summary>
	private void UpdateDeployChar(Character character, CompanionCircle deployChar)
	{
		deployChar.SetCharacter(character);
		CircleState state = CircleState.Empty;
		if (character)
		{
			state = CircleState.Draggable;
			if (heroCombat.IsCharacterDeployed(character))
			{
				state = CircleState.Dragged;
				if (heroCombat.IsCharacterRemovable(character) == false)
					state = CircleState.MustDeploy;
			}
			else
			{
				if (character.GetGameCharacter().IsDeployable() == false)
					state = CircleState.Excluded;
			}
			if (deployChar.isEnemy)
				state = CircleState.Enemy;
			deployChar.SetState(state);
		}

		if (deployChar.isEnemy == false)
			SetDefendButtonType(deployChar);
		// The tooltip key joins "Enemy" or "Ally" with the circle object's name, so each circle
		// keeps its own key while the text is rebuilt on every refresh.
		deployChar.AddTooltip(tooltip, "combat", "" + (deployChar.isEnemy ? "Enemy" : "Ally") + deployChar.gameObject.name, GetCircleTooltip(deployChar), deploySelectHolder, true);
	}

	/// <summary>
	/// Flips the character's defend type, repaints the button for the new type, and then tells
	/// heroCombat so the combat side matches the icon.
	/// </summary>
	private void ToggleDefendModeButton(CompanionCircle circle)
	{
		if (circle.GetCharacter() != null)
		{
			circle.GetCharacter().ToggleDefendType();
			SetDefendButtonType(circle);
			heroCombat.UpdateDefendMode(circle.GetCharacter());
		}
	}

	/// <summary>
	/// Uses the icon set of the current defend type for the normal, highlighted and disabled looks.
	/// The selected sprite shows the other type's inactive icon. Circles without a character are
	/// left unchanged.
	/// </summary>
	private void SetDefendButtonType(CompanionCircle circle)
	{
		if (!circle.GetCharacter())
			return;
		ButtonIcons icons = circle.GetCharacter().GetDefendType() == DefendType.Block ? blockIcons : evadeIcons;
		SpriteState st = circle.defendButton.spriteState;
		st.highlightedSprite = icons.active;
		st.disabledSprite = icons.notavail;
		st.selectedSprite = circle.GetCharacter().GetDefendType() == DefendType.Block ? evadeIcons.inactive : blockIcons.inactive;
		circle.defendButton.targetGraphic.GetComponent<Image>().sprite = icons.inactive;
		circle.defendButton.spriteState = st;
	}

	/// <summary>
	/// Enables the scroll arrows, then shows a deployed count when heroCombat sets a minimum or
	/// maximum. A minimum of 0 counts as 1 and a maximum of 0 as 6. While too few are deployed, the
	/// shown count is raised to the minimum and drawn red. For example, minimum 2, maximum 0 and
	/// one deployed shows a red "2" followed by a gold "/ 6".
	/// </summary>
	private void UpdateDeploySelect(UIDeploySelect uiDeploySelect)
	{
		uiDeploySelect.leftArrowBtn.Enable(CanScrollDeployCharsToLeft());
		uiDeploySelect.rightArrowBtn.Enable(CanScrollDeployCharsToRight());

		if (heroCombat.deployMax > 0 || heroCombat.deployMin > 0)
		{
			uiDeploySelect.deployable.gameObject.SetActive(true);
			int currentCount = heroCombat.CountPlayerCharacters();
			int countFrom = heroCombat.deployMin;
			if (countFrom == 0)
				countFrom = 1;
			string countColor;
			if (currentCount < countFrom)
			{
				currentCount = countFrom;
				countColor = VisualTweak.Red;
			}
			else
			{
				countColor = VisualTweak.Green;
			}
			int countTo = heroCombat.deployMax;
			if (countTo == 0)
				countTo = 6;
			uiDeploySelect.deployable.text = "<color=" + countColor + ">" + currentCount + "</color><color=" + VisualTweak.Gold + "> / " + countTo + "</color>";
		}
		else
			uiDeploySelect.deployable.text = "";

		// Ally circles are filled from deployCharacters starting at the scroll offset firstCharId,
		// stopping when the circles run out.
		int cid = 0;
		for (int charPos = firstCharId; charPos < deployCharacters.Count; charPos++)
		{
			Character character = deployCharacters[charPos];
			if (cid >= uiDeploySelect.characters.Count)
				break;
			CompanionCircle deployChar = uiDeploySelect.characters[cid];
			UpdateDeployChar(character, deployChar);
			cid++;
		}
		// Clears the rest of the six ally slots with a null character. This indexes characters up
		// to index 5 whatever count the list reports.
		while (cid < 6)
		{
			CompanionCircle deployChar = uiDeploySelect.characters[cid];
			UpdateDeployChar(null, deployChar);
			cid++;
		}

		// Each enemy circle gets the enemy at the same index, or null once heroCombat's enemy list
		// is shorter.
		for (int cid2 = 0; cid2 < uiDeploySelect.enemyCharacters.Count; cid2++)
		{
			Character character = null;
			if(cid2 < heroCombat.GetEnemyCharacters().Count)
				character = heroCombat.GetEnemyCharacters()[cid2].character;
			CompanionCircle deployChar = uiDeploySelect.enemyCharacters[cid2];
			UpdateDeployChar(character, deployChar);
		}
	}
	/// <summary>
	/// Rebuilds the popup after selecting, so the newly selected skill gets the green highlight.
	/// </summary>
	private void SelectSkillButton(CombatCharacter cchar, Skill skill)
	{
		InvalidateUI();
		heroCombat.SelectSkill(skill);
		DestroySkillPopup();
		CreateSkillPopup(cchar);
	}
	/// <summary>
	/// The popup is removed before heroCombat.SkipTurn runs, so the turn change starts with no
	/// stale skill buttons.
	/// </summary>
	private void SkipTurn()
	{
		InvalidateUI();
		DestroySkillPopup();
		heroCombat.SkipTurn();
	}
	public void DestroySkillPopup()
	{
		if (Game.IsTest() == false)//skill popup is removed as we need the area for the skip target information footer
			return;
		if (heroCombat.simulate) //skip for rf simulating
			return;
		// Nulling the field right after Destroy makes the popup count as gone at once. Otherwise
		// the destroyed object would only test false after the frame ends.
		if (skillPopup)
		{
			Destroy(skillPopup);
			skillPopup = null;
		}
	}
	public void DestroySkillName()
	{
		if (heroCombat.simulate) //skip for rf simulating
			return;
		if (skillName)
		{
			Destroy(skillName);
			skillName = null;
		}
	}
	/// <summary>
	/// Creates the skill name banner only if none exists, so a second call cannot change the text
	/// until DestroySkillName runs. The text goes into the "Back/Skill" child. A covered target
	/// adds a smaller second line.
	/// </summary>
	public void ShowSkillName(string title, bool coverTarget)
	{
		if (skillName)//no update
			return;
		skillName = Instantiate(skillNameGO);
		TextMeshProUGUI nameText = skillName.transform.Find("Back").gameObject.transform.Find("Skill").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
		string text = title;
		if (coverTarget)
			text += "\n<size=70%>Target in Cover</size>";
		nameText.text = text;
	}
	/// <summary>
	/// Runs only in test mode, and only for a non-player character when heroCombat is waiting for
	/// player input and the panel is not maximized. The popup is placed at the character's screen
	/// point, moved left by 1.2 popup widths and up by 0.7 popup heights, with the background size
	/// scaled by the canvas scale factor. For example, a 200-wide background at scale 1 sits 240
	/// pixels left of the character.
	/// </summary>
	public void CreateSkillPopup(CombatCharacter cchar)
	{
		if (Game.IsTest() == false)//skill popup is removed as we need the area for the skip target information footer
			return;
		DestroySkillPopup();
		if (cchar == null)
			return;
		if (cchar.player)
			return;
		if (!heroCombat.IsNeedPlayerInput())
			return;
		if (IsMaximized()) //skills are visible already
			return;
		CombatPosition cpos = heroCombat.GetCharacterPosition(cchar);
		skillPopup = Instantiate(skillPopupGO);
		GameObject bgGO = skillPopup.transform.Find("Background").gameObject;
		Canvas canvas = skillPopup.GetComponent<Canvas>();
		RectTransform myRectTransform = bgGO.GetComponent<RectTransform>();
		float mySizeX = myRectTransform.rect.width * canvas.scaleFactor;
		float mySizeY = myRectTransform.rect.height * canvas.scaleFactor;
		Vector3 pos1 = cpos.GetObjectPosition();
		Vector3 pos2 = Camera.main.WorldToScreenPoint(pos1);
		Vector3 popupPos = pos2 + new Vector3(cchar.player ? 0.2f * mySizeX : -1.2f * mySizeX, 0.7f * mySizeY, 0);
		// Available non-move skills from the character are sorted by animation ID. Available move
		// skills from the pool are then each inserted at the front, so they come first in reverse
		// pool order. Only the first six entries get buttons, Button1 to Button6, and the rest are
		// not shown.
		List<Skill> moveSkills = Skill.GetPool(false);
		List<Skill> attackSkills = new List<Skill>();
		foreach (Skill skill in cchar.gchar.GetSkillsForCChar(cchar.prowess))
		{
			if (heroCombat.IsSkillAvailable(cchar, skill, false) == false)
				continue;
			if (skill.IsMove())
				continue;
			attackSkills.Add(skill);
		}
		Skill.SortSkillsByAnimID(ref attackSkills);
		foreach (Skill skill in moveSkills)
		{
			if (heroCombat.IsSkillAvailable(cchar, skill, false) == false)
				continue;
			if (skill.IsMove() == false)
				continue;
			attackSkills.Insert(0, skill);
		}
		for (int cskill = 0; cskill < 6; cskill++)
		{
			// skill is declared inside the loop body, so each click listener below captures its
			// own skill. The popup is a new instance on every call, so listeners are not stacked
			// on old buttons.
			Skill skill = cskill < attackSkills.Count ? attackSkills[cskill] : null;
			bool selected = skill == heroCombat.selectSkill;
			Button button = skillPopup.transform.Find("Background/Button" + (cskill + 1)).gameObject.GetComponent<Button>();
			if (skill != null)
			{
				bool enabled = heroCombat.IsSkillEnabled(cchar, skill);
				string text = skill.GameName(Game.IsTest());
				if (text.Length == 0)
					text = "?";
				if (selected)
					text = "<color=" + VisualTweak.Green + ">" + text + "</color>";
				button.GetComponentInChildren<Text>().text = text;
				if (enabled)
				{
					button.onClick.AddListener(() => SelectSkillButton(cchar, skill));
					button.GetComponentInChildren<Text>().color = Color.black;
				}
				else
				{
					button.GetComponentInChildren<Text>().color = Game.grayFontColor;
				}
			}
			else
			{
				button.GetComponentInChildren<Text>().text = "";
			}
		}
	}
	/// <summary>
	/// Refuses when the character already in the target circle cannot be removed, when the
	/// candidate cannot be deployed, or when the deployed count has reached the maximum. For
	/// example, with maximum 0 and six deployed, it returns false.
	/// </summary>
	public bool IsCharacterDeployableInCombat(Character character, CompanionCircle deployChar)
	{
		if (!heroCombat.IsCharacterRemovable(deployChar.GetCharacter()))
			return false;
		if (character.GetGameCharacter().IsDeployable() == false)
			return false;
		// Refused when the count reaches deployMax; a maximum of 0 means the six-slot limit.
		int deployMax = heroCombat.deployMax == 0 ? 6 : heroCombat.deployMax;
		if (heroCombat.CountPlayerCharacters() >= deployMax)
			return false;
		return true;
	}
	/// <summary>
	/// Clears every selected position on each call, then re-selects the hovered position only when
	/// the pointer is not over UI and heroCombat accepts it for deploySelectChar.
	/// </summary>
	public void UpdateDeployDrag()
	{
		heroCombat.ClearAllSelectPos();
		if (!IsMouseHoverUI() && mouseHoverPosition != null)//no mouse click on ui elements, update drag
		{
			if (heroCombat.IsDeployPositionAvailable(MouseHoverPosition, heroCombat.deploySelectChar, false))
				heroCombat.SelectPosition(MouseHoverPosition, false);
		}
	}
	/// <summary>
	/// Later assignments override earlier ones, so the result is the last rule that matched.
	/// FieldActive is the starting value for the acting position. Leader focus mode only marks
	/// characters available to the active focus: RFTarget when selected and a focus character has
	/// been chosen, RFAvail otherwise. Evade mode marks available characters that are not downed.
	/// Normal targeting is skipped for hidden targets. Otherwise it marks available cells, and then
	/// lets selection, empty selection and off-target states take over.
	/// </summary>
	protected virtual FieldHighlight GetFieldHighlight(CombatPosition cpos, CombatCharacter cchar)
	{
		FieldHighlight fh = FieldHighlight.None;
		// True when the acting character is on the other side from this position, and false when
		// nobody is acting.
		bool enemyHover = heroCombat.stepChar != null && heroCombat.stepChar.player != cpos.player;
		if (cpos.active)
		{
			fh = FieldHighlight.FieldActive;
		}
		if (heroCombat.IsAnyRFActive() && cchar != null) // leader focus
		{
			if (heroCombat.IsCharacterAvailForActiveRF(cchar))
			{
				if (cpos.select && heroCombat.lastSelectedRFChar != null)
				{
					fh = FieldHighlight.RFTarget;
				}
				else
				{
					fh = FieldHighlight.RFAvail;
				}
			}
		}
		else if (heroCombat.IsEvading && cchar != null)//evading, highlight all available player characters
		{
			if (cpos.availByType && !cchar.IsDowned())
			{
				fh = FieldHighlight.FriendlyAvail;
			}
		}
		else
		{
			if (heroCombat.IsHiddenTarget(heroCombat.selectSkill, heroCombat.stepChar) == false)
			{
				if (cpos.avail)
				{
					if (heroCombat.IsPlayerControlCharacter(heroCombat.stepChar) || heroCombat.IsSkillControlCharacter(heroCombat.stepChar))//player or computer controlled
					{
						if (heroCombat.stepChar != null)
						{
							if (enemyHover)
							{
								// With the area-target setting on and an AOE skill selected, an
								// empty enemy cell shows FieldAvail rather than EnemyAvail.
								if (game.settings.pubSettings.combatAreaTarget && heroCombat.selectSkill != null && heroCombat.selectSkill.IsAOE() && heroCombat.GetCharacterAtPosition(cpos) == null)
									fh = FieldHighlight.FieldAvail;
								else
									fh = FieldHighlight.EnemyAvail;
							}
							else
								fh = FieldHighlight.FriendlyAvail;
						}
					}
				}
				// A selected position that is not available still shows FieldSelect. An available
				// one shows a target state whose type depends on side and on whether an AOE skill
				// hits an empty cell.
				if (cpos.select && !cpos.offTarget)
				{
					if (cpos.avail)
					{
						if (heroCombat.stepChar != null)
						{
							if (enemyHover)
							{
								if (heroCombat.selectSkill != null && heroCombat.selectSkill.IsAOE() && heroCombat.GetCharacterAtPosition(cpos) == null)
									fh = FieldHighlight.EmptyTarget;
								else
									fh = FieldHighlight.EnemyTarget;
							}
							else
								fh = FieldHighlight.FriendlyTarget;
						}
					}
					else
						fh = FieldHighlight.FieldSelect;
				}
				else if (cpos.selectEmpty)
				{
					fh = FieldHighlight.EmptyTarget;
				}
				else if (cchar != null)
				{
					// Off-target cells with a character show Immovable or OffTarget. Empty
					// off-target cells show EmptyTarget.
					if (cpos.offTarget)
					{
						if (cpos.immovable)
							fh = FieldHighlight.Immovable;
						else
							fh = FieldHighlight.OffTarget;
					}
				}
				else if (cpos.offTarget)
					fh = FieldHighlight.EmptyTarget;
			}
		}

		return fh;
	}
	/// <summary>
	/// Matches the hovered position itself, and, unless turned off, any extra positions heroCombat
	/// ties to the hovered one.
	/// </summary>
	public bool IsHoverPosition(CombatPosition cpos, bool includeAdditionals = true)
	{
		if (mouseHoverPosition == cpos)
			return true;
		if (includeAdditionals)
			return heroCombat.IsAdditionalHoverPos(mouseHoverPosition, cpos);
		return false;
	}
	/// <summary>
	/// The previous hover is cleared first, so a miss leaves mouseHoverPosition null. heroCombat is
	/// told, and the hover sound plays, only when the hovered position changes. This stops both
	/// from repeating on every call while the mouse rests.
	/// </summary>
	private void RaycastPositions()
	{
		CombatPosition prevHover = mouseHoverPosition;
		mouseHoverPosition = null;
		// A zero direction makes this a point test at the mouse's world position. The mask keeps
		// only colliders on the "RaycastSpecial" layer.
		RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("RaycastSpecial"));
		if (hit.collider != null)
		{
            GameObject gameObject = hit.collider.gameObject;
            // A hit on a child named ClickProxy is mapped to its parent, because positions are
            // looked up by their field object.
            if (gameObject.name  == "ClickProxy")
                gameObject = gameObject.transform.parent.gameObject;

            mouseHoverPosition = heroCombat.GetCombatPositionByFieldGO(gameObject);
        }
		if (prevHover != mouseHoverPosition)
		{
			heroCombat.SelectTargetOnHover(mouseHoverPosition);
			if (mouseHoverPosition != null && IsTop() && IsMinimized())
			{
				heroCombat.PlaySfx(SfxAsset.TargetHover, 0f, 0.5f);
			}
        }
	}
	/// <summary>
	/// Two highlight paths. With the area-target setting on, the field object draws the highlight
	/// and tube decals are suppressed except for FieldActive. With it off, the field object is
	/// disabled and the decals carry the highlight. The decal type, colour and opacity come from
	/// the highlight state. Decals are rebuilt only when the type changes. The final alpha mixes
	/// board opacity, hover and blink.
	/// </summary>
	protected virtual void ColorizeFields(CombatPosition cpos, CombatCharacter cchar)
	{
		CombatPositionObject fieldO = cpos.field.cposO;
		fieldO.UpdateColliders(game.settings.pubSettings.combatAreaTarget);

		if (game.settings.pubSettings.combatAreaTarget)
		{
			FieldHighlight fh = GetFieldHighlight(cpos, cchar);
			bool hover = IsHoverPosition(cpos) && heroCombat.status != CombatStatus.PlayerDeployment;
			// During a clash, the field object shows neither highlight nor hover.
			if (heroCombat.IsClashStatus(true))
			{
				fh = FieldHighlight.None;
				hover = false;
			}
			// A FriendlyTarget on a character the player does not control is drawn as hovered.
			if (!heroCombat.IsPlayerControlCharacter(cchar) && fh == FieldHighlight.FriendlyTarget)
			{
				hover = true;
			}
			fieldO.UpdateColors(cpos, heroCombat, fh, hover);
		}
		else
			fieldO.Disable();

		DecaleType decaleType = DecaleType.Unknown;
		Color color = Color.white;//tubes and focused character
		float opacity = 1f;
		GameObject focusOverride = null; //advanced focus.

		// The decal path recomputes the highlight without the clash override applied above.
		FieldHighlight fh2 = GetFieldHighlight(cpos, cchar);
		bool hover2 = IsHoverPosition(cpos) && heroCombat.status != CombatStatus.PlayerDeployment;

		switch (fh2)
		{
			case FieldHighlight.EnemyAvail:
				decaleType = DecaleType.TubeSmall;
				color = VisualTweak.FieldEnemyAvailColor;
				opacity = hover2 ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
				break;
			case FieldHighlight.EnemyTarget:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldEnemyTargetColor;
				opacity = VisualTweak.FieldMoreOpacity;
				break;
			case FieldHighlight.FriendlyAvail:
				decaleType = DecaleType.TubeSmall;
				color = VisualTweak.FieldFriendlyAvailColor;
				opacity = hover2 ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
				break;
			case FieldHighlight.FriendlyTarget:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldFriendlyTargetColor;
				opacity = VisualTweak.FieldMoreOpacity;
				break;
			case FieldHighlight.RFAvail:
				decaleType = DecaleType.TubeSmall;
				color = VisualTweak.FieldRFAvailColor;
				opacity = hover2 ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
				break;
			case FieldHighlight.RFTarget:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldRFTargetColor;
				opacity = VisualTweak.FieldMoreOpacity;
				break;
			case FieldHighlight.FieldSelect:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldSelectColor;
				opacity = VisualTweak.FieldMoreOpacity;
				break;
			case FieldHighlight.FieldActive:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldActiveColor;
				opacity = hover2 ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
				break;
			case FieldHighlight.EmptyTarget:
			case FieldHighlight.Immovable:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldEmptyTargetColor;
				opacity = VisualTweak.FieldMoreOpacity;
				break;
			case FieldHighlight.OffTarget:
				decaleType = DecaleType.TubeBig;
				color = VisualTweak.FieldOffTargetColor;
				opacity = VisualTweak.FieldMoreOpacity;
				break;
			default:
				// A cell with no highlight shows a big tube in the select colour while hovered,
				// and otherwise the background tile.
				decaleType = hover2 ? DecaleType.TubeBig : DecaleType.BackgroundTile;
				color = hover2 ? VisualTweak.FieldSelectColor : Color.white;
				opacity = hover2 ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
				break;
		}
		// With the area-target setting on, every state except FieldActive switches to the Unknown
		// decal type at zero opacity, so the tube decals are cleared.
		if (game.settings.pubSettings.combatAreaTarget && fh2 != FieldHighlight.FieldActive)
		{
			opacity = 0;
			decaleType = DecaleType.Unknown;
		}

		// DOT/HOT
		Game.ShowObject(cpos.field.cposO.select, false);
		Game.ShowObject(cpos.field.cposO.posDOT, false);

		// Focus
		float blinkOpacityModifier = 1f;
		bool hasBlinkOpacityModifier = false;

		if(focusOverride)
		{
			Game.ShowObject(focusOverride, true);
			Color c = Color.white;
			c.a *= heroCombat.combatBoard.GetBoardOpacity();
			Game.SetColor(focusOverride, c);

			// the character which will perform the skill
			if (!heroCombat.IsClashStatus(true) && (cpos.active || fh2 == FieldHighlight.FieldActive || fh2 == FieldHighlight.EnemyTarget || fh2 == FieldHighlight.FriendlyTarget || fh2 == FieldHighlight.RFTarget || fh2 == FieldHighlight.EmptyTarget || fh2 == FieldHighlight.OffTarget || fh2 == FieldHighlight.Immovable))
			{
				float minB = VisualTweak.FieldActiveBlinkOpacity[0];
				float maxB = VisualTweak.FieldActiveBlinkOpacity[1];
				// Sine blink between the two configured limits. For example, limits 0.4 and 1.0
				// give 0.7 + 0.3·sin(f·t), which moves between 0.4 and 1.0.
				blinkOpacityModifier = minB + 0.5f * (maxB - minB) + 0.5f * (maxB - minB) * Mathf.Sin(VisualTweak.FieldActiveBlinkFrequency * Time.time);
				hasBlinkOpacityModifier = true;
				targetBlinkOpacity = blinkOpacityModifier;
				// Advanced Active Character Floating on next turn
				if (cchar != null && !cchar.HasAnimation())
				{
					// The vertical float offset moves between 0 and twice the configured
					// amplitude, opposite in phase to the blink.
					float floatingAmplitue = VisualTweak.FieldActiveBlinkAmplitue - VisualTweak.FieldActiveBlinkAmplitue * Mathf.Sin(VisualTweak.FieldActiveBlinkFrequency * Time.time);
					cchar.floatingVector = new Vector3(0, floatingAmplitue, 0);
				}
				Game.SetOpacity(focusOverride, blinkOpacityModifier);
			}
			else
			{
				if(cchar != null)
					cchar.floatingVector = Vector3.zero;
			}
		}

		// Comparing with the type stored on the field avoids recreating decals every call.
		// FieldActive gets no tube decals. Each new decal is shifted by the local position of
		// decalePositionParent.
		if (cpos.field.decaleType != decaleType)
		{
			cpos.Kill(); //positions are re-used, previous decales might still animate things

			if (fh2 != FieldHighlight.FieldActive)
			{
				foreach (GameObject decalePrefab in heroCombat.GetDecaleObjects(decaleType))
				{
					Decale decale = heroCombat.AddPositionDecale(cpos, decalePrefab);
					decale.position = decale.position + new Vector2(fieldO.decalePositionParent.localPosition.x, fieldO.decalePositionParent.localPosition.y);
					cpos.tubeDecales.Add(decale);
				}
			}
		}

		bool hasDOT = false;

		// The position's DOT icon is shown if any effect lying on the position itself is a DOT or
		// HOT.
		foreach (ActiveEffect activeEffect in cpos.activeEffects)
			if (activeEffect.effect.category == EffectCategory.DOT || activeEffect.effect.category == EffectCategory.HOT)
				hasDOT = true;
		Game.ShowObject(cpos.field.cposO.posDOT, hasDOT);

		// Colour alpha starts as the chosen opacity. Hover without blink forces full alpha.
		// Otherwise board opacity is multiplied by the blink modifier, which stays 1 when nothing
		// blinks. For example, board opacity 0.8 and no hover gives external opacity 0.8 with
		// alpha FieldLessOpacity.
		float fieldOpacityModifier = heroCombat.combatBoard.GetBoardOpacity();
		Color fieldColor = color;
		fieldColor.a = opacity;
		if (hover2 && hasBlinkOpacityModifier == false)//increase opacity on mouse-over but only in case opacity is not modified by blink effect
			fieldColor.a = 1f;
		else
			fieldOpacityModifier *= blinkOpacityModifier;

		foreach (Decale decale in cpos.tubeDecales)
		{
			decale.SetExternalOpacity(fieldOpacityModifier);
			decale.SetColor(fieldColor);
		}


		// Stored so the next call can tell whether the decal type changed.
		cpos.field.highLight = fh2;
		cpos.field.decaleType = decaleType;
	}
	/// <summary>
	/// Decals in front of the character sort one above the base order and those behind it one
	/// below. For example, base 10 gives 11, 9 or 10. Destroyed entries are skipped through Unity's
	/// object truth test.
	/// </summary>
	protected void SetPositionDecaleSortingOrder(CombatPosition cpos, int sortingOrder)
	{
		foreach (GameObject go in cpos.decales)
		{
			if ((bool)go)
			{
				int so = sortingOrder;
				Decale decale = go.GetComponent<Decale>();
				if (decale.order == DecaleOrder.FrontOfCharacter)
					so += 1;
				else if (decale.order == DecaleOrder.BehindCharacter)
					so -= 1;
				go.GetComponent<Renderer>().sortingOrder = so;
			}
		}
	}
	/// <summary>
	/// For each character that spans more than one position, the decals on all of its layout
	/// positions get the sorting order of its main position. This runs after the per-position pass,
	/// so it overrides the orders set there.
	/// </summary>
	protected void UpdateDecaleSortingOrderForBigCharacters()
	{
		// Iterate all Big Sized Characters
		foreach(CombatCharacter cchar in heroCombat.characters)
		{
			if(cchar.character.layout != CharacterLayout.SinglePos)
            {
				CombatPosition cpos = heroCombat.GetCharacterPosition(cchar);
				int sortingOrder = heroCombat.GetPositionSortingOrder(cpos);
				foreach (int positionIndex in heroCombat.GetCharacterLayoutPositions(cchar))
				{
					// Iterate decals from character layout position
					foreach(GameObject go in heroCombat.GetCharacterPosition(positionIndex, cchar.player).decales)
					{
						if ((bool)go)
						{
							int so = sortingOrder;
							Decale decale = go.GetComponent<Decale>();
							if (decale.order == DecaleOrder.FrontOfCharacter)
								so += 1;
							else if (decale.order == DecaleOrder.BehindCharacter)
								so -= 1;
							go.GetComponent<Renderer>().sortingOrder = so;
						}
					}
				}
			}
		}
	}
	public virtual void UpdatePositionCircles()
	{
		foreach (CombatPosition cpos in heroCombat.allPos)
		{
			CombatCharacter cchar = heroCombat.GetCharacterAtPosition(cpos);
			int sortingOrder = heroCombat.GetPositionSortingOrder(cpos);
			bool block = false;
			bool dot = false;
			bool imped = false;
			bool buff = false;
			bool debuff = false;
			int fpos = cpos.GetFullPosition();

			// Status flags and icon tooltips are set only for a reserved position that holds a
			// character. Otherwise just the field tooltip is cleared.
			if (cchar != null && cpos.reserved)
			{
				block = cchar.defend == DefendType.Block;
				dot = cchar.HasEffectCategory(EffectCategory.DOT, true) || cchar.HasEffectCategory(EffectCategory.HOT, true);
				imped = cchar.HasEffectCategory(EffectCategory.Imped, true);
				buff = cchar.HasEffectCategory(EffectCategory.Buff, true);
				debuff = cchar.HasEffectCategory(EffectCategory.Debuff, true);
				tooltip.UpdateLink("Field" + fpos, GetFieldTooltip(cchar));
				tooltip.UpdateLink("FieldDOTIcon" + fpos, (dot) ? GetDOTTooltip(cchar) : "");
				tooltip.UpdateLink("FieldImpedIcon" + fpos, (imped) ? GetImpedTooltip(cchar) : "");
				tooltip.UpdateLink("FieldBuffIcon" + fpos, (buff) ? GetBuffTooltip(cchar) : "");
				tooltip.UpdateLink("FieldDebuffIcon" + fpos, (debuff) ? GetDebuffTooltip(cchar) : "");
				tooltip.UpdateLink("FieldDefenceIcon" + fpos,
					Tooltip.GetDescription(block ? "FieldBlockIcon" : "FieldEvadeIcon"));
			}
			else
			{
				tooltip.UpdateLink("Field" + fpos, "");
			}

			// Effects lying on the position can turn the DOT flag on even for an empty cell. The
			// DOT tooltip is then rebuilt with the position taken into account.
			if (cpos.activeEffects.Count > 0)
			{
				foreach (ActiveEffect activeEffect in cpos.activeEffects)
					if (activeEffect.effect.category == EffectCategory.DOT || activeEffect.effect.category == EffectCategory.HOT)
						dot = true;
			}
			tooltip.UpdateLink("FieldDOTIcon" + fpos, (dot) ? GetDOTTooltip(cchar, cpos) : ""); //override dot tooltip with field dot if available

			if (cchar != null)
			{
				// The effect bar's x follows the health bar holder that matches the character's
				// layout. Its y and z are kept.
				if (cchar.character.layout == CharacterLayout.SinglePos)
					cpos.field.cposO.ownEffectBar.transform.localPosition = new Vector3(cpos.field.cposO.HealthBarHolder.transform.localPosition.x, cpos.field.cposO.ownEffectBar.transform.localPosition.y, cpos.field.cposO.ownEffectBar.transform.localPosition.z);
				else if (cchar.character.layout == CharacterLayout.DoublePos)
					cpos.field.cposO.ownEffectBar.transform.localPosition = new Vector3(cpos.field.cposO.DOUBLE_HealthBarHolder.transform.localPosition.x, cpos.field.cposO.ownEffectBar.transform.localPosition.y, cpos.field.cposO.ownEffectBar.transform.localPosition.z);
			}
			

			// hide icons if 'own' position of a char which has more than one position
			if (cchar == null || (cpos.field.cposO.Position % 2 == 0 && cchar.character.layout == CharacterLayout.DoublePos))
			{
				// Single position of Double pos Character should have no individual buffIcons
				Game.ShowObject(cpos.field.cposO.eff1GO, false);
				Game.ShowObject(cpos.field.cposO.eff2GO, false);
				Game.ShowObject(cpos.field.cposO.eff3GO, false);
				Game.ShowObject(cpos.field.cposO.eff4GO, false);
				Game.ShowObject(cpos.field.cposO.effBlockGO, false);
				Game.ShowObject(cpos.field.cposO.effEvadeGO, false);
				cpos.field.cposO.effLeaderGO.SetActive(false);
				cpos.field.cposO.effEliteGO.SetActive(false);
            }
			else
			{
				Game.ShowObject(cpos.field.cposO.eff1GO, dot);
				Game.ShowObject(cpos.field.cposO.eff2GO, imped);
				Game.ShowObject(cpos.field.cposO.eff3GO, buff);
				Game.ShowObject(cpos.field.cposO.eff4GO, debuff);
				Game.ShowObject(cpos.field.cposO.effBlockGO, cpos.reserved && block);
				Game.ShowObject(cpos.field.cposO.effEvadeGO, cpos.reserved && !block);
				// Leader and elite icons appear only during crew combat. Elite is suppressed for
				// leaders, so at most one of the two shows.
				bool leader = (game.crewCombat.IsRunning() && cchar != null && cchar.ccUnit != null && cchar.ccUnit.IsLeader());
				cpos.field.cposO.effLeaderGO.SetActive(leader);
				bool elite = (game.crewCombat.IsRunning() && cchar != null && cchar.ccUnit != null && cchar.ccUnit.IsElite() && cchar.ccUnit.IsLeader() == false);
				cpos.field.cposO.effEliteGO.SetActive(elite);
            }
			cpos.field.cposO.ownEffectBar.GetComponent<EvenlySpacingLayout>().UpdateElementLayouts();
			// A character without a crew combat unit during crew combat is logged as a warning
			// instead of failing.
			if (game.crewCombat.IsRunning() && cchar != null && cchar.ccUnit == null)
				Debug.LogWarning(cchar.GetName() + " ccunit not found");

			// During deployment, base frames follow only the hideBaseFrames setting. At other
			// times they are also hidden under the selected character.
			Game.ShowObject(cpos.field.cposO.emptyFrame.gameObject, (heroCombat.status == CombatStatus.PlayerDeployment
				? (!heroCombat.game.settings.pubSettings.hideBaseFrames)
				: (!heroCombat.game.settings.pubSettings.hideBaseFrames && (cchar == null || heroCombat.selectChar != cchar)) ));
			Game.ShowObject(cpos.field.cposO.emptyFrame_Big.gameObject, (heroCombat.status == CombatStatus.PlayerDeployment
				? (!heroCombat.game.settings.pubSettings.hideBaseFrames)
				: (!heroCombat.game.settings.pubSettings.hideBaseFrames && (cchar == null || heroCombat.selectChar != cchar))));
			// Colouring runs before the sorting orders below, because it can create new decals
			// that also need an order.
			ColorizeFields(cpos, cchar);
			// The flag shows when a player character is on overwatch at this position, and it
			// takes the position's sorting order.
			Game.ShowObject(cpos.field.cposO.flag, cpos.overwatch.cchar != null && cpos.overwatch.cchar.player);
			cpos.field.cposO.flag.GetComponent<Renderer>().sortingOrder = sortingOrder;
			SetPositionDecaleSortingOrder(cpos, sortingOrder);

			if (cchar != null)
				cchar.IsDowned();
			float healthTypeValue = cchar != null ? cchar.GetVitalityRate() : 0;
			float movementTypeValue = cchar != null ? cchar.GetPowerRate() : 0;

			int healthCount = Mathf.RoundToInt(5 * healthTypeValue);
			int movementCount = Mathf.RoundToInt(5 * movementTypeValue);
			if (cchar != null)
			{
				if (healthCount > 5)
					healthCount = 5;
				if (movementCount > 5)
					movementCount = 5;
				if (healthCount == 0)
					healthCount = 1;
			}


                cpos.field.cposO.Update_HealthBar_TYPE_For_Current_Character();


            

            // While a bar animation is running the bars are left alone. Otherwise, hovering with a
            // skill selected previews the expected change, and any other case sets the bars to the
            // current values.
            if(!cpos.field.cposO.barUpdateHappening)
              {
                if (IsHoverPosition(cpos, true) && heroCombat.selectSkill != null)
                  {
                    cpos.field.cposO.DisplayExpectedChangeOnHealthBar();
                  }
                else
                  {
                    cpos.field.cposO.UpdateHealthAndPowerBarByValue();
                  }

              }
        }
		// Runs after every position is processed, so multi-position characters end with a single
		// consistent decal order.
		UpdateDecaleSortingOrderForBigCharacters();
	}
}
