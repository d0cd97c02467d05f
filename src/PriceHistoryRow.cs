using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One goods row of the price history: the goods and its last known price at the settlement of
/// each column ("Col1", "Col2", ... children, as many as the row has).
/// </summary>
public class PriceHistoryRow
{
	PriceHistoryBox priceHistoryBox;
	GameObject instanceGO;
	Tooltip tooltip;
	Goods goods;
	string tooltiplink;
	public List<PriceHistoryColumn> priceHistoryColumns = new List<PriceHistoryColumn>();

	public PriceHistoryRow(ChartUI chartui, PriceHistoryBox priceHistoryBox, GameObject instanceGO, GameObject holder, Tooltip tooltip, Goods goods, int idx)
	{
		this.priceHistoryBox = priceHistoryBox;
		this.instanceGO = instanceGO;
		this.tooltip = tooltip;
		this.goods = goods;

		Image icon = holder.transform.Find("Icon").GetComponent<Image>();
		Game.UpdateSprite(icon, goods.GetIcon());
		holder.transform.Find("Name").GetComponent<TextMeshProUGUI>().text = goods.GetName();
		// Rows are rebuilt on every filter change, so the row index keeps the link ids unique.
		tooltiplink = "pricehistory_goods" + idx;
		tooltip.AddLink("pricehistory", tooltiplink, goods.GetTooltip(false), instanceGO, icon.gameObject);

		for (int i = 1; holder.transform.Find("Col" + i); i++)
			priceHistoryColumns.Add(new PriceHistoryColumn(holder.transform.Find("Col" + i).gameObject));

		Update();
	}

	/// <summary>
	/// The last known market price at the node, per stack when the box shows stack prices; -1
	/// when the node or its price is unknown.
	/// </summary>
	int GetPrice(Node node)
	{
		if (!node)
			return -1;
		LastMarket lastMarket = node.FindLastMarket(goods.GetID());
		if (lastMarket == null)
			return -1;
		return priceHistoryBox.IsStackPrice() ? lastMarket.buyPrice * goods.GetStackSize() : lastMarket.buyPrice;
	}

	public void Update()
	{
		int basePrice = GetPrice(priceHistoryBox.GetSettlementForColumn(0));
		for (int i = 0; i < priceHistoryColumns.Count; i++)
			priceHistoryColumns[i].Update(GetPrice(priceHistoryBox.GetSettlementForColumn(i)), i == 0 ? -1 : basePrice, priceHistoryBox.IsDifferencePrices());
	}

	public void Destroy()
	{
		tooltip.RemoveLink(tooltiplink);
		if (instanceGO)
		{
			GameObject.Destroy(instanceGO);
			instanceGO = null;
		}
	}
}
