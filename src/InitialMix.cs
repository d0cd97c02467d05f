using System.Collections.Generic;

/// <summary>
/// The starting bonuses of several creation initials added together: stats, crew, money, camp
/// values, perks and reputations merged per perk and faction, and the gear, equipment and
/// containers of each.
/// </summary>
public class InitialMix
{
	public int authority, insight, renown, resourcefulness;
	public int beasts, fighters, mounts, outriders, scouts, slaves, workers;
	public int money;
	public int morale, nutrition, obedience, supply, vigor;
	// Unknown leaves the caravan's beast type as it is; the last initial that carries one sets it.
	public BeastType beastType;

	public List<PerkLevel> leaderperks = new List<PerkLevel>();
	public List<FactionReputation> factions = new List<FactionReputation>();
	public List<Gear> gears = new List<Gear>();
	public List<Equipment> equipments = new List<Equipment>();
	public List<Container> containers = new List<Container>();

	public InitialMix(List<Initial> initials)
	{
		foreach (Initial initial in initials) Add(initial);
	}

	public InitialMix(Initial initial)
	{
		if (initial) Add(initial);
	}

	// The mix of the leader's current race, background, calling and ambition, without the Base.
	public static InitialMix GetMixByLeader()
	{
		return new InitialMix(Initial.GetList(false));
	}

	void Add(Initial initial)
	{
		authority += initial.authority;
		insight += initial.insight;
		renown += initial.renown;
		resourcefulness += initial.resourcefulness;
		beasts += initial.beasts;
		fighters += initial.fighters;
		mounts += initial.mounts;
		outriders += initial.outriders;
		scouts += initial.scouts;
		slaves += initial.slaves;
		workers += initial.workers;
		money += initial.money;
		morale += initial.morale;
		nutrition += initial.nutrition;
		obedience += initial.obedience;
		supply += initial.supply;
		vigor += initial.vigor;
		if (initial.beastType != BeastType.Unknown) beastType = initial.beastType;
		foreach (PerkLevel perkLevel in initial.leaderperks) PerkLevel.Add(ref leaderperks, perkLevel.perk, perkLevel.level);
		foreach (FactionReputation fr in initial.factions) FactionReputation.AddReputation(ref factions, fr.faction, fr.reputation);
		gears.AddRange(initial.gears);
		equipments.AddRange(initial.equipments);
		containers.AddRange(initial.containers);
	}
}
