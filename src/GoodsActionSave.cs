/*
 * A serializable snapshot of a GoodsAction. It copies the action's flags and numbers, stores the
 * goods as its ID string, and converts the goods quantity list into GoodsQtySave entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GoodsActionSave
{
  public string goods;
  public int value;
  public int value2;
  public int rvalue;
  public ValueType type;
  public int minchange;
  public int maxchange;
  public int afterdays;
  public bool remove;
  public bool hide;
  public bool random;
  public bool nostash;
  public bool dostash;
  public MarketBlock marketBlock;
  public List<GoodsQtySave> goodsList;

  public GoodsActionSave(GoodsAction goods)
  {
    // Unity's object-to-bool conversion treats a missing or destroyed goods as absent, which
    // stores an empty ID.
    this.goods = (bool) (UnityEngine.Object) goods.goods ? goods.goods.GetID() : "";
    this.value = goods.value;
    this.value2 = goods.value2;
    this.rvalue = goods.rvalue;
    this.type = goods.type;
    this.minchange = goods.minchange;
    this.maxchange = goods.maxchange;
    this.afterdays = goods.afterdays;
    this.remove = goods.remove;
    this.hide = goods.hide;
    this.nostash = goods.nostash;
    this.dostash = goods.dostash;
    this.random = goods.random;
    this.marketBlock = goods.marketBlock;
    // The list is always created, so an action without a goods list saves as empty rather than
    // null.
    this.goodsList = new List<GoodsQtySave>();
    if (goods.GetGoodsQtyList() == null)
      return;
    foreach (GoodsQty goodsQty in goods.GetGoodsQtyList())
      this.goodsList.Add(new GoodsQtySave(goodsQty));
  }
}
