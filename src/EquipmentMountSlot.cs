/// <summary>
/// A place to mount equipment: a category and an index within it, locked until a role or the
/// defaults open it. slotuid matches snapshot copies back to their mount.
/// </summary>
public class EquipmentMountSlot
{
	public int slotuid;
	public EquipmentCategory category;
	public int slotIndex;
	public Equipment equipment;
	public bool unlocked;

	public EquipmentMountSlot(EquipmentCategory category, int slotIndex)
	{
		slotuid = EquipmentHolder.slotuid++;
		this.category = category;
		this.slotIndex = slotIndex;
	}

	public EquipmentMountSlot(EquipmentMountSlot from)
	{
		slotuid = from.slotuid;
		category = from.category;
		slotIndex = from.slotIndex;
		equipment = from.equipment;
		unlocked = from.unlocked;
	}

	// The holder finds the mount by category and index; the save gives what sits in it.
	public void Load(EquipmentMountSlotSave save)
	{
		equipment = Equipment.FindByUID(save.equipment);
		unlocked = save.unlocked;
	}
}
