/*
 * Drives the deployment screen and initiative strip of the combat UI. Clicking a character circle
 * opens the side character panel, and clicking the same character again closes it. The code also
 * handles deploy selection, defend toggling, roster scrolling, and three saved formation slots
 * stored on the caravan, with tooltips and a list of saved characters that could not be placed.
 * Setup methods find named child objects and wire buttons and tooltip links. Shared state includes
 * currentFormationIdx (-1 means no slot), previousUICharacter/previousCombatCharacter for the
 * panel toggle, firstCharId for roster scrolling, and iniButtons for the strip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using Vagrus.UI;

// ReSharper disable once CheckNamespace
public partial class CombatUI : MonoBehaviour
{
    private void OpenCharacterUI(CompanionCircle circle)
    {
        // Unity's object bool check returns early for a missing or destroyed circle, and also when
        // the circle holds no character.
        if (!circle || circle.GetCharacter() == null) return;

        Console.ClickLog("combatdeploy.CompanionStat " + circle.GetCharacter().GameName());
        if(altCharUI != null)
        {
            // Both list indexes are set from the clicked circle before the step-button overrides
            // are applied. Enemy circles are named by 1-based slot, so circle "3" gives
            // enemyCharacterListIndex 2.
            ResetEnemyCharacterListindex(circle);
            ResetCompanionCharacterListindex(circle.GetCharacter());

            if (circle.isEnemy) CharacterUIStepButtonOverride_For_Enemies(circle); else CharacterUIStepButtonOverride_For_Companions(circle.GetCharacter());

            // With the panel already open, clicking the character it shows closes it. Clicking a
            // different character refills it and keeps it open.
            if (altCharUI.gameObject.activeSelf)
            {

                if (!circle.isEnemy)
                {
                    if (previousUICharacter != circle.GetCharacter())
                    {
                        altCharUI.gameObject.SetActive(true);
                        CombatCharacter getBattleCfromCharacter = null;
                        bool gearLocked = false;
                        // A companion that is already on the battlefield is shown through its
                        // combat instance, so the panel reflects its in-battle state. Otherwise
                        // the plain game character is shown.
                        getBattleCfromCharacter = heroCombat.IsCompanionCharacterOnBattleField(circle.GetCharacter());
                        // circle.isEnemy is false in this branch, so the lock comes from
                        // IsGearLocked alone.
                        gearLocked = circle.isEnemy || IsGearLocked(circle.GetCharacter());
                        if (getBattleCfromCharacter != null)
                            altCharUI.ApplyCharacter(getBattleCfromCharacter, circle.isEnemy, gearLocked);
                        else
                            altCharUI.ApplyCharacter( circle.GetCharacter().GetGameCharacter(), circle.isEnemy, gearLocked);
                        altCharUI.SetOnTopStatus(true);
                        previousUICharacter = circle.GetCharacter();
                    }
                    else
                    {
                        altCharUI.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // The combat instance is compared as well as the Character, so two enemy
                    // circles whose GetCharacter() is the same object still switch the panel
                    // instead of closing it. Circle "2" maps to GetEnemyCharacters()[1].
                    if (previousUICharacter != circle.GetCharacter() || previousCombatCharacter != heroCombat.GetEnemyCharacters()[int.Parse(circle.name) - 1])
                    {
                        altCharUI.gameObject.SetActive(true);
                        altCharUI.ApplyCharacter(heroCombat.GetEnemyCharacters()[int.Parse(circle.name) - 1], circle.isEnemy);
                        altCharUI.SetOnTopStatus(true);
                        previousUICharacter = circle.GetCharacter();
                        previousCombatCharacter = heroCombat.GetEnemyCharacters()[int.Parse(circle.name) - 1];
                    }
                    else
                    {
                        altCharUI.gameObject.SetActive(false);
                        return;
                    }
                }

            }
            else
            {
                // With the panel closed there is no toggle check: it is always opened and filled
                // for the clicked circle.
                CombatCharacter getBattleCfromCharacter = null;
                bool gearLocked = false;

                altCharUI.gameObject.SetActive(true);

                if (circle.isEnemy)
                {
                    altCharUI.ApplyCharacter(heroCombat.GetEnemyCharacters()[int.Parse(circle.name) - 1], circle.isEnemy);
                    altCharUI.SetOnTopStatus(true);
                    previousUICharacter = circle.GetCharacter();
                    previousCombatCharacter = heroCombat.GetEnemyCharacters()[int.Parse(circle.name) - 1];
                }
                else
                {
                    getBattleCfromCharacter = heroCombat.IsCompanionCharacterOnBattleField(circle.GetCharacter());
                    gearLocked = circle.isEnemy || IsGearLocked(circle.GetCharacter());
                    if (getBattleCfromCharacter!= null)
                        altCharUI.ApplyCharacter(getBattleCfromCharacter, circle.isEnemy, gearLocked);
                    else
                        altCharUI.ApplyCharacter(circle.GetCharacter().GetGameCharacter(), circle.isEnemy, gearLocked);
                    altCharUI.SetOnTopStatus(true);
                    previousUICharacter = circle.GetCharacter();
                }

            }

            
        }
    }
    public void ResetEnemyCharacterListindex(CompanionCircle cc)
    {
        // The circle name must parse as an integer (int.Parse throws otherwise). Slot "1" gives
        // index 0.
        enemyCharacterListIndex = int.Parse(cc.name)-1;
    }
    public void ResetCompanionCharacterListindex(Character character)
    {
        // IndexOf yields -1 when the character is not in deployCharacters.
        companionCharacterListIndex = deployCharacters.IndexOf(character);
    }

    private ButtonUI FindFormationButton(Transform holder, string name, string tooltipName, Action onClick)
    {
        // Resolves the named child button, assigns its click action and registers a tooltip link.
        // The tooltip starts empty; UpdateFormationButtons fills it with the slot contents later.
        var button = holder.Find(name).GetComponent<ButtonUI>();
        button.SetClickMethod(onClick);
        tooltip.AddLink("combat", "formation3", "", holder.gameObject, button.gameObject, false);
        button.InitializeTooltip("combat");
        button.UpdateTooltip("");
        return button;
    }

    public void SelectDeployCharacter(Character character)
    {
        // Nothing happens once the deployed player count has reached deployMax. Every roster entry
        // is deselected first, so at most one stays selected; a null character only clears the
        // selection before being passed on.
        if (heroCombat.CountPlayerCharacters() >= heroCombat.deployMax) return;
        InvalidateUI();
        foreach (var c in deployCharacters) c.Select(false);
        if (character) character.Select(true);
        heroCombat.DeploySelectCharacter(character);
    }

    private void DeployIconButton(CompanionCircleOld companionCircle)
    {
        SelectDeployCharacter(companionCircle.GetCharacter());
    }
    
    private void DeployDefendButton(CompanionCircleOld companionCircle)
    {
        Console.ClickLog("combat.DeployDefendButton " + companionCircle.GetCharacter().GameName());
        InvalidateUI();
        var character = companionCircle.GetCharacter();
        // The defend type is toggled on the Character, then pushed to heroCombat so the combat
        // side uses the new mode.
        character.ToggleDefendType();
        heroCombat.UpdateDefendMode(character);
    }

    private void RevertFormation()
    {
        // Reloads the selected saved slot, discarding manual changes on the field. It does nothing
        // while no slot is selected.
        if(currentFormationIdx >= 0)
        {
            LoadFormation(currentFormationIdx);
            UpdateFormationButtons();
        }
    }

    private void ClearFormation()
    {
        // Only forgets which slot is selected. Field positions and saved data stay as they are,
        // but the save and revert buttons become disabled.
        currentFormationIdx = -1;
        UpdateFormationButtons();
    }

    private void SaveFormation()
    {
        // Combat positions 1 to 6 are written to CharacterIDs indexes 0 to 5, with empty positions
        // stored as an empty string. currentFormationIdx must be 0 to 2 here; the save button is
        // only enabled when it is not -1.
        for (int i = 0; i < 6; ++i) 
        {
            CombatPosition position = heroCombat.GetCharacterPosition(i + 1);
            CombatCharacter character = heroCombat.GetCharacterAtPosition(position);
            if (character == null)
                game.caravan.savedFormations[currentFormationIdx].CharacterIDs[i] = "";
            else
                game.caravan.savedFormations[currentFormationIdx].CharacterIDs[i] = character.character.airtableUID;
        }
        UpdateFormationButtons();
    }



    /// <summary>
    /// Linear scan that stops at the first exact match, returning true if it stopped before the end
    /// of the list.
    /// </summary>
    private bool IsStringInList(List<string> stringList, string the_string)
    {
        int index = 0;

        while ((index < stringList.Count) && (stringList[index] != the_string)) index++;

        return (index < stringList.Count);
    }

    private void LoadFormation(int idx)
    {
        currentFormationIdx = idx;
        // heroCombat places the saved formation first. Each saved ID is then checked against the
        // result to build the list of names that could not be placed.
        heroCombat.LoadFormation(game.caravan.savedFormations[currentFormationIdx]);
        List<string> undeployableList = new List<string>();

        for (int i = 0; i < 6; ++i) {
            string characterID = game.caravan.savedFormations[currentFormationIdx].CharacterIDs[i];
            if (!String.IsNullOrEmpty(characterID)) {
                // A stored ID that no longer resolves to a Character is skipped.
                Character character = Character.FindByUID(characterID);
                if (character == null) continue;
                // A character with no game character, or one that is not deployable, is reported.
                if (character.GetGameCharacter() == null || !character.GetGameCharacter().IsDeployable()) {
                    undeployableList.Add(character.GameName());
                } else {
                    // Otherwise, looks at whatever occupies that position after loading. If the
                    // occupant cannot be removed, the saved character is reported.
                    CombatCharacter combatChar = heroCombat.GetCharacterAtPosition(heroCombat.GetCharacterPosition(i + 1));
                    if (combatChar != null && !heroCombat.IsCharacterRemovable(combatChar.character)) {
                        undeployableList.Add(character.GameName());
                    }
                }
                // A saved character that did not end up on the battlefield is reported too. The
                // name check keeps it from being added a second time when an earlier branch
                // already listed it.
                if (!heroCombat.IsCompanionGameCharacterOnBattlefield(character.GetGameCharacter()) &&
                    !IsStringInList(undeployableList, character.GameName()))
                    undeployableList.Add(character.GameName());
            }
        }
        if (undeployableList.Count > 0) {
            uiDeploySelect.undeployables.gameObject.SetActive(true);
            // The template's %characters% placeholder becomes the comma-separated names, for
            // example "A, B".
            uiDeploySelect.undeployables.text = TextTemplate.GetText(
                TextTemplateType.General, "FormationUndeployable").Replace("%characters%", string.Join(", ", undeployableList));
        } else {
            uiDeploySelect.undeployables.gameObject.SetActive(false);
        }

        UpdateFormationButtons();
    }

    private void UpdateFormationButtons()
    {
        // The three slot buttons are fixed to indexes 0 to 2, so savedFormations needs at least
        // three entries. Tooltips are rebuilt on every call because deployability changes with the
        // field.
        uiDeploySelect.formation1Btn.Select(currentFormationIdx == 0);
        uiDeploySelect.formation2Btn.Select(currentFormationIdx == 1);
        uiDeploySelect.formation3Btn.Select(currentFormationIdx == 2);
        uiDeploySelect.formation1Btn.UpdateTooltip(FormationTooltip(game.caravan.savedFormations[0]));
        uiDeploySelect.formation2Btn.UpdateTooltip(FormationTooltip(game.caravan.savedFormations[1]));
        uiDeploySelect.formation3Btn.UpdateTooltip(FormationTooltip(game.caravan.savedFormations[2]));
        uiDeploySelect.formationSaveBtn.Enable(currentFormationIdx != -1);
        uiDeploySelect.formationRevertBtn.Enable(currentFormationIdx != -1);
    }

    private string FormationTooltip(SavedCombatFormation formation)
    {
        string tooltip = "<b><size=120%>Saved Formation</size></b>";
        // Warns in the header when the slot holds more characters than deployMax allows.
        if(heroCombat.deployMax < formation.CharacterCount()) tooltip += " <color=red>(Exceeds deploy limit)</color>";
        tooltip += "\n";
        tooltip += FormationTooltip(formation.CharacterIDs[1], true) + FormationTooltip(formation.CharacterIDs[0], false) + "\n";
        tooltip += FormationTooltip(formation.CharacterIDs[3], true) + FormationTooltip(formation.CharacterIDs[2], false) + "\n";
        tooltip += FormationTooltip(formation.CharacterIDs[5], true) + FormationTooltip(formation.CharacterIDs[4], false);
        return tooltip;
    }
    private string FormationTooltip(string characterID, bool addTabs)
    {
        string text;
        // An empty ID and an ID that no longer resolves both show as an empty position.
        if(String.IsNullOrEmpty(characterID) || Character.FindByUID(characterID) == null)
        {
            text = "<color=#aaa><i>Empty Position</i></color>";
        }
        else
        {
            Character character = Character.FindByUID(characterID);
            text = character.GameName();
            // A saved character counts as deployable only when it is in the deploy roster and has
            // a deployable game character. In addition, either no player character is on the field
            // yet or this character is already on it.
            bool canDeploy = deployCharacters.Contains(character) && character.GetGameCharacter() != null && character.GetGameCharacter().IsDeployable() && (heroCombat.NumberOfPlayerCharactersOnField() == 0 || heroCombat.IsCompanionGameCharacterOnBattlefield(character.GetGameCharacter()));
            // A character that is deployed but cannot be removed is also marked red.
            if (canDeploy && heroCombat.IsCharacterDeployed(character) && !heroCombat.IsCharacterRemovable(character)) canDeploy = false;
            if (!canDeploy) text = "<color=red>" + text + "</color>";
        }

        // Pads the left column with tabs so the right column lines up. The loop finds the smallest
        // tab count from 1 to 4 wider than the text, then appends 6 minus that count. For example,
        // text wider than one tab but narrower than two breaks at length 2 and gets 4 tabs. Text
        // wider than four tabs leaves the loop at 5 and gets 1 tab.
        if (addTabs)
        {
            TextMeshProUGUI tmp = tooltip.TooltipText;
            float width = tmp.GetPreferredValues(text).x;
            int length;
            for (length = 1; length < 5; length++)
            {
                float nextWidth = tmp.GetPreferredValues(new string('\t', length)).x;
                if (nextWidth > width) break;
            }
            text += new string('\t', 5 - length + 1);
        }
        return text;
    }

    private void UIButtonBeginFight()
    {
        InvalidateUI();
        // The click is ignored unless heroCombat allows the fight to begin.
        if (heroCombat.IsBeginCombatEnabled())
        {
            Console.ClickLog("combat.BeginFight");
            heroCombat.PrepareBeginCombat();
            // Once combat is prepared, a matching active tutorial overlay is faded out:
            // CombatBasics for the first tutorial combat, CombatDeployment for the second.
            if (heroCombat.tutorialCombat1 && game.caravan.IsTutorialActive("CombatBasics"))
            {
                game.caravan.tutorialUI.FadeKill();
            }
            else if (heroCombat.tutorialCombat2 && game.caravan.IsTutorialActive("CombatDeployment"))
            {
                game.caravan.tutorialUI.FadeKill();
            }
        }
    }

    private bool CanScrollDeployCharsToRight()
    {
        // The roster shows six entries starting at firstCharId. With 8 characters, scrolling right
        // is allowed while firstCharId is 0 or 1.
        return firstCharId + 6 < deployCharacters.Count;
    }

    private bool CanScrollDeployCharsToLeft()
    {
        return firstCharId > 0;
    }

    private void UIButtonLeftArrow()
    {
        // InvalidateUI runs even when the list is already at its left edge and firstCharId does
        // not change.
        InvalidateUI();
        if (CanScrollDeployCharsToLeft()) firstCharId--;
    }

    private void UIButtonRightArrow()
    {
        InvalidateUI();
        if (CanScrollDeployCharsToRight()) firstCharId++;
    }

    private void FindStatComponents(UICenter uicenter, GameObject holder)
    {
        // Wires the combat log panel. basePosition and targetPosition both start at the holder's
        // current position.
        uicenter.holder = holder;
        uicenter.basePosition = holder.transform.position;
        uicenter.targetPosition = uicenter.basePosition;

        uicenter.buttonOpen = holder.transform.Find("ButtonOpen").gameObject;
        uicenter.buttonOpen.GetComponent<Button>().onClick.AddListener(() => ToggleCombatLog());

        // The open and closed views each have their own mask, content and log text. Both scrollers
        // are pinned to the bottom so new log lines stay visible.
        uicenter.maskOpen = holder.transform.Find("MaskOpen").gameObject;
        uicenter.openLogHolder = uicenter.maskOpen.transform.Find("Content").gameObject;
        uicenter.logOpen = uicenter.openLogHolder.transform.Find("Log").gameObject.GetComponent<TextMeshProUGUI>();

        uicenter.maskClose = holder.transform.Find("MaskClose").gameObject;
        uicenter.closeLogHolder = uicenter.maskClose.transform.Find("Content").gameObject;
        uicenter.logClose = uicenter.closeLogHolder.transform.Find("Log").gameObject.GetComponent<TextMeshProUGUI>();

        uicenter.openLogScroller = new Scroller(canvas, uicenter.maskOpen, -1);
        uicenter.openLogScroller.Initialize();
        uicenter.openLogScroller.AutoScrollToBottom();

        uicenter.closeLogScroller = new Scroller(canvas, uicenter.maskClose, -1);
        uicenter.closeLogScroller.Initialize();
        uicenter.closeLogScroller.AutoScrollToBottom();
    }

    private void SelectIniCharacter(UIInitiativeButton iniButton)
    {
        // Clicks are ignored on an empty icon, in the test UI, during a clash and on the AI's
        // turn. Otherwise the click acts as a click on that character's field position.
        if (iniButton.cchar == null || heroCombat.showTestUI || heroCombat.IsClashStatus() || heroCombat.IsAITurn()) return;

        InvalidateUI();
        CombatPosition position = heroCombat.GetCharacterPosition(iniButton.cchar);
        if (position != null) heroCombat.ClickOnPosition(position, true, false, true, true);
    }

    private void RegisterSkillSelectButton(UIClosedSide uiSide, Button button, int idx)
    {
        // idx is the zero-based skill slot; Skill1 in the hierarchy is passed as 0.
        uiSide.buttonSkills.Add(new UIButtonSkill(button, uiSide.skillClick, idx, tooltip, instance));
    }

    private void FindPortraitButtons()
    {
        portraitButtonsLeft = new PortraitButtons();
        portraitButtonsRight = new PortraitButtons();

        // Both portrait groups share the boost and skip handlers and differ only in their side
        // toggle and defend handlers.
        portraitButtonsLeft.Setup(fullHolder.transform.Find("Left"), SkillBoostButton, SkipTurn, ToggleLeftSide, ToggleLeftDefend);
        portraitButtonsRight.Setup(fullHolder.transform.Find("Right"), SkillBoostButton, SkipTurn, ToggleRightSide, ToggleRightDefend);
    }

    private void FindStatComponents(UIClosedSide uiSide, string side, GameObject holder)
    {
        // Required children are found by name and their gameObject is read directly, so a missing
        // child throws during setup. The optional buttons below are guarded by Find checks
        // instead.
        uiSide.holder = holder.transform.Find(side).gameObject;
        uiSide.basePosition = uiSide.holder.transform.position;
        uiSide.targetPosition = uiSide.basePosition;
        // Only the left side's portrait is made clickable, and it closes the character UI.
        if (side == "Left")
        {
            uiSide.buttonPortrait = uiSide.holder.transform.Find("PortraitMask").gameObject.GetComponent<Button>();
            uiSide.buttonPortrait.onClick.AddListener(() => CloseCharacterUI());
        }

        uiSide.name = uiSide.holder.transform.Find("Name").gameObject.GetComponent<TextMeshProUGUI>();
        uiSide.skillName = uiSide.holder.transform.Find("SkillStat/SkillName").gameObject.GetComponent<TextMeshProUGUI>();
        uiSide.icon = uiSide.holder.transform.Find("PortraitMask/Icon").gameObject.GetComponent<Image>();
        uiSide.iconBack = uiSide.holder.transform.Find("PortraitMask/Back").gameObject.GetComponent<Image>();
        uiSide.iconShadow = uiSide.holder.transform.Find("PortraitMask/Shadow").gameObject.GetComponent<Image>();
        uiSide.buff = uiSide.holder.transform.Find("Buff").gameObject;
        uiSide.debuff = uiSide.holder.transform.Find("Debuff").gameObject;
        uiSide.dot = uiSide.holder.transform.Find("Dot").gameObject;
        uiSide.immob = uiSide.holder.transform.Find("Immob").gameObject;
        uiSide.leader = uiSide.holder.transform.Find("Leader").gameObject;
        uiSide.elite = uiSide.holder.transform.Find("Elite").gameObject;
        // The two frame objects are optional and stay null when the child is absent.
        uiSide.newFrame = (uiSide.holder.transform.Find("new_BG_Frame") != null) ? uiSide.holder.transform.Find("new_BG_Frame").gameObject : null;
        uiSide.newEnemyFrame = (uiSide.holder.transform.Find("new_BG_Frame_ENEMY") != null) ? uiSide.holder.transform.Find("new_BG_Frame_ENEMY").gameObject : null;

        // Tooltip link ids are prefixed with the side, so the left and right panels register
        // distinct links.
        tooltip.AddLink(uiSide.ui, uiSide.side + "BuffIcon", "", instance, uiSide.buff, false);
        tooltip.AddLink(uiSide.ui, uiSide.side + "DebuffIcon", "", instance, uiSide.debuff, false);
        tooltip.AddLink(uiSide.ui, uiSide.side + "DotIcon", "", instance, uiSide.dot, false);
        tooltip.AddLink(uiSide.ui, uiSide.side + "ImmobIcon", "", instance, uiSide.immob, false);
        tooltip.AddLink(uiSide.ui, uiSide.side + "Leader", Tooltip.GetDescription("CombatLeaderIcon"), instance, uiSide.leader, false);
        tooltip.AddLink(uiSide.ui, uiSide.side + "Elite", Tooltip.GetDescription("CombatEliteIcon"), instance, uiSide.elite, false);

        if (uiSide.holder.transform.Find("ButtonSkip"))
        {
            uiSide.buttonSkip = uiSide.holder.transform.Find("ButtonSkip").gameObject.GetComponent<Button>();
            uiSide.buttonSkip.onClick.AddListener(() => SkipTurn());
            tooltip.AddLink(
                uiSide.ui, uiSide.side + "ButtonSkip", Tooltip.GetDescription("CharacterForfeitButton"), instance,
                uiSide.buttonSkip.transform.Find("Image").gameObject, false);
        }
        if (uiSide.holder.transform.Find("ButtonBoost"))
        {
            uiSide.buttonBoost = uiSide.holder.transform.Find("ButtonBoost").gameObject.GetComponent<Button>();
            uiSide.buttonBoost.onClick.AddListener(() => SkillBoostButton());
            tooltip.AddLink(uiSide.ui, uiSide.side + "BoostOff", "", instance, uiSide.buttonBoost.transform.Find("Off").gameObject, false);
            tooltip.AddLink(uiSide.ui, uiSide.side + "BoostOn", "", instance, uiSide.buttonBoost.transform.Find("On").gameObject, false);
            tooltip.AddLink(uiSide.ui, uiSide.side + "BoostDisabled", "", instance, uiSide.buttonBoost.transform.Find("Disabled").gameObject, false);
            uiSide.boostOffImage = uiSide.buttonBoost.transform.Find("Off").gameObject;
            uiSide.boostOnImage = uiSide.buttonBoost.transform.Find("On").gameObject;
            uiSide.boostDisabledImage = uiSide.buttonBoost.transform.Find("Disabled").gameObject;
        }
        if (uiSide.holder.transform.Find("ButtonForfeit"))
        {
            uiSide.buttonForfeit = uiSide.holder.transform.Find("ButtonForfeit").gameObject.GetComponent<Button>();
            uiSide.buttonForfeit.onClick.AddListener(() => ForfeitButton());
            tooltip.AddLink(uiSide.ui, uiSide.side + "ButtonForfeit", Tooltip.GetDescription("CharacterForfeitButton"), instance, uiSide.buttonForfeit.transform.Find("Base").gameObject, false);
        }
        if (uiSide.holder.transform.Find("ButtonInfo"))
        {
            uiSide.buttonInfo = uiSide.holder.transform.Find("ButtonInfo").gameObject.GetComponent<Button>();
            uiSide.buttonInfo.onClick.AddListener(() => CharacterInfoButton());
            tooltip.AddLink(uiSide.ui, uiSide.side + "ButtonInfo", Tooltip.GetDescription("CharacterInfoButton"), instance, uiSide.buttonInfo.transform.Find("Image").gameObject, false);
        }
        if (uiSide.holder.transform.Find("ButtonDefend"))
        {
            uiSide.buttonDefend = uiSide.holder.transform.Find("ButtonDefend").gameObject.GetComponent<Button>();
            uiSide.buttonDefend.onClick.AddListener(() => ToggleDefendType());
            tooltip.AddLink(uiSide.ui, uiSide.side + "ButtonBlock", "", instance, uiSide.buttonDefend.transform.Find("Block").gameObject, true);
            tooltip.AddLink(uiSide.ui, uiSide.side + "ButtonEvade", "", instance, uiSide.buttonDefend.transform.Find("Evade").gameObject, true);
            uiSide.blockImage = uiSide.buttonDefend.transform.Find("Block").gameObject;
            uiSide.evadeImage = uiSide.buttonDefend.transform.Find("Evade").gameObject;
        }
        if (uiSide.holder.transform.Find("Skills"))
        {
            uiSide.buttonSkills = new List<UIButtonSkill>();
            for (int i = 1; i <= 5; ++i) RegisterSkillSelectButton(uiSide, uiSide.holder.transform.Find("Skills/Skill" + i).gameObject.GetComponent<Button>(), i - 1);
        }

        // The forfeit control starts hidden.
        uiSide.ShowForfeit(false);
        uiSide.generalStatHolder = uiSide.holder.transform.Find("GeneralStat").gameObject;
        uiSide.skillStatHolder = uiSide.holder.transform.Find("SkillStat").gameObject;

        for (int i = 1; i <= CLOSED_STAT_ROWS; i++)
        {
            // Rows 1 to 6 come from GeneralStat and rows 7 to CLOSED_STAT_ROWS from SkillStat.
            // Each row needs children named Stat{i} for the label and Stat{i}v for the value.
            GameObject holder2 = (i <= 6) ? uiSide.generalStatHolder : uiSide.skillStatHolder;
            TextMeshProUGUI text = holder2.transform.Find("Stat" + i).gameObject.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI value = holder2.transform.Find("Stat" + i + "v").gameObject.GetComponent<TextMeshProUGUI>();
            tooltip.AddLink(uiSide.ui, uiSide.side + "stat" + i, "", instance, text.gameObject, false);

            StatRow statRow = new StatRow(text, value);
            uiSide.statRows.Add(statRow);
        }

        // Only the right side gets resource rows: two of them, each built from a value text and an
        // icon, with no label.
        if (uiSide == uiClosedRight) {
            for (int i = 1; i <= 2; i++) {
                TextMeshProUGUI valueText = uiSide.holder.transform.Find("Res/Res" + i + "v").gameObject.GetComponent<TextMeshProUGUI>();
                Image image = uiSide.holder.transform.Find("Res/Res" + i + "i").gameObject.GetComponent<Image>();
                ResRow resRow = new ResRow(null, valueText, image);
                uiSide.resRows.Add(resRow);
            }
        }

        // Three effect icons, Eff1i to Eff3i, are read from SkillStat and each gets a tooltip
        // link.
        for (int i = 1; i <= 3; i++)
        {
            GameObject effectIcon = uiSide.holder.transform.Find("SkillStat/Eff" + i + "i").gameObject;
            uiSide.effectIcons.Add(effectIcon.GetComponent<Image>());
            tooltip.AddLink(uiSide.ui, uiSide.side + "EffIcon" + i, "", instance, effectIcon, false);
        }
        uiSide.portraitLine = uiSide.holder.transform.Find("PortraitLine").gameObject;
    }

    public int TimeOfCharacterAppearenceInIniButtonList(CombatCharacter cchar, bool firstSpecial = false)
    {
        int i = 0;
        // Counts how often cchar appears in the strip, then adds actions it has already used. With
        // firstSpecial, slot 0 is not counted. For example, a character at slots 0 and 3 with
        // usedActions 1 and firstSpecial true gives 1 + 1 = 2.
        for (int j = 0; j < iniButtons.Count; j++) if (iniButtons[j].cchar == cchar) if (!firstSpecial || j != 0) ++i;
        i = i + cchar.usedActions;
        return i;
    }

    private void FindInitiativeComponents()
    {
        // Replaces the list without destroying any existing icon objects; callers that rebuild the
        // strip use ClearInitiativeIcons for that.
        iniButtons = new List<UIInitiativeButton>();
        currentCombatantIndicator = initiativeHolder.transform.Find("CurrentCharacter").gameObject;
        currentCombatantFriendly = currentCombatantIndicator.transform.Find("Layout/Friendly").gameObject;
        currentCombatantHostile = currentCombatantIndicator.transform.Find("Layout/Hostile").gameObject;
        currentCombatantText = currentCombatantIndicator.GetComponentInChildren<TextMeshProUGUI>();
    }

    public void ClearInitiativeIcons()
    {
        for (int i = 0; i < iniButtons.Count; ++i)
        {
            // Icon objects are destroyed before the list is cleared, so no orphaned icons remain
            // in the scene.
            Destroy(iniButtons[i].buttonHolder);
        }
        iniButtons.Clear();
    }

    public void SetInitiativeOrderDisplay()
    {
        // Rebuilds the strip with one icon per entry of heroCombat.iniCharacters, in order, then
        // refreshes it through UpdateInitiative.
        ClearInitiativeIcons();

        
        for (int i = 0; i < heroCombat.iniCharacters.Count; i++)
        {

            CreateNewIinitiativeIcon(heroCombat.iniCharacters[i],-1, false, false, false, false);
        }
        UpdateInitiative();

    }

    public void CreateOneTemporaryIinitiativeIcon(CombatCharacter newCchar)
    {
        GameObject iconObj = UnityEngine.Object.Instantiate (Resources.Load<GameObject>("Combat/UI/Prefab/InitiativeIcon_FLASHING"), initiativeHolder.transform.Find("Holder").transform);

        // The queue index is fixed at 0, so target and offset are 0. The flashing icon sits at the
        // first slot, is named "1" and grows to the large scale.
        int indexNumberInQueue = 0;
       
        int target = indexNumberInQueue;
        if (target > 0) target--;

        float offset = (indexNumberInQueue == 0) ? 0 :initiative_BIG_IconBound;

        iconObj.transform.localPosition = new Vector3(offset + target * initiativeIconBound, firstIniIconPosition.y, firstIniIconPosition.z);
        iconObj.name = (indexNumberInQueue+1).ToString();

        UIInitiativeButton UIinitiative = new UIInitiativeButton(initiativeHolder, indexNumberInQueue+1, iconObj, newCchar, 0, new Action<UIInitiativeButton>(SelectIniCharacter), tooltip);
        UIinitiative.iniIconElements = iconObj.GetComponent<InitiativeIconElementHolder>();

        // The icon is kept in its own field rather than in iniButtons, so ClearInitiativeIcons
        // does not destroy it.
        temporarayActualIniIcon = UIinitiative;

        if (indexNumberInQueue == 0)
        {
            StartCoroutine(ModifySizeOverTime(UIinitiative.buttonHolder, UIinitiative.buttonHolder.transform.localScale.x * initiative_BIG_IconScale, standardIconActionTime));
            FadeInIniButton(UIinitiative, true);
        }
        else
        {
            StartCoroutine(ModifySizeOverTime(UIinitiative.buttonHolder, UIinitiative.buttonHolder.transform.localScale.x * initiative_IconScale, standardIconActionTime));
            FadeInIniButton(UIinitiative, false);
        }

        Game.UpdateSprite(UIinitiative.icon, newCchar.character.GetIcon(), !newCchar.player, false);
        Game.UpdateSprite(UIinitiative.back, newCchar.player ? iniImages.playerBack : iniImages.enemyBack, false, false);
    }



    public int GetIndexOfFirstCharacterWithAction(int action, bool repeat = false)
    {
        int i = 0;
        while (i < iniButtons.Count && iniButtons[i].characterCurrentAction != action) i++;
        if (i < iniButtons.Count) return i;
        if (repeat) return GetIndexOfFirstCharacterWithAction(action + 1);
        return -1;
    }

    public void ActivateIniIcons()
    { 
        for (int i = 0; i < iniButtons.Count; ++i)
        {
            int target = i;
            if (target > 0) target--;

            // Slot 0 uses the large scale. Every other slot uses the normal icon scale.
            float scale = (i == 0)? initiative_BIG_IconScale:initiative_IconScale;
            // Slot 0 sits at x offset 0; slot i > 0 sits at initiative_BIG_IconBound + (i - 1) *
            // initiativeIconBound. For example, slot 3 is at the big bound plus two normal bounds.
            float offset = (i == 0) ? 0 : initiative_BIG_IconBound;

            // The target scale multiplies the holder's current scale, so the resize is relative to
            // the scale the icon already has.
            StartCoroutine(ModifySizeOverTime(iniButtons[i].buttonHolder, iniButtons[i].buttonHolder.transform.localScale.x * scale, standardIconActionTime));
            FadeInIniButton(iniButtons[i], (i == 0) ? true : false);

            for (int barCount = 0; barCount < initiativeActionMarkers.Count; barCount++)
            {
                // Marker barCount is shown where the action number steps from barCount + 1 to
                // barCount + 2 between neighbouring icons. For example, marker 0 appears at the
                // first icon with action 2 whose predecessor has action 1. It is placed at that
                // icon's x position plus barCount normal bounds.
                if ((iniButtons[i].characterCurrentAction == (barCount + 2)) && i > 0 && (iniButtons[i - 1].characterCurrentAction == (barCount + 1)))
                {
                    initiativeActionMarkers[barCount].transform.localPosition = new Vector3(offset + target * initiativeIconBound + barCount * initiativeIconBound, firstIniIconPosition.y, firstIniIconPosition.z);
                    StartCoroutine(ModifyBarVisualOverTime(initiativeActionMarkers[barCount], 1f, standardIconActionTime));

                }
            }
            
        }
    }

    public void DeActivateIniIcons()
    {
        for (int i = 0; i < iniButtons.Count; ++i)
        {
            // Icons are destroyed at once, while the action markers are only faded to zero over
            // the standard time and stay in the scene.
            Destroy(iniButtons[i].buttonHolder);
        }
        iniButtons.Clear();
        if (initiativeActionMarkers!= null && initiativeActionMarkers.Count > 0)
        {
            for (int barCount = 0; barCount < initiativeActionMarkers.Count; barCount++)
            {
               StartCoroutine(ModifyBarVisualOverTime(initiativeActionMarkers[barCount],0f, standardIconActionTime));
            }
        }
    }

}
