using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A trade task template of a faction: a run of goods from a source to a destination node, offered
/// at the levels it lists.
/// </summary>
public class TradeTask : AirTableItem<TradeTask>
{
	public string name;
	public string title;
	public string description;
	public TradeTaskType type;
	public string factionId;
	public List<int> levels = new List<int>();
	public string dependencyId;
	public List<string> sourceNodeIds = new List<string>();   // empty: the faction's settlements
	public List<string> destNodeIds = new List<string>();     // empty: the faction's settlements

	Faction factionCache;
	Dependency dependencyCache;

	public Faction faction { get { if (factionCache == null) factionCache = Faction.FindByUID(factionId); return factionCache; } }
	Dependency dependency { get { if (dependencyCache == null) dependencyCache = Dependency.FindByUID(dependencyId); return dependencyCache; } }

	// Nodes are scene objects made again with the map, so they are looked up on each use
	public List<Node> destNodes => FindNodes(destNodeIds);

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public override bool IsAvailable() => !dependency || dependency.IsMet(null, null);
	public Faction GetFaction() => faction;
	public bool HasLevel(int level) => levels.Contains(level);

	/// <summary>
	/// Destinations other than the current node that this build can reach.
	/// </summary>
	public List<Node> GetAvailableDestinationNodes()
	{
		List<Node> result = new List<Node>();
		Node cur = game.caravan.curNode;
		foreach (Node node in FindNodes(destNodeIds))
			if (node != cur && Game.build.TestAccess(node.access)) result.Add(node);
		return result;
	}

	public Node GetRandomSourceNode()
	{
		List<Node> nodes = FindNodes(sourceNodeIds);
		return nodes.Count > 0 ? nodes[Game.GetRandom(0, nodes.Count)] : null;
	}

	/// <summary>
	/// The listed nodes, or with none listed the settlements where the faction is present.
	/// </summary>
	List<Node> FindNodes(List<string> uids)
	{
		List<Node> nodes = new List<Node>();
		if (uids.Count > 0)
		{
			foreach (string uid in uids) { Node node = Node.FindByUID(uid); if (node) nodes.Add(node); }
		}
		else if (faction)
		{
			foreach (Node node in Node.GetPool()) if (node.IsSettlement() && faction.GetLocationLevel(node) > 0) nodes.Add(node);
		}
		return nodes;
	}
}
