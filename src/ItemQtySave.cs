using System;

/// <summary>
/// An item quantity (whole and partial) with its value, the item by UID.
/// </summary>
[Serializable]
public class ItemQtySave
{
	public string item;
	public int qty;
	public float floatqty;
	public int val;
}
