/*
 * Fills a character sheet from an ICharacterDisplay: name, icon, portrait, story, perks, stats,
 * resists, skills, loyalty, status effects and the two mounted gear slots, or blanks it when there
 * is no character. ApplyCharacter is the single refresh path; Setup runs lazily on first use,
 * wires the slot and button events, and then shows the current caravan character. Gear moves by
 * mouse: a pointer-down records a pending drag, Update turns it into a real drag past a small
 * threshold, and on release it mounts into the slot under the pointer or unmounts onto the unmount
 * target, then redraws. A perk panel can replace the sheet, and the prologue tutorial gates the
 * paging buttons and the perk button.
 */
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vagrus.UI.Components;
using Random = UnityEngine.Random;

namespace Vagrus.UI
{
    public class CharUI2 : MonoBehaviour
    {
        [Header("Options")]
        [SerializeField, Tooltip("Gears can't be manipulated if this is checked.")] private bool gearLocked = false;
        /// <summary>
        /// When set, OpenPerkUI applies the prologue tutorial gate before opening the perk panel.
        /// </summary>
        [SerializeField, Tooltip("Tutorial pins can refer to this component.")] private bool tutorialEnabled;
        /// <summary>
        /// When false, the switch and level buttons stay hidden and SwitchFlavor, ShowGearList and
        /// UpdateGearScrollData do nothing.
        /// </summary>
        [SerializeField, Tooltip("Story, portrait and gear list can be viewed.")] private bool infoAreaVisible = true;
        [SerializeField, Tooltip("Hides the background and close button if checked.")] private bool embeddedInCustomFrame = false;
        /// <summary>
        /// Setup copies this page onto every TooltipAdder under this object, and every AddLink call
        /// here registers under it.
        /// </summary>
        [SerializeField, Tooltip("Tooltip page for the whole component and its children.")] private string tooltipPage = "character";
        /// <summary>
        /// Prepended to most tooltip link keys, for example "perk0" or "gearSlot1", so two sheets
        /// on one screen register separate keys.
        /// </summary>
        [SerializeField, Tooltip("Tooltip prefix, used in case multiple character sheets are present on the screen at once.")] private string tooltipPrefix = "";

        [Header("Header")]
        [SerializeField] private TextMeshProUGUI labelName;
        [SerializeField] private Button buttonNextCharacter;
        [SerializeField] private Button buttonPrevCharacter;
        [SerializeField] private Button buttonClose;

        [Header("Main Components")]
        [SerializeField] private GameObject charSheetContainer;
        [SerializeField] private PerkUI perkUI;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image backgroundImageEnemy;

        [Header("Stat block")]
        [SerializeField] private TextMeshProUGUI labelStatVitality;
        [SerializeField] private TextMeshProUGUI labelStatArmor;
        [SerializeField] private TextMeshProUGUI labelStatDodge;
        [SerializeField] private TextMeshProUGUI labelStatPower;
        [SerializeField] private TextMeshProUGUI labelStatInitiative;
        [SerializeField] private TextMeshProUGUI labelStatAccuracy;
        [SerializeField] private TextMeshProUGUI labelStatDownedVitality;
        [SerializeField] private TextMeshProUGUI labelStatRegeneration;
        [SerializeField] private TextMeshProUGUI labelStatBlock;
        [SerializeField] private TextMeshProUGUI labelStatPowerRegeneration;
        [SerializeField] private TextMeshProUGUI labelStatAction;
        [SerializeField] private TextMeshProUGUI labelStatUpkeep;
        [SerializeField] private TextMeshProUGUI labelVitalityDurability;
        [SerializeField] private TextMeshProUGUI labelDownedVitality;
        [SerializeField] private TextMeshProUGUI labelArmorHardness;

        [Header("Resists")]
        [SerializeField] private TextMeshProUGUI labelResImpediment;
        [SerializeField] private TextMeshProUGUI labelResBleed;
        [SerializeField] private TextMeshProUGUI labelResFire;
        [SerializeField] private TextMeshProUGUI labelResElectric;
        [SerializeField] private TextMeshProUGUI labelResMagic;
        [SerializeField] private TextMeshProUGUI labelResPoison;
        [SerializeField] private TextMeshProUGUI labelResCold;
        [SerializeField] private TextMeshProUGUI labelResMind;

        [Header("Perks & skills")]
        [SerializeField] private Transform perkContainer;
        [SerializeField] private Transform perkPrefab;
        /// <summary>
        /// ApplyCharacter indexes entries 0 to 3 directly, so at least four entries are required.
        /// </summary>
        [SerializeField] private SkillDisplay[] skills;

        [Header("Gear")]
        [SerializeField] private Transform gearListPrefab;
        [SerializeField] private Transform gearDragPrefab;
        [SerializeField] private GameObject gearUnmountTarget;
        [SerializeField] private EnhancedScrollController gearScroller;
        /// <summary>
        /// Index 0 and 1 are filled from the character's equipped gears; Setup hooks drag and click
        /// events on every entry.
        /// </summary>
        [SerializeField] private GearDraggable[] gearSlots;

