using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One contract: a trade, mercenary or exploration task that a settlement offers or the caravan
/// has taken, a passenger group's passage, or a faction debt to pay (a row of the faction screen
/// only). Offers sit in their node's list; taken tasks sit in the caravan's task holder, where they
/// stay after they are completed or failed.
/// </summary>
public class TaskInstance
{
	public string uid;
	public TaskType taskType;
	public TradeTask tradeTask;
	public MercenaryTask mercenaryTask;
	public ExplorationTask explorationTask;
	public Passenger passenger;

	public Faction faction;
	public Faction opposingFaction;
	public Faction opposingFactionForRep;

	public TaskStatus status;
	public int level;

	// Trade goods; each row's val is the penalty per missing unit
	public List<GoodsQty> goodsList;

	public Node sourceNode;
	public Node destNode;
	public Node centerNode;
	public List<Node> targetNodes;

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

	// What was paid, charged and gained when the task ended
	public int paidPayment;
	public int paidPenalty;
	public int gainedReputation;

	public bool read;
	public bool flagToRemove;
	public bool singlepreview;

	public JournalMarker marker;
	public MercenaryTaskFlavorText flavorText;
	bool debt;

	static Game game => Game.game;
	static int Today => game.calendar.GetDayStamp();

	TaskInstance(TaskType taskType, Faction faction, int level)
	{
		uid = "T" + Today + "-" + Game.GetRandom(100000, 1000000);
		this.taskType = taskType;
		this.faction = faction;
		this.level = level;
		status = TaskStatus.Generated;
		createdDaystamp = Today;
		// An offer is left until the settlement renews its tasks.
		removeDaystamp = Today + TaskTweak.RegenerateTaskAfterDays;
	}

	public TaskInstance(TradeTask task, int level, Node sourceNode) : this(TaskType.Trade, task ? task.GetFaction() : null, level)
	{
		tradeTask = task;
		this.sourceNode = sourceNode;
		goodsList = new List<GoodsQty>();
	}

	/// <summary>
	/// Without a faction the task works for the first faction that may give it.
	/// </summary>
	public TaskInstance(MercenaryTask task, int level, int encounterTarget, Node sourceNode, Faction faction = null, List<Node> targetNodes = null)
		: this(TaskType.Mercenary, faction ? faction : task && task.factionIds.Count > 0 ? Faction.FindByUID(task.factionIds[0]) : null, level)
	{
		mercenaryTask = task;
		this.encounterTarget = encounterTarget;
		this.sourceNode = sourceNode;
		this.targetNodes = targetNodes;
	}

	public TaskInstance(ExplorationTask task, int level) : this(TaskType.Exploration, task ? task.faction : null, level)
	{
		explorationTask = task;
	}

	// The passage of a passenger group: its fare, destination and days come from the group.
	public TaskInstance(Passenger passenger) : this(TaskType.Passenger, passenger ? passenger.faction : null, 0)
	{
		this.passenger = passenger;
		if (!passenger) return;
		factionReputation = passenger.reputation.GetMiddleInt();
		payment = passenger.GetPayment();
		sourceNode = passenger.GetSourceNode();
		destNode = passenger.GetDestNode();
		marker = passenger.GetMarker();
	}

	// A faction's debt shown among its tasks ("debt").
	public TaskInstance(string name, Faction faction) : this(TaskType.None, faction, 0)
	{
		debt = name == "debt";
		uid = name + (faction ? faction.GetUID() : "");
	}

