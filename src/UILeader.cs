/*
 * Combat leader controls. UILeader holds references to the menu, objective and retreat buttons,
 * four resource buttons and two lists of bar objects. ButtonRF drives one resource button through
 * its available and active visuals, toggles on clicks, and fills its tooltip with cost and
 * per-round usage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILeader
{
    public GameObject menuBtn;
    public GameObject objectiveBtn;
    public GameObject retreatBtn;
    public ButtonRF aidBtn;
    public ButtonRF empowerBtn;
    public ButtonRF inspireBtn;
    public ButtonRF prepareBtn;

    public List<GameObject> rfbarsMax;
    public List<GameObject> rfbarsAct;

    public bool menuActive;
    public bool objectiveActive;
    public bool retreatActive;

    public UILeader()
    {
        menuBtn = null;
        objectiveBtn = null;
        retreatBtn = null;
        aidBtn = null;
        empowerBtn = null;
        inspireBtn = null;
        prepareBtn = null;
        rfbarsMax = new List<GameObject>();
        rfbarsAct = new List<GameObject>();
        menuActive = false;
        objectiveActive = false;
        retreatActive = false;
    }
}


/// <summary>
/// Toggle button with child visuals named Disabled, Avail and Active; this class switches only
/// Avail and Active.
/// </summary>
public class ButtonRF
{
    Action resetfunc, clickfunc;
    string type;
    bool available, actived;

    public Button button;

    GameObject disabled, avail, active;

    Tooltip tooltip;
    string tooltipName;

    public ButtonRF(string type, GameObject holder, Action resetfunc, Action clickfunc, Tooltip tooltip, string tooltipName, GameObject instance)
    {
        this.type = type;

        button = holder.GetComponent<Button>();
        disabled = holder.transform.Find("Disabled").gameObject;
        avail = holder.transform.Find("Avail").gameObject;
        active = holder.transform.Find("Active").gameObject;

        // Clicks on pixels with alpha below 0.5 miss the button, so its hit area follows the drawn
        // shape.
        disabled.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        avail.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        active.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        button.onClick.AddListener(() => Click());

        this.resetfunc = resetfunc;
        this.clickfunc = clickfunc;

        SetAvail(false);
        SetActive(false);

        this.tooltip = tooltip;
        this.tooltipName = tooltipName;

        // The tooltip link is anchored on the Disabled child and keyed by tooltipName, which
        // UpdateTooltip reuses.
        tooltip.AddLink("combat", tooltipName, "", instance, disabled, true);
    }

    /// <summary>
    /// Records availability, which gates Click, and shows the Avail visual to match.
    /// </summary>
    public void SetAvail(bool show = true)
    {
        available = show;
        avail.SetActive(show);
        
        if (!show)
            avail.SetActive(false);
    }

    public void SetActive(bool show = true)
    {
        actived = show;
        active.SetActive(show);
    }

    /// <summary>
    /// Does nothing unless the button is available. A click on an inactive button runs resetfunc
    /// and activates it; a click on an active button runs clickfunc, then resetfunc, and
    /// deactivates it.
    /// </summary>
    public void Click()
    {
        if (!available)
            return;

        bool prev = actived;
        if (actived)
            clickfunc();

        // resetfunc runs before the new state is set, so during it this button still holds its
        // previous active state.
        resetfunc();
        SetActive(!prev);
    }

    public bool IsAvailable()
    {
        return available;
    }

    public bool IsActive()
    {
        return actived;
    }

    /// <summary>
    /// Fills %cost% and %useage% from CombatTweak by button type. An unknown type leaves both at 0,
    /// a usage of -1 reads as infinite, and CombatUI appends the text for the given result.
    /// </summary>
    public void UpdateTooltip(CombatUI combatUI, int result)
    {
        string descr = Tooltip.GetDescription(tooltipName);

        int cost = 0;
        int useage = 0;

        switch (type)
        {
            case "Aid":
                cost = CombatTweak.AidResourceFulnessCost;
                useage = CombatTweak.AidMaxUsagePerRound;
                break;
            case "Empower":
                cost = CombatTweak.EmpowerResourceFulnessCost;
                useage = CombatTweak.EmpowerMaxUsagePerRound;
                break;
            case "Inspire":
                cost = CombatTweak.InspireResourceFulnessCost;
                useage = CombatTweak.InspireMaxUsagePerRound;
                break;
            case "Prepare":
                cost = CombatTweak.PrepareResourceFulnessCost;
                useage = CombatTweak.PrepareMaxUsagePerRound;
                break;
        }

        String.Replace(ref descr, "%cost%", cost);
        String.Replace(ref descr, "%useage%", (useage == -1 ? "infinite" : useage.ToString()));

        combatUI.AppendRFTooltipDescription(ref descr, result);

        tooltip.UpdateLink(tooltipName, descr);
    }
}
