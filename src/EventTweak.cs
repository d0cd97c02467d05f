using UnityEngine;

/// <summary>
/// Daily chances of a random event, a task event and a crew combat, from the density of the node
/// and the days gone by without one. Each chance is rolled within its range.
/// </summary>
public class EventTweak
{
    // Percent per density level and per day without one, and the width of the range
    public static int EventChancePerDensity = 8;
    public static int EventChancePerDay = 5;
    public static int MaxEventChance = 90;
    public static int CrewCombatChancePerDensity = 5;
    public static int CrewCombatChancePerDay = 3;
    public static int MaxCrewCombatChance = 75;
    public static int ChanceRangeWidth = 10;
    /// <summary>
    /// Task events come with the others: their range is this share of the average of the event and
    /// the crew combat ranges.
    /// </summary>
    public static float TaskChanceRate = 0.5f;

    private static void GetRange(int density, int daysWithout, int perDensity, int perDay, int maxChance, out int min, out int max)
    {
        if (density <= 0)
        {
            min = max = 0;
            return;
        }
        int basis = density * perDensity + Mathf.Max(0, daysWithout) * perDay;
        min = Mathf.Clamp(basis - ChanceRangeWidth / 2, 0, maxChance);
        max = Mathf.Clamp(basis + ChanceRangeWidth / 2, 0, maxChance);
    }

    public static void GetEventChanceRange(int density, int daysWithoutEvent, out int min, out int max)
    {
        GetRange(density, daysWithoutEvent, EventChancePerDensity, EventChancePerDay, MaxEventChance, out min, out max);
    }

    public static void GetCrewCombatChanceRange(int density, int daysWithoutCrewCombat, out int min, out int max)
    {
        GetRange(density, daysWithoutCrewCombat, CrewCombatChancePerDensity, CrewCombatChancePerDay, MaxCrewCombatChance, out min, out max);
    }

    public static void GetTaskChanceRange(int eventDensity, int daysWithoutEvent, int crewCombatDensity, int daysWithoutCrewCombat, out int min, out int max)
    {
        GetEventChanceRange(eventDensity, daysWithoutEvent, out int eventMin, out int eventMax);
        GetCrewCombatChanceRange(crewCombatDensity, daysWithoutCrewCombat, out int ccMin, out int ccMax);
        min = Mathf.RoundToInt(TaskChanceRate * (eventMin + ccMin) / 2f);
        max = Mathf.RoundToInt(TaskChanceRate * (eventMax + ccMax) / 2f);
    }

    public static int GetEventChance(int density, int daysWithoutEvent)
    {
        GetEventChanceRange(density, daysWithoutEvent, out int min, out int max);
        return Game.GetRandomIncludeMax(min, max);
    }

    public static int GetCrewCombatChance(int density, int daysWithoutCrewCombat)
    {
        GetCrewCombatChanceRange(density, daysWithoutCrewCombat, out int min, out int max);
        return Game.GetRandomIncludeMax(min, max);
    }

    public static int GetTaskChance(int eventDensity, int daysWithoutEvent, int crewCombatDensity, int daysWithoutCrewCombat)
    {
        GetTaskChanceRange(eventDensity, daysWithoutEvent, crewCombatDensity, daysWithoutCrewCombat, out int min, out int max);
        return Game.GetRandomIncludeMax(min, max);
    }

    /// <summary>
    /// The test chance with the enhance bonuses the player paid for, at most 100.
    /// </summary>
    public static int EnhancedTestChanceForceEnhance(int chance, bool enhance1, bool enhance2)
    {
        if (enhance1) chance += LeaderTweak.EnhanceBonus1;
        if (enhance2) chance += LeaderTweak.EnhanceBonus2;
        return Mathf.Min(100, chance);
    }
}
