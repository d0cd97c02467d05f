/*
 * Serializable camp record for one property: a quantity, a consumption figure and daily and total
 * upkeep, all starting at zero.
 */
using System;
using UnityEngine;

[Serializable]
public class CampCrew
{
    public Prop prop;
    public int qty;
    public int upkeepToday;
    public int upkeepSum;
    public int consumption;
    public CampCrew(Prop prop)
    {
        this.prop = prop;
        qty = 0;
        upkeepToday = 0;
        upkeepSum = 0;
        consumption = 0;
    }
}