	public TaskInstance(TaskInstanceSave save)
	{
		uid = save.uid;
		taskType = save.taskType;
		tradeTask = TradeTask.FindByUID(save.tradeTask);
		mercenaryTask = MercenaryTask.FindByUID(save.mercenaryTask);
		explorationTask = ExplorationTask.FindByUID(save.explorationTask);
		passenger = Passenger.FindByUID(save.passenger);
		faction = Faction.FindByUID(save.faction);
		opposingFaction = Faction.FindByUID(save.opposingFaction);
		opposingFactionForRep = Faction.FindByUID(save.opposingFactionForRep);
		status = save.status;
		level = save.level;
		if (taskType == TaskType.Trade)
		{
			goodsList = new List<GoodsQty>();
			foreach (GoodsQtySave goodsQty in save.goodsList) goodsList.Add(new GoodsQty(goodsQty));
		}
		sourceNode = Node.FindByUID(save.sourceNode);
		destNode = Node.FindByUID(save.destNode);
		centerNode = Node.FindByUID(save.centerNode);
		if (save.targetNodes.Count > 0) targetNodes = save.targetNodes.ConvertAll(id => Node.FindByUID(id));
		csDefRange = taskType == TaskType.Mercenary ? save.csDefRange : null;
		encounterTarget = save.encounterTarget;
		numberOfEncounters = save.numberOfEncounters;
		passengersTarget = save.passengersTarget;
		factionReputation = save.factionReputation;
		expireDays = save.expireDays;
		payment = save.payment;
		createdDaystamp = save.createdDaystamp;
		removeDaystamp = save.removeDaystamp;
		assignDaystamp = save.assignDaystamp;
		finishedDaystamp = save.finishedDaystamp;
		paidPayment = save.paidPayment;
		paidPenalty = save.paidPenalty;
		gainedReputation = save.gainedReputation;
		read = save.read;
		flavorText = MercenaryTaskFlavorText.FindByUID(save.flavorText);
		if (taskType == TaskType.Passenger)
			marker = passenger ? passenger.GetMarker() : null;
		else if (save.marker.valid)
			marker = new JournalMarker
			{
				node = Node.FindByUID(save.marker.node),
				randomNode = Node.FindByUID(save.marker.randomNode),
				range = save.marker.range,
				type = save.marker.type,
				nodesInMarkerRange = save.marker.nodesInMarkerRange
			};
		// The group of an open mercenary task is bound to it again.
		if (taskType == TaskType.Mercenary && passenger && !IsSuccess() && !IsFailed()) passenger.taskInstance = this;
	}

	// Offers of the nodes and taken tasks alike.
	public static TaskInstance FindByUID(string uid)
	{
		foreach (TaskInstance task in game.caravan.taskHolder.GetTasks()) if (task.uid == uid) return task;
		foreach (Node node in Node.GetPool(false))
			foreach (TaskInstance task in node.GetTaskInstances()) if (task.uid == uid) return task;
		return null;
	}

	//
	// Kind, names and texts
	//

	public string GetUID() => uid;
	public bool IsDebtTask() => debt;
	public bool IsTradeTask() => taskType == TaskType.Trade;
	public bool IsMercenaryTask() => taskType == TaskType.Mercenary;
	public bool IsExplorationTask() => taskType == TaskType.Exploration;
	public bool IsPassengerTask() => taskType == TaskType.Passenger;
	public string GetTaskType() => debt ? "Debt" : taskType.ToString();
	public int GetLevel() => level;
	public Faction GetFaction() => faction;
	public Faction GetOpposingFaction() => opposingFaction;
	public Faction GetOpposingFactionForRep() => opposingFactionForRep;
	public Sprite GetFactionIcon() => faction ? faction.GetIcon() : null;
	public Node GetDestinationNode() => destNode;

	public string GetName()
	{
		if (debt) return faction ? faction.GetName() : "debt";
		if (tradeTask) return tradeTask.GetName();
		if (mercenaryTask) return mercenaryTask.GetName();
		if (explorationTask) return explorationTask.GetName();
		return passenger ? passenger.GetName() : uid;
	}

