using System;
using System.Collections.Generic;

/// <summary>
/// What play changes on a node: visits, marks, unrest, its types and the overrides events put on it, its
/// conditions, the days its offers were generated and the rumors, passengers and tasks it offers.
/// </summary>
[Serializable]
public class NodeSave
{
	public string uid;
	public bool visited;
	public bool seen;
	public bool marked;
	public int unrest;
	public SettlementType settlementType;
	public POIType poiType;
	public int contrabandOverride;
	public int slaveryOverride;
	public int mansiolevelOverride;
	public List<BeastType> mansioBeasts = new List<BeastType>();
	public List<ConditionEntry> conditionHistory = new List<ConditionEntry>();
	public int rumorGenerateDay;
	public int passengerGenerateDay;
	public int mansioGenerateDay;
	public int chanceGenerateDay;
	public int conditionGenerateDay;
	public List<TaskGenerateDaySave> taskGenerateDays = new List<TaskGenerateDaySave>();
	public List<OfferGenerateDaySave> offerGenerateDays = new List<OfferGenerateDaySave>();
	public List<string> rumors = new List<string>();
	public List<string> passengers = new List<string>();
	public List<TaskInstanceSave> taskInstances = new List<TaskInstanceSave>();
	public HFNodeChance huntingChance;
	public HFNodeChance foragingChance;

	public NodeSave(Node node)
	{
		node.WriteSave(this);
	}
}
