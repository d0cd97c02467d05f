using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A quantity of one goods or one item, handed out as a reward or a starting package. Temporary
/// containers are made during play, numbered by tempUID, and kept outside the table's pool.
/// </summary>
public class Container : AirTableItem<Container>
{
	public string description;
	public string goodsId;
	public string itemId;
	public int num;
	public float partial;

	public static int tempUID;
	static List<Container> temporaryPool = new List<Container>();

	Goods goodsCache;
	Item itemCache;

	public Goods goods { get { if (goodsCache == null) goodsCache = Goods.FindByUID(goodsId); return goodsCache; } }
	public Item item { get { if (itemCache == null) itemCache = Item.FindByUID(itemId); return itemCache; } }

	public bool IsGoods() => goods != null;
	public bool IsItem() => item != null;

	public string GetDescription()
	{
		if (!string.IsNullOrEmpty(description)) return description;
		string qty = num > 0 ? num.ToString() : partial.ToString("0.##");
		if (IsGoods()) return qty + " " + goods.GetTitle();
		if (IsItem()) return qty + " " + item.GetTitle();
		return "";
	}

	public string GetTooltip()
	{
		if (IsGoods()) return goods.GetTooltip(false);
		if (IsItem()) return item.GetTooltip();
		return "";
	}

	public static List<Container> GetTemporaryPool() => temporaryPool;

	public static void RemoveAllTemporary() => temporaryPool.Clear();

	public static Container LoadTemporary(ContainerTempSave save)
	{
		// CreateEntry registers the entry in the table's pool, so the pool is put back as it was.
		Container existing = FindByUID(save.uid);
		Container container = CreateEntry(save.uid);
		if (existing) pool[save.uid] = existing;
		else pool.Remove(save.uid);
		container.goodsId = save.goods;
		container.itemId = save.item;
		container.num = save.num;
		container.partial = save.partial;
		temporaryPool.Add(container);
		return container;
	}
}
