/*
 * Serializable record of one CallingType condition: blockidx, type, the logic_not and logic_or
 * flags and value, all set from the constructor arguments with no validation.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CallingDependency
{
    public int blockidx;
    public bool logic_not;
    public bool logic_or;
    public CallingType type;
    public int value;

    public CallingDependency(int blockidx, CallingType type, bool logic_not, bool logic_or, int value)
    {
        this.blockidx = blockidx;
        this.type = type;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.value = value;
    }
}
