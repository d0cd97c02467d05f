/*
 * Takes a snapshot of a camp when constructed: scalar settings are copied field by field, the crew
 * entries are added to the save's own list, and passengers and characters are stored only as their
 * UIDs.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The camp's settings, locks and ledger; passengers and characters in camp by their UIDs.
/// </summary>
[Serializable]
public class CampSave
{
	public int mor;
	public int vig;
	public bool oddJobsWorkers;
	public bool oddJobsSlaves;
	public bool moraleBoost;
	public bool healBoost;
	public bool silentHeal;
	public bool silentHF;
	public bool rationLock;
	public bool payLock;
	public bool huntingLock;
	public bool oddJobsLock;
	public bool promiseDouble;
	public bool payAll;
	public bool paid;
	public int consumptionRation;
	public int generalDefenceMode;
	public int settlementDefenceMode;
	public int unpaidDayCounter;
	public Vagrus.HFSave hfSave;
	/// <summary>
	/// The three lists start empty, so the save holds lists even when the camp has none to give.
	/// </summary>
	public List<CampCrew> campcrewlist = new List<CampCrew>();
	public List<string> passengerlist = new List<string>();
	public List<string> characterlist = new List<string>();

	public CampSave(Camp camp)
	{
		mor = camp.mor;
		vig = camp.vig;
		oddJobsWorkers = camp.oddJobsWorkers;
		oddJobsSlaves = camp.oddJobsSlaves;
		moraleBoost = camp.moraleBoost;
		healBoost = camp.healBoost;
		silentHeal = camp.silentHeal;
		silentHF = camp.silentHF;
		rationLock = camp.rationLock;
		payLock = camp.payLock;
		huntingLock = camp.huntingLock;
		oddJobsLock = camp.oddJobsLock;
		promiseDouble = camp.promiseDouble;
		payAll = camp.payAll;
		paid = camp.paid;
		consumptionRation = camp.consumptionRation;
		generalDefenceMode = camp.generalDefenceMode;
		settlementDefenceMode = camp.settlementDefenceMode;
		unpaidDayCounter = camp.unpaidDayCounter;
		hfSave = camp.hfSave;
		// A null list on the camp is skipped, leaving the matching list here empty rather than
		// null.
		if (camp.campcrewlist != null) campcrewlist.AddRange(camp.campcrewlist);
		// Entries that test false are left out, so this list can be shorter than the camp's.
		if (camp.passengerlist != null) foreach (Passenger passenger in camp.passengerlist) if (passenger) passengerlist.Add(passenger.GetUID());
		if (camp.characterlist != null) foreach (Character character in camp.characterlist) if (character) characterlist.Add(character.GetUID());
	}
}
