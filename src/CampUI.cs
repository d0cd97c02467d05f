/*
 * Runs the camp screen, which previews and commits one camp day for the caravan. Initialize
 * snapshots the caravan's properties, starts the camp through game.camp, wires every widget found
 * under the prefab hierarchy, and seeds the ration and defence choices. Each frame Update calls
 * Refresh; when the caravan asks for a refresh, it recomputes projected morale, vigor, nutrition
 * and obedience by temporarily applying the chosen options and restoring the properties, then
 * redraws labels, buttons and tooltips. Button handlers mostly write flags on game.camp and
 * invalidate the UI, and they act only while IsTop holds. End Day passes the ration and defence
 * choices to EndCamp and then runs a chain of result screens and callbacks that ends in
 * CampingEnd; Cancel restores the pre-camp snapshot, and Kill tears the screen down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using TMPro;
using UnityEngine.UI;

public class CampUI : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance; all camp, caravan, sound and calendar access in this class goes
    /// through it.
    /// </summary>
    public static Game game;
    private GameObject prefab;
    /// <summary>
    /// The GameObject this component sits on, assigned in Awake; Kill destroys it together with
    /// this component.
    /// </summary>
    private GameObject instance;
    /// <summary>
    /// Its sortingOrder is compared with BaseUI.order in IsTop, which gates every handler and the
    /// per-frame work.
    /// </summary>
    public Canvas canvas;
    private GameObject holder;
    /// <summary>
    /// The "Holder/Back" object; every transform.Find path below, including the tutorial cursor
    /// targets, is relative to it, so renaming prefab children breaks those lookups.
    /// </summary>
    private GameObject back;
    private TextMeshProUGUI moraleValue;
    private TextMeshProUGUI vigorValue;
    private TextMeshProUGUI nutritionValue;
    private TextMeshProUGUI obedienceValue;
    private TextMeshProUGUI workforceValue;
    private TextMeshProUGUI unpaidDays;
    private TextMeshProUGUI dailyValue;
    private TextMeshProUGUI accruedValue;
    private ButtonUI btnMoraleBoost;
    private ButtonUI btnRationLock;
    private ButtonUI btnPayLock;
    private ButtonUI btnPayDouble;
    private ButtonUI btnPayNow;
    private ButtonUI btnPayLater;
    private ButtonUI btnLiberate;
    private ButtonUI btnWhip;
    private ButtonUI btnCancel;
    private Vagrus.SuppliesUI suppliesUI;
    /// <summary>
    /// Set in Initialize, and cleared by any action that triggers an event or calls into the
    /// caravan (banter, reset, whip, liberate), after which Cancel no longer works.
    /// </summary>
    public bool cancelEnabled = false;
    /// <summary>
    /// Applied to the defend button of each companion circle in FindCompanion; that button triggers
    /// the companion reset event in easy mode.
    /// </summary>
    public Sprite compResetBaseState;
    public SpriteState compResetState;
    /// <summary>
    /// Caravan properties captured at the very start of Initialize; ButtonCancel restores them to
    /// undo everything done while camping.
    /// </summary>
    private List<PropInstanceSave> beforeCampProperties;
    /// <summary>
    /// Scratch snapshot used only inside GetVirtualEffectValues to undo its temporary property
    /// changes.
    /// </summary>
    private List<PropInstanceSave> saveProperties;
    /// <summary>
    /// Filled in the same order as Camp.rationlist, so an index from GetMaxAvailableRationIndex
    /// addresses both lists.
    /// </summary>
    private List<ButtonUI> btnRations;
    private GameObject crewChangeMask;
    private GameObject consumptionMask;
    private DeployImages deployImages;
    private Button btnEndDay;
    private CrewChangeBox crewChangeBox;
    public CompanionBox companionBox;
    private DefenceBox defenceBox;
    /// <summary>
    /// The selected ration, one of the Camp.rationlist values, shown as a percentage on the ration
    /// buttons; it is passed to EndCamp.
    /// </summary>
    private int consumptionRation;
    /// <summary>
    /// Defence order number from 1 to 3, matching the Defence1..Defence3 buttons and the
    /// "&lt;mode&gt;Camp&lt;n&gt;" impact names.
    /// </summary>
    private int defenceMode;
    /// <summary>
    /// Projected values computed by GetVirtualEffectValues; the status labels show these rather
    /// than the caravan's current values.
    /// </summary>
    private int virtualMorale;
    private int virtualVigor;
    private int virtualNutrition;
    private int virtualObedience;
    private Tooltip tooltip;
    private AudioSource campSfx;
    /// <summary>
    /// Static, so it outlives this screen; Initialize sets it from the fromEvent argument.
    /// </summary>
    public static bool multiDaysFromEvent;


    public bool IsMouseOver()
    {
        // Delegates to the game's hit test on this screen's root object.
        return game.IsMouseOverUI(instance);
    }

    private void Awake()
    {
        // Runs before instance is assigned; it only loads assets.
        LoadResources();
        instance = gameObject;
        // Kept transparent until the first Update sets alpha to 1, so nothing is shown before
        // Initialize has filled the widgets.
        instance.GetComponent<CanvasGroup>().alpha = 0f;
        canvas = instance.GetComponent<Canvas>();
        // Takes the next sort order; Kill calls BaseUI.DecreaseOrder to give it back, and IsTop
        // compares against BaseUI.order - 1.
        canvas.sortingOrder = BaseUI.GetIncrementOrder();
        tooltip = gameObject.AddComponent<Tooltip>();
        // The tooltip component is owned by this screen; Kill destroys it and deactivates the
        // "camp" tooltip page.
        tooltip.useScaleFactor = true;
    }

    public void SetVisible(bool show)
    {
        instance.SetActive(show);
    }

    /// <summary>
    /// Captures the camp flags plus the two UI-local choices (consumptionRation, defenceMode).
    /// Initialize reads campMode, consumptionRation and defenceMode back from this object and hands
    /// it to game.camp.LoadSettings for the rest.
    /// </summary>
    public CampUISave Save()
    {
        CampUISave campUISave = new CampUISave();
        campUISave.campMode            = game.camp.campMode;
        campUISave.consumptionRation   = consumptionRation;
        campUISave.defenceMode         = defenceMode;

        campUISave.huntingScouts       = game.camp.huntingScouts;
        campUISave.foragingWorkers     = game.camp.foragingWorkers;
        campUISave.foragingSlaves      = game.camp.foragingSlaves;
        campUISave.oddJobsWorkers      = game.camp.oddJobsWorkers;
        campUISave.oddJobsSlaves       = game.camp.oddJobsSlaves;

        campUISave.moraleBoost   = game.camp.moraleBoost;
        campUISave.rationLock           = game.camp.rationLock;
        campUISave.payLock              = game.camp.payLock;
        campUISave.huntingLock          = game.camp.huntingLock;
        campUISave.oddJobsLock          = game.camp.oddJobsLock;
        campUISave.promiseDouble        = game.camp.promiseDouble;
        campUISave.payAll               = game.camp.payAll;
        campUISave.healBoost            = game.camp.healBoost;
        campUISave.silentHeal           = game.camp.silentHeal;
        campUISave.silentHF           = game.camp.silentHF;
        campUISave.hfSave = game.camp.hfSave;
        return campUISave;
    }

    /// <summary>
    /// Step callback for the first camp tutorial: pins 1 to 8 move the tutorial cursor onto a fixed
    /// widget, and any other pin only closes the listed menus. Each path must exist under back, or
    /// Find returns null and .gameObject throws.
    /// </summary>
    private void TutorialCampUIPin(int pin)
    {
        game.caravan.CloseUIs(new List<MenuType> { MenuType.Codex, MenuType.Journal, MenuType.Chart, MenuType.Caravan });
        if (pin == 1) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Pay/BtnPayDouble").gameObject, 0f, -40f);
        } else if (pin == 2) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Pay/BtnPayLater").gameObject, 0f, -40f);
        } else if (pin == 3) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Obedience/BtnWhip").gameObject, 0f, -40f);
        } else if (pin == 4) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Workforce/Value").gameObject, 0f, 0f);
        } else if (pin == 5) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Nutrition/Value").gameObject, 110, 0f);
        } else if (pin == 6) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Pay/BtnPayLock").gameObject, 0f, -40f);
        } else if (pin == 7) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Status/Rations/BtnLock").gameObject, 0f, -40f);
        } else if (pin == 8) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Hunting/Left/BtnLock").gameObject, 0f, -40f);
        }
    }
    /// <summary>
    /// Step callback for the second tutorial, pointing at the hunting and foraging slots.
    /// </summary>
    private void TutorialCampUI2Pin(int pin)
    {
        game.caravan.CloseUIs(new List<MenuType> { MenuType.Codex, MenuType.Journal, MenuType.Chart, MenuType.Caravan });
        if (pin == 1) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Hunting/Left/Scout").gameObject, 0f, 0f);
        } else if (pin == 2) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Hunting/Right/Worker").gameObject, 0f, 0f);
        } else if (pin == 3) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Hunting/Right/Slave").gameObject, 0f, 0f);
        }
    }
    /// <summary>
    /// Step callback for the third tutorial; pin 6 targets the End Day button directly instead of a
    /// path lookup.
    /// </summary>
    private void TutorialCampUI3Pin(int pin)
    {
        game.caravan.CloseUIs(new List<MenuType> { MenuType.Codex, MenuType.Journal, MenuType.Chart, MenuType.Caravan });
        if (pin == 1) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Crew/CrewChange/Prop").gameObject, 0f, 0f);
        } else if (pin == 2) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Crew/Companions/CompanionPool/Companion1/ButtonBanter").gameObject, 0f, -40f);
        } else if (pin == 3) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Crew/Companions/ChanceMeter").gameObject, 0f, -20f);
        } else if (pin == 4) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Crew/Companions/BtnHealBoost").gameObject, 0f, -40f);
        } else if (pin == 5) {
            game.caravan.ShowTutorialCursor(back.transform.Find("Defence/Defence1").gameObject, 0f, 0f);
        } else if (pin == 6) {
            game.caravan.ShowTutorialCursor(btnEndDay.gameObject, 0f, -50f);
        }
    }
    /// <summary>
    /// Starts the tutorial chain CampUI, CampUI2, CampUI3: each page is opened with the next Show
    /// method as its follow-up. If a tutorial reports itself registered, the method returns and the
    /// later pages in the chain are not opened from it.
    /// </summary>
    private void ShowTutorialCampUI()
    {
        Tutorial tutorial = Tutorial.FindByName("CampUI");
        if (tutorial.IsRegistered())
            return;
        game.caravan.OpenTutorialUI(tutorial, ShowTutorialCampUI2, TutorialCampUIPin);
    }
    private void ShowTutorialCampUI2()
    {
        Tutorial tutorial = Tutorial.FindByName("CampUI2");
        if (tutorial.IsRegistered())
            return;
        game.caravan.OpenTutorialUI(tutorial, ShowTutorialCampUI3, TutorialCampUI2Pin);
    }
    private void ShowTutorialCampUI3()
    {
        Tutorial tutorial = Tutorial.FindByName("CampUI3");
        if (tutorial.IsRegistered())
            return;
        // Last link in the chain, so it has no follow-up.
        game.caravan.OpenTutorialUI(tutorial, null, TutorialCampUI3Pin);
    }
    /// <summary>
    /// Needs FindComponents to have run first, because it uses back and defenceBox. General camps
    /// keep the defence title and base background; settlement camps retitle the box and swap the
    /// background.
    /// </summary>
    private void CampModeRelatedModifications()
    {
        Image bg = back.GetComponent<Image>();
        switch (game.camp.campMode)
        {
            case CampMode.General:
                defenceBox.title.text = "Defense orders";
                bg.sprite = Game.LoadSprite("Camp/", "base");
                break;
            case CampMode.Settlement:
                defenceBox.title.text = "Relaxation";
                bg.sprite = Game.LoadSprite("Camp/", "base2");
                break;
        }
        if (game.camp.campMode == CampMode.Settlement)
        {
            // Settlement buttons get the images "mansio1", "mansio2" and "mansio3", in the same
            // order as defenceBox.buttons.
            int i = 1;
            foreach (DefenceButton button in defenceBox.buttons)
            {
                button.image.GetComponent<Image>().sprite = Game.LoadSprite("Settlement/", "mansio" + i.ToString());
                i++;
            }
        }
    }

    public void Initialize(CampMode campMode, CampUISave campUISave = null, bool skipBegin = false, bool fromEvent = false, bool skipReset = false)
    {
        // The snapshot must come before BeginCamp and LoadSettings so that Cancel rolls back any
        // property changes those calls make.
        game.caravan.SaveProperties(ref beforeCampProperties);

        // A saved state overrides the campMode argument for the camp logic.
        game.camp.campMode = campUISave != null ? campUISave.campMode : campMode;
        game.camp.BeginCamp(skipBegin);

        // Cancel is never offered when the camp was opened from an event, and the tutorial status
        // can also switch it off.
        cancelEnabled    = !fromEvent && Tutorial.status.campCancelEnabled;
        multiDaysFromEvent = fromEvent;

        // Loads flags such as moraleBoost, rationLock and payAll before FindComponents, which sets
        // the toggle buttons' initial selection from them.
        game.camp.LoadSettings(campUISave, skipReset);

        FindComponents();
        // Runs after FindComponents because it writes into the defence box that FindComponents
        // creates.
        CampModeRelatedModifications();

        // Ration priority: the saved value, then the camp's own ration when the ration lock is on,
        // otherwise CampTweak.DefaultConsumptionRation. UpdateConsumptionButtons below replaces it
        // if that ration is not selectable.
        consumptionRation = campUISave != null ? campUISave.consumptionRation : (game.camp.rationLock ? game.camp.consumptionRation : CampTweak.DefaultConsumptionRation);
        defenceMode = campUISave != null ? campUISave.defenceMode : game.camp.GetDefenceMode();
        // A saved or suggested defence order that is currently unavailable falls back to order 1.
        if (!game.camp.IsDefenceModeEnabled(defenceMode))
            defenceMode = 1;
        // Projected values are needed before the first Refresh draws the status labels.
        GetVirtualEffectValues();
        // Passing true makes the first pass fix up an unselectable ration, clearing the ration
        // lock if needed.
        UpdateConsumptionButtons(true);
        UpdateDefenceButtons();
        UpdateDefenceTooltips();
        // Forces the next Refresh to run its full update block.
        game.caravan.InvalidateUI();
        Refresh();
        if (Game.IsPrologueTutorial())
            ShowTutorialCampUI();
        // The ambient loop is kept in campSfx so PauseSounds can pause and resume it while another
        // UI covers this one.
        if (campMode == CampMode.General)
            campSfx = game.sound.GeneralCampSfx();
        else if (campMode == CampMode.Settlement)
            campSfx = game.sound.SettlementCampSfx();
    }

    private void LoadResources()
    {
        // Called from Awake; only assets are loaded here, and no hierarchy lookups are made.
        prefab = (Resources.Load("Camp/Prefab/CampUI") as GameObject);
        deployImages.selected =         Game.LoadSprite("Combat/UI/Deploy/", "deploy-current-pick");
        deployImages.gold =             Game.LoadSprite("UI/Char/", "color-gold");
        deployImages.gray =             Game.LoadSprite("UI/Char/", "color-base");
        deployImages.red =              Game.LoadSprite("UI/Char/", "color-red");
    }

    /// <summary>
    /// Undoes the whole camp. An active morale boost is switched off first so that its cooldown, a
    /// static field outside the property snapshot, is reset. The snapshot restore then overwrites
    /// the Resourcefulness refund together with every other property change.
    /// </summary>
    private void ButtonCancel()
    {
        if (!IsTop())
            return;
        if (!IsButtonCancelEnabled())
            return;
        if (btnMoraleBoost.IsSelected()) {
            // The button is deselected before the toggle because ToggleMoraleBoost reads the new
            // state from the button.
            btnMoraleBoost.Select(false);
            ToggleMoraleBoost();
        }
        game.caravan.RestoreProperties(ref beforeCampProperties);
        Game.TestRandomize(-1);
        // Passes fastDay = true into Kill and on to the map's night effect.
        Kill(true);
    }

    /// <summary>
    /// Reads the button's new selection. Turning the boost on charges LeaderTweak.CostOfEncourage
    /// Resourcefulness and blocks reuse until today plus FreqOfEncourageActive; for example, day
    /// stamp 40 with a frequency of 3 gives 43. Turning it off refunds the cost and resets the
    /// cooldown to today, so switching it on and off in the same camp costs nothing.
    /// </summary>
    private void ToggleMoraleBoost()
    {
        if (!IsTop())
            return;
        game.camp.moraleBoost = btnMoraleBoost.IsSelected();
        if (game.camp.moraleBoost) {
            Caravan.encourageCanActiveDay = game.calendar.GetDayStamp() + LeaderTweak.FreqOfEncourageActive;
            game.caravan.AddProperty(Prop.Resourcefulness, -LeaderTweak.CostOfEncourage, false);
        } else {
            Caravan.encourageCanActiveDay = game.calendar.GetDayStamp();
            game.caravan.AddProperty(Prop.Resourcefulness, +LeaderTweak.CostOfEncourage, false);
        }
    }

    /// <summary>
    /// Only stores the flag; the next refresh doubles the displayed daily upkeep and applies the
    /// PromiseDouble impact in the preview.
    /// </summary>
    private void TogglePayDouble()
    {
        if (!IsTop())
            return;
        game.camp.promiseDouble = btnPayDouble.IsSelected();
    }

    /// <summary>
    /// Mode 1 is wired to Pay Now and mode 2 to Pay Later in FindComponents; only mode 1 sets
    /// payAll.
    /// </summary>
    private void TogglePayMode(int mode)
    {
        if (!IsTop())
            return;
        game.camp.payAll = mode == 1;
    }

    /// <summary>
    /// Collects the fixed display rows Row1, Row2 and so on under the mask, stopping at the first
    /// missing row or after 16. The data rows are scrolled through them by UpdateCrewChangeScroll.
    /// </summary>
    private void FindCrewChange(CrewChangeBox box)
    {
        GameObject holder = back.transform.Find("Crew/CrewChange").gameObject;
        crewChangeMask = holder.transform.Find("Mask").gameObject;
        TextMeshProUGUI title = holder.transform.Find("Prop").GetComponent<TextMeshProUGUI>();
        tooltip.AddLink("camp", "CrewChangeTitle", Tooltip.GetDescription("CrewChange"), instance, title.gameObject, true);
        // Cleared first, so calling this again does not duplicate rows.
        box.rows.Clear();
        int idx = 1;
        while (idx <= 16)
        {
            if (!crewChangeMask.transform.Find("Row" + idx))
            {
                break;
            }
            GameObject row = crewChangeMask.transform.Find("Row" + idx).gameObject;
            StatRow statRow = new StatRow();
            statRow.val = row.transform.Find("Val1").gameObject.GetComponent<TextMeshProUGUI>();
            statRow.prop = statRow.val.transform.Find("Prop1").gameObject.GetComponent<TextMeshProUGUI>();
            box.rows.Add(statRow);
            idx++;
        }
        // idx is one past the last row found; for example, Row1..Row8 existing leaves idx at 9, so
        // the scroller is told about 8 visible rows.
        box.scroller = new Scroller(canvas, crewChangeMask, idx - 1, 150f, 0.04f);
        box.scroller.Initialize();
    }

    /// <summary>
    /// Wires the button Defence&lt;idx&gt; and records its child images. The lambda captures the
    /// idx parameter, so each button reports its own number to ButtonDefence.
    /// </summary>
    private void RegisterButtonDefence(GameObject defenceHolder, DefenceBox box, int idx)
    {
        Button button = defenceHolder.transform.Find("Defence" + idx).gameObject.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonDefence(idx));

        GameObject image = button.gameObject.transform.Find("Image").gameObject;
        GameObject border = button.gameObject.transform.Find("Border").gameObject;
        GameObject selBorder = button.gameObject.transform.Find("ActiveBorder").gameObject;
        GameObject warnBorder = button.gameObject.transform.Find("WarnBorder").gameObject;
        GameObject selShadow = button.gameObject.transform.Find("ActiveShadow").gameObject;
        GameObject check = button.gameObject.transform.Find("ActiveCheck").gameObject;
        box.buttons.Add(new DefenceButton(button, image, border, selBorder, warnBorder, selShadow, check, game.camp.IsDefenceModeActive(defenceMode)));
        // The tooltip is registered with empty text; UpdateDefenceTooltips fills it in during
        // Initialize.
        tooltip.AddLink("camp", "ButtonDefence" + idx, "", instance, button.gameObject, true);
    }

    /// <summary>
    /// Registers exactly three buttons, Defence1..Defence3, in order. UpdateDefenceButtons numbers
    /// buttons from 1 by their list position, so this order must match the mode numbers.
    /// </summary>
    private void FindDefence(DefenceBox box)
    {
        GameObject defenceHolder = back.transform.Find("Defence").gameObject;
        int idx = 1;
        RegisterButtonDefence(defenceHolder, box, idx++);
        RegisterButtonDefence(defenceHolder, box, idx++);
        RegisterButtonDefence(defenceHolder, box, idx++);

        box.description = defenceHolder.transform.Find("Description").gameObject.GetComponent<TextMeshProUGUI>();
        box.title = defenceHolder.transform.Find("Box/Title").gameObject.GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Wires the companion panel: scroll arrows, the deputy assignment button, the heal toggles and
    /// the chance meter. It then collects the circles Companion1..Companion16 until the first
    /// missing one. The toggles start from the camp's healBoost and silentHeal flags.
    /// </summary>
    private void FindCompanion(CompanionBox box)
    {
        GameObject holder = back.transform.Find("Crew/Companions").gameObject;
        box.buttonPrev = holder.transform.Find("BtnLeftArrow").GetComponent<ButtonUI>();
        box.buttonPrev.SetClickMethod(ButtonLeftScroll);
        box.buttonNext = holder.transform.Find("BtnRightArrow").GetComponent<ButtonUI>();
        box.buttonNext.SetClickMethod(ButtonRightScroll);
        box.buttonAssign = holder.transform.Find("BtnAssign").GetComponent<ButtonUI>();
        box.buttonAssign.SetClickMethod(ButtonAssignDeputies);
        box.buttonHealBoost = holder.transform.Find("BtnHealBoost").GetComponent<ButtonUI>();
        box.buttonHealBoost.SetToggleMode(true);
        box.buttonHealBoost.SetClickMethod(ToggleHealBoost);
        box.buttonHealBoost.InitializeTooltip("camp");
        box.buttonHealBoost.UpdateTooltip(Tooltip.GetDescription("HealBoostButton"));
        box.buttonHealBoost.Select(game.camp.healBoost);
        box.buttonSilentHeal = holder.transform.Find("BtnSilentHeal").GetComponent<ButtonUI>();
        box.buttonSilentHeal.SetToggleMode(true);
        box.buttonSilentHeal.SetClickMethod(ToggleSilentHeal);
        box.buttonSilentHeal.InitializeTooltip("camp");
        box.buttonSilentHeal.UpdateTooltip(Tooltip.GetDescription("SilentHealButton"));
        box.buttonSilentHeal.Select(game.camp.silentHeal);
        box.healChanceMeter = new ChanceMeter(holder.transform.Find("ChanceMeter").gameObject);
        box.circles.Clear();
        Transform comradeHolder = holder.transform.Find("CompanionPool");
        // The callbacks are static on CompanionCircle and shared by all circles; UpdateCompanion
        // sets them again on every refresh.
        CompanionCircle.ResetDrag();
        CompanionCircle.EnableDrag(false);
        CompanionCircle.SetHamburgerCallback(ButtonStatCharacter);
        CompanionCircle.SetBanterCallback(ButtonBanterCharacter);
        // The reset callback is set only in easy mode outside the prologue.
        if (!Game.IsPrologue() && Game.IsEasyMode()) {
            CompanionCircle.SetDefendCallback(ButtonCompResetCharacter);
        }
        int idx = 1;
        while (idx <= 16)
        {
            Transform comradeTransform = comradeHolder.transform.Find("Companion" + idx);
            if (comradeTransform == null)
            {
                break;
            }
            CompanionCircle companionCircle = comradeTransform.GetComponent<CompanionCircle>();
            companionCircle.defendButton.spriteState = compResetState;
            ((Image)companionCircle.defendButton.targetGraphic).sprite = compResetBaseState;
            companionCircle.canvas = this.canvas;
            box.circles.Add(companionCircle);
            idx++;
        }
    }

    /// <summary>
    /// The arrows step the companion window by one character in either direction.
    /// </summary>
    private void ButtonLeftScroll()
    {
        ButtonScrollCharacter(-1);
    }

    private void ButtonRightScroll()
    {
        ButtonScrollCharacter(+1);
    }

    /// <summary>
    /// Character sheets stay closed while an event is active, and in the prologue tutorial until
    /// the tutorial enables them.
    /// </summary>
    private bool IsButtonStatEnabled()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.charEnabled)
            return false;
        if (game.IsActiveEvent())
            return false;
        return true;
    }

    /// <summary>
    /// Opens the character sheet for the clicked circle's character.
    /// </summary>
    private void ButtonStatCharacter(CompanionCircle companionCircle)
    {
        if (!IsTop())
            return;
        if (!IsButtonStatEnabled())
            return;
        game.sound.ClickSfx();
        Console.ClickLog("camp.CompanionStat " + companionCircle.GetCharacter().GameName());
        Vagrus.UI.CharUI2.OpenBaseUI(companionCircle.GetCharacter());
    }

    /// <summary>
    /// Triggers a banter event only when one exists for that character. Cancel is disabled first,
    /// because the event runs on top of the camp and its effects are not part of the undo path.
    /// </summary>
    private void ButtonBanterCharacter(CompanionCircle companionCircle)
    {
        if (!IsTop())
            return;
        GameEvent banterEvent = GameEvent.GetBanterEvent(companionCircle.GetCharacter());
        if (banterEvent)
        {
            cancelEnabled = false;
            game.sound.ClickSfx();
            Console.ClickLog("camp.CompanionBanter " + companionCircle.GetCharacter().GameName());
            game.caravan.SetLeaderDependency(true);
            GameEvent.TriggerNewEvent(banterEvent, game.caravan.curNode);
        }
    }

    /// <summary>
    /// Looks up a fixed event by UID and triggers it at the caravan's current node, disabling
    /// cancel first; if the lookup fails, a warning is logged.
    /// </summary>
    private void ButtonWoundCharacter(CompanionCircleOld companionCircle)
    {
        if (!IsTop())
            return;
        GameEvent woundEvent = Vagrus.Data.AirTableItem<GameEvent>.FindByUID("cf33LVc5xL4gGeeh");
        if (woundEvent)
        {
            cancelEnabled = false;
            game.sound.ClickSfx();
            Console.ClickLog("camp.CompanionWound " + companionCircle.GetCharacter().GameName());
            GameEvent.TriggerNewEvent(woundEvent, game.caravan.curNode);
        }
        else
        {
            Debug.LogWarning("Healing event not found");
        }
    }
    /// <summary>
    /// Same pattern as the banter handler, but with a fixed event looked up by UID; this handler is
    /// the defend callback registered only in easy mode outside the prologue.
    /// </summary>
    private void ButtonCompResetCharacter(CompanionCircle companionCircle)
    {
        if (!IsTop())
            return;
        GameEvent compresetEvent = Vagrus.Data.AirTableItem<GameEvent>.FindByUID("KvU3SLhPvZvL5s9Y");
        if (compresetEvent)
        {
            cancelEnabled = false;
            game.sound.ClickSfx();
            Console.ClickLog("camp.CompanionReset " + companionCircle.GetCharacter().GameName());
            GameEvent.TriggerNewEvent(compresetEvent, game.caravan.curNode);
        }
        else
        {
            Debug.LogWarning("CompanionReset event not found");
        }
    }

    /// <summary>
    /// Clamps the first visible character index to the range 0 to (characters - circles). For
    /// example, 7 characters and 5 circles give a limit of 2, so scrollidx stays between 0 and 2.
    /// With fewer characters than circles, the limit is 0 and scrolling has no effect. The UI is
    /// invalidated first so UpdateCompanion redraws the window.
    /// </summary>
    private void ButtonScrollCharacter(int step)
    {
        if (!IsTop())
            return;
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        // Negative when there are fewer characters than circles; it is clamped to 0 below.
        int limit = game.caravan.characters.Count - companionBox.circles.Count;
        if (limit < 0)
            limit = 0;
        companionBox.scrollidx += step;
        if (companionBox.scrollidx < 0)
        {
            companionBox.scrollidx = 0;
            return;
        }
        if (companionBox.scrollidx > limit)
            companionBox.scrollidx = limit;
    }

    /// <summary>
    /// Drives whether the left arrow is enabled in UpdateCompanion.
    /// </summary>
    private bool CanScrollCompanionLeft()
    {
        return companionBox.scrollidx > 0;
    }

    /// <summary>
    /// Uses the same limit formula as ButtonScrollCharacter, so the right arrow is disabled exactly
    /// when a further step would be clamped.
    /// </summary>
    private bool CanScrollCompanionRight()
    {
        int limit = game.caravan.characters.Count - companionBox.circles.Count;
        if (limit < 0)
            limit = 0;
        return companionBox.scrollidx < limit;
    }

    /// <summary>
    /// Opens the caravan screen on the Role tab; this is blocked in the prologue tutorial until
    /// roles are enabled.
    /// </summary>
    private void ButtonAssignDeputies()
    {
        if (!IsTop())
            return;
        if (Game.IsPrologueTutorial() && !Tutorial.status.roleEnabled)
            return;
        Console.ClickLog("camp.AssignDeputies");
        game.caravan.OpenCaravanUI(false, MenuType.Role);
    }

    /// <summary>
    /// Only stores the choice and invalidates; the next Refresh reselects the buttons and
    /// recomputes the projected values for the new ration.
    /// </summary>
    private void ButtonConsumptionRation(int ration)
    {
        if (!IsTop())
            return;
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        consumptionRation = ration;
    }

    /// <summary>
    /// An unavailable defence order is ignored. The UI is still invalidated, so the next Refresh
    /// runs in either case.
    /// </summary>
    private void ButtonDefence(int defence)
    {
        if (!IsTop())
            return;
        game.caravan.InvalidateUI();
        if (!game.camp.IsDefenceModeEnabled(defence))
            return;
        game.sound.ClickSfx();
        defenceMode = defence;
        UpdateDefenceButtons();
    }

    /// <summary>
    /// Enables and selects each ration button against the camp's rules. If the current ration is
    /// not selectable, the ration lock is cleared and the ration falls back to the entry at
    /// GetMaxAvailableRationIndex, or to rationlist[0] with no button selected when that index is
    /// -1. For example, if the current ration is disabled and the index is 2, button 2 is selected
    /// and consumptionRation becomes rationlist[2].
    /// </summary>
    private void UpdateConsumptionButtons(bool watchRationLock = false)
    {
        int incompletePixel = game.camp.GetMaxAvailableRationIndex();
        bool rationFound = false;
        foreach (ButtonUI button in btnRations)
        {
            if (game.camp.IsConsumptionRationSelectable(button.GetIntParam()))
            {
                button.Enable(true);
                bool sel = button.GetIntParam() == consumptionRation;
                // Becomes true only when the current ration matches an enabled button; a disabled
                // match is treated as not found.
                rationFound = rationFound || sel;
                button.Select(sel);
            }
            else
            {
                button.Enable(false);
                button.Select(false);
            }
        }
        if (!rationFound)
        {
            btnRationLock.Select(false);
            game.camp.rationLock = false;
            if (incompletePixel != -1)
            {
                btnRations[incompletePixel].Select(true);
                consumptionRation = Camp.rationlist[incompletePixel];
            }
            else
            {
                consumptionRation = Camp.rationlist[0];
            }
        }
    }

    /// <summary>
    /// Marks the button whose number equals defenceMode as selected, enables each button by the
    /// camp's rules, and fills the description box. For example, a general camp with order 2 looks
    /// up the impact "GeneralCamp2".
    /// </summary>
    private void UpdateDefenceButtons()
    {
        int i = 1;
        foreach (DefenceButton button in defenceBox.buttons)
        {
            bool enabled = TweakFunctions.IsGeneralCampEnabled(i, false);
            bool enabled2 = TweakFunctions.IsGeneralCampEnabled(i, true);
            button.Select(i == defenceMode);
            button.Enable(game.camp.IsDefenceModeEnabled(i));
            // Warns when an order passes the second guard check but fails the first one, outside
            // settlements; the tooltip explains this case as meeting the alternative requirement
            // at a Vigor cost.
            button.Warn(enabled2 && !enabled && !game.camp.IsSettlementCamp());
            i++;
        }
        Impact impact = Impact.FindByName(game.camp.campMode.ToString() + "Camp" + defenceMode);
        if (impact == null)
        {
            Debug.LogWarning("impact not found: " + game.camp.campMode.ToString() + "Camp" + defenceMode);
            return;
        }
        string desc = game.camp.GetDefenceDescription(impact.description, defenceMode, false);
        int cost = game.camp.GetDefenceCost(defenceMode);
        // A cost line is added only when the order costs money.
        if (cost > 0)
            desc += "\nCost: " + game.caravan.FormatMoney(cost);
        defenceBox.description.text = desc;
    }

    /// <summary>
    /// Rebuilds the tooltip of all three defence buttons, not only the selected one. The dependency
    /// text's placeholders %required1%, %required2% and %actual% are filled with the first guard
    /// count (green when met, red when not), the alternative count with its Vigor cost (only when
    /// the first is not met), and the caravan's guard count.
    /// </summary>
    private void UpdateDefenceTooltips()
    {
        int i;
        for (i = 1; i <= 3; i++)
        {
            Impact impact = Impact.FindByName(game.camp.campMode.ToString() + "Camp" + i);
            string text = game.camp.GetDefenceDescription(impact.description, i, true);
            int cost = game.camp.GetDefenceCost(i);
            if (cost > 0)
                text += "\nCost: " + game.caravan.FormatMoney(cost);
            string dependencyText = impact.GetDependencyText(true);
            int requiredCount = TweakFunctions.GetGuardCrewForRate(TweakFunctions.GetGeneralCampRequiredGuardRate(i, false));
            // Order 1 has no alternative requirement, so its second count is 0.
            int requiredCount2 = i == 1 ? 0 : TweakFunctions.GetGuardCrewForRate(TweakFunctions.GetGeneralCampRequiredGuardRate(i, true));
            int actual = game.caravan.GetProperty(Prop.CrewGuard, true);
            bool sufficient = TweakFunctions.IsGeneralCampEnabled(i, false);
            bool sufficient2 = TweakFunctions.IsGeneralCampEnabled(i, true);
            string requiredString = "<color=" + (sufficient ? Tooltip.green : Tooltip.red) + ">" + requiredCount.ToString() + "</color>";
            // Left empty when the first requirement is met. For example, with 4 guards required
            // and 3 present, the text becomes a red "4" followed by " or N at the cost of -V
            // Vigor".
            string requiredString2 = sufficient? "" : " or <color=" + (sufficient2 ? Tooltip.green : Tooltip.red) + ">" + requiredCount2.ToString() + "</color> at the cost of " + String.ColorizeSigned("-" + GeneralSettings.GeneralCampVigorCost.ToString(), Colorize.Tooltip) + " Vigor";
            // Dependency text is shown only for orders that need guards, and only in general
            // camps; the mansio text is appended in every case.
            if (requiredCount > 0 && dependencyText.Length > 0)
            {
                String.Replace(ref dependencyText, "%required1%", requiredString);
                String.Replace(ref dependencyText, "%required2%", requiredString2);
                String.Replace(ref dependencyText, "%actual%", "(you have " + actual.ToString() + ")");
                if (dependencyText.Length > 0 && game.camp.campMode == CampMode.General)
                    text += "\n" + dependencyText;
            }
            text += game.camp.DefenceMansioText(i);
            tooltip.UpdateLink("ButtonDefence" + i, text);
        }
    }

    /// <summary>
    /// Resolves every widget by path under Holder/Back, wires the click handlers, and sets each
    /// toggle's starting state from the camp flags. Tooltip links registered here with empty text
    /// are filled by the Update methods during Refresh.
    /// </summary>
    private void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;
        back = holder.transform.Find("Back").gameObject;
        // Raycasts hit the background only where its alpha is at least 0.5, so clicks on
        // transparent parts of the image pass through.
        back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        GameObject moraleProp = back.transform.Find("Status/Morale/Prop").gameObject;
        tooltip.AddLink("camp", "propMorale", Property.FindByProp(Prop.Morale).GetDescription(), instance, moraleProp, true);
        GameObject vigorProp = back.transform.Find("Status/Vigor/Prop").gameObject;
        tooltip.AddLink("camp", "propVigor", Property.FindByProp(Prop.Vigor).GetDescription(), instance, vigorProp, true);
        GameObject nutritionProp = back.transform.Find("Status/Nutrition/Prop").gameObject;
        tooltip.AddLink("camp", "propNutrition", Property.FindByProp(Prop.Nutrition).GetDescription(), instance, nutritionProp, true);
        GameObject obedienceProp = back.transform.Find("Status/Obedience/Prop").gameObject;
        tooltip.AddLink("camp", "propObedience", Property.FindByProp(Prop.Obedience).GetDescription(), instance, obedienceProp, true);
        GameObject workforceProp = back.transform.Find("Status/Workforce/Prop").gameObject;
        tooltip.AddLink("camp", "propWorkforce", Property.FindByProp(Prop.TotalWorkforce).GetDescription(), instance, workforceProp, true);
        moraleValue = back.transform.Find("Status/Morale/Value").GetComponent<TextMeshProUGUI>();
        vigorValue = back.transform.Find("Status/Vigor/Value").GetComponent<TextMeshProUGUI>();
        nutritionValue = back.transform.Find("Status/Nutrition/Value").GetComponent<TextMeshProUGUI>();
        obedienceValue = back.transform.Find("Status/Obedience/Value").GetComponent<TextMeshProUGUI>();
        workforceValue = back.transform.Find("Status/Workforce/Value").GetComponent<TextMeshProUGUI>();
        tooltip.AddLink("camp", "MoraleEffects", "", instance, moraleValue.gameObject, true);
        tooltip.AddLink("camp", "VigorEffects", "", instance, vigorValue.gameObject, true);
        tooltip.AddLink("camp", "NutritionEffects", "", instance, nutritionValue.gameObject, true);
        tooltip.AddLink("camp", "ObedienceEffects", "", instance, obedienceValue.gameObject, true);
        tooltip.AddLink("camp", "WorkforceValue", "", instance, workforceValue.gameObject, true);

        btnCancel = back.transform.Find("BtnCancel").GetComponent<ButtonUI>();
        btnCancel.SetClickMethod(ButtonCancel);
        btnCancel.InitializeTooltip("camp");
        btnCancel.UpdateTooltip(Tooltip.GetDescription("CampCancelButton"));
        btnCancel.UpdateInactiveTooltip(Tooltip.GetDescription("CampCancelDisabledButton"));
        btnMoraleBoost = back.transform.Find("Status/Morale/BtnMoraleBoost").GetComponent<ButtonUI>();
        btnMoraleBoost.SetToggleMode(true);
        btnMoraleBoost.SetClickMethod(ToggleMoraleBoost);
        btnMoraleBoost.InitializeTooltip("camp");
        btnMoraleBoost.UpdateTooltip(Tooltip.GetDescription("MoraleBoostButton"));
        btnWhip = back.transform.Find("Status/Obedience/BtnWhip").GetComponent<ButtonUI>();
        btnWhip.SetClickMethod(ButtonWhip);
        btnWhip.InitializeTooltip("camp");
        btnWhip.UpdateTooltip(Tooltip.GetDescription("DisciplineButton"));
        btnLiberate = back.transform.Find("Status/Obedience/BtnLiberate").GetComponent<ButtonUI>();
        btnLiberate.SetClickMethod(ButtonLiberate);
        btnLiberate.InitializeTooltip("camp");
        btnLiberate.UpdateTooltip(Tooltip.GetDescription("LiberateButton"));
        btnRationLock = back.transform.Find("Status/Rations/BtnLock").GetComponent<ButtonUI>();
        btnRationLock.SetToggleMode(true);
        btnRationLock.SetClickMethod(ToggleRationLock);
        btnRationLock.InitializeTooltip("camp");
        btnRationLock.UpdateTooltip(Tooltip.GetDescription("RationLockButton"));
        btnRations = new List<ButtonUI>();
        // One button per Camp.rationlist entry, named "Btn" followed by the ration value. The
        // shared toggle group "consumptionration" makes the buttons exclusive.
        foreach (int ration in Camp.rationlist)
        {
            ButtonUI button = back.transform.Find("Status/Rations/Btn" + ration.ToString()).GetComponent<ButtonUI>();
            button.SetToggleMode(true, "consumptionration");
            button.SetClickMethod(ButtonConsumptionRation, ration);
            button.SetTitle(ration.ToString() + " %");
            button.InitializeTooltip("camp");
            
            // Estimated supply use for this ration. For example, 75 with a total consumption of 40
            // gives 75 / 100 * 40 = 30. The tooltip text is built once here and is not refreshed
            // later.
            int consumption = Mathf.RoundToInt((float)ration / 100 * game.caravan.GetProperty(Prop.TotalConsumption));
            int supply = game.caravan.GetProperty(Prop.Supplies);
            
            string tooltipText = Tooltip.GetDescription("ConsumptionRationsButton");
            String.Replace(ref tooltipText, "%rations%", ration);
            String.Replace(ref tooltipText, "%consumption%", consumption);
            String.Replace(ref tooltipText, "%supply%", supply);
            button.UpdateTooltip(tooltipText);
            btnRations.Add(button);
        }

        GameObject accruedProp = back.transform.Find("Status/Pay/Accrued").gameObject;
        tooltip.AddLink("camp", "Accrued", Property.FindByProp(Prop.UnpaidDays).GetDescription(), instance, accruedProp, true);
        unpaidDays = back.transform.Find("Status/Pay/DaysUnpaidVal").GetComponent<TextMeshProUGUI>();
        tooltip.AddLink("camp", "DaysUnpaidVal", Property.FindByProp(Prop.UnpaidDays).GetDescription(), instance, unpaidDays.gameObject, true);
        dailyValue = back.transform.Find("Status/Pay/DailyValue").GetComponent<TextMeshProUGUI>();
        accruedValue = back.transform.Find("Status/Pay/AccruedValue").GetComponent<TextMeshProUGUI>();
        btnPayLock = back.transform.Find("Status/Pay/BtnPayLock").GetComponent<ButtonUI>();
        btnPayLock.SetToggleMode(true);
        btnPayLock.SetClickMethod(TogglePayLock);
        btnPayLock.InitializeTooltip("camp");
        btnPayLock.UpdateTooltip(Tooltip.GetDescription("PayLockButton"));
        btnPayDouble = back.transform.Find("Status/Pay/BtnPayDouble").GetComponent<ButtonUI>();
        btnPayDouble.SetToggleMode(true);
        btnPayDouble.SetClickMethod(TogglePayDouble);
        btnPayDouble.InitializeTooltip("camp");
        btnPayDouble.UpdateTooltip(Tooltip.GetDescription("DoubleUpkeepButton"));
        btnPayNow = back.transform.Find("Status/Pay/BtnPayNow").GetComponent<ButtonUI>();
        // Pay Now and Pay Later share the toggle group "paymode", and they pass modes 1 and 2 to
        // TogglePayMode.
        btnPayNow.SetToggleMode(true, "paymode");
        btnPayNow.SetClickMethod(TogglePayMode, 1);
        btnPayNow.InitializeTooltip("camp");
        btnPayNow.UpdateTooltip(Tooltip.GetDescription("PayNowUpkeepButton"));
        btnPayLater = back.transform.Find("Status/Pay/BtnPayLater").GetComponent<ButtonUI>();
        btnPayLater.SetToggleMode(true, "paymode");
        btnPayLater.SetClickMethod(TogglePayMode, 2);
        btnPayLater.InitializeTooltip("camp");
        btnPayLater.UpdateTooltip(Tooltip.GetDescription("PayLaterUpkeepButton"));
        // Initial selection comes from flags that LoadSettings has already set.
        btnMoraleBoost.Select(game.camp.moraleBoost);
        btnRationLock.Select(game.camp.rationLock);
        btnPayLock.Select(game.camp.payLock);
        btnPayDouble.Select(game.camp.promiseDouble);
        btnPayNow.Select(game.camp.payAll);

        // The supplies panel shares this screen's tooltip component, so its links follow the
        // "camp" page activation.
        suppliesUI = back.transform.Find("SuppliesUI").GetComponent<Vagrus.SuppliesUI>();
        suppliesUI.tooltip = tooltip;
        suppliesUI.Initialize();

        companionBox = new CompanionBox();
        FindCompanion(companionBox);
        crewChangeBox = new CrewChangeBox();
        FindCrewChange(crewChangeBox);
        defenceBox = new DefenceBox();
        // The defence box must exist before CampModeRelatedModifications, which Initialize calls
        // right after this method.
        FindDefence(defenceBox);
            
        btnEndDay = back.transform.Find("BtnEndDay").gameObject.GetComponent<Button>();
        btnEndDay.onClick.AddListener(() => ButtonEndDay());
        // The tooltip key depends on the mode, for example "GeneralCampEndDay".
        tooltip.AddLink("camp", "EndDay", Tooltip.GetDescription(game.camp.campMode.ToString() + "CampEndDay"), instance, btnEndDay.gameObject, true);
    }
    
    /// <summary>
    /// Handled by the caravan; cancel is disabled first so this action cannot be undone through
    /// Cancel.
    /// </summary>
    private void ButtonWhip() {
        if (!IsTop())
            return;

        Console.ClickLog("camp.Discipline");
        cancelEnabled = false;
        game.caravan.ButtonWhip();
    }
    
    /// <summary>
    /// Same pattern as ButtonWhip: cancel off, then the caravan handles the action.
    /// </summary>
    private void ButtonLiberate() {
        if (!IsTop())
            return;

        Console.ClickLog("camp.Liberate");
        cancelEnabled = false;
        game.caravan.ButtonLiberate();
    }

    /// <summary>
    /// Commits the day. EndCamp receives the ration and defence choices, then hunting, foraging and
    /// healing are resolved. A result screen is shown only if there is something worth reporting,
    /// and its callback continues the chain.
    /// </summary>
    private void ButtonEndDay()
    {
        if (!IsTop())
            return;
        // End Day is blocked while the deputy pane tutorial is showing; the third camp tutorial
        // page is faded out instead.
        if (game.caravan.IsTutorialActive("DeputyPaneActive"))
            return;
        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("CampUI3"))
            game.caravan.tutorialUI.FadeKill();
        
        Console.ClickLog("camp.EndDay");
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        game.camp.EndCamp(consumptionRation, defenceMode);
        game.camp.HuntingForagingHealing();
        // In a general camp, any hunting or foraging assignment counts; in a settlement camp, only
        // odd jobs count.
        bool handleHF = (game.camp.huntingScouts || game.camp.foragingWorkers || game.camp.foragingSlaves) && !game.camp.IsSettlementCamp()
                        || (game.camp.IsSettlementCamp() && (game.camp.oddJobsWorkers || game.camp.oddJobsSlaves));
        bool handleHFCondition = !game.camp.silentHF;
        bool handleHealing = !game.camp.silentHeal && game.camp.healingResult.HasResult();
        // The silent flags suppress the result screen. With both silent, or with nothing to
        // report, the chain continues immediately.
        if ((handleHF && handleHFCondition) || handleHealing)
        {
            game.caravan.OpenHFResultUI(ContinueEndCamp);
            return;
        }
        ContinueEndCamp();
    }
    /// <summary>
    /// Public because it is handed to OpenHFResultUI as a callback. If ExecuteHF returns false, the
    /// continuation is parked in the caravan's throwOutCallback for the caravan to call later,
    /// instead of running now.
    /// </summary>
    public void ContinueEndCamp()
    {
        if (game.camp.ExecuteHF())
        {
            ContinueExecuteHF();
            return;
        }

        game.caravan.throwOutCallback = ContinueExecuteHF;
    }
	/// <summary>
	/// The last step before closing: it runs the optional end-of-camp event, whose callback is
	/// CampingEnd, or calls CampingEnd directly.
	/// </summary>
	private void ContinueExecuteHF()
	{
        if (game.camp.IsEndCampEventEnabled()) {
            game.caravan.EndCampEvent(CampingEnd);
        } else
            CampingEnd();
    }
    /// <summary>
    /// Hands the final close-out to game.camp.
    /// </summary>
    private void CampingEnd()
    {
        game.camp.CampingEnd();
    }

    /// <summary>
    /// The four toggles below copy the button's new selection into the matching camp flag.
    /// </summary>
    private void ToggleRationLock()
    {
        if (!IsTop())
            return;
        game.camp.rationLock = btnRationLock.IsSelected();
    }

    private void TogglePayLock()
    {
        if (!IsTop())
            return;
        game.camp.payLock = btnPayLock.IsSelected();
    }

    private void ToggleHealBoost()
    {
        if (!IsTop())
            return;

        game.camp.healBoost = companionBox.buttonHealBoost.IsSelected();
    }

    private void ToggleSilentHeal()
    {
        if (!IsTop())
            return;

        game.camp.silentHeal = companionBox.buttonSilentHeal.IsSelected();
    }

    /// <summary>
    /// Sets payAll directly; the pay buttons themselves go through TogglePayMode.
    /// </summary>
    private void ButtonPayNow()
    {
        if (!IsTop())
            return;
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        game.camp.payAll = true;
    }

    private void ButtonPayLater()
    {
        if (!IsTop())
            return;
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        game.camp.payAll = false;
    }

    /// <summary>
    /// Computes the projected stats. Refresh suppression is on and property boosts are off while
    /// the properties are snapshotted. The ration, defence, double-pay, morale-boost and
    /// hunting/foraging effects are then applied to the live properties, the four stats are read,
    /// and the snapshot is restored. Restoring must happen before boosts and invalidation are
    /// switched back on, or the temporary values would leak into the real state or trigger a
    /// refresh loop.
    /// </summary>
    private void GetVirtualEffectValues()
    {
        game.caravan.skipinvalidateUI = true;
        Property.EnableBoost(false);
        game.caravan.SaveProperties(ref saveProperties);
        // When no ration is available, the impact "RationNone" is used instead of "Ration"
        // followed by the value.
        string requiredString = game.camp.GetMaxAvailableRationIndex() != -1 ? consumptionRation.ToString() : "None";
        Impact rationImpact = Impact.FindByName("Ration" + requiredString);
        if (rationImpact != null)
        {
            foreach (Effect modifier in rationImpact.baseModifiers)
            {
                modifier.ApplyOnBaseProperty(false);
            }
        }
        Impact defenceImpact = Impact.FindByName(game.camp.campMode.ToString() + "Camp" + defenceMode);
        if (defenceImpact != null)
        {
            foreach (Effect modifier in defenceImpact.baseModifiers)
            {
                modifier.ApplyOnBaseProperty(false);
            }
        }
        string modeBonusText, modeCostText;
        // The bonus and cost texts are not used here; only the property effects matter for the
        // preview.
        game.camp.DefenceOrderVirtualImpact(defenceMode, false, out modeBonusText, out modeCostText);
        if (game.camp.promiseDouble)
        {
            Impact doubleImpact = Impact.FindByName("PromiseDouble");
            if (doubleImpact != null)
            {
                foreach (Effect modifier in doubleImpact.baseModifiers)
                {
                    modifier.ApplyOnBaseProperty(false);
                }
            }
        }
        if (game.camp.moraleBoost)
            game.caravan.AddProperty(Prop.Morale, LeaderTweak.EffectOfEncourage, false);
        game.camp.HuntingForagingVirtualImpact(false);
        virtualMorale = game.caravan.GetProperty(Prop.Morale);
        virtualVigor = game.caravan.GetProperty(Prop.Vigor);
        virtualNutrition = game.caravan.GetProperty(Prop.Nutrition);
        virtualObedience = game.caravan.GetProperty(Prop.Obedience);

        game.caravan.RestoreProperties(ref saveProperties);
        Property.EnableBoost(true);
        game.caravan.skipinvalidateUI = false;
    }

    private bool IsButtonCancelEnabled()
    {
        return cancelEnabled;
    }

    /// <summary>
    /// Re-reads cancelEnabled each refresh, so the Cancel button greys out once an action has
    /// cleared it.
    /// </summary>
    private void UpdateGeneral()
    {
        btnCancel.Enable(IsButtonCancelEnabled());
    }

    /// <summary>
    /// The four status Update methods show the level name and effect tooltip for the projected
    /// value, not the current one.
    /// </summary>
    private void UpdateMorale()
    {
        moraleValue.text = game.caravan.GetPropertyLevelName(Prop.Morale, virtualMorale);
        tooltip.UpdateLink("MoraleEffects", game.caravan.GetPropertyEffectTooltip(Prop.Morale, virtualMorale));
    }

    private void UpdateVigor()
    {
        vigorValue.text = game.caravan.GetPropertyLevelName(Prop.Vigor, virtualVigor);
        tooltip.UpdateLink("VigorEffects", game.caravan.GetPropertyEffectTooltip(Prop.Vigor, virtualVigor));
    }

    private void UpdateNutrition()
    {
        nutritionValue.text = game.caravan.GetPropertyLevelName(Prop.Nutrition, virtualNutrition);
        tooltip.UpdateLink("NutritionEffects", game.caravan.GetPropertyEffectTooltip(Prop.Nutrition, virtualNutrition));
    }

    private void UpdateObedience()
    {
        obedienceValue.text = game.caravan.GetPropertyLevelName(Prop.Obedience, virtualObedience);
        tooltip.UpdateLink("ObedienceEffects", game.caravan.GetPropertyEffectTooltip(Prop.Obedience, virtualObedience));
    }

    /// <summary>
    /// Both properties are stored in hundredths. For example, 350 available and 400 needed show as
    /// "3.5 / 4" with the first number red.
    /// </summary>
    private void UpdateWorkforce()
    {
        float actual = game.caravan.GetProperty(Prop.TotalWorkforce) / 100f;
        float required = game.caravan.GetProperty(Prop.TotalWorkforceNeed) / 100f;
        string color = actual >= required ? VisualTweak.Green : VisualTweak.Red;
        workforceValue.text = $"<color={color}>{actual}</color> / {required}";
        tooltip.UpdateLink("WorkforceValue", Property.FindByProp(Prop.TotalWorkforce).GetDescription());
    }

    /// <summary>
    /// Returns false once the camp's debit is paid.
    /// </summary>
    private bool IsButtonPromiseEnabled()
    {
        if (game.camp.IsDebitPaid())
            return false;
        return true;
    }

    /// <summary>
    /// When the boost is unavailable and not already active, the flag is forced off. The tooltip
    /// key is then suffixed with the reason, and %freq% becomes the days left until the cooldown
    /// ends, clamped to 0; for example, can-activate day 43 on day 41 shows 2.
    /// </summary>
    private void UpdateMoraleBoost()
    {
        string reason;
        if (game.camp.IsMoraleBoostEnabled(out reason) || game.camp.moraleBoost) {
            string desc = Tooltip.GetDescription("MoraleBoostButton");
            String.Replace(ref desc, "%effect%", LeaderTweak.EffectOfEncourage);
            String.Replace(ref desc, "%rf%", LeaderTweak.CostOfEncourage);
            String.Replace(ref desc, "%freq%", LeaderTweak.FreqOfEncourageActive);
            btnMoraleBoost.UpdateTooltip(desc);
        } else {
            game.camp.moraleBoost = false;
            string desc = Tooltip.GetDescription("MoraleBoostDisabledButton" + reason);
            int timeLeft = Caravan.encourageCanActiveDay - game.calendar.GetDayStamp();
            if (timeLeft < 0) timeLeft = 0;
            String.Replace(ref desc, "%freq%", timeLeft);
            btnMoraleBoost.UpdateTooltip(desc);
        }
    }

    private void UpdateUpkeep()
    {
        // Doubled when double pay is promised; for example, an upkeep of 12 shows 24.
        // IsDailyUpkeepWarning turns the daily and accrued amounts red.
        int dailyUpkeep = (game.camp.promiseDouble ? 2 : 1) * game.caravan.GetProperty(Prop.TotalUpkeep);
        string color = game.caravan.IsDailyUpkeepWarning(dailyUpkeep) ? VisualTweak.Red : "";
        unpaidDays.text = String.Plural(game.camp.GetUnpaidDays(), "day", "s");
        dailyValue.text = game.caravan.FormatMoney(dailyUpkeep, true, true, 2, color);
        accruedValue.text = game.caravan.FormatMoney(game.camp.GetUpkeepAccruedTotal(), true, true, 2, color);
        bool payAllEnabled = game.camp.IsPayAllEnabled(defenceMode);
        bool doubleEnabled = game.camp.IsPromiseDoubleEnabled();
        btnPayDouble.Enable(doubleEnabled);
        btnPayLater.Enable(true);
        btnPayNow.Enable(payAllEnabled);
        string reason;
        btnMoraleBoost.Enable(game.camp.IsMoraleBoostEnabled(out reason) || game.camp.moraleBoost);
        btnRationLock.Enable(game.camp.IsRationLockEnabled());
        btnPayLock.Enable(game.camp.IsPayLockEnabled());
        btnLiberate.Enable(game.caravan.IsButtonLiberateEnabled());
        btnWhip.Enable(game.caravan.IsButtonWhipEnabled());
        // Pay Later is selected whenever Pay Now is unavailable or not chosen, so exactly one of
        // the two pay buttons is selected.
        btnPayLater.Select(!payAllEnabled || !game.camp.payAll);
        btnPayNow.Select(payAllEnabled && game.camp.payAll);

        // Called last, after the morale-boost button's enabled state has been set from the same
        // rules.
        UpdateMoraleBoost();
    }

    /// <summary>
    /// Copies a window of the data rows into the fixed display rows, starting at the scroller's
    /// index and blanking rows past the end. For example, with 20 data rows, 8 display rows and
    /// index 15, rows 15 to 19 are shown and the last three display rows are blank. It runs every
    /// frame while the screen is on top, so scrolling responds without a full refresh.
    /// </summary>
    private void UpdateCrewChangeScroll()
    {
        int limit = crewChangeBox.vRows.Count;

        crewChangeBox.scroller.UpdateNumRows(limit);

        int idx = crewChangeBox.scroller.GetScrollIdx();

        for (int i = 0; i < crewChangeBox.rows.Count; i++)
        {
            crewChangeBox.rows[i].prop.text = idx < crewChangeBox.vRows.Count ? crewChangeBox.vRows[idx].prop : "";
            crewChangeBox.rows[i].val.text = idx < crewChangeBox.vRows.Count ? crewChangeBox.vRows[idx].val : "";
            idx++;
        }
        crewChangeBox.scroller.Update();
    }

    /// <summary>
    /// Rebuilds the list of differences between the camp's recorded roster and the caravan. Gains
    /// come first: crew counts that rose, then characters and passengers in the caravan but not in
    /// the camp lists, marked "+". Losses follow in the same order, marked "-". A zero change
    /// produces no row, and titles become plural when the change is more than 1 in size.
    /// </summary>
    private void UpdateCrewChange()
    {
        crewChangeBox.vRows.Clear();
        foreach (Prop prop in PropList.CrewOutriderSplitTotal)
        {
            int count = game.camp.GetCrewChange(prop);
            if (count > 0)
            {
                string text = game.caravan.FindProperty(prop).GetTitle(Mathf.Abs(count) > 1);
                crewChangeBox.vRows.Add(new CampVirtualRow(text, String.FormatModValue(new ModValue(count, ModType.AddValue)), ""));
            }
        }
        foreach (GameCharacter character in game.caravan.characters)
        {
            if (!game.camp.FindCharacter(character.character))
                crewChangeBox.vRows.Add(new CampVirtualRow(character.GameName(), "<color=" + VisualTweak.Green + ">+</color>", ""));
        }
        foreach (Passenger passenger in game.caravan.passengerHolder.GetPassengers())
        {
            if (!game.camp.FindPassenger(passenger))
                crewChangeBox.vRows.Add(new CampVirtualRow(passenger.GetFullName(), "<color=" + VisualTweak.Green + ">+</color>", ""));
        }
        foreach (Prop prop in PropList.CrewOutriderSplitTotal)
        {
            int count = game.camp.GetCrewChange(prop);
            if (count < 0)
            {
                string text = game.caravan.FindProperty(prop).GetTitle(Mathf.Abs(count) > 1);
                crewChangeBox.vRows.Add(new CampVirtualRow(text, String.FormatModValue(new ModValue(count, ModType.AddValue)), ""));
            }
        }
        foreach (Character character in game.camp.characterlist)
        {
            if (!game.caravan.HasCharacter(character))
                crewChangeBox.vRows.Add(new CampVirtualRow(character.GameName(), "<color=" + VisualTweak.Red + ">-</color>", ""));
        }
        foreach (Passenger passenger in game.camp.passengerlist)
        {
            if (!game.caravan.passengerHolder.Find(passenger))
                crewChangeBox.vRows.Add(new CampVirtualRow(passenger.GetFullName(), "<color=" + VisualTweak.Red + ">-</color>", ""));
        }
    }

    /// <summary>
    /// Updates the arrows, heal toggles and chance meter, then fills the circles from the window
    /// starting at scrollidx. For example, 7 characters, 5 circles and scrollidx 2 show characters
    /// 2 to 6. Circles past the end of the list get a null character and keep their previous title
    /// text.
    /// </summary>
    private void UpdateCompanion()
    {
        companionBox.buttonPrev.Enable(CanScrollCompanionLeft());
        companionBox.buttonNext.Enable(CanScrollCompanionRight());
        companionBox.buttonHealBoost.Enable(game.camp.IsHealBoostEnabled());
        companionBox.buttonSilentHeal.Enable(game.camp.IsSilentHealEnabled());
        companionBox.healChanceMeter.SetChances(game.camp.healChances.criticalTest);
        companionBox.healChanceMeter.Show(game.camp.IsHealChanceMeterVisible());

        // The static callbacks and drag state are reset on every refresh, because other screens
        // may share CompanionCircle.
        CompanionCircle.ResetDrag();
        CompanionCircle.EnableDrag(false);
        CompanionCircle.SetHamburgerCallback(ButtonStatCharacter);
        CompanionCircle.SetBanterCallback(ButtonBanterCharacter);
        if (!Game.IsPrologue() && Game.IsEasyMode()) {
            CompanionCircle.SetDefendCallback(ButtonCompResetCharacter);
        }

        int j = companionBox.scrollidx;

        for (int i = 0; i < companionBox.circles.Count; i++)
        {
            CompanionCircle companionCircle = companionBox.circles[i];
            Character character = j < game.caravan.characters.Count ? game.caravan.characters[j].character : null;
            companionCircle.SetCharacter(character);
            if (character != null)
            {
                companionCircle.SetState(CircleState.NotDraggable);
                RoleType role = game.caravan.role.GetRole(character);
                companionCircle.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = Role.GetName(role);
            }
            j++;
        }
        // Deputy assignment follows the same gate as ButtonAssignDeputies, plus a check that no
        // event is active.
        bool active = !game.IsActiveEvent() && (!Game.IsPrologueTutorial() || Tutorial.status.roleEnabled);
        companionBox.buttonAssign.Enable(active);
    }

    private void Update()
    {
        // Makes the screen visible on its first frame; Awake left it transparent.
        instance.GetComponent<CanvasGroup>().alpha = 1;
        Refresh();
    }

    /// <summary>
    /// True only while this canvas's sorting order equals BaseUI.order - 1 and neither the console
    /// nor the bug report is open. Every handler checks this, so clicks are ignored while another
    /// UI or overlay sits above the camp.
    /// </summary>
    public bool IsTop()
    {
        if (canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open)
            return true;
        return false;
    }

    /// <summary>
    /// Pauses or resumes the ambient loop chosen in Initialize.
    /// </summary>
    void PauseSounds(bool pause)
    {
        if (pause)
        {
            game.sound.PauseSfx(campSfx);
        }
        else
        {
            game.sound.ContinueSfx(campSfx);
        }
    }


    /// <summary>
    /// Runs every frame. When this screen is on top and Escape can be handled, it closes the screen
    /// in test runs or opens the main menu otherwise. Sound and the "camp" tooltip page follow
    /// IsTop. The costly recomputation runs only when the caravan reports a pending refresh;
    /// UpdateChances runs first because the projected values and the heal chance meter depend on
    /// it.
    /// </summary>
    private void Refresh()
    {
        if (IsTop() && Game.IsEscapeSafe())
        {
            Console.KeyLog("camp.ESC");
            if (Game.IsTest())
            {
                Close();
                return;
            }
            game.caravan.OpenMainMenuUI(false, true);
        }
        PauseSounds(!IsTop());
        Tooltip.ActivatePage("camp", IsTop());
        if (game.caravan.IsNeedRefresh())
        {
            game.camp.UpdateChances();
            GetVirtualEffectValues();
            UpdateGeneral();
            UpdateMorale();
            UpdateVigor();
            UpdateNutrition();
            UpdateObedience();
            UpdateWorkforce();
            UpdateUpkeep();
            UpdateCrewChange();
            // Without the flag, this call keeps the chosen ration if it is still selectable and
            // otherwise falls back as in Initialize.
            UpdateConsumptionButtons();
            UpdateCompanion();
            suppliesUI.UpdateUI();
        }
        if (IsTop())
            UpdateCrewChangeScroll();
    }

    /// <summary>
    /// Closes without the fast-day flag, unlike Cancel.
    /// </summary>
    public void Close()
    {
        Kill();
    }
    
    /// <summary>
    /// Tears the screen down. The tooltip is removed, and the night effect ends with a callback
    /// that resets the camp mode to General. Both ambient loops stop, camping is cleared, and the
    /// sort order taken in Awake is released. Both objects are destroyed, and the caravan's
    /// reference is cleared and its UI invalidated. If the camp marks a tutorial end, the game's
    /// tutorial end is triggered last.
    /// </summary>
    public void Kill(bool fastDay = false)
    {
        if (tooltip) Destroy(tooltip);
        Tooltip.ActivatePage("camp", false);
        game.map.EndNightEffect(() => game.camp.campMode = CampMode.General, fastDay);
        game.sound.StopGeneralCampSfx();
        game.sound.StopSettlementCampSfx();
        game.camp.camping = false;
        BaseUI.DecreaseOrder();
        Destroy(instance);
        Destroy(this);
        game.caravan.InvalidateUI();
        game.caravan.campUI = null;
        if (game.camp.IsTutorialEnd())
            game.TutorialEnd();
    }
}
