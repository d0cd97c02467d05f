/*
 * Wraps a float that is kept inside a min/max range, with changes made through Add and AddPercent
 * bounded in size by minchange and maxchange. The v setter, Add, AddPercent and SetMinMax clamp to
 * the range, but only Add, AddPercent and the + and - operators built on Add apply the change
 * limits. The arithmetic operators never modify an operand: they copy the left one and change the
 * copy. Comparison, equality and hashing use the value alone.
 */
using UnityEngine;

public class FloatRange
{
    private float val;
    private float min;
    private float max;
    /// <summary>
    /// Bounds on the size of one Add or AddPercent step, applied to the magnitude for both signs;
    /// the defaults 0 and float.MaxValue leave steps unchanged.
    /// </summary>
    private float minchange;
    private float maxchange;

    //force minchange = 0 and maxchange = infinity for easier operations, set those to your liking after construction
    public FloatRange(float val=0, float min=0, float max=int.MaxValue, float minchange=0, float maxchange=float.MaxValue) {
        this.val = val;
        this.min = min;
        this.max = max;
        this.minchange = minchange;
        this.maxchange = maxchange;
    }

    /// <summary>
    /// Copies all five values, so the operators can work on a copy without touching the operand.
    /// </summary>
    public FloatRange(FloatRange parent) {
        this.val = parent.v;
        this.min = parent.GetMin();
        this.max = parent.GetMax();
        this.minchange = parent.GetMinChange();
        this.maxchange = parent.GetMaxChange();
    }

    //gets and sets
    public float v {
        get { return this.val; }
        // Assignments through v are clamped to min and max but ignore the change limits.
        set {
            this.val = value;
            this.val = Mathf.Clamp(this.val, this.min, this.max);
        }
    }

    /// <summary>
    /// + and - go through Add, so the change limits apply; the result keeps a's bounds, and a
    /// FloatRange right operand contributes only its value.
    /// </summary>
    public static FloatRange operator +(FloatRange a, float b) {
        FloatRange o = new FloatRange(a);
        o.Add(b);
        return o;
    }

    public static FloatRange operator +(FloatRange a, FloatRange b) {
        FloatRange o = new FloatRange(a);
        o.Add(b.v);
        return o;
    }

    public static FloatRange operator -(FloatRange a, float b) {
        FloatRange o = new FloatRange(a);
        o.Add(-b);
        return o;
    }

    public static FloatRange operator -(FloatRange a, FloatRange b) {
        FloatRange o = new FloatRange(a);
        o.Add(-b.v);
        return o;
    }

    /// <summary>
    /// * and / assign v directly, so only the min/max clamp applies, not the change limits.
    /// </summary>
    public static FloatRange operator *(FloatRange a, float b) {
        FloatRange o = new FloatRange(a);
        o.v = o.v * b;
        return o;
    }

    public static FloatRange operator *(FloatRange a, FloatRange b) {
        FloatRange o = new FloatRange(a);
        o.v = o.v * b.v;
        return o;
    }

    public static FloatRange operator /(FloatRange a, float b) {
        FloatRange o = new FloatRange(a);
        o.v = o.v / b;
        return o;
    }

    public static FloatRange operator /(FloatRange a, FloatRange b) {
        FloatRange o = new FloatRange(a);
        o.v = o.v / b.v;
        return o;
    }

    /// <summary>
    /// Two ranges with different bounds but an equal v compare as equal.
    /// </summary>
    public static bool operator ==(FloatRange a, float b) { return a.v == b; }
    public static bool operator ==(FloatRange a, FloatRange b) { if (ReferenceEquals(a, b)) return true; if ((object)a == null || (object)b == null) return false; return a.v == b.v; }

    public static bool operator !=(FloatRange a, float b) { return !(a.v == b); }

    public static bool operator !=(FloatRange a, FloatRange b) { return !(a == b); }

    public static bool operator >(FloatRange a, float b) { return a.v > b; }

    public static bool operator >(FloatRange a, FloatRange b) { return a.v > b.v; }

    public static bool operator <(FloatRange a, float b) { return a.v < b; }

    public static bool operator <(FloatRange a, FloatRange b) { return a.v < b.v; }

    public static bool operator >=(FloatRange a, float b) { return a.v >= b; }

    public static bool operator >=(FloatRange a, FloatRange b) { return a.v >= b.v; }

    public static bool operator <=(FloatRange a, float b) { return a.v <= b; }

    public static bool operator <=(FloatRange a, FloatRange b) { return a.v <= b.v; }

    public override bool Equals(System.Object o) {
        // If parameter is null, return false.
        FloatRange other = o as FloatRange;
        if ((object)other == null) {
            return false;
        }
        return val.Equals(other.v);
    }

    /// <summary>
    /// Hashes the value alone, matching Equals.
    /// </summary>
    public override int GetHashCode() {
        return val.GetHashCode();
    }

    /// <summary>
    /// Sets the value to min, not to the value given at construction.
    /// </summary>
    public float Reset() {
        this.val = this.min;
        return this.val;
    }

    public float GetMax() { return max; }

    public float GetMin() { return min; }

    public float GetMaxChange() { return maxchange; }

    public float GetMinChange() { return minchange; }

    /// <summary>
    /// If min exceeds max, min is set to max, so SetMinMax(8, 5) stores min 5 and max 5; val is
    /// then clamped with the passed arguments and returned.
    /// </summary>
    public float SetMinMax(float min, float max) {
        this.min = min <= max ? min : max;
        this.max = max;
        this.val = Mathf.Clamp(this.val, min, max);
        return this.val;
    }

    public void SetMinMaxChange(float minchange, float maxchange) {
        this.minchange = minchange;
        this.maxchange = maxchange;
    }

    /// <summary>
    /// Restores the constructor defaults for the change limits.
    /// </summary>
    public void ResetMinMaxChange() {
        minchange = 0;
        maxchange = float.MaxValue;
    }

    /// <summary>
    /// Zero returns before the limits apply, so minchange cannot turn a no-op into a step. With val
    /// 10, range 0 to 20, minchange 2 and maxchange 5: +1 becomes +2 giving 12, +8 becomes +5
    /// giving 15, -1 becomes -2 giving 8, and -8 becomes -5 giving 5.
    /// </summary>
    public float Add(float amount) {
        if (amount == 0) return val;
        float finalamount = amount;
        if (finalamount > 0) {
            if (finalamount < minchange) finalamount = minchange;
            else if (finalamount > maxchange) finalamount = maxchange;
        }
        else {
            if (finalamount > -minchange) finalamount = -minchange;
            else if (finalamount < -maxchange) finalamount = -maxchange;
        }
        this.val += finalamount;
        this.val = Mathf.Clamp(this.val, this.min, this.max);
        return val;
    }

    public float AddPercent(float percent) {
        if (percent == 0) return val;
        // The step is Game.GetPercentOfValue of the current value, and it is then limited and
        // clamped exactly as in Add.
        float amount = Game.GetPercentOfValue(val, percent);
        float finalamount = amount;
        if (finalamount > 0) {
            if (finalamount < minchange) finalamount = minchange;
            else if (finalamount > maxchange) finalamount = maxchange;
        }
        else {
            if (finalamount > -minchange) finalamount = -minchange;
            else if (finalamount < -maxchange) finalamount = -maxchange;
        }
        this.val += finalamount;
        this.val = Mathf.Clamp(this.val, this.min, this.max);
        return val;
    }
}
