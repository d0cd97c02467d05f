using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using Random = UnityEngine.Random;

public partial class HeroCombat : MonoBehaviour
{
    /// <summary>
    /// Works out which positions a skill hits when aimed at target and stores them in
    /// selectedSkillTargets; outside simulation it also marks them on the board. Outside
    /// simulation, aiming at the same target twice acts as a confirm. A repeated non-click call
    /// returns true at once without recomputing. A repeated click recomputes and then returns true.
    /// In simulation it returns true after recomputing.
    /// </summary>
    bool SelectSkillTargetPositions(Skill skill, CombatPosition target, bool mouseClicked)
    {
        // Set only when a mouse click repeats the previous target; outside simulation it becomes
        // the return value.
        bool chainDoesNotAllowTargetOutsideFriend = false;
        List<CombatPosition> skillTargets;
        // The two ifs chain without braces, so the top/bottom check runs only for a real click
        // outside simulation, and only for TwoInOneRow or Square skills.
        if (!simulate && mouseClicked)
        if (skill.target == SkillTarget.TwoInOneRow || skill.target == SkillTarget.Square)
        {
            // Unity measures mouse y from the bottom of the screen, so a click above this fraction
            // of the height counts as the top half. Example: height 2646 and y 1300 gives 0.49,
            // which is top.
            bool clickOnTop = Input.mousePosition.y / Screen.height > 0.423f; // == 1120 / 2646
            // Clicking the same field in the other half clears lastSelectedTarget, so the click
            // re-aims the area instead of confirming it.
            if (lastSelectedTarget == target && clickOnTop != lastClickOnTop) lastSelectedTarget = null;
            lastClickOnTop = clickOnTop;
        }
        if (!simulate)
        {
            // Second consecutive call on the same field.
            if (lastSelectedTarget == target)
            {
                if (mouseClicked)
                    chainDoesNotAllowTargetOutsideFriend = true;
                // execute skill on pos
                else
                    return true;
            }
            // Remembered so that the next call on this field is treated as a confirm; the previous
            // highlight is cleared before the new one is drawn.
            lastSelectedTarget = target;
            ClearAllSelectPos();
        }
        skillTargets = new List<CombatPosition>();
        // Fills skillTargets by ref according to the skill's target shape around the chosen field.
        GetAvailableSkillTargets(skill.target, target, ref skillTargets, mouseClicked);
        // Cleared before refilling, so cells from a previous aim do not linger.
        selectedSkillTargets.Clear();
        // Cells the skill cannot be used on are flagged selectEmpty and left out of the hit list,
        // so they show only as a direction.
        foreach (CombatPosition pos in skillTargets)
        {
            // select empty direction if skill cannot target empty field
            if (!IsSkillEnabledForPosition(pos))
                pos.selectEmpty = true;
            else
                selectedSkillTargets.Add(pos);
        }
        // May add further positions to the list after the enabled-cell filter.
        ExtendSkillTargets(skill, ref selectedSkillTargets);
        if (!simulate)
        {
            // SelectPosition also marks every cell held by the same character, so a character
            // spanning several cells lights up as a whole.
            foreach (CombatPosition pos in selectedSkillTargets)
                SelectPosition(pos);
            // For LineForemost, a back-row cell whose front cell is also targeted is flagged
            // offTarget and unselected. Example: if both front and back of a line are in the list,
            // only the front stays selected.
            if (skill.target == SkillTarget.LineForemost)
                foreach (CombatPosition pos in selectedSkillTargets)
                    if (IsBackRow(pos) && selectedSkillTargets.Contains(GetFrontOf(pos)))
                    {
                        pos.offTarget = true;
                        pos.select = false;
                    }
            // Mirror case for LineFarthest: a front-row cell whose cell behind is also targeted is
            // dropped, keeping the farther one.
            if (skill.target == SkillTarget.LineFarthest)
                foreach (CombatPosition pos in selectedSkillTargets)
                    if (IsFrontRow(pos) && selectedSkillTargets.Contains(GetBehindOf(pos)))
                    {
                        pos.offTarget = true;
                        pos.select = false;
                    }
            if (skill.target == SkillTarget.LineFarthest || skill.target == SkillTarget.LineForemost)
            {
                // For both line shapes, every cell in fakeSkillTargets is shown as offTarget.
                foreach(CombatPosition pos in fakeSkillTargets)
                    pos.offTarget = true;
            }
            // For pull skills, and in the push branch below, a single-cell character with
            // Displacement immunity or that is not mobile gets its cell and the paired cell across
            // the rows flagged immovable. This is done for both the real targets and
            // fakeSkillTargets.
            if (skill.IsPull())
            {
                foreach (CombatPosition pos in selectedSkillTargets)
                    if (GetCharacterAtPosition(pos) != null &&
                        GetCharacterAtPosition(pos).character.layout == CharacterLayout.SinglePos)
                    if (GetCharacterAtPosition(pos).HasImmunity(EffectImmunityType.Displacement) || !GetCharacterAtPosition(pos).IsMobile())
                    {
                        // The paired cell is the one behind for a front-row cell and the one in
                        // front otherwise.
                        pos.immovable = true;
                        (IsFrontRow(pos) ? GetBehindOf(pos) : GetFrontOf(pos)).immovable = true;
                    }
                foreach (CombatPosition pos in fakeSkillTargets)
                    if (GetCharacterAtPosition(pos) != null &&
                        GetCharacterAtPosition(pos).character.layout == CharacterLayout.SinglePos)
                    if (GetCharacterAtPosition(pos).HasImmunity(EffectImmunityType.Displacement) || !GetCharacterAtPosition(pos).IsMobile())
                    {
                        pos.immovable = true;
                        (IsFrontRow(pos) ? GetBehindOf(pos) : GetFrontOf(pos)).immovable = true;
                    }
            }
            else if (skill.IsPush())
            {
                // Same immovable marking as the pull branch, applied to push skills.
                foreach (CombatPosition pos in selectedSkillTargets)
                    if (GetCharacterAtPosition(pos) != null &&
                        GetCharacterAtPosition(pos).character.layout == CharacterLayout.SinglePos)
                    if (GetCharacterAtPosition(pos).HasImmunity(EffectImmunityType.Displacement) || !GetCharacterAtPosition(pos).IsMobile())
                    {
                        pos.immovable = true;
                        (IsFrontRow(pos) ? GetBehindOf(pos) : GetFrontOf(pos)).immovable = true;
                    }
                foreach (CombatPosition pos in fakeSkillTargets)
                    if (GetCharacterAtPosition(pos) != null &&
                        GetCharacterAtPosition(pos).character.layout == CharacterLayout.SinglePos)
                    if (GetCharacterAtPosition(pos).HasImmunity(EffectImmunityType.Displacement) || !GetCharacterAtPosition(pos).IsMobile())
                    {
                        pos.immovable = true;
                        (IsFrontRow(pos) ? GetBehindOf(pos) : GetFrontOf(pos)).immovable = true;
                    }
            }
        }
        // Reflex effects are refreshed from the final target list in both simulated and visual
        // modes.
        UpdateReflexEffects(stepChar, skill, selectedSkillTargets);
        // Simulation callers always get true; otherwise true only for a confirming click.
        if (simulate) return true;
        else if (chainDoesNotAllowTargetOutsideFriend) return true;
        else return false;
    }
    /// <summary>
    /// Tells whether cpos should be highlighted together with the hovered cell while selectSkill is
    /// being aimed, based on the skill's target shape. Null cells and cells on different sides give
    /// false. So does a cell whose side equals the skill's IsEnemy() result. Shapes apply only at
    /// TurnStart with a skill selected.
    /// </summary>
    public bool IsAdditionalHoverPos(CombatPosition hovered, CombatPosition cpos)
    {
        if (hovered == null || cpos == null) return false;
        if (hovered.player != cpos.player) return false;
        if (selectSkill != null && selectSkill.IsEnemy() == cpos.player) return false;
        if (hovered != null && cpos != null && status == CombatStatus.TurnStart && selectSkill != null)
        {
            if (hovered.player != cpos.player)
                return false;
            switch (selectSkill.target)
            {
                // Single-target skills never add extra cells.
                case SkillTarget.Single:
                    break;
                // Both cells must be in the same row. A hovered top or bottom cell pairs with the
                // middle cell. A hovered middle cell pairs with the top or bottom cell depending
                // on which screen half the mouse is in.
                case SkillTarget.TwoInOneRow:
                    if (IsFrontRow(hovered) == IsFrontRow(cpos))
                    {
                        if (IsTopLine(hovered) && IsMidLine(cpos))
                            return true;
                        if (IsBottomLine(hovered) && IsMidLine(cpos))
                            return true;
                        if (IsMidLine(hovered) && IsTopLine(cpos) && Input.mousePosition.y / Screen.height > 0.423f)
                            return true; // == 1120 / 2646
                        if (IsMidLine(hovered) && IsBottomLine(cpos) && Input.mousePosition.y / Screen.height < 0.423f) // == 1120 / 2646
                            return true;
                    }
                    break;
                // No row check here, so the matching lines in both rows light up. Example:
                // hovering a top cell highlights the top and middle cells of front and back rows.
                case SkillTarget.Square:
                    if (IsTopLine(hovered))
                        if (IsTopLine(cpos) || IsMidLine(cpos))
                            return true;
                    if (IsBottomLine(hovered))
                        if (IsBottomLine(cpos) || IsMidLine(cpos))
                            return true;
                    if (IsMidLine(hovered) && IsMidLine(cpos))
                        return true;
                    if (IsMidLine(hovered) && IsTopLine(cpos) && Input.mousePosition.y / Screen.height > 0.423f)
                        return true; // == 1120 / 2646
                    if (IsMidLine(hovered) && IsBottomLine(cpos) && Input.mousePosition.y / Screen.height < 0.423f) // == 1120 / 2646
                        return true;
                    break;
                // Every cell in the same row as the hovered cell.
                case SkillTarget.RowAny:
                    return IsFrontRow(cpos) == IsFrontRow(hovered);
                // Only front-row cells, and only while the hovered cell is also front row; RowBack
                // below mirrors this for the back row.
                case SkillTarget.RowFront:
                    if (IsFrontRow(cpos)) return IsFrontRow(hovered);
                    else return false;
                case SkillTarget.RowBack:
                    if (IsBackRow(cpos)) return IsBackRow(hovered);
                    else return false;
                // All three line shapes highlight the whole line, meaning cells with the same line
                // index in either row.
                case SkillTarget.Line:
                case SkillTarget.LineFarthest:
                case SkillTarget.LineForemost:
                    return GetLineIndex(hovered) == GetLineIndex(cpos);
            }
        }
        // Reached for Single, for unmatched shape cases, or when the status or skill gate above
        // fails.
        return false;
    }
    /// <summary>
    /// Null returns deployment to choosing a character; any character moves it on to choosing a
    /// position.
    /// </summary>
    public void DeploySelectCharacter(Character character)
    {
        deploySelectChar = character;
        if (deploySelectChar == null)
        {
            deploymentStatus = DeploymentStatus.SelectCharacter;
            return;
        }
        else
        {
            deploymentStatus = DeploymentStatus.SelectPosition;
        }
    }
    /// <summary>
    /// Marks cpos and every other cell occupied by the same character as selected. With
    /// alsoCharacter, the occupant becomes the selected character, which is null for an empty cell.
    /// For an empty cell, only cpos itself is marked.
    /// </summary>
    public void SelectPosition(CombatPosition cpos, bool alsoCharacter = true)
    {
        cpos.select = true;
        if (alsoCharacter)
            SetSelectChar(GetCharacterAtPosition(cpos));
        CombatCharacter cchar = GetCharacterAtPosition(cpos);
        if (cchar == null) return;
        foreach (CombatPosition pos in allPos)
        {
            if (GetCharacterAtPosition(pos) == cchar)
                pos.select = true;
        }
    }
    /// <summary>
    /// Same spreading rule as SelectPosition, applied to the avail flag, so every cell of a
    /// multi-cell character shows as available.
    /// </summary>
    void SetAvailPosition(CombatPosition cpos)
    {
        cpos.avail = true;
        CombatCharacter cchar = GetCharacterAtPosition(cpos);
        if (cchar == null) return;
        foreach (CombatPosition pos in allPos)
        {
            if (GetCharacterAtPosition(pos) == cchar)
                pos.avail = true;
        }
    }
    /// <summary>
    /// Checks whether character may be deployed at target. With initial false outside test mode,
    /// the character must match the target's side and be neither deployed nor initial. A
    /// single-cell character needs an empty cell. A larger layout may not start in the back row,
    /// and every layout index must be at most 6 and empty on the target's side. Example: a layout
    /// reaching index 7 is rejected.
    /// </summary>
    public bool IsDeployPositionAvailable(CombatPosition target, Character character, bool initial = true)
    {
        if (target == null || character == null) return false;
        bool isSelecting = false;
        // Membership in the caravan counts as being on the player's side even when IsPlayer() is
        // false.
        foreach (GameCharacter gchar in game.caravan.GetCharacters())
            if (gchar.character == character)
            {
                isSelecting = true;
                break;
            }
        bool characterIsPlayer = character.IsPlayer() || isSelecting;
        if (!initial && target.player != characterIsPlayer && !Game.IsTest())
        {
            return false;
        }
        if (!initial && !Game.IsTest())
        {
            if (IsCharacterDeployed(character))
                return false;
            if (CharacterIsInitial(character))
                return false;
        }
        if (character.layout == CharacterLayout.SinglePos)
        {
            if (GetCharacterAtPosition(target) != null)
            {
                return false;
            }
        }
        else
        {
            if (IsBackRow(target)) return false;
            List<int> layout = GetDeployCharacterLayoutPositions(character, target);
            foreach (int pos in layout)
            {
                // check board constraints
                if (pos > 6) return false;
                // check positions emptiness
                if (GetCharacterAtPosition(pos, target.player) != null) return false;
            }
        }
        return true;
    }
    /// <summary>
    /// During player deployment input is always awaited; otherwise it depends on whether the
    /// current step character is player-controlled.
    /// </summary>
    public bool IsNeedPlayerInput()
    {
        if (status == CombatStatus.PlayerDeployment)
            return true;
        return IsPlayerControlCharacter(stepChar);
    }
    /// <summary>
    /// Builds a candidate list from the step character's skills, keeping those that are available
    /// and enabled. Mediate skills are kept only when a forced skill is given. If nothing remains,
    /// the character is flagged AIstucked and the turn moves to BeforeTurnEnd. Otherwise the forced
    /// skill is used if it passed the filter, else a random candidate is taken. Either way a fresh
    /// target selection is then requested.
    /// </summary>
    void AutoFightSelectSkill(bool excludeMove = true, Skill forceSkill = null)
    {
        List<Skill> selects = new List<Skill>();
        bool forceSkillUsable = false;
        List<Skill> skills = stepChar.gchar.GetSkillsForCChar();
        if (!excludeMove)
            skills.Add(Skill.GetMove());
        // A forced movement skill is appended so it can be matched even if the character's list
        // lacks it; when excludeMove is true the loop still skips it.
        if (forceSkill != null && forceSkill.group == SkillGroup.Movement)
            skills.Add(forceSkill);
        foreach (Skill skill in skills)
        {
            if (excludeMove && skill.group == SkillGroup.Movement) continue;
            if (IsSkillAvailable(stepChar, skill, false) && IsSkillEnabled(stepChar, skill))
            {
                // select skill id
                if (forceSkill == null && skill.mediate) continue;
                // Matched by reference against the forced skill.
                if (forceSkill == skill) forceSkillUsable = true;
                selects.Add(skill);
            }
        }
        if (selects.Count == 0)
        {
            stepChar.AIstucked = true;
            status = CombatStatus.BeforeTurnEnd;
            return;
        }
        // Cleared so a character stuck on an earlier turn can act again.
        stepChar.AIstucked = false;
        if (forceSkillUsable)
            SelectSkill(forceSkill);
        else
        {
            // Random fallback when no forced skill was given or it did not pass the filter.
            Skill randomSkill = selects[Game.GetRandom(0, selects.Count)];
            SelectSkill(randomSkill);
            if (!simulate && Game.build.IsDebug() && forceSkill != null)
                Debug.LogWarning("forceSkill " + forceSkill.GetName() + " not available. Selected "+ randomSkill.GetName() + " randomly instead.");
        }
        // Tells AutoFightSelectTarget to pick a new target; the previous random target is dropped.
        autofight.AIneedTargetSelect = true;
        autofight.AIrandomTarget = null;
    }

