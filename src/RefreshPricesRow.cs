/*
 * Shows one faction's market-price refresh option as a row with name, day count, icon and
 * reputation cost, and handles its refresh button. Each setter stores a value and redraws.
 * SetReputation derives the cost from the faction tier and the level, so SetFaction and SetLevel
 * must come first. SetNode must run before a click, which regenerates the node's products as of
 * that many days back, charges the cost as lost reputation, and closes the box.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RefreshPricesRow
{
	ButtonUI buttonRefresh;
	ChartUI chartui;
	GameObject instanceGO;
	GameObject holder;
	Tooltip tooltip;
	TextMeshProUGUI name;
	Image icon;
	Faction faction;
	TextMeshProUGUI level;
	Node node;
	int levelValue;
	int days;

	/// <summary>
	/// Stays 0 until SetReputation runs.
	/// </summary>
	int cost;

	RefreshPricesBox refreshPricesBox;
	public RefreshPricesRow(ChartUI chartui, RefreshPricesBox refreshPricesBox, GameObject instanceGO, GameObject holder, Tooltip tooltip, Faction faction, int row)
	{
		this.chartui = chartui;
		this.instanceGO = instanceGO;
		this.refreshPricesBox = refreshPricesBox;
		this.holder = holder;
		this.tooltip = tooltip;
		this.faction = faction;
		name = holder.transform.Find("Name").GetComponent<TextMeshProUGUI>();
		level = holder.transform.Find("Value").GetComponent<TextMeshProUGUI>();
		icon = holder.transform.Find("Icon").GetComponent<Image>();
		buttonRefresh = holder.transform.Find("ButtonRefresh").GetComponent<ButtonUI>();
		buttonRefresh.SetClickMethod(ClickRefresh);
		buttonRefresh.InitializeTooltip("refreshpricebox");
		buttonRefresh.UpdateTooltip(Tooltip.GetDescription("RefreshPriceButton"));
		buttonRefresh.UpdateInactiveTooltip(Tooltip.GetDescription("RefreshPriceButtonDisabled"));
		Update();
	}

	void ClickRefresh()
	{
		// For example, with a day count of 40 and days set to 10, locationDay is 30. The refresh
		// happens only if the last known price day is before 30.
		int locationDay = Game.game.calendar.GetDayCount(0, 0) - days;

		if(node.GetLastKnownMarketPriceDay() < locationDay)
		{
			node.GenerateOrRefreshProducts(false, locationDay);
			faction.AddReputation(-cost);
			Update();
			Game.game.caravan.chartUI.CloseRefreshPricesBox();
		}
		else
		{
			Debug.LogWarning("something is not right with ClickRefresh scenario");
		}
	}

	public void Update()
	{
		// Uses Unity object truthiness, so a null or destroyed faction shows "?" and no icon.
		name.text = faction ? faction.GetName() + " " + days.ToString() + " days" : "?";
		icon.sprite = faction ? faction.GetIcon() : null;
		level.text = "<sprite=\"icon_collector\" index=24>" + cost.ToString();
	}

	public void SetFaction(Faction faction)
	{
		this.faction = faction;
		Update();
	}

	public void SetNode(Node node)
	{
		this.node = node;
		Update();
	}

	public void SetDays(int days)
	{
		this.days = days;
		Update();
	}

	public void SetLevel(int levelValue)
	{
		this.levelValue = levelValue;
		Update();
	}

	public void SetReputation()
	{
		// Tier 2 together with level 1 costs 2; any other combination costs 5. Faction must be set
		// before this call.
		cost =  faction.GetMarketInfoTier() == 2 && levelValue == 1 ? 2 : 5;
		Update();
	}

	public void Destroy()
	{
		// The reference is cleared so that later Destroy calls do nothing.
		if (instanceGO)
		{
			GameObject.Destroy(instanceGO);
			instanceGO = null;
		}
	}
}