        [Header("Info area")]
        [SerializeField] private TextMeshProUGUI labelLevel;
        [SerializeField] public Button buttonLevel;
        [SerializeField] private Image imagePortrait;
        [SerializeField] private TextMeshProUGUI labelStory;
        [SerializeField] private GameObject gearDisplay;
        [SerializeField] private Button buttonSwitchInfoArea;

        [SerializeField] private TextMeshProUGUI labelLoyalty;
        [SerializeField] private GameObject[] loyaltyObjects;

        /// <summary>
        /// Paired by index with labelStatusDurations, which must be at least as long; status
        /// effects beyond this length are not shown.
        /// </summary>
        [SerializeField] private TextMeshProUGUI[] labelStatuses;
        [SerializeField] private TextMeshProUGUI[] labelStatusDurations;

        [SerializeField] private Image imageIcon;
        [SerializeField] private GameObject iconEnemyLeader;
        [SerializeField] private GameObject iconEnemyElite;

        /// <summary>
        /// Null means the sheet is shown empty; most gear logic checks this before using it.
        /// </summary>
        private ICharacterDisplay character;
        private Tooltip tooltip;

        /// <summary>
        /// Set by Setup before it calls ApplyCharacter, so that call does not re-enter Setup.
        /// </summary>
        private bool initialized;

        private bool enemySide;
        private bool characterLocked;
        private bool gearSlotsHidden;

        /// <summary>
        /// A drag exists only after the pointer moved far enough; draggingMaybe covers the pending
        /// phase between press and that distance.
        /// </summary>
        private bool dragging;

        private GraphicRaycaster raycaster;
        private UnityEngine.EventSystems.PointerEventData raycastEventData;
        private bool draggingMaybe = false;
        private Vector3 dragMouseStart;
        private UniGear draggingUnigear;
        private Transform draggingTransform;
        private bool wasOntop = false;
        /// <summary>
        /// Which of portrait, story or gear list fills the info area; only one of the three is
        /// active at a time.
        /// </summary>
        private CharInfoArea infoArea = CharInfoArea.Portrait;
        /// <summary>
        /// Rebuilt by UpdateGearScrollData from the caravan's sorted gear slots; GetRaycast treats
        /// an empty list as nothing to drop onto.
        /// </summary>
        private List<IScrollData> gearScrollData = new List<IScrollData>();
        /// <summary>
        /// Reused between raycasts; Update reads the hits that GetRaycast left here to find the
        /// unmount target.
        /// </summary>
        private readonly List<UnityEngine.EventSystems.RaycastResult> raycastResults = new List<UnityEngine.EventSystems.RaycastResult>();

        public enum CharInfoArea
        {
            Story,
            Portrait,
            Gears
        }

