/// <summary>
/// One owned copy of an equipment. An emptied slot keeps its equipment with filled off, so it can
/// be refilled; mounted tells that the copy sits in a mount slot. slotuid matches snapshot copies
/// back to their slot.
/// </summary>
public class EquipmentSlot
{
	public int slotuid;
	public Equipment equipment;
	public bool filled;
	public bool mounted;

	public EquipmentSlot(Equipment equipment, bool filled)
	{
		slotuid = EquipmentHolder.slotuid++;
		this.equipment = equipment;
		this.filled = filled;
	}

	// A snapshot copy keeps the slotuid of its slot.
	public EquipmentSlot(EquipmentSlot from)
	{
		slotuid = from.slotuid;
		equipment = from.equipment;
		filled = from.filled;
		mounted = from.mounted;
	}

	public EquipmentSlot(EquipmentSlotSave save)
	{
		slotuid = EquipmentHolder.slotuid++;
		equipment = Equipment.FindByUID(save.equipment);
		filled = save.filled;
		mounted = save.mounted;
	}
}
