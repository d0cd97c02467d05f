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

	/// <summary>
	/// Local is the current market's price; a market that does not trade the item gives the base
	/// price.
	/// </summary>
	public int GetPrice(PriceMode mode = PriceMode.Base)
	{
		if (mode == PriceMode.Local && Game.game.caravan.curNode)
		{
			int local = Game.game.caravan.curNode.GetProductPrice(GetID());
			if (local > 0) return local;
		}
		return price;
	}

	public int GetMarketPrice(MarketBlock marketBlock)
	{
		return Mathf.RoundToInt(GetPrice(PriceMode.Local) * Mathf.Abs(marketBlock.qty) * marketBlock.priceRate / 100f);
	}

	public string GetTooltip()
	{
		string s = "<b>" + GetTitle() + "</b>";
		if (!string.IsNullOrEmpty(description)) s += "\n" + description;
		return s + "\n\nBase price: " + price;
	}
}
