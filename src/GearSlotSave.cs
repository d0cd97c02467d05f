using System;

/// <summary>
/// A gear item of the inventory: the gear, its own uid and the character wearing it, by UIDs.
/// </summary>
[Serializable]
public class GearSlotSave
{
	public string gear;
	public int gearuid;
	public string mountchar;

	public GearSlotSave(GearSlot slot)
	{
		UniGear unigear = slot.unigear;
		gear = unigear != null && unigear.gear ? unigear.gear.GetID() : "";
		gearuid = unigear != null ? unigear.uid : 0;
		mountchar = unigear != null && unigear.mountChar ? unigear.mountChar.GetUID() : "";
	}
}
