/*
 * Integer value kept inside [min, max], where each change made through Add or AddPercent also has
 * its step size limited by minchange and maxchange. Direct writes to v only clamp to the range.
 * The arithmetic operators copy the left operand and apply the change to that copy, so neither
 * operand is modified. Comparisons, Equals and GetHashCode look only at the current value and
 * ignore the bounds.
 */
using UnityEngine;

public class IntRange
{
    int val;
    int min;
    int max;
    int minchange;
    int maxchange;

    /// <summary>
    /// Stores val as given without clamping, so IntRange(-5) keeps -5 until the next write through
    /// v or Add. The defaults put max and maxchange at int.MaxValue and minchange at 0, which
    /// imposes no step limit.
    /// </summary>
    public IntRange(int val=0, int min=0, int max=int.MaxValue, int minchange = 0, int maxchange = int.MaxValue)
    {
        this.val = val;
        this.min = min;
        this.max = max;
        this.minchange = minchange;
        this.maxchange = maxchange;
    }

    /// <summary>
    /// Copies all five settings; the operators rely on this so that results carry the left
    /// operand's bounds and step limits.
    /// </summary>
    public IntRange(IntRange parent)
    {
        this.val = parent.v;
        this.min = parent.GetMin();
        this.max = parent.GetMax();
        this.minchange = parent.GetMinChange();
        this.maxchange = parent.GetMaxChange();
    }

    /// <summary>
    /// Writes clamp to [min, max] but ignore minchange and maxchange.
    /// </summary>
    public int v
    {
        get { return val; }
        set
        {
            val = value;
            val = Mathf.Clamp(val, min, max);
        }
    }

    /// <summary>
    /// Goes through Add, so step limits apply: with minchange 2, a + 1 adds 2. The IntRange
    /// overloads use only b's current value.
    /// </summary>
    public static IntRange operator +(IntRange a, int b)
    {
        IntRange c = new IntRange(a);
        c.Add(b);
        return c;
    }

    public static IntRange operator +(IntRange a, IntRange b)
    {
        IntRange c = new IntRange(a);
        c.Add(b.v);
        return c;
    }

    public static IntRange operator -(IntRange a, int b)
    {
        IntRange c = new IntRange(a);
        c.Add(-b);
        return c;
    }

    public static IntRange operator -(IntRange a, IntRange b)
    {
        IntRange c = new IntRange(a);
        c.Add(-b.v);
        return c;
    }

    /// <summary>
    /// Multiplication and division assign v directly, so only the range clamp applies, not the step
    /// limits.
    /// </summary>
    public static IntRange operator *(IntRange a, int b)
    {
        IntRange c = new IntRange(a);
        c.v = c.v* b;
        return c;
    }

    public static IntRange operator *(IntRange a, IntRange b)
    {
        IntRange c = new IntRange(a);
        c.v = c.v * b.v;
        return c;
    }

    /// <summary>
    /// Integer division truncates toward zero; a divisor of 0 throws DivideByZeroException.
    /// </summary>
    public static IntRange operator /(IntRange a, int b)
    {
        IntRange c = new IntRange(a);
        c.v = c.v / b;
        return c;
    }

    public static IntRange operator /(IntRange a, IntRange b)
    {
        IntRange c = new IntRange(a);
        c.v = c.v / b.v;
        return c;
    }

    /// <summary>
    /// Equality and ordering compare current values only, so ranges with different bounds but equal
    /// values are equal. A null IntRange operand throws when its v is read.
    /// </summary>
    public static bool operator ==(int a, IntRange b) => a == b.v;
    public static bool operator ==(IntRange a, int b) => a.v == b;
    public static bool operator ==(IntRange a, IntRange b) => a.v == b.v;
    public static bool operator !=(int a, IntRange b) => !(a == b.v);
    public static bool operator !=(IntRange a, int b) => !(a.v == b);
    public static bool operator !=(IntRange a, IntRange b) => !(a.v == b.v);

    public static bool operator >(int a, IntRange b) => a > b.v;
    public static bool operator >(IntRange a, int b) => a.v > b;
    public static bool operator >(IntRange a, IntRange b) => a.v > b.v;
    public static bool operator >=(int a, IntRange b) => a >= b.v;
    public static bool operator >=(IntRange a, int b) => a.v >= b;
    public static bool operator >=(IntRange a, IntRange b) => a.v >= b.v;

