using System;

/// <summary>
/// One cargo grid cell by its position, with its flags and the goods in it by UID.
/// </summary>
[Serializable]
public class CargoSlotSave
{
	public int x;
	public int y;
	public bool avail;
	public bool stash;
	public bool extra;
	public string goods;
	public int qty;
	public bool offer;

	public CargoSlotSave(CargoSlot slot)
	{
		x = slot.x;
		y = slot.y;
		avail = slot.avail;
		stash = slot.stash;
		extra = slot.extra;
		goods = slot.goods ? slot.goods.GetID() : "";
		qty = slot.qty;
		offer = slot.offer;
	}
}
