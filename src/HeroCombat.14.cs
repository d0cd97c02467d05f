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
    [Flags]
    public enum RFAvailability
    {
        Available = 0,

        CharacterNull = 1 << 0,
        Enemy = 1 << 1,
        NotInThisRound = 1 << 2,
        PerkMissing = 1 << 3,
        NotEnoughRF = 1 << 4,
        InvalidTarget = 1 << 5,
        NoSkillToBoost = 1 << 6,
        CharacterDead = 1 << 7,

        NotFound = 1 << 15
    }

    private struct CounterAttack { public CombatCharacter Attacker; public CombatCharacter Target; public Skill Skill; }

    private sealed partial class bd : IEnumerator<object>, IEnumerator, IDisposable
    {
        bool IEnumerator.MoveNext()
        {
            // The iterator state lives in ra: 0 is a fresh run, 1 resumes a pool entry that
            // yielded part-way through its iterations, and -1 or any other value means finished.
            // It is set to -1 before any work so a throw cannot leave it resumable.
            int num = ra;
            HeroCombat heroCombat = rc;
            bool resume = false;
            switch (num)
            {
                case 0:
                    ra = -1;
                    heroCombat.CombatVerboseLog("Simulate: Tactical Level = " + simAttacker.character.GetTacticalLevel());
                    heroCombat.CombatVerboseLog("Simulate: Pool Depth = " + AiTweak.GetAttackPoolDepth(simAttacker.character));
                    heroCombat.simResult = new SimResult(SimPhase.Processing);
                    // When simulate is already set, simResult stays in the Processing phase and
                    // the callback fires at once with no option chosen.
                    if (heroCombat.simulate)
                    {
                        callback();
                        return false;
                    }
                    heroCombat.simCombat.ResetLists();
                    re = heroCombat.GetCharacterPosition(simAttacker);
                    // A target is added once for every skill and position that reaches it, so
                    // list2 can hold duplicates. Only its count is read below, as "can attack
                    // something from here".
                    System.Collections.Generic.List<CombatCharacter> list2 = new System.Collections.Generic.List<CombatCharacter>();
                    //when taunted, narrowy only attack that character
                    if (simAttacker.tauntedBy != null)
                    {
                        // A taunted attacker considers only the taunter. If that character is dead
                        // or marked to kill, list2 stays empty and the attacker is treated as
                        // having nothing to attack.
                        CombatCharacter cc = simAttacker.tauntedBy;
                        if (!cc.IsMarkedToKill() && !cc.IsDead())
                        {
                            foreach (Skill skill in simAttacker.gchar.GetSkillsForCChar(cc.prowess))
                            {
                                var availablePositionsForSkill = heroCombat.GetAvailablePositionsForSkill(simAttacker, skill);
                                foreach (var t in availablePositionsForSkill)
                                {
                                    if (t == heroCombat.GetCharacterPosition(cc))
                                    {
                                        list2.Add(cc);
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
                                if (!cc.IsMarkedToKill() && !cc.IsDead())
                                {
                                    foreach (Skill skill in simAttacker.gchar.GetSkillsForCChar(cc.prowess))
                                    {
                                        var availablePositionsForSkill = heroCombat.GetAvailablePositionsForSkill(simAttacker, skill);
                                        foreach (var t in availablePositionsForSkill)
                                        {
                                            if (t == heroCombat.GetCharacterPosition(cc))
                                            {
                                                list2.Add(cc);
                                            }
                                        }
                                    }
                                }
                            }
                    }
                    bool flag = list2.Count > 0;
                    // rf is the pool of positions to simulate attacking from. The current position
                    // always comes first, so pool index 0 is the instant attack and the early
                    // break at the top of the loop can only fire after it has been scored.
                    rf = new System.Collections.Generic.List<CombatPosition>();
                    List<CombatPosition> list4 = new List<CombatPosition>();
                    rf.Add(re);
                    foreach (CombatPosition combatPosition in heroCombat.allPos)
                    {
                        if (!rf.Contains(combatPosition) && heroCombat.IsFriendlyNeighboringOtherAvail(re, combatPosition) && heroCombat.GetCharacterAtPosition(combatPosition) == null)
                        {
                            // Free neighbouring cells in the row this fighter does not prefer
                            // (back for melee, front for ranged) are queued after the other cells.
                            // They are still simulated, but later, and they are the only
                            // candidates for a sideways move.
                            if (simAttacker.GetRowPreference() == CharacterRowPreference.Melee && heroCombat.IsBackRow(combatPosition) || simAttacker.GetRowPreference() == CharacterRowPreference.Ranged && heroCombat.IsFrontRow(combatPosition))
                            {
                                list4.Add(combatPosition);
                            }
                            else
                            {
                                rf.Add(combatPosition);
                            }
                        }
                    }
                    foreach (CombatPosition combatPosition2 in list4)
                    {
                        rf.Add(combatPosition2);
                    }
                    rg = null;
                    if (list4.Count > 0)
                    {
                        // One off-preference cell is picked at random as the fallback move, used
                        // only when no attack option is chosen.
                        rg = list4[Game.GetRandom(0, list4.Count)];
                    }
                    CombatPosition combatPosition3 = null;
                    // A ranged fighter standing in the front row looks for a ranged cell to step
                    // to. The result only feeds the swap-or-step decision.
                    if (simAttacker.character.IsRangedPreference() && heroCombat.IsFrontRow(simAttacker))
                    {
                        combatPosition3 = heroCombat.FindRangedPosition(simAttacker, false);
                    }
                    rh = new System.Collections.Generic.List<CombatPosition>();
                    foreach (CombatPosition key in heroCombat.allPos)
                    {
                        if (heroCombat.IsFrontRow(key) && heroCombat.GetCharacterAtPosition(key) == null)
                        {
                            rh.Add(key);
                        }
                    }
                    CombatPosition combatPosition4 = null;
                    // A melee fighter in the back row looks for a free front cell next to it. With
                    // no free front cells, combatPosition4 stays null.
                    if (simAttacker.character.IsMeleePreference() && heroCombat.IsBackRow(simAttacker) && rh.Count > 0)
                    {
                        System.Collections.Generic.List<CombatPosition> list5 = new System.Collections.Generic.List<CombatPosition>();
                        foreach (CombatPosition combatPosition5 in rh)
                        {
                            if (heroCombat.IsFriendlyNeighboringOtherAvail(re, combatPosition5))
                            {
                                list5.Add(combatPosition5);
                            }
                        }
                        if (list5.Count > 0)
                        {
                            combatPosition4 = AiTweak.MeleePreferenceDecision(list5);
                        }
                    }
                    ri = new SwapResult();
                    // Swapping is only weighed when the fighter is outside an acceptable row, has
                    // nothing to attack, or is wounded in the front row. Otherwise ri stays empty
                    // and no swap happens later either.
                    if (!simAttacker.AtAcceptableRow() || !flag || (simAttacker.IsFrontRow() && simAttacker.IsWoundedInCombat()))
                    {
                        //consider a forced swap if she is not at acceptable row
                        foreach (CombatPosition key in heroCombat.allPos)
                        {
                            if (key.player == simAttacker.player)
                            {
                                CombatCharacter characterAtPosition = heroCombat.GetCharacterAtPosition(key);
                                // Both fighters must be single-cell and the friend must be able to
                                // move, because a swap exchanges exactly one cell each.
                                if (characterAtPosition != null && heroCombat.IsFriendlyNeighboringOtherAvail(re, key) && characterAtPosition.IsMobile() && simAttacker.character.layout == CharacterLayout.SinglePos && characterAtPosition.character.layout == CharacterLayout.SinglePos)
                                {
                                    rd = new SimAttack(simAttacker, key);
                                    rd.swapWithTarget = true;
                                    heroCombat.AttackIteration(rd, 0);
                                    float damageScore = rd.GetFirstSimStatus().damageScore;
                                    if (Game.aiverbose)
                                    {
                                        heroCombat.CombatVerboseLog("Swap with " + characterAtPosition.GetName() + " score=" + damageScore);
                                    }
                                    // Only positive scores count, and the highest one wins. Ties
                                    // keep the friend found first in allPos order.
                                    if (damageScore > 0f && damageScore > ri.score)
                                    {
                                        ri.score = damageScore;
                                        ri.friend = characterAtPosition;
                                    }
                                }
                            }
                        }
                        // A forced swap ends the turn before any attack is simulated. If it is
                        // declined here, ri can still win later against the best attack in
                        // SwapOrAttackDecision.
                        if (ri.friend != null && AiTweak.SwapOrStepToPreferredRowDecision(simAttacker, ri.friend, ri.score, combatPosition3, combatPosition4, flag))
                        {
                            heroCombat.CombatVerboseLog("Simulate: Forced Swap with " + ri.friend.GetName());
                            heroCombat.simResult.selectedSkill = Skill.GetMove();
                            heroCombat.simResult.selectedTarget = heroCombat.GetCharacterPosition(ri.friend);
                            heroCombat.simResult.swapWithTarget = true;
                            heroCombat.simResult.success = true;
                            callback();
                            return false;
                        }
                    }
                    // rj gathers one scored entry per pool position. rk is the instant entry, and
                    // rl records whether the expected damage has been reached. These fields
                    // persist across yields so a resumed run continues where it stopped.
                    rj = new List<SimOverall>();
                    rk = null;
                    rl = false;
                    rm = 0;
                    break;
                case 1:
                    ra = -1;
                    resume = true;
                    break;
                default:
                    return false;
            }

            // Each pool entry runs rd.iterations attack iterations. When BreakSimAttack asks for a
            // pause, the method yields with state 1, and on resume rq is bumped past the iteration
            // that already ran.
            while (rm < rf.Count)
            {
                if (resume)
                {
                    resume = false;
                    rq++;
                }
                else
                {
                    rn = rf[rm];
                    ro = (rn == re);
                    // Once some entry has reached the expected damage, the remaining positions are
                    // skipped if the fighter is already in an acceptable row and is melee, or is a
                    // cover character. The move options are simply not explored.
                    if (rl && rk != null)
                    {
                        bool atAcceptableRow = simAttacker.AtAcceptableRow();
                        if (atAcceptableRow && (simAttacker.character.IsMeleePreference() || (!simAttacker.character.IsMeleePreference() && heroCombat.IsCoverCharacter(simAttacker, false))))
                        {
                            break;
                        }
                    }
                    rp = new SimOverall();
                    rp.cpos = rn;
                    rp.instant = ro;
                    if (ro)
                    {
                        rk = rp;
                    }
                    rd = new SimAttack(simAttacker, rn);
                    rd.charMoveToTarget = simAttacker;
                    // The iteration counter is reset only for a fresh entry. On resume it keeps
                    // its value so no iteration is repeated.
                    rq = 0;
                }
                while (rq < rd.iterations)
                {
                    heroCombat.AttackIteration(rd, rq);
                    if (heroCombat.BreakSimAttack(rq))
                    {
                        rb = null;
                        ra = 1;
                        return true;
                    }
                    rq++;
                }
                if (Game.aiverbose)
                {
                    if (ro)
                    {
                        heroCombat.CombatVerboseLog("\nPool[" + rm + "]: instant attack");
                    }
                    else
                    {
                        heroCombat.CombatVerboseLog("\nPool[" + rm + "]: attack from " + heroCombat.GetPositionName(rn, false));
                    }
                }
                rd.MergeList(simAttacker, ro, heroCombat);
                rp.sima = rd;
                rp.status = rd.GetAttack(simAttacker);
                // A position with no attack status scores 0. Such entries are still stored, but
                // the selection below filters them out.
                rp.damageScore = ((rp.status != null) ? rp.status.sortingScore : 0f);
                rj.Add(rp);
                if (!rl)
                {
                    // Latches to true; once reached it stays reached for the rest of the pool.
                    rl = AiTweak.IsExpectedDamage(simAttacker, rp.damageScore);
                }
                rn = null;
                rp = null;
                rm++;
            }

            AvailOption availOption = null;
            AvailOption availOption2 = null;

            if (rk != null && rk.status != null && rk.status.HasSteps())
            {
                availOption = new AvailOption();
                availOption.overall = rk;
                availOption.status = rk.status;
                availOption.from = rk.cpos;
                // Only the first simulated step is inspected. It may be null, in which case no
                // bonus is applied.
                availOption.step = availOption.status.GetSimStat().steps[0];
                if (availOption.step != null)
                {
                    if (availOption.step.skill.extraType == SkillExtraType.Pre || availOption.step.skill.extraType == SkillExtraType.Post)
                    {
                        // The 1.2 factor changes rk's stored score in place, so the bonus also
                        // carries into the loop below when rk appears in rj. For example, a score
                        // of 50 becomes 60 and is compared at 60.
                        availOption.overall.damageScore *= 1.2f; //give more value to instant attack&move beacuse it produce multiple effect, such as buff+movement or buff+attack
                    }
                }
            }
            // The loop picks the highest-scoring entry from the whole pool, the instant entry
            // included. It requires steps and a positive score, except in test builds, where a
            // zero or negative score can also be chosen. Ties keep the earlier pool entry.
            foreach (SimOverall simOverall in rj)
            {
                if (simOverall.status != null && simOverall.status.HasSteps() && (Game.IsTest() || simOverall.damageScore > 0f) && (availOption2 == null || simOverall.damageScore > availOption2.overall.damageScore))
                {
                    availOption2 = new AvailOption();
                    availOption2.overall = simOverall;
                    availOption2.status = simOverall.status;
                    availOption2.from = simOverall.cpos;
                }
            }
            AvailOption availOption3 = null;
            if (availOption != null && availOption2 != null)
            {
                // A true result means taking the best pool option over attacking in place. Both
                // may point to the same entry when the instant attack is the best.
                if (AiTweak.MoveAndAttackDecision(simAttacker, availOption.overall.damageScore, availOption2.overall.damageScore))
                {
                    heroCombat.CombatVerboseLog("Simulate: choose move&attack (attack score=" + availOption.overall.damageScore + ", move&attack score=" + availOption2.overall.damageScore + ")");
                    availOption3 = availOption2;
                }
                else
                {
                    heroCombat.CombatVerboseLog("Simulate: choose attack now (attack score=" + availOption.overall.damageScore + ", move&attack score=" + availOption2.overall.damageScore + ")");
                    availOption3 = availOption;
                }
            }
            else if (availOption != null)
            {
                heroCombat.CombatVerboseLog("Simulate: no attack&move option, choose attack now");
                availOption3 = availOption;
            }
            else if (availOption2 != null)
            {
                heroCombat.CombatVerboseLog("Simulate: no instant attack option, choose move&attack");
                availOption3 = availOption2;
            }
            else
            {
                heroCombat.CombatVerboseLog("Simulate: no instant nor stepOption");
            }
            // In test builds the stats are logged from the instant option even when nothing was
            // selected, but no skill or target is set from it.
            if (availOption3 != null || (Game.IsTest() && availOption != null))
            {
                if (availOption3 == null)
                {
                    heroCombat.CombatVerboseLog("selectedOption == null...using instantOption instead");
                }

                StatResult statResult = availOption3 != null ? availOption3.overall.status.GetSimStat().friend : availOption.overall.status.GetSimStat().friend;
                StatResult statResult2 = availOption3 != null ? availOption3.overall.status.GetSimStat().enemy : availOption.overall.status.GetSimStat().enemy;
                if (statResult.instantKillCount != 0 || statResult2.instantKillCount != 0)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend instant kill=" + statResult.instantKillCount + " enemy instant kill=" + statResult2.instantKillCount);
                }
                if (statResult.downToKillCount != 0 || statResult2.downToKillCount != 0)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend down kill=" + statResult.downToKillCount + " enemy down kill=" + statResult2.downToKillCount);
                }
                if (statResult.downCount != 0 || statResult2.downCount != 0)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend down=" + statResult.downCount + " enemy down=" + statResult2.downCount);
                }
                if (statResult.instantDamage != 0f || statResult2.instantDamage != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend damage=" + statResult.instantDamage + " enemy damage=" + statResult2.instantDamage);
                }
                if (statResult.instantHealing != 0f || statResult2.instantHealing != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend healing=" + statResult.instantHealing + " enemy healing=" + statResult2.instantHealing);
                }
                if (statResult.instantArmor != 0f || statResult2.instantArmor != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend armor=" + statResult.instantArmor + " enemy armor=" + statResult2.instantArmor);
                }
                if (statResult.instantPowerDmg != 0f || statResult2.instantPowerDmg != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend powerdmg=" + statResult.instantPowerDmg + " enemy powerdmg=" + statResult2.instantPowerDmg);
                }
                if (statResult.instantPowerHeal != 0f || statResult2.instantPowerHeal != 0f)
                {
                    // Friend power heal, effect, buff and debuff are logged with their sign
                    // flipped, while enemy values are shown as stored.
                    heroCombat.CombatVerboseLog("Simulate: friend powerheal=" + -statResult.instantPowerHeal + " enemy powerheal=" + statResult2.instantPowerHeal);
                }
                if (statResult.effectDamage != 0f || statResult2.effectDamage != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend overall effect=" + -statResult.effectDamage + " enemy overall effect=" + statResult2.effectDamage);
                }
                if (statResult.buffScore != 0f || statResult2.buffScore != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend buff=" + -statResult.buffScore + " enemy buff=" + statResult2.buffScore);
                }
                if (statResult.debuffScore != 0f || statResult2.debuffScore != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend debuff=" + -statResult.debuffScore + " enemy debuff=" + statResult2.debuffScore);
                }
                if (statResult.positionScore != 0f || statResult2.positionScore != 0f)
                {
                    heroCombat.CombatVerboseLog("Simulate: friend position=" + statResult.positionScore + " enemy position=" + statResult2.positionScore);
                }

                heroCombat.CombatVerboseLog("Simulate: total damage score=" + (availOption3 ?? availOption).overall.damageScore);
                if (availOption3 != null)
                {
                    // The chosen option's first step supplies the skill and target. For a
                    // move-then-attack option, only the step's source cell is used later as the
                    // move target.
                    availOption3.step = availOption3.status.GetSimStat().steps[0];
                    if (availOption3.step != null)
                    {
                        availOption3.skill = availOption3.step.skill;
                        availOption3.target = availOption3.step.cpos;
                    }
                }
            }

            heroCombat.CombatVerboseLog("Simulate: Expected Damage = " + AiTweak.GetAvgDamage(simAttacker) + " * " + AiTweak.GetExpectedDamageFactor(simAttacker) + " = " + AiTweak.GetExpectedDamage(simAttacker));
            // rl is recomputed from the chosen option only, replacing the latched value from the
            // pool loop.
            rl = (availOption3 != null && AiTweak.IsExpectedDamage(simAttacker, availOption3.overall.damageScore));
            bool flag2 = availOption3 != null && AiTweak.SkipTurnDecision(simAttacker, availOption3.overall.damageScore);
            CombatPosition combatPosition6 = heroCombat.FindCoverPosition(simAttacker, true);
            heroCombat.CombatVerboseLog("Simulate: Reach Expected Damage = " + rl);
            // A swap found earlier can still beat the best attack here. When ri.friend is null,
            // this check never runs.
            if (ri.friend != null && AiTweak.SwapOrAttackDecision(simAttacker, ri.friend, ri.score, (availOption3 != null) ? availOption3.overall.damageScore : 0f, rl))
            {
                heroCombat.CombatVerboseLog("Simulate: (SwapOrAttackDecision) Swap with " + ri.friend.GetName());
                heroCombat.simResult.selectedSkill = Skill.GetMove();
                heroCombat.simResult.selectedTarget = heroCombat.GetCharacterPosition(ri.friend);
                heroCombat.simResult.swapWithTarget = true;
                heroCombat.simResult.success = true;
                callback();
                return false;
            }
            if (!simAttacker.character.HasRowPreference())
            {
                heroCombat.CombatVerboseLog("Simulate: No row preference");
                // Without a row preference, a cover character that falls short of the expected
                // damage moves to cover before it considers attacking.
                if (!rl && combatPosition6 != null && heroCombat.IsCoverCharacter(simAttacker, false))
                {
                    heroCombat.CombatVerboseLog("Simulate: Move to cover");
                    heroCombat.simResult.selectedSkill = Skill.GetMove();
                    heroCombat.simResult.selectedTarget = combatPosition6;
                    heroCombat.simResult.success = true;
                    callback();
                    return false;
                }
                if (availOption3 != null)
                {
                    if (flag2)
                    {
                        heroCombat.CombatVerboseLog("Simulate: Skip Turn Decision");
                    }
                    else
                    {
                        // An instant option uses its own skill and target. A move option issues a
                        // plain move to the cell it would attack from, and its recursive skill is
                        // dropped.
                        heroCombat.simResult.selectedSkill = (availOption3.overall.instant ? availOption3.skill : Skill.GetMove());
                        heroCombat.simResult.selectedTarget = (availOption3.overall.instant ? availOption3.target : availOption3.from);
                        heroCombat.simResult.recursiveSkill = (availOption3.overall.instant ? availOption3.step.recursiveSkill : null);
                        if (availOption3.step.extraMovePos != null)
                        {
                            heroCombat.simResult.extraMovePos = availOption3.step.extraMovePos;
                            heroCombat.simResult.chainPhase = availOption3.step.chainPhase;
                        }
                        heroCombat.CombatVerboseLog("Simulate: skill:" + ((heroCombat.simResult.selectedSkill != null) ? heroCombat.simResult.selectedSkill.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: recursiveSkill:" + ((heroCombat.simResult.recursiveSkill != null) ? heroCombat.simResult.recursiveSkill.skill1.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        // The log prints the combat's chainPhase field, not the simResult value
                        // set just above.
                        heroCombat.CombatVerboseLog("Simulate: extraMovePos:" + ((heroCombat.simResult.extraMovePos != null) ? (heroCombat.GetPositionName(heroCombat.simResult.extraMovePos, false) + " chainPhase:" + heroCombat.chainPhase) : "none"));
                    }
                }
                else if (simAttacker.character.IsMeleePreference() && rh.Count == 0 && heroCombat.IsMidLine(simAttacker))
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to stay in the middle");
                }
                else if (rg != null)
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to move sideways");
                    heroCombat.simResult.selectedSkill = Skill.GetMove();
                    heroCombat.simResult.selectedTarget = rg;
                    heroCombat.simResult.recursiveSkill = null;
                }
                else
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption == null");
                }
            }
            else
            {
                heroCombat.CombatVerboseLog("Simulate: row preference: " + simAttacker.GetRowPreference());
                if (availOption3 != null)
                {
                    if (flag2)
                    {
                        heroCombat.CombatVerboseLog("Simulate: Skip Turn Decision");
                    }
                    else
                    {
                        heroCombat.simResult.selectedSkill = (availOption3.overall.instant ? availOption3.skill : Skill.GetMove());
                        heroCombat.simResult.selectedTarget = (availOption3.overall.instant ? availOption3.target : availOption3.from);
                        heroCombat.simResult.recursiveSkill = (availOption3.overall.instant ? availOption3.step.recursiveSkill : null);
                        if (availOption3.step.extraMovePos != null)
                        {
                            heroCombat.simResult.extraMovePos = availOption3.step.extraMovePos;
                            heroCombat.simResult.chainPhase = availOption3.step.chainPhase;
                        }
                        heroCombat.CombatVerboseLog("Simulate: skill:" + ((heroCombat.simResult.selectedSkill != null) ? heroCombat.simResult.selectedSkill.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: recursiveSkill:" + ((heroCombat.simResult.recursiveSkill != null) ? heroCombat.simResult.recursiveSkill.skill1.GetName() : "none") + " target:" + heroCombat.GetPositionName(heroCombat.simResult.selectedTarget, false));
                        heroCombat.CombatVerboseLog("Simulate: extraMovePos:" + ((heroCombat.simResult.extraMovePos != null) ? (heroCombat.GetPositionName(heroCombat.simResult.extraMovePos, false) + " chainPhase:" + heroCombat.chainPhase) : "none"));
                    }
                }
                else if (simAttacker.character.IsMeleePreference() && rh.Count == 0 && heroCombat.IsMidLine(simAttacker) && simAttacker.IsBackRow())
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to stay in the middle");
                }
                else if (rg != null)
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption, choose to move sideways");
                    heroCombat.simResult.selectedSkill = Skill.GetMove();
                    heroCombat.simResult.selectedTarget = rg;
                    heroCombat.simResult.recursiveSkill = null;
                }
                else
                {
                    heroCombat.CombatVerboseLog("Simulate: selectedOption == null");
                }
            }
            // Positions are converted from simulated space only when a skill was chosen. A skipped
            // turn or empty result reaches the callback without conversion.
            if (heroCombat.simResult.selectedSkill != null)
            {
                heroCombat.ConvertPositionsFromSimulatedSpace(heroCombat.simResult);
                callback();
                return false;
            }
            callback();
            return false;
        }

        object System.Collections.Generic.IEnumerator<object>.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return rb; } }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void IEnumerator.Reset() { throw new global::System.NotSupportedException(); }
        object IEnumerator.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return rb; } }
    }

    /// <summary>
    /// Applies the hit reaction, text marker and sound on a target. It yields null each frame until
    /// the combat reaches ClashStart, then applies the effects once and ends.
    /// </summary>
    private sealed class ClashEffectRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;
        public AnimType animType;
        public CombatCharacter targetChar;
        public DecaleType decale;
        public SfxCategory sfx;

        [DebuggerHidden]
        public ClashEffectRoutine(int initialState) => state = initialState;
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
            // Waiting continues indefinitely; if the status never becomes ClashStart, nothing is
            // applied.
            if (combat.status != CombatStatus.ClashStart)
            {
                current = null;
                state = 1;
                return true;
            }
            // Idle, None and None act as "skip this effect", so a caller can request any subset.
            if (animType != AnimType.Idle) { combat.SetAnimPhase(targetChar, animType, 0f, false, false); }
            if (decale != DecaleType.None)
            {
                var textDecale = new TextDecale(targetChar, decale, 0, DigitColor.None, false);
                combat.textDecales.Add(textDecale);
            }
            if (sfx != SfxCategory.None) { targetChar.character.PlaySfx(sfx, 0f); }
            return false;
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [DebuggerHidden] get { return current; } }
        [DebuggerHidden]
        void IEnumerator.Reset() { throw new System.NotSupportedException(); }
        object IEnumerator.Current { [DebuggerHidden] get { return current; } }
    }
    /// <summary>
    /// Waits for ClashStart, then adds the defeat marker and plays the defeated sound once.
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
    /// Waits for ClashStart, then shows the queued text and digit markers once.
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
    /// After 0.2 seconds, moves leechPow of power from the target to the attacker. Each side goes
    /// through ModifyPower separately, so any clamping applies to each side on its own. A negative
    /// leechPow reverses the direction.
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
                    current = new WaitForSeconds(0.2f);
                    state = 1;
                    return true;
                case 1:
                    state = -1;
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
    /// After 0.2 seconds, adds siphonpow to the attacker only. No power is taken from anyone.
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
    private sealed class ReviveDecaleRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;
        public HeroCombat owner;

        [DebuggerHidden]
        public ReviveDecaleRoutine(int initialState) => state = initialState;
        [DebuggerHidden]
        void IDisposable.Dispose() { }
        /// <summary>
        /// Waits two frames before adding heal markers, so revivals recorded in the meantime are
        /// included.
        /// </summary>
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
                    // Fighters that died again before the markers show get no heal marker.
                    foreach (var target in combat.revivedDuringClash)
                        if (!target.IsDead()) { combat.AddHealDecale(target); }
                    return false;
            }
        }
        object System.Collections.Generic.IEnumerator<object>.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return current; } }
        [global::System.Diagnostics.DebuggerHiddenAttribute]
        void IEnumerator.Reset() { throw new global::System.NotSupportedException(); }
        object IEnumerator.Current { [global::System.Diagnostics.DebuggerHiddenAttribute] get { return current; } }
    }
}
