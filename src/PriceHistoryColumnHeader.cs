using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The header of one price history column: the settlement's name and the age of its known prices.
/// Its arrows pick another settlement for column 0, or for any column of a custom collection; its
/// refresh button opens the factions that can tell fresher prices.
/// </summary>
public class PriceHistoryColumnHeader
{
	PriceHistoryBox priceHistoryBox;
	GameObject holder;
	Tooltip tooltip;
	int column;
	Node node;
	Vector3 origpos;
	TextMeshProUGUI name;
	TextMeshProUGUI days;
	ButtonUI buttonPrev;
	ButtonUI buttonNext;
	ButtonUI buttonRefresh;
	string tooltiplink;

	/// <summary>
	/// Headers are numbered from 1; header 1 is column 0.
	/// </summary>
	public PriceHistoryColumnHeader(PriceHistoryBox priceHistoryBox, GameObject instance, GameObject holder, Tooltip tooltip, int idx)
	{
		this.priceHistoryBox = priceHistoryBox;
		this.holder = holder;
		this.tooltip = tooltip;
		column = idx - 1;
		origpos = holder.transform.localPosition;

		name = holder.transform.Find("Name").GetComponent<TextMeshProUGUI>();
		days = holder.transform.Find("Days").GetComponent<TextMeshProUGUI>();
		tooltiplink = "pricehistory_column" + idx;
		tooltip.AddLink("pricehistory", tooltiplink, "", instance, name.gameObject, true);

		buttonPrev = holder.transform.Find("ButtonPrev").GetComponent<ButtonUI>();
		buttonPrev.SetClickMethod(ClickPrev);
		buttonNext = holder.transform.Find("ButtonNext").GetComponent<ButtonUI>();
		buttonNext.SetClickMethod(ClickNext);
		buttonRefresh = holder.transform.Find("ButtonRefresh").GetComponent<ButtonUI>();
		buttonRefresh.SetClickMethod(ClickRefresh);
		buttonRefresh.InitializeTooltip("pricehistory", true);
		buttonRefresh.UpdateTooltip(Tooltip.GetDescription("RefreshPriceButton"));
	}

	public void AdjustPosition(float adjust)
	{
		holder.transform.localPosition = origpos + new Vector3(adjust, 0, 0);
	}

	public void SetSettlement(Node node)
	{
		this.node = node;
	}

	bool IsChangeable()
	{
		return priceHistoryBox.IsCollectionMode() || column == 0;
	}

	/// <summary>
	/// Steps through the available settlements, wrapping around at both ends.
	/// </summary>
	void Step(int step)
	{
		if (!priceHistoryBox.IsTop() || !IsChangeable())
			return;
		List<Node> settlements = priceHistoryBox.GetAvailableSettlements();
		if (settlements.Count == 0)
			return;
		int idx = node ? settlements.IndexOf(node) : -1;
		idx = (idx + step + settlements.Count) % settlements.Count;
		Game.game.sound.ClickSfx();
		if (priceHistoryBox.IsCollectionMode())
			priceHistoryBox.SetCustomSettlement(settlements[idx], column);
		else
			priceHistoryBox.SetFirstRowSettlement(settlements[idx]);
		Game.game.caravan.InvalidateUI();
	}

	void ClickPrev()
	{
		Step(-1);
	}

	void ClickNext()
	{
		Step(1);
	}

	void ClickRefresh()
	{
		if (!priceHistoryBox.IsTop() || !node)
			return;
		Game.game.sound.ClickSfx();
		Game.game.caravan.chartUI.OpenRefreshPricesBox(node);
	}

	public void Update()
	{
		buttonPrev.Visible(IsChangeable());
		buttonNext.Visible(IsChangeable());
		if (!node)
		{
			name.text = "";
			days.text = "";
			buttonRefresh.Visible(false);
			tooltip.UpdateLink(tooltiplink, "");
			return;
		}
		name.text = node.GetName();
		int age = Game.game.calendar.GetDayCount() - node.GetLastKnownMarketPriceDay();
		days.text = age <= 0 ? "Today" : age + " " + String.S("day", age, "s") + " ago";
		buttonRefresh.Visible(node.GetMarketPriceFactionList().Count > 0);
		tooltip.UpdateLink(tooltiplink, node.GetName() + "\nDistance: " + Game.game.caravan.curNode.GetMovementDistanceFrom(node));
	}
}
