/*
 * Chooses combat targets and pre-computes how an attack will resolve against them. The "next
 * target" cyclers and hover selection all end in ClickOnPosition, which fills
 * selectedSkillTargets, while GetAvailableSkillTargets expands one position into a skill's area
 * shape. StartSkill then runs PrepareDefendsForSkill, which makes randomized accuracy, block,
 * evade and resist tests for each target and stores the results on the positions and characters.
 * From that result StartSkill moves the combat status to SkillStart or EvadeSelection. The leader
 * actions (aid, empower, inspire, prepare) use a two-step select-then-confirm flow held in
 * lastSelectedRFChar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class HeroCombat : MonoBehaviour {
    /// <summary>
    /// Moves the selection to the next valid target after the current one, or hands off to
    /// SelectFirstAvailableTarget when nothing is selected yet.
    /// </summary>
    private void SelectNextTarget() {
        if (selectedSkillTargets.Count == 0) {
            SelectFirstAvailableTarget();
        } else {
            // The side to cycle on is taken from the first selected position, so cycling never
            // crosses to the other side.
            bool player = selectedSkillTargets[0].player;
            // TwoInOneRow selections are a cell plus the cell GetBelowOf returns, so cycling steps
            // over the four pair start indices 0..3 instead of single cells.
            if (!IsPrePostMoveActive && selectSkill.target == SkillTarget.TwoInOneRow) {
                // Becomes the index of the first pair whose two cells are both marked select or
                // selectEmpty, and stays -1 when no pair is fully marked.
                int selPair = -1;
                for (int a = 0; a < 4; a++) {
                    CombatPosition pos = player ? playerPos[a] : enemyPos[a];
                    CombatPosition pos2 = GetBelowOf(pos);
                    if ((pos.select || pos.selectEmpty) && (pos2.select || pos2.selectEmpty)) {
                        selPair = a;
                        break;
                    }
                }
                // Masks pair starts to skip, judged only from availByType on the index triples
                // 0,2,4 and 1,3,5. Example: slots 0 and 2 available and slot 4 not sets avail[2]
                // false.
                bool[] avail = { true, true, true, true };
                if (player) {
                    if (playerPos[0].availByType && playerPos[2].availByType && !playerPos[4].availByType)
                        avail[2] = false;
                    if (playerPos[1].availByType && playerPos[3].availByType && !playerPos[5].availByType)
                        avail[3] = false;
                    if (!playerPos[0].availByType && playerPos[2].availByType && playerPos[4].availByType)
                        avail[0] = false;
                    if (!playerPos[1].availByType && playerPos[3].availByType && playerPos[5].availByType)
                        avail[1] = false;
                    if (!playerPos[0].availByType && playerPos[2].availByType && !playerPos[4].availByType)
                        avail[0] = false;
                    if (!playerPos[1].availByType && playerPos[3].availByType && !playerPos[5].availByType)
                        avail[1] = false;
                } else {
                    if (enemyPos[0].availByType && enemyPos[2].availByType && !enemyPos[4].availByType)
                        avail[2] = false;
                    if (enemyPos[1].availByType && enemyPos[3].availByType && !enemyPos[5].availByType)
                        avail[3] = false;
                    if (!enemyPos[0].availByType && enemyPos[2].availByType && enemyPos[4].availByType)
                        avail[0] = false;
                    if (!enemyPos[1].availByType && enemyPos[3].availByType && enemyPos[5].availByType)
                        avail[1] = false;
                    if (!enemyPos[0].availByType && enemyPos[2].availByType && !enemyPos[4].availByType)
                        avail[0] = false;
                    if (!enemyPos[1].availByType && enemyPos[3].availByType && !enemyPos[5].availByType)
                        avail[1] = false;
                }
                // With no fully marked pair nothing is clicked, but the confirm sound below still
                // plays.
                if (selPair != -1) {
                    // Tries the other three pairs in wrap-around order, so selPair 2 tries 3, 0,
                    // then 1; the current pair is never revisited.
                    for (int a = 1; a < 4; a++) {
                        int b = (selPair + a) % 4;
                        if (avail[b]) {
                            CombatPosition pos = player ? playerPos[b] : enemyPos[b];
                            CombatPosition pos2 = GetBelowOf(pos);
                            CombatCharacter c1 = GetCharacterAtPosition(pos);
                            CombatCharacter c2 = GetCharacterAtPosition(pos2);
                            // A pair qualifies when at least one of its cells holds a character on
                            // a cell that is availByType and not offTarget.
                            bool hasChar = c1 != null || c2 != null;
                            bool pos1ok = c1 != null && pos.availByType && !pos.offTarget;
                            bool pos2ok = c2 != null && pos2.availByType && !pos2.offTarget;
                            if (hasChar && (pos1ok || pos2ok)) {
                                // The selection is cleared before the select flags below are read.
                                // If neither qualifying cell passes those checks, the loop goes on
                                // to the next pair.
                                ClearAllSelectPos();
                                if (pos1ok && !pos.select && !pos.selectEmpty) {
                                    ClickOnPosition(pos, true, false, false, false);
                                    break;
                                } else if (pos2ok && !pos2.select && !pos2.selectEmpty) {
                                    ClickOnPosition(pos2, true, false, false, false);
                                    break;
                                }
                            }
                        }
                    }
                }
            } else {
                // For other shapes, finds the highest 1-based position number among the selected
                // targets. With alsoselftarget, the caster's own cell is ignored so the auto-added
                // self target does not steer the cycle.
                int selPos = -1;
                foreach (CombatPosition pos in selectedSkillTargets) {
                    if (pos.position > selPos) {
                        if (!selectSkill.alsoselftarget || GetCharacterAtPosition(pos) != stepChar) {
                            selPos = pos.position;
                        }
                    }
                }
                // Next position number, wrapping 6 back to 1.
                selPos++;
                if (selPos > 6)
                    selPos = 1;
                // Converts to a 0-based index and probes five cells from there. Example: highest
                // selected position 3 gives ppos 3 and checks indices 3, 4, 5, 0, 1, so the
                // current cell (index 2) is never reclicked.
                int ppos = selPos - 1;
                if (player) {
                    for (int a = 0; a < 5; a++) {
                        int n = (ppos + a) % 6;
                        if (playerPos[n].availByType && !playerPos[n].select && !playerPos[n].offTarget) {
                            ClickOnPosition(playerPos[n], true, false, false, true);
                            break;
                        }
                    }
                } else {
                    for (int a = 0; a < 5; a++) {
                        int n = (ppos + a) % 6;
                        if (enemyPos[n].availByType && !enemyPos[n].select && !enemyPos[n].offTarget) {
                            ClickOnPosition(enemyPos[n], true, false, false, true);
                            break;
                        }
                    }
                }
            }
        }
        // Plays in every case, including when no new target was found.
        PlaySfx(SfxAsset.Confirm);
    }

    /// <summary>
    /// Picks an initial target for the current skill. Does nothing while simulating.
    /// </summary>
    private void SelectFirstAvailableTarget() {
        if (simulate)
            return;
        if (!IsPrePostMoveActive && selectSkill.target == SkillTarget.TwoInOneRow) {
            // The side comes from the skill here, because there is no existing selection to read
            // it from.
            bool player = !selectSkill.IsEnemy();
            int selPair = -1;
            bool[] avail = { true, true, true, true };
            if (player) {
                if (playerPos[0].availByType && playerPos[2].availByType && !playerPos[4].availByType)
                    avail[2] = false;
                if (playerPos[1].availByType && playerPos[3].availByType && !playerPos[5].availByType)
                    avail[3] = false;
                if (!playerPos[0].availByType && playerPos[2].availByType && playerPos[4].availByType)
                    avail[0] = false;
                if (!playerPos[1].availByType && playerPos[3].availByType && playerPos[5].availByType)
                    avail[1] = false;
                if (!playerPos[0].availByType && playerPos[2].availByType && !playerPos[4].availByType)
                    avail[2] = false;
                if (!playerPos[1].availByType && playerPos[3].availByType && !playerPos[5].availByType)
                    avail[3] = false;
            } else {
                if (enemyPos[0].availByType && enemyPos[2].availByType && !enemyPos[4].availByType)
                    avail[2] = false;
                if (enemyPos[1].availByType && enemyPos[3].availByType && !enemyPos[5].availByType)
                    avail[3] = false;
                if (!enemyPos[0].availByType && enemyPos[2].availByType && enemyPos[4].availByType)
                    avail[0] = false;
                if (!enemyPos[1].availByType && enemyPos[3].availByType && enemyPos[5].availByType)
                    avail[1] = false;
                if (!enemyPos[0].availByType && enemyPos[2].availByType && !enemyPos[4].availByType)
                    avail[0] = false;
                if (!enemyPos[1].availByType && enemyPos[3].availByType && !enemyPos[5].availByType)
                    avail[1] = false;
            }
            // selPair stays -1, so b runs over (-1+1..4)%4 = 0, 1, 2, 3; every pair is tried from
            // this entry point.
            for (int a = 1; a <= 4; a++) {
                int b = (selPair + a) % 4;
                if (avail[b]) {
                    CombatPosition pos = player ? playerPos[b] : enemyPos[b];
                    CombatPosition pos2 = GetBelowOf(pos);
                    CombatCharacter c1 = GetCharacterAtPosition(pos);
                    CombatCharacter c2 = GetCharacterAtPosition(pos2);
                    bool hasChar = c1 != null || c2 != null;
                    bool pos1ok = c1 != null && pos.availByType && !pos.offTarget;
                    bool pos2ok = c2 != null && pos2.availByType && !pos2.offTarget;
                    if (hasChar && (pos1ok || pos2ok)) {
                        ClearAllSelectPos();
                        if (pos1ok) {
                            ClickOnPosition(pos, true, false, false, false);
                        } else {
                            ClickOnPosition(pos2, true, false, false, false);
                        }
                        return;
                    }
                }
            }
        } else {
            // Any other shape clicks the first availByType position in allPos order. If none is
            // available, nothing gets selected.
            foreach (CombatPosition pos in allPos) {
                if (pos.availByType) {
                    ClickOnPosition(pos);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Cycles through occupied cells without regard to skill availability. The start is the highest
    /// selected index, or the first occupied enemy cell when nothing is selected.
    /// </summary>
    private void SelectNextTargetNoSkill() {
        int selPos = -1;
        for (int a = 0; a < allPos.Count; a++) {
            if (allPos[a].select && a > selPos)
                selPos = a;
        }
        if (selPos == -1) {
            for (int c = 0; c < enemyPos.Count; c++) {
                if (GetCharacterAtPosition(enemyPos[c]) != null) {
                    ClickOnPosition(enemyPos[c]);
                    return;
                }
            }
            return;
        }
        // The previous occupant is remembered so a character covering several cells is skipped as
        // a whole. Example: a character on cells 4 and 5 with 4 selected makes the scan pass over
        // 5.
        CombatCharacter prevChar = GetCharacterAtPosition(allPos[selPos]);
        selPos++;
        // The wrap and the scan below use a fixed count of 12, so allPos must hold at least 12
        // entries here.
        if (selPos >= 12)
            selPos = 0;
        // Twelve probes start at the next index, so the current cell comes last and is rejected by
        // the prevChar check.
        for (int a = 0; a < 12; a++) {
            int b = (selPos + a) % 12;
            if (GetCharacterAtPosition(allPos[b]) != null && GetCharacterAtPosition(allPos[b]) != prevChar) {
                ClickOnPosition(allPos[b]);
                return;
            }
        }
    }

    /// <summary>
    /// Cycles over allPos like SelectNextTargetNoSkill, but only to characters that
    /// IsCharacterAvailForActiveRF accepts. The confirm sound plays only when a new target is
    /// actually clicked.
    /// </summary>
    private void SelectNextTargetRF() {
        int selPos = -1;
        for (int a = 0; a < allPos.Count; a++) {
            if (allPos[a].select && a > selPos)
                selPos = a;
        }
        if (selPos == -1) {
            foreach (CombatPosition pos in allPos) {
                CombatCharacter cchar = GetCharacterAtPosition(pos);
                if (cchar != null && IsCharacterAvailForActiveRF(cchar)) {
                    PlaySfx(SfxAsset.Confirm);
                    ClickOnPosition(pos);
                    return;
                }
            }
        } else {
            // Starts just after the current cell and wraps at allPos.Count. The loop stops on
            // returning to selPos, so if no other character qualifies the selection stays as it
            // is.
            int pos = selPos + 1;
            if (pos >= allPos.Count)
                pos = 0;
            while (pos != selPos) {
                CombatPosition cpos = allPos[pos];
                CombatCharacter cchar = GetCharacterAtPosition(cpos);
                if (cchar != null && IsCharacterAvailForActiveRF(cchar)) {
                    PlaySfx(SfxAsset.Confirm);
                    ClickOnPosition(cpos);
                    return;
                }
                pos++;
                if (pos >= allPos.Count)
                    pos = 0;
            }
        }
    }

    /// <summary>
    /// Hover selection runs only when the setting is on, the combat UI is top-most and minimized,
    /// and the phase is TurnStart or SkillUsage with chainPhase 2.
    /// </summary>
    public void SelectTargetOnHover(CombatPosition cpos) {
        if (!game.settings.pubSettings.combatHoverSelect)
            return;
        if (!combatUI.IsTop() || !combatUI.IsMinimized())
            return;
        if (cpos == null)
            return;
        if (status != CombatStatus.TurnStart) {
            if (chainPhase != 2 || status != CombatStatus.SkillUsage)
                return;
        }
        CombatCharacter cchar = GetCharacterAtPosition(cpos);
        // && binds tighter than ||. With no skill, any hovered cell is clicked; with a skill, only
        // an availByType cell that is not already selected for the same character, so repeated
        // hover events on one cell do not click again.
        if (selectSkill == null || cpos.availByType && (!cpos.select || uiSelectChar != cchar)) {
            ClickOnPosition(cpos, true, true);
        }
    }

    public bool IsTargetSelected() {
        return selectedSkillTargets.Count > 0;
    }

    /// <summary>
    /// Called without a skill or targets, so each obstacle or living character only has its
    /// Reflexive effects cleared and, for obstacles, the obstacle effect put back.
    /// </summary>
    private void UpdateReflexEffects() {
        foreach (CombatCharacter c in characters) {
            if (c.IsObstacle() || c.IsAlive())
                UpdateReflexEffects(c);
        }
    }

    /// <summary>
    /// Rebuilds the attacker's Reflexive effects from scratch, then copies every reflex effect of
    /// each targeted character onto the attacker. Cover-linked effects are copied only against
    /// ERangedLOS skills, so skill must be non-null whenever a target carries one.
    /// </summary>
    private void UpdateReflexEffects(CombatCharacter attacker, Skill skill = null, List<CombatPosition> targets = null) {
        attacker.RemoveStatEffect(EffectSubCategory.Reflexive);
        if (attacker.IsObstacle()) {
            // Added after the removal above, so obstacles keep this effect across every refresh.
            AddEffect(attacker, null, null, EffectProp.FindByUID("reckE0hdSRbuanehS"));
        }
        if (targets == null)
            return;
        foreach (CombatPosition t in targets) {
            CombatCharacter target = GetCharacterAtPosition(t);
            if (target != null) {
                foreach (ActiveEffect ae in target.activeReflexEffects) {
                    if (ae.effect.linkTo == EffectLink.Cover) {
                        if (skill.type == SkillType.ERangedLOS)
                            attacker.ApplyStatEffect(ae.effect);
                    } else {
                        attacker.ApplyStatEffect(ae.effect);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the selected skill. It stops early while a tutorial waits for a key or when no target
    /// is selected.
    /// </summary>
    private void StartSkill() {
        if (!simulate)
            combatUI.InvalidateUI();

        if (anyTutorialCombat && Tutorial.IsWaitForHoldAnyKey())
            return;

        if (!IsTargetSelected())
            return;
        // A true result goes straight to SkillStart. Otherwise an evade choice is pending, and the
        // next evading character is made active with an empty list for its chosen positions.
        if (PrepareDefendsForSkill(stepChar, selectSkill, selectedSkillTargets)) {
            status = CombatStatus.SkillStart;
        } else {
            status = CombatStatus.EvadeSelection;
            activeEvadeCharacter = GetNextEvadeCharacter();
            evadeTargetPositions = new List<CombatPosition>();
            CombatVerboseLog(activeEvadeCharacter.GetName() + " wait for evade from " + GetPositionName(GetCharacterPosition(activeEvadeCharacter)), true, "");
        }
    }

    public void SkillActionButton() {
        StartSkill();
    }

    /// <summary>
    /// Linear search that returns true if resistType appears anywhere in resistList.
    /// </summary>
    public bool IsResistMatch(EffectResistType resistType, List<EffectResistType> resistList) {
        foreach (EffectResistType radar in resistList) {
            if (resistType == radar)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Resolves the random outcomes of a skill before it plays. Results go to each CombatPosition
    /// (accuracySum, accuracyRandom, accuracySuccess) and to each targeted character (defend
    /// fields, evadePosition, resistTests). Without an attacker, or for a Movement skill, it
    /// returns true before any roll. The targets list is rewritten in place for the line shapes, so
    /// the caller's selection changes.
    /// </summary>
    private bool PrepareDefendsForSkill(CombatCharacter attacker, Skill skill, List<CombatPosition> targets) {
        if (attacker == null)
            return true;

        if (skill.group == SkillGroup.Movement)
            return true;

        bool allSkipped = true;

        // Rebuilt on every call; player characters whose evade needs a manual destination are
        // queued here for the EvadeSelection phase.
        evadeCharacters = new List<CombatCharacter>();
        activeEvadeCharacter = null;

        // A front-row target with a character behind it is redirected to the cell behind. If that
        // cell is already a target, the front entry is removed, and a-- re-reads the element that
        // shifted into its index. Example: targets [F, B] with B behind F and occupied leaves just
        // [B].
        if (skill.target == SkillTarget.LineFarthest) {
            for (int a = 0; a < targets.Count; a++) {
                if (IsFrontRow(targets[a]) && GetCharacterBehindOf(targets[a]) != null) {
                    CombatPosition behind = GetBehindOf(targets[a]);
                    if (targets.Contains(behind)) {
                        targets.RemoveAt(a);
                        a--;
                    } else {
                        targets[a] = behind;
                    }
                }
            }
        }

        // Mirror of the rule above: an occupied cell in front of a back-row target takes its
        // place, or the entry is dropped when that cell is already targeted.
        if (skill.target == SkillTarget.LineForemost) {
            for (int a = 0; a < targets.Count; a++) {
                if (IsBackRow(targets[a]) && GetCharacterFrontOf(targets[a]) != null) {
                    CombatPosition front = GetFrontOf(targets[a]);
                    if (targets.Contains(front)) {
                        targets.RemoveAt(a);
                        a--;
                    } else {
                        targets[a] = front;
                    }
                }
            }
        }

        // Clears old evade destinations first, because the perk path below only runs for
        // characters whose evadePosition is still null.
        foreach (CombatPosition target in targets) {
            CombatCharacter cchar = GetCharacterAtPosition(target);
            if (cchar != null)
                cchar.evadePosition = null;
        }

        // positionsTaken collects cells already claimed as evade destinations during this call, so
        // two evaders do not pick the same cell.
        List<CombatCharacter> charactersProcessed = new List<CombatCharacter>();
        List<CombatPosition> positionsTaken = new List<CombatPosition>();
        foreach (CombatPosition target in targets) {
            bool backstab = false;
            target.accuracySum = attacker.GetAccuracy(skill, ref backstab);
            // Test modes override the hit chance: the forced hit, crit, block and evade modes make
            // it 100, and ForceMiss makes it 0.
            switch (testAttack) {
                case TestAttack.ForceHit:
                case TestAttack.ForceCrit:
                case TestAttack.ForceBlock:
                case TestAttack.ForceEvade:
                    target.accuracySum = 100;
                    break;
                case TestAttack.ForceMiss:
                    target.accuracySum = 0;
                    break;
            }
            if (tutorialCombat2 && roundcount == 1) {
                target.accuracySum = 100;
            }
            CombatCharacter targetChar = GetCharacterAtPosition(target);
            // Applied after the overrides above, so the marksman adjustment also changes a forced
            // value when the target is a cover character.
            if (targetChar != null && IsCoverCharacter(targetChar))
                target.accuracySum = Skill.ApplyMarksman(attacker, targetChar, skill, target.accuracySum);

            // Only the third argument of the accuracy test changes between these branches. With
            // the achievement unlocked it is true only for non-simulated enemy attacks; otherwise
            // it is true for every non-simulated attack.
            if (Achievement.IsUnlocked(Achievement.FindByUID("recKoZRtKv50rCVLP"))) {
                if (attacker.player)
                    target.accuracySuccess = Game.Test(target.accuracySum, out target.accuracyRandom, false);
                else if (!attacker.player && !simulate)
                    target.accuracySuccess = Game.Test(target.accuracySum, out target.accuracyRandom, true);
                else
                    target.accuracySuccess = Game.Test(target.accuracySum, out target.accuracyRandom, false);
            } else {
                if (simulate)
                    target.accuracySuccess = Game.Test(target.accuracySum, out target.accuracyRandom, false);
                else
                    target.accuracySuccess = Game.Test(target.accuracySum, out target.accuracyRandom, true);
            }

            // In the first tutorial's second round, two specific attacker characters always hit,
            // and their roll is recorded as 0.
            if (tutorialCombat1 && roundcount == 2) {
                if (attacker.character.GetUID() == "recwzF7ddPAMPsFhh" || attacker.character.GetUID() == "recjJ0jIPl4e6aI81") {
                    target.accuracySuccess = true;
                    target.accuracyRandom = 0;
                }
            }

            if (target.accuracySuccess) {
                // For a selected Self-type skill, the defence and resist rolls below apply to the
                // attacker instead of the occupant.
                if (selectSkill.type == SkillType.Self)
                    targetChar = attacker;

                if (targetChar != null) {
                    // Resetting here keeps block or evade results from an earlier attack from
                    // carrying into this one.
                    targetChar.defendType = DefendType.None;
                    targetChar.defendSuccess = false;
                    targetChar.blockSuccess = false;
                    targetChar.evadeSuccess = false;

                    // Friendly skills, same-side targets, and downed or stunned characters get no
                    // defence roll, and defendType stays None.
                    bool friendlyFire = skill.IsFriendly() || targetChar.player == attacker.player;
                    bool blockPerformed = false;
                    bool evade = false;
                    if (!friendlyFire && !targetChar.IsDowned() && !targetChar.IsStunned()) {
                        switch (testAttack) {
                            case TestAttack.ForceBlock:
                                targetChar.defendType = DefendType.Block;
                                break;
                            case TestAttack.ForceEvade:
                                targetChar.defendType = DefendType.Evade;
                                break;
                            case TestAttack.ForceHit:
                            case TestAttack.ForceCrit:
                                targetChar.defendType = DefendType.None;
                                break;
                            default:
                                targetChar.defendType = targetChar.GetAvailableDefend();
                                break;
                        }
                        if (targetChar.defendType == DefendType.Block) {
                            // Block chance is 0 for a downed character and 100 under ForceBlock. A
                            // successful block sets blockPerformed, which the resist lookups below
                            // take into account.
                            targetChar.defendValue = targetChar.IsDowned() ? 0 : targetChar.GetBlock(skill);
                            if (testAttack == TestAttack.ForceBlock)
                                targetChar.defendValue = 100;

                            bool tester = !targetChar.player && !simulate;
                            if (Game.Test(targetChar.defendValue, out targetChar.defendRandom, tester)) {
                                targetChar.defendSuccess = true;
                                targetChar.blockSuccess = true;
                                blockPerformed = true;
                            }
                        } else if (targetChar.defendType == DefendType.Evade) {
                            // Evade chance is 0 for a character that is not mobile.
                            targetChar.defendValue = targetChar.IsMobile() ? targetChar.GetEvade(skill) : 0;
                            if (testAttack == TestAttack.ForceEvade)
                                targetChar.defendValue = 100;

                            bool tester = !targetChar.player && !simulate;
                            if (Game.Test(targetChar.defendValue, out targetChar.defendRandom, tester)) {
                                // In live play that is not BothAI, a character with this perk
                                // whose evade position is still open chooses where to evade. If no
                                // evade position exists, the roll succeeded but evade stays false
                                // and the hit lands.
                                if (!simulate && autofight.fight != FightMode.BothAI && targetChar.gchar.perks.HasPerk(Perk.FindByUID("recPRY1iYJM1YtdtI")) && targetChar.evadePosition == null) {
                                    List<CombatPosition> evadePositions = GetEvadePositions(target, positionsTaken);
                                    if (evadePositions.Count > 0) {
                                        // Player characters only join evadeCharacters here; their
                                        // destination is left null for the manual EvadeSelection
                                        // phase.
                                        if (IsPlayerCharacter(targetChar)) {
                                            evadeCharacters.Add(targetChar);
                                            targetChar.defendSuccess = true;
                                            targetChar.evadeSuccess = true;
                                            evade = true;
                                        } else {
                                            // For each candidate cell, the code swaps places with
                                            // any occupant, rebuilds the simulation, and sums the
                                            // AiTweak scores over every enemy-side character. The
                                            // highest total is kept; because the test is strict,
                                            // the first of equal scores wins.
                                            CombatPosition evpos = null;
                                            float maxscore = float.MinValue;

                                            InitSimCombat();

                                            foreach (CombatPosition ev in evadePositions) {
                                                int ppos = targetChar.position;
                                                CombatCharacter ev_targetchar = GetCharacterAtPosition(ev);
                                                if (ev_targetchar != null)
                                                    ev_targetchar.position = targetChar.position;
                                                targetChar.position = ev.position;
                                                InitSimCombat();

                                                float score = 0;
                                                foreach (CombatPosition e in enemyPos) {
                                                    CombatCharacter ec = GetCharacterAtPosition(e);
                                                    if (ec != null)
                                                        score += AiTweak.CalculatePositionChangeScore(attacker, ec, ec, simCombat, true);
                                                }
                                                if (score > maxscore) {
                                                    evpos = ev;
                                                    maxscore = score;
                                                }

                                                // Restore order matters: the occupant takes back
                                                // targetChar.position, which still holds its
                                                // original cell ev.position, before targetChar
                                                // returns to ppos.
                                                if (ev_targetchar != null)
                                                    ev_targetchar.position = targetChar.position;
                                                targetChar.position = ppos;
                                            }
                                            targetChar.evadePosition = evpos;
                                            positionsTaken.Add(evpos);
                                            // When the chosen cell is occupied, the occupant is
                                            // set to swap into the evader's current cell, and both
                                            // cells are marked taken.
                                            if (GetCharacterAtPosition(evpos) != null) {
                                                positionsTaken.Add(GetCharacterPosition(targetChar));
                                                GetCharacterAtPosition(evpos).evadePosition = GetCharacterPosition(targetChar);
                                            }
                                            if (!simulate)
                                                CombatVerboseLog(targetChar.GetName() + " evades from " + GetPositionName(GetCharacterPosition(targetChar)) + " to " + GetPositionName(targetChar.evadePosition) + " (random)", true, "");
                                            targetChar.defendSuccess = true;
                                            targetChar.evadeSuccess = true;
                                            evade = true;
                                        }
                                    }
                                } else {
                                    // Without the perk, or when simulating or in BothAI, the
                                    // destination is a random nearby free cell. An evadePosition
                                    // set earlier in this call, for example by a swap, is kept,
                                    // but the new cell is still marked taken.
                                    List<CombatPosition> nearPositions = GetNearFreePositions(target, positionsTaken);
                                    if (nearPositions.Count > 0) {
                                        CombatPosition evadePos = nearPositions[Game.GetRandom(0, nearPositions.Count)];
                                        if (targetChar.evadePosition == null)
                                            targetChar.evadePosition = evadePos;
                                        positionsTaken.Add(evadePos);
                                        if (!simulate)
                                            CombatVerboseLog(targetChar.GetName() + " evades from " + GetPositionName(GetCharacterPosition(targetChar)) + " to " + GetPositionName(targetChar.evadePosition) + " (random)", true, "");
                                        targetChar.defendSuccess = true;
                                        targetChar.evadeSuccess = true;
                                        evade = true;
                                    }
                                }
                            }
                        }
                    }
                    bool twoPosCharChecked = false;
                    // A character covering several cells is recorded in charactersProcessed the
                    // first time one of its cells is reached.
                    if (targetChar.character.layout != CharacterLayout.SinglePos) {
                        if (!charactersProcessed.Contains(targetChar)) {
                            charactersProcessed.Add(targetChar);
                        } else {
                            twoPosCharChecked = false;
                        }
                    }
                    // Resist tests run only when the target did not evade, and each of the skill's
                    // resist types adds one ResistTest(type, needed, value).
                    if (!evade && !twoPosCharChecked) {
                        List<EffectResistType> resistTypes = skill.GetSkillEffectResistTypeList();
                        targetChar.resistTests.Clear();
                        CombatVerboseLog("Resist Calculations for attacker=" + attacker.GetName() + ", skill=" + skill.GetName() + ", target=" + targetChar.GetName(), true, "");
                        int value = 0;
                        // NonMagicalAttack immunity against a skill that is not enchanted adds an
                        // extra entry with type None, needed 100 and value 1.
                        if (targetChar.HasImmunity(EffectImmunityType.NonMagicalAttack) && !skill.IsEnchanted(attacker)) {
                            value = 1;
                            targetChar.resistTests.Add(new ResistTest(EffectResistType.None, 100, value));
                            CombatVerboseLog(targetChar.character.GetName() + " has NonMagicalAttack Immunity and " + skill.GetName() + " is not Enchanted for " + attacker.character.GetName(), true, "");
                        }
                        if (resistTypes.Count > 0) {
                            foreach (EffectResistType resistType in resistTypes) {
                                // The attacker's perk lowers the needed value by 15, floored at 0:
                                // 40 becomes 25, and 10 becomes 0.
                                int needed = targetChar.GetResist(resistType, blockPerformed);
                                if (attacker != null && attacker.gchar.perks.HasPerk(Perk.FindByUID("recc1oSzqmvZzS0Gv")))
                                    needed = Mathf.Max(0, needed - 15);

                                CombatVerboseLog("resistType=" + resistType.ToString() + ", resistValue=" + needed.ToString(), true, "");
                                // For matching resist types under that immunity, needed is raised
                                // to 100. The value set here is replaced by the roll below unless
                                // the raw resist exceeds 100 or ForceHit is on.
                                if (targetChar.HasImmunity(EffectImmunityType.NonMagicalAttack) && !skill.IsEnchanted(attacker)) {
                                    if (IsResistMatch(resistType, CombatTweak.NonMagicalImmunityResists) || resistType == EffectResistType.None) {
                                        value = 1;
                                        needed = 100;
                                    }
                                }

                                bool tmr = false;
                                // A raw resist above 100 skips the roll and is recorded as needed
                                // 100 with value 1.
                                if (targetChar.GetResist(resistType, blockPerformed, true) > 100) {
                                    value = 1;
                                    needed = 100;
                                    tmr = true;
                                }

                                // ForceHit records value 100 with no roll, even when the over-100
                                // case above applied.
                                if (testAttack == TestAttack.ForceHit) {
                                    value = 100;
                                    CombatVerboseLog("Resist disabled (force hit)", true, "");
                                } else {
                                    if (!tmr) {
                                        bool tester = !targetChar.player && !simulate;
                                        if (Game.Test(needed, out value, tester))
                                            CombatVerboseLog("Resist test success (" + value.ToString() + " to " + needed.ToString() + ")", true, "");
                                        else
                                            CombatVerboseLog("Resist test fail (" + value.ToString() + " to " + needed.ToString() + ")", true, "");
                                    }
                                }
                                targetChar.resistTests.Add(new ResistTest(resistType, needed, value));
                            }
                        }
                        // Push and pull skills also test a second character: the one in front of a
                        // back-row target for a pull, or the one behind a front-row target for a
                        // push. Only a mobile character is tested, and only against Impediment.
                        CombatCharacter pullerOrPusher = null;
                        if (skill.IsPull() && IsBackRow(targetChar))
                            pullerOrPusher = GetCharacterFrontOf(targetChar);

                        if (skill.IsPush() && IsFrontRow(targetChar))
                            pullerOrPusher = GetCharacterBehindOf(targetChar);

                        if (pullerOrPusher != null && !pullerOrPusher.IsMobile())
                            pullerOrPusher = null;

                        if (pullerOrPusher != null) {
                            CombatVerboseLog("Push/Pull Resist Calculations for attacker=" + attacker.GetName() + ", skill=" + skill.GetName() + ", target=" + pullerOrPusher.GetName(), true, "");
                            pullerOrPusher.resistTests.Clear();
                            EffectResistType resistType = EffectResistType.Impediment;
                            int needed = pullerOrPusher.GetResist(resistType);
                            // Here the perk reduction applies only when the needed value is 100 or
                            // less.
                            if (needed <= 100 && attacker != null && attacker.gchar.perks.HasPerk(Perk.FindByUID("recc1oSzqmvZzS0Gv")))
                                needed = Mathf.Max(0, needed - 15);

                            CombatVerboseLog("resistType=" + resistType.ToString() + ", resistValue=" + needed.ToString(), true, "");
                            if (pullerOrPusher.HasImmunity(EffectImmunityType.NonMagicalAttack) && !skill.IsEnchanted(attacker)) {
                                if (IsResistMatch(resistType, CombatTweak.NonMagicalImmunityResists) || resistType == EffectResistType.None)
                                {
                                    value = 1;
                                    needed = 100;
                                }
                            }

                            bool tmr = false;
                            if (pullerOrPusher.GetResist(resistType, blockPerformed, true) > 100)
                            {
                                value = 1;
                                needed = 100;
                                tmr = true;
                            }

                            if (testAttack == TestAttack.ForceHit) {
                                value = 100;
                                CombatVerboseLog("Resist disabled (force hit)", true, "");
                            } else {
                                if (!tmr) {
                                    bool tester = !targetChar.player && !simulate;
                                    if (Game.Test(needed, out value, tester))
                                        CombatVerboseLog("Resist test success (" + value.ToString() + " to " + needed.ToString() + ")", true, "");
                                    else
                                        CombatVerboseLog("Resist test fail (" + value.ToString() + " to " + needed.ToString() + ")", true, "");
                                }
                            }
                            pullerOrPusher.resistTests.Add(new ResistTest(resistType, needed, value));
                        }
                    }
                    // A successful evade adds the evade diminish effect, while a chosen evade that
                    // did not succeed removes it. Blocks follow the same rule with the false flag.
                    if (evade)
                        AddDiminishEffect(targetChar, true);
                    else if (targetChar.defendType == DefendType.Evade)
                        RemoveDiminishEffects(targetChar, true);

                    if (blockPerformed)
                        AddDiminishEffect(targetChar, false);
                    else if (targetChar.defendType == DefendType.Block)
                        RemoveDiminishEffects(targetChar, false);
                }
            }
        }
        return allSkipped;
    }

    /// <summary>
    /// True when target appears among the positions GetAvailableSkillTargets expands it to, without
    /// mouse input. Example: RowFront on a back-row cell adds nothing, so the result is false.
    /// </summary>
    private bool IsSkillTargetAvailable(SkillTarget skillTarget, CombatPosition target) {
        List<CombatPosition> positions = new List<CombatPosition>();
        GetAvailableSkillTargets(skillTarget, target, ref positions, false);
        bool available = false;
        foreach (CombatPosition ecpos in positions) {
            if (ecpos == target)
                available = true;
        }
        return available;
    }

    /// <summary>
    /// Appends to positions without clearing it. The position numbers passed to GetCombatPosition
    /// run 1..6 on each side.
    /// </summary>
    public void GetAvailableSkillTargets(SkillTarget skillTarget, CombatPosition targetpos, ref List<CombatPosition> positions, bool mouseClicked) {
        switch (skillTarget) {
            case SkillTarget.None:
            {
                positions.Add(targetpos);
                break;
            }
            case SkillTarget.Single:
            {
                positions.Add(targetpos);
                break;
            }
            case SkillTarget.BothSides:
            {
                foreach (CombatPosition c in allPos)
                    positions.Add(c);
                break;
            }
            case SkillTarget.OneSide:
            {
                foreach (CombatPosition c in allPos) {
                    if (c.player == targetpos.player)
                        positions.Add(c);
                }
                break;
            }
            case SkillTarget.Square:
            {
                // A top-line target takes positions 1-4 and a bottom-line target takes 3-6. A
                // mid-line target clicked with the mouse takes 1-4 when the pointer's height
                // fraction of the screen is above 0.423, otherwise 3-6; mid-line without a click
                // takes 3-6.
                if (IsTopLine(targetpos)) {
                    for (int a = 1; a <= 4; a++)
                        positions.Add(GetCombatPosition(a, targetpos.player));
                } else if (IsMidLine(targetpos) && mouseClicked) {
                    if (Input.mousePosition.y / Screen.height > 0.423f) {
                        for (int a = 1; a <= 4; a++)
                            positions.Add(GetCombatPosition(a, targetpos.player));
                    } else {
                        for (int a = 3; a <= 6; a++)
                            positions.Add(GetCombatPosition(a, targetpos.player));
                    }
                } else {
                    for (int a = 3; a <= 6; a++)
                        positions.Add(GetCombatPosition(a, targetpos.player));
                }
                break;
            }
            case SkillTarget.RowAny:
            {
                // A front-row target adds the odd positions 1, 3, 5; any other target adds 2, 4,
                // 6.
                if (IsFrontRow(targetpos)) {
                    for (int a = 1; a <= 6; a += 2)
                        positions.Add(GetCombatPosition(a, targetpos.player));
                } else {
                    for (int a = 2; a <= 6; a += 2)
                        positions.Add(GetCombatPosition(a, targetpos.player));
                }
                break;
            }
            case SkillTarget.RowFront:
            {
                if (IsFrontRow(targetpos)) {
                    for (int a = 1; a <= 6; a += 2)
                        positions.Add(GetCombatPosition(a, targetpos.player));
                }
                break;
            }
            case SkillTarget.RowBack:
            {
                if (IsBackRow(targetpos)) {
                    for (int a = 2; a <= 6; a += 2)
                        positions.Add(GetCombatPosition(a, targetpos.player));
                }
                break;
            }
            case SkillTarget.Line:
            {
                // Line index k adds positions 2k-1 and 2k, so k = 2 gives 3 and 4.
                int n = 2 * (GetLineIndex(targetpos) - 1);
                for (int a = 1 + n; a <= 2 + n; a++)
                    positions.Add(GetCombatPosition(a, targetpos.player));
                break;
            }
            case SkillTarget.TwoInOneRow:
            {
                // Adds positions n and n+2, so n = 1 gives 1 and 3. For a mid-line mouse click,
                // the pointer height decides whether n comes from the row of position - 2 or is
                // the row index plus 2.
                int n;
                if (IsMidLine(targetpos) && mouseClicked) {
                    if (Input.mousePosition.y / Screen.height > 0.423f) {
                        n = GetRowIndex(targetpos.position - 2);
                    } else {
                        n = GetRowIndex(targetpos) + 2;
                    }
                } else {
                    n = IsTopLine(targetpos) ? GetRowIndex(targetpos) : 2 + GetRowIndex(targetpos);
                }

                for (int a = n; a <= n + 2; a += 2)
                    positions.Add(GetCombatPosition(a, targetpos.player));
                break;
            }
            case SkillTarget.LineFarthest:
            {
                positions.Add(targetpos);
                // The occupied cell behind a front-row target is added so both show as targets;
                // PrepareDefendsForSkill later redirects the hit to the back cell.
                if (IsFrontRow(targetpos) && GetCharacterBehindOf(targetpos) != null) {
                    positions.Add(GetBehindOf(targetpos));
                }
                break;
            }
            case SkillTarget.LineForemost:
            {
                positions.Add(targetpos);
                if (IsBackRow(targetpos) && GetCharacterFrontOf(targetpos) != null) {
                    positions.Add(GetFrontOf(targetpos));
                }
                break;
            }
            default:
            {
                positions.Add(targetpos);
                break;
            }
        }
    }

    /// <summary>
    /// Adds the caster's cell for skills that also target the user, then rebuilds fakeSkillTargets.
    /// Those are the cells on the near side of each targeted line that are not real targets
    /// themselves, kept apart from positions.
    /// </summary>
    private void ExtendSkillTargets(Skill skill, ref List<CombatPosition> positions) {
        if (skill.alsoselftarget)
            positions.Add(GetCombatPosition(stepChar));

        // Cleared on every call so cells from an earlier skill do not linger.
        fakeSkillTargets.Clear();

        if (skill.target == SkillTarget.LineFarthest) {
            foreach (CombatPosition cpos in positions) {
                if (IsBackRow(cpos) && !positions.Contains(GetFrontOf(cpos))) {
                    fakeSkillTargets.Add(GetFrontOf(cpos));
                }
            }
        }

        if (skill.target == SkillTarget.LineForemost) {
            foreach (CombatPosition cpos in positions) {
                if (IsFrontRow(cpos) && !positions.Contains(GetBehindOf(cpos))) {
                    fakeSkillTargets.Add(GetBehindOf(cpos));
                }
            }
        }
    }

    /// <summary>
    /// The first call for a character only remembers it and returns false; a second consecutive
    /// call for the same character returns true. Together these form the select-then-confirm step.
    /// </summary>
    private bool SelectRFTargetCharacter(CombatCharacter cchar) {
        if (lastSelectedRFChar == cchar)
            return true;

        // No toggle, always apply to that character
        lastSelectedRFChar = cchar;
        return false;
    }

    /// <summary>
    /// Acts on the first selected position. The leader action fires only on the confirming second
    /// call, and never while the test UI is shown.
    /// </summary>
    public void ConfirmRF() {
        CombatCharacter cchar = GetCharacterAtPosition(GetFirstSelectedPosition());
        if (!IsCharacterAvailForActiveRF(cchar))
            return;
        if (SelectRFTargetCharacter(cchar) && !showTestUI)
            UseRF(cchar);
    }

    /// <summary>
    /// Performs at most one leader action, checked in the order aid, empower, inspire, prepare. An
    /// action runs only when its button is active and its CanUse check returns 0.
    /// </summary>
    private void UseRF(CombatCharacter cchar) {
        if (!simulate)
            combatUI.InvalidateUI();

        if (combatUI.uiLeader.aidBtn.IsActive() && CanUseAid(cchar) == 0)
            UseAid(cchar);
        else if (combatUI.uiLeader.empowerBtn.IsActive() && CanUseEmpower(cchar) == 0)
            UseEmpower(cchar);
        else if (combatUI.uiLeader.inspireBtn.IsActive() && CanUseInspire(cchar) == 0)
            UseInspire(cchar);
        else if (combatUI.uiLeader.prepareBtn.IsActive() && CanUsePrepare(cchar) == 0)
            UsePrepare(cchar);

        // Clearing the remembered character means the next ConfirmRF starts a new
        // select-then-confirm cycle.
        lastSelectedRFChar = null;
        combatUI.RFReset();
        PlayScheduledEffectDecales(cchar);
    }
}
