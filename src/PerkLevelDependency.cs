/*
 * Data types for perk requirements: a dependency lists perks that must reach a given level once
 * the dependent perk reaches perklevel, and CharacterPerkLevel pairs a character with a level.
 */
using System;
using System.Collections.Generic;

using Vagrus.Data;

using UnityEngine;

[Serializable]
public class PerkLevelDependency
{
    public List<Perk> perks;
    public int level; // level required of the perks
    /// <summary>
    /// VirtualPerk.TestDependencies applies the dependency only when the level being tested is at
    /// least this value.
    /// </summary>
    public int perklevel; // minimum level of this perk required to enact

    public PerkLevelDependency(List<Perk> perks, int level, int perklevel = 1)
    {
        this.perks = perks;
        this.level = level;
        this.perklevel = perklevel;
    }
}

[Serializable]
public class CharacterPerkLevel
{
    public Character character;
    public int level;
    public CharacterPerkLevel(Character character, int level)
    {
        this.character = character;
        this.level = level;
    }
}
