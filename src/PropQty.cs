/*
 * Pairs a Prop with a count. Add merges into an existing entry and drops it when it reaches zero,
 * and Get sums every entry for a prop, returning 0 when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PropQty
{
    public Prop prop;
    public int qty;

    public PropQty(PropQtySave save)
    {
        this.prop = save.prop;
        this.qty = save.qty;
    }

    public PropQty(Prop prop, int qty)
    {
        this.prop = prop;
        this.qty = qty;
    }

    public static void Add(ref List<PropQty> propQtyList, Prop prop, int qty)
    {
        foreach (PropQty v in propQtyList)
            if (v.prop == prop)
            {
                v.qty += qty;

                // Removing and then returning at once keeps the foreach from advancing over the
                // changed list.
                if (v.qty == 0)
                    propQtyList.Remove(v);

                return;
            }

        propQtyList.Add(new PropQty(prop, qty));
    }

    public static int Get(ref List<PropQty> propQtyList, Prop prop)
    {
        int qty = 0;
        foreach (PropQty v in propQtyList)
            if (v.prop == prop)
                qty += v.qty;

        return qty;
    }
}
