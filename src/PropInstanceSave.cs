/*
 * Captures a property instance's UID, prop, value, minimum and min/max change into serializable
 * fields, read once at construction through the instance's own accessors.
 */
using System;

[Serializable]
public class PropInstanceSave
{
    public string propuid;
    public Prop prop;
    public int val;
    public int min;
    public int minchange;
    public int maxchange;

    /// <summary>
    /// A null propInstance or a null property makes this constructor throw NullReferenceException.
    /// </summary>
    public PropInstanceSave(PropInstance propInstance)
    {
        propuid = propInstance.property.GetUID();
        prop = propInstance.property.prop;
        val = propInstance.CloneVal();
        min = propInstance.CloneMin();
        minchange = propInstance.GetMinChange();
        maxchange = propInstance.GetMaxChange();
    }
}
