/*
 * Describes one modifier to a chance: a ChanceMod value, a multiply flag, and one subject the
 * modifier is tied to. Each constructor overload fills chancemod and multiply plus the single
 * field that matches the type of its third argument. The other subject fields keep their initial
 * values, so a reader finds the subject by checking which field was set.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class ChanceModifier
{
    public ChanceMod chancemod;
    public bool multiply;
    /// <summary>
    /// Reference-typed subjects start null; after construction at most one of them is non-null, and
    /// none if the argument passed was itself null.
    /// </summary>
    public Perk perk = null;
    public GameEvent gameEvent = null;
    public Goods goods = null;
    public Gear gear = null;
    public Passenger passenger = null;
    public Item item = null;
    public Equipment equipment = null;
    public CodexEntry codex = null;
    /// <summary>
    /// Holds the journal's ID string rather than the Journal object; only the Journal overload
    /// fills it, otherwise it stays null.
    /// </summary>
    public string journalID;
    public Character character = null;
    /// <summary>
    /// Enum subjects have no unset marker: when another overload is used they keep their zero
    /// value, which can't be told apart from a zero value passed on purpose.
    /// </summary>
    public RaceType raceType;
    public BackgroundType backgroundType;
    public AmbitionType ambitionType;
    public CallingType callingType;
    /// <summary>
    /// Starts as Prop.None, so it differs from its initial value only when the Prop overload is
    /// given some other value.
    /// </summary>
    public Prop prop = Prop.None;

    /// <summary>
    /// The compile-time type of the third argument picks which subject field is filled; a bare null
    /// literal would be ambiguous among the reference-typed overloads.
    /// </summary>
    public ChanceModifier(ChanceMod chancemod, bool multiply, Perk perk)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.perk = perk;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, GameEvent gameEvent)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.gameEvent = gameEvent;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Goods goods)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.goods = goods;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Gear gear)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.gear = gear;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Passenger passenger)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.passenger = passenger;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Item item)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.item = item;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Equipment equipment)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.equipment = equipment;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, CodexEntry codex)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.codex = codex;
    }

    /// <summary>
    /// Reads journal.ID once, at construction, so a later change to the journal's ID is not
    /// reflected here.
    /// </summary>
    public ChanceModifier(ChanceMod chancemod, bool multiply, Journal journal)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.journalID = journal.ID;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Character character)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.character = character;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, RaceType raceType)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.raceType = raceType;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, BackgroundType backgroundType)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.backgroundType = backgroundType;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, AmbitionType ambitionType)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.ambitionType = ambitionType;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, CallingType callingType)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.callingType = callingType;
    }

    public ChanceModifier(ChanceMod chancemod, bool multiply, Prop prop)
    {
        this.chancemod = chancemod;
        this.multiply = multiply;
        this.prop = prop;
    }
}
