using System;

/// <summary>
/// A perk held and its stored base level; effect levels are worked out again after loading.
/// </summary>
[Serializable]
public class PerkEntrySave
{
	public string perk;
	public int baselevel;

	public PerkEntrySave(PerkEntry entry)
	{
		perk = entry.perk ? entry.perk.GetUID() : "";
		baselevel = entry.GetBaseLevel(false);
	}
}
