using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A mercenary task template: the kind of job, the factions that give it, its levels, where its
/// targets lie, whom it is against and how strong the opposition grows with the level.
/// </summary>
public class MercenaryTask : AirTableItem<MercenaryTask>
{
	public string name;
	public string title;
	public MercenaryTaskType type;
	public List<string> factionIds = new List<string>();             // empty: any faction
	public List<int> levels = new List<int>();
	public string dependencyId;
	public bool noInterimTargets;
	public bool needsDestination;
	public List<string> targetRegionIds = new List<string>();
	public List<string> excludedCenterNodeIds = new List<string>();
	public MinMax targetRange = new MinMax(0f, 30f);                 // movement points around the center
	public float targetRangePerLevel;
	public List<int> numberOfTargets = new List<int>();              // per level; -1 means all in range
	public MinMax encounters = new MinMax(1, 1);
	public List<string> opposingFactionIds = new List<string>();
	public List<string> opposingFactionForRepIds = new List<string>();
	public List<string> passengerIds = new List<string>();
	public PassengerUse passengerUse;
	public int csDefBase = 50;                                       // enemy strength plus defense at level 0
	public int csDefPerLevel = 25;
	public int reinforcementBase;

	Dependency dependencyCache;
	List<Passenger> passengersCache;

	Dependency dependency { get { if (dependencyCache == null) dependencyCache = Dependency.FindByUID(dependencyId); return dependencyCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public override bool IsAvailable() => !dependency || dependency.IsMet(null, null);

	public bool IsFactionMatch(Faction faction) => factionIds.Count == 0 || (faction && factionIds.Contains(faction.GetUID()));
	public bool HasLevel(int level) => levels.Contains(level);
	public bool IsNoInterimTargets() => noInterimTargets;
	public List<string> GetTargetRegions() => targetRegionIds;
	public List<string> GetExcludedCenterNodes() => excludedCenterNodeIds;
	public List<Passenger> GetPassengers() { if (passengersCache == null) passengersCache = Passenger.FindAllByUID(passengerIds); return passengersCache; }
	public PassengerUse GetPassengerUse() => GetPassengers().Count == 0 ? PassengerUse.NoPass : passengerUse;

	public void GetTargetRange(out float rangeMin, out float rangeMax, int taskLevel)
	{
		targetRange.GetFloatRange(out rangeMin, out rangeMax);
		rangeMax += targetRangePerLevel * taskLevel;
	}

	public int GetNumberOfTargets(int taskLevel)
	{
		if (numberOfTargets.Count == 0) return 1;
		return numberOfTargets[Mathf.Clamp(taskLevel, 0, numberOfTargets.Count - 1)];
	}

	/// <summary>
	/// A settlement of the faction other than the caravan's node; near the marker node when one is
	/// given (within the target range), otherwise anywhere. Tasks that need no destination give
	/// null.
	/// </summary>
	public Node GetRandomDestinationNode(int taskLevel, Node markerNode, Faction faction)
	{
		if (!needsDestination || !faction) return null;
		GetTargetRange(out float rangeMin, out float rangeMax, taskLevel);
		Node cur = game.caravan.curNode;
		List<Node> candidates = new List<Node>();
		foreach (Node node in Node.GetPool())
		{
			if (node == cur || node == markerNode || !node.IsSettlement() || faction.GetLocationLevel(node) < 1) continue;
			if (!Game.build.TestAccess(node.access)) continue;
			if (markerNode && markerNode.GetMovementDistanceFrom(node) > rangeMax * 2) continue;
			candidates.Add(node);
		}
		return candidates.Count > 0 ? candidates[Game.GetRandom(0, candidates.Count)] : null;
	}

	/// <summary>
	/// One of the opposing factions, preferring those present at the target node.
	/// </summary>
	public Faction GetRandomOpposingFaction(int taskLevel, Node targetNode)
	{
		List<Faction> factions = Faction.FindAllByUID(opposingFactionIds);
		if (targetNode)
		{
			List<Faction> present = factions.FindAll(f => f.GetLocationLevel(targetNode) > 0);
			if (present.Count > 0) factions = present;
		}
		return factions.Count > 0 ? factions[Game.GetRandom(0, factions.Count)] : null;
	}

	public Faction GetRandomOpposingFactionForRep()
	{
		List<Faction> factions = Faction.FindAllByUID(opposingFactionForRepIds);
		return factions.Count > 0 ? factions[Game.GetRandom(0, factions.Count)] : null;
	}

	/// <summary>
	/// The number of encounters to win; the ratio spreads them over the targets.
	/// </summary>
	public int GenerateEncounterTarget(int taskLevel, out float encounterRatio)
	{
		int target = Mathf.Max(0, encounters.GetRandomInt());
		int targets = GetNumberOfTargets(taskLevel);
		encounterRatio = targets > 0 ? (float)target / targets : target;
		return target;
	}

	/// <summary>
	/// The first passenger group of the task that is free, of the given faction if one is given.
	/// </summary>
	public Passenger GetAvailablePassenger(Faction faction)
	{
		foreach (Passenger passenger in GetPassengers())
			if (passenger.IsAvailable(false) && (!faction || passenger.faction == faction)) return passenger;
		return null;
	}

	// The whole group travels with the task.
	public int GeneratePassengersTarget(Passenger passenger, int taskLevel) => passenger ? passenger.GetPassengers() : 0;

	/// <summary>
	/// Enemy combat strength plus defense: grows with the level, the encounters and the way to go,
	/// a quarter more against impervious enemies; the range spans 10% around the middle.
	/// </summary>
	public MinMax GetCSPlusDefenseRange(int taskLevel, float encounterRatio, int espMovepoints, bool impervious)
	{
		float middle = (csDefBase + csDefPerLevel * taskLevel) * (1f + 0.25f * encounterRatio) + espMovepoints / 2f;
		if (impervious) middle *= 1.25f;
		return new MinMax(Mathf.RoundToInt(middle * 0.9f), Mathf.RoundToInt(middle * 1.1f));
	}

	public int GetReinforcementTarget(int taskLevel) => reinforcementBase + taskLevel;
}