        /// <summary>
        /// Runs Setup on first use, then overwrites every field of the sheet from the given
        /// character, so it also serves as the redraw after mounting or unmounting gear. The locked
        /// and hideGearSlots arguments are stored for later refreshes, and hirelings override both
        /// to true.
        /// </summary>
        public void ApplyCharacter(ICharacterDisplay character, bool enemy = false, bool locked = false, bool hideGearSlots = false)
        {
            if (!initialized)
                Setup();

            this.character = character;
            characterLocked = locked;
            gearSlotsHidden = hideGearSlots;

            if (character != null)
            {
                enemySide = enemy;

                // Hirelings can never have gear changed, whatever the caller passed.
                if (character.Character.IsHireling())
                {
                    characterLocked = true;
                    gearSlotsHidden = true;
                }

                labelName.text = character.Name;

                if (imageIcon != null)
                {
                    imageIcon.sprite = character.Icon;
                    imageIcon.color = Color.white;

                    // The icon is mirrored on x only during hero combat: -1 for enemies, 1
                    // otherwise, keeping y and z.
                    if (Game.game.herocombat != null)
                    {
                        if (enemy)
                            imageIcon.transform.localScale = new Vector3(-1, imageIcon.transform.localScale.y, imageIcon.transform.localScale.z);
                        else
                            imageIcon.transform.localScale = new Vector3(1, imageIcon.transform.localScale.y, imageIcon.transform.localScale.z);
                    }
                }

                if (imagePortrait != null)
                {
                    imagePortrait.sprite = character.Portrait;
                    imagePortrait.color = Color.white;

                    if (Game.game.herocombat != null)
                    {
                        // Same mirroring as the icon, keeping the portrait's own x magnitude and
                        // flipping only its sign.
                        if (enemy)
                            imagePortrait.transform.localScale = new Vector3(-0.8619954f, imagePortrait.transform.localScale.y, imagePortrait.transform.localScale.z);
                        else
                            imagePortrait.transform.localScale = new Vector3(0.8619954f, imagePortrait.transform.localScale.y, imagePortrait.transform.localScale.z);
                    }
                }

                labelStory.text = Game.FormatText(character.Story, false);

                iconEnemyLeader.SetActive(enemy && character.IsLeader);
                iconEnemyElite.SetActive(enemy && character.IsElite);

                // Unity's Destroy takes effect after the current update, so the old perk entries
                // are still children until then.
                foreach (Transform v in perkContainer)
                    Destroy(v.gameObject);

                int perkIndex = 0;
                foreach (PerkEntry perk in character.GetPerks())
                {
                    // Perks at level 0 get no entry and do not advance perkIndex, so tooltip keys
                    // and separators follow the shown order.
                    if (perk.GetLevel(true) > 0)
                    {
                        Transform perkInstance = Instantiate(perkPrefab);
                        perkInstance.SetParent(perkContainer);
                        perkInstance.GetComponentInChildren<TextMeshProUGUI>().text = perk.GetNameAndLevel();
                        // SetParent keeps world transform by default, which can leave a
                        // canvas-dependent scale, so it is reset to 1.
                        perkInstance.localScale = new Vector3(1, 1, 1);

                        // The separator shows on every second entry: indexes 1, 3, 5 and so on.
                        perkInstance.Find("Separator").gameObject.SetActive(perkIndex % 2 == 1);

                        tooltip.AddLink(tooltipPage, tooltipPrefix + "perk" + perkIndex.ToString(), perk.GetTooltip(null), tooltip.gameObject, perkInstance.gameObject, true);

                        perkIndex++;
                    }
                }

                labelStatVitality.text = character.StatVitality;
                labelStatArmor.text = character.StatArmor;
                labelStatDodge.text = character.StatDodge;
                labelStatPower.text = character.StatPower;
                labelStatInitiative.text = character.StatInitiative;
                labelStatAccuracy.text = character.StatAccuracy;
                labelStatDownedVitality.text = character.StatDownedVitality;
                labelStatRegeneration.text = character.StatRegeneration;
                labelStatBlock.text = character.StatBlock;
                labelStatPowerRegeneration.text = character.StatPowerRegenaration;
                labelStatAction.text = character.StatAction;
                labelStatUpkeep.text = character.StatUpkeep;

                // Obstacles reuse the vitality and armor rows as durability and hardness, and hide
                // the downed vitality row.
                labelVitalityDurability.text = character.IsObstacle ? "Durability" : "Vitality";
                labelDownedVitality.gameObject.SetActive(!character.IsObstacle);
                labelArmorHardness.text = character.IsObstacle ? "Hardness" : "Armor";

                tooltip.AddLink(tooltipPage, tooltipPrefix + "vitality", character.IsObstacle ? Tooltip.GetDescription("Durability") : Tooltip.GetDescription("Vitality"), tooltip.gameObject, labelVitalityDurability.gameObject, true);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "armor", character.IsObstacle ? Tooltip.GetDescription("Hardness") : Tooltip.GetDescription("Armor"), tooltip.gameObject, labelArmorHardness.gameObject, true);

                labelResImpediment.text = character.ResistImpediment;
                labelResBleed.text = character.ResistBleed;
                labelResFire.text = character.ResistFire;
                labelResElectric.text = character.ResistElectric;
                labelResMagic.text = character.ResistMagic;
                labelResPoison.text = character.ResistPoison;
                labelResCold.text = character.ResistCold;
                labelResMind.text = character.ResistMind;

                List<Skill> equippedSkills = character.GetBaseSkills();
                // Sorting before filling keeps the four skill slots in the order the sort defines,
                // not the order GetBaseSkills returned.
                Skill.SortSkillsByAnimID(ref equippedSkills);

                for (int i = 0; i < 4; i++)
                {
                    // With two skills, slots 0 and 1 show them and slots 2 and 3 are hidden and
                    // given a null skill.
                    skills[i].gameObject.SetActive(equippedSkills.Count > i);

                    if (equippedSkills.Count > i)
                        skills[i].SetSkill(character.GameCharacter, equippedSkills[i], -1);
                    else
                        skills[i].SetSkill(character.GameCharacter, null, -1);
                }

                labelLoyalty.text = character.Loyalty;
                labelLevel.text = character.Level.ToString();
                // The level button stays visible but cannot be used when either lock is on.
                buttonLevel.interactable = !Locked;

                tooltip.AddLink(tooltipPage, "loyaltyDesc", Tooltip.GetDescription("CharacterLoyalty"), tooltip.gameObject, labelLoyalty.gameObject, true);

                StatusEffectDisplay[] charStatuses = character.GetStatusEffects();

                for (int i = 0; i < charStatuses.Length; i++)
                {
                    // With five statuses and three labels only the first three are shown.
                    if (i >= labelStatuses.Length)
                        break;

                    labelStatuses[i].gameObject.SetActive(true);
                    labelStatuses[i].text = charStatuses[i].Name;

                    labelStatusDurations[i].gameObject.SetActive(true);
                    labelStatusDurations[i].text = charStatuses[i].Duration;

                    tooltip.AddLink(tooltipPage, tooltipPrefix + "status" + i.ToString(), charStatuses[i].DurationLong, tooltip.gameObject, labelStatuses[i].gameObject, true);
                    tooltip.AddLink(tooltipPage, tooltipPrefix + "statusDuration" + i.ToString(), charStatuses[i].DurationLong, tooltip.gameObject, labelStatusDurations[i].gameObject, true);
                }

                // Hides the labels left over from a previous character; with one status and three
                // labels, indexes 1 and 2 are hidden.
                for (int i = charStatuses.Length; i < labelStatuses.Length; i++)
                {
                    labelStatuses[i].gameObject.SetActive(false);
                    labelStatusDurations[i].gameObject.SetActive(false);
                }
            }
            else
            {
                // The empty branch clears every field so no data from the previous character
                // remains visible.
                labelName.text = "No Companions";

                if (imageIcon != null)
                {
                    imageIcon.sprite = null;
                    imageIcon.color = Color.clear;
                }

                if (imagePortrait != null)
                {
                    imagePortrait.sprite = null;
                    imagePortrait.color = Color.clear;
                }

                labelStory.text = "";

                iconEnemyLeader.SetActive(false);
                iconEnemyElite.SetActive(false);

                foreach (Transform v in perkContainer)
                    Destroy(v.gameObject);

                labelStatVitality.text = "";
                labelStatArmor.text = "";
                labelStatDodge.text = "";
                labelStatPower.text = "";
                labelStatInitiative.text = "";
                labelStatAccuracy.text = "";
                labelStatDownedVitality.text = "";
                labelStatRegeneration.text = "";
                labelStatBlock.text = "";
                labelStatPowerRegeneration.text = "";
                labelStatAction.text = "";
                labelStatUpkeep.text = "";

                // Restores the non-obstacle captions and tooltip links, since an obstacle shown
                // earlier may have changed them.
                labelVitalityDurability.text = "Vitality";
                labelDownedVitality.gameObject.SetActive(true);
                labelArmorHardness.text = "Armor";

                tooltip.AddLink(tooltipPage, tooltipPrefix + "vitality", Tooltip.GetDescription("Vitality"), tooltip.gameObject, labelVitalityDurability.gameObject, true);
                tooltip.AddLink(tooltipPage, tooltipPrefix + "armor", Tooltip.GetDescription("Armor"), tooltip.gameObject, labelArmorHardness.gameObject, true);

                labelResImpediment.text = "";
                labelResBleed.text = "";
                labelResFire.text = "";
                labelResElectric.text = "";
                labelResMagic.text = "";
                labelResPoison.text = "";
                labelResCold.text = "";
                labelResMind.text = "";

                foreach (SkillDisplay skillDisplay in skills)
                    skillDisplay.SetSkill(null, null, -1);
            }

