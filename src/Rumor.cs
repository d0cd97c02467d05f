using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A rumour sold in a settlement's mansio and kept in the book once bought. Its rarity decides how
/// often it is offered and its price.
/// </summary>
public class Rumor : AirTableItem<Rumor>
{
	public string name;
	public string title;
	public string shortDescription;
	public string description;
	public Rarity rarity = Rarity.Common;
	public string dependencyId;
	public List<string> nodeIds = new List<string>();   // settlements that offer it; empty means any

	int daystamp;
	bool read;
	bool archived;
	Dependency dependencyCache;

	Dependency dependency { get { if (dependencyCache == null) dependencyCache = Dependency.FindByUID(dependencyId); return dependencyCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public string GetDescription() => description;
	public string GetShortDescription() => string.IsNullOrEmpty(shortDescription) ? description : shortDescription;

	public override bool IsAvailable() => IsAvailable(null);

	/// <summary>
	/// A rumour already held is not offered again; a node that the rumour is not tied to refuses it.
	/// </summary>
	public bool IsAvailable(Node node)
	{
		if (Game.game.caravan.rumorHolder.HasRumor(this)) return false;
		if (dependency && !dependency.IsMet(null, null)) return false;
		if (node && nodeIds.Count > 0 && !nodeIds.Contains(node.GetUID())) return false;
		return true;
	}

	public int GetPrice()
	{
		float factor = RumorTweak.CommonPriceFactor;
		switch (rarity)
		{
			case Rarity.Rare: factor = RumorTweak.RarePriceFactor; break;
			case Rarity.VeryRare: factor = RumorTweak.VeryRarePriceFactor; break;
			case Rarity.Fixed: factor = RumorTweak.FixedPriceFactor; break;
		}
		return Mathf.RoundToInt(RumorTweak.BasePrice * factor);
	}

	/// <summary>
	/// A rumour from an event comes free; one bought in the mansio is paid for.
	/// </summary>
	public void Buy(bool fromEvent)
	{
		if (!fromEvent) Game.game.caravan.AddMoney(-GetPrice());
		daystamp = Game.game.calendar.GetDayStamp();
		read = false;
		archived = false;
	}

	public void Initialize()
	{
		daystamp = 0;
		read = false;
		archived = false;
	}

	public void Load(RumorSave save)
	{
		daystamp = save.daystamp;
		read = save.read;
		archived = save.archived;
	}

	public int GetSortingDaystamp() => daystamp;
	public bool IsRead() => read;
	public void MarkAsRead() => read = true;
	public bool IsArchived() => archived;
	public void ToggleArchive() => archived = !archived;

	public bool Search(string search)
	{
		string s = search.ToLower().Trim();
		return GetTitle().ToLower().Contains(s) || (description != null && description.ToLower().Contains(s));
	}
}
