using System;
using System.Collections.Generic;

/// <summary>
/// A settlement's market: its products, the last prices seen and the days it was generated and
/// its prices last known.
/// </summary>
[Serializable]
public class SettlementMarket
{
	public string node;
	public List<MarketProductSave> products = new List<MarketProductSave>();
	public List<LastMarket> lastMarketList = new List<LastMarket>();
	public int marketGenerateDay;
	public int lastKnownMarketPriceDay;

	public SettlementMarket(Node node)
	{
		this.node = node.GetUID();
		foreach (MarketProduct product in node.GetMarketProducts()) products.Add(new MarketProductSave(product));
		if (node.GetLastMarketList() != null) lastMarketList.AddRange(node.GetLastMarketList());
		marketGenerateDay = node.GetMarketGenerateDay();
		lastKnownMarketPriceDay = node.GetLastKnownMarketPriceDay();
	}
}
