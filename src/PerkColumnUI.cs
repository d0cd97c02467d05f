/*
 * Builds one scrollable column of perk entries for a PerkType: each type picks a row prefab,
 * vertical gap and spacing, and one PerkEntryUI is created per perk of that type in name order.
 * The entries are stacked downward under Mask/Content, and a Scroller is sized to the stack. The
 * public methods fan out to every entry to refresh tooltips, reset, apply levels, or report
 * whether any entry changed or has an empty active slot. Update drives the scroller on each call
 * but updates entries only while the caravan reports a refresh is needed; Destroy frees the
 * instances and the scroller.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PerkColumnUI
{
    public PerkType perkType;
    GameObject root;
    GameObject holder;
    TextMeshProUGUI title;
    List<PerkEntryUI> entries;
    List<GameObject> entryInstances;
    float verticalGap;
    Tooltip tooltip;

    Canvas canvas;
    Scroller scroller;

    public PerkColumnUI(
        VirtualVagrus virtualVagrus,
        PerkType perkType,
        GameObject root,
        Tooltip tooltip)
    {
        this.perkType = perkType;
        this.root = root;
        this.holder = root.transform.Find("Holder").gameObject;
        this.tooltip = tooltip;
        this.canvas = root.GetComponent<Canvas>();

        title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        // The title gets a tooltip link keyed by "PerkColumn" plus the type name.
        tooltip.AddLink(virtualVagrus.ui, ("PerkColumn" + perkType), GetPerkTypeTooltip(), root, title.gameObject, false);

        // Work out values for each column - this is hard-coded
        string prefabName = "";
        float y = 0;
        float spacing = 0;
        bool dividerActive = true;
        switch (perkType)
        {
            case PerkType.Leadership:
                prefabName = "LeaderPerkSingleRow";
                verticalGap = 78;

                spacing = -60;
                break;
            case PerkType.Profession:
                prefabName = "LeaderPerkSingleRow";
                verticalGap = 52; // 48 + 4; Previous hard-coded computation

                spacing = 60;
                break;
            case PerkType.Attribute:
                prefabName = "LeaderPerkDoubleRow";
                verticalGap = 102; // 92 + 10; Previous hard-coded computation
                // Only Attribute columns hide the vertical divider; the other types leave it
                // shown.
                dividerActive = false;
                break;
            default:
                Game.Exception("Cannot create perk column for PerkType." + perkType);
                break;
        }

        // Set up the scroller
        GameObject mask = holder.transform.Find("Mask").gameObject;
        // The divider is optional; when it is absent this stays null and the activation below is
        // skipped.
        GameObject verticalDivider = holder.transform.Find("VerticalDivider") ? holder.transform.Find("VerticalDivider").gameObject : null;
        GameObject content = holder.transform.Find("Mask/Content").gameObject;

        GameObject prefab = Resources.Load("UI/Prefab/" + prefabName) as GameObject;

        entries = new List<PerkEntryUI>();
        entryInstances = new List<GameObject>();
        // Create a sorted list to display them
        List<Perk> sortedPerks = new List<Perk>();
        foreach (Perk perk in Perk.ListByPerkType(perkType))
            sortedPerks.Add(perk);
        // Names are compared with string CompareTo, so display order is alphabetical whatever
        // order ListByPerkType yields.
        sortedPerks.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (Perk perk in sortedPerks)
        {
            GameObject instance = GameObject.Instantiate(prefab);
            instance.transform.SetParent(content.transform);
            instance.transform.localPosition = new Vector3(0, -y, 0);
            instance.transform.localScale = Vector3.one;
            entryInstances.Add(instance);

            GameObject entryColumn = instance.transform.Find("Holder").gameObject;

            PerkEntryUI entry = new PerkEntryUI(virtualVagrus, perk, instance, entryColumn, tooltip, spacing, Click);

            entries.Add(entry);

            y += verticalGap;
        }

        // Example: five Leadership perks stack to 5 * 78 = 390, and the half gap brings the scroll
        // height to 429.
        y += verticalGap / 2; // in the height to take in vertical divider.
        title.text = Perk.FormatPerkType(perkType, true);

        // Set up the scroller
        scroller = new Scroller(canvas, mask, -1, 150f, 0.04f);
        scroller.Initialize();
        if(verticalDivider)
            verticalDivider.SetActive(dividerActive);
        scroller.UpdateHeight(y);
        scroller.ScrollToTop(true);
    }

    public void RefreshPerkTooltipText()
    {
        foreach( PerkEntryUI entry in entries)
            entry.RefreshPerkTooltipText();
    }

    void Click(PerkButtonUI button)
    {
    }

    public void Reset()
    {
        foreach (PerkEntryUI entry in entries)
            entry.Reset();
    }

    public void ActualizeLevel()
    {
        foreach (PerkEntryUI entry in entries)
            entry.ActualizeLevel();
    }

    string GetPerkTypeTooltip()
    {
        switch (perkType)
        {
        }
        return "";
    }

    /// <summary>
    /// Stops at the first entry that reports a change; an empty column returns false.
    /// </summary>
    public bool IsAnyPerkChanged()
    {
        foreach (PerkEntryUI entry in entries)
            if (entry.IsLevelChanged())
                return true;

        return false;
    }

    public bool IsAnyPerkActiveEmpty()
    {
        foreach (PerkEntryUI entry in entries)
            if (entry.IsAnyPerkActiveEmpty())
                return true;

        return false;
    }

    /// <summary>
    /// Returns the button of the first entry whose perk matches by ==, or null when none does.
    /// </summary>
    public GameObject GetPerkButton(Perk perk)
    {
        foreach (PerkEntryUI entry in entries)
            if (entry.perk == perk)
                return entry.GetPerkButton();

        return null;
    }

    public void Update()
    {
        scroller.Update();

        // Entries update only on calls where the caravan's refresh check returns true, while the
        // scroller updates on every call.
        if (Game.game.caravan.IsNeedRefresh())
        {
            foreach (PerkEntryUI entry in entries)
                entry.Update();
        }
    }

    /// <summary>
    /// Destroys every instantiated row, empties both lists, then destroys the scroller; nothing in
    /// this class builds them again.
    /// </summary>
    public void Destroy()
    {
        foreach (GameObject instance in entryInstances)
            GameObject.Destroy(instance);
        entryInstances.Clear();
        entries.Clear();

        scroller.Destroy();
    }
}