	public string GetTitle()
	{
		if (debt) return "Pay Debt - " + (faction ? faction.GetName(false) : "");
		if (tradeTask) return tradeTask.GetTitle();
		if (mercenaryTask) return mercenaryTask.GetTitle();
		if (explorationTask) return explorationTask.GetTitle();
		return passenger ? passenger.GetDeliverName(true, true) : "?";
	}

	// The level as a numeral before the title, and in debug the uid after it.
	public string FormatTitle(bool withLevel = false, bool debug = false)
	{
		string s = GetTitle();
		if (withLevel && level > 0) s = level.ToRoman() + " " + s;
		if (debug) s += " (" + uid + ")";
		return s;
	}

	public override string ToString() => uid + " " + GetName();

	public bool Search(string search)
	{
		string s = search.ToLower().Trim();
		return GetTitle().ToLower().Contains(s) || (faction && faction.GetName(false).ToLower().Contains(s));
	}

	public string FormatGoodsList()
	{
		List<string> rows = new List<string>();
		if (goodsList != null) foreach (GoodsQty goodsQty in goodsList) rows.Add(goodsQty.GetQty() + " " + goodsQty.GetName());
		return string.Join(", ", rows);
	}

	public string FormatTooltip()
	{
		string s = "<b>" + FormatTitle(true) + "</b>";
		if (faction) s += "\n" + faction.GetName(false);
		if (goodsList != null && goodsList.Count > 0) s += "\n" + FormatGoodsList();
		if (destNode) s += "\nTo " + destNode.GetLocationName();
		if (GetInitialExpireDays() > 0) s += "\n" + GetInitialExpireDays() + " days";
		s += "\nReward " + game.caravan.FormatMoney(GetPayment(), false, false);
		return s;
	}

	/// <summary>
	/// The row of one step in the book: a trade delivery with its goods, the area of a mercenary
	/// job (nearBy), or where to report.
	/// </summary>
	public string GetDeliverText(Node node, int step, bool nearBy = false)
	{
		string s = "<b>Step " + step + "</b>: ";
		if (IsTradeTask())
		{
			s += "Deliver to " + node.GetLocationName(true);
			foreach (GoodsQty goodsQty in goodsList) s += "\n" + goodsQty.GetQty() + " " + goodsQty.GetName();
		}
		else if (nearBy)
			s += "Seek out the target in the area of " + node.GetLocationName(true);
		else
			s += "Report to " + node.GetLocationName(true, false, true);
		return s;
	}

	/// <summary>
	/// Flavour texts of the mercenary task's type whose faction lists allow this task's faction and
	/// opponent; with leastUsed only those used longest ago.
	/// </summary>
	public List<MercenaryTaskFlavorText> GetPotentialMercenaryFlavorTexts(bool leastUsed)
	{
		List<MercenaryTaskFlavorText> list = new List<MercenaryTaskFlavorText>();
		if (!mercenaryTask) return list;
		foreach (MercenaryTaskFlavorText text in MercenaryTaskFlavorText.GetPool(false))
		{
			if (text.type != mercenaryTask.type) continue;
			if (text.factionIds.Count > 0 && !(faction && text.factionIds.Contains(faction.GetUID()))) continue;
			if (text.opposingFactionIds.Count > 0 && !(opposingFaction && text.opposingFactionIds.Contains(opposingFaction.GetUID()))) continue;
			list.Add(text);
		}
		if (leastUsed && list.Count > 0)
		{
			int oldest = int.MaxValue;
			foreach (MercenaryTaskFlavorText text in list) oldest = Mathf.Min(oldest, text.lastUsedDayStamp);
			list = list.FindAll(text => text.lastUsedDayStamp == oldest);
		}
		return list;
	}

