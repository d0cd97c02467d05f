/*
 * Holds one modifier and applies it to an int, an IntRange value, a property instance or a caravan
 * property. The int overload of Apply does the work; the other overloads read the current value,
 * pass it through and write it back. A Function type is handled first and only for the "Unpaid"
 * custom name; after that a Method, when set, takes precedence over the type arithmetic.
 * ApplyChain folds a whole list of modifiers into one result.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModValue
{
    public int     value;   //straight change or percent
    public int     limit;   //remove limit, 0 = no limit
    public string  custom;  //function type
    public ModType type;
    public Method  method;

    public ModValue(int value = 0, ModType type = ModType.Unknown, int limit = 0, Method method = null)
    {
        this.value  = value;
        this.limit  = limit;
        this.type   = type;
        this.method = method;
    }

    public ModValue(ModValue modValue)
    {
        value  = modValue.value;
        limit  = modValue.limit;
        custom = modValue.custom;
        type   = modValue.type;
        method = modValue.method;
    }

    /// <summary>
    /// Writes the new value back only when the modifier was applied.
    /// </summary>
    public bool Apply(ref IntRange input)
    {
        int v = input.v;
        if (!Apply(ref v)) return false;
        input.v = v;
        return true;
    }

    /// <summary>
    /// The simulate flag is passed on to Set, and Set's result becomes the return value.
    /// </summary>
    public bool Apply(ref PropInstance input, bool simulate = false)
    {
        int current = input.Get();
        if (!Apply(ref current, simulate)) return false;
        return input.Set(current, simulate);
    }

    /// <summary>
    /// Looks the property up on the current caravan, then works like the PropInstance overload.
    /// </summary>
    public bool Apply(Prop prop, bool simulate = false)
    {
        PropInstance instance = Game.game.caravan.FindProperty(prop);
        int current = instance.Get();
        if (!Apply(ref current, simulate)) return false;
        return instance.Set(current, simulate);
    }

    /// <summary>
    /// A Function type runs the Unpaid tweak with the camp's unpaid-day counter; any other Function
    /// name returns false with input unchanged. Otherwise a Method is called with value, and only
    /// without one is the type arithmetic used. The result is then clamped to min..max.
    /// </summary>
    public bool Apply(ref int input, bool simulate = false, int min = int.MinValue, int max = int.MaxValue)
    {
        bool valid = true;
        if (type == ModType.Function && custom != "Unpaid") return false;
        if (type == ModType.Function && custom == "Unpaid") TweakFunctions.Unpaid(ref input, Game.game.camp.unpaidDayCounter);
        else if (method != null) method.CallAction(ref input, this.value);
        else if (type == ModType.SetValue) input = value;
        else if (type == ModType.AddValue)
        {
            // limit is a ceiling for positive changes and a floor for negative ones, with 0
            // meaning none. Example: input 8, value 5, limit 10 gives 13, capped to 10; input 12
            // with the same mod stays 12.
            if (value > 0 && (input < limit || limit == 0))
            {
                input += value;
                if (input > limit && limit != 0) input = limit;
            }
            else if (value < 0 && (input > limit || limit == 0))
            {
                input += value;
                if (input < limit && limit != 0) input = limit;
            }
        }
        else if (type == ModType.AddPercent)
        {
            if (value > 0 && (input < limit || limit == 0))
            {
                // The percent is taken of the current input and rounded. Example: input 50 with
                // value 20 adds 10, giving 60; the limit then works as for AddValue.
                input += Mathf.RoundToInt(input * value / 100f);
                if (input > limit && limit != 0) input = limit;
            }
            else if (value < 0 && (input > limit || limit == 0))
            {
                input += Mathf.RoundToInt(input * value / 100f);
                if (input < limit && limit != 0) input = limit;
            }
        }
        else if (type == ModType.TargetValue)
        {
            // Steps toward limit by value without overshooting; here a limit of 0 is a real
            // target. Example: limit 10 and value 3 turn input 2 into 5 and input 12 into 9.
            if (input < limit)
            {
                input += value;
                if (input > limit) input = limit;
            }
            else if (input > limit)
            {
                input -= value;
                if (input < limit) input = limit;
            }
        }
        input = Mathf.Clamp(input, min, max);
        return valid;
    }

    /// <summary>
    /// Combines mods without applying them one by one. Percents are summed, adds are summed, and
    /// the two are applied in the order calcPercentFirst picks. Function and TargetValue mods are
    /// skipped and make the result false, though the rest still apply. Example: input 100 with +20%
    /// and +5 gives 125 with percent first, and 126 with the add first (105 plus 21).
    /// </summary>
    public static bool ApplyChain(List<ModValue> modValues, ref int input, bool calcPercentFirst = true, int min = int.MinValue, int max = int.MaxValue)
    {
        int percent = 0;
        int add = 0;
        int set = int.MaxValue, set2 = -1; //careful if needed
        bool valid = true;
        foreach (ModValue mod in modValues)
            if (mod.type == ModType.Function || mod.type == ModType.TargetValue)
                valid = false;
            else if (mod.type == ModType.AddPercent) percent += mod.value;
            else if (mod.type == ModType.AddValue) add += mod.value;
            else if (mod.type == ModType.SetValue)
            {
                if (mod.value < set) set = mod.value;
                if (mod.value > set2) set2 = mod.value;
            }
        if (calcPercentFirst)
        {
            input += Mathf.RoundToInt(input * percent / 100f);
            input += add;
        }
        else
        {
            input += add;
            input += Mathf.RoundToInt(input * percent / 100f);
        }
        // When SetValue mods exist, set holds the lowest of them and is applied last, so it
        // overrides set2 and the arithmetic; with none, the arithmetic result stands.
        if (set2 != -1) input = set2;
        if (set != int.MaxValue) input = set;
        input = Mathf.Clamp(input, min, max);
        return valid;
    }

    /// <summary>
    /// Returns 1 for a raising add, -1 for a lowering add or a Set or Target of 0, and 0 otherwise,
    /// including adds of 0 and Function mods.
    /// </summary>
    public int GetEffectType()
    {
        switch(type)
        {
            case ModType.AddValue:
            case ModType.AddPercent:
                if (value > 0) return 1;
                if (value < 0) return -1;
                break;
            case ModType.SetValue:
            case ModType.TargetValue:
                if ( value == 0 ) return -1;
                break;
        }
        return 0;
    }
}
