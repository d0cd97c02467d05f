/*
 * Adds up quantities per prop and per goods in two lists, keeping one entry per key. Register
 * finds an existing entry by linear search and adds to it, or appends a new one. For example,
 * registering Worker 3 and then Worker -1 leaves one Worker entry of 2.
 */
using System.Collections.Generic;

public class PropStat{
    public List<PropQty> propList;
    public List<GoodsQty> cargoList;

    public PropStat(){
        propList = new List<PropQty>();
        cargoList = new List<GoodsQty>();
    }

    private PropQty FindProp(Prop prop){
        foreach(PropQty p in propList) if(p.prop == prop) return p;
        return null;
    }

    private GoodsQty FindCargo(Goods goods){
        foreach(GoodsQty g in cargoList) if(g.goods == goods) return g;
        return null;
    }

    public void Register(Prop prop, int qty){
        PropQty p = FindProp(prop);
        if(p == null){
            p = new PropQty(prop, qty);
            propList.Add(p);
        } else p.qty += qty;       
    }

    public void Register(Goods goods, int qty){
        GoodsQty g = FindCargo(goods);
        if(g == null){
            g = new GoodsQty(goods, qty);
            cargoList.Add(g);
        } else g.qty += qty;
    }
}