	/// <summary>
	/// The task's flavour text, picked among the least recently used ones the first time, with
	/// %target%, %destination%, %faction%, %opponent% and %passenger% filled in.
	/// </summary>
	public string GetMercenaryFlavorText()
	{
		if (!flavorText)
		{
			List<MercenaryTaskFlavorText> texts = GetPotentialMercenaryFlavorTexts(true);
			if (texts.Count == 0) return "";
			flavorText = texts[Game.GetRandom(0, texts.Count)];
			flavorText.lastUsedDayStamp = Today;
		}
		Node target = GetMarkerNode(true);
		string s = flavorText.text ?? "";
		s = s.Replace("%target%", target ? target.GetLocationName(true) : "?");
		s = s.Replace("%destination%", destNode ? destNode.GetLocationName(true) : "?");
		s = s.Replace("%faction%", faction ? faction.GetName(false) : "?");
		s = s.Replace("%opponent%", opposingFaction ? opposingFaction.GetName(false) : "?");
		s = s.Replace("%passenger%", passenger ? passenger.GameName() : "?");
		return s;
	}

	//
	// Marker
	//

	/// <summary>
	/// Builds the map marker: the area around a mercenary job's center (its target range), else
	/// the destination itself; a passenger group brings its own. With refresh it is built again.
	/// </summary>
	public void AddMarker(bool refresh = false)
	{
		if (marker != null && !refresh) return;
		marker = null;
		Node center = centerNode ? centerNode : targetNodes != null && targetNodes.Count > 0 ? targetNodes[0] : null;
		if (IsPassengerTask())
			marker = passenger ? passenger.GetMarker() : null;
		else if (IsMercenaryTask() && center && mercenaryTask)
		{
			mercenaryTask.GetTargetRange(out float rangeMin, out float rangeMax, level);
			marker = new JournalMarker(center, Mathf.RoundToInt(rangeMax), JournalMarkerType.Rnd);
			marker.GenerateNewRandomMarkerNode();
		}
		else if (destNode)
			marker = new JournalMarker(destNode, 0, JournalMarkerType.Fix);
	}

	// The marker of the job still to be done; with preview also once it is done or not yet taken.
	public JournalMarker GetMarker(bool preview = false) => preview || !IsActive() || status <= TaskStatus.Assigned ? marker : null;

	public Node GetMarkerNode(bool random = true) => marker != null ? marker.GetMarkerNode(random) : null;

	/// <summary>
	/// A taken task shows its area on the chart while the job is to be done; offers, single
	/// previews and forced ones are shown as previews.
	/// </summary>
	public bool IsNeedChartMarkerVisible(out bool preview, bool force = false)
	{
		preview = force || singlepreview || !IsActive();
		return IsNeedChartMarkerVisible(preview);
	}

	public bool IsNeedChartMarkerVisible(bool preview) => marker != null && (preview || status <= TaskStatus.Assigned);

	//
	// State
	//

	public TaskStatus GetStatus() => status;
	public bool IsSuccess() => status == TaskStatus.Completed;
	public bool IsFailed() => status == TaskStatus.Failed;
	public bool IsReady() => status == TaskStatus.Ready;
	public bool IsRead() => read;
	public void MarkAsRead() => read = true;
	public void SetPassengersTarget(int target) => passengersTarget = target;

	// The job has a group aboard that it has to bring along.
	public bool HasPassengerNeeded() => passenger && passengersTarget > 0 && game.caravan.passengerHolder.Find(passenger);

	// A task is under way while the caravan holds it and it has not ended.
	public bool IsActive() => !debt && !IsSuccess() && !IsFailed() && game.caravan.taskHolder.HasTaskInstance(this);

	// An offer lasts until its remove day, while its task is still given.
	public bool IsAvailable()
	{
		if (debt || IsActive() || IsSuccess() || IsFailed()) return false;
		if (removeDaystamp > 0 && Today >= removeDaystamp) return false;
		if (tradeTask) return tradeTask.IsAvailable();
		if (mercenaryTask) return mercenaryTask.IsAvailable();
		if (explorationTask) return explorationTask.IsAvailable();
		return passenger;
	}

