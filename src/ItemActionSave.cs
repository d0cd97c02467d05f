/*
 * Snapshots an ItemAction for saving. The item reference becomes its ID from GetID, or "" when
 * unset. The values, type, change range, delay, flags and marketBlock are copied unchanged.
 */
using UnityEngine;

// Save / load state for ItemAction
[System.Serializable]
public class ItemActionSave
{
	public string item;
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

	public ItemActionSave(ItemAction item)
	{
		// Items are keyed by GetID, like gear and equipment, rather than by GetUID.
		this.item = item.item ? item.item.GetID() : "";
		this.value = item.value;
		this.value2 = item.value2;
		this.rvalue = item.rvalue;
		this.type = item.type;
		this.minchange = item.minchange;
		this.maxchange = item.maxchange;
		this.afterdays = item.afterdays;
		this.remove = item.remove;
		this.hide = item.hide;
		this.random = item.random;
		this.marketBlock = item.marketBlock;
	}
}
