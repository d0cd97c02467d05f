/*
 * Builds one scrollable column of PerkPerkEntryUI rows for a MixedPerkType from a supplied list of
 * perk entries, kept in the list's order rather than sorted. Every type uses the single-row prefab
 * and a 68 unit gap; the type only sets the spacing and the level count handed to each entry.
 * Unlike the PerkType column, it has no title link and no divider handling. The public methods fan
 * out to every entry, Update refreshes entries only while the caravan reports a refresh is needed,
 * and Destroy frees the instances and the scroller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PerkPerkColumnUI
{
    public MixedPerkType perkType;
    GameObject root;
    GameObject holder;
    List<PerkPerkEntryUI> entries;
    List<GameObject> entryInstances;
    float verticalGap;
    Tooltip tooltip;

    Canvas canvas;
    Scroller scroller;

    public PerkPerkColumnUI(
        VirtualPerk virtualPerk,
        MixedPerkType perkType,
        List<PerkEntry> perkList,
        GameObject root,
        Tooltip tooltip)
    {
        this.perkType = perkType;
        this.root = root;
        this.holder = root.transform.Find("Holder").gameObject;
        this.tooltip = tooltip;
        this.canvas = root.GetComponent<Canvas>();

        // Work out values for each column - this is hard-coded
        string prefabName = "";
        float y = 0;
        float spacing = 0;
        // This is the level count per entry, and the switch sets it for each type; for example,
        // Attribute rows get 5 levels and Deputy rows get 1.
        int levels = 3;

        this.verticalGap = 68;

        // Spacing by type: Profession 25, Attribute -35, Deputy 80, and CombatAbility and
        // CombatPerk 60.
        switch (perkType)
        {
            case MixedPerkType.Profession:
                prefabName = "PerkSingleRow";

                spacing = 25; // Was 24 - increased because of layout changes (it started neighboring icon magnification)
                levels = 3;
                break;
            case MixedPerkType.Attribute:
                prefabName = "PerkSingleRow";
                spacing = -35; // Was 24 - decreased because of layout changes
                levels = 5;
                break;
            case MixedPerkType.Deputy:
                prefabName = "PerkSingleRow";
                spacing = 80;
                levels = 1;
                break;
            case MixedPerkType.CombatAbility:
                prefabName = "PerkSingleRow";
                spacing = 60;
                levels = 3;
                break;
            case MixedPerkType.CombatPerk:
                prefabName = "PerkSingleRow";
                spacing = 60;
                levels = 3;
                break;
            default:
                Game.Exception("Cannot create perk column for MixedPerkType." + perkType);
                break;
        }

        // Set up the scroller
        GameObject mask = holder.transform.Find("Mask").gameObject;
        GameObject content = holder.transform.Find("Mask/Content").gameObject;

        GameObject prefab = Resources.Load("UI/Prefab/" + prefabName) as GameObject;

        entries = new List<PerkPerkEntryUI>();
        entryInstances = new List<GameObject>();
        // Rows appear in perkList order, the first at y = 0 and each next one 68 lower.
        foreach (PerkEntry perk in perkList)
        {
            GameObject instance = GameObject.Instantiate(prefab);
            instance.transform.SetParent(content.transform);
            instance.transform.localPosition = new Vector3(0, -y, 0);
            instance.transform.localScale = Vector3.one;
            entryInstances.Add(instance);

            GameObject entryColumn = instance.transform.Find("Holder").gameObject;

            PerkPerkEntryUI entry = new PerkPerkEntryUI(virtualPerk, levels, perk, instance, entryColumn, tooltip, spacing, Click);

            entries.Add(entry);

            y += verticalGap;
        }

        // Example: four entries give 4 * 68 = 272, plus the half gap of 34, for a scroll height of
        // 306.
        y += verticalGap / 2; // in the height to take in vertical divider.

        // Set up the scroller
        scroller = new Scroller(canvas, mask, -1, 150f, 0.04f);
        scroller.Initialize();
        scroller.UpdateHeight(y);
        scroller.ScrollToTop(true);
    }

    public void RefreshPerkTooltipText()
    {
        foreach( PerkPerkEntryUI entry in entries)
            entry.RefreshPerkTooltipText();
    }

    void Click(PerkPerkButtonUI button)
    {
    }

    public void Reset()
    {
        foreach (PerkPerkEntryUI entry in entries)
            entry.Reset();
    }

    public void ActualizeLevel()
    {
        foreach (PerkPerkEntryUI entry in entries)
            entry.ActualizeLevel();
    }

    string GetPerkTypeTooltip()
    {
        switch (perkType)
        {
        }
        return "";
    }

    public bool IsAnyPerkChanged()
    {
        foreach (PerkPerkEntryUI entry in entries)
            if (entry.IsLevelChanged())
                return true;

        return false;
    }

    /// <summary>
    /// Returns true as soon as any entry reports an empty active slot, and false for an empty list.
    /// </summary>
    public bool IsAnyPerkActiveEmpty()
    {
        foreach (PerkPerkEntryUI entry in entries)
            if (entry.IsAnyPerkActiveEmpty())
                return true;

        return false;
    }

    /// <summary>
    /// Matches entries whose perk equals the given Perk by ==, returning the first one's button or
    /// null.
    /// </summary>
    public GameObject GetPerkButton(Perk perk)
    {
        foreach (PerkPerkEntryUI entry in entries)
            if (entry.perk == perk)
                return entry.GetPerkButton();

        return null;
    }

    public void Update()
    {
        scroller.Update();

        // Entries update only when the caravan's refresh check returns true, but the scroller
        // updates on every call.
        if (Game.game.caravan.IsNeedRefresh())
        {
            foreach (PerkPerkEntryUI entry in entries)
                entry.Update();
        }
    }

    /// <summary>
    /// Destroys every row instance, empties both lists, then destroys the scroller; nothing in this
    /// class builds them again.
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
