/*
 * Collects goods while their prices fit a fixed total worth. Add rejects null goods or goods that
 * would push remainWorth below 0. For example, with a total of 10, prices 4, 4 and 4 accept two
 * and leave 2. The same goods may be added more than once.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoodsWorth
{
  public List<Goods> goodsList;
  public int remainWorth;

  public GoodsWorth(int totalWorth)
  {
    this.goodsList = new List<Goods>();
    this.remainWorth = totalWorth;
  }

  public bool Add(Goods goods)
  {
    if (!(bool) (Object) goods || this.remainWorth - goods.price < 0)
      return false;
    this.goodsList.Add(goods);
    this.remainWorth -= goods.price;
    return true;
  }
}
