/*
 * Keeps one perk group's entries and a cached view of those with effects, indexed by the property
 * each effect changes. Mutators call InvalidateUI on the caravan first and, when they change
 * entries, rebuild that cache. GetEntriesWithEffects and GetEffectSourcesForProp therefore reflect
 * changes made through these methods. Lookups go through GetEntries, which for a transformed
 * character returns a copy with extra entries instead of the stored list. SetGameCharacter has to
 * be called before LoadEntries for that character's caravan-role entries to be added.
 */
using System.Collections.Generic;
using Vagrus.Data;

public class PerkManager
{
    /// <summary>
    /// The stored list; GetEntries may return a larger copy of it.
    /// </summary>
    List<PerkEntry>                 entries;
    /// <summary>
    /// Rebuilt by CollectEntriesWithEffects; it includes caravan-role entries even though those are
    /// left out of effectSrcD.
    /// </summary>
    List<PerkEntry>                 entriesWithEffects = new List<PerkEntry>();
    /// <summary>
    /// Maps each property to the effects that touch it, with the source entry's name and level.
    /// </summary>
    Dictionary<Prop, List<EffectSource>> effectSrcD = new Dictionary<Prop, List<EffectSource>>();
    PerkGroup                       perkGroup;
    /// <summary>
    /// Null until SetGameCharacter is called; while null, GetEntries returns the stored list and
    /// LoadEntries adds no caravan roles.
    /// </summary>
    GameCharacter                   gameCharacter;

    public PerkManager(PerkGroup perkGroup)
    {
        this.perkGroup = perkGroup;
        entries = new List<PerkEntry>();
    }

    /// <summary>
    /// For a character changed by IsChangedGorGoro or IsChangedRenkailon, returns a new list with
    /// level-100 entries for each listed perk that lacks a positive base level. These extras live
    /// only in the returned copy and are recreated on each call.
    /// </summary>
    public List<PerkEntry> GetEntries()
    {
        if(gameCharacter != null)
        {
            if(gameCharacter.character.IsChangedGorGoro())
            {
                Perk BerserkPerk = Perk.FindByUID("rechzqY0vWHW6pXcM");
                foreach (PerkEntry entry in entries)
                {
                    // The perk is already held at a positive base level, so the stored list is
                    // returned as is.
                    if (entry.perk == BerserkPerk && entry.GetBaseLevel() > 0)
                        return entries;
                }
                var emp = new List<PerkEntry>(entries);
                emp.Add(new PerkEntry(BerserkPerk, 100, 0, true));
                return emp;
            }
            else if(gameCharacter.character.IsChangedRenkailon())
            {
                Perk MagicAffinityPerk = Perk.FindByUID("rec7Dw5ZcisEHE1YD");
                Perk MagicBoostPerk = Perk.FindByUID("recFCIbmoyPjkuYWk");
                Perk MagicShield = Perk.FindByUID("recUP5WpP835VnLN1");
                bool hasAffinity = false, hasBoost = false, hasShield = false;
                foreach(PerkEntry entry in entries)
                {
                    if(entry.perk == MagicAffinityPerk && entry.GetBaseLevel() > 0)
                        hasAffinity = true;
                    else if (entry.perk == MagicBoostPerk && entry.GetBaseLevel() > 0)
                        hasBoost = true;
                    else if (entry.perk == MagicShield && entry.GetBaseLevel() > 0)
                        hasShield = true;
                }
                // The copy keeps the stored list from growing; each missing perk gets its own
                // entry.
                var emp = new List<PerkEntry>(entries);
                if (!hasAffinity) emp.Add(new PerkEntry(MagicAffinityPerk, 100, 0, true));
                if (!hasBoost) emp.Add(new PerkEntry(MagicBoostPerk, 100, 0, true));
                if (!hasShield) emp.Add(new PerkEntry(MagicShield, 100, 0, true));
                return emp;
            }
        }
        return entries;
    }

    public void SetGameCharacter(GameCharacter gameCharacter)
    {
        this.gameCharacter = gameCharacter;
    }

