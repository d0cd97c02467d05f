using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A trade ware carried in cargo slots. A goods with a collection is a "random" goods that stands
/// for one of its collection's members and is never put into cargo itself.
/// </summary>
public class Goods : AirTableItem<Goods>
{
	public const int CargoPerSlot = 10;     // cargo capacity taken by one cargo slot
	public const int StackOfSupply = 10;    // supply points held by one unit of the supply goods

	public string name;
	public string title;
	public string description;
	public string icon;
	public GoodsCategory category;
	public int price;
	public int qtyPerSlot = 1;
	public int profitFactor;
	public WareRarity rarity;
	public bool contraband;
	public MinMax supplyEquivalent = new MinMax(0, 0);
	public List<string> goodsCollectionIds = new List<string>();
	// Source level of the goods per settlement node, as two lists of the same length
	public List<string> sourceNodeIds = new List<string>();
	public List<SourceLevelCategory> sourceLevels = new List<SourceLevelCategory>();
	// Interest of factions in the goods, as two lists of the same length
	public List<string> interestFactionIds = new List<string>();
	public List<int> interests = new List<int>();

	List<TradeHistory> tradeHistory = new List<TradeHistory>();
	List<Goods> goodsCollectionCache;
	Sprite sprite;

	public List<Goods> goodsCollection { get { if (goodsCollectionCache == null) goodsCollectionCache = FindAllByUID(goodsCollectionIds); return goodsCollectionCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	public static Goods GetSupply()
	{
		foreach (Goods goods in pool.Values) if (goods.IsSupply()) return goods;
		return null;
	}

	public bool IsSupply() => category == GoodsCategory.Supply;
	public bool IsRandom() => goodsCollectionIds.Count > 0;
	public bool IsContraband() => contraband;
	public int GetStackSize() => qtyPerSlot;
	public WareRarity GetWareRarity() => rarity;
	public int GetProfitFactor() => profitFactor;
	public int GetStackWorth() => price * GetStackSize();

	/// <summary>
	/// The stack worth against the most valuable stack of the pool, raised to rate: a value from 0
	/// to 1 that grows with the worth, flattened by a small rate.
	/// </summary>
	public float GetStackWorthFactor(float rate)
	{
		int maxWorth = 0;
		foreach (Goods goods in pool.Values) if (!goods.IsRandom()) maxWorth = Mathf.Max(maxWorth, goods.GetStackWorth());
		if (maxWorth <= 0) return 0f;
		return Mathf.Pow((float)GetStackWorth() / maxWorth, rate);
	}

	public GoodsCatGroup GetCategoryGroup()
	{
		switch (category)
		{
			case GoodsCategory.Food:
			case GoodsCategory.Drinks:
			case GoodsCategory.OtherFoodLike:
			case GoodsCategory.Supply: return GoodsCatGroup.Foods;
			case GoodsCategory.RawMaterials:
			case GoodsCategory.Crystals: return GoodsCatGroup.Raw;
			case GoodsCategory.Metal:
			case GoodsCategory.UltraRareMetal: return GoodsCatGroup.Metals;
			case GoodsCategory.CraftedGoods:
			case GoodsCategory.RareCrafted: return GoodsCatGroup.Crafted;
		}
		return GoodsCatGroup.Unknown;
	}

	/// <summary>
	/// The node defaults to the caravan's current node. A node the goods lists no level for gives
	/// None: the goods is not made or wanted there.
	/// </summary>
	public SourceLevelCategory GetSourceLevelCategory(Node node = null)
	{
		if (!node) node = Game.game.caravan.curNode;
		if (!node) return SourceLevelCategory.None;
		int idx = sourceNodeIds.IndexOf(node.GetUID());
		return idx >= 0 && idx < sourceLevels.Count ? sourceLevels[idx] : SourceLevelCategory.None;
	}

	public int GetFactionInterests(Faction faction)
	{
		if (!faction) return 0;
		int idx = interestFactionIds.IndexOf(faction.GetUID());
		return idx >= 0 && idx < interests.Count ? interests[idx] : 0;
	}

	/// <summary>
	/// Base is the record's price. Local is the market price at the node (the current node by
	/// default); a market that does not trade the goods gives the base price.
	/// </summary>
	public int GetPrice(PriceMode mode = PriceMode.Base, Node node = null)
	{
		if (mode == PriceMode.Local)
		{
			if (!node) node = Game.game.caravan.curNode;
			int local = node ? node.GetProductPrice(GetID()) : 0;
			if (local > 0) return local;
		}
		return price;
	}

	/// <summary>
	/// Total for the block's quantity at priceRate percent of the local price.
	/// </summary>
	public int GetMarketPrice(MarketBlock marketBlock)
	{
		return Mathf.RoundToInt(GetPrice(PriceMode.Local) * Mathf.Abs(marketBlock.qty) * marketBlock.priceRate / 100f);
	}

	/// <summary>
	/// Picks count goods of the collection (or the goods itself when it is not random). Unless
	/// anyGoods is set, only goods the caravan carries qualify. Supply goods qualify only with
	/// includeSupply; with distinct no goods is picked twice.
	/// </summary>
	public List<GoodsQty> GetRandom(bool anyGoods, bool includeStash, bool includeExtra, int count, bool includeSupply, bool distinct)
	{
		List<Goods> candidates = new List<Goods>();
		foreach (Goods goods in IsRandom() ? goodsCollection : new List<Goods> { this })
		{
			if (goods.IsRandom()) continue;
			if (!includeSupply && goods.IsSupply()) continue;
			if (!anyGoods && Game.game.caravan.cargo.CountGoodsQty(goods, includeStash, includeExtra) <= 0) continue;
			candidates.Add(goods);
		}
		List<GoodsQty> result = new List<GoodsQty>();
		for (int i = 0; i < count && candidates.Count > 0; i++)
		{
			int idx = Game.GetRandom(0, candidates.Count);
			GoodsQty.Add(ref result, candidates[idx], 1);
			if (distinct) candidates.RemoveAt(idx);
		}
		return result;
	}

	public void AddTradeHistory(int price, int qty)
	{
		tradeHistory.Add(new TradeHistory(price, qty, Game.game.calendar.GetDayStamp()));
	}

	public List<TradeHistory> GetTradeHistory() => tradeHistory;
	public void ClearTradeHistory() => tradeHistory.Clear();

	public static void Load(GoodsSave save)
	{
		Goods goods = FindByUID(save.uid);
		if (goods) goods.tradeHistory = new List<TradeHistory>(save.tradeHistory);
	}

	/// <summary>
	/// Counts goods that no market can source: no source node, a source node that does not exist,
	/// or a level list that does not match the nodes.
	/// </summary>
	public static int CheckMarket()
	{
		int errors = 0;
		foreach (Goods goods in pool.Values)
		{
			if (goods.IsRandom()) continue;
			if (goods.sourceNodeIds.Count == 0 || goods.sourceNodeIds.Count != goods.sourceLevels.Count)
			{
				Debug.LogWarning("Market source missing for " + goods.GetName());
				errors++;
			}
			foreach (string uid in goods.sourceNodeIds)
				if (!Node.FindByUID(uid))
				{
					Debug.LogWarning("Market source node " + uid + " not found for " + goods.GetName());
					errors++;
				}
		}
		return errors;
	}

	/// <summary>
	/// Runs after every table is loaded: resolves the collections against the final pool.
	/// </summary>
	public static void PostInit()
	{
		foreach (Goods goods in pool.Values) goods.goodsCollectionCache = null;
	}

	public static void LoadIcons()
	{
		foreach (Goods goods in pool.Values) goods.sprite = Game.LoadSprite("Goods/Icons/", goods.icon);
	}

	public Sprite GetIcon() => sprite;

	public string GetTooltip(bool showPrice = true)
	{
		string s = "<b>" + GetTitle() + "</b>";
		if (!string.IsNullOrEmpty(description)) s += "\n" + description;
		if (showPrice) s += "\n\nBase price: " + price + "  Stack: " + GetStackSize();
		if (contraband) s += "\nContraband";
		return s;
	}
}
