using System.Collections.Generic;

/// <summary>
/// One of a character's gear slots (idx) and the gear item worn in it, which is the same UniGear
/// object as the item's inventory slot.
/// </summary>
public class GearMountSlot
{
	public Character character;
	public int idx;
	public UniGear unigear;

	public GearMountSlot(Character character, int idx)
	{
		this.character = character;
		this.idx = idx;
	}

	/// <summary>
	/// The worn item is looked up in the loaded inventory by (wearer, gear, uid); a slot whose item
	/// is not there stays empty.
	/// </summary>
	public GearMountSlot(GearMountSlotSave save, Dictionary<(string, string, int), UniGear> map)
	{
		character = Character.FindByUID(save.character);
		idx = save.idx;
		if (save.gear.Length > 0) map.TryGetValue((save.mountchar, save.gear, save.gearuid), out unigear);
	}
}
