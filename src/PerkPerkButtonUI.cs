/*
 * Lets the player buy and refund levels of one perk against a shared proficiency budget before
 * anything is committed, shown as a single level marker. Initialize must run before the first
 * Update, because every frame UpdateStatus reads the perk and the entry UI to pick one of five
 * statuses and show the matching child object. A click checks status and dependencies, then calls
 * the optional callback. It then moves the VirtualPerk's proficiency and the entry's virtual level
 * and asks the caravan screens to redraw and refresh tooltips. RefreshTooltipText builds the text
 * that UpdateObjects later pushes into the tooltip component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class PerkPerkButtonUI : MonoBehaviour
{
    public static Game game;

    /// <summary>
    /// Holds every live instance: each one is added in Awake and removed in OnDestroy.
    /// </summary>
    static List<PerkPerkButtonUI> pool = new List<PerkPerkButtonUI>();
    /// <summary>
    /// Shared by all buttons so each tooltip link gets a distinct name, e.g. parent "Leader" with
    /// the counter at 3 gives "LeaderPerkButtonTLink3".
    /// </summary>
    static int tooltipUniqueID = 0;

    GameObject holder;
    Canvas canvas;
    string parentui;

    GameObject goInactiveEmpty;
    GameObject goInactiveFill;
    GameObject goActiveEmpty;
    GameObject goActiveFill;
    public Button button;

    System.Action<PerkPerkButtonUI> clickMethod = null;

    bool visible = false;
    PerkButtonStatus status = PerkButtonStatus.InactiveEmpty;

    string tooltipDescription = null;
    Tooltip tooltip;
    string tooltipLink;
    bool fixtooltip = false;

    Perk perk;
    int level;

    VirtualPerk virtualPerk;
    PerkPerkEntryUI perkEntryUI;

    void Awake()
    {
        pool.Add(this);
        FindComponents();
        // Buttons start visible; UpdateObjects hides the whole holder when this flag is false.
        Visible();
    }

    void Start()
    {
    }

    void FindComponents()
    {
        canvas = GetComponent<Canvas>();
        holder = transform.Find("Holder").gameObject;
        goInactiveEmpty = holder.transform.Find("InactiveEmpty").gameObject;
        goInactiveFill = holder.transform.Find("InactiveFill").gameObject;
        goActiveEmpty = holder.transform.Find("ActiveEmpty").gameObject;
        goActiveFill = holder.transform.Find("ActiveFill").gameObject;
        button = holder.transform.Find("Button").GetComponent<Button>();
        // Every press goes through Click, which does its own status checks before anything
        // changes.
        button.onClick.AddListener(() => Click());
    }

    /// <summary>
    /// UpdateStatus, CheckRequirements and Click read all four values without null checks, so this
    /// must run before the first Update. The VirtualPerk carries the spendable proficiency shared
    /// by the other buttons of the same leader.
    /// </summary>
    public void Initialize(PerkPerkEntryUI perkEntryUI, VirtualPerk virtualPerk, Perk perk, int level)
    {
        this.perk = perk;
        this.level = level;
        this.virtualPerk = virtualPerk;
        this.perkEntryUI = perkEntryUI;
    }

    public Perk GetPerk() { return perk; }
    public int GetLevel() { return level; }

    void SetStatus(PerkButtonStatus status)
    {
        this.status = status;
    }

    public void SetClickMethod(System.Action<PerkPerkButtonUI> clickMethod)
    {
        this.clickMethod = clickMethod;
    }

    public void Visible(bool visible = true) { this.visible = visible; }
    public PerkButtonStatus GetStatus() { return status; }
    public string TooltipDescription { get { return tooltipDescription; } }

    /// <summary>
    /// HiddenLevel counts as inactive, so IsActive and IsInactive are never both true.
    /// </summary>
    public bool IsInactive() { return (status == PerkButtonStatus.InactiveEmpty || status == PerkButtonStatus.InactiveFill || status == PerkButtonStatus.HiddenLevel); }
    public bool IsActive() { return (status == PerkButtonStatus.ActiveEmpty || status == PerkButtonStatus.ActiveFill); }

    /// <summary>
    /// Only stores the values; the Tooltip component is created on the first UpdateTooltip, which
    /// needs a non-empty ui here.
    /// </summary>
    public void InitializeTooltip(string ui, bool fixtooltip = false)
    {
        parentui = ui;
        this.fixtooltip = fixtooltip;
    }

    void UpdateTooltip(string description)
    {
        // If parentui is still empty, CreateTooltip logs an error and leaves tooltip null, so the
        // next call tries again; the description is stored either way.
        if (tooltip == null) CreateTooltip();
        tooltipDescription = description;
    }

    void CreateTooltip()
    {
        if (parentui == null || parentui.Length == 0)
        {
            Debug.LogError("parent ui not set");
            return;
        }

        tooltipUniqueID++;
        tooltipLink = parentui + "PerkButtonTLink" + tooltipUniqueID.ToString();

        tooltip = gameObject.AddComponent<Tooltip>();
        tooltip.AddLink(parentui, tooltipLink, "", gameObject, button.gameObject, fixtooltip);
        tooltip.useScaleFactor = true;
    }

    public bool IsVisible() { return visible; }

    bool IsClickable()
    {
        if (status == PerkButtonStatus.ActiveEmpty || status == PerkButtonStatus.ActiveFill) return true;
        return false;
    }

    /// <summary>
    /// Only levels above the entry's virtual level are checked, and lower ones pass. The prowess
    /// dependency and TestDependencies must hold for every step from the next virtual level up to
    /// this level. E.g. virtual level 1 and button level 3 test levels 2 and 3.
    /// </summary>
    bool CheckRequirements()
    {
        bool res = true;

        int cur = perkEntryUI.GetVirtualLevel() + 1;

        if (level >= cur)
        {
            // check dependencies
            if (perk.prowessDependency > 0)
                if (perk.prowessDependency > virtualPerk.prowess) return false;

            for (int i = cur; i <= level; i++)
            {
                if (!virtualPerk.TestDependencies(perk, i)) return false;
            }
            if (!res) return false;
        }

        return true;
    }

    /// <summary>
    /// The guards run in order: a hidden level ignores the click silently, while other non-active
    /// statuses and failed requirements play the error sound and stop. The callback runs before
    /// proficiency and level change, so it sees the state from before the click.
    /// </summary>
    void Click()
    {
        if (status == PerkButtonStatus.HiddenLevel) return;
        if (!IsClickable())
        {
            game.sound.ErrorSfx();
            return;
        }

        if (IsActive() && !CheckRequirements())
        {
            game.sound.ErrorSfx();
            return;
        }

        if (clickMethod != null) clickMethod(this);

        // play sound
        game.sound.ClickSfx();

        PerkEntry.textCache.Clear();

        // update proficiency
        if (IsActive())
        {
            int curlevel = perkEntryUI.GetVirtualLevel();

            // The clicked level is compared to the virtual level, e.g. virtual level 2. Clicking 4
            // spends the cost from 2 to 4 and sets 4. Clicking 2 refunds the cost from 1 to 2 and
            // sets 1. Clicking 1 refunds the cost from 1 to 2 and also sets 1.
            if (level > curlevel)
            {
                // increase
                int cost = LeaderTweak.GetPerkCost(perk, curlevel, level, 0, 0);
                // Combat traits are priced with the VirtualPerk's combat skills and traits value
                // as the last argument instead of zero.
                if (perk.type == PerkType.CombatTrait) cost = LeaderTweak.GetPerkCost(perk, curlevel, level, 0, virtualPerk.GetCombatSkillsTraits());

                virtualPerk.proficiency -= cost;
                perkEntryUI.SetVirtualLevel(level);
            }
            else if (level == curlevel)
            {
                // decrease last level
                int gain = LeaderTweak.GetPerkCost(perk, level - 1, curlevel, 0, 0);
                if (perk.type == PerkType.CombatTrait)
                {
                    gain = LeaderTweak.GetPerkCost(perk, level - 1, curlevel, 0, virtualPerk.GetCombatSkillsTraits());
                    // For combat traits, a single-level refund is one less than the priced cost.
                    gain -= 1;
                }

                virtualPerk.proficiency += gain;
                perkEntryUI.SetVirtualLevel(level - 1);
            }
            else
            {
                // decrease
                int gain = LeaderTweak.GetPerkCost(perk, level, curlevel, 0, 0);
                if (perk.type == PerkType.CombatTrait)
                {
                    gain = LeaderTweak.GetPerkCost(perk, level, curlevel, 0, virtualPerk.GetCombatSkillsTraits());
                    // For combat traits, the refund shrinks by the square of the levels removed,
                    // e.g. going from level 4 down to 2 subtracts 4.
                    gain -= (int)Mathf.Pow((curlevel - level), 2);
                }

                virtualPerk.proficiency += gain;
                perkEntryUI.SetVirtualLevel(level);
            }
        }

        // Status is recomputed at once instead of waiting for the next frame. Only one screen is
        // refreshed, and the creation screen wins when both exist.
        UpdateStatus();
        game.caravan.InvalidateUI();

        if (game.caravan.vagrusCreationUI) game.caravan.vagrusCreationUI.RefreshPerkTooltipText();
        else if (game.caravan.leaderUI) game.caravan.leaderUI.RefreshPerkTooltipText();
    }

    /// <summary>
    /// Hidden levels get empty text. The cost line appears only on empty statuses and is priced
    /// from the current virtual level. So a button two levels up shows the total for both levels.
    /// </summary>
    public void RefreshTooltipText()
    {
        string tooltipText = "";

        if (GetStatus() != PerkButtonStatus.HiddenLevel)
        {
            tooltipText = new PerkEntry(perk, level).GetTooltip(virtualPerk.gchar.character, virtualPerk);

            int curlevel = perkEntryUI.GetVirtualLevel();
            int cost = LeaderTweak.GetPerkCost(perk, curlevel, level, 0, 0);
            if (perk.type == PerkType.CombatTrait) cost = LeaderTweak.GetPerkCost(perk, curlevel, level, 0, virtualPerk.GetCombatSkillsTraits());

            if (perk.IsAvailable() && cost > 0)
                if (GetStatus() == PerkButtonStatus.ActiveEmpty || GetStatus() == PerkButtonStatus.InactiveEmpty)
                    tooltipText += "\n\n[Costs " + cost.ToString() + " Proficiency]";

            if (!perk.IsAvailable())
                tooltipText += "\n\n<i>Not available</i>";
        }

        UpdateTooltip(tooltipText);
    }

    void UpdateObjects()
    {
        // Hiding the holder hides all four state objects and the button together.
        holder.SetActive(visible);
        if (!visible) return;

        // update statuses
        goInactiveEmpty.SetActive(status == PerkButtonStatus.InactiveEmpty);
        // Exactly one of the four objects is shown per status; with HiddenLevel none of them is.
        goInactiveFill.SetActive(status == PerkButtonStatus.InactiveFill);
        goActiveEmpty.SetActive(status == PerkButtonStatus.ActiveEmpty);
        goActiveFill.SetActive(status == PerkButtonStatus.ActiveFill);

        // update tooltip text
        if (tooltip != null && tooltipDescription != null)
            tooltip.UpdateLink(tooltipLink, tooltipDescription);
    }

    /// <summary>
    /// Runs every frame so each button follows proficiency spent or refunded through other buttons.
    /// </summary>
    public void Update()
    {
        UpdateStatus();
    }

    /// <summary>
    /// During the prologue tutorial this returns false once "Leader2" is active. While "Leader1" is
    /// active, it returns true only for perks listed in LeaderTweak.tutorialPerksEnabled. In every
    /// other case it returns true.
    /// </summary>
    bool IsTutorialPerkEnabled()
    {
        // if prologue tutorial
        if (Game.IsPrologueTutorial())
        {
            // check for end of tutorial
            if (game.caravan.IsTutorialActive("Leader2")) return false;

            // check for beginning of tutorial
            if (game.caravan.IsTutorialActive("Leader1"))
            {
                // check to see if in the allowed set
                foreach (string pid in LeaderTweak.tutorialPerksEnabled)
                    if (perk.GetID() == pid) return true;

                return false;
            }
        }

        return true;
    }

    void UpdateStatus()
    {
        // A positive value means this level lies above the committed level, so it can be bought or
        // refunded virtually.
        int iCurLevel = level - perkEntryUI.GetCurLevel();

        if (!perk.IsVisible()) SetStatus(PerkButtonStatus.HiddenLevel);
        else if (!perk.IsAvailable()) SetStatus(PerkButtonStatus.InactiveEmpty);
        else if (!CheckRequirements()) SetStatus(PerkButtonStatus.InactiveEmpty);
        else if (iCurLevel > 0)
        {
            // Affordability is priced from the virtual level, matching the click handler, where
            // the cost is taken from the virtual level.
            int reqproficiency = LeaderTweak.GetPerkCost(perk, perkEntryUI.GetVirtualLevel(), level, 0, 0);
            if (perk.type == PerkType.CombatTrait) reqproficiency = LeaderTweak.GetPerkCost(perk, perkEntryUI.GetVirtualLevel(), level, 0, virtualPerk.GetCombatSkillsTraits());

            bool availablePoints = (virtualPerk.proficiency >= reqproficiency);

            // A level above the virtual level is ActiveEmpty only if the proficiency covers it. A
            // level already reached virtually is ActiveFill, which a click refunds.
            if (level > perkEntryUI.GetVirtualLevel())
            {
                if (availablePoints) SetStatus(PerkButtonStatus.ActiveEmpty);
                else SetStatus(PerkButtonStatus.InactiveEmpty);
            }
            else SetStatus(PerkButtonStatus.ActiveFill);
        }
        else SetStatus(PerkButtonStatus.InactiveFill);

        UpdateObjects();
    }

    void OnDestroy()
    {
        pool.Remove(this);
    }
}
