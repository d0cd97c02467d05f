using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A kind of hired or owned crew (fighters, workers, mounts...), keyed by its caravan property and
/// beast type. The caravan holds counts in that property; these are the per-head base values.
/// </summary>
public class Crew : AirTableItem<Crew>
{
	public string name;
	public string title;
	public string icon;
	public Prop prop;
	public BeastType beastType;
	public int price;
	public int upkeep;
	public int cargo;
	public int movementBase;
	public int marchBase;
	public int consumption;
	public int combatStrength;
	public int defense;
	public float workforce;
	public float workforceNeed;
	public MinMax supplyEquivalent = new MinMax(0, 0);

	Sprite sprite;
	Sprite spriteGray;
	Property propertyCache;

	public Property property { get { if (propertyCache == null) propertyCache = Property.FindByProp(prop); return propertyCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	/// <summary>
	/// A beast type without its own entry falls back to the entry of BeastType.Unknown.
	/// </summary>
	public static Crew FindByProperty(Prop prop, BeastType beastType = BeastType.Unknown)
	{
		Crew fallback = null;
		foreach (Crew crew in pool.Values)
		{
			if (crew.prop != prop) continue;
			if (crew.beastType == beastType) return crew;
			if (crew.beastType == BeastType.Unknown) fallback = crew;
		}
		return fallback;
	}

	public static void LoadIcons()
	{
		foreach (Crew crew in pool.Values)
		{
			crew.sprite = Game.LoadSprite("Crew/Icons/", crew.icon);
			crew.spriteGray = Game.LoadSprite("Crew/Icons/", crew.icon + "-gray");
		}
	}

	public Sprite GetIcon() => sprite;
	public Sprite GetIconGray() => spriteGray;

	// Current values per head, after the caravan's modifiers
	public int GetCombatStrength() => Game.game.caravan.GetProperty(Property.ToCombatStrength(prop));
	public int GetDefense() => Game.game.caravan.GetProperty(Property.ToDefense(prop));

	/// <summary>
	/// Same weighting as CrewCombatUnit.GetDefenseAgainstTake: defense double, strength half, at
	/// least 4.
	/// </summary>
	public int GetDefenseAgainstTake() => Mathf.Max(Mathf.RoundToInt(GetDefense() * 2 + GetCombatStrength() / 2f), 4);

	/// <summary>
	/// Local is the current market's price for one head; Base and a market without this crew give
	/// the record's price.
	/// </summary>
	public int GetPrice(PriceMode mode)
	{
		if (mode == PriceMode.Local && Game.game.caravan.curNode)
		{
			int local = Game.game.caravan.curNode.GetProductPrice(prop);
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
}
