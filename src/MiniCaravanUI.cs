/*
 * Shows a compact caravan overlay built from a prefab: a top panel with caravan statistics and a
 * move-boost toggle, and a bottom panel with up to eight role character slots. Awake instantiates
 * the prefab hidden, wires buttons and tooltip links, and records the panels' authored positions;
 * Start applies tutorial visibility and snaps the panels into place. Each Update reveals the
 * canvas, slides the panels toward target positions that UpdateButtons computes from the caravan's
 * open flags, and, only when the caravan reports it needs a refresh, rewrites the role slots,
 * statistics and warnings. The move-boost button is re-evaluated every frame, and Kill tears
 * everything down and clears the caravan's reference to this component.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using Steamworks;
public class MiniCaravanUI : MonoBehaviour
{
    /// <summary>
    /// Read by Start and nearly every later method, so it must be assigned before Start runs; Awake
    /// does not use it.
    /// </summary>
    static public Game    game = null;
    /// <summary>
    /// Number of role slots; the prefab must have children named "1" to this value under RoleBack,
    /// and it also divides the role panel's travel distance in UpdateButtons.
    /// </summary>
    const int ROLE_CHARACTERS = 8;
    GameObject prefab;
    GameObject instance;
    public Canvas canvas;
    GameObject    roleBack;
    GameObject    caravanBack;
    GameObject    warnHolder;
    GameObject    caravanDataHolder;
    public GameObject    holder;
    Button buttonOpenCaravan;
    Button buttonOpenRole;
    Button buttonToggleRole;
    Button buttonToggleCaravan;
    /// <summary>
    /// Authored positions of the fully open panels, captured in Awake before anything moves them.
    /// </summary>
    Vector3 caravanBasePosition;
    Vector3 roleBasePosition;
    /// <summary>
    /// Positions the panels slide toward in UpdateUIPosition; recomputed by UpdateButtons whenever
    /// an open flag or the role count changes.
    /// </summary>
    Vector3 caravanTargetPosition;
    Vector3 roleTargetPosition;
    /// <summary>
    /// Fixed offset from the caravan panel to the warning holder, so the warnings move with the
    /// caravan panel as it slides.
    /// </summary>
    Vector3 caravanWarningDistance;
    /// <summary>
    /// Index 0 holds the slot built from child "1", index 7 the slot from child "8".
    /// </summary>
    List<UIMiniRoleChar> rolechars = new List<UIMiniRoleChar>();
    /* Icons for Open/Close button */
    Icons icons;
    /* Caravan Data */
    TextMeshProUGUI movementText;
    TextMeshProUGUI marchText;
    TextMeshProUGUI suppliesText;
    TextMeshProUGUI cargoText;
    TextMeshProUGUI moneyText;
    TextMeshProUGUI moraleText;
    TextMeshProUGUI vigorText;
    TextMeshProUGUI obedienceText;
    TextMeshProUGUI nutritionText;
    TextMeshProUGUI csText;
    TextMeshProUGUI defText;
    ButtonUI buttonMoveBoost;
    /// <summary>
    /// True once both panels have settled near their targets, which stops UpdateUIPosition;
    /// UpdateButtons clears it to start a new slide.
    /// </summary>
    bool positionUpdated;
    Tooltip tooltip;

    public bool IsMouseOver()
    {
        // Tests against the whole instantiated overlay, so both panels and the warnings count.
        return game.IsMouseOverUI(instance);
    }
    private static List<Sprite> fighterImages = new List<Sprite>();
    private static List<Sprite> workerImages = new List<Sprite>();

    void Awake()
    {
        LoadResources();
        instance = Object.Instantiate(prefab);
        instance.GetComponent<CanvasGroup>().alpha = 0.0f; /* Hide until first update() runs */
        canvas = instance.GetComponent<Canvas>();
        tooltip = instance.AddComponent<Tooltip>();
        tooltip.useScaleFactor = true;
        FindComponents();        
        // Must run after FindComponents and before any movement, because every target position and
        // the warning offset are derived from these authored positions.
        caravanBasePosition = caravanBack.transform.position;
        roleBasePosition = roleBack.transform.position;
        caravanWarningDistance = warnHolder.transform.position - caravanBasePosition;
        roleTargetPosition = roleBasePosition;
        caravanTargetPosition = caravanBasePosition;
        WarningUI.Initialize("minicaravan", tooltip, warnHolder.GetComponent<WarningUIContainer>(), instance);
        WarningUI.Initialize("minicaravan", tooltip, warnHolder.GetComponent<WarningUIContainer>(), instance);
    }

    /// <summary>
    /// Hides or shows the whole overlay, including both panels and the warnings.
    /// </summary>
    public void SetVisible(bool show)
    {
        instance.SetActive(show);
    }

    public void CharactersChanged()
    {
        // Snaps instead of sliding, because a change in role count changes how far the role panel
        // sticks out.
        UpdateButtons(true);
    }

    void Start()
    {
        // Tutorial flags decide whether each panel exists at all; hidden panels are skipped by the
        // toggles and by position updates.
        ShowCaravan(Tutorial.status.miniCaravanEnabled);
        ShowRole(Tutorial.status.miniRoleEnabled);
        // Instant placement so the panels appear in their saved open or closed state instead of
        // sliding from the prefab layout.
        UpdateButtons(true);
        UpdateValues();
    }

    void LoadResources()
    {
        prefab = Resources.Load("Caravan/Prefab/MiniCaravanUI") as GameObject;
        icons.closeButton = Game.LoadSprite("Caravan/Tiny/", "caravan-stats-close");
        icons.openButton = Game.LoadSprite("Caravan/Tiny/", "caravan-stats-open");
    }

    void FindComponents()
    {
        // Each Find below assumes the prefab hierarchy names; a missing child throws here during
        // Awake.
        holder = instance.transform.Find("Holder").gameObject;
        roleBack = holder.transform.Find("RoleBack").gameObject;
        caravanBack = holder.transform.Find("CaravanBack").gameObject;
        warnHolder = holder.transform.Find("Warning").gameObject;
        caravanDataHolder = caravanBack.transform.Find("DataHolder").gameObject;
        buttonOpenRole = roleBack.transform.Find("BtnOpen").GetComponent<Button>();
        buttonOpenRole.onClick.AddListener(() => { ButtonOpenRole(); });
        buttonToggleRole = roleBack.transform.Find("BtnToggle").GetComponent<Button>();
        buttonToggleRole.onClick.AddListener(() => { ButtonToggleRole(); });
        buttonOpenCaravan = caravanDataHolder.transform.Find("BtnOpen").GetComponent<Button>();
        buttonOpenCaravan.onClick.AddListener(() => { ButtonOpenCaravan(); });
        buttonToggleCaravan = caravanBack.transform.Find("BtnToggle").GetComponent<Button>();
        buttonToggleCaravan.onClick.AddListener(() => { ButtonToggleCaravan(); });

        // Each slot gets its own tooltip link "role1" to "role8" with empty text, which
        // UpdateRoleChar fills once a character occupies the slot.
        rolechars.Clear();
        for(int i = 1; i <= ROLE_CHARACTERS; i++)
        {
            GameObject holder = roleBack.transform.Find(i.ToString()).gameObject;
            Button icon = roleBack.transform.Find(i.ToString() + "/Mask/Icon").GetComponent<Button>();
            Image back = roleBack.transform.Find(i.ToString() + "/Mask/Back").GetComponent<Image>();
            // The border child is optional: when Find returns no transform the slot keeps a null
            // border, and UpdateRoleChar checks for it.
            Image border = roleBack.transform.Find(i.ToString() + "/Border")
                ? roleBack.transform.Find(i.ToString() + "/Border").GetComponent<Image>()
                : null;
            TextMeshProUGUI role = roleBack.transform.Find(i.ToString() + "/Role").GetComponent<TextMeshProUGUI>();
            string tooltiplink = "role" + i.ToString();
            UIMiniRoleChar rolechar = new UIMiniRoleChar(holder, icon, back, border, role, tooltiplink);
            // Clicking a slot's portrait opens the full role menu, the same as the open button.
            icon.onClick.AddListener(() => { ButtonOpenRole(); });
            rolechars.Add(rolechar);
            tooltip.AddLink("minicaravan", tooltiplink, "", instance, holder);
        }

        // Raycasts only hit pixels with alpha of at least 0.5, so transparent areas of the panel
        // backgrounds do not catch clicks.
        roleBack.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        caravanBack.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        movementText = caravanDataHolder.transform.Find("vMovement").GetComponent<TextMeshProUGUI>();
        marchText = caravanDataHolder.transform.Find("vMarch").GetComponent<TextMeshProUGUI>();
        suppliesText = caravanDataHolder.transform.Find("vSupplies").GetComponent<TextMeshProUGUI>();
        cargoText = caravanDataHolder.transform.Find("vCargo").GetComponent<TextMeshProUGUI>();
        moneyText = caravanDataHolder.transform.Find("vMoney").GetComponent<TextMeshProUGUI>();
        moraleText = caravanDataHolder.transform.Find("vMorale").GetComponent<TextMeshProUGUI>();
        vigorText = caravanDataHolder.transform.Find("vVigor").GetComponent<TextMeshProUGUI>();
        obedienceText = caravanDataHolder.transform.Find("vObedience").GetComponent<TextMeshProUGUI>();
        nutritionText = caravanDataHolder.transform.Find("vNutrition").GetComponent<TextMeshProUGUI>();
        csText = caravanDataHolder.transform.Find("vStrength").GetComponent<TextMeshProUGUI>();
        defText = caravanDataHolder.transform.Find("vDefense").GetComponent<TextMeshProUGUI>();

        // Each statistic has a label object ("p" prefix) and a value object ("v" prefix); labels
        // get the static property description here, while value links start empty and are filled
        // by UpdateValues.
        GameObject pMovement = caravanDataHolder.transform.Find("pMovement").gameObject;
        tooltip.AddLink("minicaravan", "pMovement", Property.FindByProp(Prop.Move).GetDescription(), instance, pMovement);
        tooltip.AddLink("minicaravan", "vMovement", "", instance, movementText.gameObject);
        GameObject pMarch = caravanDataHolder.transform.Find("pMarch").gameObject;
        tooltip.AddLink("minicaravan", "pMarch", Property.FindByProp(Prop.March).GetDescription(), instance, pMarch);
        tooltip.AddLink("minicaravan", "vMarch", "", instance, marchText.gameObject);
        GameObject pSupply = caravanDataHolder.transform.Find("pSupplies").gameObject;
        // The supplies label starts empty because its description needs the current supply value
        // substituted, which UpdateValues does.
        tooltip.AddLink("minicaravan", "pSupplies", "", instance, pSupply);
        tooltip.AddLink("minicaravan", "vSupplies", "", instance, suppliesText.gameObject);
        GameObject pCargo = caravanDataHolder.transform.Find("pCargo").gameObject;
        tooltip.AddLink("minicaravan", "pCargo", Property.FindByProp(Prop.Cargo).GetDescription(), instance, pCargo);
        tooltip.AddLink("minicaravan", "vCargo", "", instance, cargoText.gameObject);
        GameObject pMorale = caravanDataHolder.transform.Find("pMorale").gameObject;
        tooltip.AddLink("minicaravan", "pMorale", Property.FindByProp(Prop.Morale).GetDescription(), instance, pMorale);
        tooltip.AddLink("minicaravan", "vMorale", "", instance, moraleText.gameObject);
        GameObject pVigor = caravanDataHolder.transform.Find("pVigor").gameObject;
        tooltip.AddLink("minicaravan", "pVigor", Property.FindByProp(Prop.Vigor).GetDescription(), instance, pVigor);
        tooltip.AddLink("minicaravan", "vVigor", "", instance, vigorText.gameObject);
        GameObject pObedience = caravanDataHolder.transform.Find("pObedience").gameObject;
        tooltip.AddLink("minicaravan", "pObedience", Property.FindByProp(Prop.Obedience).GetDescription(), instance, pObedience);
        tooltip.AddLink("minicaravan", "vObedience", "", instance, obedienceText.gameObject);
        GameObject pNutrition = caravanDataHolder.transform.Find("pNutrition").gameObject;
        tooltip.AddLink("minicaravan", "pNutrition", Property.FindByProp(Prop.Nutrition).GetDescription(), instance, pNutrition);
        tooltip.AddLink("minicaravan", "vNutrition", "", instance, nutritionText.gameObject);
        GameObject pStrength = caravanDataHolder.transform.Find("pStrength").gameObject;
        tooltip.AddLink("minicaravan", "pStrength", Property.FindByProp(Prop.CombatStrength).GetDescription(), instance, pStrength);
        tooltip.AddLink("minicaravan", "vStrength", "", instance, csText.gameObject);
        GameObject pDefense = caravanDataHolder.transform.Find("pDefense").gameObject;
        tooltip.AddLink("minicaravan", "pDefense", Property.FindByProp(Prop.Defense).GetDescription(), instance, pDefense);
        tooltip.AddLink("minicaravan", "vDefense", "", instance, defText.gameObject);
        tooltip.AddLink("minicaravan", "vMoney", "", instance, moneyText.gameObject);
        // The button starts disabled and works as a toggle; UpdateMoveBoostButton sets its
        // enabled, selected and tooltip state every frame.
        buttonMoveBoost = caravanDataHolder.transform.Find("ButtonMoveBoost").GetComponent<ButtonUI>();
        buttonMoveBoost.SetClickMethod(ClickMoveBoost);
        buttonMoveBoost.InitializeTooltip("minicaravan");
        buttonMoveBoost.Enable(false);
        buttonMoveBoost.SetToggleMode(true);
    }

    /// <summary>
    /// Discards the reason and only reports whether a click would be accepted.
    /// </summary>
    bool IsMoveBoostButtonEnabled()
    {
        string reason;
        return CanClickMoveBoost(out reason);
    }

    bool IsMoveBoostActive()
    {
        return Game.game.caravan.HasStatus(Property.GetMoveBoost());
    }

    /// <summary>
    /// Checks run in order and the first failure wins; the reason string is appended to
    /// "MoveBoostDisabledButton" to pick the tooltip text. While moving or camping the reason stays
    /// empty. When the boost is already active the click means turning it off, which only needs
    /// enough remaining movement. Example: Resourcefulness 3 with a cost of 5 fails at the "RF"
    /// check even when the perk is present.
    /// </summary>
    bool CanClickMoveBoost(out string reason)
    {
        reason = "";
        Caravan caravan = Game.game.caravan;
        if (Game.game.caravan.IsMoving() || Game.game.camp.IsCamping())
        {
            reason = "";
            return false;
        }

        if (IsMoveBoostActive())
        {
            // Turning the boost off is refused when current movement is below the traverse effect.
            if (caravan.GetProperty(Prop.ActMove, true) < LeaderTweak.EffectOfTraverse)
            {
                reason = "March";
                return false;
            }
            return true;
        }

        if (!Game.game.leader.HasPerk(Perk.GetTraverse()))
        {
            reason = "Perk";
            return false;
        }
        if (caravan.GetProperty(Prop.Resourcefulness, true) < LeaderTweak.CostOfTraverse)
        {
            reason = "RF";
            return false;
        }
        if (caravan.GetProperty(Prop.ActMarch, true) < LeaderTweak.EffectOfTraverse)
        {
            reason = "March";
            return false;
        }
        
        // traverseCanActiveDay is the first day stamp on which activation is allowed again.
        if (!IsMoveBoostActive() && game.calendar.GetDayStamp() < Caravan.traverseCanActiveDay)
        {
            reason = "FreqActive";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Re-checks eligibility so a click on a stale button state does nothing.
    /// </summary>
    void ClickMoveBoost()
    {
        if (!IsMoveBoostButtonEnabled())
            return;

        Caravan caravan = Game.game.caravan;
        if (IsMoveBoostActive())
        {
            // Deactivating refunds the Resourcefulness cost and resets the cooldown to today, so
            // the boost can be activated again at once.
            caravan.RemoveStatus(Property.GetMoveBoost());
            caravan.AddProperty(Prop.Resourcefulness, LeaderTweak.CostOfTraverse);
            Caravan.traverseCanActiveDay = game.calendar.GetDayStamp();
            Node.CloseRadialUI();
        }
        else
        {
            // Activating spends the cost and starts the cooldown. Example: on day stamp 10 with a
            // frequency of 3, reactivation is allowed from day 13, unless the boost is turned off
            // earlier.
            caravan.AddStatus(Property.GetMoveBoost());
            caravan.AddProperty(Prop.Resourcefulness, -LeaderTweak.CostOfTraverse);
            Caravan.traverseCanActiveDay = game.calendar.GetDayStamp() + LeaderTweak.FreqOfTraverseActive;
        }
    }

    public void ShowRole(bool show = true)
    {
        roleBack.SetActive(show);
    }

    public void ShowCaravan(bool show = true)
    {
        // The warnings are shown and hidden together with the caravan panel.
        caravanBack.SetActive(show);
        warnHolder.SetActive(show);
    }

    void UpdateValues()
    {
        movementText.text = game.caravan.FormatMove();
        marchText.text = game.caravan.FormatMarch();
        suppliesText.text = game.caravan.FormatSupplyDays() + " days";
        // The cargo limit shown is the cargo property clamped between 0 and the total cargo
        // capacity. Example: 40 used, property 120, capacity 100 gives "40 / 100".
        cargoText.text = game.caravan.cargo.GetUsedQty() + " / " + Mathf.Clamp(game.caravan.GetProperty(Prop.Cargo, true), 0, game.caravan.cargo.GetTotalCargo());
        moneyText.text = game.caravan.FormatMoney(game.caravan.GetMoney());
        moraleText.text = game.caravan.GetPropertyLevelName(Prop.Morale);
        vigorText.text = game.caravan.GetPropertyLevelName(Prop.Vigor);
        obedienceText.text = game.caravan.GetPropertyLevelName(Prop.Obedience);
        nutritionText.text = game.caravan.GetPropertyLevelName(Prop.Nutrition);
        csText.text = game.caravan.GetProperty(Prop.CombatStrength, true).ToString();
        defText.text = game.caravan.GetProperty(Prop.Defense , true).ToString();
        
        // While camping, the live values above are overwritten with the movement and march stored
        // by the camp, with march coloured red.
        if (game.camp.IsCamping())
        {
            movementText.text = game.camp.storedMovement + "/" + game.camp.storedMaxMovement;
            marchText.text = "<color=" + VisualTweak.Red + ">" + game.camp.storedMarch + "/" + game.camp.storedMaxMarch + "</color>";
        }

        string supplyTooltip = Property.FindByProp(Prop.Supply).GetDescription();
        // The supply description contains a %supply% placeholder that is replaced with the current
        // supply value on each refresh.
        String.Replace(ref supplyTooltip, "%supply%", game.caravan.GetProperty(Prop.Supply, true));
        tooltip.UpdateLink("pSupplies", supplyTooltip);
        tooltip.UpdateLink("vMoney", Property.FindByProp(Prop.Money).GetDescription());
        tooltip.UpdateLink("vMovement", game.caravan.GetMoveTooltip());
        tooltip.UpdateLink("vMarch", game.caravan.GetMarchTooltip());
        tooltip.UpdateLink("vSupplies", game.caravan.GetPropertyTooltip(Prop.Supplies));
        tooltip.UpdateLink("vCargo", game.caravan.GetPropertyTooltip(Prop.Cargo));
        tooltip.UpdateLink("vMorale", game.caravan.GetPropertyTooltip(Prop.Morale));
        tooltip.UpdateLink("vVigor", game.caravan.GetPropertyTooltip(Prop.Vigor));
        tooltip.UpdateLink("vObedience", game.caravan.GetPropertyTooltip(Prop.Obedience));
        tooltip.UpdateLink("vNutrition", game.caravan.GetPropertyTooltip(Prop.Nutrition));
        tooltip.UpdateLink("vStrength", game.caravan.GetPropertyTooltip(Prop.CombatStrength));
        tooltip.UpdateLink("vDefense", game.caravan.GetPropertyTooltip(Prop.Defense));
    }

    /// <summary>
    /// The tooltip follows the same checks as the click. With a disabled button it changes only
    /// when the boost is inactive and the caravan is not moving, so the disabled-while-active case
    /// keeps the previous tooltip.
    /// </summary>
    public void UpdateMoveBoostButton()
    {
        buttonMoveBoost.Enable(IsMoveBoostButtonEnabled());
        buttonMoveBoost.Select(IsMoveBoostActive());
        string reason;
        if (CanClickMoveBoost(out reason))
        {
            if (IsMoveBoostActive())
            {
                // Both enabled texts take the same three placeholders: traverse effect,
                // Resourcefulness cost and cooldown length.
                string description = Tooltip.GetDescription("MoveBoostButtonActive");
                String.Replace(ref description, "%traverseeffect%", LeaderTweak.EffectOfTraverse);
                String.Replace(ref description, "%rf%", LeaderTweak.CostOfTraverse);
                String.Replace(ref description, "%freq%", LeaderTweak.FreqOfTraverseActive);
                buttonMoveBoost.UpdateTooltip(description);
            }
            else
            {
                string description = Tooltip.GetDescription("MoveBoostButtonNormal");
                String.Replace(ref description, "%traverseeffect%", LeaderTweak.EffectOfTraverse);
                String.Replace(ref description, "%rf%", LeaderTweak.CostOfTraverse);
                String.Replace(ref description, "%freq%", LeaderTweak.FreqOfTraverseActive);
                buttonMoveBoost.UpdateTooltip(description);
            }
        }
        else
        {
            string specificReason = Tooltip.GetDescription("MoveBoostDisabledButton" + reason);
            if (!IsMoveBoostActive() && !Game.game.caravan.IsMoving())
            {
                // Days left until activation is allowed; clamped at 0 so a cooldown that has
                // already passed never shows a negative count.
                int remaining = Caravan.traverseCanActiveDay - game.calendar.GetDayStamp();
                if (remaining < 0)
                    remaining = 0;
                String.Replace(ref specificReason, "%freq%", remaining);
                buttonMoveBoost.UpdateTooltip(specificReason);
            }
        }
    }

    void ButtonOpenRole()
    {
        // During the prologue tutorial, opening a menu is ignored until the tutorial enables it.
        if (Game.IsPrologueTutorial() && !Tutorial.status.roleEnabled)
            return;

        Console.ClickLog("minicaravan.OpenRole");
        game.sound.PaperSfx();
        game.caravan.OpenCaravanUI(false, MenuType.Role);
    }

    void ButtonOpenCaravan()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.crewEnabled)
            return;

        Console.ClickLog("minicaravan.OpenCrew");        
        game.sound.PaperSfx();
        game.caravan.OpenCaravanUI(false, MenuType.Crew);
    }

    /// <summary>
    /// Sets the toggle sprites and target positions from the caravan's open flags. Without instant,
    /// only positionUpdated is cleared and UpdateUIPosition slides the panels over later frames.
    /// </summary>
    void UpdateButtons(bool instant = false)
    {
        positionUpdated = false;
        // Sprites
        buttonToggleCaravan.GetComponent<Image>().sprite = game.caravan.miniCaravanTopOpen ? icons.closeButton : icons.openButton;
        buttonToggleRole.GetComponent<Image>().sprite = game.caravan.miniCaravanBottomOpen ? icons.closeButton : icons.openButton;

        // Closed x positions that leave only the panel edges visible, scaled with the canvas so
        // they match at any resolution.
        float caravanWidth = -430f * canvas.scaleFactor;
        float roleWidth = -690f * canvas.scaleFactor;
        if (game.caravan.miniCaravanBottomOpen)
        {
            // p is the horizontal travel per slot between fully closed and fully open. Example:
            // scale 1 and a base x of 110 give p = (110 + 690) / 8 = 100; with 3 roles, s = -690 +
            // 300 - 50 = -440.
            float p = (roleBasePosition.x - roleWidth) / ROLE_CHARACTERS;
            // A count of 0 is treated as 1 so the "Deputies" placeholder slot stays visible.
            int count = game.caravan.role.GetCount();
            /* Adjust for 0 role */
            if (count == 0)
                count = 1;
            float s = roleWidth + p * count;      
            s = s - (50f * canvas.scaleFactor);
            roleTargetPosition = new Vector3(s, roleBasePosition.y, 0f);
        }
        else
            roleTargetPosition = new Vector3(roleWidth, roleBasePosition.y, 0f);

        if (game.caravan.miniCaravanTopOpen)
            caravanTargetPosition = caravanBasePosition;
        else
            caravanTargetPosition = new Vector3(caravanWidth, caravanBasePosition.y, 0f);

        // Only active panels are snapped; an inactive panel keeps its old position until it is
        // shown and moved again.
        if (instant)
        {
            if (IsRoleActive())
                roleBack.transform.position = roleTargetPosition;
            if (IsCaravanActive())
                caravanBack.transform.position = caravanTargetPosition;
        }
    }

    /// <summary>
    /// Opening the role panel also opens the caravan panel, and closing the caravan panel closes
    /// the role panel, so the role panel is never open while the caravan panel is closed.
    /// </summary>
    void ButtonToggleRole()
    {
        if (!IsRoleActive())
            return;

        Console.ClickLog("minicaravan.ToggleRole");
        game.sound.PaperSfx();
        roleBack.GetComponent<HoverAnim>().StopAnim();
        game.caravan.miniCaravanBottomOpen = !game.caravan.miniCaravanBottomOpen;
        if (game.caravan.miniCaravanBottomOpen)
            game.caravan.miniCaravanTopOpen = true;
        UpdateButtons();
    }

    void ButtonToggleCaravan()
    {
        if (!IsCaravanActive())
            return;

        Console.ClickLog("minicaravan.ToggleCrew");
        game.sound.PaperSfx();
        caravanBack.GetComponent<HoverAnim>().StopAnim();
        game.caravan.miniCaravanTopOpen = !game.caravan.miniCaravanTopOpen;
        if (!game.caravan.miniCaravanTopOpen)
            game.caravan.miniCaravanBottomOpen = false;
        UpdateButtons();
    }

    bool IsRoleActive()
    {
        return roleBack.activeSelf;
    }

    bool IsCaravanActive()
    {
        return caravanBack.activeSelf;
    }

    /// <summary>
    /// SmoothVector moves each active panel part of the way toward its target per frame. Distances
    /// are measured before the step; once their sum is under 1 unit, movement stops until
    /// UpdateButtons clears the flag again.
    /// </summary>
    void UpdateUIPosition()
    {
        if (positionUpdated)
            return;
        float diff1 = 0f;
        float diff2 = 0f;
        if (IsRoleActive())
        {
            diff1 = Vector3.Distance(roleBack.transform.position, roleTargetPosition);
            roleBack.transform.position = Game.SmoothVector(roleBack.transform.position, roleTargetPosition, 0.02f);
        }
        if (IsCaravanActive())
        {
            diff2 = Vector3.Distance(caravanBack.transform.position, caravanTargetPosition);
            caravanBack.transform.position = Game.SmoothVector(caravanBack.transform.position, caravanTargetPosition, 0.02f);
            warnHolder.transform.position = caravanBack.transform.position + caravanWarningDistance;
        }
        if (diff1 + diff2 < 1f)
            positionUpdated = true;
    }

    /// <summary>
    /// Called with the default arguments it just hides the slot; a known role type requires a
    /// non-null character, whose icon and tooltip fill the slot.
    /// </summary>
    void UpdateRoleChar(UIMiniRoleChar uiChar, RoleType roleType = RoleType.Unknown, Character character = null)
    {
        bool show = roleType != RoleType.Unknown;
        uiChar.holder.SetActive(show);
        if (!show)
            return;

        Image iconBtn = uiChar.iconBtn.GetComponent<Image>();
        Image border = uiChar.border;
        uiChar.role.text = Role.GetName(roleType);
        Game.UpdateSprite(iconBtn, character.GetIcon());
        // The border sprite is cleared only for slots whose prefab has a border child.
        if (border)
            Game.UpdateSprite(border, null);
        tooltip.UpdateLink(uiChar.tooltiplink, Role.GetTooltip(character, true));
    }

    /// <summary>
    /// Placeholder shown in the first slot when no role is filled; its tooltip link is left as it
    /// was.
    /// </summary>
    void ShowEmptyRole(UIMiniRoleChar uiChar)
    {
        uiChar.holder.SetActive(true);
        Image iconBtn = uiChar.iconBtn.GetComponent<Image>();
        Image back = uiChar.back;
        uiChar.role.text = "Deputies";
        Game.UpdateSprite(iconBtn, null);
        Game.UpdateSprite(back, null);
    }

    /// <summary>
    /// Slots are filled from index count - 1 down to 0 and slots from count up to 7 are hidden.
    /// Example: with 3 roles, slots 7 to 3 are hidden, and the first three roles in enum order that
    /// have a character take slots 2, 1 and 0.
    /// </summary>
    void UpdateRoleCharacters()
    {
        int j = ROLE_CHARACTERS - 1;
        int i = game.caravan.role.GetCount();
        // When the count is 0, this loop ends with slot 0 showing the empty placeholder.
        for (; j >= i; j--)
        {
            UIMiniRoleChar uiChar = rolechars[j];
            if (i == 0 && j == 0)
                ShowEmptyRole(uiChar);
            else
                UpdateRoleChar(uiChar);
        }
        foreach (RoleType role in System.Enum.GetValues(typeof(RoleType)))
        {
            Character character = game.caravan.role.GetCharacter(role);
            if (character)
            {
                UIMiniRoleChar uiChar = rolechars[j];
                UpdateRoleChar(uiChar, role, character);
                j--;
                // Stops once slot 0 is filled, so extra characters beyond the slot count are
                // ignored.
                if (j < 0)
                    return;
            }
        }
    }

    bool IsTop()
    {
        return !game.caravan.IsOpenAnyDynamicUI(true);
    }

    void Update()
    {
        // Runs every frame but only matters on the first one, revealing the overlay that Awake
        // hid.
        instance.GetComponent<CanvasGroup>().alpha = 1.0f; /* Show after first update() runs */
        // The overlay's tooltips are switched off while the chart UI is open.
        Tooltip.ActivatePage("minicaravan", !game.caravan.IsOpenChartUI());

        UpdateUIPosition();

        // Slots, statistics and warnings are rebuilt only when the caravan flags a refresh, not
        // every frame.
        if (game.caravan.IsNeedRefresh())
        {
            UpdateRoleCharacters();
            UpdateValues();
            WarningUI.UpdateWarning();
        }

        // Evaluated every frame, independent of the refresh flag.
        UpdateMoveBoostButton();
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the lines after destroying this
    /// component still run and clear the caravan's reference to it.
    /// </summary>
    public void Kill()
    {
        if (tooltip)
            Destroy(tooltip);
        Tooltip.ActivatePage("minicaravan", false);
        Destroy(instance);
        Destroy(this);
        game.caravan.InvalidateUI();
        game.caravan.miniCaravanUI = null;
    }
}
