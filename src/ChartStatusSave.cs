using System;
using UnityEngine;

/// <summary>
/// The chart's view and picked nodes, the nodes by UID ("" for none).
/// </summary>
[Serializable]
public class ChartStatusSave
{
	public bool initialized;
	public Vector3 position;
	public float scale;
	public string pickedNode;
	public string curNode;

	public ChartStatusSave(ChartStatus chartStatus)
	{
		initialized = chartStatus.initialized;
		position = chartStatus.position;
		scale = chartStatus.scale;
		pickedNode = chartStatus.pickedNode ? chartStatus.pickedNode.GetUID() : "";
		curNode = chartStatus.curNode ? chartStatus.curNode.GetUID() : "";
	}
}
