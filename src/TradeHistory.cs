using System;

/// <summary>
/// One purchase of goods or equipment: the unit price paid, the quantity and the day. Cargo worth
/// is averaged over the newest records.
/// </summary>
[Serializable]
public class TradeHistory
{
	public int price;
	public int qty;
	public int daystamp;

	public TradeHistory(int price, int qty, int daystamp)
	{
		this.price = price;
		this.qty = qty;
		this.daystamp = daystamp;
	}
}
