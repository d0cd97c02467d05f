using System;

/// <summary>
/// An owned copy of an equipment, by UID, with its filled and mounted flags.
/// </summary>
[Serializable]
public class EquipmentSlotSave
{
	public string equipment;
	public bool filled;
	public bool mounted;

	public EquipmentSlotSave(EquipmentSlot slot)
	{
		equipment = slot.equipment ? slot.equipment.GetID() : "";
		filled = slot.filled;
		mounted = slot.mounted;
	}
}
