using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A passenger group that settlements offer for passage. Each record is one group: it is rolled
/// (size, destination, fare) when offered, travels in the passenger holder, and after arriving,
/// expiring or leaving it rests until its next available day.
/// </summary>
public class Passenger : AirTableItem<Passenger>
{
	public string name;
	public string title;
	public string description;
	public string deliverMessage;           // %destination% is replaced by the destination's name
	public Rarity rarity = Rarity.Common;
	public string factionId;
	public MinMax reputation = new MinMax(0, 0);   // gained with the faction on arrival
	public MinMax passengers = new MinMax(1, 1);
	public MinMax fighters = new MinMax(0, 0);
	public int defaultConsumption = 1;     // supply per passenger
	public float workforce;                // per passenger
	public float workforceNeed;            // per passenger
	public int combatStrength;             // per fighter
	public int defense;                    // per fighter
	public bool alternateDisembark;
	public string dependencyId;
	public List<string> sourceNodeIds = new List<string>();        // empty: any settlement
	public List<string> destinationNodeIds = new List<string>();   // empty: any other settlement

	public bool singlepreview;
	public TaskInstance taskInstance;

	int passengerCount;
	int fighterCount;
	// Nodes are scene objects made again with the map, so they are kept by uid
	string sourceNodeUid;
	string destNodeUid;
	int distance;
	int payment;
	int tip;
	int pickDayStamp;
	int expireDayStamp;
	int nextAvailDayStamp;
	JournalMarker marker;
	Faction factionCache;
	Dependency dependencyCache;
	static Sprite icon, iconGray;

	public Faction faction { get { if (factionCache == null) factionCache = Faction.FindByUID(factionId); return factionCache; } }
	Dependency dependency { get { if (dependencyCache == null) dependencyCache = Dependency.FindByUID(dependencyId); return dependencyCache; } }
	static int Today => Game.game.calendar.GetDayStamp();
	Node destNode => Node.FindByUID(destNodeUid);

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public string GameName() => GetTitle();
	public string GetFullName() => GetTitle() + " (" + passengerCount + ")";

	public static void LoadIcons()
	{
		icon = Game.LoadSprite("Crew/Icons/", "passenger");
		iconGray = Game.LoadSprite("Crew/Icons/", "passenger-gray");
	}

	public static Sprite GetIcon() => icon;
	public static Sprite GetIconGray() => iconGray;

	public override bool IsAvailable() => IsAvailable(false);

	/// <summary>
	/// A group travelling, bound to a task or resting is not available; an offer also needs a
	/// rarity that mansios offer and a current node the group may start from.
	/// </summary>
	public bool IsAvailable(bool offer)
	{
		if (Game.game.caravan.passengerHolder.Find(this) || taskInstance != null) return false;
		if (nextAvailDayStamp > Today) return false;
		if (dependency && !dependency.IsMet(null, null)) return false;
		if (offer)
		{
			if (rarity == Rarity.EventOnly || rarity == Rarity.FactionOnly) return false;
			Node cur = Game.game.caravan.curNode;
			if (sourceNodeIds.Count > 0 && (!cur || !sourceNodeIds.Contains(cur.GetUID()))) return false;
		}
		return true;
	}

