using System;

/// <summary>
/// A property and a quantity.
/// </summary>
[Serializable]
public class PropQtySave
{
	public Prop prop;
	public int qty;

	public PropQtySave(PropQty propQty)
	{
		prop = propQty.prop;
		qty = propQty.qty;
	}
}
