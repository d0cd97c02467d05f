using System;

/// <summary>
/// A character's gear slot and the item worn in it, given by the keys the inventory item is found
/// by on load: wearer, gear and uid.
/// </summary>
[Serializable]
public class GearMountSlotSave
{
	public string character;
	public int idx;
	public string gear;
	public int gearuid;
	public string mountchar;

	public GearMountSlotSave(GearMountSlot slot)
	{
		character = slot.character ? slot.character.GetUID() : "";
		idx = slot.idx;
		UniGear unigear = slot.unigear;
		gear = unigear != null && unigear.gear ? unigear.gear.GetID() : "";
		gearuid = unigear != null ? unigear.uid : 0;
		mountchar = unigear != null && unigear.mountChar ? unigear.mountChar.GetUID() : "";
	}
}
