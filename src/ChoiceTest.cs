/*
 * Serializable choice test data: chances, values, type, leader-only flag and chance modifiers.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChoiceTest
{
    public Chance chance;
    public Chance maxchance;
    public int value;
    public int maxvalue;
    public ChoiceTestType type;
    public bool onlyLeader;
    public List<ChanceModifier> chanceModifiers;

    public ChoiceTest() => Reset();

    /// <summary>
    /// Leaves type unchanged; other fields return to Unknown, zero, false or a fresh empty list.
    /// </summary>
    public void Reset()
    {
        chance = Chance.Unknown;
        maxchance = Chance.Unknown;
        value = 0;
        maxvalue = 0;
        chanceModifiers = new List<ChanceModifier>();
        onlyLeader = false;
    }
}