	/// <summary>
	/// The task has what it needs: its task and faction, a destination and goods for trade, targets
	/// or a destination for a mercenary job; with destination a destination is required as well.
	/// </summary>
	public bool IsValid(bool destination = false)
	{
		if (debt) return faction;
		switch (taskType)
		{
			case TaskType.Trade:
				if (!tradeTask || !destNode || goodsList == null || goodsList.Count == 0) return false;
				break;
			case TaskType.Mercenary:
				if (!mercenaryTask || ((targetNodes == null || targetNodes.Count == 0) && !destNode)) return false;
				break;
			case TaskType.Exploration:
				if (!explorationTask) return false;
				break;
			case TaskType.Passenger:
				return passenger;
			default:
				return false;
		}
		return faction && (!destination || destNode);
	}

	// Taken on: the days start counting now.
	public void Pick()
	{
		status = TaskStatus.Assigned;
		assignDaystamp = Today;
		read = false;
	}

	/// <summary>
	/// With consequences, a task under way that is completed is turned in and one that fails is
	/// failed, with their rewards and penalties; other changes move the task's passengers aboard
	/// or ashore as its task asks.
	/// </summary>
	public void SetStatus(TaskStatus newStatus, bool consequences = true)
	{
		if (consequences && IsActive())
		{
			if (newStatus == TaskStatus.Completed) { TurnIn(); return; }
			if (newStatus == TaskStatus.Failed) { Fail(false, false, 0); return; }
		}
		status = newStatus;
		read = false;
		if (IsSuccess() || IsFailed())
		{
			if (finishedDaystamp == 0) finishedDaystamp = Today;
			if (consequences) ReleasePassenger();
		}
		else if (consequences) UpdatePassenger();
	}

	//
	// Days
	//

	int GetStartDaystamp()
	{
		if (IsPassengerTask() && passenger && passenger.GetPickDayStamp() > 0) return passenger.GetPickDayStamp();
		return assignDaystamp > 0 ? assignDaystamp : createdDaystamp;
	}

	public int GetSortingDaystamp() => finishedDaystamp > 0 ? finishedDaystamp : GetStartDaystamp();
	public int GetFinishedDaysStamp() => finishedDaystamp;

	// Days given for an on-time delivery; a passenger group gives its own last day.
	public int GetInitialExpireDays()
	{
		if (IsPassengerTask()) return passenger && passenger.GetExpireDayStamp() > 0 ? passenger.GetExpireDayStamp() - GetStartDaystamp() : 0;
		return expireDays;
	}

	public int GetExpireDaysStamp() => GetStartDaystamp() + GetInitialExpireDays();
	public int GetExpireDays() => Mathf.Max(0, GetExpireDaysStamp() - Today);
	public int GetLateDeliveryDays() => TaskTweak.GetDeliverDays(DeliverTime.Late, GetInitialExpireDays());
	public int GetLateDeliveryRemainDays() => Mathf.Max(0, GetStartDaystamp() + GetLateDeliveryDays() - Today);

	public bool IsPassedLateDelivery() => !IsPassengerTask() && GetInitialExpireDays() > 0 && IsActive() && Today > GetStartDaystamp() + GetLateDeliveryDays();

	// The deadline a delivery on the given day meets; a task without days is always on time.
	DeliverTime GetDeliverTime(int daystamp)
	{
		if (IsFailed()) return DeliverTime.Failed;
		int initial = GetInitialExpireDays();
		if (initial <= 0) return DeliverTime.Ontime;
		int elapsed = daystamp - GetStartDaystamp();
		foreach (DeliverTime time in new[] { DeliverTime.Fast, DeliverTime.Ontime, DeliverTime.Late })
			if (elapsed <= TaskTweak.GetDeliverDays(time, initial)) return time;
		return DeliverTime.Failed;
	}

