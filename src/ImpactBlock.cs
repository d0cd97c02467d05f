/*
 * Pairs a caravan property with a ModValue change, renders it as tooltip text and applies it to
 * the caravan. ToString formats the modifier with String.FormatModValue and follows it with a
 * readable property label, and the static list overload joins several blocks. GetModValue finds
 * the first block for a property, and a RESAll block can stand for any resistance that
 * Impact.IsRESAll accepts. Apply reads the caravan's current value, lets the ModValue change it by
 * reference and writes it back.
 */
using UnityEngine;
using System.Collections.Generic;


// Immediate impact on some properties
[System.Serializable]
public class ImpactBlock
{
	public ImpactProperty prop;
	/// <summary>
	/// Apply calls mod.Apply directly, so mod must be set when the block is built.
	/// </summary>
	public ModValue mod; // != null

	// --- Build -------------------------------------------------------------------------------

	public ImpactBlock(ImpactProperty prop, ModValue mod)
	{
		this.prop = prop;
		this.mod = mod;
	}


	// --- Tooltip -----------------------------------------------------------------------------

	// Get formated string
	public string ToString(Colorize colorize = Colorize.None)
	{
		return String.FormatModValue(mod, 1, colorize, false, true, true, 1f) + " " + GetImpactPropertyName();
	}

	// Get named impact property
	private string GetImpactPropertyName()
	{
		switch (prop)
		{
			case ImpactProperty.MaxMove: return "Max Movement";
			case ImpactProperty.MaxMarch: return "Max March";
			case ImpactProperty.FighterCons: return "Fighter Consumption";
			case ImpactProperty.OutriderCons: return "Outrider Consumption";
			case ImpactProperty.CrewGuardCons: return "Fighter Consumption";
			case ImpactProperty.ScoutCons: return "Scout Consumption";
			case ImpactProperty.BeastCons: return "Beast Consumption";
			case ImpactProperty.WorkerCons: return "Worker Consumption";
			case ImpactProperty.SlaveCons: return "Slave Consumption";
			case ImpactProperty.MountCons: return "Mount Consumption";
			case ImpactProperty.RESFire: return "Fire Resistance";
			case ImpactProperty.RESElectric: return "Electric Resistance";
			case ImpactProperty.RESMind: return "Mind Resistance";
			case ImpactProperty.RESCold: return "Cold Resistance";
			case ImpactProperty.RESMagic: return "Magic Resistance";
			case ImpactProperty.RESImped: return "Imped Resistance";
			case ImpactProperty.RESBleed: return "Bleed Resistance";
			case ImpactProperty.RESPoison: return "Poison Resistance";
			case ImpactProperty.RESAll: return "All Resistances";
		}
		// Any property without a label above falls back to its enum member name.
		return prop.ToString();
	}

	// Get formated list
	public static string ToString(List<ImpactBlock> blocks, Colorize colorize = Colorize.None)
	{
		string result = "";
		foreach(ImpactBlock element in blocks)
		{
			// Blocks are joined by a newline in Tooltip colouring and by a single space otherwise.
			// No separator goes before the first block, and an empty list returns "".
			if (result.Length > 0) result += colorize == Colorize.Tooltip ? "\n" : " ";
			result += element.ToString(colorize);
		}
		return result;
	}


	// --- Misc. -------------------------------------------------------------------------------

	// Get modvalue of specified prop
	public static ModValue GetModValue(List<ImpactBlock> blocks, ImpactProperty prop)
	{
		foreach (ImpactBlock element in blocks)
			if (element.prop == prop || (element.prop == ImpactProperty.RESAll && Impact.IsRESAll(prop))) return element.mod;
		return null;
	}

	// Apply
	public bool Apply()
	{
		int value = Game.game.caravan.GetProperty(prop);
		// The ModValue's success flag is passed back as is, and the value is written back to the
		// caravan even when success is false.
		bool success = mod.Apply(ref value);
		Game.game.caravan.SetProperty(prop, value);
		return success;
	}
}
