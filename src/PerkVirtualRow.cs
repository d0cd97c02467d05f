/*
 * Holds a single PerkEntry, set by the constructor.
 */
using TMPro;
using UnityEngine;

public class PerkVirtualRow
{
	public PerkVirtualRow(PerkEntry perkEntry)
	{
		this.perkEntry = perkEntry;
	}
	public PerkEntry perkEntry;
}
