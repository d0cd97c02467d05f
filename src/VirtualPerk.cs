/*
 * Holds working copies of a character's perk levels and insight, prowess and proficiency values.
 * Initialize binds the character, SetPerkEntryList supplies the perk entries, and Reset reads the
 * current values and seeds the levels from each entry's dummy level. Most methods do nothing or
 * return defaults until Initialize has run.
 */
using System.Collections.Generic;

using Vagrus.Data;

using UnityEngine;

public class VirtualPerk
{
    public bool initialized;

    public string ui;
    public int insight;
    public int prowess;
    public int proficiency;

    /// <summary>
    /// Snapshot taken by Reset, which IsChanged compares against.
    /// </summary>
    public int initialInsight;
    public int initialProwess;
    public int initialProficiency;

    public List<PerkLevel> perkLevels;
    public List<PerkEntry> perkEntryList;

    public GameCharacter gchar;
    public PerkUI perkUI;

    public VirtualPerk()
    {
        perkLevels = new List<PerkLevel>();
        initialized = false;
    }
    public void Initialize(GameCharacter gchar)
    {
        ui = "perk";
        this.gchar = gchar;
        this.perkEntryList = new List<PerkEntry>();
        initialized = true;
    }
    /// <summary>
    /// Stores the caller's list object itself, so Reset sees any later changes made to that list.
    /// </summary>
    public void SetPerkEntryList(ref List<PerkEntry> perkEntryList)
    {
        if (!initialized) return;
        this.perkEntryList = perkEntryList;
    }
    public void Reset()
    {
        if (!initialized) return;
        PerkEntry.textCache.Clear();
        // Insight is read from the caravan, while prowess and proficiency are read from the bound
        // character.
        insight = Game.game.caravan.GetProperty(Prop.Insight, true);
        prowess = gchar.GetProperty(Prop.Prowess, true);
        proficiency = gchar.GetProperty(Prop.Proficiency, true);
        initialInsight = insight;
        initialProwess = prowess;
        initialProficiency = proficiency;

        perkLevels.Clear();
        foreach (var perkEntry in perkEntryList)
            PerkLevel.Add(ref perkLevels, perkEntry.perk, perkEntry.GetDummmyLevel());
    }
    public int LoadPerkLevel(Perk perk)
    {
        if (!initialized) return 0;
        foreach (var perkLevel in perkLevels)
            if (perkLevel.perk == perk) return perkLevel.level;
        return 0;
    }
    public void SavePerkLevel(Perk perk, int level)
    {
        if (!initialized) return;
        PerkLevel.Set(ref perkLevels, perk, level);
    }
    public bool IsChanged()
    {
        // Only the three values are compared, so level changes that leave them equal count as
        // unchanged.
        if (!initialized) return false;
        if (insight != initialInsight) return true;
        if (prowess != initialProwess) return true;
        if (proficiency != initialProficiency) return true;
        return false;
    }
    public int CountPerkTypeLevel(PerkType perkType)
    {
        if (!initialized) return 0;
        var count = 0;
        foreach (var perkLevel in perkLevels)
            if (perkLevel.perk.type == perkType) count += perkLevel.level;
        return count;
    }
    /// <summary>
    /// A dependency applies once level reaches its perklevel, and then each listed perk needs at
    /// least dependency.level. E.g. with perklevel 2, level 3 and dependency.level 2, a listed perk
    /// at level 1 fails. A perk missing from perkLevels counts as level 0.
    /// </summary>
    public bool TestDependencies(Perk perk, int level)
    {
        foreach (var dependency in perk.dependencies)
            if (dependency.perklevel <= level) // test level requirements of the dependency
                foreach (var p in dependency.perks) // test perk type for level requirement
                    if (LoadPerkLevel(p) < dependency.level) return false;
        return true;
    }
    public bool CheckAllDependencies()
    {
        // Is used to check list of perks for validity, e.i. after character update. 
        // If some perks fails dependency test, their level will be decreased.
        bool didCheck;
        bool didAnyChange = false;
        do
        {
            didCheck = true;
            // After each single decrement the foreach is abandoned and a new pass begins, since
            // lowering one perk can break another that depends on it. The loop ends only after a
            // full pass with no failure.
            foreach (var perkLevel in perkLevels)
                if (!TestDependencies(perkLevel.perk, perkLevel.level))
                {
                    perkLevel.level -= 1;
                    // The cost of the step from the new level up to the old one is refunded to
                    // proficiency.
                    int cost = LeaderTweak.GetPerkCost(perkLevel.perk, perkLevel.level, perkLevel.level + 1, 0, GetCombatSkillsTraits());
                    proficiency += cost;
                    didCheck = false;
                    didAnyChange = true;
                    break;
                }
        } while (!didCheck);
        return didAnyChange;
    }
    public bool IsInitialized()
    {
        return initialized;
    }

    public int GetCombatSkillsTraits()
    {
        var total = 0;
        foreach (var perkLevel in perkLevels)
            if (perkLevel.perk.type == PerkType.CombatTrait)
                total += perkLevel.level;
        // perkUI is assigned from outside this class and must be set before this method runs.
        total += perkUI.GetCombatAbilityLevels();
        return total;
    }
}
