using System;

/// <summary>
/// A container made during play: its uid and the goods or item it holds, whole and partial.
/// </summary>
[Serializable]
public class ContainerTempSave
{
	public string uid;
	public string goods;
	public string item;
	public int num;
	public float partial;

	public ContainerTempSave(Container container)
	{
		uid = container.GetUID();
		goods = container.goodsId;
		item = container.itemId;
		num = container.num;
		partial = container.partial;
	}
}
