/*
 * Hand-written iterator classes nested in HeroCombat, each with its own integer state field, that
 * spread combat work over several steps. SimulateCombatRoutine is the enemy decision routine. It
 * gathers attackable targets and a pool of positions to attack from, and may settle on a swap with
 * an ally early. It then scores every pool position through AttackIteration, pausing whenever
 * BreakSimAttack asks, and writes the chosen skill and target into simResult before calling its
 * callback. The smaller routines wait for the ClashStart status or a short delay, then add
 * decales, play sounds or move power between characters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public partial class HeroCombat : MonoBehaviour
{
    /// <summary>
    /// Reasons a resource action cannot be used, stored as bit flags. Since Available is zero, test
    /// for it with an equality check against Available; HasFlag(Available) is true for every value.
    /// </summary>
    [Flags]
    public enum RFAvailability
    {
        Available = 0,

        /// <summary>
        /// Each reason has its own bit, so several can be combined in one value. For example, Enemy
        /// | NotEnoughRF is 2 | 16 = 18, and either bit can be tested on its own.
        /// </summary>
        CharacterNull = 1 << 0,
        Enemy = 1 << 1,
        NotInThisRound = 1 << 2,
        PerkMissing = 1 << 3,
        NotEnoughRF = 1 << 4,
        InvalidTarget = 1 << 5,
        NoSkillToBoost = 1 << 6,
        CharacterDead = 1 << 7,

        /// <summary>
        /// NotFound sits on bit 15, apart from the other reasons.
        /// </summary>
        NotFound = 1 << 15
    }

    /// <summary>
    /// Value type that bundles the attacker, the target and the skill of one counter attack.
    /// </summary>
    private struct CounterAttack { public CombatCharacter Attacker; public CombatCharacter Target; public Skill Skill; }

    private sealed partial class SimulateCombatRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        /// <summary>
        /// A finished run never returns a value. It writes the decision into heroCombat.simResult
        /// and calls callback before every false return except the default case. That case is
        /// reached only when the routine has already finished. A true return means only that
        /// BreakSimAttack asked for a pause.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            // The iterator state lives in state: 0 is a fresh run, 1 resumes a pool entry that
            // yielded part-way through its iterations, and -1 or any other value means finished.
            // It is set to -1 before any work so a throw cannot leave it resumable.
            int entryState = state;
            HeroCombat heroCombat = owner;
            bool resume = false;
            switch (entryState)
            {
                case 0:
                    state = -1;
                    // Verbose diagnostics that record the attacker's tactical level and pool depth
                    // before any scoring happens.
                    heroCombat.CombatVerboseLog("Simulate: Tactical Level = " + simAttacker.character.GetTacticalLevel());
                    heroCombat.CombatVerboseLog("Simulate: Pool Depth = " + AiTweak.GetAttackPoolDepth(simAttacker.character));
                    // simResult is replaced with a fresh Processing result before any other work,
                    // so every later branch writes into a clean result. If heroCombat.simulate is
                    // already true, the run ends at once with that empty result and no skill
                    // selected.
                    heroCombat.simResult = new SimResult(SimPhase.Processing);
                    if (heroCombat.simulate)
                    {
                        callback();
                        return false;
                    }
                    // The shared simCombat lists are cleared before this attacker's scoring
                    // starts, so earlier simulations do not leak into this one.
                    heroCombat.simCombat.ResetLists();
                    // startPos anchors the neighbour checks below and becomes the first pool
                    // entry. A pool entry counts as the instant attack only when it equals
                    // startPos.
                    startPos = heroCombat.GetCharacterPosition(simAttacker);
                    // A target is added once for every skill and position that reaches it, so
                    // attackableTargets can hold duplicates. Only its count is read below, as "can attack
                    // something from here".
                    System.Collections.Generic.List<CombatCharacter> attackableTargets = new System.Collections.Generic.List<CombatCharacter>();
                    //when taunted, narrowy only attack that character
                    if (simAttacker.tauntedBy != null)
                    {
                        // A taunted attacker considers only the taunter. If that character is dead
                        // or marked to kill, attackableTargets stays empty and the attacker is treated as
                        // having nothing to attack.
                        CombatCharacter cc = simAttacker.tauntedBy;
                        if (!cc.IsMarkedToKill() && !cc.IsDead())
                        {
                            // Skills are filtered by the taunter's prowess. A skill counts only if
                            // one of the positions it can reach equals the taunter's position.
                            foreach (Skill skill in simAttacker.gchar.GetSkillsForCChar(cc.prowess))
                            {
                                var availablePositionsForSkill = heroCombat.GetAvailablePositionsForSkill(simAttacker, skill);
                                foreach (var t in availablePositionsForSkill)
                                {
                                    if (t == heroCombat.GetCharacterPosition(cc))
                                    {
                                        attackableTargets.Add(cc);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //compute attackable enemies list
                        foreach (CombatCharacter cc in heroCombat.characters)
                            if (cc.player != simAttacker.player)
                            {
                                // This is the same reach test as the taunt branch, applied to
                                // every living enemy that is not marked to kill. Here an enemy is
                                // any character whose player differs from the attacker's.
                                if (!cc.IsMarkedToKill() && !cc.IsDead())
                                {
                                    foreach (Skill skill in simAttacker.gchar.GetSkillsForCChar(cc.prowess))
                                    {
                                        var availablePositionsForSkill = heroCombat.GetAvailablePositionsForSkill(simAttacker, skill);
                                        foreach (var t in availablePositionsForSkill)
                                        {
                                            if (t == heroCombat.GetCharacterPosition(cc))
                                            {
                                                attackableTargets.Add(cc);
                                            }
                                        }
                                    }
                                }
                            }
                    }
                    // canAttack feeds the swap gate below and the forced-swap decision. It says
                    // only whether some target is in reach, not which one.
                    bool canAttack = attackableTargets.Count > 0;
                    // positionPool is the pool of positions to simulate attacking from. The current position
                    // always comes first, so pool index 0 is the instant attack and the early
                    // break at the top of the loop can only fire after it has been scored.
                    positionPool = new System.Collections.Generic.List<CombatPosition>();
                    // Empty neighbour cells in the row the attacker does not prefer are held back
                    // here. They are appended after the preferred cells, so they are simulated
                    // last and are the first to be skipped by the early break.
                    List<CombatPosition> offPreferencePositions = new List<CombatPosition>();
                    positionPool.Add(startPos);
                    foreach (CombatPosition combatPosition in heroCombat.allPos)
                    {
                        // A candidate cell must not already be in the pool, must pass
                        // IsFriendlyNeighboringOtherAvail from startPos, and must be empty.
                        if (!positionPool.Contains(combatPosition) && heroCombat.IsFriendlyNeighboringOtherAvail(startPos, combatPosition) && heroCombat.GetCharacterAtPosition(combatPosition) == null)
                        {
                            // && binds tighter than ||, so this reads as (melee preference and
                            // back row) or (ranged preference and front row). For example, a
                            // ranged fighter next to an empty front cell puts that cell in
                            // offPreferencePositions.
                            if (simAttacker.GetRowPreference() == CharacterRowPreference.Melee && heroCombat.IsBackRow(combatPosition) || simAttacker.GetRowPreference() == CharacterRowPreference.Ranged && heroCombat.IsFrontRow(combatPosition))
                            {
                                offPreferencePositions.Add(combatPosition);
                            }
                            else
                            {
                                positionPool.Add(combatPosition);
                            }
                        }
                    }
                    // Appending the off-preference cells here keeps the pool ordered: start
                    // position first, then preferred neighbours, then off-preference neighbours.
                    foreach (CombatPosition offPos in offPreferencePositions)
                    {
                        positionPool.Add(offPos);
                    }
                    sidewaysPos = null;
                    if (offPreferencePositions.Count > 0)
                    {
                        // sidewaysPos is picked at random from the off-preference cells. It is
                        // used only at the end, as the move when no attack option was selected.
                        // With no such cells it stays null.
                        sidewaysPos = offPreferencePositions[Game.GetRandom(0, offPreferencePositions.Count)];
                    }
                    CombatPosition rangedPos = null;
                    // rangedPos is looked up only for a ranged-preference fighter standing in the
                    // front row. Otherwise null is passed to the forced-swap decision.
                    if (simAttacker.character.IsRangedPreference() && heroCombat.IsFrontRow(simAttacker))
                    {
                        rangedPos = heroCombat.FindRangedPosition(simAttacker, false);
                    }
                    // Every empty front-row cell in allPos is listed, with no filter by player.
                    // The list drives the melee step search and the later "stay in the middle"
                    // checks, which test whether it is empty.
                    freeFrontPositions = new System.Collections.Generic.List<CombatPosition>();
                    foreach (CombatPosition key in heroCombat.allPos)
                    {
                        if (heroCombat.IsFrontRow(key) && heroCombat.GetCharacterAtPosition(key) == null)
                        {
                            freeFrontPositions.Add(key);
                        }
                    }
                    CombatPosition meleeFrontPos = null;
                    // A melee fighter in the back row looks for a free front cell next to it. With
                    // no free front cells, meleeFrontPos stays null.
                    if (simAttacker.character.IsMeleePreference() && heroCombat.IsBackRow(simAttacker) && freeFrontPositions.Count > 0)
                    {
                        System.Collections.Generic.List<CombatPosition> neighbouringFrontPositions = new System.Collections.Generic.List<CombatPosition>();
                        foreach (CombatPosition frontPos in freeFrontPositions)
                        {
                            if (heroCombat.IsFriendlyNeighboringOtherAvail(startPos, frontPos))
                            {
                                neighbouringFrontPositions.Add(frontPos);
                            }
                        }
                        if (neighbouringFrontPositions.Count > 0)
                        {
                            // The final choice among the adjacent free front cells is left to
                            // AiTweak.MeleePreferenceDecision.
                            meleeFrontPos = AiTweak.MeleePreferenceDecision(neighbouringFrontPositions);
                        }
                    }
                    // bestSwap is reset for every run. Its friend stays null unless a swap with a
                    // score above zero is found below.
                    bestSwap = new SwapResult();
                    // Swapping is only weighed when the fighter is outside an acceptable row, has
                    // nothing to attack, or is wounded in the front row. Otherwise bestSwap stays empty
                    // and no swap happens later either.
                    if (!simAttacker.AtAcceptableRow() || !canAttack || (simAttacker.IsFrontRow() && simAttacker.IsWoundedInCombat()))
                    {
                        //consider a forced swap if she is not at acceptable row
                        foreach (CombatPosition key in heroCombat.allPos)
                        {
                            // Only cells on the attacker's own side are considered, because a swap
                            // exchanges places with an ally.
                            if (key.player == simAttacker.player)
                            {
                                CombatCharacter characterAtPosition = heroCombat.GetCharacterAtPosition(key);
                                // A swap partner must occupy a neighbouring cell, be mobile, and,
                                // like the attacker, use the single-position layout.
                                if (characterAtPosition != null && heroCombat.IsFriendlyNeighboringOtherAvail(startPos, key) && characterAtPosition.IsMobile() && simAttacker.character.layout == CharacterLayout.SinglePos && characterAtPosition.character.layout == CharacterLayout.SinglePos)
                                {
                                    // Each candidate swap is scored with a single AttackIteration
                                    // at index 0, unlike pool entries, which run
                                    // simAttack.iterations iterations. Its score is the
                                    // damageScore of the first sim status.
                                    simAttack = new SimAttack(simAttacker, key);
                                    simAttack.swapWithTarget = true;
                                    heroCombat.AttackIteration(simAttack, 0);
                                    float damageScore = simAttack.GetFirstSimStatus().damageScore;
                                    if (Game.aiverbose)
                                    {
                                        heroCombat.CombatVerboseLog("Swap with " + characterAtPosition.GetName() + " score=" + damageScore);
                                    }
                                    // The comparison is strict, so a swap scoring zero or less is
                                    // never kept, and when two partners tie the one found first
                                    // stays.
                                    if (damageScore > 0f && damageScore > bestSwap.score)
                                    {
                                        bestSwap.score = damageScore;
                                        bestSwap.friend = characterAtPosition;
                                    }
                                }
                            }
                        }
                        // A forced swap ends the turn before any attack is simulated. If it is
                        // declined here, bestSwap can still win later against the best attack in
                        // SwapOrAttackDecision.
                        if (bestSwap.friend != null && AiTweak.SwapOrStepToPreferredRowDecision(simAttacker, bestSwap.friend, bestSwap.score, rangedPos, meleeFrontPos, canAttack))
                        {
                            heroCombat.CombatVerboseLog("Simulate: Forced Swap with " + bestSwap.friend.GetName());
                            // A swap is expressed as the move skill aimed at the ally's cell with
                            // swapWithTarget set.
                            heroCombat.simResult.selectedSkill = Skill.GetMove();
                            heroCombat.simResult.selectedTarget = heroCombat.GetCharacterPosition(bestSwap.friend);
                            heroCombat.simResult.swapWithTarget = true;
                            heroCombat.simResult.success = true;
                            callback();
                            return false;
                        }
                    }
                    // overalls gathers one scored entry per pool position. instantOverall is the instant entry, and
                    // reachedExpectedDamage records whether the expected damage has been reached. These fields
                    // persist across yields so a resumed run continues where it stopped.
                    overalls = new List<SimOverall>();
                    instantOverall = null;
                    reachedExpectedDamage = false;
                    poolIndex = 0;
                    break;
                // Resuming after a pause skips all setup. The pool, poolIndex, iteration,
                // simAttack and overall kept in fields pick up exactly where the yield left them.
                case 1:
                    state = -1;
                    resume = true;
                    break;
                // Any other state means the run already finished, so it returns at once without
                // calling callback again.
                default:
                    return false;
            }

            // Each pool entry runs simAttack.iterations attack iterations. When BreakSimAttack asks for a
            // pause, the method yields with state 1, and on resume iteration is bumped past the iteration
            // that already ran.
            while (poolIndex < positionPool.Count)
            {
                // On resume the iteration that triggered the pause has already run, so the counter
                // moves past it instead of repeating it.
                if (resume)
                {
                    resume = false;
                    iteration++;
                }
                else
                {
                    poolPos = positionPool[poolIndex];
                    isInstant = (poolPos == startPos);
                    // Once the expected damage is reached and the instant attack has been scored,
                    // the remaining pool positions are skipped. This happens only for a fighter at
                    // an acceptable row who is either melee-preferring or a cover character.
                    // Skipped positions never get an entry in overalls.
                    if (reachedExpectedDamage && instantOverall != null)
                    {
                        bool atAcceptableRow = simAttacker.AtAcceptableRow();
                        if (atAcceptableRow && (simAttacker.character.IsMeleePreference() || (!simAttacker.character.IsMeleePreference() && heroCombat.IsCoverCharacter(simAttacker, false))))
                        {
                            break;
                        }
                    }
                    overall = new SimOverall();
                    overall.cpos = poolPos;
                    overall.instant = isInstant;
                    if (isInstant)
                    {
                        instantOverall = overall;
                    }
                    // Each pool position gets a fresh SimAttack that moves the attacker to
                    // poolPos. iteration restarts at zero for it.
                    simAttack = new SimAttack(simAttacker, poolPos);
                    simAttack.charMoveToTarget = simAttacker;
                    iteration = 0;
                }
                while (iteration < simAttack.iterations)
                {
                    heroCombat.AttackIteration(simAttack, iteration);
                    // A pause yields null with state 1. When the routine is driven as a Unity
                    // coroutine, a null yield resumes on the next frame, so long pools are spread
                    // over several frames.
                    if (heroCombat.BreakSimAttack(iteration))
                    {
                        current = null;
                        state = 1;
                        return true;
                    }
                    iteration++;
                }
                if (Game.aiverbose)
                {
                    if (isInstant)
                    {
                        heroCombat.CombatVerboseLog("\nPool[" + poolIndex + "]: instant attack");
                    }
                    else
                    {
                        heroCombat.CombatVerboseLog("\nPool[" + poolIndex + "]: attack from " + heroCombat.GetPositionName(poolPos, false));
                    }
                }
                // After all iterations, MergeList combines the results. GetAttack yields the
                // attacker's best status, and its sortingScore becomes the entry's damageScore, or
                // 0 when there is no status.
                simAttack.MergeList(simAttacker, isInstant, heroCombat);
                overall.sima = simAttack;
                overall.status = simAttack.GetAttack(simAttacker);
                overall.damageScore = ((overall.status != null) ? overall.status.sortingScore : 0f);
                overalls.Add(overall);
                // reachedExpectedDamage latches: once any entry meets the expected damage, it
                // stays true for the rest of the pool and enables the early break.
                if (!reachedExpectedDamage)
                {
                    reachedExpectedDamage = AiTweak.IsExpectedDamage(simAttacker, overall.damageScore);
                }
                // poolPos and overall are cleared so that the next pass through the loop builds
                // fresh ones.
                poolPos = null;
                overall = null;
                poolIndex++;
            }

            AvailOption instantOption = null;
            AvailOption stepOption = null;

            // The instant option exists only if the start position was scored and its best status
            // has at least one step. Its first step is the action that would be taken now.
            if (instantOverall != null && instantOverall.status != null && instantOverall.status.HasSteps())
            {
                instantOption = new AvailOption();
                instantOption.overall = instantOverall;
                instantOption.status = instantOverall.status;
                instantOption.from = instantOverall.cpos;
                instantOption.step = instantOption.status.GetSimStat().steps[0];
                if (instantOption.step != null)
                {
                    if (instantOption.step.skill.extraType == SkillExtraType.Pre || instantOption.step.skill.extraType == SkillExtraType.Post)
                    {
                        // The 1.2 factor changes instantOverall's stored score in place, so the bonus also
                        // carries into the loop below when instantOverall appears in overalls. For example, a score
                        // of 50 becomes 60 and is compared at 60.
                        instantOption.overall.damageScore *= 1.2f; //give more value to instant attack&move beacuse it produce multiple effect, such as buff+movement or buff+attack
                    }
                }
            }
            // stepOption takes the highest-scoring entry with steps, the instant entry included.
            // Outside test mode the score must be above zero. The strict comparison keeps the
            // earliest entry on ties, so with scores 40, 40 and 30 the first 40 wins.
            foreach (SimOverall simOverall in overalls)
            {
                if (simOverall.status != null && simOverall.status.HasSteps() && (Game.IsTest() || simOverall.damageScore > 0f) && (stepOption == null || simOverall.damageScore > stepOption.overall.damageScore))
                {
                    stepOption = new AvailOption();
                    stepOption.overall = simOverall;
                    stepOption.status = simOverall.status;
                    stepOption.from = simOverall.cpos;
                }
            }
            AvailOption selectedOption = null;
            // When both options exist, AiTweak.MoveAndAttackDecision decides. True picks the best
            // pool entry and false picks acting from the current cell.
            if (instantOption != null && stepOption != null)
            {
                if (AiTweak.MoveAndAttackDecision(simAttacker, instantOption.overall.damageScore, stepOption.overall.damageScore))
                {
                    heroCombat.CombatVerboseLog("Simulate: choose move&attack (attack score=" + instantOption.overall.damageScore + ", move&attack score=" + stepOption.overall.damageScore + ")");
                    selectedOption = stepOption;
                }
                else
                {
                    heroCombat.CombatVerboseLog("Simulate: choose attack now (attack score=" + instantOption.overall.damageScore + ", move&attack score=" + stepOption.overall.damageScore + ")");
                    selectedOption = instantOption;
                }
            }
            else if (instantOption != null)
            {
                heroCombat.CombatVerboseLog("Simulate: no attack&move option, choose attack now");
                selectedOption = instantOption;
            }
            else if (stepOption != null)
            {
                heroCombat.CombatVerboseLog("Simulate: no instant attack option, choose move&attack");
                selectedOption = stepOption;
            }
            else
            {
                heroCombat.CombatVerboseLog("Simulate: no instant nor stepOption");
            }
            // The block below only logs a stat breakdown of the option being used and fills in its
            // first step. Every log call is skipped when a stat is zero on both sides.
            if (selectedOption != null || (Game.IsTest() && instantOption != null))
            {
                if (selectedOption == null)
                {
                    heroCombat.CombatVerboseLog("selectedOption == null...using instantOption instead");
                }

                // Friend and enemy stats come from the same sim stat as the chosen option, falling
                // back to the instant option.
                StatResult friendStats = selectedOption != null ? selectedOption.overall.status.GetSimStat().friend : instantOption.overall.status.GetSimStat().friend;
                StatResult enemyStats = selectedOption != null ? selectedOption.overall.status.GetSimStat().enemy : instantOption.overall.status.GetSimStat().enemy;
                if (friendStats.instantKillCount != 0 || enemyStats.instantKillCount != 0)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend instant kill=" + friendStats.instantKillCount + " enemy instant kill=" + enemyStats.instantKillCount);
                }
                if (friendStats.downToKillCount != 0 || enemyStats.downToKillCount != 0)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend down kill=" + friendStats.downToKillCount + " enemy down kill=" + enemyStats.downToKillCount);
                }
                if (friendStats.downCount != 0 || enemyStats.downCount != 0)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend down=" + friendStats.downCount + " enemy down=" + enemyStats.downCount);
                }
                if (friendStats.instantDamage != 0f || enemyStats.instantDamage != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend damage=" + friendStats.instantDamage + " enemy damage=" + enemyStats.instantDamage);
                }
                if (friendStats.instantHealing != 0f || enemyStats.instantHealing != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend healing=" + friendStats.instantHealing + " enemy healing=" + enemyStats.instantHealing);
                }
                if (friendStats.instantArmor != 0f || enemyStats.instantArmor != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend armor=" + friendStats.instantArmor + " enemy armor=" + enemyStats.instantArmor);
                }
                if (friendStats.instantPowerDmg != 0f || enemyStats.instantPowerDmg != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend powerdmg=" + friendStats.instantPowerDmg + " enemy powerdmg=" + enemyStats.instantPowerDmg);
                }
                if (friendStats.instantPowerHeal != 0f || enemyStats.instantPowerHeal != 0f)
                {
                    // Friend power heal, effect, buff and debuff are printed with their sign
                    // flipped. The other stats are printed as stored.
                    heroCombat.CombatVerboseLog("Simulate: friend powerheal=" + -friendStats.instantPowerHeal + " enemy powerheal=" + enemyStats.instantPowerHeal);
                }
                if (friendStats.effectDamage != 0f || enemyStats.effectDamage != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend overall effect=" + -friendStats.effectDamage + " enemy overall effect=" + enemyStats.effectDamage);
                }
                if (friendStats.buffScore != 0f || enemyStats.buffScore != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend buff=" + -friendStats.buffScore + " enemy buff=" + enemyStats.buffScore);
                }
                if (friendStats.debuffScore != 0f || enemyStats.debuffScore != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend debuff=" + -friendStats.debuffScore + " enemy debuff=" + enemyStats.debuffScore);
                }
                if (friendStats.positionScore != 0f || enemyStats.positionScore != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend position=" + friendStats.positionScore + " enemy position=" + enemyStats.positionScore);
                }

                heroCombat.CombatVerboseLog("Simulate: total damage score=" + (selectedOption ?? instantOption).overall.damageScore);
                if (selectedOption != null)
                {
                    // The selected option's first step supplies the skill and the target cell. For
                    // an instant option the step was already read above, but skill and target are
                    // set only here.
                    selectedOption.step = selectedOption.status.GetSimStat().steps[0];
                    if (selectedOption.step != null)
                    {
                        selectedOption.skill = selectedOption.step.skill;
                        selectedOption.target = selectedOption.step.cpos;
                    }
                }
            }

            // Logs how the expected damage is formed: the average damage multiplied by the
            // expected-damage factor.
            heroCombat.CombatVerboseLog("Simulate: Expected Damage = " + AiTweak.GetAvgDamage(simAttacker) + " * " + AiTweak.GetExpectedDamageFactor(simAttacker) + " = " + AiTweak.GetExpectedDamage(simAttacker));
            // reachedExpectedDamage is recomputed from the chosen option only, replacing the latched value from the
            // pool loop.
            reachedExpectedDamage = (selectedOption != null && AiTweak.IsExpectedDamage(simAttacker, selectedOption.overall.damageScore));
            // skipTurn is computed only when an option exists. When it is true, simResult keeps no
            // skill and the attacker does nothing this turn.
            bool skipTurn = selectedOption != null && AiTweak.SkipTurnDecision(simAttacker, selectedOption.overall.damageScore);
            // The cover position is computed on every run, but it is used only in the branch
            // without a row preference.
            CombatPosition coverPos = heroCombat.FindCoverPosition(simAttacker, true);
            heroCombat.CombatVerboseLog("Simulate: Reach Expected Damage = " + reachedExpectedDamage);
            // A swap found earlier can still beat the best attack here. When bestSwap.friend is null,
            // this check never runs.
            if (bestSwap.friend != null && AiTweak.SwapOrAttackDecision(simAttacker, bestSwap.friend, bestSwap.score, (selectedOption != null) ? selectedOption.overall.damageScore : 0f, reachedExpectedDamage))
            {
                heroCombat.CombatVerboseLog("Simulate: (SwapOrAttackDecision) Swap with " + bestSwap.friend.GetName());
                heroCombat.simResult.selectedSkill = Skill.GetMove();
                heroCombat.simResult.selectedTarget = heroCombat.GetCharacterPosition(bestSwap.friend);
                heroCombat.simResult.swapWithTarget = true;
                heroCombat.simResult.success = true;
                callback();
                return false;
            }
            // A fighter without a row preference first checks moving to cover. That happens only
            // when the expected damage was not reached, a cover cell exists, and the fighter is a
            // cover character.
            if (!simAttacker.character.HasRowPreference())
            {
                heroCombat.CombatVerboseLog("Simulate: No row preference");
                if (!reachedExpectedDamage && coverPos != null && heroCombat.IsCoverCharacter(simAttacker, false))
                {
                    heroCombat.CombatVerboseLog("Simulate: Move to cover");
                    heroCombat.simResult.selectedSkill = Skill.GetMove();
                    heroCombat.simResult.selectedTarget = coverPos;
                    heroCombat.simResult.success = true;
                    callback();
                    return false;
                }
                if (selectedOption != null)
                {
                    if (skipTurn)
                    {
                        heroCombat.CombatVerboseLog("Simulate: Skip Turn Decision");
                    }
                    else
                    {
                        // For an instant option the step's own skill, target and recursive skill
                        // are used. For a pool option this turn only moves to the cell the attack
                        // was scored from, with no recursive skill.
                        heroCombat.simResult.selectedSkill = (selectedOption.overall.instant ? selectedOption.skill : Skill.GetMove());
                        heroCombat.simResult.selectedTarget = (selectedOption.overall.instant ? selectedOption.target : selectedOption.from);
                        heroCombat.simResult.recursiveSkill = (selectedOption.overall.instant ? selectedOption.step.recursiveSkill : null);
                        // The extra move and chain phase are copied only when the step has one.
                        // Otherwise the fresh result created at the start of the run keeps its
                        // defaults.
                        if (selectedOption.step.extraMovePos != null)
                        {
                            heroCombat.simResult.extraMovePos = selectedOption.step.extraMovePos;
                            heroCombat.simResult.chainPhase = selectedOption.step.chainPhase;
                        }
                        heroCombat.CombatVerboseLog("Simulate: skill:" + ((heroCombat.simResult.selectedSkill != null) ? heroCombat.simResult.selectedSkill.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: recursiveSkill:" + ((heroCombat.simResult.recursiveSkill != null) ? heroCombat.simResult.recursiveSkill.skill1.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: extraMovePos:" + ((heroCombat.simResult.extraMovePos != null) ? (heroCombat.GetPositionName(heroCombat.simResult.extraMovePos, false) + " chainPhase:" + heroCombat.chainPhase) : "none"));
                    }
                }
                else if (simAttacker.character.IsMeleePreference() && freeFrontPositions.Count == 0 && heroCombat.IsMidLine(simAttacker))
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to stay in the middle");
                }
                else if (sidewaysPos != null)
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to move sideways");
                    heroCombat.simResult.selectedSkill = Skill.GetMove();
                    heroCombat.simResult.selectedTarget = sidewaysPos;
                    heroCombat.simResult.recursiveSkill = null;
                }
                else
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption == null");
                }
            }
            else
            {
                // With a row preference there is no move-to-cover step. The rest mirrors the
                // branch above, except that staying in the middle also requires the fighter to be
                // in the back row.
                heroCombat.CombatVerboseLog("Simulate: row preference: " + simAttacker.GetRowPreference());
                if (selectedOption != null)
                {
                    if (skipTurn)
                    {
                        heroCombat.CombatVerboseLog("Simulate: Skip Turn Decision");
                    }
                    else
                    {
                        heroCombat.simResult.selectedSkill = (selectedOption.overall.instant ? selectedOption.skill : Skill.GetMove());
                        heroCombat.simResult.selectedTarget = (selectedOption.overall.instant ? selectedOption.target : selectedOption.from);
                        heroCombat.simResult.recursiveSkill = (selectedOption.overall.instant ? selectedOption.step.recursiveSkill : null);
                        if (selectedOption.step.extraMovePos != null)
                        {
                            heroCombat.simResult.extraMovePos = selectedOption.step.extraMovePos;
                            heroCombat.simResult.chainPhase = selectedOption.step.chainPhase;
                        }
                        heroCombat.CombatVerboseLog("Simulate: skill:" + ((heroCombat.simResult.selectedSkill != null) ? heroCombat.simResult.selectedSkill.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: recursiveSkill:" + ((heroCombat.simResult.recursiveSkill != null) ? heroCombat.simResult.recursiveSkill.skill1.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: extraMovePos:" + ((heroCombat.simResult.extraMovePos != null) ? (heroCombat.GetPositionName(heroCombat.simResult.extraMovePos, false) + " chainPhase:" + heroCombat.chainPhase) : "none"));
                    }
                }
                else if (simAttacker.character.IsMeleePreference() && freeFrontPositions.Count == 0 && heroCombat.IsMidLine(simAttacker) && simAttacker.IsBackRow())
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to stay in the middle");
                }
                else if (sidewaysPos != null)
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to move sideways");
                    heroCombat.simResult.selectedSkill = Skill.GetMove();
                    heroCombat.simResult.selectedTarget = sidewaysPos;
                    heroCombat.simResult.recursiveSkill = null;
                }
                else
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption == null");
                }
            }
            // Positions are converted out of simulated space only when a skill was chosen. The
            // callback runs either way, and an empty result means the attacker takes no action.
            if (heroCombat.simResult.selectedSkill != null)
            {
                heroCombat.ConvertPositionsFromSimulatedSpace(heroCombat.simResult);
                callback();
                return false;
            }
            callback();
            return false;
        }

        /// <summary>
        /// The value yielded by the last pause, which is always null for this routine.
        /// </summary>
        object System.Collections.Generic.IEnumerator<object>.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return current; } }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void IEnumerator.Reset() { throw new global::System.NotSupportedException(); }
        object IEnumerator.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return current; } }
    }

    /// <summary>
    /// Waits for combat status ClashStart, then plays an optional animation, decale and sound on
    /// targetChar. States 0 and 1 go through the same check, so the routine keeps yielding null
    /// until the status matches and then finishes in that same step.
    /// </summary>
    private sealed class ClashEffectRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        /// <summary>
        /// Holds 0 or 1 while waiting and -1 once finished. Any other value ends the routine
        /// immediately.
        /// </summary>
        private int state;
        private object current;
        public HeroCombat owner;
        public AnimType animType;
        public CombatCharacter targetChar;
        public DecaleType decale;
        public SfxCategory sfx;

        /// <summary>
        /// The caller passes the starting state, normally 0, and must set the public fields before
        /// the first MoveNext.
        /// </summary>
        [DebuggerHidden]
        public ClashEffectRoutine(int initialState) => state = initialState;
        /// <summary>
        /// Nothing is held that needs releasing, so Dispose does nothing.
        /// </summary>
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        bool IEnumerator.MoveNext()
        {
            HeroCombat combat = owner;
            switch (state)
            {
                case 0:
                case 1:
                    state = -1;
                    break;
                default:
                    return false;
            }
            // Until the clash starts the routine yields null with state 1, re-checking the status
            // on each step.
            if (combat.status != CombatStatus.ClashStart)
            {
                current = null;
                state = 1;
                return true;
            }
            // Idle means no animation here. Any other type is started on targetChar through
            // SetAnimPhase.
            if (animType != AnimType.Idle) { combat.SetAnimPhase(targetChar, animType, 0f, false, false); }
            if (decale != DecaleType.None)
            {
                // The decale is queued in textDecales rather than shown here. ShowTextDecales,
                // called by ShowDecalesRoutine, displays the queued entries.
                var textDecale = new TextDecale(targetChar, decale, 0, DigitColor.None, false);
                combat.textDecales.Add(textDecale);
            }
            // None skips the sound. Otherwise the sound plays through the target's character.
            if (sfx != SfxCategory.None) { targetChar.character.PlaySfx(sfx, 0f); }
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [DebuggerHidden] get { return current; } }
        [DebuggerHidden]
        void IEnumerator.Reset() { throw new System.NotSupportedException(); }
        object IEnumerator.Current { [DebuggerHidden] get { return current; } }
    }
    /// <summary>
    /// Waits for ClashStart in the same way as ClashEffectRoutine, then adds a kill decale for
    /// cchar and plays the Defeated sound once.
    /// </summary>
    private sealed class KillDecaleRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;
        public CombatCharacter cchar;

        [DebuggerHidden]
        public KillDecaleRoutine(int initialState) => state = initialState;
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        bool IEnumerator.MoveNext()
        {
            HeroCombat combat = owner;
            switch (state)
            {
                case 0:
                case 1:
                    state = -1;
                    break;
                default:
                    return false;
            }
            // Keeps yielding null with state 1 until the clash has started.
            if (combat.status != CombatStatus.ClashStart)
            {
                current = null;
                state = 1;
                return true;
            }
            combat.AddKillDecale(cchar);
            combat.PlaySfx(SfxAsset.Defeated, 0f, 1f);
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [DebuggerHidden] get { return current; } }
        [DebuggerHidden]
        void IEnumerator.Reset() { throw new System.NotSupportedException(); }
        object IEnumerator.Current { [DebuggerHidden] get { return current; } }
    }
    /// <summary>
    /// Waits for ClashStart, then shows the queued text decales followed by the digit decales, in
    /// that order.
    /// </summary>
    private sealed class ShowDecalesRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;

        [DebuggerHidden]
        public ShowDecalesRoutine(int initialState) => state = initialState;
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        bool IEnumerator.MoveNext()
        {
            HeroCombat combat = owner;
            switch (state)
            {
                case 0:
                case 1:
                    state = -1;
                    break;
                default:
                    return false;
            }
            // Like the other clash routines, it loops here by yielding null until the status
            // matches.
            if (combat.status != CombatStatus.ClashStart)
            {
                current = null;
                state = 1;
                return true;
            }
            combat.ShowTextDecales();
            combat.ShowDigitTextDecales();
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [DebuggerHidden] get { return current; } }
        [DebuggerHidden]
        void IEnumerator.Reset() { throw new System.NotSupportedException(); }
        object IEnumerator.Current { [DebuggerHidden] get { return current; } }
    }
    /// <summary>
    /// Moves power from targetChar to attacker after a 0.2 second wait. The same amount is added to
    /// one and removed from the other, so with leechPow 3 the attacker gets +3 and the target -3.
    /// </summary>
    private sealed class LeechPowerRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;
        public CombatCharacter attacker;
        public int leechPow;
        public CombatCharacter targetChar;

        [DebuggerHidden]
        public LeechPowerRoutine(int initialState) => state = initialState;
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        bool IEnumerator.MoveNext()
        {
            switch (state)
            {
                case 0:
                    state = -1;
                    // The WaitForSeconds object is yielded for Unity to wait on. The power change
                    // happens on the next step, with state 1.
                    current = new WaitForSeconds(0.2f);
                    state = 1;
                    return true;
                case 1:
                    state = -1;
                    // The attacker gains first, then the target loses. Both calls go through
                    // ModifyPower with opposite signs of leechPow.
                    owner.ModifyPower(attacker, leechPow);
                    owner.ModifyPower(targetChar, -leechPow);
                    return false;
            }
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [DebuggerHidden] get { return current; } }
        [DebuggerHidden]
        void IEnumerator.Reset() { throw new System.NotSupportedException(); }
        object IEnumerator.Current { [DebuggerHidden] get { return current; } }
    }
    /// <summary>
    /// Gives the attacker siphonpow power after a 0.2 second wait. Unlike LeechPowerRoutine, no
    /// power is taken from anyone.
    /// </summary>
    private sealed class SiphonPowerRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;
        public CombatCharacter attacker;
        public int siphonpow;

        [DebuggerHidden]
        public SiphonPowerRoutine(int initialState) => state = initialState;
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        bool IEnumerator.MoveNext()
        {
            switch (state)
            {
                case 0:
                    state = -1;
                    // The first step only starts the wait. The power is applied on the step after
                    // it.
                    current = new WaitForSeconds(0.2f);
                    state = 1;
                    return true;
                case 1:
                    state = -1;
                    owner.ModifyPower(attacker, siphonpow);
                    return false;
            }
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [DebuggerHidden] get { return current; } }
        [DebuggerHidden]
        void IEnumerator.Reset() { throw new System.NotSupportedException(); }
        object IEnumerator.Current { [DebuggerHidden] get { return current; } }
    }
    /// <summary>
    /// Yields null twice before acting, then adds a heal decale for each character in
    /// revivedDuringClash. States run 0 to 1 to 2, and any other value ends the routine.
    /// </summary>
    private sealed class ReviveDecaleRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;

        [DebuggerHidden]
        public ReviveDecaleRoutine(int initialState) => state = initialState;
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        bool IEnumerator.MoveNext()
        {
            HeroCombat combat = owner;
            switch (state)
            {
                default:
                    return false;
                case 0:
                    state = -1;
                    current = null;
                    state = 1;
                    return true;
                case 1:
                    state = -1;
                    current = null;
                    state = 2;
                    return true;
                case 2:
                    state = -1;
                    // The list is read only at this final step. A character revived earlier but
                    // dead again by now gets no decale.
                    foreach (var target in combat.revivedDuringClash)
                        if (!target.IsDead()) { combat.AddHealDecale(target); }
                    return false;
            }
        }
        /// <summary>
        /// Always null, since every yield in this routine is a null yield.
        /// </summary>
        object System.Collections.Generic.IEnumerator<object>.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return current; } }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void IEnumerator.Reset() { throw new global::System.NotSupportedException(); }
        object IEnumerator.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return current; } }
    }
}