	/// <summary>
	/// Rolls the group for an offer at the current node: its size, fighters and a reachable
	/// destination with distance, fare, tip and last day. Fails when no destination qualifies.
	/// </summary>
	public bool Randomize()
	{
		Node source = Game.game.caravan.curNode;
		if (!source) return false;
		List<Node> candidates = new List<Node>();
		foreach (Node node in destinationNodeIds.Count > 0 ? destinationNodeIds.ConvertAll(id => Node.FindByUID(id)) : Node.GetPool())
		{
			if (!node || node == source || !node.IsSettlement() || !Game.build.TestAccess(node.access)) continue;
			if (source.GetMovementDistanceFrom(node) > 0) candidates.Add(node);
		}
		if (candidates.Count == 0) return false;
		RollGroup();
		Node dest = candidates[Game.GetRandom(0, candidates.Count)];
		sourceNodeUid = source.GetUID();
		destNodeUid = dest.GetUID();
		distance = source.GetMovementDistanceFrom(dest);
		payment = PassengerTweak.GetPayment(passengerCount, defaultConsumption, distance);
		tip = PassengerTweak.GetTip(payment, defaultConsumption, distance, out _, out _);
		// Twice the travel days plus a few days of slack
		int days = Mathf.CeilToInt(distance / (float)MarketTweak.MovementPointPerDays);
		expireDayStamp = Today + 2 * days + 5;
		pickDayStamp = 0;
		return true;
	}

	/// <summary>
	/// Rolls the group's size for a mercenary task, which brings its own destination and pay; a
	/// group already travelling or resting cannot be used. Initialize, which the caller runs next,
	/// keeps the size and sets the fighters from it.
	/// </summary>
	public bool RandomizeForTask(TaskInstance task)
	{
		if (task == null || !IsAvailable(false)) return false;
		passengerCount = Mathf.Max(1, passengers.GetRandomInt());
		return true;
	}

	void RollGroup()
	{
		passengerCount = Mathf.Max(1, passengers.GetRandomInt());
		fighterCount = Mathf.Clamp(fighters.GetRandomInt(), 0, passengerCount);
	}

	/// <summary>
	/// Clears the journey and the task link; the group's fighters are back to its usual strength.
	/// </summary>
	public void Initialize()
	{
		if (passengerCount == 0) passengerCount = Mathf.Max(1, passengers.iMin);
		fighterCount = Mathf.Clamp(fighters.GetMiddleInt(), 0, passengerCount);
		sourceNodeUid = destNodeUid = null;
		distance = payment = tip = 0;
		pickDayStamp = expireDayStamp = 0;
		marker = null;
		taskInstance = null;
		singlepreview = false;
	}

	public void Load(PassengerSave save)
	{
		passengerCount = save.passengers;
		fighterCount = save.fighters;
		sourceNodeUid = save.sourceNode;
		destNodeUid = save.destNode;
		distance = save.distance;
		payment = save.payment;
		tip = save.tip;
		pickDayStamp = save.pickDayStamp;
		expireDayStamp = save.expireDayStamp;
		nextAvailDayStamp = save.nextAvailDayStamp;
		if (destNode) AddMarker();
	}

	// Taken aboard
	public void Pick()
	{
		pickDayStamp = Today;
		if (string.IsNullOrEmpty(sourceNodeUid) && Game.game.caravan.curNode) sourceNodeUid = Game.game.caravan.curNode.GetUID();
	}

	public void CalculateNextAvailDayStamp(int daystamp)
	{
		int days = PassengerTweak.CommonCoolDownDays;
		if (rarity == Rarity.Rare) days = PassengerTweak.RareCoolDownDays;
		else if (rarity == Rarity.VeryRare) days = PassengerTweak.VeryRareCoolDownDays;
		nextAvailDayStamp = daystamp + days;
	}

	public int GetPassengers() => passengerCount;
	public int GetFighters() => fighterCount;
	public void ChangeFighters(int change) => fighterCount = Mathf.Clamp(fighterCount + change, 0, passengerCount);
	public int GetConsumption(bool total = true) => total ? defaultConsumption * passengerCount : defaultConsumption;
	public float GetWorkforceFloat() => workforce * passengerCount;
	public float GetWorkforceNeedFloat() => workforceNeed * passengerCount;
	public int GetCombatStrength(bool total = true) => total ? combatStrength * fighterCount : combatStrength;
	public int GetDefense(bool total = true) => total ? defense * fighterCount : defense;