    /// <summary>
    /// With clamp set, Property.ClampAll runs before the rebuild. Both caches are replaced from
    /// GetEntries, so the extras of a transformed character are indexed too. Only perks with at
    /// least one effect are kept, and each effect with a property adds one EffectSource under that
    /// property's prop.
    /// </summary>
    public void CollectEntriesWithEffects(bool clamp = true)
    {
        if (clamp) Property.ClampAll();
        entriesWithEffects = new List<PerkEntry>();
        effectSrcD.Clear();
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk.effects.Count > 0)
            {
                entriesWithEffects.Add(entry);
                foreach(Effect e in entry.perk.effects)
                    if(entry.perk.type!=PerkType.CaravanRole) //caravan stats are inluded in drivers
                        if (e.property != null)
                        {
                            if (effectSrcD.ContainsKey(e.property.prop))
                                effectSrcD[e.property.prop].Add(new EffectSource(e, entry.GetNameAndLevel(), entry.GetLevel()));
                            else
                            {
                                effectSrcD.Add(e.property.prop, new List<EffectSource>());
                                effectSrcD[e.property.prop].Add(new EffectSource(e, entry.GetNameAndLevel(), entry.GetLevel()));
                            }
                        }
            }
    }

    /// <summary>
    /// Returns the cached list itself, or null when no perk touches the prop, so callers have to
    /// check for null.
    /// </summary>
    public List<EffectSource> GetEffectSourcesForProp(Prop prop)
    {
        if (effectSrcD.ContainsKey(prop)) return effectSrcD[prop];
        return null;
    }

    /// <summary>
    /// Sets the effect part of every entry, extras included, to 0; the effects cache is not rebuilt
    /// here.
    /// </summary>
    public void ClearEffects()
    {
        foreach(PerkEntry entry in GetEntries()) entry.SetEffect(0);
    }

    public List<PerkEntry> GetEntriesWithEffects()
    {
        return entriesWithEffects;
    }

    /// <summary>
    /// Replaces all entries from a save and drops entries whose perk did not resolve. With a
    /// character set, it then adds a level-0 entry for each caravan-role perk in the pool whose
    /// characterMaximum lists that character, unless the save already held it (matched by
    /// airtableUID). It ends with a clamped rebuild of the cache.
    /// </summary>
    public void LoadEntries(List<PerkEntrySave> entrySaves)
    {
        List<string> crAirUID = new List<string>();
        entries.Clear();
        foreach (PerkEntrySave entrySv in entrySaves)
        {
            PerkEntry entry = new PerkEntry(entrySv);
            if (entry.perk && entry.perk.type == PerkType.CaravanRole)
                crAirUID.Add(entry.perk.airtableUID);
            if (entry.perk) entries.Add(entry);
        }
        if (gameCharacter != null && gameCharacter.character != null)
            foreach (Perk perk in Perk.GetPool())
                foreach(CharacterPerkLevel charPerkLevel in perk.characterMaximum)
                    if (charPerkLevel.character == gameCharacter.character && perk.type == PerkType.CaravanRole )
                    {
                        if (!crAirUID.Contains(perk.airtableUID)) entries.Add(new PerkEntry(perk, 0, 0, true));
                    }
        CollectEntriesWithEffects(true);
    }

    /// <summary>
    /// Older save format: the same load and rebuild, without adding missing caravan roles.
    /// </summary>
    public void LoadEntries(List<PerkEntryOldSave> entrySaves)
    {
        entries.Clear();
        foreach (PerkEntryOldSave entrySv in entrySaves)
        {
            PerkEntry entry = new PerkEntry(entrySv);
            if (entry.perk) entries.Add(entry);
        }
        CollectEntriesWithEffects(true);
    }

    /// <summary>
    /// Keeps entries of that type that are both available and visible; a trusted test build keeps
    /// all of them.
    /// </summary>
    public List<PerkEntry> GetEntriesByType(PerkType type)
    {
        List<PerkEntry> bySpecType = new List<PerkEntry>();
        foreach(PerkEntry entry in GetEntries())
            if(entry.perk.type == type)
            {
                if (entry.perk.IsAvailable() && entry.perk.IsVisible() || Game.build.IsTrustedTest())
                    bySpecType.Add(entry);
            }
        return bySpecType;
    }

    /// <summary>
    /// The first matching entry decides; a null perk or no matching entry gives 0, as in the two
    /// methods below.
    /// </summary>
    public int GetLevel(Perk perk, bool clamped = false)
    {
        if (!perk) return 0;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                return entry.GetLevel(clamped);
        return 0;
    }

    public int GetBaseLevel(Perk perk)
    {
        if (!perk) return 0;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                return entry.GetBaseLevel();
        return 0;
    }

    public int GetEffectLevel(Perk perk)
    {
        if (!perk) return 0;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                return entry.GetEffectLevel();
        return 0;
    }

    public bool Find(string name, int minimumLevel = 1, bool baseOnly = false)
    {
        return Find(Perk.FindByName(name), minimumLevel, baseOnly);
    }

    /// <summary>
    /// Unlike GetLevel, the last matching entry decides. Its base level when baseOnly is set,
    /// otherwise its full level, is compared with minimumLevel; a missing perk or entry gives
    /// false.
    /// </summary>
    public bool Find(Perk perk, int minimumLevel = 1, bool baseOnly = false)
    {
        if (!perk) return false;
        PerkEntry perkEntry = null;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                perkEntry = entry;
        if (perkEntry == null) return false;
        if (baseOnly ? perkEntry.GetBaseLevel() < minimumLevel : perkEntry.GetLevel() < minimumLevel) return false;
        return true;
    }

    /// <summary>
    /// True when the summed full level of all entries for the perk is above 0.
    /// </summary>
    public bool HasPerk(Perk perk)
    {
        return CountLevelSummary(perk) > 0;
    }

    public int CountLevelSummary(string name)
    {
        return CountLevelSummary(Perk.FindByName(name));
    }

    /// <summary>
    /// Sums over every matching entry, extras included. GetLevel is called without an argument, so
    /// clamped only affects the baseOnly branch.
    /// </summary>
    public int CountLevelSummary(Perk perk, bool clamped = true, bool baseOnly = false)
    {
        int level = 0;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                level += baseOnly ? entry.GetBaseLevel(clamped) : entry.GetLevel();
        return level;
    }

    public bool TestDependencies(string name)
    {
        return TestDependencies(Perk.FindByName(name));
    }

    /// <summary>
    /// Fails for a missing or unavailable perk and, in the Vagrus group, for one that is not
    /// leaderCompatible. Otherwise only the dependencies whose perklevel equals level are tested,
    /// and the result is true when none match.
    /// </summary>
    public bool TestDependencies(Perk perk, bool baseOnly = true, int level = 1)
    {
        if (!perk) return false;
        if (!perk.IsAvailable()) return false;
        if (perkGroup == PerkGroup.Vagrus && !perk.leaderCompatible) return false;
        List<PerkLevelDependency> deps = new List<PerkLevelDependency>();
        foreach (PerkLevelDependency dependency in perk.dependencies)
            if (dependency.perklevel == level) deps.Add(dependency);
        if (!TestPerkDependencies(deps, baseOnly)) return false;
        return true;
    }

    /// <summary>
    /// Every perk of each prerequisite has to be found at that prerequisite's level, by base level
    /// when baseOnly is set. Example: a prerequisite at level 2 listing two perks fails if either
    /// one is below 2.
    /// </summary>
    public bool TestPerkDependencies(List<PerkLevelDependency> dependencies, bool baseOnly = true)
    {
        foreach (PerkLevelDependency prereq in dependencies)
            foreach (Perk perk in prereq.perks)
                if (!Find(perk, prereq.level, baseOnly)) return false;
        return true;
    }

    public bool AddBase(string name, int val = 1, bool forceAdd = false, bool simulate = false)
    {
        return AddBase(Perk.FindByName(name), val, forceAdd, simulate);
    }

    /// <summary>
    /// The dependency level checked is the base level that a positive val raises the perk to.
    /// simulate returns after the checks and changes nothing.
    /// </summary>
    public bool AddBase(Perk perk, int val = 1, bool forceAdd = false, bool simulate = false)
    {
        if (!perk) return false;
        Game.game.caravan.InvalidateUI();
        // For a val of 0 or less, level is val itself, so the dependencies listed for that level
        // are the ones checked. InvalidateUI has already run even when the call then fails or only
        // simulates.
        int level = val > 0 ? GetBaseLevel(perk) + val : val;
        if (!forceAdd && !TestDependencies(perk, true, level)) return false;
        if (simulate) return true;
        PerkEntry perkEntry = null;
        // Searches the stored list directly, so an extra from GetEntries is never matched here; a
        // missing perk gets a new entry with val as its base level.
        foreach (PerkEntry entry in entries)
            if (entry.perk == perk)
                perkEntry = entry;
        if (perkEntry == null)
        {
            perkEntry = new PerkEntry(perk, val, 0);
            entries.Add(perkEntry);
        }
        else perkEntry.AddBase(val);
        CollectEntriesWithEffects();
        return true;
    }
    
    /// <summary>
    /// Dependencies are checked at level 1 by full level, not base level. The lookup goes through
    /// GetEntries, and a missing perk gets a new stored entry with base 0 and effect val.
    /// </summary>
    public bool AddEffect(Perk perk, int val = 1, bool forceAdd = false, bool simulate = false)
    {
        if (!perk) return false;
        Game.game.caravan.InvalidateUI();
        if (!forceAdd && !TestDependencies(perk, false, 1))
        {
            return false;
        }
        if (simulate) return true;
        PerkEntry perkEntry = null;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                perkEntry = entry;
        if (perkEntry == null)
        {
            perkEntry = new PerkEntry(perk, 0, val);
            entries.Add(perkEntry);
        }
        else perkEntry.AddEffect(val);
        CollectEntriesWithEffects();
        return true;
    }

    public bool SubBase(string name)
    {
        return SubBase(Perk.FindByName(name));
    }

    /// <summary>
    /// No dependency check. Returns false when no entry matches; otherwise it lowers the base by
    /// val and rebuilds the cache.
    /// </summary>
    public bool SubBase(Perk perk, int val = 1)
    {
        if (!perk) return false;
        Game.game.caravan.InvalidateUI();
        if (!perk) return false;
        PerkEntry perkEntry = null;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                perkEntry = entry;
        if (perkEntry == null) return false;
        perkEntry.AddBase(-val);
        CollectEntriesWithEffects();
        return true;
    }

    /// <summary>
    /// Unlike SubBase, a missing entry is created with an effect of minus val, so the call
    /// succeeds.
    /// </summary>
    public bool SubEffect(Perk perk, int val = 1)
    {
        if (!perk) return false;
        Game.game.caravan.InvalidateUI();
        if (!perk) return false;
        PerkEntry perkEntry = null;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                perkEntry = entry;
        if (perkEntry == null)
        {
            perkEntry = new PerkEntry(perk, 0, -val);
            entries.Add(perkEntry);
        }
        else perkEntry.AddEffect(-val);
        CollectEntriesWithEffects();
        return true;
    }

    public bool Remove(string name)
    {
        return Remove(Perk.FindByName(name));
    }

    /// <summary>
    /// With simulate set, it only reports whether an entry exists and changes nothing. Otherwise
    /// the found entry is removed from the stored list and the cache is rebuilt.
    /// </summary>
    public bool Remove(Perk perk, bool simulate = false)
    {
        if (!perk) return false;
        Game.game.caravan.InvalidateUI();
        PerkEntry perkEntry = null;
        foreach (PerkEntry entry in GetEntries())
            if (entry.perk == perk)
                perkEntry = entry;
        if (perkEntry == null) return false;
        if (simulate) return true;
        entries.Remove(perkEntry);
        CollectEntriesWithEffects();
        return true;
    }

    public void RemoveAll()
    {
        Game.game.caravan.InvalidateUI();
        // The index is rebuilt after the list is cleared, so it no longer holds the removed perks'
        // effects.
        entries.Clear();
        CollectEntriesWithEffects();
    }
}