	/// <summary>
	/// The deadline still to be met (for an ended task, the one it ended in), its colour and the
	/// days left until it.
	/// </summary>
	public DeliverTime GetNextDeadline(out string color, out int daysLeft)
	{
		int day = finishedDaystamp > 0 ? finishedDaystamp : Today;
		DeliverTime time = GetDeliverTime(day);
		daysLeft = time == DeliverTime.Failed || GetInitialExpireDays() <= 0 ? 0 : GetStartDaystamp() + TaskTweak.GetDeliverDays(time, GetInitialExpireDays()) - day;
		color = time == DeliverTime.Fast ? VisualTweak.Green : time == DeliverTime.Ontime ? VisualTweak.Gold : time == DeliverTime.Late ? VisualTweak.Orange : VisualTweak.Red;
		return time;
	}

	//
	// Rewards and penalties
	//

	public int GetPayment() => IsPassengerTask() && passenger ? passenger.GetPayment() : payment;
	public int GetFactionReputation() => factionReputation;

	// The commission is paid for any delivery before the task fails.
	public int GetContractCommission(DeliverTime deliverTime) => deliverTime == DeliverTime.Failed ? 0 : GetPayment();

	// Fast delivery doubles the reputation, a late one earns none, failing costs the penalty.
	public int GetContractReputation(DeliverTime deliverTime)
	{
		if (deliverTime == DeliverTime.Failed) return -GetReputationPenalty();
		return Mathf.RoundToInt(factionReputation * TaskTweak.GetDeliverDateFactor(deliverTime));
	}

	// Giving up loses the reputation offered; failing by the deadline loses half as much again.
	public int GetReputationPenalty(bool giveUp = false) => giveUp ? factionReputation : Mathf.RoundToInt(factionReputation * TaskTweak.PenaltyMultiplier);

	// Reputation lost with the opponent's faction by doing the job.
	public int GetOpposingFactionReputation() => opposingFactionForRep ? -Mathf.RoundToInt(factionReputation * TaskTweak.RepuRecoveryRate) : 0;

	public int GetExpectedFactionReputation() => GetContractReputation(GetDeliverTime(Today));
	public int GetActualReputationReward() => IsActive() ? GetExpectedFactionReputation() : gainedReputation;

	// Paid if turned in today (net of the penalty due today); what was paid once ended.
	public int GetActualPayment(bool net = false)
	{
		int gross = IsActive() ? GetContractCommission(GetDeliverTime(Today)) : (IsSuccess() || IsFailed()) ? paidPayment : GetPayment();
		return net ? gross - GetActualPenalty() : gross;
	}

	// Due today: the whole compensation once the task has failed its deadline, else the missing cargo.
	public int GetActualPenalty()
	{
		if (IsSuccess() || IsFailed()) return paidPenalty;
		if (!IsActive()) return 0;
		if (GetDeliverTime(Today) == DeliverTime.Failed) return GetTotalPenalty();
		int penalty = 0;
		if (IsTradeTask())
			foreach (GoodsQty goodsQty in goodsList) penalty += GetMissingQty(goodsQty) * goodsQty.val;
		return penalty;
	}

	/// <summary>
	/// The compensation of a failed task: the value of all trade goods, the debt of a debt row,
	/// and half the commission of a job.
	/// </summary>
	public int GetTotalPenalty()
	{
		if (debt) return faction ? faction.GetDebt() : 0;
		if (IsPassengerTask()) return 0;
		if (IsTradeTask()) return GoodsQty.GetQtyValue(ref goodsList);
		return Mathf.RoundToInt(payment * (TaskTweak.PenaltyMultiplier - 1f));
	}

	// The penalty per missing unit, as a range when the goods differ.
	public string GetPenalties()
	{
		int min = int.MaxValue, max = 0;
		if (goodsList != null)
			foreach (GoodsQty goodsQty in goodsList)
			{
				min = Mathf.Min(min, goodsQty.val);
				max = Mathf.Max(max, goodsQty.val);
			}
		if (max == 0) return game.caravan.FormatMoney(0, true, false);
		string s = game.caravan.FormatMoney(min, false, false);
		return min == max ? s : s + "-" + game.caravan.FormatMoney(max, false, false);
	}

