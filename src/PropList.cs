/*
 * Holds named, shared groupings of Prop values, so other code can pass a whole category, such as
 * every crew type or every outpost crew type, instead of building the list each time. Each field
 * is a static List created once when the class is first used, so every caller receives the same
 * instance; adding to or removing from one changes it for all later users.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropList 
{
	/// <summary>
	/// Shared empty list; a caller that added to it would make it non-empty for every other user.
	/// </summary>
	public static List<Prop> Empty = new List<Prop>();
	public static List<Prop> Movement = new List<Prop> { Prop.ActMove, Prop.ActMarch, Prop.MaxMove, Prop.MaxMarch };
	public static List<Prop> Status = new List<Prop> { Prop.Nutrition, Prop.Vigor, Prop.Obedience, Prop.Morale };
	public static List<Prop> CrewArmed = new List<Prop> { Prop.Scout, Prop.Fighter, Prop.Outrider };
	public static List<Prop> CrewArmedCompanion = new List<Prop> { Prop.Scout, Prop.Fighter, Prop.Outrider, Prop.Companion };
	/// <summary>
	/// The crew lists build on each other: CrewCompanion adds Companion to Crew, and the Total
	/// variants add Mount and Beast. A new crew type must therefore be added to every list meant to
	/// include it.
	/// </summary>
	public static List<Prop> Crew = new List<Prop>{ Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave };
	public static List<Prop> CrewCompanion = new List<Prop>{ Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Companion };
	public static List<Prop> CrewCompanionTotal = new List<Prop>{ Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Mount, Prop.Beast, Prop.Companion };
	public static List<Prop> CrewCompanionPassenger = new List<Prop>{ Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Companion, Prop.Passenger };
	public static List<Prop> CrewCompanionPassengerTotal = new List<Prop>{ Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Companion, Prop.Passenger, Prop.Mount, Prop.Beast };
	/// <summary>
	/// Same members as Crew plus Passenger, listed with Passenger first.
	/// </summary>
	public static List<Prop> CrewCombat = new List<Prop>() { Prop.Passenger, Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave };
	public static List<Prop> CrewCombatDefault = new List<Prop>() { Prop.Fighter, Prop.Outrider, Prop.Scout };
	public static List<Prop> CrewGuard = new List<Prop>() { Prop.Fighter, Prop.Outrider };
	public static List<Prop> CrewMountBeast = new List<Prop>() { Prop.Mount, Prop.Beast };
	/// <summary>
	/// The split lists use Prop.CrewGuard where Fighter and Outrider, the two members of the
	/// CrewGuard list above, would otherwise appear individually.
	/// </summary>
	public static List<Prop> CrewOutriderSplitTotal = new List<Prop>() { Prop.CrewGuard, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Mount, Prop.Beast };
	public static List<Prop> CrewOutriderSplitCompanionTotal = new List<Prop>() { Prop.CrewGuard, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Mount, Prop.Beast, Prop.Companion };
	public static List<Prop> CrewOutriderSplitCompanionPassengerTotal = new List<Prop>() { Prop.CrewGuard, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Companion, Prop.Passenger, Prop.Mount, Prop.Beast };
	public static List<Prop> CrewTotal = new List<Prop>() { Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Mount, Prop.Beast };
	/// <summary>
	/// Same as CrewTotal, with FreeMount in place of Mount.
	/// </summary>
	public static List<Prop> CrewTotalFreeMount = new List<Prop>() { Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker, Prop.Slave, Prop.FreeMount, Prop.Beast };
	public static List<Prop> CrewTotalWorkforce = new List<Prop>() { Prop.Slave, Prop.Worker, Prop.Passenger };
	public static List<Prop> CrewWorking = new List<Prop>() { Prop.Slave, Prop.Worker };
	/// <summary>
	/// CrewWOOutrider and CrewWOSlave are Crew with Outrider or Slave removed, respectively.
	/// </summary>
	public static List<Prop> CrewWOOutrider = new List<Prop> { Prop.Fighter, Prop.Scout, Prop.Worker, Prop.Slave };
	public static List<Prop> CrewWOSlave = new List<Prop> { Prop.Fighter, Prop.Outrider, Prop.Scout, Prop.Worker };
	public static List<Prop> CrewMarketUI = new List<Prop> { Prop.Fighter, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Mount, Prop.Beast };
	/// <summary>
	/// Same four members as Status, ordered with Morale first.
	/// </summary>
	public static List<Prop> StatusUI = new List<Prop> { Prop.Morale, Prop.Obedience, Prop.Nutrition, Prop.Vigor };
	public static List<Prop> CrewUpkeepUI = new List<Prop> { Prop.Companion, Prop.CrewGuard, Prop.Scout, Prop.Worker };
	public static List<Prop> CrewConsumptionUI = new List<Prop> { Prop.Companion, Prop.CrewGuard, Prop.Scout, Prop.Worker, Prop.Slave, Prop.Mount, Prop.Beast, Prop.Passenger };
	public static List<Prop> CrewArmedOutpost = new List<Prop> { Prop.ScoutOutpost, Prop.FighterOutpost };
	public static List<Prop> CrewWorkingOutpost = new List<Prop> { Prop.SlaveOutpost, Prop.WorkerOutpost };
	/// <summary>
	/// Combines CrewWorkingOutpost and CrewArmedOutpost and adds MountOutpost and BeastOutpost.
	/// </summary>
	public static List<Prop> CrewTotalOutpost = new List<Prop>() { Prop.SlaveOutpost, Prop.WorkerOutpost, Prop.ScoutOutpost, Prop.FighterOutpost, Prop.MountOutpost, Prop.BeastOutpost };
	public static List<Prop> CrewTotalOPDiffToOpt = new List<Prop>() { Prop.FighterOPDiffToOpt, Prop.ScoutOPDiffToOpt, Prop.CrewWorkingOPDiffToOpt, Prop.MountOPDiffToOpt, Prop.BeastOPDiffToOpt };
}
