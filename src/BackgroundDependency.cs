/*
 * Serializable record of one BackgroundType condition, with the same five fields as the other
 * dependency records; the constructor copies each argument into its field unchanged.
 */
using System;
using UnityEngine;

[System.Serializable]
public class BackgroundDependency
{
    public int blockidx;
    public bool logic_not;
    public bool logic_or;
    public BackgroundType type;
    public int value;

    public BackgroundDependency(int blockidx, BackgroundType type, bool logic_not, bool logic_or, int value)
    {
        this.blockidx = blockidx;
        this.type = type;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.value = value;
    }
}
