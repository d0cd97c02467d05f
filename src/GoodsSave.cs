using System;
using System.Collections.Generic;

/// <summary>
/// The purchase history of a goods.
/// </summary>
[Serializable]
public class GoodsSave
{
	public string uid;
	public List<TradeHistory> tradeHistory = new List<TradeHistory>();

	public GoodsSave(Goods goods)
	{
		uid = goods.GetUID();
		tradeHistory.AddRange(goods.GetTradeHistory());
	}
}
