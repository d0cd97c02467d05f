/*
 * Holds one caravan equipment record: its loaded fields, id lists resolved lazily into effects,
 * dependencies and perks, an icon sprite and a per-record trade history. PostInit clears every
 * cache so the next read resolves against the final pools, and LoadIcons must run before GetIcon
 * returns a sprite. AddGrantedPerks and RemoveGrantedPerks mirror each other, so every add must be
 * matched by a remove with the same levels. Load restores the trade history saved by
 * EquipmentSave, and GetTooltip builds rich text from the title, description, effect lines, perk
 * lines and base price.
 */
using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Caravan equipment, mounted in the equipment slots of its categories. Mounted equipment gives its
/// effects to the caravan and its granted perks to the leader.
/// </summary>
public class Equipment : AirTableItem<Equipment>
{
	public string name;
	public string title;
	public string description;
	public string icon;
	public int price;
	public WareRarity rarity;
	public List<EquipmentCategory> categories = new List<EquipmentCategory>();
	public List<string> effectIds = new List<string>();
	public List<string> dependencyIds = new List<string>();
	public List<string> perkRequirementIds = new List<string>();
	public List<string> perkGrantedIds = new List<string>();
	public List<string> perkGrantedLevel2Ids = new List<string>();

	/// <summary>
	/// Kept per record, not per owned copy; each purchase appends here.
	/// </summary>
	List<TradeHistory> tradeHistory = new List<TradeHistory>();
	List<Effect> effectsCache;
	List<Dependency> dependenciesCache;
	List<Perk> perkRequirementsCache, perkGrantedCache, perkGrantedLevel2Cache;
	/// <summary>
	/// Null until LoadIcons runs.
	/// </summary>
	Sprite sprite;

	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }
	public List<Dependency> dependencies { get { if (dependenciesCache == null) dependenciesCache = Dependency.FindAllByUID(dependencyIds); return dependenciesCache; } }
	public List<Perk> perkRequirements { get { if (perkRequirementsCache == null) perkRequirementsCache = Perk.FindAllByUID(perkRequirementIds); return perkRequirementsCache; } }
	public List<Perk> perkGranted { get { if (perkGrantedCache == null) perkGrantedCache = Perk.FindAllByUID(perkGrantedIds); return perkGrantedCache; } }
	public List<Perk> perkGrantedLevel2 { get { if (perkGrantedLevel2Cache == null) perkGrantedLevel2Cache = Perk.FindAllByUID(perkGrantedLevel2Ids); return perkGrantedLevel2Cache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	/// <summary>
	/// Runs after every table is loaded: references are resolved again against the final pools.
	/// </summary>
	public static void PostInit()
	{
		// Only nulls the caches; the next property read rebuilds each list.
		foreach (Equipment equipment in pool.Values)
		{
			equipment.effectsCache = null;
			equipment.dependenciesCache = null;
			// Chained assignment clears all three perk caches at once.
			equipment.perkRequirementsCache = equipment.perkGrantedCache = equipment.perkGrantedLevel2Cache = null;
		}
	}

	public static void LoadIcons()
	{
		// Every record in the pool gets its sprite from the "Equipment/Icons/" folder by its icon
		// name.
		foreach (Equipment equipment in pool.Values) equipment.sprite = Game.LoadSprite("Equipment/Icons/", equipment.icon);
	}

	public Sprite GetIcon() => sprite;

	/// <summary>
	/// True when any category is also in filter; an empty categories list never matches.
	/// </summary>
	public bool HasMatchingCategory(List<EquipmentCategory> filter)
	{
		foreach (EquipmentCategory category in categories) if (filter.Contains(category)) return true;
		return false;
	}

	// Granted perks count on the leader as effect levels: 1 each, 2 for the level-2 list
	public void AddGrantedPerks()
	{
		// Level-2 perks go in with level 2, so RemoveGrantedPerks must subtract 2 for the same
		// list.
		foreach (Perk perk in perkGranted) Game.game.leader.perks.AddEffect(perk, 1, true);
		foreach (Perk perk in perkGrantedLevel2) Game.game.leader.perks.AddEffect(perk, 2, true);
	}

	public void RemoveGrantedPerks()
	{
		// Subtracts exactly the levels AddGrantedPerks added, list by list.
		foreach (Perk perk in perkGranted) Game.game.leader.perks.SubEffect(perk, 1);
		foreach (Perk perk in perkGrantedLevel2) Game.game.leader.perks.SubEffect(perk, 2);
	}

	/// <summary>
	/// Both price methods start from the same base price field.
	/// </summary>
	public int GetPrice(PriceMode mode = PriceMode.Base) => TradePrice(price, mode);

	public int GetMarketPrice(MarketBlock marketBlock) => TradeMarketPrice(price, marketBlock);

	public void AddTradeHistory(int price, int qty)
	{
		// Each entry records the price, the quantity and the current day stamp.
		tradeHistory.Add(new TradeHistory(price, qty, Game.game.calendar.GetDayStamp()));
	}

	public List<TradeHistory> GetTradeHistory() => tradeHistory;
	public void ClearTradeHistory() => tradeHistory.Clear();

	public static void Load(EquipmentSave save)
	{
		Equipment equipment = FindByUID(save.uid);
		// An unknown uid is skipped; otherwise the saved list is copied into a new list.
		if (equipment) equipment.tradeHistory = new List<TradeHistory>(save.tradeHistory);
	}

	public string GetTooltip(bool showPrice = true, bool showRequirements = true)
	{
		// The title is bold, then each effect line uses Effect.Format.
		string s = "<b>" + GetTitle() + "</b>";
		if (!string.IsNullOrEmpty(description)) s += "\n" + description;
		foreach (Effect effect in effects) s += "\n" + effect.Format();
		if (showRequirements)
		{
			foreach (Perk perk in perkRequirements) s += "\nRequires " + perk.GetName();
			foreach (Perk perk in perkGranted) s += "\nGrants " + perk.GetName();
			// Level-2 grants are marked with " II" after the perk name.
			foreach (Perk perk in perkGrantedLevel2) s += "\nGrants " + perk.GetName() + " II";
		}
		// Two line breaks set the price apart from the lines above it.
		if (showPrice) s += "\n\nBase price: " + price;
		return s;
	}
}
