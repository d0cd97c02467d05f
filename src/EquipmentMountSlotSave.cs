using System;

/// <summary>
/// A mount slot by category and index, the equipment in it by UID ("" when empty) and its lock.
/// </summary>
[Serializable]
public class EquipmentMountSlotSave
{
	public EquipmentCategory category;
	public int slotIndex;
	public string equipment;
	public bool unlocked;

	public EquipmentMountSlotSave(EquipmentMountSlot slot)
	{
		category = slot.category;
		slotIndex = slot.slotIndex;
		equipment = slot.equipment ? slot.equipment.GetID() : "";
		unlocked = slot.unlocked;
	}
}
