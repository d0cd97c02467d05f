/*
 * Pairs a property name with a string value, which defaults to "0"; the copy constructor
 * duplicates both.
 */
using UnityEngine;

[System.Serializable]
public class EventVar
{
    public string prop;
    public string val;

    public EventVar(string prop, string val = "0")
    {
        this.prop = prop;
        this.val = val;
    }

    public EventVar(EventVar eventVar)
    {
        prop = eventVar.prop;
        val = eventVar.val;
    }
}
