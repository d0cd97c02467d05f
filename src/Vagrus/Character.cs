/*
 * Declares an interface for showing a character's identity, flags, stats, resistances, skills,
 * perks, status effects and gear, plus a string-only status effect record. A second namespace
 * holds serializable settings and enums for radial action buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Vagrus
{
    [Serializable]
    public enum HFLogic
    { And, Or }

    /// <summary>
    /// Stats and resistances are exposed as strings, so implementers choose the formatting and
    /// consumers get no numeric values.
    /// </summary>
    public interface ICharacterDisplay
    {
        Character Character { get; }
        GameCharacter GameCharacter { get; }
        string Name { get; }
        Sprite Icon { get; }
        Sprite Portrait { get; }
        string Story { get; }
        string Loyalty { get; }
        int Level { get; }
        bool IsObstacle { get; }
        bool IsEnemy { get; }
        bool IsElite { get; }
        bool IsLeader { get; }

        string StatVitality { get; }
        string StatArmor { get; }
        string StatDodge { get; }
        string StatPower { get; }
        string StatInitiative { get; }
        string StatAccuracy { get; }
        string StatDownedVitality { get; }
        string StatRegeneration { get; }
        string StatBlock { get; }
        string StatPowerRegenaration { get; }
        string StatAction { get; }
        string StatUpkeep { get; }

        string ResistImpediment { get; }
        string ResistBleed { get; }
        string ResistFire { get; }
        string ResistElectric { get; }
        string ResistMagic { get; }
        string ResistPoison { get; }
        string ResistCold { get; }
        string ResistMind { get; }

        /// <summary>
        /// Skills come back as a List while perks, status effects and gears come back as arrays.
        /// </summary>
        List<Skill> GetBaseSkills();
        PerkEntry[] GetPerks();
        StatusEffectDisplay[] GetStatusEffects();
        UniGear[] GetEquippedGears();
    }

    public struct StatusEffectDisplay
    {
        public string Name;
        public string Duration;
        public string Description;
        public string DurationLong;
    }
}

namespace Vagrus.UI
{
    /// <summary>
    /// Serializable so Unity can save it and show its fields in the inspector, where the Header
    /// attributes group them.
    /// </summary>
    [Serializable]
    public struct RadialButtonInfo
    {
        public string Name;

        public string TooltipName;

        [Header("Position")]
        public RadialPos Position;

        [Header("Sprites")]
        public Sprite baseState;
        /// <summary>
        /// Unity UI sprite set for the highlighted, pressed and disabled looks, used alongside
        /// baseState.
        /// </summary>
        public SpriteState states;
    }

    public enum RadialMovementType
    {
        Unavailable,
        Move,
        March,
        Current,
        None
    }

    [Serializable]
    public enum RadialPos
    {
        Full,
        Top,
        Bottom
    }

    [Serializable]
    public enum RadialType
    {
        /// <summary>
        /// Combined actions such as MoveEnter are ordinary sequential values from 10 up, not bit
        /// flags.
        /// </summary>
        Move, March, Camp, QuickCamp, Enter, Explore, Scout, HuntForage, Mercenary, HuntForageMercenary,
        MoveEnter, MoveExplore, MarchEnter, MarchExplore
    }
}
