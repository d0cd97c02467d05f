using System.Collections.Generic;

/// <summary>
/// A map area that a journal or task points at: the node it is about and a range in movement
/// points around it. With a range the chart shows the area around randomNode, a node within range
/// of node (node itself for a Fix marker), so the exact place is not given away.
/// </summary>
public class JournalMarker
{
	public Node node;
	public Node randomNode;
	public int range;
	public JournalMarkerType type;
	public int nodesInMarkerRange;

	public JournalMarker()
	{
	}

	public JournalMarker(Node node, int range, JournalMarkerType type)
	{
		this.node = node;
		this.range = range;
		this.type = type;
	}

	/// <summary>
	/// The node shown for the marker (random, drawn when missing) or, with random off or no range,
	/// the node the marker is about.
	/// </summary>
	public Node GetMarkerNode(bool random = true)
	{
		if (!random || range <= 0) return node;
		if (!randomNode) GenerateNewRandomMarkerNode();
		return randomNode ? randomNode : node;
	}

	// Built nodes within range of the given node (the marker's node when none is given).
	public int GetNodesInMarkerRange(Node center = null)
	{
		if (!center) center = node;
		if (!center) return 0;
		return center.GetNodesInRange(range, 0, true, true, null, null).Count;
	}

	/// <summary>
	/// Draws the shown node again among the nodes in range, avoiding the nodes other task markers
	/// already show where it can.
	/// </summary>
	public void GenerateNewRandomMarkerNode()
	{
		if (!node) return;
		if (type == JournalMarkerType.Fix || range <= 0)
			randomNode = node;
		else
		{
			List<Node> candidates = node.GetNodesInRange(range, 0, true, true, null, null);
			List<Node> free = new List<Node>(candidates);
			foreach (TaskInstance task in Game.game.caravan.taskHolder.GetTasks())
			{
				JournalMarker other = task.GetMarker();
				if (other != null && other != this && other.randomNode) free.Remove(other.randomNode);
			}
			if (free.Count > 0) candidates = free;
			randomNode = candidates.Count > 0 ? candidates[Game.GetRandom(0, candidates.Count)] : node;
		}
		nodesInMarkerRange = GetNodesInMarkerRange(randomNode);
	}
}