    /// <summary>
    /// Refreshes the skill's available positions and collects enabled cells. When a target is
    /// needed, it skips the turn if there are no cells or if a forced target is not among them.
    /// Otherwise it uses the forced target or a random cell and computes the hit list. In
    /// simulation the skill is applied immediately. Outside simulation, PrepareDefendsForSkill
    /// decides whether the skill starts.
    /// </summary>
    void AutoFightSelectTarget(Skill selectedSkill = null, CombatPosition forceTarget = null, bool swapWithTarget = false, SimResult simResult = null)
    {
        // Resetting nextUpdate to now lets UpdateAutoFight's time gate pass on its next call.
        if (!simulate) autofight.nextUpdate = Game.GetTime();
        if (selectedSkill == null) selectedSkill = selectSkill;
        UpdateAvailablePositionsForSkill(selectedSkill, simResult);

        if (forceTarget != null && swapWithTarget)
        {
            // The swap flag is set on the forced cell before the availability scan.
            forceTarget.swap = true;
        }
        List<CombatPosition> available = new List<CombatPosition>();
        // Records whether the forced target is among the enabled cells.
        bool finded = false;
        foreach (CombatPosition pos in allPos)
        {
            if (IsSkillEnabledForPosition(pos))
            {
                // find force target
                if (forceTarget == pos) finded = true;
                available.Add(pos);
            }
        }
        if (autofight.AIneedTargetSelect && available.Count == 0)
        {
            // skipskill
            ResetSkill(false);
            status = CombatStatus.BeforeTurnEnd;
            return;
        }
        if (autofight.AIneedTargetSelect)
        {
            // A forced target that is not enabled ends the turn rather than falling back, so the
            // random pick below runs only when no forced target was given.
            if (forceTarget != null && !finded)
            {
                ResetSkill(false);
                status = CombatStatus.BeforeTurnEnd;
                if (!simulate)
                    Debug.LogWarning(stepChar.GetName() + " cannot use " + selectedSkill.GetName() + " on forced target: " + GetPositionName(forceTarget) + " " + (forceTarget.player ? "(player side)" : "(enemy side)"));
                return;
            }
            if (finded)
                autofight.AIrandomTarget = forceTarget;
            else
            {
                autofight.AIrandomTarget = available[Game.GetRandom(0, available.Count)];
                if (!simulate && Game.build.IsDebug() && forceTarget != null)
                    Debug.LogWarning("forceTarget not available, selecting random target=" + autofight.AIrandomTarget.GetSide() + " " + GetPositionName(autofight.AIrandomTarget) + " for " + selectedSkill.GetName() + " when simresult=" + (simResult != null));
            }
            CombatVerboseLog(GetPositionName(autofight.AIrandomTarget) + " field selected to execute " + selectSkill.GetName());
            // Called with mouseClicked false. Outside simulation, if this field is already
            // lastSelectedTarget the call returns early and selectedSkillTargets stay as they
            // were.
            SelectSkillTargetPositions(selectSkill, autofight.AIrandomTarget, false);
            autofight.AIneedTargetSelect = false;
            if (!simulate)
            {
                // Redraws the highlight from the final hit list.
                ClearAllSelectPos();
                foreach (CombatPosition pos in selectedSkillTargets)
                {
                    SelectPosition(pos);
                }
            }
        }
        if (simulate)
        {
            // The skill is applied at least once and again with the same targets while
            // DoRecursiveSkill reports another repetition.
            do
            {
                PrepareDefendsForSkill(stepChar, selectSkill, selectedSkillTargets);
                UseSkill(stepChar, selectSkill, selectedSkillTargets);
            }
            while (DoRecursiveSkill(stepChar));
            // If status moved past SkillUsage the turn has advanced; otherwise the skill continues
            // and needs a new target on the next update.
            if (status != CombatStatus.SkillUsage)
            {
                return;
            }
            selectedSkillTargets.Clear();
            autofight.AIneedTargetSelect = true;
            return;
        }
        // Outside simulation the skill starts only when defence preparation succeeds.
        if (PrepareDefendsForSkill(stepChar, selectSkill, selectedSkillTargets))
            status = CombatStatus.SkillStart;
    }
    /// <summary>
    /// Returns the empty list unchanged when there is nowhere to move, otherwise a one-element list
    /// with a random reachable cell.
    /// </summary>
    List<CombatPosition> GetRandomMoveTarget(CombatCharacter cchar, Skill skill)
    {
        var list = GetAvailableExtraMovePosition(cchar, skill);
        if (list.Count == 0) return list;
        var pos = list[Game.GetRandom(0, list.Count)];
        List<CombatPosition> selectedSkillTargets = new List<CombatPosition>();
        selectedSkillTargets.Add(pos);
        return selectedSkillTargets;
    }
    /// <summary>
    /// Lists cells reachable by an extra move from the character's current cell, or none if it is
    /// immobile. For skills whose extra move comes first (Pre), only cells from which the skill's
    /// second phase has at least one target are kept.
    /// </summary>
    List<CombatPosition> GetAvailableExtraMovePosition(CombatCharacter cchar, Skill skill)
    {
        List<CombatPosition> result = new List<CombatPosition>();
        List<CombatPosition> tempResult = new List<CombatPosition>();
        if (!cchar.IsMobile()) return result;
        CombatPosition currentPos = GetCharacterPosition(cchar);
            foreach (CombatPosition cpos in allPos)
            {
                if (TestAvailableExtraMovePosition(currentPos, skill, cpos))
                    result.Add(cpos);
            }
            if (skill.extraType == SkillExtraType.Pre)
            {
                foreach (var pos in result)
                {
                    if (GetAvailableTargetsFromPositionSkillPhase2(cchar, pos, skill) > 0) tempResult.Add(pos);
                }
                result = tempResult;
            }
        return result;
    }
    /// <summary>
    /// Picks one occupied target from cpos. A single candidate is returned directly. Otherwise
    /// candidates are tried in tiers: wounded, then hurt, then vitality below 1. The first cell of
    /// the first non-empty tier is taken, not a random one. Example: a full-health A and B at
    /// vitality 0.5 gives B.
    /// </summary>
    List<CombatPosition> GetRandomTarget(Skill skill, List<CombatPosition> cpos, bool friendly, CombatPosition charPos)
    {
        List<CombatPosition> available = GetAvailableRandomTargets(skill, cpos, friendly, charPos);
        List<CombatPosition> result = new List<CombatPosition>();
        CombatPosition randomTarget = null;
        if (available.Count != 0)
        {
            if (available.Count == 1)
            {
                // The returned list is the same list object as available.
                result = available;
                randomTarget = result[0];
            }
            else
            {
                // prefer wounded, then hurt, then not fully healthy characters
                List<CombatPosition> preferred = new List<CombatPosition>();
                foreach (CombatPosition pos in available)
                    if (GetCharacterAtPosition(pos) != null && GetCharacterAtPosition(pos).IsWoundedInCombat())
                        preferred.Add(pos);
                if (preferred.Count == 0)
                {
                    foreach (CombatPosition pos in available)
                        if (GetCharacterAtPosition(pos) != null && GetCharacterAtPosition(pos).IsHurtInCombat())
                            preferred.Add(pos);
                }
                if (preferred.Count == 0)
                {
                    foreach (CombatPosition pos in available)
                        if (GetCharacterAtPosition(pos) != null && GetCharacterAtPosition(pos).GetVitalityRate() < 1f)
                            preferred.Add(pos);
                }
                // Random choice is used only when no candidate is damaged at all.
                if (preferred.Count > 0)
                    randomTarget = preferred[0];
                else
                    randomTarget = available[Game.GetRandom(0, available.Count)];
                result.Add(randomTarget);
            }
        }
        return result;
    }
    /// <summary>
    /// Keeps occupied cells from cpos; when friendly is set they must also be on charPos's side,
    /// and charPos is only read in that case.
    /// </summary>
    List<CombatPosition> GetAvailableRandomTargets(Skill skill, List<CombatPosition> cpos, bool friendly, CombatPosition charPos)
    {
        List<CombatPosition> result = new List<CombatPosition>();
        foreach (CombatPosition pos in cpos)
            if (!friendly || charPos.player == pos.player)
                if (GetCharacterAtPosition(pos) != null)
                    result.Add(pos);
        return result;
    }
    /// <summary>
    /// Test-mode delay controls: right arrow lowers the delay by 100, left raises it by 100, keypad
    /// plus sets 0 and keypad minus sets 100. Only one key is handled per frame.
    /// </summary>
    void AutoFightChangeDelay()
    {
        if (Input.GetKeyDown("right"))
        {
            autofight.delay -= 100;
        }
        else if (Input.GetKeyDown("left"))
        {
            autofight.delay += 100;
        }
        else if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            autofight.delay.v = 0;
        }
        else if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            autofight.delay.v = 100;
        }
    }
    /// <summary>
    /// All three state queries return false when no simulation result exists.
    /// </summary>
    public bool IsSimulateProcessing()
    {
        if (simResult != null)
            return simResult.phase == SimPhase.Processing;
        return false;
    }
    /// <summary>
    /// True only once the simulation has finished and reported success.
    /// </summary>
    public bool IsSimulateSuccess()
    {
        if (simResult != null)
            if (simResult.phase == SimPhase.Finished)
                return simResult.success;
        return false;
    }
    public bool IsSimulateFinished()
    {
        if (simResult != null)
            return simResult.phase == SimPhase.Finished;
        return false;
    }
    /// <summary>
    /// Per-update AI driver. It leaves early when paused, when combat ended, when there is no step
    /// character, when player input is needed, or before nextUpdate. Otherwise it obtains a
    /// simulation result once per turn and turns a successful result into skill and target
    /// selection.
    /// </summary>
    void UpdateAutoFight()
    {
        // Test-only key cycling the fight mode: BothPlayer, then AI, then BothAI, then back to
        // BothPlayer.
        if (GetKeyDown(KeyType.CombatFightModeTest) && Game.IsTest())
        {
            switch (autofight.fight)
            {
                case FightMode.BothPlayer: autofight.fight = FightMode.AI; break;
                case FightMode.AI: autofight.fight = FightMode.BothAI; break;
                case FightMode.BothAI: autofight.fight = FightMode.BothPlayer; break;
            }
        }

        if (pauseAI) return;
        if (status == CombatStatus.CombatEnd) return;
        if (stepChar == null) return;
        if (IsNeedPlayerInput()) return;

        if (Game.IsTest()) AutoFightChangeDelay();

        if (Game.GetTime() < autofight.nextUpdate) return;
        // Starts result gathering only when no result is in progress or finished, so a turn
        // launches one simulation.
        if (selectSkill == null && status == CombatStatus.TurnStart && !IsSimulateProcessing() && !IsSimulateFinished())
        {
            // In round one of the first tutorial combat, the listed characters get a fixed skill
            // and a target found from a fixed character, with no simulation.
            if (tutorialCombat1 && roundcount == 1 &&
                (stepChar.character.GetUID() == "recfSBrZsFHDEJdnL" || stepChar.character.GetUID() == "rec7I2MGx4UEhOmzX" || stepChar.character.GetUID() == "recCJxEIxlZB0BuGL" || stepChar.character.GetUID() == "recP5Wmf9F8z3Jbv3"))
            {
                simResult = new SimResult(SimPhase.None);
                simResult.selectedSkill = Skill.FindByUID("recTHoZhel2MfrL4K");
                simResult.selectedTarget = GetCombatPosition(FindCombatCharacter(Character.FindByUID("recjJ0jIPl4e6aI81")));
                simResult.success = true;
                EndSimulateAI();
            }
            else if (tutorialCombat2 && roundcount == 1 && stepChar.character.GetUID() == "recsCECmuCAdeKTca")
            {
                // Same shortcut for the second tutorial combat, with the target taken from a fixed
                // named position.
                simResult = new SimResult(SimPhase.None);
                simResult.selectedSkill = Skill.FindByUID("rec0bGbpAX68yuYDO");
                simResult.selectedTarget = GetCombatPosition("MidFront", true);
                simResult.success = true;
                EndSimulateAI();
            }
            else
                StartCoroutine(SimulateCombat(stepChar, EndSimulateAI));
        }
        // Checked on every update while the result stays successful; the selectSkill and status
        // checks below keep it from reselecting.
        if (IsSimulateSuccess())
        {
            RecursiveSkill recursiveSkill = simResult.recursiveSkill;
            Skill skill = null;
            CombatPosition target = null;
            // A recursive skill with count 0 provides its first skill and first target.
            if (recursiveSkill != null && recursiveSkill.count == 0)
            {
                skill = recursiveSkill.skill1;
                target = recursiveSkill.skill1targets[0];
            }
            else if (skill == null || target == null)
            {
                // When the step character is under an active control skill and not
                // player-controlled, it is forced to move to the simulated extra-move cell. An
                // occupied destination is swapped with. Any failed check stops the control skill.
                if (stepChar == controlSkill.target && controlSkill.active && !IsPlayerControlCharacter(controlSkill.target))
                {
                    skill = Skill.GetMove();
                    target = simResult.extraMovePos != null ? simResult.extraMovePos : null;
                    if (GetCharacterAtPosition(target) != null) target.swap = true;
                    // force move command
                    if (skill == null || target == null)
                        StopControlSkill();
                    else if (stepChar != controlSkill.target)
                        StopControlSkill();
                    else if (IsSkillEnabled(controlSkill.target, skill))
                    {
                        selectSkill = skill;
                        selectedSkillTargets.Clear();
                        selectedSkillTargets.Add(target);
                        // The skill starts only if the assignments above took effect.
                        if (selectSkill == skill && selectedSkillTargets.Count > 0 && selectedSkillTargets[0] == target)
                            status = CombatStatus.SkillStart;
                        else
                            StopControlSkill();
                    }
                    else StopControlSkill();
                }
            }
            // select skill
            if (!selectSkill && status == CombatStatus.TurnStart)
            {
                // Falls back to the simulated skill; excludeMove is false here so movement skills
                // may be chosen.
                if (!skill) skill = simResult.selectedSkill;
                AutoFightSelectSkill(false, skill);
            }
            // select target
            if (selectSkill)
                if (status == CombatStatus.TurnStart || status == CombatStatus.SkillUsage)
                {
                    // Falls back to the simulated target; the swap flag comes from the simulation
                    // result.
                    if (target == null)
                        target = simResult.selectedTarget;
                    // force target
                    AutoFightSelectTarget(selectSkill, target, simResult.swapWithTarget, simResult);
                }
            // On non-player turns the skill name is shown, with changeSkillName set when any
            // target holds a cover character.
            if (selectSkill && !IsPlayerTurn())
            {
                bool changeSkillName = false;
                foreach (CombatPosition pos in selectedSkillTargets)
                {
                    CombatCharacter cc = GetCharacterAtPosition(pos);
                    if (cc != null && IsCoverCharacter(cc, false))
                        changeSkillName = true;
                }
                combatUI.ShowSkillName(selectSkill.GameName(), changeSkillName);
            }
        }
    }
    /// <summary>
    /// Marks the simulation finished; a result missing its skill or target skips the turn, and the
    /// success value is left as set.
    /// </summary>
    private void EndSimulateAI()
    {
        simResult.phase = SimPhase.Finished;
        if (simResult.selectedSkill == null || simResult.selectedTarget == null)
            SkipTurn();
    }
    /// <summary>
    /// Returns simulated characters whose uid has no match among the real characters, that is, ones
    /// that exist only in the simulation. Each sim character is compared against every real one.
    /// </summary>
    List<CombatCharacter> GetSummonedCharacters()
    {
        List<CombatCharacter> result = new List<CombatCharacter>();
        foreach (CombatCharacter schar in simCombat.characters)
        {
            bool found = false;
            foreach (CombatCharacter cchar in characters)
                if (schar.uid == cchar.uid)
                    found = true;
            if (!found)
                result.Add(schar);
        }
        return result;
    }
    /// <summary>
    /// Finds the sim copy by uid; returns null when the simulation has no characters or no match.
    /// </summary>
    CombatCharacter GetSimCharacter(CombatCharacter cchar)
    {
        if (simCombat != null && simCombat.characters != null && simCombat.characters.Count > 0)
            foreach (CombatCharacter c in simCombat.characters)
                if (c.uid == cchar.uid)
                    return c;
        return null;
    }
    /// <summary>
    /// Positions are matched by their full position name, not by reference.
    /// </summary>
    CombatPosition GetSimPosition(CombatPosition cpos)
    {
        foreach (CombatPosition p in simCombat.allPos)
            if (p.GetFullPosition() == cpos.GetFullPosition())
                return p;
        return null;
    }
    /// <summary>
    /// Reverse of GetSimCharacter over the real character list.
    /// </summary>
    CombatCharacter GetRealCharacter(CombatCharacter schar)
    {
        foreach (CombatCharacter c in characters)
            if (c.uid == schar.uid)
                return c;
        return null;
    }
    CombatPosition GetRealPosition(CombatPosition spos)
    {
        foreach (CombatPosition p in allPos)
            if (p.GetFullPosition() == spos.GetFullPosition())
                return p;
        return null;
    }
    /// <summary>
    /// Builds a simulated copy bound to simCombat with the same uid. gchar is copied through
    /// CopyThis, and modifiers and active and reflex effects are rebuilt as new objects so
    /// simulated changes to them stay out of the real lists. Other fields, including position,
    /// tauntedBy and lastSkillUsed, are assigned directly, not mapped to sim objects.
    /// </summary>
    CombatCharacter CopyCharacter(CombatCharacter cchar)
    {
        CombatCharacter ncchar = new CombatCharacter();
        ncchar.heroCombat = simCombat;
        ncchar.simulated = true;
        ncchar.uid = cchar.uid;
        ncchar.position = cchar.position; // non copy position works better
        ncchar.player = cchar.player;
        ncchar.character = cchar.character;
        ncchar.gchar = cchar.gchar.CopyThis();
        ncchar.inirandom = cchar.inirandom;
        ncchar.waitForTurn = cchar.waitForTurn; // needed for controlled AI
        ncchar.prepare = cchar.prepare;
        ncchar.downed = cchar.downed;
        ncchar.stunned = cchar.stunned;
        ncchar.withDrawn = cchar.withDrawn;
        ncchar.immobilized = cchar.immobilized;
        ncchar.dead = cchar.dead;
        ncchar.killFlag = cchar.killFlag;
        ncchar.downFlag = cchar.downFlag;
        ncchar.wasDowned = cchar.wasDowned;
        ncchar.tauntedBy = cchar.tauntedBy;
        ncchar.marked = cchar.marked;
        ncchar.vitality = cchar.vitality;
        ncchar.armor = cchar.armor;
        ncchar.evade = cchar.evade;
        ncchar.block = cchar.block;
        ncchar.initiative = cchar.initiative;
        ncchar.actions = cchar.actions; // needed for controlled AI, crashes AI otherwise
        ncchar.usedActions = cchar.usedActions;
        ncchar.accuracy = cchar.accuracy;
        ncchar.power = cchar.power;
        ncchar.fireresist = cchar.fireresist;
        ncchar.electricresist = cchar.electricresist;
        ncchar.mindresist = cchar.mindresist;
        ncchar.coldresist = cchar.coldresist;
        ncchar.magicresist = cchar.magicresist;
        ncchar.impedresist = cchar.impedresist;
        ncchar.bleedresist = cchar.bleedresist;
        ncchar.poisonresist = cchar.poisonresist;
        ncchar.modStats = new List<ModStat>();
        foreach (ModStat ms in cchar.modStats)
            ncchar.modStats.Add(new ModStat(ms));
        ncchar.defend = cchar.defend;
        foreach (ActiveEffect ae in cchar.activeEffects)
            ncchar.activeEffects.Add(new ActiveEffect(ae.skill, ae.effect, ae.remainTurns, ae.remainDelay));
        foreach (ActiveEffect ae in cchar.activeReflexEffects)
            ncchar.activeReflexEffects.Add(new ActiveEffect(ae.skill, ae.effect, ae.remainTurns, ae.remainDelay));
        ncchar.lastSkillUsed = cchar.lastSkillUsed;
        return ncchar;
    }
    /// <summary>
    /// New position with the same position and side, no first constructor argument, and effects
    /// rebuilt as new objects.
    /// </summary>
    CombatPosition CopyPosition(CombatPosition cpos)
    {
        CombatPosition copy = new CombatPosition(null, cpos.position, cpos.player);
        foreach (ActiveEffect e in cpos.activeEffects)
            copy.activeEffects.Add(new ActiveEffect(e.skill, e.effect, e.remainTurns, e.remainDelay));
        return copy;
    }
    /// <summary>
    /// Rebuilds simCombat from the current state: status and round, living characters, and every
    /// position sorted into player and enemy lists. Initiative order follows iniCharacters without
    /// dead or obstacle entries. Characters must be copied first, because GetSimCharacter looks up
    /// the copies when filling iniCharacters and the step character.
    /// </summary>
    void InitSimCombat()
    {
        simCombat.ClearLists();
        simCombat.status = this.status;
        simCombat.roundcount = roundcount;
        foreach (CombatCharacter copyChara in characters)
            if (!copyChara.IsDead()) // doesnt ignores summoned (# 1114)
                simCombat.characters.Add(CopyCharacter(copyChara));
        foreach (CombatPosition copyPos in allPos)
        {
            CombatPosition copy = CopyPosition(copyPos);
            simCombat.allPos.Add(copy);
            if (copyPos.player)
                simCombat.playerPos.Add(copy);
            else
                simCombat.enemyPos.Add(copy);
        }
        foreach (CombatCharacter copyChara in iniCharacters) // correct list order not simulated
            if (!copyChara.IsDead() && !copyChara.IsObstacle())
                simCombat.iniCharacters.Add(GetSimCharacter(copyChara));
        simCombat.SetStepChar(GetSimCharacter(stepChar));
        // The simulated side is the step character's side; SimulateAttack stops once the turn
        // passes to the other side.
        simCombat.isPlayerSimulate = simCombat.stepChar.player;
    }
    /// <summary>
    /// Runs on simCombat and plays one turn from firstChar. The loop stops on BeforeTurnEnd, on a
    /// side change, on a new round, on combat end, or at the iteration cap. Reaching BeforeTurnEnd
    /// with a skill selected records one SimStep, using the recursive skill's first skill and
    /// target when present.
    /// </summary>
    void SimulateAttack(SimStatus simstat)
    {
        if (!simulate) return;
        status = CombatStatus.TurnStart;
        SetStepChar(simstat.firstChar);
        ResetSkill(false);
        needNextRound = false;
        // Starts at 1, so at most MAX_LAYERS_PER_ANIM - 1 updates run before the cap.
        int debugCount = 1; // in case of infinite loop
        while (debugCount < MAX_LAYERS_PER_ANIM)
        {
            SimulateUpdate(ref simstat);
            if (status == CombatStatus.BeforeTurnEnd)
            {
                Skill skillUsed = null;
                CombatPosition posUsedOn = null;
                if (selectSkill != null)
                {
                    skillUsed = stepChar.recursiveSkill == null ? selectSkill : stepChar.recursiveSkill.skill1;
                    posUsedOn = stepChar.recursiveSkill == null ? autofight.AIrandomTarget : stepChar.recursiveSkill.skill1targets[0];
                }
                SimStep simStep = selectSkill != null ? simStep = new SimStep(stepChar, skillUsed, posUsedOn, extraMovePos, chainPhase, stepChar.recursiveSkill) : null;
                if (simStep == null) // skip
                {
                    break;
                }
                simstat.steps.Add(simStep);
                stepChar.recursiveSkill = null;
                break;
            }
            else if (stepChar == null || stepChar.player != isPlayerSimulate || needNextRound || status == CombatStatus.CombatEnd)
            {
                break;
            }
            debugCount++;
        }
        ExecutePostActions();
        // True only if the loop ended by the cap instead of a break.
        if (debugCount == MAX_LAYERS_PER_ANIM)
            Debug.LogError("Simulate update overflow");
    }
    /// <summary>
    /// Selects a skill without movement skills, then a target. A taunted character must hit its
    /// taunter if the skill can reach it, else the character in front of the taunter, else any
    /// target. Taunt is ignored for movement skills, for Pre skills in chain phase 1 and for Post
    /// skills in chain phase 2.
    /// </summary>
    void SimulateUpdate(ref SimStatus simstat)
    {
        if (!selectSkill && status == CombatStatus.TurnStart)
        {
            AutoFightSelectSkill();
        }
        if (selectSkill)
            if (status == CombatStatus.TurnStart || status == CombatStatus.SkillUsage)
            {
                if (stepChar.tauntedBy != null && selectSkill.group != SkillGroup.Movement &&
                    (chainPhase != 1 || selectSkill.extraType != SkillExtraType.Pre) && (chainPhase != 2 || selectSkill.extraType != SkillExtraType.Post))
                {
                    if (GetAvailablePositionsForSkill(stepChar, selectSkill).Contains(GetCharacterPosition(stepChar.tauntedBy)))
                    {
                        AutoFightSelectTarget(null, GetCharacterPosition(stepChar.tauntedBy));
                    }
                    else if (GetCharacterFrontOf(stepChar.tauntedBy) != null && GetAvailablePositionsForSkill(stepChar, selectSkill).Contains(GetCharacterPosition(GetCharacterFrontOf(stepChar.tauntedBy))))
                    {
                        AutoFightSelectTarget(null, GetCharacterPosition(GetCharacterFrontOf(stepChar.tauntedBy)));
                    }
                    else
                    {
                        AutoFightSelectTarget();
                    }
                }
                else
                {
                    AutoFightSelectTarget();
                }
            }
    }
    /// <summary>
    /// True for every index that is a multiple of IterationPerFrame, including 0; for example, with
    /// 10 it is true at 0, 10 and 20.
    /// </summary>
    bool BreakSimAttack(int idx)
    {
        return idx % AiTweak.IterationPerFrame == 0;
    }
    /// <summary>
    /// Rebuilds the simulation and maps the first character and target into it. It can move
    /// charMoveToTarget onto the target first. A swap moves both characters and runs no attack;
    /// otherwise one attack is played. The outcome is evaluated and stored in sima.
    /// </summary>
    void AttackIteration(SimAttack sima, int idx)
    {
        SimStatus simstat = new SimStatus(idx);
        InitSimCombat();
        simstat.firstChar = GetSimCharacter(sima.firstChar);
        simstat.targetPos = sima.targetPos != null ? GetSimPosition(sima.targetPos) : null;
        if (sima.charMoveToTarget != null)
            GetSimCharacter(sima.charMoveToTarget).MoveTo(simstat.targetPos);
        if (sima.swapWithTarget)
        {
            // Both lookups use the real board before mapping into the simulation, so the pre-move
            // positions are used.
            CombatPosition formerPos = GetSimPosition(GetCharacterPosition(sima.firstChar));
            CombatCharacter targetChar = GetCharacterAtPosition(sima.targetPos);
            GetSimCharacter(sima.firstChar).MoveTo(simstat.targetPos);
            GetSimCharacter(targetChar).MoveTo(formerPos);
        }
        else
            simCombat.SimulateAttack(simstat);
        EvaluateAttack(simstat);
        sima.AddSimStatus(simstat);
    }
    /// <summary>
    /// Logs each step numbered from 1; a null step is logged as an unusable skill, and target names
    /// are looked up on this instance's board.
    /// </summary>
    void ShowSteps(SimStatus simstat)
    {
        int i = 0;
        foreach (SimStep ss in simstat.steps)
        {
            i++;
            if (ss == null) Debug.LogWarning(i + ", cannot use skill");
            else
            {
                CombatCharacter targetOfSkill = GetCharacterAtPosition(ss.cpos);
                string targetOfSkillText = targetOfSkill != null ? "(" + targetOfSkill.GetName() + ")" : "";
                Debug.LogWarning(i + "   " + ss.cchar.GetName() + " uses " + ss.skill.GetName() + " on field " + GetPositionName(ss.cpos) + " " + targetOfSkillText);
            }
        }
    }
    /// <summary>
    /// Ignores onlyIfCover and returns whatever FindRangedPosition finds.
    /// </summary>
    CombatPosition FindCoverPosition(CombatCharacter cchar, bool onlyIfCover) => FindRangedPosition(cchar);
}
