/*
 * Fills one skill card in the UI for a character's skill. SetSkill stores the character, the base
 * skill and a level to show, then calls ApplySkill. ApplySkill is the one refresh path: it
 * resolves the skill at displayedSkillLevel into the skill field and writes the name, description
 * and combat numbers into text labels. It then runs three icon setters, which toggle the
 * attack-type, targeting and special-effect icons and register their tooltip text. The prev/next
 * level buttons only change displayedSkillLevel and call ApplySkill again, so every view of the
 * card is rebuilt from gchar, baseSkill and the two level fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus.UI.Components;

namespace Vagrus.UI
{
    /// <summary>
    /// The labels, images, icon objects and buttons below are dereferenced without null checks
    /// whenever a skill is shown or cleared, so each must be assigned in the inspector.
    /// </summary>
    public class SkillDisplay : MonoBehaviour
    {
        /// <summary>
        /// labelDmgHeal shows "HEAL" when the displayed skill has positive maxhealing and "DMG"
        /// otherwise, including when no skill is shown.
        /// </summary>
        [Header("Stats")]
        [SerializeField] TextMeshProUGUI labelName;
        [SerializeField] TextMeshProUGUI labelDescription;
        [SerializeField] TextMeshProUGUI labelDamage;
        [SerializeField] TextMeshProUGUI labelPower;
        [SerializeField] TextMeshProUGUI labelAccuracy;
        [SerializeField] TextMeshProUGUI labelCritical;
        [SerializeField] TextMeshProUGUI labelDmgHeal;

        [Header("Attack type icons")]
        [SerializeField] Image skillTypeSingleImage;
        [SerializeField] Image skillTypeMultiImage1;
        [SerializeField] Image skillTypeMultiImage2;
        /// <summary>
        /// Type icons whose SkillType name starts with E are tinted hostileColor and all other
        /// handled types friendlyColor. The targeting icon picks between the same two colors with
        /// skill.IsFriendly() instead.
        /// </summary>
        [SerializeField] Color friendlyColor;
        [SerializeField] Color hostileColor;
        [SerializeField] Sprite spriteTypeMelee;
        [SerializeField] Sprite spriteTypeRanged;
        [SerializeField] Sprite spriteTypeMove;
        [SerializeField] Sprite spriteTypeSelf;
        [SerializeField] Sprite spriteTypeRangedLOS;
        /// <summary>
        /// Both FNeighboringOther and FNeighboringAny use this sprite; only their tooltip keys
        /// differ.
        /// </summary>
        [SerializeField] Sprite spriteTypeNeighbourAny;
        [SerializeField] Sprite spriteTypeRangedAny;
        [SerializeField] Sprite spriteTypeAll;
        [SerializeField] Sprite spriteTypeRangedOther;
        /// <summary>
        /// Hover target handed to tooltip.AddLink for the attack-type description.
        /// </summary>
        [SerializeField] GameObject skillTypeTooltip;

        /// <summary>
        /// One sprite per SkillTarget shape, filled in the inspector. Three instances exist, and
        /// skill.field chooses which one supplies the targeting sprite.
        /// </summary>
        [System.Serializable]
        public class TargetingIconCollection
        {
            public Sprite Single;
            public Sprite TwoInOneRow;
            public Sprite Square;
            public Sprite RowAny;
            public Sprite RowFront;
            public Sprite RowBack;
            public Sprite Line;
            public Sprite OneSide;
            public Sprite BothSides;            
        }

        [Header("Targeting icons")]
        [SerializeField] Image skillTargetImage;
        /// <summary>
        /// skillTargetCharacter is the default; SkillField.Empty selects skillTargetEmpty,
        /// SkillField.Any selects skillTargetAny, and every other field value falls back to the
        /// character set.
        /// </summary>
        [SerializeField] TargetingIconCollection skillTargetCharacter;
        [SerializeField] TargetingIconCollection skillTargetEmpty;
        [SerializeField] TargetingIconCollection skillTargetAny;
        [SerializeField] GameObject skillTargetTooltip;

        [Header("Special icons")]
        [SerializeField] GameObject buffIcon;
        [SerializeField] GameObject multiBuffIcon;
        [SerializeField] GameObject debuffIcon;
        [SerializeField] GameObject multiDebuffIcon;
        /// <summary>
        /// Shared by DOT and HOT effects, which are gathered into one list.
        /// </summary>
        [SerializeField] GameObject dothotIcon;
        /// <summary>
        /// Shown only for impediment effects left over after Immobilize, Push, Pull, Stun and
        /// Control are removed, since those five have their own icons.
        /// </summary>
        [SerializeField] GameObject impedimentIcon;
        [SerializeField] GameObject iconOverwhelming;
        [SerializeField] GameObject iconOverpowering;
        [SerializeField] GameObject iconArmorpiercing;
        [SerializeField] GameObject iconPenetrating;
        [SerializeField] GameObject iconAccurate;
        [SerializeField] GameObject iconPrecise;
        [SerializeField] GameObject iconIncorporeal;
        [SerializeField] GameObject iconEnchanted;
        [SerializeField] GameObject iconImmobilize;
        [SerializeField] GameObject iconPull;
        [SerializeField] GameObject iconPush;
        [SerializeField] GameObject iconStun;
        [SerializeField] GameObject iconControl;
        [SerializeField] GameObject iconOverwatch;
        [SerializeField] GameObject iconRestricted;
        [SerializeField] GameObject iconFollowUp;
        [SerializeField] GameObject iconFollowUpSameTarget;
        [SerializeField] GameObject iconRecursive;
        [SerializeField] GameObject iconBlockTriggered;
        [SerializeField] GameObject iconCleanse;
        /// <summary>
        /// iconCrushing1 tracks SkillAntiDefense.Crushing and iconCrushing2 tracks
        /// SkillAntiDefense.Shattering.
        /// </summary>
        [SerializeField] GameObject iconCrushing1;
        [SerializeField] GameObject iconCrushing2;
        [SerializeField] GameObject iconTaunt;
        [SerializeField] GameObject iconSummon;

        [Header("Skill Levels")]
        [SerializeField] GameObject increasedSkillLevelDecor;       
        [SerializeField] Color increasedSkillTitleColor;       
        [SerializeField] Button buttonPrevLevel;
        [SerializeField] Button buttonNextLevel;

        [Header("Tooltips")]
        [SerializeField] string tooltipPage = "character";
        [SerializeField] string tooltipPrefix;

        /// <summary>
        /// Level being previewed; -1 when SetSkill got no character or no skill.
        /// </summary>
        int displayedSkillLevel;
        /// <summary>
        /// The character's real level of the skill. It is left unchanged when SetSkill gets nulls,
        /// but the cleared branch of ApplySkill does not read it.
        /// </summary>
        int currentSkillLevel;

        GameCharacter gchar;
        Skill skill;
        /// <summary>
        /// baseSkill is the skill as passed in. skill holds the result of GetGivenLevelOfSkill for
        /// the displayed level, or null when the card is cleared; the icon setters read only skill.
        /// </summary>
        Skill baseSkill;

        /// <summary>
        /// Cached on the first ApplySkill. Every AddLink call uses it unchecked, so a Tooltip must
        /// sit on this object or an ancestor whenever a skill is shown.
        /// </summary>
        Tooltip tooltip;

        /// <summary>
        /// A level of -1, the default, means the character's current level. Example: the character
        /// has the skill at level 2 and level 3 is passed, so displayed becomes 3 and current 2;
        /// the card previews level 3 with the decor on and the title recoloured. If gchar or skill
        /// is null, displayed becomes -1 and ApplySkill clears the card.
        /// </summary>
        public void SetSkill(GameCharacter gchar, Skill skill, int level = -1)
        {
            this.gchar = gchar;
            baseSkill = skill;
            if (gchar == null || baseSkill == null)
                displayedSkillLevel = -1;                               
            else
            {
                if (level != -1)
                    displayedSkillLevel = level;
                else
                    displayedSkillLevel = gchar.GetSkillCurLevel(skill).level;

                // Always taken from the character, whatever level was passed, so that ApplySkill
                // can compare the preview with the real level.
                currentSkillLevel = gchar.GetSkillCurLevel(skill).level;
            }
            ApplySkill();
        }

        /// <summary>
        /// ApplySkill sets the buttons' visibility itself on every refresh, so a call made before
        /// SetSkill or before a level change is overwritten. Even with enabled true, the buttons
        /// stay hidden when no character is set.
        /// </summary>
        public void EnableLevelChanger(bool enabled)
        {
            buttonPrevLevel.gameObject.SetActive(enabled && gchar != null);
            buttonNextLevel.gameObject.SetActive(enabled && gchar != null);
        }

        /// <summary>
        /// Listeners are added once per component lifetime; both buttons must be assigned before
        /// Awake runs.
        /// </summary>
        private void Awake()
        {
            buttonPrevLevel.onClick.AddListener(ShowPrevLevel);
            buttonNextLevel.onClick.AddListener(ShowNextLevel);
        }

        /// <summary>
        /// Rebuilds the whole card from gchar, baseSkill and the level fields.
        /// </summary>
        private void ApplySkill()
        {
            // GetComponentInParent also searches this GameObject itself before its ancestors.
            if (tooltip == null)
                tooltip = GetComponentInParent<Tooltip>();

            if (gchar != null && baseSkill != null)
            {
                // From here on, skill is the level-resolved version read by the labels and by all
                // three icon setters.
                skill = gchar.GetGivenLevelOfSkill(baseSkill, displayedSkillLevel);
                // Only player characters get level browsing; other characters have their buttons
                // hidden on every refresh.
                if (gchar.IsPlayer())
                {
                    buttonPrevLevel.gameObject.SetActive(true);
                    buttonNextLevel.gameObject.SetActive(true);
                    // Prev works only above the real level, and next needs a level below MAX_LEVEL
                    // whose next level exists and no more than one above the real level. Example
                    // with real level 2 and a level 3 available below MAX_LEVEL: at displayed 2,
                    // prev is off and next is on; at displayed 3, prev is on and next is off
                    // because 3 < 2 + 1 fails.
                    buttonPrevLevel.interactable = displayedSkillLevel > currentSkillLevel;
                    buttonNextLevel.interactable = (
                        displayedSkillLevel < Skill.MAX_LEVEL
                        && gchar.GetGivenLevelOfSkill(baseSkill, displayedSkillLevel + 1) != null
                        && displayedSkillLevel < currentSkillLevel + 1
                    );
                }
                else
                {
                    buttonPrevLevel.gameObject.SetActive(false);
                    buttonNextLevel.gameObject.SetActive(false);
                }
                
                labelName.text = GetFullName();
                labelDescription.text = skill.GetDescription();
                if (skill.maxhealing > 0)
                    labelDmgHeal.text = "HEAL";
                else
                    labelDmgHeal.text = "DMG";
                labelDamage.text = skill.FormatDamage();
                // The power cost and the accuracy text both take the character, so the same skill
                // can show different numbers for different characters.
                labelPower.text = skill.GetPowerCost(gchar).ToString();
                labelAccuracy.text = skill.FormatAccuracy(gchar.character);
                labelCritical.text = skill.FormatCritical();

                // Both are set on every refresh, so returning to the real level turns the decor
                // off and restores the black title.
                increasedSkillLevelDecor.SetActive(currentSkillLevel != displayedSkillLevel);
                labelName.color = currentSkillLevel != displayedSkillLevel ? increasedSkillTitleColor : Color.black;
            }
            else
            {
                // Setting skill to null makes each icon setter below hide its icons and return
                // early.
                skill = null;
                increasedSkillLevelDecor.SetActive(false);
                buttonPrevLevel.gameObject.SetActive(false);
                buttonNextLevel.gameObject.SetActive(false);
                labelName.text = "No Skill";
                labelDescription.text = "";
                labelDmgHeal.text = "DMG";
                labelDamage.text = "";
                labelPower.text = "";
                labelAccuracy.text = "";
                labelCritical.text = "";
            }

            // These read skill, so they must run after it is assigned or cleared above.
            SetSkillTypeIcons();
            SetTargetingIcons();
            SetSpecialIcons();
        }

        /// <summary>
        /// Repeats the MAX_LEVEL and next-level-exists checks from ApplySkill but not the current+1
        /// cap, which is kept only through the button's interactable state. ApplySkill is called
        /// even when the level does not change.
        /// </summary>
        private void ShowNextLevel()
        {
            if (
                displayedSkillLevel < Skill.MAX_LEVEL
                && gchar.GetGivenLevelOfSkill(baseSkill, displayedSkillLevel + 1) != null
            )                            
                displayedSkillLevel++;
            ApplySkill();
        }

        private void ShowPrevLevel()
        {
            // Floors the level at 1. The rule against going below the real level comes from the
            // prev button's interactable state set in ApplySkill.
            if (displayedSkillLevel > 1)                           
                displayedSkillLevel--;
            ApplySkill();
        }


        /// <summary>
        /// With SkillExtraType.None, one image shows the type. Any other extraType shows two
        /// images, but only the first gets a sprite and color here, so skillTypeMultiImage2 keeps
        /// whatever it had. The chosen description then has its %side% token filled and is
        /// registered as a tooltip link.
        /// </summary>
        private void SetSkillTypeIcons()
        {
            if (skill == null)
            {
                skillTypeSingleImage.gameObject.SetActive(false);
                skillTypeMultiImage1.gameObject.SetActive(false);
                skillTypeMultiImage2.gameObject.SetActive(false);
                return;
            }

            // Stays empty when skill.type matches none of the branches; the image then keeps its
            // previous sprite and color.
            string description = "";

           if(skill.extraType == SkillExtraType.None)
            {
                skillTypeSingleImage.gameObject.SetActive(true);
                skillTypeMultiImage1.gameObject.SetActive(false);
                skillTypeMultiImage2.gameObject.SetActive(false);

                // Each branch sets the color, the sprite and a description resolved through
                // Tooltip.GetDescription from a fixed key.
                if (skill.type == SkillType.EMelee)
                {
                    skillTypeSingleImage.color = hostileColor;
                    skillTypeSingleImage.sprite = spriteTypeMelee;
                    description = Tooltip.GetDescription("CompSkillIconsMelee");
                }
                else if (skill.type == SkillType.ERangedAny)
                {
                    skillTypeSingleImage.color = hostileColor;
                    skillTypeSingleImage.sprite = spriteTypeRanged;
                    description = Tooltip.GetDescription("CompSkillIconsRangedAny");
                }
                else if (skill.type == SkillType.ERangedLOS)
                {
                    skillTypeSingleImage.color = hostileColor;
                    skillTypeSingleImage.sprite = spriteTypeRangedLOS;
                    description = Tooltip.GetDescription("CompSkillIconsRangedLOS");
                }
                else if (skill.type == SkillType.Self)
                {
                    skillTypeSingleImage.color = friendlyColor;
                    skillTypeSingleImage.sprite = spriteTypeSelf;
                    description = Tooltip.GetDescription("CompSkillIconsTypeSelf");
                }
                else if (skill.type == SkillType.FNeighboringOther)
                {
                    skillTypeSingleImage.color = friendlyColor;
                    skillTypeSingleImage.sprite = spriteTypeNeighbourAny;
                    description = Tooltip.GetDescription("CompSkillIconsNeighbourOther");
                }
                else if (skill.type == SkillType.FRangedAny)
                {
                    skillTypeSingleImage.color = friendlyColor;
                    skillTypeSingleImage.sprite = spriteTypeRangedAny;
                    description = Tooltip.GetDescription("CompSkillIconsRangedAny");
                }
                else if (skill.type == SkillType.All)
                {
                    skillTypeSingleImage.color = friendlyColor;
                    skillTypeSingleImage.sprite = spriteTypeAll;
                    description = Tooltip.GetDescription("CompSkillIconsTypeAll");
                }
                else if (skill.type == SkillType.FRangedOther)
                {
                    skillTypeSingleImage.color = friendlyColor;
                    skillTypeSingleImage.sprite = spriteTypeRangedOther;
                    description = Tooltip.GetDescription("CompSkillIconsTypeOther");
                }
                else if (skill.type == SkillType.FNeighboringAny)
                {
                    skillTypeSingleImage.color = friendlyColor;
                    skillTypeSingleImage.sprite = spriteTypeNeighbourAny;
                    description = Tooltip.GetDescription("CompSkillIconsNeighbourAny");
                }

            }
            else
            {
                skillTypeSingleImage.gameObject.SetActive(false);
                skillTypeMultiImage1.gameObject.SetActive(true);
                skillTypeMultiImage2.gameObject.SetActive(true);

                // Same type-to-sprite mapping as the single-image branch, applied to the first of
                // the two images.
                if (skill.type == SkillType.EMelee)
                {
                    skillTypeMultiImage1.color = hostileColor;
                    skillTypeMultiImage1.sprite = spriteTypeMelee;
                    description = Tooltip.GetDescription("CompSkillIconsMelee");
                }
                else if (skill.type == SkillType.ERangedAny)
                {
                    skillTypeMultiImage1.color = hostileColor;
                    skillTypeMultiImage1.sprite = spriteTypeRanged;
                    description = Tooltip.GetDescription("CompSkillIconsRangedAny");
                }
                else if (skill.type == SkillType.ERangedLOS)
                {
                    skillTypeMultiImage1.color = hostileColor;
                    skillTypeMultiImage1.sprite = spriteTypeRangedLOS;
                    description = Tooltip.GetDescription("CompSkillIconsRangedLOS");
                }
                else if (skill.type == SkillType.Self)
                {
                    skillTypeMultiImage1.color = friendlyColor;
                    skillTypeMultiImage1.sprite = spriteTypeSelf;
                    description = Tooltip.GetDescription("CompSkillIconsTypeSelf");
                }
                else if(skill.type == SkillType.FNeighboringOther)
                {
                    skillTypeMultiImage1.color = friendlyColor;
                    skillTypeMultiImage1.sprite = spriteTypeNeighbourAny;
                    description = Tooltip.GetDescription("CompSkillIconsNeighbourOther");
                }
                else if (skill.type == SkillType.FRangedAny)
                {
                    skillTypeMultiImage1.color = friendlyColor;
                    skillTypeMultiImage1.sprite = spriteTypeRangedAny;
                    description = Tooltip.GetDescription("CompSkillIconsRangedAny");
                }
                else if (skill.type == SkillType.All)
                {
                    skillTypeMultiImage1.color = friendlyColor;
                    skillTypeMultiImage1.sprite = spriteTypeAll;
                    description = Tooltip.GetDescription("CompSkillIconsTypeAll");
                }
                else if (skill.type == SkillType.FRangedOther)
                {
                    skillTypeMultiImage1.color = friendlyColor;
                    skillTypeMultiImage1.sprite = spriteTypeRangedOther;
                    description = Tooltip.GetDescription("CompSkillIconsRangedOther");
                }
                else if (skill.type == SkillType.FNeighboringAny)
                {
                    skillTypeMultiImage1.color = friendlyColor;
                    skillTypeMultiImage1.sprite = spriteTypeNeighbourAny;
                    description = Tooltip.GetDescription("CompSkillIconsNeighbourAny");
                }
            }
            // Example: a description containing "%side%" becomes "enemy" text for a skill where
            // IsEnemy() is true and "friendly" otherwise. Text without the token passes through
            // unchanged.
            description = description.Replace("%side%", skill.IsEnemy() ? "enemy" : "friendly");
            // The link is re-added on every refresh under the same key, with the type icon object
            // as its hover target.
            tooltip.AddLink(tooltipPage, tooltipPrefix + "type", description, tooltip.gameObject, skillTypeTooltip);   
        }

        /// <summary>
        /// The tint comes from IsFriendly, the sprite set from skill.field, and the sprite within
        /// the set from skill.target. The tooltip key is built as "CompSkillIconsTarget" + shape +
        /// field suffix. Example: target Square with field Empty gives
        /// "CompSkillIconsTargetSquareEmpty", and Single with CharacterNotDowned gives
        /// "CompSkillIconsTargetSingleCharacter".
        /// </summary>
        private void SetTargetingIcons()
        {
            if (skill == null)
            {               
                skillTargetImage.gameObject.SetActive(false);
                return;
            }

            skillTargetImage.gameObject.SetActive(true);            
            skillTargetImage.color = skill.IsFriendly() ? friendlyColor : hostileColor;

            TargetingIconCollection collection = skillTargetCharacter;
            if (skill.field == SkillField.Empty)
                collection = skillTargetEmpty;
            else if (skill.field == SkillField.Any)
                collection = skillTargetAny;

            string description = "";
            // When no branch matches, the sprite stays as before and the key is only the field
            // suffix.
            if (skill.target == SkillTarget.Single)
            {
                skillTargetImage.sprite = collection.Single;
                description = "CompSkillIconsTargetSingle";

            }
            else if (skill.target == SkillTarget.TwoInOneRow)
            {
                skillTargetImage.sprite = collection.TwoInOneRow;
                description = "CompSkillIconsTargetTwoInOneRow";

            }
            else if (skill.target == SkillTarget.Square)
            {
                skillTargetImage.sprite = collection.Square;
                description = "CompSkillIconsTargetSquare";

            }
            else if (skill.target ==  SkillTarget.RowAny)
            {
                skillTargetImage.sprite = collection.RowAny;
                description = "CompSkillIconsTargetRowAny";

            }
            else if (skill.target == SkillTarget.RowFront)
            {
                skillTargetImage.sprite = collection.RowFront;
                description = "CompSkillIconsTargetRowFront";

            }
            else if (skill.target == SkillTarget.RowBack)
            {
                skillTargetImage.sprite = collection.RowBack;
                description = "CompSkillIconsTargetRowBack";

            }
            else if (skill.target == SkillTarget.Line || skill.target == SkillTarget.LineFarthest || skill.target == SkillTarget.LineForemost)
            {
                // Line, LineFarthest and LineForemost share one sprite and one tooltip key.
                skillTargetImage.sprite = collection.Line;
                description = "CompSkillIconsTargetLine";
            }
            else if (skill.target == SkillTarget.OneSide)
            {
                skillTargetImage.sprite = collection.OneSide;
                description = "CompSkillIconsTargetOneSide";

            }
            else if (skill.target == SkillTarget.BothSides)
            {
                skillTargetImage.sprite = collection.BothSides;
                description = "CompSkillIconsTargetBothSides";
            }

            // Character, CharacterNotDowned and CharAndObstacle all map to "Character", Empty to
            // "Empty", and every other field to "Any".
            if (skill.field == SkillField.Character || skill.field == SkillField.CharacterNotDowned || skill.field == SkillField.CharAndObstacle)
                description += "Character";
            else if (skill.field == SkillField.Empty)
                description += "Empty";
            else                
                description += "Any";            
            // Unlike the type icon, the key is resolved into text only here, after the suffix has
            // been added.
            tooltip.AddLink(tooltipPage, tooltipPrefix + "target", Tooltip.GetDescription(description), tooltip.gameObject, skillTargetTooltip);
        
        }

        /// <summary>
        /// Chooses the special icons from the skill's effect list, anti-defense flags, group and
        /// phase2, then fills the dynamic tooltip values of the icons that ended up active.
        /// </summary>
        private void SetSpecialIcons()
        {
            if (skill == null)
            {
                // Must list every icon that is toggled below, or icons from a previously shown
                // skill stay visible after the card is cleared.
                buffIcon.SetActive(false);
                multiBuffIcon.SetActive(false);
                debuffIcon.SetActive(false);
                multiDebuffIcon.SetActive(false);
                dothotIcon.SetActive(false);
                impedimentIcon.SetActive(false);
                iconOverwhelming.SetActive(false);
                iconOverpowering.SetActive(false);
                iconArmorpiercing.SetActive(false);
                iconPenetrating.SetActive(false);
                iconAccurate.SetActive(false);
                iconPrecise.SetActive(false);
                iconIncorporeal.SetActive(false);
                iconCrushing1.SetActive(false);
                iconCrushing2.SetActive(false);
                iconOverwatch.SetActive(false);
                iconRecursive.SetActive(false);
                iconFollowUp.SetActive(false);
                iconFollowUpSameTarget.SetActive(false);
                iconRestricted.SetActive(false);
                iconBlockTriggered.SetActive(false);
                iconSummon.SetActive(false);
                iconImmobilize.SetActive(false);
                iconPush.SetActive(false);
                iconPull.SetActive(false);
                iconStun.SetActive(false);
                iconCleanse.SetActive(false);
                iconControl.SetActive(false);
                iconEnchanted.SetActive(false);
                iconTaunt.SetActive(false);
                return;
            }

            // Effects are bucketed by category; categories without a case here are ignored by
            // these four lists.
            List<EffectProp> buffs = new List<EffectProp>();
            List<EffectProp> debuffs = new List<EffectProp>();
            List<EffectProp> dothot = new List<EffectProp>();
            List<EffectProp> imped = new List<EffectProp>();

            foreach (EffectProp p in skill.effects)
                switch (p.category)
                {
                    case EffectCategory.Buff:
                        buffs.Add(p);
                        break;

                    case EffectCategory.Debuff:
                        debuffs.Add(p);
                        break;

                    case EffectCategory.DOT:
                        dothot.Add(p);
                        break;

                    case EffectCategory.HOT:
                        dothot.Add(p);
                        break;

                    case EffectCategory.Imped:
                        imped.Add(p);
                        break;
                }

            // The icon follows the count: 0 hides both, 1 shows buffIcon with key "buff1", and 2
            // or more show multiBuffIcon with key "buff2". In both shown cases the tooltip text
            // formats every buff in the list. The debuff block below follows the same rule.
            if (buffs.Count == 0)
            {
                buffIcon.SetActive(false);
                multiBuffIcon.SetActive(false);
            }
            else if(buffs.Count == 1)
            {
                buffIcon.SetActive(true);
                multiBuffIcon.SetActive(false);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "buff1", CombatCharacter.FormatEffects(buffs, gchar: gchar), tooltip.gameObject, buffIcon);
            }
            else
            {
                buffIcon.SetActive(false);
                multiBuffIcon.SetActive(true);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "buff2", CombatCharacter.FormatEffects(buffs, gchar: gchar), tooltip.gameObject, multiBuffIcon);
            }

            if (debuffs.Count == 0)
            {
                debuffIcon.SetActive(false);
                multiDebuffIcon.SetActive(false);
            }
            else if (debuffs.Count == 1)
            {
                debuffIcon.SetActive(true);
                multiDebuffIcon.SetActive(false);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "debuff1", CombatCharacter.FormatEffects(debuffs, gchar: gchar), tooltip.gameObject, debuffIcon);
            }
            else
            {
                debuffIcon.SetActive(false);
                multiDebuffIcon.SetActive(true);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "debuff2", CombatCharacter.FormatEffects(debuffs, gchar: gchar), tooltip.gameObject, multiDebuffIcon);
            }

            // One icon for both DOT and HOT, and its tooltip lists every effect gathered into the
            // list.
            if (dothot.Count == 0)
                dothotIcon.SetActive(false);
            else
            {
                dothotIcon.SetActive(true);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "dothot", CombatCharacter.FormatEffects(dothot, gchar: gchar), tooltip.gameObject, dothotIcon);
            }

            // These subcategories get dedicated icons further down. Example: a skill whose only
            // impediment is a Stun shows iconStun but leaves impedimentIcon hidden.
            imped.RemoveAll(effectProp => effectProp.subcategory == EffectSubCategory.Immobilize);
            imped.RemoveAll(effectProp => effectProp.subcategory == EffectSubCategory.Push);
            imped.RemoveAll(effectProp => effectProp.subcategory == EffectSubCategory.Pull);
            imped.RemoveAll(effectProp => effectProp.subcategory == EffectSubCategory.Stun);
            imped.RemoveAll(effectProp => effectProp.subcategory == EffectSubCategory.Control);

            if (imped.Count == 0)
                impedimentIcon.SetActive(false);
            else
            {
                impedimentIcon.SetActive(true);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "imped", CombatCharacter.FormatEffects(imped, gchar: gchar), tooltip.gameObject, impedimentIcon);
            }


            // Each icon tracks one anti-defense flag on the skill and is reset on every refresh.
            iconOverwhelming.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Overwhelming));
            iconOverpowering.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Overpowering));
            iconArmorpiercing.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.ArmorPiercing));
            iconPenetrating.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Penetrating));
            iconAccurate.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Accurate));
            iconPrecise.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Precise));
            iconIncorporeal.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Incorporeal));
            iconCrushing1.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Crushing));
            iconCrushing2.SetActive(skill.CheckIfHasAntiDefense(SkillAntiDefense.Shattering));
            iconOverwatch.SetActive(skill.group == SkillGroup.Overwatch);
            iconRestricted.SetActive(skill.group == SkillGroup.Restricted);
            iconBlockTriggered.SetActive(skill.group == SkillGroup.BlockTriggered);
            // Both summon groups share one icon.
            iconSummon.SetActive(skill.group == SkillGroup.Summon || skill.group == SkillGroup.SummonSingle);
            // The three follow-up icons depend on the group of phase2, the skill's second stage,
            // and are all hidden when there is none.
            if (skill.phase2 != null)
            {
                iconRecursive.SetActive(skill.phase2.group == SkillGroup.Recursive);
                iconFollowUp.SetActive(skill.phase2.group == SkillGroup.FollowUp);
                iconFollowUpSameTarget.SetActive(skill.phase2.group == SkillGroup.FollowUpSameTarget);
            }
            else
            {
                iconRecursive.SetActive(false);
                iconFollowUp.SetActive(false);
                iconFollowUpSameTarget.SetActive(false);


            }

            // These checks scan every effect whatever its category, so an icon shows when at least
            // one effect has the matching subcategory.
            iconImmobilize.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Immobilize).Count() > 0);
            iconPush.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Push).Count() > 0);
            iconPull.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Pull).Count() > 0);
            iconStun.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Stun).Count() > 0);
            iconCleanse.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Cleanse).Count() > 0);

            iconControl.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Control).Count() > 0);
            iconEnchanted.SetActive(skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Enchanted).Count() > 0);

            iconTaunt.SetActive(skill.IsTaunt());
            // Dynamic values are filled only for active icons, so only those need a TooltipAdder
            // component. Mathf.Abs drops the sign before the "%" is appended.
            if (iconOverwhelming.activeSelf)
                iconOverwhelming.GetComponent<TooltipAdder>().UpdateTooltipDynamic("value", Mathf.Abs(CombatTweak.OverwhelmingPercent) + "%");
            if (iconArmorpiercing.activeSelf)
                iconArmorpiercing.GetComponent<TooltipAdder>().UpdateTooltipDynamic("value", Mathf.Abs(CombatTweak.ArmorPiercing).ToString());
            if (iconAccurate.activeSelf)
                iconAccurate.GetComponent<TooltipAdder>().UpdateTooltipDynamic("value", Mathf.Abs(CombatTweak.AccuratePercent) + "%");
            // Inserts the title of the skill's dependency as the "restriction" value.
            if (iconRestricted.activeSelf)
                iconRestricted.GetComponent<TooltipAdder>().UpdateTooltipDynamic("restriction", skill.dependency.GetTitle());

            // The icon is active only if at least one Immobilize effect exists, so First() has an
            // element; only that first effect's duration for this character is shown.
            if (iconImmobilize.activeSelf)
                iconImmobilize.GetComponent<TooltipAdder>().UpdateTooltipDynamic("rounds", skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Immobilize).First().GetDuration(gchar).ToString());

            // Each follow-up-related icon puts phase2's combat button tooltip into its "followup"
            // value. Recursive, FollowUp and FollowUpSameTarget can only be active when phase2 is
            // set.
            if (iconOverwatch.activeSelf)
                iconOverwatch.GetComponent<TooltipAdder>().UpdateTooltipDynamic("followup", skill.phase2.GetCombatButtonTooltip());
            if (iconRecursive.activeSelf)
                iconRecursive.GetComponent<TooltipAdder>().UpdateTooltipDynamic("followup", skill.phase2.GetCombatButtonTooltip());
            if (iconFollowUp.activeSelf)
                iconFollowUp.GetComponent<TooltipAdder>().UpdateTooltipDynamic("followup", skill.phase2.GetCombatButtonTooltip());
            if (iconFollowUpSameTarget.activeSelf)
                iconFollowUpSameTarget.GetComponent<TooltipAdder>().UpdateTooltipDynamic("followup", skill.phase2.GetCombatButtonTooltip());

            // Joins the category text of every Cleanse effect with ", ". Example: two cleanse
            // effects give "A, B", where A and B are their FormatCategory results.
            if (iconCleanse.activeSelf)
            {
                string cleanseTypes = string.Join(", ", skill.effects.Where(effectProp => effectProp.subcategory == EffectSubCategory.Cleanse).Select(effectProp => effectProp.FormatCategory()));
                iconCleanse.GetComponent<TooltipAdder>().UpdateTooltipDynamic("type", cleanseTypes);
            }

            // Unlike the values above, the Crushing and Shattering values are shown without
            // Mathf.Abs.
            if (iconCrushing1.activeSelf)
                iconCrushing1.GetComponent<TooltipAdder>().UpdateTooltipDynamic("value", CombatTweak.Crushing.ToString() + "%");
            if (iconCrushing2.activeSelf)
                iconCrushing2.GetComponent<TooltipAdder>().UpdateTooltipDynamic("value", CombatTweak.Shattering.ToString() + "%");
            // Only the first spawn entry's name is used, even when the skill lists more than one.
            if (iconSummon.activeSelf) {
                var name = skill.spawn[0].GameName();
                iconSummon.GetComponent<TooltipAdder>().UpdateTooltipDynamic("summon", name); }
        }

        /// <summary>
        /// Level 1 gives the plain game name. Any other level appends a space and
        /// displayedSkillLevel.ToRoman(). It is called only while gchar and baseSkill are set, so
        /// the -1 level of a cleared card never reaches it.
        /// </summary>
        private string GetFullName()
        {
            if (displayedSkillLevel == 1)
                return skill.GameName();
            else
                return skill.GameName() + " " + displayedSkillLevel.ToRoman();
        }
    }
}
