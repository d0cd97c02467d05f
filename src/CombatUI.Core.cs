using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class CombatUI : MonoBehaviour
{
    // Counts the initiative icons ever made, so each one gets its own tooltip link.
    int iniIconCount;

    /// <summary>
    /// The side shows the character whose step it is (the stepper is on the left on player turns,
    /// on the right otherwise) and the player controls it.
    /// </summary>
    bool IsPlayerControlSide(UIClosedSide uiSide, CombatCharacter cchar)
    {
        if (cchar == null || cchar != heroCombat.stepChar) return false;
        if (uiSide != (cchar.player ? uiClosedLeft : uiClosedRight)) return false;
        return heroCombat.IsPlayerControlCharacter(cchar);
    }

    //# Center log ###############################################################################

    void UpdateUICenter()
    {
        string log = heroCombat.GetCombatLog();
        if (uiCenter.logOpen.text != log)
        {
            uiCenter.logOpen.text = log;
            uiCenter.openLogScroller.UpdateHeight(uiCenter.logOpen.preferredHeight);
        }
        if (uiCenter.logClose.text != log)
        {
            uiCenter.logClose.text = log;
            uiCenter.closeLogScroller.UpdateHeight(uiCenter.logClose.preferredHeight);
        }
    }

    void UpdateUICenterScroll()
    {
        uiCenter.openLogScroller.Update();
        uiCenter.closeLogScroller.Update();
    }

    //# Sheet buttons ############################################################################

    void CloseCharacterUI()
    {
        InvalidateUI();
        if (altCharUI != null) altCharUI.gameObject.SetActive(false);
        if (IsMaximized()) OpenBothSide(false);
    }

    /// <summary>
    /// The forfeit button confirms the skip that the skip button or key asked for.
    /// </summary>
    void ForfeitButton()
    {
        uiClosedLeft.ShowForfeit(false);
        uiClosedRight.ShowForfeit(false);
        if (heroCombat.IsEnabledSkipTurn()) SkipTurn();
    }

    void CharacterInfoButton()
    {
        ToggleBothSide();
    }

    /// <summary>
    /// Switches block and evade of the stepping character on the side that shows it.
    /// </summary>
    void ToggleDefendType()
    {
        if (heroCombat.IsPlayerCharacter(heroCombat.stepChar)) ToggleLeftDefend();
        else ToggleRightDefend();
    }

    public void ChangeFocusToPreviousEnemyCharacter()
    {
        ChangeFocusToEnemyCharacter(-1);
    }

    public void ChangeFocusToNextEnemyCharacter()
    {
        ChangeFocusToEnemyCharacter(1);
    }

    /// <summary>
    /// Pages the deployment character sheet through the enemies on the field, wrapping around.
    /// </summary>
    void ChangeFocusToEnemyCharacter(int step)
    {
        List<CombatCharacter> enemies = heroCombat.GetEnemyCharacters();
        if (altCharUI == null || enemies.Count == 0) return;
        Game.game.sound.ClickSfx();
        enemyCharacterListIndex = ((enemyCharacterListIndex + step) % enemies.Count + enemies.Count) % enemies.Count;
        previousCombatCharacter = enemies[enemyCharacterListIndex];
        previousUICharacter = previousCombatCharacter.character;
        altCharUI.ApplyCharacter(previousCombatCharacter, true);
    }

    //# Initiative bar ###########################################################################
    // iniButtons follow heroCombat.iniCharacters entry by entry. characterCurrentAction is the
    // action of its character an icon stands for; a marker separates the icons of one action from
    // those of the next.

    /// <summary>
    /// Makes an icon for an initiative entry at index (-1: the end) and shifts the later ones.
    /// fadeIn lets it grow and fade in, moveOthers moves the others to their places at once,
    /// flashing uses the flashing icon of an action added in the round, first marks it as the one
    /// taking its turn.
    /// </summary>
    public void CreateNewIinitiativeIcon(CombatCharacter cchar, int index, bool fadeIn, bool moveOthers, bool flashing, bool first)
    {
        if (index < 0 || index > iniButtons.Count) index = iniButtons.Count;
        GameObject iconObj = Instantiate(Resources.Load<GameObject>(flashing ? "Combat/UI/Prefab/InitiativeIcon_FLASHING" : "Combat/UI/Prefab/InitiativeIcon"), initiativeHolder.transform.Find("Holder"));
        // The entry is the next action of its character after its icons before it; an icon at the
        // head is an action already counted in usedActions once the character took its turn.
        int action = cchar.usedActions + 1;
        for (int i = 0; i < index; i++)
            if (iniButtons[i].cchar == cchar && !(i == 0 && cchar.usedActions > 0)) action++;
        UIInitiativeButton button = new UIInitiativeButton(initiativeHolder, ++iniIconCount, iconObj, cchar, action, SelectIniCharacter, tooltip);
        button.iniIconElements = iconObj.GetComponent<InitiativeIconElementHolder>();
        iniButtons.Insert(index, button);
        iconObj.name = (index + 1).ToString();
        Game.UpdateSprite(button.icon, cchar.character.GetIcon(), !cchar.player, false);
        Game.UpdateSprite(button.back, cchar.player ? iniImages.playerBack : iniImages.enemyBack, false, false);
        bool head = index == 0 || first;
        iconObj.transform.localPosition = new Vector3(GetIniIconX(index), firstIniIconPosition.y, firstIniIconPosition.z);
        float scale = head ? initiative_BIG_IconScale : initiative_IconScale;
        if (fadeIn)
        {
            StartCoroutine(ModifySizeOverTime(iconObj, scale, standardIconActionTime));
            FadeInIniButton(button, head);
        }
        else
        {
            iconObj.transform.localScale = Vector3.one * scale;
            button.border.sprite = head ? iniImages.firstBorder : iniImages.normalBorder;
        }
        if (moveOthers) MoveIniButtonsToTheirPositions(false, heroCombat.lockturn, true, false, index);
    }

    /// <summary>
    /// Lets an icon taken out of iniButtons shrink away.
    /// </summary>
    public void DestroyIniicon(UIInitiativeButton button)
    {
        StartCoroutine(ModifyAimSizeOverTime(button.buttonHolder, 0f, standardIconActionTime));
        Destroy(button.buttonHolder, standardIconActionTime);
    }

    /// <summary>
    /// Removes the icons of the character beyond the entries it still has in the initiative list,
    /// the earliest first.
    /// </summary>
    public void RemoveCharacterInitiativeIcons(CombatCharacter cchar)
    {
        int entries = 0, icons = 0;
        foreach (CombatCharacter c in heroCombat.iniCharacters) if (c == cchar) entries++;
        foreach (UIInitiativeButton b in iniButtons) if (b.cchar == cchar) icons++;
        for (int i = 0; i < iniButtons.Count && icons > entries; i++)
        {
            if (iniButtons[i].cchar != cchar) continue;
            DestroyIniicon(iniButtons[i]);
            iniButtons.RemoveAt(i--);
            icons--;
        }
        MoveIniButtonsToTheirPositions(false, heroCombat.lockturn);
    }

    /// <summary>
    /// Brings the icons in line with the initiative list and refreshes how they look: the head
    /// border, the selected character's border, gray backs for characters that cannot act, the
    /// wounded, stunned and dead marks, the tooltips and the name of the one acting.
    /// </summary>
    public void UpdateInitiative()
    {
        bool changed = SyncIniButtons();
        for (int i = 0; i < iniButtons.Count; i++)
        {
            UIInitiativeButton button = iniButtons[i];
            CombatCharacter cchar = button.cchar;
            button.Update();
            button.border.sprite = i == 0 ? iniImages.firstBorder : cchar == heroCombat.uiSelectChar ? iniImages.selectBorder : iniImages.normalBorder;
            button.back.sprite = !cchar.IsActive() ? iniImages.grayBack : cchar.player ? iniImages.playerBack : iniImages.enemyBack;
            if (button.iniIconElements)
            {
                button.iniIconElements.woundedMarker.SetActive(cchar.IsWoundedInCombat());
                button.iniIconElements.stunnedMarker.SetActive(cchar.IsStunned());
                button.iniIconElements.deathCross.SetActive(!cchar.IsAlive());
            }
        }
        CombatCharacter acting = heroCombat.stepChar;
        currentCombatantIndicator.SetActive(acting != null);
        if (acting != null)
        {
            currentCombatantFriendly.SetActive(acting.player);
            currentCombatantHostile.SetActive(!acting.player);
            currentCombatantText.text = acting.GameName();
        }
        if (changed) MoveIniButtonsToTheirPositions(false, heroCombat.lockturn);
    }

    /// <summary>
    /// After the initiative list was sorted again: the icons take the new order and move there.
    /// </summary>
    public void UpdateInitiativeWithAnimation(bool nextTurn, bool lockturn, bool resize)
    {
        SyncIniButtons();
        MoveIniButtonsToTheirPositions(nextTurn, lockturn, resize);
        InvalidateUI();
    }

    /// <summary>
    /// Moves the icons and the action markers to their places, the head icon big. nextTurn first
    /// lets the icons of finished turns go; with lockturn the head icon stays as it is; resize
    /// scales the icons too; instant places them without moving; skipIndex is an icon animating
    /// itself into place.
    /// </summary>
    public void MoveIniButtonsToTheirPositions(bool nextTurn, bool lockturn, bool resize = true, bool instant = false, int skipIndex = -1)
    {
        if (nextTurn) SyncIniButtons();
        int marker = 0;
        for (int i = 0; i < iniButtons.Count; i++)
        {
            if (i > 0 && iniButtons[i].characterCurrentAction > iniButtons[i - 1].characterCurrentAction && marker < initiativeActionMarkers.Count)
            {
                initiativeActionMarkers[marker].SetActive(true);
                initiativeActionMarkers[marker].transform.localPosition = new Vector3(initiative_BIG_IconBound + (i - 1 + marker) * initiativeIconBound, firstIniIconPosition.y, firstIniIconPosition.z);
                marker++;
            }
            if (i == skipIndex || (lockturn && i == 0)) continue;
            GameObject go = iniButtons[i].buttonHolder;
            Vector3 aim = new Vector3(GetIniIconX(i), firstIniIconPosition.y, firstIniIconPosition.z);
            float scale = i == 0 ? initiative_BIG_IconScale : initiative_IconScale;
            if (instant)
            {
                go.transform.localPosition = aim;
                if (resize) go.transform.localScale = Vector3.one * scale;
            }
            else
            {
                StartCoroutine(MoveUIelementOverTime(go, aim, standardIconActionTime));
                if (resize) StartCoroutine(ModifyAimSizeOverTime(go, scale, standardIconActionTime));
            }
        }
        for (; marker < initiativeActionMarkers.Count; marker++) initiativeActionMarkers[marker].SetActive(false);
    }

    /// <summary>
    /// The head icon is at 0, the others one bound apart after the big one, each marker before an
    /// icon taking one more bound.
    /// </summary>
    float GetIniIconX(int index)
    {
        if (index == 0) return 0f;
        int markers = 0;
        for (int i = 1; i <= index && i < iniButtons.Count; i++)
            if (iniButtons[i].characterCurrentAction > iniButtons[i - 1].characterCurrentAction) markers++;
        return initiative_BIG_IconBound + (index - 1 + markers) * initiativeIconBound;
    }

    /// <summary>
    /// Reorders, drops and adds icons so that they follow the initiative list; true when any
    /// changed.
    /// </summary>
    bool SyncIniButtons()
    {
        List<CombatCharacter> queue = heroCombat.iniCharacters;
        bool changed = false;
        for (int i = 0; i < queue.Count; i++)
        {
            if (i < iniButtons.Count && iniButtons[i].cchar == queue[i]) continue;
            changed = true;
            int found = iniButtons.FindIndex(i, b => b.cchar == queue[i]);
            if (found < 0)
            {
                CreateNewIinitiativeIcon(queue[i], i, true, false, false, false);
                continue;
            }
            UIInitiativeButton button = iniButtons[found];
            iniButtons.RemoveAt(found);
            iniButtons.Insert(i, button);
        }
        while (iniButtons.Count > queue.Count)
        {
            DestroyIniicon(iniButtons[iniButtons.Count - 1]);
            iniButtons.RemoveAt(iniButtons.Count - 1);
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Grows the object from nothing to the size.
    /// </summary>
    public IEnumerator ModifySizeOverTime(GameObject go, float aimSize, float time)
    {
        if (go == null) yield break;
        go.transform.localScale = Vector3.zero;
        yield return ModifyAimSizeOverTime(go, aimSize, time);
    }

    /// <summary>
    /// Gives the icon its border (the head's or the normal one) and fades its images in.
    /// </summary>
    public void FadeInIniButton(UIInitiativeButton button, bool first)
    {
        button.border.sprite = first ? iniImages.firstBorder : iniImages.normalBorder;
        foreach (Image image in new Image[] { button.border, button.back, button.icon })
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0f);
            StartCoroutine(ModifyBarVisualOverTime(image.gameObject, 1f, standardIconActionTime));
        }
    }
}