	int GetMissingQty(GoodsQty goodsQty) => Mathf.Max(0, goodsQty.GetQty() - game.caravan.cargo.CountGoodsQty(goodsQty.goods, true, false, false));

	public int GetMissingCargoUnits()
	{
		int missing = 0;
		if (IsTradeTask() && IsActive())
			foreach (GoodsQty goodsQty in goodsList) missing += GetMissingQty(goodsQty);
		return missing;
	}

	public int GetStackCount() => goodsList != null ? GoodsQty.GetStackCount(ref goodsList) : 0;

	public bool HasContraband()
	{
		if (goodsList != null)
			foreach (GoodsQty goodsQty in goodsList) if (goodsQty.goods && goodsQty.goods.contraband) return true;
		return false;
	}

	/// <summary>
	/// An active task of an opponent or adversary of this task's faction, of the faction this task
	/// works against, or one that works against this task's faction.
	/// </summary>
	public bool HasConflictingTask()
	{
		if (!faction) return false;
		foreach (TaskInstance task in game.caravan.taskHolder.GetActiveTasks())
		{
			if (task == this || !task.faction) continue;
			if (faction.GetOpponents().Contains(task.faction) || faction.GetAdversaries().Contains(task.faction)) return true;
			if (opposingFaction && task.faction == opposingFaction) return true;
			if (task.opposingFaction == faction) return true;
		}
		return false;
	}

	//
	// Faction screen actions
	//

	// The faction's tier, its debt, conflicts and trade cargo space allow taking the offer.
	public bool CanTake()
	{
		if (debt || !IsAvailable() || !faction) return false;
		if (faction.GetTier() < level || faction.GetDebt() > 0) return false;
		if (HasConflictingTask()) return false;
		return goodsList == null || GetStackCount() <= game.caravan.cargo.GetFreeSlots();
	}

	// Trade goods are turned in at the destination; other jobs when ready, there.
	public bool CanTurnIn()
	{
		if (!IsActive() || IsPassengerTask()) return false;
		Node cur = game.caravan.curNode;
		if (IsTradeTask()) return destNode && cur == destNode;
		return status == TaskStatus.Ready && (!destNode || cur == destNode);
	}

	public bool CanGiveUp() => IsActive() && !IsPassengerTask();

	public bool CanPayDebt() => debt && faction && faction.GetDebt() > 0 && game.caravan.GetMoney() >= faction.GetDebt();

	/// <summary>
	/// The offer leaves the settlement for the caravan's tasks: the faction is met, trade goods are
	/// loaded and a job's passengers come aboard when the job asks for it.
	/// </summary>
	public void Take()
	{
		game.caravan.curNode.GetTaskInstances().Remove(this);
		game.caravan.taskHolder.Add(this);
		Pick();
		if (faction && !faction.IsMet()) faction.Meet();
		if (IsTradeTask())
			foreach (GoodsQty goodsQty in goodsList) game.caravan.cargo.Add(goodsQty.goods, goodsQty.GetQty(), false, 0, 0, true);
		UpdatePassenger();
		Log("Task taken: ");
	}

	/// <summary>
	/// Delivers the trade goods (the missing ones are paid for), then pays the commission and the
	/// reputation of the deadline met; the opponent's faction takes it ill.
	/// </summary>
	public void TurnIn()
	{
		DeliverTime time = GetDeliverTime(Today);
		int penalty = 0;
		if (IsTradeTask())
			foreach (GoodsQty goodsQty in goodsList)
			{
				int removed = game.caravan.cargo.Remove(goodsQty.goods, goodsQty.GetQty(), true);
				penalty += (goodsQty.GetQty() - removed) * goodsQty.val;
			}
		if (opposingFactionForRep) opposingFactionForRep.AddReputation(GetOpposingFactionReputation());
		End(TaskStatus.Completed, GetContractCommission(time), penalty, GetContractReputation(time), "Task completed: ");
	}

