/*
 * Pairs a map node with its distance, counted in move points and in nodes.
 */
using System;
using UnityEngine;

[Serializable]
public class NodeDistance
{
	public Node node;
	public int movepoints;
	public int nodes;

	public NodeDistance(Node node, int movepoints, int nodes)
	{
		this.node = node;
		this.movepoints = movepoints;
		this.nodes = nodes;
	}
}
