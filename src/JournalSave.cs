using System;

/// <summary>
/// The progress of a journal: objective, quality, read and hidden flags, its order counters and
/// the day it was assigned.
/// </summary>
[Serializable]
public class JournalSave
{
	public string journal;
	public JournalObjective objective;
	public int quality;
	public bool read;
	public bool hidden;
	public int activeOrder;
	public int modifyOrder;
	public int assignDaystamp;

	public JournalSave(Journal journal)
	{
		this.journal = journal.ID;
		objective = journal.objective;
		quality = journal.quality;
		read = journal.read;
		hidden = journal.hidden;
		activeOrder = journal.activeOrder;
		modifyOrder = journal.modifyOrder;
		assignDaystamp = journal.assignDaystamp;
	}
}
