/*
 * Resolves one skill use from an attacker onto a single board field, both in live combat and in a
 * simulate mode that skips UI, logging, sounds and random picks. It first redirects line skills to
 * a different character, then handles overwatch and summoning, and reads the block, evade and
 * resist outcomes already stored on the target. Next it applies each skill effect after immunity
 * and resistance checks, rewrites the initiative queue for action-count effects, and deals instant
 * damage or healing. Push and pull become queued after-clash actions, perks react to damage, and
 * the combat log is built from flags gathered along the way. Text decales collected during the
 * call are shown at once, or through a coroutine when the skill needs time before the clash.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class HeroCombat : MonoBehaviour
{
    /// <summary>
    /// Runs top to bottom with only one early return, in the decale step at the very end. The
    /// target may be null when the field is empty, so most later steps check target != null,
    /// blocked, evaded and simulate. The effect loop sets flags such as stun, push, pull and
    /// control, and these are read only after damage and push or pull have been queued, so the
    /// order of the blocks matters.
    /// </summary>
    private void ExecuteSkill(CombatCharacter attacker, Skill skill, CombatPosition targetPos)
    {
        // Shared buffer for every combat log line built here; each use fetches a template, fills
        // its placeholders and then passes the text to CombatLog.
        string log;
        // Set when AddEffect accepts an effect on the target character; together with addedEffects
        // it gates stun, withdraw and immobilize and the "SkillEffect" summary line.
        bool effectAddedToCharacter = false;
        List<EffectProp> addedEffects = new List<EffectProp>();
        // Effects whose duration is Attack are never passed to AddEffect; they are only collected
        // here so the summary can report "SkillEffectExtra" when nothing else happened.
        List<EffectProp> attackEffects = new List<EffectProp>();
        // Set by an overwatch setup or when AddEffect on the field succeeds; it triggers the field
        // log written after the reflex effects.
        bool effectAddedToField = false;
        bool hiddenTarget = false;
        // Only live runs assign the spawned Character; the simulated branch leaves it null, so the
        // "SummonedOnField" summary never appears in simulation.
        Character summonedCharacter = null;

        // The verbose trace and the decale reset are skipped in simulation because nothing is
        // drawn there; textDecales is emptied before any block, evade or damage step adds to it.
        if (!simulate)
            CombatVerboseLog("execute " + skill.GetName() + " on field " + GetPositionName(targetPos, false), true, "");

        // Text-Dekale leeren
        if (!simulate)
            textDecales.Clear();

        // Ziel-Charakter abrufen
        CombatCharacter target = GetCharacterAtPosition(targetPos);

        // LineFarthest/LineForemost Logik
        if (target != null && target.character.layout == CharacterLayout.SinglePos)
        {
            // Only single-position characters are redirected. LineFarthest moves a front-row hit
            // to the character behind, if there is one, and LineForemost moves a back-row field to
            // the character in front. Example: aiming at a front-row character with an ally behind
            // it makes that ally the target, while targetPos keeps the original field for logs and
            // field effects.
            if (skill.target == SkillTarget.LineFarthest && IsFrontRow(target) && GetCharacterBehindOf(target) != null)
                target = GetCharacterBehindOf(target);

            if (skill.target == SkillTarget.LineForemost && IsBackRow(targetPos) && GetCharacterFrontOf(target) != null)
                target = GetCharacterFrontOf(target);
        }

        // Overwatch Setup
        if (target == null && skill.group == SkillGroup.Overwatch)
        {
            // An empty field under an Overwatch skill stores the attacker and skill in the field's
            // overwatch slot instead of resolving a hit; all later character handling then sees
            // target == null and is skipped.
            targetPos.overwatch.cchar = attacker;
            targetPos.overwatch.skill = skill;
            effectAddedToField = true;
            // Decides whether the field log written later uses the hidden wording, which leaves
            // out the field name.
            hiddenTarget = IsHiddenTarget(skill, attacker);
        }

        // Summon: zufälligen Charakter aus der Spawn-Liste platzieren
        if (skill.group == SkillGroup.Summon && targetPos != GetCharacterPosition(stepChar))
        {
            // The summon is skipped when targetPos is the field of stepChar. Live runs pick a
            // random spawn entry, deploy it and set waitForTurn on whatever now stands on the
            // field; simulation always uses spawn[0] through SummonSimulatedCharacter, so
            // simulated results do not depend on a random pick.
            if (!simulate)
            {
                // UnityEngine.Random.Range with int bounds excludes the upper bound, so the index
                // runs from 0 to Count - 1; an empty spawn list fails on this index, as does
                // spawn[0] in the simulated branch.
                summonedCharacter = skill.spawn[UnityEngine.Random.Range(0, skill.spawn.Count)];
                summonedCharacter.SetGameCharacter(null);
                DeployCharacter(summonedCharacter, targetPos, false, null, true);

                // The deployed character is read back from the field rather than taken from
                // summonedCharacter, and the null check covers a deploy that left the field empty.
                CombatCharacter spawnedChar = GetCharacterAtPosition(targetPos);
                if (spawnedChar != null)
                    spawnedChar.waitForTurn = true;
            }
            else
            {
                SummonSimulatedCharacter(skill.spawn[0], targetPos, false, null);
            }
        }

        // SummonSingle: vorhandenen Charakter gleicher Archetype ersetzen
        if (skill.group == SkillGroup.SummonSingle && targetPos != GetCharacterPosition(stepChar))
        {
            // Holds the first character on the attacker's own side that shares an archetype with
            // any spawn entry. It is destroyed before the new summon is placed, so an earlier
            // summon of that archetype is replaced rather than joined. Example: an existing spawn
            // of the same archetype on another field is removed with CharKillType.Destroy and the
            // new one appears on targetPos.
            CombatCharacter sameArchetypeChar = null;

            foreach (CombatPosition pos in allPos)
            {
                if (pos.player == attacker.player)
                {
                    CombatCharacter currentChar = GetCharacterAtPosition(pos);
                    if (currentChar != null)
                    {
                        foreach (Character spawn in skill.spawn)
                        {
                            if (CharactersHaveSameArchetype(currentChar.character, spawn))
                            {
                                sameArchetypeChar = currentChar;
                                // This break only leaves the spawn loop; the check below also
                                // leaves the field loop, so the scan stops at the first match in
                                // allPos order.
                                break;
                            }
                        }
                    }
                }

                if (sameArchetypeChar != null)
                    break;
            }

            // Runs in both live and simulated modes, so a simulation also reflects the removal of
            // the earlier summon.
            if (sameArchetypeChar != null)
                KillCharacter(sameArchetypeChar, CharKillType.Destroy, false, false);

            if (!simulate)
            {
                // Same random pick, deploy and waitForTurn handling as the plain Summon branch,
                // now on a side from which any same-archetype character has already been removed.
                summonedCharacter = skill.spawn[UnityEngine.Random.Range(0, skill.spawn.Count)];
                summonedCharacter.SetGameCharacter(null);
                DeployCharacter(summonedCharacter, targetPos, false, null, true);

                CombatCharacter spawnedChar = GetCharacterAtPosition(targetPos);
                if (spawnedChar != null)
                    spawnedChar.waitForTurn = true;
            }
            else
            {
                SummonSimulatedCharacter(skill.spawn[0], targetPos, false, null);
            }
        }

        // Block/Evade
        bool blocked = false;
        bool evaded = false;
        // Takes the value of the first successful resist test whose type equals the skill's damage
        // type; it stays 0 when none passes and is handed to InstantDamageCharacter.
        int resistValue = 0;

        // Block and evade are not rolled here; defendType, defendSuccess and the defend random and
        // test values are read from the target as they were stored on it.
        if (target != null)
        {
            // BLOCK
            if (target.defendType == DefendType.Block)
            {
                // A successful block sets blocked, which later stops the hit animation and the
                // diminish-effect removal and is passed into InstantDamageCharacter; damage is
                // still computed with that flag.
                if (target.defendSuccess)
                {
                    blocked = true;

                    if (!simulate)
                    {
                        // When the skill needs time before the clash, the defend animation, block
                        // decale and armor sound are handed to a coroutine; otherwise they play
                        // immediately. The same check at the end of the method chooses between
                        // delayed and immediate decale display.
                        if (SkillNeedsTimeBeforeClash(skill))
                        {
                            StartCoroutine(new ClashEffectRoutine(0) { owner = this, targetChar = target, animType = AnimType.Defend, sfx = SfxCategory.Armor, decale = DecaleType.Block });
                        }
                        else
                        {
                            SetAnimPhase(target, AnimType.Defend, 0f, false, false);
                            textDecales.Add(new TextDecale(target, DecaleType.Block, 0, DigitColor.None, false));
                            target.character.PlaySfx(SfxCategory.Armor, 0f);
                        }
                    }

                    // HitsBackOnBlock Counter-Attack
                    foreach (ActiveEffect counterEffect in target.activeEffects)
                    {
                        // Only active effects of the HitsBackOnBlock kind can trigger a counter,
                        // and each one is processed separately, so several such effects can queue
                        // several counters from a single block.
                        if (counterEffect.effect.subcategory != EffectSubCategory.HitsBackOnBlock)
                            continue;

                        List<Skill> availCounterSkills = new List<Skill>();
                        foreach (Skill cskill in target.character.skills)
                        {
                            // Every available non-move, non-mediate skill is collected, and the
                            // counter only fires if one of them has an anim that matches the
                            // effect's linkTo.
                            if (IsSkillAvailable(target, cskill, true) && !cskill.IsMove() && !cskill.mediate)
                            {
                                // GetSkillCurLevel with argument 1 maps each skill to the version
                                // held by the game character; the Contains check keeps duplicates
                                // out when two skills map to the same entry.
                                Skill curLevelSkill = target.gchar.GetSkillCurLevel(cskill, 1);
                                if (!availCounterSkills.Contains(curLevelSkill))
                                    availCounterSkills.Add(curLevelSkill);
                            }
                        }

                        // Sorting by anim ID fixes which skill is picked first when several
                        // available skills share the linked anim.
                        Skill.SortSkillsByAnimID(ref availCounterSkills);
                        // Roles are swapped for the counter: the blocking target becomes the
                        // attacker and the original attacker becomes the target.
                        CounterAttack counter = new CounterAttack { Attacker = target, Target = attacker };

                        // Finde passende Skill (Anim 1-4)
                        foreach (Skill cskill in availCounterSkills)
                        {
                            // Each counter effect links to one of four skill anim slots; the first
                            // sorted skill whose anim equals the linked slot is chosen, and with
                            // no match counter.Skill stays null.
                            if (cskill.anim == AnimType.Skill1 && counterEffect.effect.linkTo == EffectLink.Skill1 ||
                                cskill.anim == AnimType.Skill2 && counterEffect.effect.linkTo == EffectLink.Skill2 ||
                                cskill.anim == AnimType.Skill3 && counterEffect.effect.linkTo == EffectLink.Skill3 ||
                                cskill.anim == AnimType.Skill4 && counterEffect.effect.linkTo == EffectLink.Skill4)
                            {
                                counter.Skill = cskill;
                                break;
                            }
                        }

                        // Counter-Limit prüfen
                        if (target.countersUsed < counterEffect.skill.level)
                        {
                            // The level of the effect's skill caps how many counters the target
                            // may use, with countersUsed as the tally on the target. Example:
                            // level 2 lets the first two blocks counter and clears counter.Skill
                            // on the third.
                            target.countersUsed++;
                        }
                        else
                        {
                            counter.Skill = null;
                        }

                        // Counter-Angriff hinzufügen
                        if (counter.Skill != null)
                        {
                            // For a melee attack the counter needs only the original attacker in
                            // the front row; for any other skill type both characters must be in
                            // the front row. Example: a back-row ranged attacker is never
                            // countered, and "CounterAttackRangeFail" is logged instead.
                            bool addCounter = skill.type == SkillType.EMelee
                                ? IsFrontRow(counter.Target)
                                : IsFrontRow(counter.Attacker) && IsFrontRow(counter.Target);

                            if (addCounter)
                            {
                                bool availableSkillPosition;
                                bool availablePosition;

                                if (skill.type == SkillType.EMelee)
                                {
                                    // For melee, a skill reported as NoAvailPosition still
                                    // qualifies and the position test starts from the original
                                    // attacker's field; for other types the skill must be fully
                                    // Avail and the two fields are passed the other way round.
                                    // Both tests must pass before the counter goes into
                                    // counterAttacks.
                                    SkillAvail availEnabled = GetSkillEnabledDetails(counter.Attacker, counter.Skill);
                                    availableSkillPosition = availEnabled == SkillAvail.Avail || availEnabled == SkillAvail.NoAvailPosition;
                                    availablePosition = TestAvailablePosition(GetCombatPosition(counter.Target), counter.Attacker, counter.Skill, GetCombatPosition(counter.Attacker), false);
                                }
                                else
                                {
                                    availableSkillPosition = GetSkillEnabledDetails(counter.Attacker, counter.Skill) == SkillAvail.Avail;
                                    availablePosition = TestAvailablePosition(GetCombatPosition(counter.Attacker), counter.Attacker, counter.Skill, GetCombatPosition(counter.Target), false);
                                }

                                if (availableSkillPosition && availablePosition)
                                    counterAttacks.Add(counter);
                            }
                            else
                            {
                                // This line is not gated by simulate, unlike the block log below.
                                log = TextTemplate.GetText(TextTemplateType.CombatLog, "CounterAttackRangeFail", true);
                                String.Replace(ref log, "%attacker%", LogCharName(attacker));
                                String.Replace(ref log, "%target%", LogCharName(target));
                                String.Replace(ref log, "%skill%", SkillFormat(skill));
                                CombatLog(log, true, "");
                            }
                        }
                    }
                }

                // The template depends on blocked, so a failed block still logs its rolls under
                // "UseSkillNotBlocked"; %random1% and %test1% come from the field's accuracy roll,
                // %random2% and %test2% from the target's defend roll.
                if (!simulate)
                {
                    // Battle Log
                    log = TextTemplate.GetText(TextTemplateType.CombatLog, blocked ? "Block" : "UseSkillNotBlocked", true);
                    String.Replace(ref log, "%attacker%", LogCharName(attacker));
                    String.Replace(ref log, "%target%", LogCharName(target));
                    String.Replace(ref log, "%skill%", SkillFormat(skill));
                    String.Replace(ref log, "%random1%", targetPos.accuracyRandom);
                    String.Replace(ref log, "%test1%", targetPos.accuracySum);
                    String.Replace(ref log, "%random2%", target.defendRandom);
                    String.Replace(ref log, "%test2%", target.defendValue);
                    CombatLog(log, true, "");

                    // DOWN wenn nötig
                    if (attacker.IsDowned())
                    {
                        // Adds a down line for the attacker whenever IsDowned reports true at this
                        // point.
                        log = TextTemplate.GetText(TextTemplateType.CombatLog, "DownCharacter", true);
                        String.Replace(ref log, "%character%", LogCharName(attacker));
                        CombatLog(log, true, "");
                    }
                }
            }
            // EVADE
            else if (target.defendType == DefendType.Evade)
            {
                if (target.defendSuccess)
                {
                    evaded = true;

                    if (!simulate)
                    {
                        // A successful evade swaps clash end positions: the target ends on
                        // evadePosition and whoever stands there ends on the target's field.
                        // Example: a target on field A evading to an occupied field B makes the
                        // occupant of B finish its clash on A.
                        target.clash.endPosition = target.evadePosition;
                        CombatCharacter evadeSwitchChar = GetCharacterAtPosition(target.evadePosition);
                        if (evadeSwitchChar != null)
                            evadeSwitchChar.clash.endPosition = GetCharacterPosition(target);

                        if (SkillNeedsTimeBeforeClash(skill))
                        {
                            StartCoroutine(new ClashEffectRoutine(0) { owner = this, targetChar = target, animType = AnimType.Defend, sfx = SfxCategory.Cheer, decale = DecaleType.Evade });
                        }
                        else
                        {
                            SetAnimPhase(target, AnimType.Defend, 0f, false, false);
                            textDecales.Add(new TextDecale(target, DecaleType.Evade, 0, DigitColor.None, false));
                            target.character.PlaySfx(SfxCategory.Cheer, 0f);
                        }
                    }
                }

                // Logged whether the evade succeeded or not, with the same roll placeholders as
                // the block log.
                if (!simulate)
                {
                    log = TextTemplate.GetText(TextTemplateType.CombatLog, evaded ? "Evade" : "UseSkillNotEvaded", true);
                    String.Replace(ref log, "%attacker%", LogCharName(attacker));
                    String.Replace(ref log, "%target%", LogCharName(target));
                    String.Replace(ref log, "%skill%", SkillFormat(skill));
                    String.Replace(ref log, "%random1%", targetPos.accuracyRandom);
                    String.Replace(ref log, "%test1%", targetPos.accuracySum);
                    String.Replace(ref log, "%random2%", target.defendRandom);
                    String.Replace(ref log, "%test2%", target.defendValue);
                    CombatLog(log, true, "");
                }
            }

            // Resistenz gegen den Schadenstyp
            foreach (ResistTest resist in target.resistTests)
            {
                // Only a successful test counts, and the break keeps the first matching one.
                if (resist.type == skill.damageType && resist.success)
                {
                    resistValue = resist.value;
                    break;
                }
            }
        }

        // Treffer-Animation
        if (target != null && !blocked && !evaded && !skill.IsFriendly())
            SetAnimPhase(target, AnimType.Hit, 0f, false, true);

        // The flags and lists below are filled per effect in the loop and read only after damage
        // and push or pull handling.
        bool stun = false;
        bool withdraw = false;
        bool immobilize = false;
        bool push = false;
        bool pull = false;
        bool control = false;
        // Records at most one immunity type per blocked effect, for the "Immune" lines near the
        // end; switchImmunities does the same for the partner of a push or pull.
        List<EffectImmunityType> immunities = new List<EffectImmunityType>();
        // Neighbour that a push or pull would swap with; it keeps the value from the last push or
        // pull effect processed in the loop.
        CombatCharacter switchCharacter = null;
        bool switchImmune = false;
        List<EffectImmunityType> switchImmunities = new List<EffectImmunityType>();
        // Resist tests already logged for the target, so several effects sharing one resist type
        // produce a single line.
        List<ResistTest> loggedResists = new List<ResistTest>();
        bool cleansed = false;

        // ToList works on a copy, so whatever CleanseToFirstList does to the list leaves
        // skill.effects as it is.
        List<EffectProp> effects = skill.effects.ToList();
        CleanseToFirstList(effects);

        foreach (EffectProp effect in effects)
        {
            // Set for any Cleanse effect on a target that did not evade, before the immunity and
            // resist checks, so even a resisted or immune cleanse still clears the negative action
            // counter after the loop.
            if (!evaded && target != null && effect.subcategory == EffectSubCategory.Cleanse)
                cleansed = true;

            bool resisted = false;
            bool immune = false;

            // Immunität und Resistenz des Ziels
            if (!evaded && target != null && skill.effectTarget != SkillEffectTarget.Position && !skill.IsFriendly())
            {
                // Immunity and resistance only apply to hostile skills aimed at a character;
                // position-targeted and friendly skills skip both checks.
                foreach (ActiveEffect ae in target.activeEffects)
                {
                    if (ae.effect.subcategory != EffectSubCategory.Immunity)
                        continue;

                    // An effect is blocked when the target holds an Immunity effect sharing at
                    // least one immunity type with it, and only intersection[0] is recorded.
                    // Example: immunity to {Stun, Push} against an effect tagged {Push} records
                    // Push.
                    EffectImmunityType[] intersection = ae.effect.immunitytypes.Intersect(effect.immunitytypes).ToArray();
                    if (intersection.Count() > 0)
                    {
                        if (!immunities.Contains(intersection[0]))
                            immunities.Add(intersection[0]);
                        immune = true;
                        break;
                    }
                }

                // Resistenz-Check
                if (!immune)
                {
                    // The first resist test whose type equals the effect's resist type decides
                    // resisted; later tests of the same type are ignored because of the break.
                    foreach (ResistTest r in target.resistTests)
                    {
                        if (r.type != effect.resisttype)
                            continue;

                        resisted = r.success;

                        // Impediment-Check
                        bool impedimentCheck = r.type == EffectResistType.Impediment
                            && (skill.IsPush() && target.IsBackRow()
                                && GetCharacterFrontOf(target) != null
                                && !GetCharacterFrontOf(target).IsMobile()
                                || skill.IsPull() && target.IsFrontRow()
                                && GetCharacterBehindOf(target) != null
                                && !GetCharacterBehindOf(target).IsMobile());

                        // The log line is suppressed for Impediment when a push skill hits a
                        // back-row target whose front neighbour is not mobile, or a pull skill
                        // hits a front-row target whose rear neighbour is not mobile; the resist
                        // result itself still counts.
                        if (!simulate && !loggedResists.Contains(r) && !impedimentCheck)
                        {
                            log = TextTemplate.GetText(TextTemplateType.CombatLog, r.success ? "Resist" : "ResistFail", true);
                            String.Replace(ref log, "%target%", LogCharName(target));
                            String.Replace(ref log, "%resisttype%", effect.resisttype.ToString());
                            String.Replace(ref log, "%skill%", SkillFormat(skill));
                            String.Replace(ref log, "%random%", r.random);
                            String.Replace(ref log, "%test%", r.value);
                            CombatLog(log, true, "");
                            loggedResists.Add(r);
                        }
                        break;
                    }
                }
            }

            // Push/Pull: Partner-Charakter für den Tausch
            if (effect.subcategory == EffectSubCategory.Push || effect.subcategory == EffectSubCategory.Pull)
            {
                // The partner is the character behind a front-row target or in front of a back-row
                // one.
                if (IsFrontRow(target))
                    switchCharacter = GetCharacterBehindOf(target);
                else if (IsBackRow(target))
                    switchCharacter = GetCharacterFrontOf(target);

                // Skip wenn dasselbe bei Multi-Position Layout
                if (target.character.layout != CharacterLayout.SinglePos && target == switchCharacter)
                    switchCharacter = null;

                // A partner holding a matching Immunity sets switchImmune, which later sends the
                // push or pull into the blocked branch where both characters take damage instead
                // of moving.
                if (switchCharacter != null)
                {
                    // Immunitäts-Check für Switch-Charakter
                    foreach (ActiveEffect immEffect in switchCharacter.activeEffects)
                    {
                        if (immEffect.effect.subcategory != EffectSubCategory.Immunity)
                            continue;

                        EffectImmunityType[] intersection = immEffect.effect.immunitytypes.Intersect(effect.immunitytypes).ToArray();
                        if (intersection.Count() > 0)
                        {
                            if (!switchImmunities.Contains(intersection[0]))
                                switchImmunities.Add(intersection[0]);
                            switchImmune = true;
                            break;
                        }
                    }

                    // Resistenz-Check für Switch
                    if (!immune)
                    {
                        // The partner's resist test is read only when the target itself was not
                        // immune, and its success is OR-ed into resisted, so a resisting partner
                        // also stops the effect on the target. These lines are not de-duplicated
                        // through loggedResists.
                        foreach (ResistTest resist in switchCharacter.resistTests)
                        {
                            if (resist.type != effect.resisttype)
                                continue;

                            resisted = resisted || resist.success;

                            // Mirrors the target's Impediment rule from the partner's side: the
                            // log is skipped when the target it would trade places with is not
                            // mobile.
                            bool impedimentCheck = resist.type == EffectResistType.Impediment
                                && (skill.IsPush() && switchCharacter.IsBackRow() && target != null && !target.IsMobile()
                                    || skill.IsPull() && switchCharacter.IsFrontRow() && target != null && !target.IsMobile());

                            if (!simulate && !impedimentCheck)
                            {
                                log = TextTemplate.GetText(TextTemplateType.CombatLog, resist.success ? "Resist" : "ResistFail", true);
                                String.Replace(ref log, "%target%", LogCharName(switchCharacter));
                                String.Replace(ref log, "%resisttype%", effect.resisttype.ToString());
                                String.Replace(ref log, "%skill%", SkillFormat(skill));
                                String.Replace(ref log, "%random%", resist.random);
                                String.Replace(ref log, "%test%", resist.value);
                                CombatLog(log, true, "");
                            }
                            break;
                        }
                    }
                }
            }

            // Effekt auf Position oder Charakter anwenden
            if ((!evaded || skill.effectTarget == SkillEffectTarget.Position) && !resisted && !immune)
            {
                // Read before AddEffect, so the ACT handling below only runs when the effect is
                // new on the target; reapplying an effect the target already has leaves the queue
                // alone.
                bool hadEffect = target != null && target.HasEffect(effect);

                if (effect.duration != EffectDuration.Attack)
                {
                    // Both a character and a field application are attempted for each effect; each
                    // AddEffect reports whether it applied, so one effect can land on both and
                    // appear twice in addedEffects.
                    if (AddEffect(target, skill, null, effect, true, attacker))
                    {
                        effectAddedToCharacter = true;
                        addedEffects.Add(effect);
                    }

                    if (AddEffect(targetPos, skill, effect, attacker))
                    {
                        effectAddedToField = true;
                        addedEffects.Add(effect);
                    }
                }
                else
                {
                    attackEffects.Add(effect);
                }

                // Effect-Typ spezifische Flags
                switch (effect.subcategory)
                {
                    // These flags are set whenever the effect passed the checks above, even if
                    // AddEffect declined it or it has Attack duration; the later stun, withdraw
                    // and immobilize calls additionally require effectAddedToCharacter.
                    case EffectSubCategory.Stun:
                        stun = true;
                        break;
                    case EffectSubCategory.Withdraw:
                        withdraw = true;
                        break;
                    case EffectSubCategory.Immobilize:
                        immobilize = true;
                        break;
                    case EffectSubCategory.Push:
                        push = true;
                        break;
                    case EffectSubCategory.Pull:
                        pull = true;
                        break;
                    case EffectSubCategory.Control:
                        control = true;
                        break;
                }

                // Turn-Order-Modifikation
                if (effect.stat == EffectStat.ACT && !hadEffect && target != null && target.IsActive())
                {
                    // A negative mod removes queued turns. toRemove subtracts the magnitude
                    // already applied, which is held in negativeActionEffectOnCharacter. Example:
                    // a mod of -2 with an earlier -1 on record gives toRemove 1, so only one more
                    // turn is taken.
                    if (effect.mod.value < 0)
                    {
                        // NEGATIVES ACT: Entferne Aktionen aus Initiative
                        int negativeActions = Mathf.Abs(effect.mod.value);
                        int toRemove = negativeActions - Mathf.Abs(target.negativeActionEffectOnCharacter);

                        if (!simulate)
                        {
                            // Scanning from the end removes later turns first and keeps RemoveAt
                            // from shifting entries still to be visited; index 0 is skipped, so
                            // the head of the queue is never removed.
                            for (int i = combatUI.iniButtons.Count - 1; i >= 0; i--)
                            {
                                if (combatUI.iniButtons[i].cchar == target && i != 0 && toRemove > 0)
                                {
                                    UIInitiativeButton iniButton = combatUI.iniButtons[i];
                                    combatUI.iniButtons.RemoveAt(i);
                                    combatUI.DestroyIniicon(iniButton);
                                    toRemove--;
                                }
                            }
                        }

                        // toRemove is recomputed because the UI loop used it up; the same count is
                        // then taken from iniCharacters, again from the end and never at index 0,
                        // which keeps the turn list and the icon list in step.
                        toRemove = negativeActions - Mathf.Abs(target.negativeActionEffectOnCharacter);
                        for (int i = iniCharacters.Count - 1; i >= 0; i--)
                        {
                            if (iniCharacters[i] == target && i != 0 && toRemove > 0)
                            {
                                iniCharacters.RemoveAt(i);
                                toRemove--;
                            }
                        }

                        // When no entry for the target is left in the queue, its random initiative
                        // components are reset to 0.
                        if (!iniCharacters.Contains(target))
                        {
                            target.initiative_RandomComponent_AtTurn = 0;
                            target.inirandom = 0;
                        }

                        // Stores the raw negative value, so a later negative ACT removes only the
                        // difference and a later positive ACT can subtract it again.
                        target.negativeActionEffectOnCharacter = effect.mod.value;
                    }
                    else
                    {
                        // POSITIVES ACT: Füge Aktionen zur Initiative hinzu
                        int count = 0;
                        // Counts the target's pending turns, skipping index 0.
                        for (int i = 1; i < iniCharacters.Count; i++)
                        {
                            if (target == iniCharacters[i]) count++;
                        }

                        int maxActions = target.GetMaxActions();
                        // Turns to add = max actions + bonus - (actions used + turns already
                        // queued). Example: max 2, mod +1, used 1 and queued 1 gives 1 new turn.
                        int calculatedActions = maxActions + effect.mod.value - (target.usedActions + count);
                        int removedActions = Mathf.Abs(target.negativeActionEffectOnCharacter);

                        // Cleanse-Check
                        bool hasCleanse = skill.effects.Any(e => e.subcategory == EffectSubCategory.Cleanse);
                        if (hasCleanse)
                            target.negativeActionEffectOnCharacter = 0;

                        // When the skill also carries a cleanse, the stored negative value is
                        // cleared, and the removed turns are given back if GetMaxActions is below
                        // the character's base actions; without a cleanse they are taken off.
                        // Example: 1 calculated turn with a stored -1 and no cleanse gives 0.
                        // Negative results are clamped to 0.
                        if (removedActions > 0)
                        {
                            if (hasCleanse)
                            {
                                if (maxActions < target.character.actions)
                                    calculatedActions += removedActions;
                            }
                            else
                            {
                                calculatedActions -= removedActions;
                            }
                        }

                        if (calculatedActions < 0) calculatedActions = 0;

                        // Füge Aktionen hinzu wenn möglich
                        for (int k = 0; k < calculatedActions; k++)
                        {
                            // Obstacles get no extra turns. In simulation the turn is appended to
                            // the end; live, it is inserted at the index of the first character
                            // acting at time + 1, that is just before it, and a matching icon is
                            // created.
                            if (!target.IsObstacle())
                            {
                                if (simulate)
                                {
                                    iniCharacters.Add(target);
                                }
                                else
                                {
                                    int time = combatUI.TimeOfCharacterAppearenceInIniButtonList(target, target == attacker);

                                    // A time of 0 is raised to 1, so the search looks at time 2.
                                    // An index of -1 means no such character, and the turn is
                                    // appended; otherwise the index is clamped to at least 1 so
                                    // the head of the queue stays first.
                                    if (time == 0) time++;

                                    int index = combatUI.GetIndexOfFirstCharacterWithAction(time + 1, true);
                                    if (index == -1)
                                    {
                                        iniCharacters.Add(target);
                                        combatUI.CreateNewIinitiativeIcon(target, -1, false, false, target == attacker, false);
                                    }
                                    else
                                    {
                                        if (index < 1) index = 1;
                                        iniCharacters.Insert(index, target);
                                        combatUI.CreateNewIinitiativeIcon(target, index, true, false, true, false);
                                    }
                                }
                            }
                        }
                    }
                }

                // Any INI effect on an active target sets initiativeChangedLastTurn to 1, even
                // when the target already had that effect.
                if (effect.stat == EffectStat.INI && target != null && target.IsActive())
                    target.initiativeChangedLastTurn = 1;
            }
        }

        // Clears the stored negative ACT value after every effect has run, so later positive ACT
        // effects no longer subtract it.
        if (cleansed)
            target.negativeActionEffectOnCharacter = 0;

        // Each reflex effect goes through AddReflexEffect unless the target evaded; block,
        // resistance and immunity do not stop them here.
        foreach (EffectProp reflexEffect in skill.reflexEffects)
        {
            if (!evaded)
                AddReflexEffect(target, skill, reflexEffect, true, attacker);
        }

        // Log für Feld-Effekte
        if (!simulate && effectAddedToField)
        {
            // The hidden template has no %field% placeholder, so the field name stays out of the
            // log.
            if (hiddenTarget)
            {
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "UseSkillOnHiddenField", true);
                String.Replace(ref log, "%attacker%", LogCharName(attacker));
                String.Replace(ref log, "%skill%", SkillFormat(skill));
            }
            else
            {
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "UseSkillOnField", true);
                String.Replace(ref log, "%attacker%", LogCharName(attacker));
                String.Replace(ref log, "%skill%", SkillFormat(skill));
                String.Replace(ref log, "%field%", GetPositionName(targetPos, false));
            }
            CombatLog(log, true, "");
        }

        // Runs after all effects of this skill were added to the target.
        if (target != null)
            CharacterExecuteStatEffects(target, true, false);

        // Taunt and mark apply on a blocked hit as well, but not on an evade.
        if (target != null && !evaded && skill.IsTaunt())
            target.tauntedBy = attacker;

        if (target != null && !evaded && skill.IsMark())
            target.marked = true;

        // Nachziehen nach der Aktion
        CharacterPostAction postAction = null;
        // A Post extra action of MoveToBack or MoveToFront queues the character standing on
        // extraMovePos to move onto the attacker's field after the clash, unless it is downed or
        // stunned; with no character there, nothing is queued.
        if (skill != null
            && (skill.extraAction == SkillExtraAction.MoveToBack || skill.extraAction == SkillExtraAction.MoveToFront)
            && skill.extraType == SkillExtraType.Post)
        {
            CombatCharacter mover = GetCharacterAtPosition(extraMovePos);
            if (mover != null && !mover.IsDowned() && !mover.IsStunned())
                postAction = new CharacterPostAction(mover) { moveTo = GetCharacterPosition(attacker) };

            if (postAction != null)
                AddAfterClashAction("pull").charlist.Add(postAction);
        }

        // Schaden und Heilung
        int vitalityBefore = target != null ? target.GetVitality(true) : 0;
        bool critical = false;
        bool didDamage = false;
        bool didHeal = false;
        int damage = 0;
        int healing = 0;

        if (target != null && !blocked && !evaded)
        {
            // lastSkillDidDamage and the removal of both kinds of diminish effects happen for any
            // unblocked and unevaded hit, before damage is computed and even if the skill deals
            // none.
            lastSkillDidDamage = true;
            RemoveDiminishEffects(target, true);
            RemoveDiminishEffects(target, false);

            if (!simulate)
                combatUI.InvalidateUI();
        }

        // Damage runs on a block too, with blocked and resistValue passed in, and healing also
        // runs on a block; both are skipped on an evade.
        if (target != null && !evaded)
            didDamage = InstantDamageCharacter(attacker, target, skill, blocked, resistValue, ref damage, ref critical);

        if (target != null && !evaded)
            didHeal = InstantHealingCharacter(attacker, target, skill, ref healing);

        // A skill that both damages and heals only triggers this debug line; further down, the
        // damage branch takes priority over healing for results and decales.
        if (didDamage && didHeal)
            CombatDebug("instant damage and also healing defined on " + skill.GetName(), true);

        // Push/Pull ausführen
        if (target != null && !target.IsMarkedToDown())
        {
            // The attacker's push and pull flags mirror this skill, and a Post MoveToBack or
            // MoveToEmpty extra action also counts as a pull. The whole block is skipped when the
            // target is marked to go down.
            attacker.pushSkill = push;
            attacker.pullSkill = pull;

            if (skill != null
                && (skill.extraAction == SkillExtraAction.MoveToBack || skill.extraAction == SkillExtraAction.MoveToEmpty)
                && skill.extraType == SkillExtraType.Post)
                attacker.pullSkill = true;

            target.pushed = push;
            target.pulled = pull;

            // Only single-position characters are moved. A front-row target is pushed toward the
            // field behind it; a back-row target cannot be pushed and only gets a "PushOnBack"
            // line.
            if (push && target.character.layout == CharacterLayout.SinglePos)
            {
                AfterClashAction pushAction = AddAfterClashAction("push");
                CharacterPostAction charAction;
                CombatPosition behindPos = GetBehindOf(target);
                CombatCharacter behindChar = behindPos != null ? GetCharacterAtPosition(behindPos) : null;

                if (IsFrontRow(target))
                {
                    if (behindChar != null)
                    {
                        // The swap fails when the partner is immune, either character is immobile,
                        // or either is marked to go down. Then, if the target itself is mobile and
                        // not marked, both lose 1 vitality and the damage is queued for display;
                        // an immobile target causes neither damage nor a log line.
                        if (switchImmune || !behindChar.IsMobile() || behindChar.IsMarkedToDown() || !target.IsMobile() || target.IsMarkedToDown())
                        {
                            // Platz besetzt: beide nehmen Schaden
                            int targetDamage = 1;
                            int otherDamage = 1;

                            if (target.IsMobile() && !target.IsMarkedToDown())
                            {
                                ModifyVitality(target, -targetDamage);
                                target.turnTotalDamage += targetDamage;
                                target.skillResult.damage += targetDamage;

                                ModifyVitality(behindChar, -otherDamage);
                                behindChar.turnTotalDamage += otherDamage;
                                behindChar.skillResult.damage += otherDamage;

                                charAction = new CharacterPostAction(target);
                                charAction.damage = targetDamage;
                                charAction.showDamage = true;
                                pushAction.charlist.Add(charAction);

                                charAction = new CharacterPostAction(behindChar);
                                charAction.damage = otherDamage;
                                charAction.showDamage = true;
                                pushAction.charlist.Add(charAction);

                                log = TextTemplate.GetText(TextTemplateType.CombatLog, "PushBackReserverd", true);
                                String.Replace(ref log, "%character%", LogCharName(target));
                                String.Replace(ref log, "%field%", GetPositionName(behindPos, false));
                                String.Replace(ref log, "%attacker%", LogCharName(attacker));
                                String.Replace(ref log, "%damage%", LogDamage(targetDamage.ToString() + " DMG"));
                                CombatLog(log, true, "");
                            }
                        }
                        else
                        {
                            // Plätze tauschen
                            charAction = new CharacterPostAction(target);
                            // A free swap queues both moves in the push action: the target goes to
                            // the rear field and the partner takes the target's field. The log
                            // shows %damage% as 0.
                            charAction.moveTo = behindPos;
                            pushAction.charlist.Add(charAction);

                            charAction = new CharacterPostAction(behindChar);
                            // The partner moves into the target's current field.
                            charAction.moveTo = GetCharacterPosition(target);
                            pushAction.charlist.Add(charAction);

                            log = TextTemplate.GetText(TextTemplateType.CombatLog, "ForceSwitch", true);
                            String.Replace(ref log, "%characterFront%", LogCharName(target));
                            String.Replace(ref log, "%characterBack%", LogCharName(behindChar));
                            String.Replace(ref log, "%field%", GetPositionName(behindPos, false));
                            String.Replace(ref log, "%attacker%", LogCharName(attacker));
                            String.Replace(ref log, "%damage%", 0);
                            CombatLog(log, true, "");
                        }
                    }
                    else
                    {
                        // With the rear field empty, the target is queued to move there while
                        // holding its clash animation; the success line is logged only when it is
                        // mobile and not marked to go down.
                        charAction = new CharacterPostAction(target) { moveTo = behindPos, showDamage = false, holdClashAnim = true };
                        pushAction.charlist.Add(charAction);

                        if (target.IsMobile() && !target.IsMarkedToDown())
                        {
                            log = TextTemplate.GetText(TextTemplateType.CombatLog, "PushBackSuccess", true);
                            String.Replace(ref log, "%character%", LogCharName(target));
                            String.Replace(ref log, "%field%", GetPositionName(behindPos, false));
                            String.Replace(ref log, "%attacker%", LogCharName(attacker));
                            CombatLog(log, true, "");
                        }
                    }
                }
                else
                {
                    log = TextTemplate.GetText(TextTemplateType.CombatLog, "PushOnBack", true);
                    String.Replace(ref log, "%character%", LogCharName(target));
                    CombatLog(log, true, "");
                }
            }
            else if (pull && target.character.layout == CharacterLayout.SinglePos)
            {
                // A pull on a skill that is not single or line targeted is reported as an error
                // but still carried out.
                if (skill.target != SkillTarget.Single && skill.target != SkillTarget.LineFarthest && skill.target != SkillTarget.LineForemost)
                    Debug.LogError("Pull effect on multiple targets (" + skill.target.ToString() + ")");

                // Mirror of the push: a back-row target is pulled toward the field in front, with
                // the same blocked, swap and empty-field cases.
                AfterClashAction pullAction = AddAfterClashAction("pull");
                CharacterPostAction charAction;
                CombatPosition frontPos = GetFrontOf(target);
                CombatCharacter frontChar = frontPos != null ? GetCharacterAtPosition(frontPos) : null;

                if (IsBackRow(target))
                {
                    if (frontChar != null)
                    {
                        if (switchImmune || !frontChar.IsMobile() || frontChar.IsMarkedToDown() || !target.IsMobile() || target.IsMarkedToDown())
                        {
                            // Platz besetzt: beide nehmen Schaden
                            int otherDamage = 1;
                            int targetDamage = 1;

                            if (target.IsMobile() && !target.IsMarkedToDown())
                            {
                                ModifyVitality(target, -targetDamage);
                                target.turnTotalDamage += targetDamage;
                                target.skillResult.damage += targetDamage;

                                ModifyVitality(frontChar, -otherDamage);
                                frontChar.turnTotalDamage += otherDamage;
                                frontChar.skillResult.damage += otherDamage;

                                charAction = new CharacterPostAction(target);
                                charAction.damage = targetDamage;
                                charAction.showDamage = true;
                                pullAction.charlist.Add(charAction);

                                charAction = new CharacterPostAction(frontChar);
                                charAction.damage = otherDamage;
                                charAction.showDamage = true;
                                pullAction.charlist.Add(charAction);

                                log = TextTemplate.GetText(TextTemplateType.CombatLog, "PullFrontReserved", true);
                                String.Replace(ref log, "%character%", LogCharName(target));
                                String.Replace(ref log, "%field%", GetPositionName(frontPos, false));
                                String.Replace(ref log, "%attacker%", LogCharName(attacker));
                                String.Replace(ref log, "%damage%", LogDamage(targetDamage.ToString() + " DMG"));
                                CombatLog(log, true, "");
                            }
                        }
                        else
                        {
                            // Plätze tauschen
                            charAction = new CharacterPostAction(target);
                            charAction.moveTo = frontPos;
                            pullAction.charlist.Add(charAction);

                            charAction = new CharacterPostAction(frontChar);
                            // The field behind frontPos is where the back-row target stands, so
                            // the two characters trade places.
                            charAction.moveTo = GetBehindOf(frontPos);
                            pullAction.charlist.Add(charAction);

                            log = TextTemplate.GetText(TextTemplateType.CombatLog, "ForceSwitch", true);
                            String.Replace(ref log, "%characterBack%", LogCharName(target));
                            String.Replace(ref log, "%characterFront%", LogCharName(frontChar));
                            String.Replace(ref log, "%field%", GetPositionName(frontPos, false));
                            String.Replace(ref log, "%attacker%", LogCharName(attacker));
                            String.Replace(ref log, "%damage%", 0);
                            CombatLog(log, true, "");
                        }
                    }
                    else
                    {
                        charAction = new CharacterPostAction(target);
                        charAction.moveTo = frontPos;
                        charAction.showDamage = false;
                        charAction.holdClashAnim = true;
                        pullAction.charlist.Add(charAction);

                        if (target.IsMobile() && !target.IsMarkedToDown())
                        {
                            log = TextTemplate.GetText(TextTemplateType.CombatLog, "PullFrontSuccess", true);
                            String.Replace(ref log, "%character%", LogCharName(target));
                            String.Replace(ref log, "%field%", GetPositionName(frontPos, false));
                            String.Replace(ref log, "%attacker%", LogCharName(attacker));
                            CombatLog(log, true, "");
                        }
                    }
                }
                else
                {
                    log = TextTemplate.GetText(TextTemplateType.CombatLog, "PullOnFront", true);
                    String.Replace(ref log, "%character%", LogCharName(target));
                    CombatLog(log, true, "");
                }
            }
        }

        // Stun, withdraw and immobilize take effect only when an effect landed on the character
        // and the skill neither pushed nor pulled.
        if (effectAddedToCharacter && stun && !push && !pull)
            StunCharacter(target);

        if (effectAddedToCharacter && withdraw && !push && !pull)
            WithDrawCharacter(target);

        if (effectAddedToCharacter && immobilize && !push && !pull)
            ImmobilizeCharacter(target);

        if (didDamage)
        {
            // turnTotalDamage receives the measured vitality drop, while skillResult.damage
            // receives the computed damage; the two are kept apart and need not match.
            int vitalityLoss = vitalityBefore - target.GetVitality(true);
            target.turnTotalDamage += vitalityLoss;
            target.skillResult.damage += damage;
            target.skillResult.critical = critical;

            // Perk: Heilung bei Nahkampftreffer
            if (damage > 0 && attacker != null && attacker.gchar.perks.HasPerk(Perk.FindByUID("recLLfoKAyIkezzfp")) && skill.type == SkillType.EMelee)
            {
                // Each perk is looked up by UID on every damaging hit. This one returns 1 vitality
                // to the attacker after melee damage above 0, with a healing digit shown in live
                // runs.
                int healAmount = 1;
                attacker.skillResult.healing += healAmount;
                ModifyVitality(attacker, healAmount);

                if (!simulate)
                    textDecales.Add(new TextDecale(attacker, DecaleType.Digit, healAmount, DigitColor.Healing, false));
            }

            // Perk: Effekte bei Nahkampftreffer
            if (damage > 0 && attacker != null && attacker.gchar.perks.HasPerk(Perk.FindByUID("recB8bJta5UFQ3Qm9")) && skill.type == SkillType.EMelee)
            {
                // Adds two fixed effects, looked up by UID, to the attacker after melee damage
                // above 0, with no source skill or source character.
                AddEffect(attacker, null, null, EffectProp.FindByUID("recx4h8cOfMTZ0WxA"), true, null);
                AddEffect(attacker, null, null, EffectProp.FindByUID("recF8O3eW4dbfjoRt"), true, null);
            }

            // Perk: Macht vom Ziel abziehen
            if (damage > 0 && attacker != null && attacker.gchar.perks.HasPerk(Perk.FindByUID("recFCIbmoyPjkuYWk")) && target.GetPower(true) > 0)
            {
                // Leeches 1 power through LeechPowerRoutine when the target has power; this perk
                // is not limited to melee. The coroutine starts in simulation as well, and only
                // the decales are skipped there.
                int powerAmount = 1;
                StartCoroutine(new LeechPowerRoutine(0) { owner = this, attacker = attacker, targetChar = target, leechPow = powerAmount });

                if (!simulate)
                {
                    textDecales.Add(new TextDecale(attacker, DecaleType.Digit, powerAmount, DigitColor.PowerPlus, false));
                    textDecales.Add(new TextDecale(target, DecaleType.Digit, powerAmount, DigitColor.PowerMinus, false));
                }
            }

            // Perk: Anteil des Schadens als Macht
            if (damage > 0 && attacker != null && attacker.gchar.perks.HasPerk(Perk.FindByUID("rec7Dw5ZcisEHE1YD")))
            {
                // Converts 20% of the damage, rounded, into power. Example: damage 7 gives 1.4, so
                // 1; damage 2 gives 0.4, so 0 and nothing happens. Not limited to melee.
                int siphonAmount = Mathf.Max(0, Mathf.RoundToInt(damage * 0.2f));
                if (siphonAmount > 0)
                {
                    StartCoroutine(new SiphonPowerRoutine(0) { owner = this, attacker = attacker, siphonpow = siphonAmount });

                    if (!simulate)
                        textDecales.Add(new TextDecale(attacker, DecaleType.Digit, siphonAmount, DigitColor.PowerPlus, false));
                }
            }

            if (!simulate)
            {
                // The damage digit is shown even when damage is 0; blood, groan and critical
                // sounds play only when damage is above 0.
                textDecales.Add(new TextDecale(target, DecaleType.Digit, damage, DigitColor.Damage, false));

                if (critical)
                    textDecales.Add(new TextDecale(target, DecaleType.Critical, 0, DigitColor.None, false));

                if (damage > 0)
                {
                    if (critical)
                        PlaySfx(SfxAsset.Critical, CombatTweak.CriticalSoundDelay, 1f);

                    PlaySfx(SfxAsset.Blood, CombatTweak.BloodSoundDelay, 1f);
                    target.character.PlaySfx(SfxCategory.Groan, CombatTweak.GroanSoundDelay);
                }
            }
        }
        else if (didHeal)
        {
            // Reached only when didDamage is false, so a skill defining both damage and healing
            // shows only the damage.
            target.skillResult.healing += healing;

            if (!simulate)
            {
                textDecales.Add(new TextDecale(target, DecaleType.Digit, healing, DigitColor.Healing, false));

                if (healing > 0)
                    target.character.PlaySfx(SfxCategory.Cheer, CombatTweak.CheerSoundDelay);
            }
        }

        // Immunitäten loggen
        if (immunities.Count > 0 && !simulate)
        {
            // One "Immune" line is written per recorded immunity type, not per blocked effect.
            foreach (EffectImmunityType immunityType in immunities)
            {
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "Immune", true);
                String.Replace(ref log, "%target%", LogCharName(target));
                String.Replace(ref log, "%immunetype%", immunityType.ToString());
                String.Replace(ref log, "%skill%", SkillFormat(skill));
                CombatLog(log, true, "");
            }
        }

        if (switchImmunities.Count > 0 && !simulate)
        {
            foreach (EffectImmunityType immunityType in switchImmunities)
            {
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "Immune", true);
                // Names switchCharacter as it stood after the last push or pull effect in the
                // loop.
                String.Replace(ref log, "%target%", LogCharName(switchCharacter));
                String.Replace(ref log, "%immunetype%", immunityType.ToString());
                String.Replace(ref log, "%skill%", SkillFormat(skill));
                CombatLog(log, true, "");
            }
        }

        // Zusammenfassung im Kampflog
        if (!simulate)
        {
            string targetName;

            // Only one summary line is written, checked in this order: effects added to the
            // character, then a summon, then Attack-duration effects on a hit that did no damage
            // or healing and was neither evaded nor hidden.
            if (effectAddedToCharacter && addedEffects.Count > 0)
            {
                targetName = target.GameName();
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "SkillEffect", true);
                String.Replace(ref log, "%skill%", SkillFormat(skill));
                String.Replace(ref log, "%target%", targetName);
                String.Replace(ref log, "%effectlist%", CombatCharacter.FormatEffects(addedEffects, Colorize.None, ", ", EffectCategory.None, null, null));
                CombatLog(log, true, "");
            }
            else if (summonedCharacter != null)
            {
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "SummonedOnField", true);
                String.Replace(ref log, "%character%", LogCharName(GetCharacterAtPosition(targetPos)));
                String.Replace(ref log, "%field%", GetPositionName(targetPos, false));
                CombatLog(log, true, "");
            }
            else if (!didDamage && !didHeal && !evaded && !hiddenTarget && attackEffects.Count > 0)
            {
                // With no character on the field, the target name falls back to the field name.
                targetName = target != null ? target.GameName() : "field " + GetPositionName(targetPos, false);
                log = TextTemplate.GetText(TextTemplateType.CombatLog, "SkillEffectExtra", true);
                String.Replace(ref log, "%skill%", SkillFormat(skill));
                String.Replace(ref log, "%target%", targetName);
                CombatLog(log, true, "");
            }
        }

        // Control: Ziel übernehmen oder zufällig bewegen
        if (control && !controlSkill.active && target.IsMobile())
        {
            // Control only starts when no control is already active and the target can move. Live,
            // the attacker and target are stored on controlSkill for later handling; in simulation
            // a move is picked and carried out right away.
            if (!simulate)
            {
                controlSkill.active = true;
                controlSkill.attacker = attacker;
                controlSkill.target = target;
            }
            else
            {
                // A plain move is the default. When extraMovePos is unset and the target has a row
                // preference, a melee-preferring target moves backward and a ranged-preferring one
                // moves forward if such moves exist; the ranged check wins when both apply.
                Skill moveSkill = Skill.GetMove();

                if (extraMovePos == null && target.character.HasRowPreference())
                {
                    if (target.character.IsMeleePreference() && GetRandomMoveTarget(target, Skill.GetMoveBackward()).Count > 0)
                        moveSkill = Skill.GetMoveBackward();

                    if (target.character.IsRangedPreference() && GetRandomMoveTarget(target, Skill.GetMoveForward()).Count > 0)
                        moveSkill = Skill.GetMoveForward();
                }

                // The first candidate replaces extraMovePos; with no candidate, any earlier
                // extraMovePos is kept and used for the move.
                List<CombatPosition> moveTargets = GetRandomMoveTarget(target, moveSkill);
                if (moveTargets.Count > 0)
                    extraMovePos = moveTargets[0];

                if (extraMovePos != null)
                    MoveCharacter(target, extraMovePos, true);
            }
        }

        // With a delay before the clash, the decales are shown by ShowDecalesRoutine and the
        // method returns; otherwise plain and digit decales are shown right away.
        if (SkillNeedsTimeBeforeClash(skill))
        {
            StartCoroutine(new ShowDecalesRoutine(0) { owner = this });
            return;
        }

        ShowTextDecales();
        ShowDigitTextDecales();
    }
}
