using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A journal entry of the scripted content (PoolLoader): an objective (a quest with objective
/// children, up to three levels) or a quality (a counted value). Events change it through
/// JournalAction.
/// </summary>
public class Journal : AirTableItem<Journal>
{
	/// <summary>
	/// Running counters that order journals by when they were first assigned and last changed.
	/// </summary>
	public static int activeOrderCounter;
	public static int modifyOrderCounter;

	public string name = "";
	public string title = "";
	public string modtitle = "";
	public string qtytitle = "";
	public string description = "";
	public JournalType type;
	public string parentuid = "";
	public int order;
	/// <summary>
	/// Days from assignment to complete the objective; 0 is no limit.
	/// </summary>
	public int expiredays;
	public List<string> regionuids = new List<string>();
	public string markernode = "";
	public int markerrange;
	public JournalMarkerType markertype;

	public Journal parent;
	public List<Journal> children = new List<Journal>();

	public JournalObjective objective;
	public int quality;
	public bool read;
	public bool hidden;
	public int activeOrder;
	public int modifyOrder;
	public int assignDaystamp;
	JournalMarker marker;

	public override string GetName() => name;
	public override string GetTitle() => title;
	public string GetDescription() => description;
	public string GetQtyTitle() => qtytitle;

	public override void RunAfterSync(string jsonData)
	{
		parent = FindByUID(parentuid);
		if (parent) parent.children.Add(this);
	}

	public bool IsObjective() => type == JournalType.Objective;
	public bool IsQuality() => type == JournalType.Quality;
	public JournalObjective GetObjective() => objective;
	public int GetQuality() => quality;
	public bool IsCompleted() => objective == JournalObjective.Completed;
	public bool IsFailed() => objective == JournalObjective.Failed;
	/// <summary>
	/// Assigned or ready: the objective is under way.
	/// </summary>
	public bool IsAssigned() => objective == JournalObjective.Assigned || objective == JournalObjective.Ready;
	public override bool IsAvailable() => IsQuality() ? quality > 0 : objective != JournalObjective.None;
	public bool IsUnavailable() => !IsAvailable();
	public bool IsHidden() => hidden;
	public void Hide(bool hide) => hidden = hide;
	public bool IsRead() => read;
	public void MarkAsRead() => read = true;
	public int GetModifyOrderId() => modifyOrder;

	public string GetStatus() => IsQuality() ? "quality " + quality : objective.ToString();

	public string GetDebug() => GetName() + " [" + type + " " + GetStatus() + (hidden ? " hidden" : "") + (read ? "" : " unread") + "]";

	public int GetLevel() => parent ? parent.GetLevel() + 1 : 1;

	public Journal GetLevel1Journal() => parent ? parent.GetLevel1Journal() : this;

	public int GetExpireDayStamp() => expiredays > 0 && assignDaystamp > 0 ? assignDaystamp + expiredays : 0;

	public List<Region> GetRegions()
	{
		List<Region> regions = new List<Region>();
		foreach (string uid in regionuids)
		{
			Region region = Region.FindByUID(uid);
			if (region) regions.Add(region);
		}
		return regions;
	}

	/// <summary>
	/// The map marker of an objective with a marker node, made on first use.
	/// </summary>
	public JournalMarker GetMarker()
	{
		if (marker == null && markernode.Length > 0 && Node.FindByUID(markernode))
			marker = new JournalMarker { node = Node.FindByUID(markernode), range = markerrange, type = markertype };
		return marker;
	}

	public bool Search(string text) => title.ToLower().Contains(text.ToLower()) || description.ToLower().Contains(text.ToLower());

	public List<Journal> GetSortedChildren()
	{
		List<Journal> list = new List<Journal>(children);
		list.Sort((a, b) => a.order.CompareTo(b.order));
		return list;
	}

	public List<Journal> GetAllChildren()
	{
		List<Journal> list = new List<Journal>();
		foreach (Journal child in GetSortedChildren())
		{
			list.Add(child);
			list.AddRange(child.GetAllChildren());
		}
		return list;
	}

	public List<Journal> GetCompletedOrFailedChildrenInOrder()
	{
		List<Journal> list = children.FindAll(j => j.IsCompleted() || j.IsFailed());
		list.Sort((a, b) => a.modifyOrder.CompareTo(b.modifyOrder));
		return list;
	}

	public Journal GetNextChildAssignedOrReadyInOrder()
	{
		foreach (Journal child in GetSortedChildren()) if (child.IsAssigned()) return child;
		return null;
	}

	void Modified()
	{
		read = false;
		modifyOrder = ++modifyOrderCounter;
	}

	void SetObjective(JournalObjective value)
	{
		if (objective == value) return;
		objective = value;
		if (value == JournalObjective.None) return;
		if (activeOrder == 0)
		{
			activeOrder = ++activeOrderCounter;
			assignDaystamp = game != null ? game.calendar.GetDayStamp() : 0;
		}
		Modified();
	}

	/// <summary>
	/// Sets the objective; taking it away takes it from the children too, and giving one to an
	/// entry whose parent is not under way assigns the parent as well.
	/// </summary>
	public void UpdateObjectiveRecursive(JournalObjective value)
	{
		SetObjective(value);
		if (value == JournalObjective.None)
		{
			activeOrder = 0;
			assignDaystamp = 0;
			foreach (Journal child in children) child.UpdateObjectiveRecursive(JournalObjective.None);
		}
		else if (parent && parent.IsUnavailable()) parent.UpdateObjectiveRecursive(JournalObjective.Assigned);
	}

	public void UpdateQuality(int value)
	{
		if (value < 0) value = 0;
		if (quality == value) return;
		quality = value;
		Modified();
	}

	public void AddQuality(int value) => UpdateQuality(quality + value);

	/// <summary>
	/// A quality grows by value; an objective moves on one step (none, assigned, ready, completed).
	/// </summary>
	public void Increment(int value = 1)
	{
		if (IsQuality()) AddQuality(value);
		else if (objective == JournalObjective.None) UpdateObjectiveRecursive(JournalObjective.Assigned);
		else if (objective == JournalObjective.Assigned) UpdateObjectiveRecursive(JournalObjective.Ready);
		else if (objective == JournalObjective.Ready) UpdateObjectiveRecursive(JournalObjective.Completed);
	}

	/// <summary>
	/// Back to the state before the game touched it.
	/// </summary>
	public void Remove()
	{
		objective = JournalObjective.None;
		quality = 0;
		read = false;
		hidden = false;
		activeOrder = 0;
		modifyOrder = 0;
		assignDaystamp = 0;
		marker = null;
	}

	public static void RemoveAll()
	{
		foreach (Journal journal in pool.Values) journal.Remove();
	}

	public static List<Journal> GetAvailable()
	{
		List<Journal> list = new List<Journal>();
		foreach (Journal journal in pool.Values) if (journal.IsAvailable()) list.Add(journal);
		return list;
	}

	public static bool HasUnread()
	{
		foreach (Journal journal in pool.Values) if (journal.IsAvailable() && !journal.hidden && !journal.read) return true;
		return false;
	}

	public static void Load(JournalSave save)
	{
		Journal journal = FindByUID(save.journal);
		if (!journal) return;
		journal.objective = save.objective;
		journal.quality = save.quality;
		journal.read = save.read;
		journal.hidden = save.hidden;
		journal.activeOrder = save.activeOrder;
		journal.modifyOrder = save.modifyOrder;
		journal.assignDaystamp = save.assignDaystamp;
	}

	/// <summary>
	/// Saves older than version 23 could hold objectives under way below a parent that was not:
	/// such parents are assigned again.
	/// </summary>
	public static void FixHack()
	{
		foreach (Journal journal in pool.Values)
			if (journal.IsObjective() && journal.IsAvailable() && journal.parent && journal.parent.IsUnavailable())
				journal.parent.UpdateObjectiveRecursive(JournalObjective.Assigned);
	}
}