            // ApplyEnemyDifferences sets visibility from enemySide; for a null character enemySide
            // keeps its previous value.
            ApplyEnemyDifferences();

            UpdateGearScrollData();
            UpdateGearSlots();

            // Runs after ApplyEnemyDifferences, which reactivates the slots for the player side,
            // so hidden slots stay hidden.
            if (gearSlotsHidden)
            {
                foreach (GearDraggable slot in gearSlots)
                    slot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Selects the given character as the caravan's current index and opens the caravan UI on
        /// the character menu. If the character is not in the caravan, the index keeps its old
        /// value.
        /// </summary>
        public static void OpenBaseUI(Character character)
        {
            for (int i = 0; i < Game.game.caravan.characters.Count; i++)
            {
                if (Game.game.caravan.characters[i].character == character)
                {
                    Caravan.charIndex = i;
                    break;
                }
            }
            
            // The first argument tells the caravan UI whether the caravan is in a settlement.
            Game.game.caravan.OpenCaravanUI(Game.game.caravan.InSettlement(), MenuType.Character);
        }

        /// <summary>
        /// Replaces any previous paging listeners with the given callbacks; both callbacks are
        /// skipped while the perk panel is open.
        /// </summary>
        public void OverridePagingButtons(Action prevButtonClicked, Action nextButtonClicked)
        {
            buttonPrevCharacter.onClick.RemoveAllListeners();
            buttonPrevCharacter.onClick.AddListener(() =>
            {
                if (!perkUI.gameObject.activeSelf)
                    prevButtonClicked?.Invoke();
            });

            buttonNextCharacter.onClick.RemoveAllListeners();
            buttonNextCharacter.onClick.AddListener(() =>
            {
                // In the prologue, before the perk tutorial is registered, paging past this
                // character locks both paging buttons; the callback still runs.
                if (Game.IsPrologueTutorial() && !Tutorial.FindByName("CharacterPerks").IsRegistered())
                {
                    buttonNextCharacter.interactable = false;
                    buttonPrevCharacter.interactable = false;
                }

                if (!perkUI.gameObject.activeSelf)
                    nextButtonClicked?.Invoke();
            });
        }

        /// <summary>
        /// Activates or deactivates this sheet's tooltip page only when the on-top state changes,
        /// so repeated calls with the same value do nothing.
        /// </summary>
        public void SetOnTopStatus(bool isOnTop)
        {
            if (!initialized)
                Setup();

            if (wasOntop != isOnTop)
                Tooltip.ActivatePage(tooltipPage, isOnTop);

            wasOntop = isOnTop;
        }

        /// <summary>
        /// Returns the next-character button of the first CharUI2 found, or null when none is found
        /// or it is inactive.
        /// </summary>
        public static GameObject GetTutorialRightButton()
        {
            CharUI2 charUI = FindObjectOfType<CharUI2>();
            if (charUI != null && charUI.gameObject.activeInHierarchy)
                return charUI.buttonNextCharacter.gameObject;

            return null;
        }

        /// <summary>
        /// Maps tutorial pin numbers to targets on the first CharUI2 found: 1 is gear slot 1, 2 and
        /// 3 open the gear list and point at a gear slot, 4 is the level button, and anything else
        /// gives null.
        /// </summary>
        public static GameObject GetTutorialTargetCharacter(int pinIndex)
        {
            CharUI2 charUI = FindObjectOfType<CharUI2>();
            if (charUI != null && charUI != null && charUI.gameObject.activeInHierarchy)
            {
                if (pinIndex == 1)
                    return charUI.gearSlots[1].gameObject;
                if (pinIndex == 2)
                {
                    charUI.ShowGearList();
                    
                    // Pin 2 points at slot 0 only when it holds the gear with this id, otherwise
                    // at slot 1.
                    if (charUI.gearSlots[0].Unigear != null && charUI.gearSlots[0].Unigear.gear.airtableUID == "recMfV8fxZMNOEJ5o")
                        return charUI.gearSlots[0].gameObject;
                    
                    return charUI.gearSlots[1].gameObject;
                }
                    
                if (pinIndex == 3)
                {
                    charUI.ShowGearList();
                    return charUI.gearSlots[0].gameObject;
                }
                if (pinIndex == 4)
                    return charUI.buttonLevel.gameObject;
            }

            return null;
        }
        
        /// <summary>
        /// Maps pin 1 to the second prowess button of the perk panel, 2 to its confirm button and 3
        /// to its close button; other pins give null.
        /// </summary>
        public static GameObject GetTutorialTargetPerk(int pinIndex)
        {
            CharUI2 charUI = FindObjectOfType<CharUI2>();
            if (charUI != null && charUI.gameObject.activeInHierarchy)
            {
                if (pinIndex == 1)
                    return charUI.perkUI.prowessBtnList[1].gameObject;
                if (pinIndex == 2)
                    return charUI.perkUI.buttonConfirm.gameObject;
                if (pinIndex == 3)
                    return charUI.perkUI.buttonClose.gameObject;
            }

            return null;
        }

        #region Private functions

        /// <summary>
        /// True when the shown character is locked or when the inspector option locks gear for the
        /// whole component.
        /// </summary>
        private bool Locked => characterLocked || gearLocked;

        /// <summary>
        /// Redraws with the stored enemy side and hidden-slot state, passing gearLocked as the
        /// locked argument.
        /// </summary>
        private void Refresh()
        {
            ApplyCharacter(character, enemySide, gearLocked, gearSlotsHidden);
        }

        // Gear dragging
        private void GearDragStart(GearDraggable gearDraggable)
        {
            if (Locked || dragging || draggingMaybe || gearDraggable.Unigear == null)
                return;

            dragMouseStart = Input.mousePosition;
            draggingMaybe = true;
            dragging = false;
            draggingUnigear = gearDraggable.Unigear;

            // Freezes list scrolling so moving the pointer drags the gear instead of scrolling;
            // Update turns it back on at release.
            if (gearDisplay.activeSelf) gearScroller.scroller.ScrollRect.enabled = false;
        }

        /// <summary>
        /// Mounts the dropped gear into the slot's index for the shown character. Gear on another
        /// character first needs confirmation in a message box, which mounts and redraws when
        /// confirmed.
        /// </summary>
        private void GearDragMount(GearDraggable slot, UniGear unigear)
        {
            if (IsMountedByOtherCharacter(unigear))
                Game.game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "GearMountWarning"), () =>
                {
                    Game.game.caravan.gearHolder.Mount(unigear, character.Character, slot.SlotIndex);
                    Refresh();
                });
            else if (!Game.game.caravan.gearHolder.Mount(unigear, character.Character, slot.SlotIndex))
            {
                if (Game.game.caravan.IsTutorialActive("CharacterGear"))
                    Debug.LogWarning("GEAR TUTORIAL HACK TRIGGERED, MOUNT FAIL REASON: " + GearHolder.GearMountFailReason);
            }
                
