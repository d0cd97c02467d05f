/*
 * Drives one level button of a perk row. PerkEntryUI supplies the perk, the level the button
 * stands for, and a shared VirtualVagrus holding the insight budget and the virtually chosen
 * levels. Each Update recomputes a status from the learned level, the virtual level and the
 * affordable insight, then shows the one matching state object. A click on an active button first
 * calls the row's click method, then spends or refunds insight and moves the row's virtual level,
 * and finally refreshes the status and the tooltips of whichever leader or creation UI is open.
 * The tooltip component is created lazily on the first text refresh and needs InitializeTooltip to
 * have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class PerkButtonUI : MonoBehaviour
{
    public static Game game;

    /// <summary>
    /// Every live button registers here in Awake and leaves in OnDestroy.
    /// </summary>
    private static List<PerkButtonUI> pool = new List<PerkButtonUI>();

    private GameObject holder;
    private Canvas canvas;
    private string parentui;

    private GameObject goInactiveEmpty;
    private GameObject goInactiveFill;
    private GameObject goActiveEmpty;
    private GameObject goActiveFill;

    public Button button;
    private Action<PerkButtonUI> clickMethod;

    private bool visible;


    private PerkButtonStatus status;
    private string tooltipDescription;
    Tooltip tooltip;
    private string tooltipLink;
    private bool fixtooltip;
    /// <summary>
    /// Static counter shared by all buttons, so each created tooltip gets a distinct link name.
    /// </summary>
    private static int tooltipUniqueID = 0;

    private Perk perk;
    /// <summary>
    /// The perk level this button stands for, counted from 1.
    /// </summary>
    private int level;

    private VirtualVagrus virtualVagrus;
    private PerkEntryUI perkEntryUI;
    void Awake()
    {
        pool.Add(this);

        FindComponents();
        Visible();
    }

    void Start()
    {
    }

    private void FindComponents()
    {
        canvas = GetComponent<Canvas>();
        holder = base.transform.Find("Holder").gameObject;
        goInactiveEmpty = holder.transform.Find("InactiveEmpty").gameObject;
        goInactiveFill = holder.transform.Find("InactiveFill").gameObject;
        goActiveEmpty = holder.transform.Find("ActiveEmpty").gameObject;
        goActiveFill = holder.transform.Find("ActiveFill").gameObject;

        button = holder.transform.Find("Button").GetComponent<Button>();
        // The listener calls Click, which ignores presses unless IsClickable allows them.
        button.onClick.AddListener(delegate { Click(); });
    }

    public void Initialize(PerkEntryUI perkEntryUI, VirtualVagrus virtualVagrus, Perk perk, int level)
    {
        this.perk = perk;
        this.level = level;
        this.virtualVagrus = virtualVagrus;
        this.perkEntryUI = perkEntryUI;
    }

    public Perk GetPerk()
    {
        return perk;
    }

    public int GetLevel()
    {
        return level;
    }

    private void SetStatus(PerkButtonStatus status)
    {
        this.status = status;
    }

    public void SetClickMethod(Action<PerkButtonUI> clickMethod)
    {
        this.clickMethod = clickMethod;
    }

    public void Visible(bool visible = true)
    {
        this.visible = visible;
    }

    public PerkButtonStatus GetStatus()
    {
        return status;
    }

    public bool IsInactive()
    {
        // HiddenLevel counts as inactive, and IsClickable accepts only the two active statuses.
        return (status == PerkButtonStatus.InactiveEmpty || status == PerkButtonStatus.InactiveFill || status == PerkButtonStatus.HiddenLevel);
    }

    public bool IsActive()
    {
        return status == PerkButtonStatus.ActiveEmpty || status == PerkButtonStatus.ActiveFill;
    }

    public void InitializeTooltip(string ui, bool fixtooltip = false)
    {
        this.parentui = ui;
        this.fixtooltip = fixtooltip;
    }
    private void UpdateTooltip(string description)
    {
        //wait for this to get called -- initializedtooltip may have not been called by then
        if (tooltip == null)
        {
            CreateTooltip();
        }

        // The text is only stored here; UpdateObjects later pushes it into the tooltip link while
        // the button is visible.
        tooltipDescription = description;
    }

    private void CreateTooltip()
    {
        // Without a parent UI name no tooltip is made; tooltip stays null and the next text update
        // tries again.
        if (parentui == null || parentui.Length == 0)
        {
            Debug.LogError("parent ui not set");
            return;
        }
        tooltipUniqueID++;
        // The link name joins the parent UI name, a fixed tag and the counter, so buttons of the
        // same parent do not share a link.
        tooltipLink = parentui + "PerkButtonTLink" + tooltipUniqueID;

        tooltip = gameObject.AddComponent<Tooltip>();
        tooltip.AddLink(parentui, tooltipLink, "", gameObject , button.gameObject, fixtooltip);
        tooltip.useScaleFactor = true;
    }

    public bool IsVisible()
    {
        return visible;
    }

    private bool IsClickable()
    {
        // During the prologue's Leader2 tutorial step, no perk button reacts.
        if (Game.IsPrologueTutorial())
        {
            if (game.caravan.IsTutorialActive("Leader2"))
                return false;
        }

        if (status == PerkButtonStatus.ActiveEmpty || status == PerkButtonStatus.ActiveFill)
            return true;

        return false;
    }

    void Click()
    {
        if (!IsClickable())
            return;

        game.caravan.InvalidateUI();

        // The row's handler runs before insight and the virtual level change, so it sees the state
        // from before this click.
        if (clickMethod != null)
            clickMethod(this);

        game.sound.ClickSfx();

        if (IsActive())
        {
            // Three cases against the virtual level v. Picking a higher level pays the cost from v
            // up to it. Clicking the level equal to v drops one level and refunds that step.
            // Clicking a lower level refunds the cost from it up to v. Refunds pass the leadership
            // level count minus one. For v = 3, clicking 1 refunds GetCost(1, 3, ...) and sets v
            // to 1.
            int oldlevel = perkEntryUI.GetVirtualLevel();
            if (this.level > oldlevel)
            {
                virtualVagrus.insight -= perk.GetCost(oldlevel, level, virtualVagrus.CountPerkTypeLevel(PerkType.Leadership), 0);
                perkEntryUI.SetVirtualLevel(this.level);
            }
            else if (this.level == oldlevel)
            {
                virtualVagrus.insight += perk.GetCost(this.level - 1, oldlevel, virtualVagrus.CountPerkTypeLevel(PerkType.Leadership) - 1);
                perkEntryUI.SetVirtualLevel(this.level - 1);
            }
            else
            {
                virtualVagrus.insight += perk.GetCost(this.level, oldlevel, virtualVagrus.CountPerkTypeLevel(PerkType.Leadership) - 1);
                perkEntryUI.SetVirtualLevel(this.level);
            }
        }

        // Recomputed now rather than next frame, so the tooltip refresh below reads the new
        // status.
        UpdateStatus();

        if (game.caravan.vagrusCreationUI)
            game.caravan.vagrusCreationUI.RefreshPerkTooltipText();
        else if (game.caravan.leaderUI)
            game.caravan.leaderUI.RefreshPerkTooltipText();
    }

    public void RefreshTooltipText()
    {
        string text = "";

        if (GetStatus() != PerkButtonStatus.HiddenLevel) //may not need to try and get the descriptions in this case
        {
            // Hidden buttons keep an empty tooltip text.
            text = perk.GetTooltip(this.level);
            int virtualLevel = perkEntryUI.GetVirtualLevel();

            //add the perk red text as well
            string redText = Tooltip.GetDescription("LeaderPerkCosts");
            // Cost of moving from the current virtual level to this button's level. The red cost
            // text is added only when the perk is available, this cost is positive and the button
            // is in an empty state.
            int insightCost = perk.GetCost(virtualLevel, level, virtualVagrus.CountPerkTypeLevel(PerkType.Leadership), 0);

            redText = redText.Replace("%insightcost%", insightCost.ToString());
            redText = redText.Replace("%RFcost%", GetResourcefulnessCost(perk).ToString());

            if (perk.IsAvailable() && insightCost > 0)
            {
                if (GetStatus() == PerkButtonStatus.ActiveEmpty || GetStatus() == PerkButtonStatus.InactiveEmpty)
                    text += "\n\n" + redText;
            }
            if (!perk.IsAvailable())
                text += "\n\n<i>Not available</i>";
        }

        UpdateTooltip(text);
    }

    /// <summary>
    /// Maps the perk's table identifier to its resourcefulness cost from the tweak classes; any
    /// other perk costs 0.
    /// </summary>
    int GetResourcefulnessCost(Perk perk)
    {
        switch (perk.airtableUID)
        {
            case "recHMo0COX7qsFqYW": return CombatTweak.AidResourceFulnessCost; //Aid
            case "recypZxeOeq6DCD3v": return CombatTweak.BoostResourceFulnessCost; //Boost
            case "recay1dJdNmjOm2vu": return CrewCombatTweak.CommandRFCost; //Command
            case "recrRxSdVQXk4KXyj": return CombatTweak.EmpowerResourceFulnessCost; //Empower
            case "rec4PsnXVJYg0mgOx": return LeaderTweak.CostOfEncourage; //Encourage
            case "rec1PXIwdOV0sTwVl": return LeaderTweak.CostOfEnhance2; //Enhance
            case "recqJnIIJz4FRRMRB": return FactionTweak.GetTradeTaskRefreshRFCost(); //Exchange
            case "recfDIDLVumfV7XU1": return CombatTweak.InspireResourceFulnessCost; //Inspire
            case "recitURstYuWpGZrT": return CombatTweak.PrepareResourceFulnessCost; //Prepare
            case "recKgWdVmwDb6IcXj": return LeaderTweak.CostOfTraverse; //Traverse

            default: return 0;
        }

    }
    private void UpdateObjects()
    {
        // Hiding the holder hides all state objects at once, so they are only switched while the
        // button is visible.
        holder.SetActive(visible);
        if (!visible)
            return;

        // At most one state object is active; HiddenLevel activates none.
        goInactiveEmpty.SetActive(status == PerkButtonStatus.InactiveEmpty);
        goInactiveFill.SetActive(status == PerkButtonStatus.InactiveFill);
        goActiveEmpty.SetActive(status == PerkButtonStatus.ActiveEmpty);
        goActiveFill.SetActive(status == PerkButtonStatus.ActiveFill);

        if (tooltip != null && tooltipDescription != null)
            tooltip.UpdateLink(tooltipLink, tooltipDescription);
    }

    public void Update()
    {
        UpdateStatus();
    }

    /// <summary>
    /// Outside the prologue tutorial every perk is enabled; during Leader2, none is; during
    /// Leader1, only those listed in LeaderTweak.tutorialPerksEnabled are.
    /// </summary>
    private bool IsTutorialPerkEnabled()
    {
        if (!Game.IsPrologueTutorial()) //only apply in tutorial
            return true;

        if (game.caravan.IsTutorialActive("Leader2"))
            return false;

        if (!game.caravan.IsTutorialActive("Leader1"))
            return true;

        //In the Leader1 sequence, allow only click-able perks for insight spending
        foreach (string id in LeaderTweak.tutorialPerksEnabled)
            if (perk.GetID() == id)
                return true;

        return false;
    }

    void UpdateStatus()
    {
        // Worked case with learned level 1 and virtual level 2: button 1 has diff 0 and is
        // InactiveFill. Button 2 is ActiveFill, so it can be unpicked. Button 3 is ActiveEmpty if
        // insight covers the cost from 2 to 3 and the tutorial allows the perk, else
        // InactiveEmpty.
        int curlevel = perkEntryUI.GetCurLevel();
        int diff = this.level - curlevel;

        // Visibility is checked before availability, so a perk that is both hidden and unavailable
        // shows as HiddenLevel.
        if ( !perk.IsVisible())
            SetStatus(PerkButtonStatus.HiddenLevel);

        //these statuses may need to change dynamically, as the leader levels up
        else if (!perk.IsAvailable())
            SetStatus(PerkButtonStatus.InactiveEmpty);
        
        else if (diff > 0)
            {
            int virtualLevel =  perkEntryUI.GetVirtualLevel();
            int costToMinLevel = perk.GetCost(virtualLevel, level, virtualVagrus.CountPerkTypeLevel(PerkType.Leadership), 0);

            bool hasinspiration = virtualVagrus.insight >= costToMinLevel && 
                                    IsTutorialPerkEnabled();

            if (this.level > perkEntryUI.GetVirtualLevel())
            {
                if (hasinspiration)
                    SetStatus(PerkButtonStatus.ActiveEmpty);
                else
                    SetStatus(PerkButtonStatus.InactiveEmpty);
            }
            else
                SetStatus(PerkButtonStatus.ActiveFill);
        }
        else //already learned
            SetStatus(PerkButtonStatus.InactiveFill);

        UpdateObjects();
    }



    private void OnDestroy()
    {
        pool.Remove(this);
    }
}
