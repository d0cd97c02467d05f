/*
 * Pairs a perk with a level and keeps lists of such pairs keyed by perk. Add sums a nonzero level
 * onto an existing entry or appends a new one; Set overwrites or appends.
 */
using UnityEngine;

[System.Serializable]
public class PerkLevel
{
    public Perk perk;
    public int level;

    public PerkLevel(Perk perk, int level)
    {
        this.perk = perk;
        this.level = level;
    }

    public static void Add(ref System.Collections.Generic.List<PerkLevel> list, Perk perk, int level)
    {
        if (!perk || level == 0)
            return;

        foreach (PerkLevel pl in list)
            if (pl.perk == perk)
            {
                pl.level += level;
                return;
            }

        list.Add(new PerkLevel(perk, level));
    }

    /// <summary>
    /// Unlike Add, Set accepts a zero level, so it can store zero on an existing entry or append a
    /// zero-level entry.
    /// </summary>
    public static void Set(ref System.Collections.Generic.List<PerkLevel> list, Perk perk, int level)
    {
        if (!perk)
            return;

        foreach (PerkLevel pl in list)
            if (pl.perk == perk)
            {
                pl.level = level;
                return;
            }

        list.Add(new PerkLevel(perk, level));
    }

	public string GetName() => perk.GetName();

}