            // Redraws at once in every case, including before the message box is answered.
            Refresh();
        }

        private void GearSlotClicked(GearDraggable slot)
        {
            if (!Locked) ShowGearList();
        }

        // Unity methods
        private void Setup()
        {
            // Guarded so callers can invoke it more than once; only the first call wires events.
            if (initialized)
                return;

            tooltip = GetComponentInParent<Tooltip>();

            foreach (TooltipAdder adder in gameObject.GetComponentsInChildren<TooltipAdder>(true))
                adder.TooltipPage = tooltipPage;

            if (buttonSwitchInfoArea != null)
            {
                buttonSwitchInfoArea.onClick.AddListener(SwitchFlavor);
                buttonSwitchInfoArea.gameObject.SetActive(infoAreaVisible);
            }

            if (buttonLevel != null)
            {
                buttonLevel.onClick.AddListener(OpenPerkUI);
                buttonLevel.gameObject.SetActive(infoAreaVisible);
            }

            // Slots and list entries share GearDragStart, so a drag from either follows the same
            // path through Update.
            foreach (GearDraggable slot in gearSlots)
            {
                slot.PointerDownEvent += GearDragStart;
                slot.DragEndEvent += GearDragMount;
                slot.PointerClickEvent += GearSlotClicked;
            }

            buttonClose.gameObject.SetActive(!embeddedInCustomFrame);
            backgroundImage.gameObject.SetActive(!embeddedInCustomFrame);

            // Must be set before the ApplyCharacter call below, which would otherwise call Setup
            // again.
            initialized = true;

            // SwitchFlavor moves Story to Portrait, so the sheet opens on the portrait.
            infoArea = CharInfoArea.Story;
            SwitchFlavor();

            if (Game.game.caravan.characters.Count > 0)
            {
                // Wraps a stale index into range: index 5 with three characters becomes 2. The
                // count check avoids a modulo by zero.
                Caravan.charIndex %= Game.game.caravan.characters.Count;
                ApplyCharacter(Game.game.caravan.characters[Caravan.charIndex]);
            }
        }

