using System;

/// <summary>
/// A visit of a node (or settlement) on a day, by the node's UID.
/// </summary>
[Serializable]
public class NodeHistorySave
{
	public string uid;
	public int daystamp;

	public NodeHistorySave(Node node, int daystamp)
	{
		uid = node ? node.GetUID() : "";
		this.daystamp = daystamp;
	}
}
