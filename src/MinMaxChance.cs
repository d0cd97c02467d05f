/*
 * Rolls the MinMax range only when Game.Test passes for chance, which defaults to 100; otherwise
 * both getters return zero.
 */
using UnityEngine;

[System.Serializable]
public class MinMaxChance
{
    public MinMax minmax;
    public int chance;

    public MinMaxChance(MinMax minmax, int chance = 100)
    {
        this.minmax = minmax;
        this.chance = chance;
    }

    public float GetRandomFloat()
    {
        if (Game.Test(chance))
            return minmax.GetRandomFloat();
        return 0;
    }

    public int GetRandomInt()
    {
        if (Game.Test(chance))
            return minmax.GetRandomInt();
        return 0;
    }
}