        /// <summary>
        /// Each time the sheet is shown it returns to the sheet from the perk panel and shows the
        /// portrait again.
        /// </summary>
        private void OnEnable()
        {
            charSheetContainer.SetActive(true);
            perkUI.gameObject.SetActive(false);

            // In the prologue, before the character pane tutorial is registered, paging backwards
            // is blocked.
            if (Game.IsPrologueTutorial() && !Tutorial.FindByName("CharacterPane").IsRegistered())
                buttonPrevCharacter.interactable = false;

            buttonNextCharacter.gameObject.SetActive(!perkUI.gameObject.activeSelf);
            buttonPrevCharacter.gameObject.SetActive(!perkUI.gameObject.activeSelf);

            if (infoAreaVisible)
            {
                infoArea = CharInfoArea.Portrait;
                imagePortrait.gameObject.SetActive(infoArea == CharInfoArea.Portrait);
                labelStory.gameObject.SetActive(infoArea == CharInfoArea.Story);
                gearDisplay.gameObject.SetActive(infoArea == CharInfoArea.Gears);
            }
        }

        private void Update()
        {
            // Pending drag: releasing the button cancels it; moving more than 5 pixels starts a
            // real one. From (100,100) to (103,104) is exactly 5 and stays pending; to (104,104)
            // is about 5.66 and starts.
            if (draggingMaybe)
            {
                if (!Input.GetMouseButton(0))
                {
                    draggingUnigear = null;
                    draggingMaybe = false;
                    if (gearScroller.scroller.ScrollRect != null) gearScroller.scroller.ScrollRect.enabled = true;
                }
                else if ((Input.mousePosition - dragMouseStart).magnitude > 5)
                {
                    draggingMaybe = false;
                    dragging = true;

                    // The drag visual is parented to the canvas so it can follow the pointer over
                    // the whole screen.
                    draggingTransform = Instantiate(gearDragPrefab);
                    draggingTransform.SetParent(GetComponentInParent<Canvas>().transform);
                    draggingTransform.localScale = Vector3.one;
                    draggingTransform.Find("Mask/Icon").GetComponent<Image>().sprite = draggingUnigear.gear.GetIcon();

                    // Canvas children here are positioned in screen pixels, matching
                    // Input.mousePosition.
                    draggingTransform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
                }
            }
            else if (dragging)
            {
                if (!Input.GetMouseButton(0))
                {
                    // Release: drop onto the gear slot under the pointer, if any, through the
                    // slot's own DragEndEvent, which reaches GearDragMount.
                    GearDraggable slot = GetRaycast();
                    if (slot != null)
                        slot.DragEndEvent?.Invoke(slot, draggingUnigear);

                    foreach (var hit in raycastResults)
                    {
                        // Dropping on the unmount target only unmounts gear that belongs to the
                        // shown character.
                        if (hit.gameObject == gearUnmountTarget && draggingUnigear.mountChar == character.Character)
                        {
                            Game.game.caravan.gearHolder.Unmount(draggingUnigear);
                            Refresh();
                        }
                    }

                    // All drag state is cleared and the slot highlight switched off before the
                    // next frame so a new press starts cleanly.
                    dragging = false;
                    draggingMaybe = false;
                    draggingUnigear = null;

                    UpdateGearSlotEffects(false);
                    Destroy(draggingTransform.gameObject);

                    gearScroller.scroller.ScrollRect.enabled = true;

                    UpdateGearScrollData();
                }
                else
                {
                    Vector3 targetPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
                    draggingTransform.position = targetPos;

                    // While dragging, slots pulse blue when the shown character meets the gear's
                    // mount requirements and red when not.
                    UpdateGearSlotEffects(true, Game.game.caravan.gearHolder.CheckMountRequirements(draggingUnigear.gear, character.Character));
                }
            }

            bool ontop = BaseUIEx.IsOpenCharUI && BaseUIEx.IsTop();
        }

