/*
 * Snapshots a NodeAction for saving. The target node is already held as a string and is copied
 * directly, while the rnode reference is stored as its UID, or "" when unset. The settlement, POI,
 * condition, beast and node-state numbers and the flags are copied as plain values.
 */
using UnityEngine;

// Save / load state of NodeAction
[System.Serializable]
public class NodeActionSave
{
	public string node;
	public int afterdays;
	public int freshvalue;
	public int freshvalue2;
	public int rfreshvalue;
	public string rnode;
	public SettlementType settlementType;
	public POIType poiType;
	public NodeCondition condition;
	public BeastType beastType;
	public int conditionCmd;
	public int conditionExpire;
	public int conditionProtect;
	public int contraband;
	public int slavery;
	public int mansiolevel;
	public int unrest;
	public bool randomnews;
	public bool jumpto;
	public bool remove;
	public bool hide;
	public bool random;

	public NodeActionSave(NodeAction node)
	{
		this.node = node.node;
		// Only rnode needs converting, and an unset rnode is saved as "" so that no object
		// reference goes into the save.
		this.rnode = node.rnode ? node.rnode.GetUID() : "";
		this.afterdays = node.afterdays;
		this.remove = node.remove;
		this.hide = node.hide;
		this.random = node.random;
		this.freshvalue = node.freshvalue;
		this.freshvalue2 = node.freshvalue2;
		this.randomnews = node.randomnews;
		this.settlementType = node.settlementType;
		this.poiType = node.poiType;
		this.condition = node.condition;
		this.conditionCmd = node.conditionCmd;
		this.conditionExpire = node.conditionExpire;
		this.conditionProtect = node.conditionProtect;
		this.contraband = node.contraband;
		this.slavery = node.slavery;
		this.mansiolevel = node.mansiolevel;
		this.unrest = node.unrest;
		this.beastType = node.beastType;
	}
}
