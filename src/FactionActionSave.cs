/*
 * Snapshots a FactionAction for saving. It stores the faction as its UID, or "" when unset, and
 * copies the three values, the delay and the flags unchanged.
 */
using UnityEngine;

// Save / load state of FactionAction
[System.Serializable]
public class FactionActionSave
{
	public string faction;
	public int value;
	public int value2;
	public int rvalue;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;

	public FactionActionSave(FactionAction faction)
	{
		this.faction = faction.faction ? faction.faction.GetUID() : "";
		this.value = faction.value;
		this.value2 = faction.value2;
		this.rvalue = faction.rvalue;
		this.afterdays = faction.afterdays;
		this.remove = faction.remove;
		this.hide = faction.hide;
		this.random = faction.random;
	}
}