        /// <summary>
        /// Returns the first gear slot under the pointer, or null. Returns null without raycasting
        /// when no character is shown or the gear list is empty. The raycaster and event data are
        /// found once and cached.
        /// </summary>
        private GearDraggable GetRaycast()
        {
            if (character == null || gearScrollData.Count == 0)
                return null;

            if (raycaster == null)
                raycaster = transform.GetComponentInParent<GraphicRaycaster>();

            if (raycastEventData == null)
                raycastEventData = new UnityEngine.EventSystems.PointerEventData(FindObjectOfType<UnityEngine.EventSystems.EventSystem>());

            raycastEventData.position = Input.mousePosition;

            raycastResults.Clear();
            raycaster.Raycast(raycastEventData, raycastResults);

            foreach (var hit in raycastResults)
            {
                // The first hit carrying a GearDraggable wins; hits behind it are not checked.
                if (hit.gameObject.TryGetComponent<GearDraggable>(out var gearSlot))
                    return gearSlot;
            }

            return null;
        }

        // Flavor data
        private void SwitchFlavor()
        {
            if (!infoAreaVisible) return;

            if (infoArea == CharInfoArea.Gears) infoArea = CharInfoArea.Portrait;
            else if (infoArea == CharInfoArea.Portrait) infoArea = CharInfoArea.Story;
            else infoArea = CharInfoArea.Portrait;

            imagePortrait.gameObject.SetActive(infoArea == CharInfoArea.Portrait);
            labelStory.gameObject.SetActive(infoArea == CharInfoArea.Story);
            gearDisplay.gameObject.SetActive(infoArea == CharInfoArea.Gears);
        }

        /// <summary>
        /// Shows the gear list in the info area and refreshes its data; does nothing when the info
        /// area is hidden.
        /// </summary>
        private void ShowGearList()
        {
            if (!infoAreaVisible) return;
            
            infoArea = CharInfoArea.Gears;
            imagePortrait.gameObject.SetActive(infoArea == CharInfoArea.Portrait);
            labelStory.gameObject.SetActive(infoArea == CharInfoArea.Story);
            gearDisplay.gameObject.SetActive(infoArea == CharInfoArea.Gears);

            gearScroller.SetCellSize(102);
            UpdateGearScrollData();
        }

        //Gear scroller
        private void UpdateGearScrollData()
        {
            if (infoAreaVisible && infoArea == CharInfoArea.Gears)
            {
                gearScrollData.Clear();

                foreach (GearSlot slot in Game.game.caravan.gearHolder.GetSlotsSorted())
                {
                    GearScrollData gsd = new GearScrollData();
                    gsd.gear = slot.unigear;
                    gsd.locked = Locked;
                    // With no character shown the entries carry a null character.
                    gsd.character = character?.Character;
                    // List entries feed the same drag path as the mounted slots.
                    gsd.PointerDownEvent += GearDragStart;
                    gsd.tooltip = tooltip;
                    gsd.tooltipText = slot.unigear.gear.GetTooltip(character?.Character, slot.unigear.mountChar);
                    gsd.tooltipPage = tooltipPage;
                    gearScrollData.Add(gsd);
                }

                gearScroller.SetDataList(gearScrollData);
                gearScroller.UpdateView();
            }
        }

        // Gear
        private void UpdateGearSlotEffects(bool enabled, bool equipEnabled = true)
        {
            foreach (GearDraggable slot in gearSlots)
            {
                float shadowStrength = enabled ? 0.6f + 0.4f * Mathf.Sin(4 * Time.time) : 0;

                slot.UpdateShadow(equipEnabled ? new Color(0.18f, 0.368f, 0.5f, shadowStrength) : new Color(0.5647059f, 0, 0, shadowStrength));

                slot.UpdateHoverBlue(equipEnabled, shadowStrength);
                slot.UpdateHoverRed(!equipEnabled, shadowStrength);
            }
        }