	public Node GetSourceNode() => Node.FindByUID(sourceNodeUid);
	public Node GetDestNode() => destNode;
	public Node GetDestinationNode() => destNode;
	public Node GetMarkerNode() => destNode;
	public bool HasDestination() => destNode;
	public int GetDistance() => distance;
	public int GetPayment() => payment;
	public int GetTip() => tip;
	public int GetTipMinRate() { GetTipRates(out int min, out _); return min; }
	public int GetTipMaxRate() { GetTipRates(out _, out int max); return max; }

	// The tip's percent range for this fare; the rolled tip itself is the one of Randomize.
	void GetTipRates(out int min, out int max) => PassengerTweak.GetTip(payment, defaultConsumption, distance, out min, out max);
	public int GetPickDayStamp() => pickDayStamp;
	public int GetExpireDayStamp() => expireDayStamp;
	public int GetNextAvailDayStamp() => nextAvailDayStamp;
	public string GetExpires() => expireDayStamp > 0 ? Game.game.calendar.FormatDate("j M", expireDayStamp) : "-";

	public void AddMarker()
	{
		Node dest = destNode;
		marker = dest ? new JournalMarker(dest, 0, JournalMarkerType.Fix) : null;
	}

	public JournalMarker GetMarker() => marker;

	public string GetDeliverName(bool withCount, bool withDestination)
	{
		string s = withCount ? GetFullName() : GetTitle();
		Node dest = destNode;
		if (withDestination && dest) s += " to " + dest.GetName();
		return s;
	}

	public string GetDeliverMessage()
	{
		string s = string.IsNullOrEmpty(deliverMessage) ? description : deliverMessage;
		Node dest = destNode;
		return (s ?? "").Replace("%destination%", dest ? dest.GetName() : "?");
	}

	public string GetTopLine() => GetFullName() + " - " + Game.game.caravan.FormatMoneySingle(payment);

	public string GetBottomLine(int idx)
	{
		Node dest = destNode;
		string s = dest ? "To " + dest.GetName() + " (" + distance + " MP)" : "";
		s += ", until " + GetExpires();
		if (fighterCount > 0) s += ", " + fighterCount + " fighters";
		return s;
	}

	// A group the caravan took on its own can be asked to leave; one of a task cannot.
	public bool CanLeave() => Game.game.caravan.passengerHolder.Find(this) && taskInstance == null;

	public void Leave() => Game.game.caravan.passengerHolder.Remove(this);

	/// <summary>
	/// Travelling groups whose destination is the caravan's current node.
	/// </summary>
	public static List<Passenger> GetArrivedPassengers()
	{
		List<Passenger> result = new List<Passenger>();
		Node cur = Game.game.caravan.curNode;
		foreach (Passenger passenger in Game.game.caravan.passengerHolder.GetPassengers())
			if (cur && passenger.destNodeUid == cur.GetUID() && passenger.taskInstance == null) result.Add(passenger);
		return result;
	}

	/// <summary>
	/// Arrived groups pay their fare and tip, give their faction reputation and disembark.
	/// </summary>
	public static void LeavePassengers()
	{
		foreach (Passenger passenger in GetArrivedPassengers())
		{
			Game.game.caravan.AddMoney(passenger.payment + passenger.tip);
			if (passenger.faction) passenger.faction.AddReputation(passenger.reputation.GetRandomInt());
			Game.game.caravan.passengerHolder.Remove(passenger);
		}
	}

	public static List<Passenger> GetExpiredPassengers()
	{
		List<Passenger> result = new List<Passenger>();
		foreach (Passenger passenger in Game.game.caravan.passengerHolder.GetPassengers())
			if (passenger.taskInstance == null && passenger.expireDayStamp > 0 && passenger.expireDayStamp < Today) result.Add(passenger);
		return result;
	}

	// Expired groups leave without paying.
	public static void ExpirePassengers()
	{
		foreach (Passenger passenger in GetExpiredPassengers()) Game.game.caravan.passengerHolder.Remove(passenger);
	}
}
