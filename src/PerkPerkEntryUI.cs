/*
 * Holds two classes. FactionTweak returns fixed refresh intervals and per-role refresh costs for
 * trade, mercenary and explorer tasks. PerkPerkEntryUI builds the row for one perk, which has a
 * title, a bonus label and one button per reachable level. It tracks the applied level against a
 * pending virtual level that VirtualPerk stores, and it keeps a tooltip link in step with the
 * button states.
 */
using System;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class FactionTweak
{
	/// <summary>
	/// The base cost is shared by all three task refresh cost getters.
	/// </summary>
	private static int TaskRefreshBaseRFCost = 5;
	public static bool FactionOffers = true;

	/// <summary>
	/// The three refresh intervals each return 7 whatever the game state.
	/// </summary>
	public static int GetTradeRefreshFreqDays()
	{
		return 7;
	}

	public static int GetMercenaryRefreshFreqDays()
	{
		return 7;
	}

	public static int GetExplorerRefreshFreqDays()
	{
		return 7;
	}

	public static int GetTradeTaskRefreshRFCost()
	{
		int cost = TaskRefreshBaseRFCost;
		// Each getter takes one off the base for a different role; with SuperCargo, the trade cost
		// falls from 5 to 4.
		if (Game.game.caravan.role.HasRole(RoleType.SuperCargo))
			--cost;
		return cost;
	}

	public static int GetMercenaryTaskRefreshRFCost()
	{
		int cost = TaskRefreshBaseRFCost;
		if (Game.game.caravan.role.HasRole(RoleType.MarauderPrime))
			--cost;
		return cost;
	}

	public static int GetExplorerTaskRefreshRFCost()
	{
		int cost = TaskRefreshBaseRFCost;
		if (Game.game.caravan.role.HasRole(RoleType.TreasureHunter))
			--cost;
		return cost;
	}
}

public class PerkPerkEntryUI
{
	public static Game game;
	public PerkEntry pe;
	public Perk perk;
	/// <summary>
	/// curLevel is the applied level and virtualLevel the pending one stored through virtualPerk;
	/// IsLevelChanged compares the two.
	/// </summary>
	private int curLevel;
	private int virtualLevel;
	protected GameObject instance;
	protected GameObject holder;
	protected TextMeshProUGUI title;
	protected TextMeshProUGUI bonus1;
	protected TextMeshProUGUI bonus2;
	protected List<PerkPerkButtonUI> buttons;
	protected System.Action<PerkPerkButtonUI> clickMethod;
	private VirtualPerk virtualPerk;
	protected Tooltip tooltip;
	
	public PerkPerkEntryUI(VirtualPerk virtualPerk, int maxLevel, PerkEntry pe, GameObject instance, GameObject holder, Tooltip tooltip, float buttonOffset = 0, System.Action<PerkPerkButtonUI> clickMethod = null) 
	{
		this.pe = pe;
		this.perk = pe.perk;
		this.instance = instance;
		this.holder = holder;
		this.clickMethod = clickMethod;
		this.virtualPerk = virtualPerk;
		this.tooltip = tooltip;
		// The levels are loaded before any child lookup. A maxLevel of 3 keeps Bonus1 visible and
		// any other value keeps Bonus2.
		ActualizeLevel();
		
		title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
		title.text = perk.GetName();
		bonus1 = holder.transform.Find("Bonus1").GetComponent<TextMeshProUGUI>();
		bonus2 = holder.transform.Find("Bonus2").GetComponent<TextMeshProUGUI>();
		bonus1.text = "";
		bonus2.text = "";
		if (maxLevel == 3)
			bonus2.gameObject.SetActive(false);
		else
			bonus1.gameObject.SetActive(false);

		if(tooltip)
			tooltip.AddLink(virtualPerk.ui, "perkEntry" + perk.GetID(), perk.GetTooltip(1), instance, title.gameObject);
		
		GameObject buttonsObj = holder.transform.Find("Buttons").gameObject;
		buttonsObj.transform.localPosition += new Vector3(buttonOffset, 0f, 0f);
		buttons = new List<PerkPerkButtonUI>();
		// Only levels up to the lower of the base level and maxLevel get live buttons: a base of 5
		// with a max of 3 keeps Level1 to Level3 and hides Level4 onward.
		int level = Mathf.Min(pe.GetBaseLevel(), maxLevel);
		// The scan stops at the first missing LevelN child and goes no further than Level15.
		for (int i = 1; i < 16; ++i) 
		{ 
			if (!buttonsObj.transform.Find("Level" + i.ToString()))
			{
				break;
			}
			var perkButtonUI = buttonsObj.transform.Find("Level" + i.ToString()).GetComponent<PerkPerkButtonUI>();
			if(i > level)
				perkButtonUI.gameObject.SetActive(false);
			else
			{
				buttons.Add(perkButtonUI);
				perkButtonUI.Initialize(this, virtualPerk, perk, i);
				perkButtonUI.InitializeTooltip(virtualPerk.ui);
				perkButtonUI.SetClickMethod(ClickLevel);
				perkButtonUI.RefreshTooltipText();
			}
		}
	}

