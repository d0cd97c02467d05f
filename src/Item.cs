using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A small carried item (medkits, lures, trinkets) kept in the caravan's item holder.
/// </summary>
public class Item : AirTableItem<Item>
{
	public string name;
	public string title;
	public string description;
	public int iconIndex;
	public int price;
	public WareRarity rarity;
	public bool medkit;
	public MinMax lureEquivalent = new MinMax(0, 0);

	static Item medkitItem;

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	/// <summary>
	/// Runs after every table is loaded: finds the medkit item.
	/// </summary>
	public static void PostInit()
	{
		medkitItem = null;
		foreach (Item item in pool.Values) if (item.medkit) { medkitItem = item; break; }
	}

	public static Item GetMedkit()
	{
		if (!medkitItem || FindByUID(medkitItem.ID) != medkitItem) PostInit();
		return medkitItem;
	}

	public static int GetMedkits() => Game.game.caravan.itemHolder.GetCount(GetMedkit());

	public int GetPrice(PriceMode mode = PriceMode.Base) => TradePrice(price, mode);

	public int GetMarketPrice(MarketBlock marketBlock) => TradeMarketPrice(price, marketBlock);

	public string GetTooltip()
	{
		string s = "<b>" + GetTitle() + "</b>";
		if (!string.IsNullOrEmpty(description)) s += "\n" + description;
		return s + "\n\nBase price: " + price;
	}
}
