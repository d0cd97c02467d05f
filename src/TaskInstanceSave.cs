/*
 * Turns a TaskInstance into plain serializable fields, storing each referenced task, faction, node
 * and flavor text by UID and using "" when the reference is absent. After loading, the three Check
 * methods look those UIDs up again, and each returns false as soon as a UID that is named no
 * longer resolves. Only the task UID field that matches taskType is checked; the others are
 * carried along unread by the checks.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A task instance with its tasks, factions and nodes by UID. A save whose references no longer
/// resolve is dropped on load (the Check methods).
/// </summary>
[Serializable]
public class TaskInstanceSave
{
	public string uid;
	public TaskType taskType;
	public string tradeTask;
	public string mercenaryTask;
	public string explorationTask;
	public string passenger;
	public string faction;
	public string opposingFaction;
	public string opposingFactionForRep;
	public TaskStatus status;
	public int level;
	public List<GoodsQtySave> goodsList = new List<GoodsQtySave>();
	public string sourceNode;
	public string destNode;
	public string centerNode;
	public List<string> targetNodes = new List<string>();
	public MinMax csDefRange;
	public int encounterTarget;
	public int numberOfEncounters;
	public int passengersTarget;
	public int factionReputation;
	public int expireDays;
	public int payment;
	public int createdDaystamp;
	public int removeDaystamp;
	public int assignDaystamp;
	public int finishedDaystamp;
	public int paidPayment;
	public int paidPenalty;
	public int gainedReputation;
	public bool read;
	public JournalMarkerSave marker;
	public string flavorText;

	public TaskInstanceSave(TaskInstance task)
	{
		uid = task.uid;
		taskType = task.taskType;
		// Each ternary tests the reference through its implicit bool conversion, so an absent
		// object is stored as "" instead of causing a call on null. The Check methods read "" as
		// "nothing named".
		tradeTask = task.tradeTask ? task.tradeTask.GetUID() : "";
		mercenaryTask = task.mercenaryTask ? task.mercenaryTask.GetUID() : "";
		explorationTask = task.explorationTask ? task.explorationTask.GetUID() : "";
		passenger = task.passenger ? task.passenger.GetUID() : "";
		faction = task.faction ? task.faction.GetUID() : "";
		opposingFaction = task.opposingFaction ? task.opposingFaction.GetUID() : "";
		opposingFactionForRep = task.opposingFactionForRep ? task.opposingFactionForRep.GetUID() : "";
		status = task.status;
		level = task.level;
		if (task.goodsList != null) foreach (GoodsQty goodsQty in task.goodsList) goodsList.Add(new GoodsQtySave(goodsQty));
		sourceNode = task.sourceNode ? task.sourceNode.GetUID() : "";
		destNode = task.destNode ? task.destNode.GetUID() : "";
		centerNode = task.centerNode ? task.centerNode.GetUID() : "";
		// A null entry is kept as "" rather than dropped, so the saved list stays as long as the
		// original and in the same order. CheckNodeUIDs skips these entries.
		if (task.targetNodes != null) foreach (Node node in task.targetNodes) targetNodes.Add(node ? node.GetUID() : "");
		// A task without a strength range keeps an empty one; only jobs read it back.
		csDefRange = task.csDefRange ?? new MinMax(0, 0);
		encounterTarget = task.encounterTarget;
		numberOfEncounters = task.numberOfEncounters;
		passengersTarget = task.passengersTarget;
		factionReputation = task.factionReputation;
		expireDays = task.expireDays;
		payment = task.payment;
		createdDaystamp = task.createdDaystamp;
		removeDaystamp = task.removeDaystamp;
		assignDaystamp = task.assignDaystamp;
		finishedDaystamp = task.finishedDaystamp;
		paidPayment = task.paidPayment;
		paidPenalty = task.paidPenalty;
		gainedReputation = task.gainedReputation;
		read = task.read;
		marker = new JournalMarkerSave(task.marker);
		flavorText = task.flavorText ? task.flavorText.GetUID() : "";
	}

	// The task of the instance's kind still exists.
	public bool CheckTaskUID()
	{
		// Any taskType without a case here falls through to false, so such a save never passes
		// this check. Each FindByUID result is returned through its bool conversion.
		switch (taskType)
		{
			case TaskType.Trade: return TradeTask.FindByUID(tradeTask);
			case TaskType.Mercenary: return MercenaryTask.FindByUID(mercenaryTask);
			case TaskType.Exploration: return ExplorationTask.FindByUID(explorationTask);
			case TaskType.Passenger: return Passenger.FindByUID(passenger);
		}
		return false;
	}

	// Every node named is still on the map.
	public bool CheckNodeUIDs()
	{
		// The three single nodes are added after a copy of the targets so that one loop checks
		// them all. For example, a save with sourceNode "" and a set destNode looks up only
		// destNode, centerNode if set, and the targets.
		List<string> uids = new List<string>(targetNodes) { sourceNode, destNode, centerNode };
		foreach (string node in uids)
			if (!string.IsNullOrEmpty(node) && !Node.FindByUID(node)) return false;
		return true;
	}

	// The factions named still exist; only a passage may have no faction.
	public bool CheckFactions()
	{
		// An empty faction fails unless the task is a Passenger, and a non-empty faction fails if
		// it does not resolve. For example, a Passenger with "" passes this line, while a Trade
		// task with "" returns false.
		if (string.IsNullOrEmpty(faction) ? taskType != TaskType.Passenger : !Faction.FindByUID(faction)) return false;
		if (!string.IsNullOrEmpty(opposingFaction) && !Faction.FindByUID(opposingFaction)) return false;
		// Both opposing factions are optional: "" passes, and only a UID that is named must
		// resolve.
		return string.IsNullOrEmpty(opposingFactionForRep) || Faction.FindByUID(opposingFactionForRep);
	}
}
