/*
 * Collects property and goods changes plus heal text for one HFType outcome, then applies them to
 * the caravan in Execute.
 */
using System.Collections.Generic;
using Vagrus;

public class HFResult
{
    public HFType type;
    public List<GoodsQty> goodsList;
    public List<PropQty> propList;
    public string healinfo;

    public HFResult(HFType type)
    {
        this.type = type;
        Reset();
    }

    public void Reset()
    {
        goodsList = new List<GoodsQty>();
        propList = new List<PropQty>();
        healinfo = "";
    }

    /// <summary>
    /// Properties go through AddProperty and goods through cargo.ForceAdd. The lists stay filled
    /// afterwards, so a second Execute applies them again unless Reset runs first.
    /// </summary>
    public void Execute()
    {
        foreach (PropQty pq in propList)
            Game.game.caravan.AddProperty(pq.prop, pq.qty);
        foreach (GoodsQty gq in goodsList)
            Game.game.caravan.cargo.ForceAdd(gq.goods, gq.qty);
    }

    public void Add(Prop prop, int qty)
    {
        // Zero property changes are dropped, so they never make HasResult true; goods are added
        // whatever the quantity.
        if (qty != 0)
            PropQty.Add(ref propList, prop, qty);
    }

    public void Add(Goods goods, int qty)
    {
        GoodsQty.Add(ref goodsList, goods, qty);
    }

    public void Add(string healinfo)
    {
        this.healinfo += healinfo;
    }

    public bool HasResult()
    {
        return ((goodsList.Count > 0) || (propList.Count > 0) || (healinfo.Length > 0));
    }

    public bool HasCargo()
    {
        return (goodsList.Count > 0);
    }
}
