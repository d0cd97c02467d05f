using System;

/// <summary>
/// An item held and how many, the item by UID.
/// </summary>
[Serializable]
public class ItemSlotSave
{
	public string item;
	public int qty;

	public ItemSlotSave(ItemSlot slot)
	{
		item = slot.item ? slot.item.GetID() : "";
		qty = slot.qty;
	}
}
