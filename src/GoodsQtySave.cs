using System;

/// <summary>
/// A goods quantity (whole and partial) with its value, the goods by UID.
/// </summary>
[Serializable]
public class GoodsQtySave
{
	public string goods;
	public int qty;
	public float floatqty;
	public int val;

	public GoodsQtySave(GoodsQty goodsQty)
	{
		goods = goodsQty.goods ? goodsQty.goods.GetID() : "";
		qty = goodsQty.qty;
		floatqty = goodsQty.floatqty;
		val = goodsQty.val;
	}
}
