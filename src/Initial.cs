using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// One choice of the leader's creation (a race, background, calling or ambition, named after its
/// enum value) or the Base set-up, with the starting bonuses it brings. The bonuses of the chosen
/// initials are mixed by InitialMix.
/// </summary>
public class Initial : AirTableItem<Initial>
{
	public string name;
	public string title;
	public string description;
	public InitialType type;
	public int order;
	public bool hidden;
	public DLCVersion dlc = DLCVersion.Vanilla;
	public List<RaceType> races = new List<RaceType>();    // races that may choose it; empty: all

	public int authority, insight, renown, resourcefulness;
	public int beasts, fighters, mounts, outriders, scouts, slaves, workers;
	public int money;
	public int morale, nutrition, obedience, supply, vigor;
	public BeastType beastType;    // the kind of beasts and mounts it starts the caravan with; Unknown: none
	// Perks and reputations as two lists of the same length each
	public List<string> leaderPerkIds = new List<string>();
	public List<int> leaderPerkLevels = new List<int>();
	public List<string> factionIds = new List<string>();
	public List<int> factionReputations = new List<int>();
	public List<string> gearIds = new List<string>();
	public List<string> equipmentIds = new List<string>();
	public List<string> containerIds = new List<string>();

	public List<PerkLevel> leaderperks = new List<PerkLevel>();
	public List<FactionReputation> factions = new List<FactionReputation>();
	public List<Gear> gears = new List<Gear>();
	public List<Equipment> equipments = new List<Equipment>();
	public List<Container> containers = new List<Container>();

	// Perks, factions, gear, equipment and containers are loaded before initials
	public override void RunAfterSync(string jsonData)
	{
		leaderperks = new List<PerkLevel>();
		for (int i = 0; i < leaderPerkIds.Count && i < leaderPerkLevels.Count; i++)
			PerkLevel.Add(ref leaderperks, Perk.FindByUID(leaderPerkIds[i]), leaderPerkLevels[i]);
		factions = new List<FactionReputation>();
		for (int i = 0; i < factionIds.Count && i < factionReputations.Count; i++)
			FactionReputation.AddReputation(ref factions, Faction.FindByUID(factionIds[i]), factionReputations[i]);
		gears = Gear.FindAllByUID(gearIds);
		equipments = Equipment.FindAllByUID(equipmentIds);
		containers = Container.FindAllByUID(containerIds);
	}

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public string GetDescription() => description;
	public int GetOrder() => order;

	public override bool IsAvailable() => Game.HasDLC(dlc);
	public bool IsAvailableForRace() => type == InitialType.Race || races.Count == 0 || races.Contains(Game.game.leader.GetRaceType());
	public bool IsSelectable() => IsAvailable() && IsAvailableForRace();
	public bool IsVisible() => !hidden;

	public static Initial FindByNameAndType(string name, InitialType type)
	{
		foreach (Initial initial in pool.Values) if (initial.type == type && initial.name == name) return initial;
		return null;
	}

	/// <summary>
	/// The initials of the given type that can or cannot be selected now.
	/// </summary>
	public static List<Initial> ListType(InitialType type, bool selectable)
	{
		List<Initial> list = new List<Initial>();
		foreach (Initial initial in pool.Values) if (initial.type == type && initial.IsSelectable() == selectable) list.Add(initial);
		return list;
	}

	/// <summary>
	/// The leader's current choices (race, background, calling, ambition), after the Base set-up
	/// when withBase is set.
	/// </summary>
	public static List<Initial> GetList(bool withBase)
	{
		List<Initial> list = new List<Initial>();
		if (withBase) list.AddRange(ListType(InitialType.Base, true));
		Leader leader = Game.game.leader;
		foreach (Initial initial in new[] {
			FindByNameAndType(leader.GetRaceType().ToString(), InitialType.Race),
			FindByNameAndType(leader.GetBackgroundType().ToString(), InitialType.Background),
			FindByNameAndType(leader.GetCallingType().ToString(), InitialType.Goal),
			FindByNameAndType(leader.GetAmbitionType().ToString(), InitialType.Ambition) })
			if (initial) list.Add(initial);
		return list;
	}
}