	public void RefreshPerkTooltipText()
	{
		string tooltip = "";
		bool computed = false;
		bool finished = false;

		// Takes the text of the first InactiveEmpty button, provided nothing was picked before it,
		// or of the first ActiveEmpty button. Otherwise a run of Fill buttons takes the last one,
		// unless a later non-Fill button follows and is taken instead. For example, Fill, Fill,
		// InactiveEmpty picks the third button.
		foreach (var button in buttons)
		{
			button.RefreshTooltipText();
			if(!finished)
				if(string.IsNullOrEmpty(tooltip) && button.GetStatus() == PerkButtonStatus.InactiveEmpty)
				{
					// not initialized
					tooltip = button.TooltipDescription;
					finished = true;
				}
				else if (button.GetStatus() == PerkButtonStatus.ActiveEmpty)
				{
					// active empty
					tooltip = button.TooltipDescription;
					finished = true;
				}
				else if (button.GetStatus() == PerkButtonStatus.InactiveFill || button.GetStatus() == PerkButtonStatus.ActiveFill)
				{
					// fill
					tooltip = button.TooltipDescription;
					computed = true;
				}
				else if(computed)
				{
					// first bad in line after computed
					tooltip = button.TooltipDescription;
					finished = true;
				}
		}
		// The link is updated only when some description was picked.
		if(!string.IsNullOrEmpty(tooltip))
			this.tooltip.UpdateLink("perkEntry" + perk.GetID(), tooltip);
	}

	public void Reset()
	{
		// Discards the pending change and also writes the applied level back through virtualPerk.
		virtualLevel = curLevel;
		SetVirtualLevel(virtualLevel);
	}

	public virtual void ActualizeLevel()
	{
		curLevel = pe.GetDummmyLevel();
		virtualLevel = virtualPerk.LoadPerkLevel(perk);
	}

	protected void ClickLevel(PerkPerkButtonUI button)
	{
		if(clickMethod != null)
			clickMethod(button);
	}

	protected virtual string GetTooltip()
	{
		string tooltip = perk.GetTooltip(1);
		if (!perk.IsAvailable())
			tooltip += "\n\n<i>Not available</i>";
		return tooltip;
	}

	public virtual void Update()
	{
		foreach (var button in buttons)
			button.Update();

		// The bonus shows the effect of the pending level, so it previews the change before it is
		// applied; an effect of zero clears both labels.
		int effect = pe.GetEffectLevel(virtualLevel);
		if (effect != 0)
		{
			bonus1.text = String.ColorizeSigned(String.Sign(effect), Colorize.Paper);
			bonus2.text = String.ColorizeSigned(String.Sign(effect), Colorize.Paper);
		}
		else
		{
			bonus1.text = "";
			bonus2.text = "";
		}
	}

	/// <summary>
	/// Returns null when the perk has no live level buttons.
	/// </summary>
	public GameObject GetPerkButton()
	{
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

	public virtual void SetVirtualLevel(int virtualLevel)
	{
		this.virtualLevel = virtualLevel;
		virtualPerk.SavePerkLevel(perk, virtualLevel);
	}

	public bool IsLevelChanged()
	{
		return virtualLevel != curLevel;
	}

    public bool IsAnyPerkActiveEmpty()
    {
        foreach (var b in buttons)
            if (b.GetStatus() == PerkButtonStatus.ActiveEmpty)
                return true;
        return false;
    }
}