	/// <summary>
	/// The task fails: its compensation (plus extraPenalty) is charged and the faction's reputation
	/// lost; given up it costs only the reputation offered. Silent leaves no log row.
	/// </summary>
	public void Fail(bool giveUp, bool silent, int extraPenalty)
	{
		if (!IsActive()) return;
		End(TaskStatus.Failed, 0, GetTotalPenalty() + extraPenalty, -GetReputationPenalty(giveUp), silent ? null : giveUp ? "Task given up: " : "Task failed: ");
	}

	public void GiveUp() => Fail(true, false, 0);

	public void PayDebt()
	{
		if (!CanPayDebt()) return;
		int amount = faction.GetDebt();
		game.caravan.AddMoney(-amount);
		faction.AddDebt(-amount);
		Log("Debt paid: ");
	}

	void End(TaskStatus endStatus, int pay, int penalty, int reputation, string log)
	{
		status = endStatus;
		finishedDaystamp = Today;
		read = false;
		paidPayment = pay;
		paidPenalty = penalty;
		gainedReputation = reputation;
		if (pay > 0) game.caravan.AddMoney(pay);
		// What the caravan cannot pay is owed to the faction.
		int paid = Mathf.Min(penalty, Mathf.Max(0, game.caravan.GetMoney()));
		if (paid > 0) game.caravan.AddMoney(-paid);
		if (penalty > paid && faction) faction.AddDebt(penalty - paid);
		if (faction && reputation != 0) faction.AddReputation(reputation);
		ReleasePassenger();
		if (log != null) Log(log);
	}

	void Log(string text)
	{
		GameLogUI.Add(GameLogType.Faction, text + FormatTitle() + (faction ? " (" + faction.GetName(false) + ")" : ""), "task_" + uid);
	}

	//
	// Passengers of a mercenary job
	//

	/// <summary>
	/// The job's group is aboard while its status is within what its passenger use asks (e.g.
	/// AddPrepReady: from PrepReady on).
	/// </summary>
	void UpdatePassenger()
	{
		if (!IsMercenaryTask() || !passenger || !mercenaryTask || !IsActive()) return;
		passenger.taskInstance = this;
		bool aboard = false;
		switch (mercenaryTask.GetPassengerUse())
		{
			case PassengerUse.AddAssigned: aboard = true; break;
			case PassengerUse.AddPrepReady: aboard = status >= TaskStatus.PrepReady; break;
			case PassengerUse.AddReady: aboard = status >= TaskStatus.Ready; break;
			case PassengerUse.AddAssignedRemovePrepReady: aboard = status < TaskStatus.PrepReady; break;
			case PassengerUse.AddAssignedRemoveReady: aboard = status < TaskStatus.Ready; break;
			case PassengerUse.AddPrepReadyRemoveReady: aboard = status == TaskStatus.PrepReady; break;
		}
		bool onboard = game.caravan.passengerHolder.Find(passenger);
		if (aboard && !onboard) game.caravan.passengerHolder.Add(passenger, false, true);
		else if (!aboard && onboard) SetAshore();
		passenger.taskInstance = this;
	}

	// The group leaves and is free again.
	void ReleasePassenger()
	{
		if (!IsMercenaryTask() || !passenger) return;
		if (game.caravan.passengerHolder.Find(passenger)) SetAshore();
		if (passenger.taskInstance == this) passenger.taskInstance = null;
	}

	// Leaving the holder drops the tasks of a group; this task is not one of those.
	void SetAshore()
	{
		Passenger group = passenger;
		passenger = null;
		game.caravan.passengerHolder.Remove(group);
		passenger = group;
	}
}
