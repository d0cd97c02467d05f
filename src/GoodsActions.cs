/*
 * Describes goods-related event actions and the quantity lists that they and the cargo code work
 * on. GoodsAction is rebuilt from a save by resolving goods by UID and copying each saved row into
 * its own list. GoodsQty keeps a whole quantity and a fractional one side by side. Its static
 * helpers merge, subtract, prune and total lists of rows keyed by goods, so a list filled only
 * through Add holds one row per goods. CargoSlot is one cell of a grid, copied from another slot
 * or loaded from a save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Event action on goods: either a single goods with value fields, or a list of goods and
/// quantities held privately and reached through the getter and setter.
/// </summary>
[System.Serializable]
public class GoodsAction
{
    public Goods              goods;
    public int                value;       //value for directed actions like gold transaction, +-50 gold
    public int                value2;      //additional value
    public int                rvalue;      //generated value via event var
    public ValueType          type;

    public int                minchange; //range for market qty change
    public int                maxchange; //range for market qty change
    public int                afterdays;  //0, must be put into stash or market automatically or later. Negative - remove goods. Positive - delayed delivery or removal
    public bool               remove;     //event removes goods - var value determines amount to remove
    public bool               hide;       //event removes from unread action if player already manually read text
    public bool               random;     //action occurs by random chance
    public bool               nostash;    //prevent putting extra goods into cargo slots
    public bool               dostash;
                
    public MarketBlock        marketBlock;

    /// <summary>
    /// Stays null after the parameterless constructor until SetGoodsQtyList is called; Format
    /// checks for that.
    /// </summary>
    private List<GoodsQty>    goodsList;

    public GoodsAction()
    {
    }
    
    public GoodsAction(GoodsActionSave save)
    {
        goods          = Goods.FindByUID(save.goods);
        value          = save.value;
        value2         = save.value2;
        rvalue         = save.rvalue;
        type           = save.type;
        minchange      = save.minchange;
        maxchange      = save.maxchange;
        afterdays      = save.afterdays;
        remove         = save.remove;
        hide           = save.hide;
        nostash        = save.nostash;
        dostash        = save.dostash;
        random         = save.random;
        marketBlock    = save.marketBlock;
        // A fresh list is built, and each saved row becomes a new GoodsQty with its goods resolved
        // by UID.
        goodsList      = new List<GoodsQty>();
        foreach (GoodsQtySave gq in save.goodsList) goodsList.Add(new GoodsQty(gq));
    }

    public string Format()
    {
        // Builds a debug string from the goods name, then rvalue, then every listed goods and
        // quantity, in that order.
        string val = "";
        if (goods) val = val + "goods=" + goods.GetName();
        val = val + "value=" + rvalue.ToString();
        if (goodsList != null)
        {
            foreach (var g in goodsList)
            {
                val = val + "goods=" + g.goods.GetName() + " qty=" + g.qty.ToString() + ", ";
            }
        }
        return val;
    }

    /// <summary>
    /// Returns the list itself, so a caller that changes it changes this action.
    /// </summary>
    public List<GoodsQty> GetGoodsQtyList()
    {
        return goodsList;
    }

    /// <summary>
    /// Keeps the caller's list, not a copy.
    /// </summary>
    public void SetGoodsQtyList(List<GoodsQty> goodsList)
    {
        this.goodsList = goodsList;
    }
}

/// <summary>
/// Plain data carried by goods and package actions: a quantity, a price mode and a price rate.
/// </summary>
[System.Serializable]
public class MarketBlock
{
    public int       qty;
    public PriceMode mode;
    public int       priceRate;
}

/// <summary>
/// One row of a goods list. qty and floatqty are tracked apart and combined only in GetQty; val is
/// a per-unit value that GetQtyValue multiplies by the quantity.
/// </summary>
[System.Serializable]
public class GoodsQty
{
    public Goods goods;
    public int   qty;
    public float floatqty;
    public int   val;

    public GoodsQty(Goods goods, int qty, int val = 0)
    {
        this.goods = goods;
        this.qty = qty;
        this.floatqty = 0f;
        this.val = val;
    }

    /// <summary>
    /// Fractional row: the whole qty starts at zero, so GetQty reports only the truncated float
    /// part, for example 2 for 2.7.
    /// </summary>
    public GoodsQty(Goods goods, float qty, int val = 0)
    {
        this.goods = goods;
        this.qty = 0;
        this.floatqty = qty;
        this.val = val;
    }

    public GoodsQty(GoodsQty goodsQty)
    {
        this.goods = goodsQty.goods;
        this.qty = goodsQty.qty;
        this.floatqty = goodsQty.floatqty;
        this.val = goodsQty.val;
    }

    public GoodsQty(GoodsQtySave save)
    {
        goods    = Goods.FindByUID(save.goods);
        qty      = save.qty;
        floatqty = save.floatqty;
        val      = save.val;
    }

    /// <summary>
    /// Adds a container's goods, using num when it is positive and otherwise partial. Returns false
    /// when the container holds no goods or neither count is positive. As with every Add overload,
    /// true means a new row was appended.
    /// </summary>
    public static bool Add(ref List<GoodsQty> list, Container container)
    {
        if (!container.IsGoods()) return false;
        if (container.num > 0) return Add (ref list, container.goods, container.num);
        if (container.partial > 0)
        {
            return Add(ref list, container.goods, container.partial);
        }
        return false;
    }

    /// <summary>
    /// Merges into the first row with the same goods by summing qty, floatqty and val, and returns
    /// false. Otherwise it appends a copy, so the list never shares the caller's object, and
    /// returns true. A null input returns false.
    /// </summary>
    public static bool Add(ref List<GoodsQty> list, GoodsQty _goodsQty)
    {
        if (_goodsQty == null) return false;
        foreach (GoodsQty gq in list)
            if (gq.goods == _goodsQty.goods)
            {
                gq.qty += _goodsQty.qty;
                gq.floatqty += _goodsQty.floatqty;
                gq.val += _goodsQty.val;
                return false;
            }
        list.Add(new GoodsQty(_goodsQty));
        return true;
    }

    /// <summary>
    /// Ignores a goods that tests false and a zero quantity. A matching row gets qty and val added
    /// and the result is false; a negative qty is merged the same way and lowers the row. Otherwise
    /// a new row is appended and true is returned.
    /// </summary>
    public static bool Add(ref List<GoodsQty> list, Goods goods, int qty, int val = 0)
    {
        if (!goods || qty == 0) return false;
        foreach (GoodsQty gq in list)
            if (gq.goods == goods)
            {
                gq.qty += qty;
                gq.val += val;
                return false;
            }
        list.Add(new GoodsQty(goods, qty, val));
        return true;
    }

    /// <summary>
    /// Float counterpart that merges into floatqty only and leaves the whole qty untouched.
    /// Example: a row with qty 3 and floatqty 0.4, after adding 0.8, has floatqty 1.2 and GetQty 4.
    /// </summary>
    public static bool Add(ref List<GoodsQty> list, Goods goods, float qty, int val = 0)
    {
        if (!goods || qty == 0) return false;
        foreach (GoodsQty gq in list)
            if (gq.goods == goods)
            {
                gq.floatqty += qty;
                gq.val += val;
                return false;
            }
        list.Add(new GoodsQty(goods, qty, val));
        return true;
    }

    /// <summary>
    /// Takes qty from the whole quantity of each row for this goods in list order, leaves floatqty
    /// alone, then prunes empty rows. Returns true only when the full amount was found. Example:
    /// one row with qty 5 and a request of 8 ends at qty 0 with 3 still owed, so the result is
    /// false; Clean drops the row unless it has a float part.
    /// </summary>
    public static bool Remove(ref List<GoodsQty> list, Goods goods, int qty, int val = 0)
    {
        if (!goods) return false;
        int toRemove = qty;
        foreach (GoodsQty gq in list)
            if (gq.goods == goods)
            {
                // val is reduced only on the row that covers the rest of the request, not on rows
                // emptied along the way.
                if (gq.qty >= toRemove)
                {
                    gq.qty -= toRemove;
                    gq.val -= val;
                    toRemove = 0;
                }
                else
                {
                    toRemove -= gq.qty;
                    gq.qty = 0;
                }
            }
        Clean(ref list);
        return toRemove == 0;
    }

    /// <summary>
    /// Walks backwards so removal doesn't skip the next element. Rows with only a float quantity
    /// are kept.
    /// </summary>
    public static void Clean(ref List<GoodsQty> list)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            GoodsQty gq = list[i];
            if (gq.qty == 0 && gq.floatqty == 0) list.Remove(gq);
        }
    }

    /// <summary>
    /// Counts stacks row by row and rounds each row up, so rows are not pooled. Example: 25 units
    /// with stack size 10 take 3 stacks; with goods999 the divisor is 999, so they take 1. Rows
    /// without goods are skipped.
    /// </summary>
    public static int GetStackCount(ref List<GoodsQty> list, bool goods999 = false)
    {
        int count = 0;
        foreach (GoodsQty gq in list)
            if(gq.goods) count += (int)Mathf.Ceil((float)gq.GetQty() / (goods999 ? 999f : (float)gq.goods.GetStackSize()));
        return count;
    }

    /// <summary>
    /// Total of GetQty over the rows that have goods, with each row's float part truncated
    /// separately.
    /// </summary>
    public static int CountQty(ref List<GoodsQty> list)
    {
        int count = 0;
        foreach (GoodsQty gq in list)
            if(gq.goods) count += gq.GetQty();
        return count;
    }

    /// <summary>
    /// Quantity times the goods' Local price when marketPrice is set, otherwise times its Base
    /// price.
    /// </summary>
    public int GetWorth(bool marketPrice = false)
    {
        return 0 + GetQty() * goods.GetPrice(marketPrice ? PriceMode.Local : PriceMode.Base); ;
    }

    /// <summary>
    /// Same price choice summed over the list, with destNode passed through to GetPrice; rows
    /// without goods add nothing.
    /// </summary>
    public static int GetWorth(ref List<GoodsQty> list, bool marketPrice = false, Node destNode = null)
    {
        int count = 0;
        foreach (GoodsQty gq in list)
            if(gq.goods) count += gq.GetQty() * gq.goods.GetPrice(marketPrice ? PriceMode.Local : PriceMode.Base, destNode);
        return count;
    }

    /// <summary>
    /// Sums quantity times each row's own val, not a market price. Example: 4 units at val 10 plus
    /// 2 units at val 5 give 50.
    /// </summary>
    public static int GetQtyValue(ref List<GoodsQty> list)
    {
        int count = 0;
        foreach (GoodsQty gq in list)
            if(gq.goods) count += gq.GetQty() * gq.val;
        return count;
    }

    /// <summary>
    /// True when any row's goods is flagged contraband; the loop visits every row.
    /// </summary>
    public static bool HasContraband(ref List<GoodsQty> list)
    {
        bool has = false;
        foreach (GoodsQty gq in list)
            if (gq.goods.contraband) has = true;
        return has;
    }

    public string GetName()
    {
        return goods.GetName();
    }

    public int GetQty()
    {
        // Example: qty 3 with floatqty 2.7 gives 5.
        return qty + (int)floatqty;
    }

    public int GetValue()
    {
        return val;
    }

    /// <summary>
    /// Overwrites val on every row for this goods and adds nothing when no row matches.
    /// </summary>
    public static void SetValue(ref List<GoodsQty> list, Goods goods, int val)
    {
        foreach (GoodsQty gq in list)
            if (gq.goods == goods)
                gq.val = val;
    }
    /// <summary>
    /// Concatenates quantity and name for each row, with no separator between rows.
    /// </summary>
    public static string GetContent(ref List<GoodsQty> list)
    {
        string content = "";
        foreach (GoodsQty gq in list)
            content += gq.GetQty().ToString() + " " + gq.goods.GetName();
        return content;
    }
}

/// <summary>
/// One cell of the cargo grid at x, y. It holds a goods and a quantity plus availability, stash,
/// extra and offer flags. A new slot starts unavailable and empty.
/// </summary>
public class CargoSlot
{
    public bool   wasAvail; //was available before battle, to restore later if needed
    public bool   avail;
    public bool   stash;  //may hvae persistent contraband
    public bool   extra;
    public Goods  goods;
    public int    qty;
    public int    x, y;
    public bool   offer;

    public CargoSlot(int x, int y)
    {
        avail = false;
        stash = false;
        extra = false;
        goods = null;
        qty = 0;
        this.x = x;
        this.y = y;
        offer = false;
    }

    /// <summary>
    /// Copies every field except wasAvail, which starts false.
    /// </summary>
    public CargoSlot(CargoSlot from)
    {
        avail = from.avail;
        stash = from.stash;
        extra = from.extra;
        goods = from.goods;
        qty = from.qty;
        x = from.x;
        y = from.y;
        offer = from.offer;
    }

    /// <summary>
    /// Overwrites this slot's fields, position included, from another slot; wasAvail keeps its
    /// current value.
    /// </summary>
    public void LoadSlot(CargoSlot slot)
    {
        avail = slot.avail;
        stash = slot.stash;
        extra = slot.extra;
        goods = slot.goods;
        qty   = slot.qty;
        x     = slot.x;
        y     = slot.y;
        offer = slot.offer;
    }

    /// <summary>
    /// Loads from a save and resolves goods by UID. When the resolved goods tests false, qty is set
    /// to 0, so a count is never kept without goods.
    /// </summary>
    public void LoadSlot(CargoSlotSave slot)
    {
        avail = slot.avail;
        stash = slot.stash;
        extra = slot.extra;
        goods = Goods.FindByUID(slot.goods);
        qty =  goods ? slot.qty : 0;
        x = slot.x;
        y = slot.y;
        offer = slot.offer;
    }
}