    public static bool operator <(int a, IntRange b) => a < b.v;
    public static bool operator <(IntRange a, int b) => a.v < b;
    public static bool operator <(IntRange a, IntRange b) => a.v < b.v;
    public static bool operator <=(int a, IntRange b) => a <= b.v;
    public static bool operator <=(IntRange a, int b) => a.v <= b;
    public static bool operator <=(IntRange a, IntRange b) => a.v <= b.v;

    /// <summary>
    /// Casting to object before the null test avoids the overloaded ==, which would dereference
    /// null.
    /// </summary>
    public override bool Equals(object obj)
    {
        var range = obj as IntRange;
        if ((object)range == null)
            return false;
        return val.Equals(range.v);
    }

    public override int GetHashCode() => val.GetHashCode();

    /// <summary>
    /// Moves the value to the lower bound, not to 0.
    /// </summary>
    public int Reset()
    {
        val = min;
        return val;
    }

    public int GetMax()
    {
        return max;
    }

    public int GetMin()
    {
        return min;
    }

    public int GetMaxChange()
    {
        return maxchange;
    }

    public int GetMinChange()
    {
        return minchange;
    }

    /// <summary>
    /// If min exceeds max, the stored min is lowered to max.
    /// </summary>
    public int SetMinMax(int min, int max)
    {
        this.min = min <= max ? min : max;
        this.max = max;
        val = Mathf.Clamp(val, min, max);
        return val;
    }

    /// <summary>
    /// Raising min above max drags max up with it, and then the value is clamped.
    /// </summary>
    public int SetMin(int min)
    {
        this.min = min;
        if (min > max)
            max = min;
        val = Mathf.Clamp(val, min, max);
        return val;
    }

    /// <summary>
    /// Lowering max below min drags min down with it, and then the value is clamped.
    /// </summary>
    public int SetMax(int max)
    {
        this.max = max;
        if (min > max)
            min = max;
        val = Mathf.Clamp(val, min, max);
        return val;
    }

    /// <summary>
    /// Tests the argument against the bounds; the stored value plays no part.
    /// </summary>
    public bool IsValueInRange(int val) => val >= min && val <= max;

    public void SetMinMaxChange(int minchange, int maxchange)
    {
        this.minchange = minchange;
        this.maxchange = maxchange;
    }

    /// <summary>
    /// Restores the constructor defaults, which impose no step limits.
    /// </summary>
    public void ResetMinMaxChange()
    {
        minchange = 0;
        maxchange = int.MaxValue;
    }

    /// <summary>
    /// An amount of zero returns the value unchanged.
    /// </summary>
    public int Add(int amount, bool apply=true)
    {
        if (amount == 0)
            return val;
        int amt = amount;
        // Positive steps are raised to at least minchange and capped at maxchange, and negative
        // steps mirror that. Example with minchange 2 and maxchange 5: Add(1) adds 2, Add(-1)
        // subtracts 2, and Add(-8) subtracts 5. Negating the default maxchange, int.MaxValue,
        // gives int.MinValue + 1 without overflow.
        if (amt > 0)
        {
            if (amt < minchange)
                amt = minchange;
            else if (amt > maxchange)
                amt = maxchange;
        }
        else if (amt > -minchange)
            amt = -minchange;
        else if (amt < -maxchange)
            amt = -maxchange;
        // Example: val 8, range 0..10 and maxchange 3; Add(5) steps by 3 to 11, which is clamped
        // to 10.
        int t = val;
        t += amt;
        t = Mathf.Clamp(t, min, max);
        if (apply)
            val = t;
        return val;
    }

    public int AddPercent(int percent)
    {
        if (percent == 0)
            return val;
        // The change is a percentage of the current value from Game.GetPercentOfValue; it is then
        // limited the same way as Add's step and is always applied.
        int amount = Game.GetPercentOfValue(val, percent);
        if (amount > 0)
        {
            if (amount < minchange)
                amount = minchange;
            else if (amount > maxchange)
                amount = maxchange;
        }
        else if (amount > -minchange)
            amount = -minchange;
        else if (amount < -maxchange)
            amount = -maxchange;
        val += amount;
        val = Mathf.Clamp(val, min, max);
        return val;
    }
}
