/*
 * Answers which characters and skills are usable in the current HeroCombat state, and draws the
 * deployment picker. Target queries briefly rewrite shared fields: character positions, chainPhase
 * and extraMovePos. They restore them afterwards, so results describe a hypothetical move without
 * leaving it applied. Selecting a skill runs in a fixed order: reset, boost resolution through
 * GetBoostSkill, position highlighting, then optional re-targeting or auto-targeting.
 * GetSkillEnabledDetails returns the first failing reason, so its check order decides which reason
 * is reported.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class HeroCombat : MonoBehaviour {
  /// <summary>
  /// Lists the targets the skill could reach if the character stood at the given position during
  /// chain phase 2. It simulates that move and asks GetAvailablePositionsForSkill for each
  /// candidate.
  /// </summary>
  public List<CombatCharacter> GetAvailableTargetListFromPositionSkillPhase2(
    CombatCharacter character,
    CombatPosition position,
    Skill skill) {
    // Kept so the simulated swap can be undone before returning.
    int originalPosition = character.position;
    CombatCharacter characterAtPosition = this.GetCharacterAtPosition(position);
    // Any occupant of the destination takes the character's old slot. For example, a character at
    // 1 moving to 3 puts the occupant of 3 at 1.
    if (characterAtPosition != null)
      characterAtPosition.position = character.position;
    character.position = position.position;
    int chainPhase = this.chainPhase;
    // GetAvailablePositionsForSkill is queried with these fields overwritten. The locals shadow
    // the fields and hold the old values for restoration.
    this.chainPhase = 2;
    CombatPosition extraMovePos = this.extraMovePos;
    this.extraMovePos = position;
    List<CombatCharacter> availableTargetListFromPositionSkillPhase2 =
      new List<CombatCharacter>();
    foreach (CombatCharacter target in this.characters) {
      // Friendly skills consider only same-player characters and enemy skills only the other side.
      // A skill that is neither yields an empty list.
      if (skill.IsFriendly() && target.player == character.player ||
          skill.IsEnemy() && target.player != character.player) {
        if (!target.IsMarkedToKill() && !target.IsDead()) {
          foreach (CombatPosition reachable in this
                     .GetAvailablePositionsForSkill(character, skill, null, true)) {
            // A target is added once for each reachable position that equals its position.
            if (reachable == this.GetCharacterPosition(target))
              availableTargetListFromPositionSkillPhase2.Add(target);
          }
        }
      }
    }
    this.chainPhase = chainPhase;
    this.extraMovePos = extraMovePos;
    if (characterAtPosition != null)
      characterAtPosition.position = character.position;
    character.position = originalPosition;
    return availableTargetListFromPositionSkillPhase2;
  }

  /// <summary>
  /// Clears all three evade caches. Only while in EvadeSelection does it re-pick an evade target,
  /// and it advances to SkillStart if no evading character remains.
  /// </summary>
  private void UpdateEvadePositions() {
    this.ClearAllEvadeCharPos();
    this.ClearAllAvailEvadePos();
    this.ClearAllUsedEvadePos();
    if (this.status != CombatStatus.EvadeSelection)
      return;
    this.SelectEvadeTargetPosition((CombatPosition)null);
    if (this.activeEvadeCharacter != null)
      return;
    this.status = CombatStatus.SkillStart;
  }

  /// <summary>
  /// Matches by UID, so any living combat unit wrapping the same character counts; dead units are
  /// ignored.
  /// </summary>
  public bool IsCharacterDeployed(Character character) {
    foreach (CombatCharacter unit in this.characters) {
      if (unit.IsAlive() && unit.character.GetUID() == character.GetUID())
        return true;
    }
    return false;
  }

  public bool IsCharacterMustDeploy(Character character) {
    return false;
  }

  /// <summary>
  /// Draws a grid of portrait buttons only while deployment is on standby. Clicking a portrait
  /// passes that character to DeploySelectCharacter.
  /// </summary>
  private void UpdateDeployment() {
    if (this.deploymentStatus != DeploymentStatus.Standby)
      return;
    // Tiles are 60x60 starting at (150, 50), stepping 62 across, all multiplied by Game.UIScale.
    float startX = 150f * Game.UIScale;
    float startY = 50f * Game.UIScale;
    float width = 60f * Game.UIScale;
    float height = 60f * Game.UIScale;
    float x = startX;
    float y = startY;
    // Player characters get green labels and non-player characters yellow labels.
    GUIStyle style1 = new GUIStyle(GUI.skin.label);
    style1.normal.textColor = new Color(0.7f, 1f, 0.7f, 0.75f);
    style1.alignment = TextAnchor.LowerLeft;
    style1.padding = new RectOffset(5, 5, 0, 5);
    GUIStyle style2 = new GUIStyle(GUI.skin.label);
    style2.normal.textColor = new Color(1f, 1f, 0.7f, 0.75f);
    style2.alignment = TextAnchor.LowerLeft;
    style2.padding = new RectOffset(5, 5, 0, 5);
    List<Character> playerChars = new List<Character>();
    List<Character> nonPlayerChars = new List<Character>();
    foreach (GameCharacter allCharacter in this.game.caravan.GetAllCharacters()) {
      if (allCharacter.player)
        playerChars.Add(allCharacter.character);
      else
        nonPlayerChars.Add(allCharacter.character);
    }
    // Sorting by name keeps the order stable between redraws. Player characters are laid out
    // before the others.
    playerChars.Sort((System.Comparison<Character>)((left, right) =>
      left.GetName().CompareTo(right.GetName())));
    nonPlayerChars.Sort((System.Comparison<Character>)((left, right) =>
      left.GetName().CompareTo(right.GetName())));
    foreach (Character character in playerChars) {
      // While invoking, nothing is drawn but x and y still advance, so the layout stays the same.
      if (!this.IsInvoking()) {
        if (GUI.Button(new Rect(x, y, width, height), character.GetDevImage()))
          this.DeploySelectCharacter(character);
        GUI.Label(new Rect(x, y, width, height), character.GetName(), style1);
      }
      x += width + 2f * Game.UIScale;
      // Wraps when the next tile would pass the right edge. With Screen.width 800 and width 60, it
      // wraps once x exceeds 740.
      if ((double) x > (double) Screen.width - (double) width) {
        x = startX;
        y += height + 2f * Game.UIScale;
      }
    }
    foreach (Character character in nonPlayerChars) {
      if (!this.IsInvoking()) {
        if (GUI.Button(new Rect(x, y, width, height), character.GetDevImage()))
          this.DeploySelectCharacter(character);
        GUI.Label(new Rect(x, y, width, height), character.GetName(), style2);
      }
      x += width + 2f * Game.UIScale;
      if ((double) x > (double) Screen.width - (double) width) {
        x = startX;
        y += height + 2f * Game.UIScale;
      }
    }
  }

  public bool IsSkillAvailable(CombatCharacter cchar, Skill skill, bool anyLevel = false) {
    if (cchar == null)
      return false;
    // A null skill skips this check and goes straight to matching against owned skills.
    if ((bool) (Object) skill && !skill.IsAvailable())
      return false;
    bool available = false;
    foreach (Skill characterSkill in cchar.gchar.GetSkills(true, false)) {
      // With anyLevel, a different level of the same skill also counts, via Skill.IsSameSkill.
      if ((Object) skill == (Object) characterSkill || anyLevel &&
          Skill.IsSameSkill(skill, characterSkill))
        available = true;
    }
    // Non-player units may also use the skills GetSkillsForCChar returns for their prowess, but
    // only on an exact match.
    if (!cchar.player && !available) {
      foreach (Skill skill1 in cchar.gchar.GetSkillsForCChar(cchar.prowess)) {
        if ((Object) skill == (Object) skill1)
          available = true;
      }
    }
    return available;
  }

  public bool IsSkillEnabled(CombatCharacter cchar, Skill skill) {
    return this.GetSkillEnabledDetails(cchar, skill) == SkillAvail.Avail;
  }

  /// <summary>
  /// Checks run in order and the first failure is returned. Tutorial restrictions come last, so
  /// resource and position failures take precedence.
  /// </summary>
  public SkillAvail GetSkillEnabledDetails(CombatCharacter cchar, Skill skill) {
    if (cchar == null || (Object) skill == (Object) null)
      return SkillAvail.NullReference;
    // A unit marked to kill is reported as NotEnoughVitality.
    if (cchar.IsMarkedToKill())
      return SkillAvail.NotEnoughVitality;
    // A self-scoped dependency is tested against stepChar rather than cchar.
    if ((Object) skill.dependency != (Object) null &&
        skill.dependencyScope == DependencyTarget.Self &&
        !skill.dependency.IsMet(this.stepChar.gchar, this.stepChar))
      return SkillAvail.DependencyNotMet;
    // With this perk the plain power check is skipped. Instead, vitality plus power must reach
    // cost plus 1. For example, vitality 2, power 1 and cost 3 gives 3 < 4, so NotEnoughVitality.
    bool vitalityPaysPower = cchar.gchar.perks.HasPerk(Perk.FindByUID("recspplJUxwKkuVaL"));
    if ((double) cchar.GetPower(true) < (double) skill.GetPowerCost(cchar) && !vitalityPaysPower)
      return SkillAvail.NotEnoughPower;
    if ((double) cchar.GetVitality(true) + (double) cchar.GetPower(true) <
        1.0 + (double) skill.GetPowerCost(cchar) & vitalityPaysPower)
      return SkillAvail.NotEnoughVitality;
    if (!cchar.IsMobile() && skill.group == SkillGroup.Movement)
      return SkillAvail.CharacterImmobilized;
    // Pre and Post extra-move skills also need at least one extra move position.
    if (skill.extraType == SkillExtraType.Pre || skill.extraType == SkillExtraType.Post) {
      if (this.GetAvailableExtraMovePosition(cchar, skill).Count == 0)
        return SkillAvail.NoAvailMovementTarget;
    }
    if (this.GetAvailablePositionsForSkill(cchar, skill).Count == 0)
      return SkillAvail.NoAvailPosition;
    if (this.anyTutorialCombat && cchar.player && Tutorial.status.disableAllPlayerSkill)
      return SkillAvail.DisabledByTutorial;
    // In the tutorial combats, specific characters (matched by UID) are limited to specific skills
    // in rounds 1 and 2. In round 1 of the first tutorial, one character may only move.
    if (this.tutorialCombat1) {
      if (this.roundcount == 1) {
        if (cchar.character.GetUID() == "recwzF7ddPAMPsFhh" && !skill.IsMove())
          return SkillAvail.DisabledByTutorial;
        if (cchar.character.GetUID() == "recjJ0jIPl4e6aI81" &&
            skill.GetUID() != "recss4Qb1iN7atHjB")
          return SkillAvail.DisabledByTutorial;
      } else if (this.roundcount == 2 && cchar.character.GetUID() == "recwzF7ddPAMPsFhh" &&
                 skill.GetUID() != "recs7gVnLUYzAlLeO")
        return SkillAvail.DisabledByTutorial;
    } else if (this.tutorialCombat2 && this.roundcount == 1 &&
               cchar.character.GetUID() == "recjJ0jIPl4e6aI81" &&
               skill.GetUID() != "recmytDrKlQn0d4Ns")
      return SkillAvail.DisabledByTutorial;
    return SkillAvail.Avail;
  }

  private bool IsSkillEnabledForPosition(CombatPosition cpos) {
    return cpos.availByType;
  }

  /// <summary>
  /// A slave exists only in the second move phase of skill usage: the character standing at
  /// firstMovePos.
  /// </summary>
  private CombatCharacter GetStepSlaveCharacter() {
    if (this.movePhase == 2 && this.status == CombatStatus.SkillUsage)
      return this.GetCharacterAtPosition(this.firstMovePos);
    return (CombatCharacter) null;
  }

  /// <summary>
  /// Decides whether a move from one position to another is allowed. Phase 1 also requires
  /// IsFriendlyNeighboringOtherAvail, and every phase requires both positions on the same side.
  /// </summary>
  private bool IsMoveSkillEnabledForPosition(CombatPosition from, CombatPosition target) {
    if (this.movePhase == 1 && !this.IsFriendlyNeighboringOtherAvail(from, target) ||
        from.player != target.player)
      return false;
    CombatCharacter characterAtPosition1 = this.GetCharacterAtPosition(target);
    // Occupants whose layout is not SinglePos cannot be displaced.
    if (characterAtPosition1 != null && characterAtPosition1.character.layout !=
        CharacterLayout.SinglePos)
      return false;
    // Staying in place is allowed only in phase 2.
    if (from.position == target.position)
      return this.movePhase == 2;
    CombatCharacter characterAtPosition2 = (CombatCharacter) null;
    if (this.movePhase == 2) {
      // In phase 2 the target must be near the character at firstMovePos.
      characterAtPosition2 = this.GetCharacterAtPosition(this.firstMovePos);
      if (!this.IsNearPosition(target, characterAtPosition2))
        return false;
    } else
      characterAtPosition2 = this.GetCharacterAtPosition(from);
    // In round 1 of the first tutorial, one character may only move to position 3.
    if (this.tutorialCombat1 && this.roundcount == 1 &&
        this.GetCharacterAtPosition(from).character.GetUID() == "recwzF7ddPAMPsFhh" &&
        target.position != 3)
      return false;
    // An empty target is always allowed. An occupied one is allowed only in phase 1, and only if
    // the occupant is mobile or downed.
    return characterAtPosition1 == null ||
           this.movePhase == 1 && (characterAtPosition1.IsMobile() || characterAtPosition1.IsDowned());
  }

  public void SelectSkill(Skill skill) {
    if (this.anyTutorialCombat && Tutorial.IsWaitForHoldAnyKey())
      return;
    this.ResetSkill(false);
    // curLevelSelectSkill holds the unboosted level; UpdateBoostSkill derives selectSkill from it.
    this.curLevelSelectSkill = this.stepChar.gchar.GetSkillCurLevel(skill, this.stepChar.prowess);
    this.UpdateBoostSkill();
    if (!this.simulate) {
      this.ClearAllSelectPos();
      this.SetSelectChar((CombatCharacter) null, true);
    }
    if (!this.simulate) {
      this.UpdateAvailablePositionsForSkill(skill, null);
      // Re-clicks the last hostile position if it is still availByType. Failing that, it re-clicks
      // the last friendly position if it is avail, and otherwise auto-targets only when the
      // setting is on.
      if (this.lastClickedPositionHostile != null && this.lastClickedPositionHostile.availByType)
        this.ClickOnPosition(this.lastClickedPositionHostile, true, false, true, true);
      else if (this.lastClickedPositionFriendly != null && this.lastClickedPositionFriendly.avail)
        this.ClickOnPosition(this.lastClickedPositionFriendly, true, false, true, true);
      else if (this.game.settings.pubSettings.combatAutoTarget)
        this.SelectFirstAvailableTarget();
    }
    this.combatLogStackMode = true;
  }

  public void UpdateBoostSkill() {
    this.selectSkill = this.GetBoostSkill(this.curLevelSelectSkill);
    // With no previous target, or in one-click mode, the previous target is not reapplied.
    if (this.lastSelectedTarget == null || this.game.settings.pubSettings.combatOneClick)
      return;
    CombatPosition combatPosition = this.lastSelectedTarget;
    // The stored target is cleared and selections are reset before re-clicking, so the target is
    // reapplied under the new boosted skill.
    this.lastSelectedTarget = (CombatPosition) null;
    this.ClearAllSelectPos();
    this.ClickOnPosition(combatPosition, true, false, true, true);
  }

  public Skill GetBoostSkill(Skill skill) {
    Skill boostSkill = (Skill) null;
    if (!(bool) (Object) skill)
      return (Skill) null;
    // Boost applies only when IsBoostSkill holds, IsEnabledBoost returns 0 and the skill is not a
    // move. If there is no next level, the same skill is kept.
    if (this.IsBoostSkill() && this.IsEnabledBoost() == 0 && !skill.IsMove()) {
      boostSkill = this.stepChar.gchar.GetSkillNextLevel(skill);
      if (!(bool) (Object) boostSkill)
        boostSkill = skill;
    } else
      boostSkill = skill;
    return boostSkill;
  }

  /// <summary>
  /// Moves the first cleanse effect that is neither DOT nor HOT to the front, and the rest keep
  /// their order. For example, [A, C1, B, C2] becomes [C1, A, B, C2]; a list without such an effect
  /// is unchanged.
  /// </summary>
  private void CleanseToFirstList(List<EffectProp> effectPropList) {
    EffectProp effectProp = (EffectProp) null;
    for (int index = 0; index < effectPropList.Count; ++index) {
      if (effectPropList[index].subcategory == EffectSubCategory.Cleanse &&
          effectPropList[index].category != EffectCategory.DOT &&
          effectPropList[index].category != EffectCategory.HOT) {
        effectProp = effectPropList[index];
        effectPropList.RemoveAt(index);
        // Stopping here means only the first match moves, and the loop never continues over
        // shifted indices.
        break;
      }
    }
    if ((Object) effectProp != (Object) null)
      effectPropList.Insert(0, effectProp);
  }
}
