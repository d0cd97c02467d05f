/*
 * Snapshots a GearAction for saving. The gear reference becomes its ID from GetID, or "" when
 * unset. The values, type, change range, delay, flags and marketBlock are copied as they stand.
 */
using UnityEngine;

// Save / load state for GearAction
[System.Serializable]
public class GearActionSave
{
	public string gear;
	public int value;
	public int value2;
	public int rvalue;
	public ValueType type;
	public int minchange;
	public int maxchange;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;
	public MarketBlock marketBlock;

	public GearActionSave(GearAction gear)
	{
		// Gear is keyed by GetID, not GetUID, in the same way as equipment and items.
		this.gear = gear.gear ? gear.gear.GetID() : "";
		this.value = gear.value;
		this.value2 = gear.value2;
		this.rvalue = gear.rvalue;
		this.type = gear.type;
		this.minchange = gear.minchange;
		this.maxchange = gear.maxchange;
		this.afterdays = gear.afterdays;
		this.remove = gear.remove;
		this.hide = gear.hide;
		this.random = gear.random;
		this.marketBlock = gear.marketBlock;
	}
}
