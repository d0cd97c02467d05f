/*
 * Builds one perk row from its holder object: a title with a tooltip and up to fifteen level
 * buttons found as Buttons/LevelN children. It keeps two levels for the perk: curLevel as read
 * from the leader, and virtualLevel as chosen in the shared VirtualVagrus. The buttons read both
 * to pick their status and write the virtual level back through SetVirtualLevel, which also saves
 * it in VirtualVagrus. Clicks from the buttons are forwarded to the optional click method given to
 * the constructor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PerkEntryUI
{
    public static Game game;

    public Perk perk;
    private int curLevel;
    private int virtualLevel;


    private GameObject instance;
    private GameObject holder;

    private TextMeshProUGUI title;
    private List<PerkButtonUI> buttons;

    private Action<PerkButtonUI> clickMethod;

    private VirtualVagrus virtualVagrus;

    Tooltip tooltip;
    public PerkEntryUI(VirtualVagrus virtualVagrus, Perk perk, GameObject instance, GameObject holder, Tooltip tooltip, float buttonOffset = 0f, Action<PerkButtonUI> clickMethod = null)
    {
        this.perk = perk;
        this.instance = instance;
        this.holder = holder;
        this.clickMethod = clickMethod;
        this.virtualVagrus = virtualVagrus;
        this.tooltip = tooltip;

        ActualizeLevel();

        title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        title.text = perk.GetName();

        if (tooltip)
            tooltip.AddLink(virtualVagrus.ui, "perkEntry" + perk.GetID(), perk.GetTooltip(), instance, title.gameObject);

        GameObject buttonParent = holder.transform.Find("Buttons").gameObject;
        // Shifts the whole button row horizontally by buttonOffset.
        buttonParent.transform.localPosition += new Vector3(buttonOffset, 0f, 0f);

        buttons = new List<PerkButtonUI>();
        int maxLevel = perk.GetMaxLevel(RaceType.Unknown);
        // Scans Level1 to Level15 and stops at the first missing child; levels above the perk's
        // maximum are hidden and left out of the list. With a maximum of 3 and children Level1 to
        // Level5, buttons 1 to 3 are used and 4 and 5 are hidden.
        for (int i = 1; i < 16; i++)
        {
            if (!buttonParent.transform.Find("Level" + i.ToString()))
            {
                break;
            }

            PerkButtonUI button = holder.transform.Find("Buttons/Level" + i.ToString()).GetComponent<PerkButtonUI>();
            if (i > maxLevel)
            {
                button.gameObject.SetActive(false);
                continue;
            }

            buttons.Add(button);
            button.Initialize(this, virtualVagrus, perk, i);
            button.InitializeTooltip(virtualVagrus.ui);
            button.SetClickMethod(ClickLevel);
        }
    }

    public void RefreshPerkTooltipText()
    {
        foreach (PerkButtonUI button in buttons)
            button.RefreshTooltipText();
    }

    public void Reset()
    {
        // Restores virtualLevel to the learned level in this row only; unlike SetVirtualLevel, it
        // does not save to VirtualVagrus.
        virtualLevel = curLevel;
    }

    public void ActualizeLevel()
    {
        curLevel = Game.game.leader.GetPerkLevel(perk, false, virtualVagrus.leader, false, false, true, true);

        // The virtual level comes from VirtualVagrus, so choices saved there earlier survive a
        // rebuild of the row.
        virtualLevel = virtualVagrus.LoadPerkLevel(perk);

        if (curLevel != virtualLevel && Game.build.IsDebug()) 
            Debug.Log(perk.GetName() + " curLevel =" + curLevel + " virtualLevel=" + virtualLevel);
    }

    private void ClickLevel(PerkButtonUI button)
    {
        if (clickMethod != null)
            clickMethod(button);
    }

    private string GetTooltip()
    {
        string tooltip = perk.GetTooltip();
        if (!perk.IsAvailable())
            tooltip += "\n\n<i>Not available</i>";

        return tooltip;
    }

    public void Update()
    {
        //refresh even when curLevel == virtuallevel, so that cant spend dups are shown as active
        foreach (PerkButtonUI button in buttons)
            button.Update();
    }

    public GameObject GetPerkButton()
    {
        // Returns the first used level button's object, or null when the perk has no usable
        // levels.
        if (buttons.Count > 0)
            return buttons[0].button.gameObject;
        return null;
    }

    public int GetCurLevel()
    {
        return curLevel;
    }

    public int GetVirtualLevel()
    {
        return virtualLevel;
    }

    public void SetVirtualLevel(int virtualLevel)
    {
        this.virtualLevel = virtualLevel;
        virtualVagrus.SavePerkLevel(perk, virtualLevel);
    }

    public bool IsLevelChanged()
    {
        return (virtualLevel != curLevel);
    }


    public bool IsAnyPerkActiveEmpty()
    {
        foreach(PerkButtonUI button in buttons)
            if (button.GetStatus() == PerkButtonStatus.ActiveEmpty)
                return true;
        return false;
    }

}
