using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A text describing a mercenary task of one type, optionally only for given factions and
/// opposing factions. The day it was last used is kept in the save so texts take turns.
/// </summary>
public class MercenaryTaskFlavorText : AirTableItem<MercenaryTaskFlavorText>
{
	public MercenaryTaskType type;
	public string text;
	public List<string> factionIds = new List<string>();           // empty: any faction
	public List<string> opposingFactionIds = new List<string>();   // empty: any opposing faction

	public int lastUsedDayStamp;

	public void Load(MercenaryTaskFlavorTextSave save)
	{
		lastUsedDayStamp = save.lastUsedDayStamp;
	}
}
