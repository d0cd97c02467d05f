/*
 * Snapshots an EquipmentAction for saving. The equipment reference becomes its ID from GetID, or
 * "" when unset. Amounts, change range, delay, flags and the marketBlock value are copied across
 * unchanged.
 */
using UnityEngine;

// Save / Load state of EquipmentAction
[System.Serializable]
public class EquipmentActionSave
{
	public string equipment;
	public int value;
	public ValueType type;
	public int minchange;
	public int maxchange;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;
	public MarketBlock marketBlock;

	public EquipmentActionSave(EquipmentAction equipment)
	{
		// Equipment is keyed by GetID, while character, faction and passenger references in the
		// sibling save types use GetUID.
		this.equipment = equipment.equipment ? equipment.equipment.GetID() : "";
		this.value = equipment.value;
		this.type = equipment.type;
		this.minchange = equipment.minchange;
		this.maxchange = equipment.maxchange;
		this.afterdays = equipment.afterdays;
		this.remove = equipment.remove;
		this.hide = equipment.hide;
		this.random = equipment.random;
		this.marketBlock = equipment.marketBlock;
	}
}
