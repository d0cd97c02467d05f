/*
 * Holds one numeric range in both int and float form, with isInt recording which form was set
 * last. Each setter writes both pairs, converting ints to floats or rounding floats to ints, so
 * either pair always has values. The random, midpoint and range-test helpers read the pair that
 * matches their own type, whatever isInt says.
 */
using System;
using UnityEngine;

[Serializable]
public class MinMax
{
    public bool  isInt;
    public int   iMin;
    public int   iMax;
    public float fMin;
    public float fMax;

    public MinMax(int min = 0, int max = int.MaxValue)
    {
        SetIntRange(min, max);
    }
    public MinMax(float min, float max)
    {
        SetFloatRange(min, max);
    }
    public MinMax(MinMax src)
    {
        isInt = src.isInt;
        iMin  = src.iMin;
        iMax  = src.iMax;
        fMin  = src.fMin;
        fMax  = src.fMax;
    }
    public void SetIntRange(int min, int max)
    {
        isInt = true;
        iMin  = min;
        iMax  = max;
        fMin  = (float)min;
        fMax  = (float)max;
    }
    public void SetFloatRange(float min, float max)
    {
        isInt = false;
        fMin  = min;
        fMax  = max;
        // Mathf.RoundToInt rounds to the nearest int, e.g. SetFloatRange(0.4f, 2.6f) stores iMin 0
        // and iMax 3.
        iMin  = Mathf.RoundToInt(min);
        iMax  = Mathf.RoundToInt(max);
    }
    public bool GetIntRange(out int minval, out int maxval)
    {
        minval = iMin;
        maxval = iMax;
        return isInt;
    }
    public bool GetFloatRange(out float minval, out float maxval)
    {
        minval = fMin;
        maxval = fMax;
        return !isInt;
    }
    /// <summary>
    /// Always returns true; an int range is widened to float, so 2-5 yields 2f and 5f.
    /// </summary>
    public bool GetRange(out float minval, out float maxval)
    {
        if (isInt)
        {
            minval = iMin;
            maxval = iMax;
        }
        else
        {
            minval = fMin;
            maxval = fMax;
        }
        return true;
    }
    public float GetRandomFloat()
    {
        return Game.GetFloatRandom(fMin, fMax);
    }
    public int GetRandomInt()
    {
        return Game.GetRandomIncludeMax(iMin, iMax);
    }
    /// <summary>
    /// The out locals shadow the fields; a float range prints its rounded ints, e.g. 0.4-2.6 prints
    /// "0-3".
    /// </summary>
    public string FormatIntRange()
    {
        GetIntRange(out int iMin, out int iMax);
        return iMin.ToString() + "-" + iMax.ToString();
    }
    public int GetMiddleInt()
    {
        // Integer division truncates, so a 1-4 range gives 2.
        return (iMin + iMax) / 2;
    }
    public bool TestRangeInt(int value, bool endsIncluded = true)
    {
        // Exclusive test: for range 1-5, value 5 passes only when endsIncluded is true.
        if (!endsIncluded)
        {
            if (iMin < value)
                return value < iMax;

            return false;
        }
        if (iMin <= value)
            return value <= iMax;

        return false;
    }
    public bool TestRangeFloat(float value, bool endsIncluded = true)
    {
        if (!endsIncluded)
        {
            if (fMin < value)
                return value < fMax;

            return false;
        }
        if (fMin <= value)
            return value <= fMax;

        return false;
    }
    public float GetMiddleFloat()
    {
        return (fMin + fMax) / 2f;
    }
}
