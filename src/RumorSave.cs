using System;

/// <summary>
/// A rumor the caravan knows: the day it was learned and its read and archived flags.
/// </summary>
[Serializable]
public class RumorSave
{
	public string rumor;
	public int daystamp;
	public bool read;
	public bool archived;

	public RumorSave(Rumor rumor)
	{
		this.rumor = rumor.GetUID();
		daystamp = rumor.GetSortingDaystamp();
		read = rumor.IsRead();
		archived = rumor.IsArchived();
	}
}
