using UnityEngine;

// Market trade history fro the last day
[System.Serializable]
public class MarketHistory
{
	public MarketCategory category; // Category of product
	public int daystamp; // When traded
	public string uid; // Goods on equipment UID
	public int buyPrice; // Buy price
	public int sellPrice; // Sell price
	/// <summary>
	/// The sign gives the direction: negative means bought and positive means sold.
	/// </summary>
	public int qty; // Qty bought (negative) or sold (positive). There was no cases when both was traded, so we use single value for comfort

	// New goods
	public MarketHistory(Goods goods, int daystamp, int buyPrice, int sellPrice, int qty)
	{
		this.uid = goods.GetID();
		this.daystamp = daystamp;
		this.category = MarketCategory.Cargo;
		this.buyPrice = buyPrice;
		this.sellPrice = sellPrice;
		this.qty = qty;
	}

	// New equipment
	public MarketHistory(Equipment equipment, int daystamp, int buyPrice, int sellPrice, int qty)
	{
		this.uid = equipment.GetID();
		this.daystamp = daystamp;
		this.category = MarketCategory.Equipment;
		this.buyPrice = buyPrice;
		this.sellPrice = sellPrice;
		this.qty = qty;
	}
}
