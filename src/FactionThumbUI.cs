/*
 * Builds a faction thumbnail from an existing UI instance. The constructor finds named children
 * under "Holder", fills in the title, reputation, icon and tier sprite, then hooks up the click
 * and an optional tooltip link. Unmet factions show no title, a gray icon and no hover highlight,
 * ignore clicks, and get a "not met" tooltip. The owner must call Update regularly to refresh the
 * hover highlight. Tier sprites are loaded once into static lists shared by every instance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vagrus;

public class FactionThumbUI
{
    /// <summary>
    /// Static caches shared by all instances, indexed by tier from 0 to Faction.MaxTier.
    /// </summary>
    static List<Sprite> tierPlusIcons = new List<Sprite>();
    static List<Sprite> tierMinusIcons = new List<Sprite>();
    Canvas canvas;
    Vector3 lastMousePos;
    public Faction faction;
    GameObject instance;
    GameObject holder;
    TextMeshProUGUI title;
    TextMeshProUGUI reputation;
    Image icon;
    Image tier;
    GameObject hover;
    Button button;

    System.Action<Faction> clickMethod = null;
    Tooltip tooltip;

    public FactionThumbUI(string ui, Faction faction, GameObject instance, Tooltip tooltip, System.Action<Faction> clickMethod = null)
    {
        LoadResources();
        this.faction = faction;
        this.instance = instance;
        holder = instance.transform.Find("Holder").gameObject;
        this.clickMethod = clickMethod;
        this.tooltip = tooltip;
        canvas = instance.GetComponent<Canvas>();
        title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        title.gameObject.SetActive(faction.IsMet());
        if (faction.IsMet()) title.text = faction.GetName(false);
        reputation = holder.transform.Find("Reputation").GetComponent<TextMeshProUGUI>();
        reputation.text = GetReputationText();
        icon = holder.transform.Find("Icon").GetComponent<Image>();
        Game.UpdateSprite(icon, faction.IsMet() ? faction.GetIcon() : faction.GetIconGray());
        hover = holder.transform.Find("Hover").gameObject;
        SetHover(false);
        tier = holder.transform.Find("Tier").GetComponent<Image>();
        Game.UpdateSprite(tier, GetTierIcon());
        button = holder.transform.Find("Button").GetComponent<Button>();
        button.onClick.AddListener(() => Click());
        // The link ID adds the faction UID to a fixed prefix, so each faction's thumb gets its own
        // link.
        if(tooltip)            tooltip.AddLink(ui, "factionThumb" + faction.GetUID(), GetTooltip(), instance, button.gameObject, false);
    }
    private void LoadResources()
    {
        // The Count checks limit loading to the first construction; after it each list holds
        // MaxTier + 1 sprites.
        if (tierPlusIcons.Count == 0)
        {
            for (int i = 0; i <= Faction.MaxTier; i++)
            {
                var s = Game.LoadSprite("Leader/Faction/level_plus/", "level-plus" + i);
                tierPlusIcons.Add(s);
            }
        }

        if (tierMinusIcons.Count == 0)
        {
            for (int i = 0; i <= Faction.MaxTier; i++)
                tierMinusIcons.Add(Game.LoadSprite("Leader/Faction/level_minus/", "level-minus" + i));
        }
    }
    string GetReputationText()
    {
        // A reputation of zero counts as positive and is shown in gold.
        string color = faction.GetReputation() >= 0 ? VisualTweak.VagrusGold : VisualTweak.VagrusRed;
        return "<color=" + color + ">" + faction.GetReputation().ToString() +"</color>";
    }
    /// <summary>
    /// The highlight only appears for met factions.
    /// </summary>
    void SetHover(bool show) => hover.SetActive(faction.IsMet() & show);
    Sprite GetTierIcon()
    {
        int reputation = faction.GetReputation();
        int tier = System.Math.Abs(faction.GetTier());
        // Mathf.Sign returns 1 for zero, so reputation 0 picks a plus icon. The tier is made
        // absolute and clamped to the last entry: tier -7 with 6 icons gives 7, then index 5.
        if (UnityEngine.Mathf.Sign(reputation) == 1)
        {
            if (tier >= tierPlusIcons.Count) tier = tierPlusIcons.Count-1;
            return tierPlusIcons[tier];
        }
        else
        {
            if (tier>=tierMinusIcons.Count) tier = tierMinusIcons.Count -1;
            return tierMinusIcons[tier];
        }
    }

    string GetTooltip()
    {
        // Met factions get an empty tooltip text.
        if (faction.IsMet()) return "";
        return Tooltip.GetDescription("DidNotMeetFaction");
    }

    void Click()
    {
        if (!faction.IsMet()) return;
        if(clickMethod!=null) clickMethod(faction);

    }

    public void Update()
    {
        // Rechecks the button rect only when the mouse has moved since the last call; lastMousePos
        // starts at the zero vector.
        if (Input.mousePosition != lastMousePos)
        {
            lastMousePos = Input.mousePosition;
            SetHover(Game.IsMouseOverObjectRect(canvas, button.gameObject));
        }
    }
}
