/// <summary>
/// One gear item in the inventory, with its own uid and the character wearing it.
/// </summary>
public class GearSlot
{
	public UniGear unigear;

	public GearSlot(Gear gear, int uid)
	{
		unigear = new UniGear(gear, uid, null);
	}

	public GearSlot(UniGear unigear)
	{
		this.unigear = unigear;
	}
}
