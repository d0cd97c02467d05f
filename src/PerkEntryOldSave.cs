using System;

/// <summary>
/// A leader perk as older saves kept it: the perk and its level.
/// </summary>
[Serializable]
public class PerkEntryOldSave
{
	public string perk;
	public int level;
}