        /// <summary>
        /// With a character, fills slots 0 and 1 from its equipped gears and links each slot's
        /// tooltip, using an empty text for an empty slot. Without one, empties every slot, clears
        /// its tooltip and switches its hover highlights off.
        /// </summary>
        private void UpdateGearSlots()
        {
            if (character != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    // GetEquippedGears must return at least two entries.
                    UniGear unigear = character.GetEquippedGears()[i];

                    gearSlots[i].Set(unigear, Locked, character.Character);

                    if (unigear != null)
                        tooltip.AddLink(tooltipPage, tooltipPrefix + "gearSlot" + i.ToString(), unigear.gear.GetTooltip(character?.Character, unigear.mountChar), tooltip.gameObject, gearSlots[i].gameObject, true);
                    else
                        tooltip.AddLink(tooltipPage, tooltipPrefix + "gearSlot" + i.ToString(), "", tooltip.gameObject, gearSlots[i].gameObject, true);
                }
            }
            else
            {
                for (int i = 0; i < gearSlots.Length; i++)
                {
                    gearSlots[i].Set(null, Locked, null);
                    tooltip.AddLink(tooltipPage, tooltipPrefix + "gearSlot" + i.ToString(), "", tooltip.gameObject, gearSlots[i].gameObject, true);
                    gearSlots[i].UpdateHoverBlue(false, 1);
                    gearSlots[i].UpdateHoverRed(false, 1);
                }
            }
        }

        /// <summary>
        /// Hides everything the player may not change on an enemy: skill level changers, level and
        /// info switch buttons, gear slots and loyalty. It also swaps to the enemy background,
        /// unless a custom frame hides both backgrounds.
        /// </summary>
        private void ApplyEnemyDifferences()
        {
            foreach (SkillDisplay sd in skills)
                sd.EnableLevelChanger(!enemySide);

            buttonLevel.gameObject.SetActive(!enemySide && infoAreaVisible);
            buttonSwitchInfoArea.gameObject.SetActive(!enemySide && infoAreaVisible);

            foreach (GearDraggable slot in gearSlots)
                slot.gameObject.SetActive(!enemySide);

            foreach (GameObject v in loyaltyObjects)
                v.SetActive(!enemySide);

            backgroundImage.gameObject.SetActive(!embeddedInCustomFrame && !enemySide);
            backgroundImageEnemy.gameObject.SetActive(!embeddedInCustomFrame && enemySide);
        }

        /// <summary>
        /// Replaces the sheet with the perk panel for the shown character; does nothing when none
        /// is shown.
        /// </summary>
        private void OpenPerkUI()
        {
            if (character == null)
                return;

            Game.game.caravan.InvalidateUI();

            // In the prologue, while character perks are not yet enabled, only the character with
            // this id may open the panel, and opening it starts the perk tutorial; for any other
            // character the method returns.
            if (Game.IsPrologueTutorial() && tutorialEnabled)
            {
                bool allowContinue = true;

                if (!Tutorial.status.charPerkEnabled)
                {
                    if (!character.Character.GetUID().Equals("recwzF7ddPAMPsFhh"))
                        allowContinue = false;
                    else
                        Game.game.caravan.ShowTutorialPerks();
                }

                if (!allowContinue) return;
            }

            Console.ClickLog("char.ButtonProwess " + character.Name);

            Game.game.sound.ClickSfx();
            charSheetContainer.SetActive(false);
            perkUI.gameObject.SetActive(true);
            // Paging is hidden while the panel is open, so the shown character cannot change under
            // it.
            buttonNextCharacter.gameObject.SetActive(!perkUI.gameObject.activeSelf);
            buttonPrevCharacter.gameObject.SetActive(!perkUI.gameObject.activeSelf);
            perkUI.Initialize(character.GameCharacter);
        }

        /// <summary>
        /// Restores the sheet and paging, re-enables the paging buttons blocked by the prologue
        /// tutorial, and redraws the character with locked set to false.
        /// </summary>
        public void ClosePerkUI()
        {
            charSheetContainer.SetActive(true);
            perkUI.gameObject.SetActive(false);
            buttonNextCharacter.gameObject.SetActive(!perkUI.gameObject.activeSelf);
            buttonPrevCharacter.gameObject.SetActive(!perkUI.gameObject.activeSelf);

            if (Game.IsPrologueTutorial())
            {
                if (Tutorial.FindByName("CharacterPerks").IsRegistered())
                    buttonPrevCharacter.interactable = true;

                buttonNextCharacter.interactable = true;
            }

            ApplyCharacter(character, enemySide, false);
        }

        public bool IsOpenPerkUI()
        {
            return perkUI.gameObject.activeSelf;
        }

        /// <summary>
        /// True only when the gear is mounted and its mount character is not the shown one; with no
        /// character shown, any mounted gear counts as another's.
        /// </summary>
        private bool IsMountedByOtherCharacter(UniGear unigear)
        {
            Character mountChar = Game.game.caravan.gearHolder.GetMountCharacter(unigear);
            bool mountedByThis = mountChar == character?.Character;

            return mountChar != null && !mountedByThis;
        }

        /// <summary>
        /// Restores the paging buttons that the prologue tutorial disabled, so they work the next
        /// time the sheet is shown.
        /// </summary>
        private void OnDisable()
        {
            if (Game.IsPrologueTutorial())
            {
                if (Tutorial.FindByName("CharacterPerks").IsRegistered())
                    buttonPrevCharacter.interactable = true;

                buttonNextCharacter.interactable = true;
            }
        }
        #endregion
    }
}
