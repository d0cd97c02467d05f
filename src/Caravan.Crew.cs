/*
 * Manages the caravan's crew counts and answers "would the cargo overflow?" questions. Each such
 * question takes a SaveCargoCrew snapshot, applies the change for real, reads cargo.needThrowOut,
 * clears the throw-out state and restores the snapshot. All crew changes go through AddCrew. It
 * edits one property, keeps outriders and mounts in step and recalculates cargo size;
 * AddCrewAction sits on top and spreads a loss across other crew groups. The same part also runs
 * the ordered end-of-day sequence, settlement entry and exit, the checks for which map actions are
 * allowed, achievement and curse tracking, and the pointer steps of the crew-combat tutorials.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using Vagrus.Data;

///////////////////////////////////////////////////////////////////////////////

public partial class Caravan : MonoBehaviour
{
	///////////////////////////////////////////////////////////////////////////////

	public bool RemoveHeroSelect(Character character)
	{
		// An unresolved character returns false before the list is touched.
		GameCharacter gameCharacter = GetGameCharacter(character);
		if (gameCharacter == null) return false;

		// Removing inside the foreach is followed at once by a return, so the enumerator is never
		// advanced after the list changes.
		foreach (GameCharacter gc in heroselects)
		{
			if (gc == gameCharacter)
			{
				heroselects.Remove(gc);
				return true;
			}
		}

		// Reached when the character is not in heroselects.
		return false;
	}

	/// <summary>
	/// Always reports success, even when the list was already empty.
	/// </summary>
	public bool RemoveAllHeroSelect()
	{
		heroselects.Clear();
		return true;
	}

	///////////////////////////////////////////////////////////////////////////////

	public int GetMaxOutrider()
	{		
		// The outrider cap is the smaller of guard crew and mounts. For example, 12 guards and 8
		// mounts give 8.
		int count = GetProperty( Prop.CrewGuard );
		int capacity = GetProperty( Prop.Mount );
		
		if (count < capacity) return count;
		return capacity;
	}

	public int GetArmedCrewRate(bool outpost = false)
	{		
		// The outpost flag switches both the numerator and the denominator to their outpost
		// variants together.
		int count = outpost ? GetProperty( Prop.CrewArmedOutpost ) : GetProperty( Prop.CrewArmed );
		int total = outpost ? GetProperty( Prop.CrewTotalOutpost ) : GetProperty( Prop.CrewTotal );

		// Integer percentage that truncates toward zero. For example, 7 armed out of 20 total
		// gives 35. A total of zero gives 0 instead of dividing.
		if (total > 0) return 100 * count / total;
		return 0;
	}

    /// <summary>
    /// Moves fighters into outriders and returns how many actually moved. The request is clamped by
    /// the fighters available and by the free outrider room under GetMaxOutrider. For example, a
    /// request of 5 with 3 fighters, a cap of 8 and 6 current outriders moves min(5, 3, 2) = 2.
    /// </summary>
    public int MountOutriders(int count) 
	{
		// Zero or negative requests change nothing and skip the UI invalidation.
		if (count <= 0) return 0;

		InvalidateUI();

		int maxOutrider = GetMaxOutrider();

		// Outriders above the current cap are cut down to the cap first, so maxOutrider -
		// curOutriders below cannot be negative. The cut outriders are not added back to fighters.
		if (GetProperty(Prop.Outrider) > maxOutrider) 
			SetProperty(Prop.Outrider, maxOutrider);

        int avaFighters = GetProperty( Prop.Fighter );
        int curOutriders = GetProperty( Prop.Outrider );

		int finalCount = count;		
		
		if (finalCount > avaFighters) 
			finalCount = avaFighters;

		// The free room is measured after the clamp above, so a caravan already at its cap mounts
		// 0.
		if (finalCount > maxOutrider - curOutriders) 
			finalCount = maxOutrider - curOutriders;

        // Has space for more outriders? Mount!
        AddProperty( Prop.Fighter, -finalCount );
        AddProperty( Prop.Outrider, finalCount );
		
		// Recalculating here updates cargo.needThrowOut, which IsCargoOverflowIfMountOutrider
		// reads right after calling this method.
		cargo.UpdateSize();
		return finalCount;
    }

    /// <summary>
    /// Moves outriders back to fighters. Only the current outrider count limits it; the fighter
    /// count has no upper bound here. For example, a request of 5 with 3 outriders moves 3.
    /// </summary>
    public int UnmountOutriders(int count) 
	{
		if (count <= 0) return 0;

		InvalidateUI();

		int maxOutrider = GetMaxOutrider();

		// The outrider count is clamped to the cap before the transfer, as in MountOutriders, so
		// the outriders available to unmount never exceed GetMaxOutrider.
		if (GetProperty(Prop.Outrider) > maxOutrider) 
			SetProperty(Prop.Outrider, maxOutrider);

        int avaFighters = GetProperty( Prop.Fighter );
        int curOutriders = GetProperty( Prop.Outrider );

		int finalCount = count;
		
		if (finalCount > curOutriders) 
			finalCount = curOutriders;

        // Has space for more fighters? Unmount!
        AddProperty( Prop.Outrider, -finalCount );
        AddProperty( Prop.Fighter, finalCount );

		// This is the UpdateSize(true) form, unlike MountOutriders.
		// IsCargoOverflowIfUnmountOutrider relies on this call to set needThrowOut.
		cargo.UpdateSize(true);
		return finalCount;
    }

    public bool IsCargoOverflowIfMountUp() 
    {
        // The snapshot must be taken before any change, so that Restore below can undo the crew
        // and property edits.
        SaveCargoCrew snapshot = new SaveCargoCrew(); // Not readonly, plus overhead

        // Applies the all-mounted statuses for real so that UpdateSize sees the mounted caravan.
        AddStatus(Property.GetAllMounted()); // Assume mount up
        cargo.UpdateSize();

        // Read before the reset below, because that reset erases the result.
        bool overflow = cargo.needThrowOut;

        // Release overflow and restore cargo sizes
        cargo.needThrowOut = false;
        // Clears the throw-out state that UpdateSize left behind, so that the probe leaves no
        // items marked for discarding.
        cargo.ClearThrowOut();
        // Statuses are removed explicitly before Restore, matching the AddStatus above.
        RemoveStatus(Property.GetAllMounted());

        // Restore old caravan values        
        snapshot.Restore();

        return overflow;
    }

	public bool IsCargoOverflowIfButcher(Prop prop, int count) 
	{
		// Per-beast supply comes from the crew entry for prop. Dividing by the supply stack size
		// turns it into cargo slots.
		int beastSupply = Crew.FindByProperty(prop).supplyEquivalent.GetMiddleInt();
		int availableSlots = cargo.GetAvailableSlots();
		int stackSize = Goods.GetSupply().GetStackSize();

		// Returns false without simulating whenever free slots minus the slots needed (integer
		// division) is zero or less. For example, 10 supply per beast, 3 beasts and a stack of 10
		// need 3 slots. With 3 free slots it returns false at once; with 5 free slots the
		// simulation runs.
		if (availableSlots - beastSupply * count / stackSize <= 0) return false;
		
        SaveCargoCrew snapshot = new SaveCargoCrew();

        // AddProperty is used rather than AddCrew, so the outrider/mount coupling in AddCrew is
        // not applied to this trial change.
        AddProperty(prop, -count); // Assume reduce supply
        cargo.UpdateSize();

        bool overflow = cargo.needThrowOut;

        // Release overflow and restore cargo sizes
        cargo.needThrowOut = false;
        cargo.ClearThrowOut();

        // Restore old caravan values        
        snapshot.Restore();

        return overflow;
    }

 	public bool IsCargoOverflowIfLiberateSlaves(int count)
    {
		int availableSlots = cargo.GetAvailableSlots();
		// With no free slots the method reports no overflow and skips the simulation.
		if (availableSlots == 0) return false;

        SaveCargoCrew snapshot = new SaveCargoCrew(); // Not readonly, plus overhead

        // Converts count slaves into workers for the probe. Nothing here checks that count is
        // within the slave total.
        AddProperty(Prop.Slave, -count);
		AddProperty(Prop.Worker, count);
        cargo.UpdateSize();

        bool overflow = cargo.needThrowOut;

        // Release overflow and restore cargo sizes
        cargo.needThrowOut = false;
        cargo.ClearThrowOut();

        // Restore old caravan values
        snapshot.Restore();

        return overflow;
    }

    public bool IsCargoOverflowIfMountOutrider(int count)
    {
		int availableSlots = cargo.GetAvailableSlots();
		if (availableSlots == 0) return false;

        SaveCargoCrew snapshot = new SaveCargoCrew(); // Not readonly, plus overhead

		// The real MountOutriders is used, which already invalidates the UI and calls
		// cargo.UpdateSize, so no separate resize is needed before reading the flag.
		MountOutriders(count);

        bool overflow = cargo.needThrowOut;

        // Release overflow and restore cargo sizes
        cargo.needThrowOut = false;
        cargo.ClearThrowOut();

        // Restore old caravan values
        snapshot.Restore();

        return overflow;
    }

    public bool IsCargoOverflowIfUnmountOutrider(int count)
    {
        // Unlike the mount probe, there is no early exit on zero free slots here.
        SaveCargoCrew snapshot = new SaveCargoCrew(); // Not readonly, plus overhead

		UnmountOutriders(count);

        bool overflow = cargo.needThrowOut;

        // Release overflow and restore cargo sizes
        cargo.needThrowOut = false;
        cargo.ClearThrowOut();

        // Restore old caravan values
        snapshot.Restore();

        return overflow;
    }

 	///////////////////////////////////////////////////////////////////////////

    public bool SetCrew(Prop prop, int qty, bool simulate = false)
	{
		// Turns an absolute target into a delta for AddCrew. For example, a current count of 8 and
		// a qty of 5 give AddCrew(prop, -3).
		InvalidateUI();
		
		int current = GetProperty( prop );
		int difference = qty - current;
		
		int diffCount = AddCrew( prop, difference, simulate );
		// In simulate mode AddCrew returns only 1 or 0. A failure is reported only when the target
		// is non-zero and the simulated change was rejected. Without simulate the result is always
		// true.
		if (simulate == true && qty != 0 && diffCount == 0) return false;

		return true;
	}

    /// <summary>
    /// Tries a crew change, and an optional switch of beast type, against the cargo. Then it rolls
    /// back through the snapshot. As in the other checks, needThrowOut is reset before the restore.
    /// </summary>
    public bool IsCargoOverflowIfChangeCrewMember(Prop prop = Prop.None, BeastType beastType = BeastType.Unknown, int qty = 0) 
    {
        // With no free slots the method reports no overflow without running the simulation.
        if (cargo.GetAvailableSlots() == 0) return false;

        SaveCargoCrew snapshot = new SaveCargoCrew(); // Not readonly, plus overhead

		// Assume add and remove changes
        AddCrew( prop, qty ); 
		// The beast type is switched only when a real type is passed, so the default Unknown
		// leaves the current one in place.
		if (beastType != BeastType.Unknown) this.beastType = beastType;

        // Recalculated after both the crew change and the beast-type change, so both affect
        // needThrowOut.
        cargo.UpdateSize(true);

        bool overflow = cargo.needThrowOut;

        // Release overflow and restore cargo sizes
        cargo.needThrowOut = false;
        cargo.ClearThrowOut();
        
		// Restore old caravan values        
        snapshot.Restore();

        return overflow;
    }

	///////////////////////////////////////////////////////////////////////////

	// Useful for Towns with random crews
	public List<PropQty> GetRandomCrewList(List<Prop> propList, int totalqty)
	{
		// Hands out abs(totalqty) single units, each carrying the sign of totalqty, to props
		// chosen at random. The returned list is empty when totalqty is 0 or propList is empty.
		List<PropQty> crewList = new List<PropQty>();
		if (totalqty == 0) return crewList;

		// A negative total makes every unit a removal.
		int sign = totalqty >= 0 ? 1 : -1;
		int remain = Mathf.Abs(totalqty);
		
		// At most 256 passes over propList. If Game.Test fails too often, the list can hold fewer
		// units than requested.
		for (int step = 0; step < 256 && remain > 0; step++)
		{
			foreach (Prop prop in propList)
			{
				// For removals, props whose current value is 0 are skipped, so nothing is taken
				// from an empty group.
				if (Game.Test(10) && (sign >= 0 || GetProperty(prop) != 0))
				{
					PropQty.Add(ref crewList, prop, sign);
					--remain;

					if (remain <= 0)
					{
						// Leaves only the inner foreach; the outer loop then stops because remain
						// is no longer positive.
						break;
					}
				}
			}
		}

		return crewList;
	}

    /// <summary>
    /// Flat losses of fighters, beasts or FighterOnly are spread across other groups until the loss
    /// is covered. Every other case goes straight to AddCrew. The return value is qty plus the part
    /// that could not be removed, so it is the negative amount actually lost.
    /// </summary>
    public int AddCrewAction(Prop prop, int qty, bool simulate = false, bool percent = false, int minchange = 0, int maxchange = 0, bool changelimit = false)
    {
        int count;

        // FighterOnly draws only on fighters and then outriders, never on scouts or workers.
        if (prop == Prop.FighterOnly)
        {
            if (qty < 0 && !percent)
            {
                count = -qty;
                // AddCrew returns the positive amount removed, so count becomes what is still
                // owed.
                count -= AddCrew(Prop.Fighter, -count, simulate);

                if (count > 0) // Unmounted
                {
                    // Outriders are unmounted into fighters, and then that many fighters are
                    // removed.
                    var rest = UnmountOutriders(count);
                    count -= AddCrew(Prop.Fighter, -rest, simulate);
                }

                // For example, a qty of -10 with all 10 covered leaves count 0 and returns -10. If
                // only 7 could be taken, it returns -3.
                return qty + count;
            }
            else return AddCrew(Prop.Fighter, qty, simulate, percent, minchange, maxchange, changelimit);
        }

        // Full fallback order for a fighter loss: fighters, unmounted outriders, then a split
        // between scouts and workers, then a final sweep of scouts and then workers.
        if (qty < 0 && !percent && prop == Prop.Fighter)
        {
            count = -qty;
            count -= AddCrew(Prop.Fighter, -count, simulate);
            if (count > 0) // Unmounted
            {
                var rest = UnmountOutriders( count );
            	count -= AddCrew( Prop.Fighter, -rest, simulate );
            }		
            if (count > 0) // Untravelled
            {
				// Scouts take the larger half of an odd remainder. For example, a count of 5 gives
				// rest1 = 2 for workers and rest2 = 3 for scouts.
				var rest1 = count / 2;
				var rest2 = count - rest1;
                count -= AddCrew( Prop.Scout, -rest2, simulate );
                if (count > 0) count -= AddCrew( Prop.Worker, -rest1, simulate );
            }
            if (count > 0) count -= AddCrew(Prop.Scout, -count, simulate);
            if (count > 0) count -= AddCrew(Prop.Worker, -count, simulate);

            return qty + count;
        }

        // A beast loss falls back to mounts for any part the beast pool could not cover.
        if (qty < 0 && !percent && prop == Prop.Beast)
        {
            count = -qty;
            count -= AddCrew(Prop.Beast, -count, simulate);
            if (count > 0) count -= AddCrew(Prop.Mount, -count, simulate);
            return qty + count;
        }

        // Gains, percent changes and every other prop go through AddCrew unchanged.
        return AddCrew(prop, qty, simulate, percent, minchange, maxchange, changelimit);
    }

    // Returns 1 or 0 if simulated, the amount of change if applied
	public int AddCrew(Prop prop, int qty, bool simulate = false, bool percent = false, int minchange = 0, int maxchange = 0, bool changelimit = false)
	{
		// Prop.None returns 0 before the UI is invalidated.
		if (prop == Prop.None) return 0;

		InvalidateUI();

		int before = GetProperty( prop );

		// In simulate mode this only answers yes (1) or no (0), and nothing is changed. A percent
		// change on a base of 0 is refused, and so is a flat change that would drop below zero.
		// For example, before = 3 and qty = -5 return 0.
		if (simulate) 
		{
			// Simulate the change
			if (percent && before == 0)
				return 0;
			if (!percent && before + qty < 0)
				return 0;

			return 1;
		}

		int curOutriders = 0;
		int curMounts = 0;
		
		int availableFighters = 0;
		int finalOutriders = 0;
		int finalMounts = 0;
		
		// Outriders and mounts are linked, so their prior values are recorded before the change to
		// measure how much each moved.
		bool outrider =
			prop == Prop.Outrider || 
			prop == Prop.Mount;

		if (outrider)
		{
			curOutriders = GetProperty( Prop.Outrider );
			curMounts = GetProperty( Prop.Mount );
		}

		// Set the change
		PropInstance propInstance = FindProperty(prop);
	
        // The min/max change bounds apply to this one Add only and are reset right after, so later
        // changes are not limited by them.
        if (changelimit) propInstance.SetMinMaxChange(minchange, maxchange);	
		if (percent) propInstance.AddPercent( qty );
		else propInstance.Add( qty );
        propInstance.ResetMinMaxChange();

		if (outrider)
		{
			availableFighters = GetProperty( Prop.Fighter );
			finalOutriders = GetProperty( Prop.Outrider );
			finalMounts = GetProperty( Prop.Mount );

			// Mount outriders but have no available fighters? Unmount!
			int addedOutriders = finalOutriders - curOutriders;
			// When mounts are lost, outriders that no longer have a mount are sent back to
			// fighters. When outriders are added, mounts are raised by the same amount so each
			// outrider keeps a mount.
			int addedMounts = finalMounts - curMounts;
			
			if (prop == Prop.Mount && addedMounts < 0)
			{
				// For example, 6 outriders with mounts going from 8 to 4 gives missing = 2.
				// Outriders become 4 and fighters gain 2.
				int missing = curOutriders - finalMounts;
				if (missing > 0) 
				{
					SetProperty( Prop.Outrider, finalMounts );
					SetProperty( Prop.Fighter, availableFighters + missing );
				}				
			}
			else if (prop == Prop.Outrider) SetProperty( Prop.Mount, curMounts + addedOutriders );
		}

		// Cargo is always recalculated after a real change, so the overflow probes can read
		// needThrowOut right after calling this.
		cargo.UpdateSize(true);
		
		// Return the amount of change the caravan experienced
		int after = GetProperty( prop );
		// Always reports a positive magnitude. For example, before = 10, qty = -4 and after = 6
		// return 4; a gain from 10 to 13 returns 3.
		if (qty <= 0) return before - after;
		return after - before;
	}

	///////////////////////////////////////////////////////////////////////////
	// Pathfinding
	///////////////////////////////////////////////////////////////////////////

	public int GetPathNodes()
	{
		return movePath.Count;
	}

	public bool IsEmptyPath()
	{
		// A path of zero or one node has no step to take.
		return movePath.Count <= 1;
	}

	public Node GetPathLastNode()
	{
		// Requires a non-empty movePath; an empty list has no index Count - 1.
		return movePath[movePath.Count - 1];
	}

	/// <summary>
	/// A path of n nodes yields n - 1 lines, one for each consecutive pair. The Unity object truth
	/// test skips the first node, which has no predecessor.
	/// </summary>
	private void GetPathLines(out List<Line> lines, List<Node> path)
	{
		lines = new List<Line>();

		Node lastnode = null;
		foreach (Node node in path)
		{
			if (lastnode) 
			{
				Line line = Node.FindLineByNodes(node, lastnode);
				lines.Add(line);
			}

			lastnode = node;
		}
	}
 
	///////////////////////////////////////////////////////////////////////////
	// Cheats
	///////////////////////////////////////////////////////////////////////////

	public void ToggleFreeMove() 
	{ 
		// Scouting is reset and the day ends with the flag already flipped, so the next day runs
		// under the new movement mode.
		game.scouting.Reset();
		freemove = !freemove;
		EndTurn();
	}

	public void ToggleSkills() { allskill = !allskill; }
	public void ToggleFreeRF() { freeRF = !freeRF; }

	public void ToggleTestScout() 
	{ 
		// Cycles through 0, 1, 2 and back to 0.
		testscout ++; 
		if (testscout > 2) testscout = 0;
	}

	public void ToggleSingleCoin() { InvalidateUI(); singlecoin = !singlecoin; }

	///////////////////////////////////////////////////////////////////////////

    public void CaravanAchievementChecks() 
    {
        // Stats are read once at the start. Each threshold tier is nested, so higher tiers unlock
        // only inside their base condition.
        int combatStrength = GetProperty(Prop.CombatStrength);
        int crewArmedCompanion = GetProperty(Prop.CrewArmedCompanion);

        int crewWorker = GetProperty(Prop.CrewWorking);
        int cargoValue = GetProperty(Prop.Cargo);
        int beastQty = GetProperty(Prop.Beast);

        // Combat strength tiers of 250, 500 and 1000 apply only while armed companion crew is at
        // most 50.
        if (crewArmedCompanion <= 50 && combatStrength >= 250) 
        {
            Achievement.Unlock( Achievement.FindByUID("rec2BSHVJlH0j3qUG") );
            if (combatStrength >= 500) Achievement.Unlock( Achievement.FindByUID("recQakvC4EhUm0UOd") );
            if (combatStrength >= 1000) Achievement.Unlock( Achievement.FindByUID("rec5o7rKukwMTz7EO") );
        }

        // Requires exactly 6 roles; a count above 6 does not qualify.
        if (role.GetCount() == 6) 
            Achievement.Unlock( Achievement.FindByUID("rec1DHWM8Xhb0g7gv") );

        // Cargo of 600 or more with at most 50 working crew and 5 beasts unlocks the first tier; 4
        // beasts or fewer unlocks the second as well.
        if (crewWorker <= 50 && beastQty <= 5 && cargoValue >= 600) 
        {
            Achievement.Unlock( Achievement.FindByUID("rec2VFjkSmurzhh5v") );
            if (beastQty <= 4) Achievement.Unlock( Achievement.FindByUID("rechIbrS4yA6iR3dt") );
        }
    }

    public void CurseAchievementCheck(int dayCount) 
    {
        // Once that achievement is unlocked, no curse tracking runs.
        if (Achievement.FindByUID( "recUWSZeO20bxbIwY" ).IsUnlocked()) return; // All cursed unlocked
        
        Property sergorodCurse = null;
        // Each curse follows the same pattern. Its flag is raised while the curse status is held
        // before day 20. If the status is missing, the flag is lowered, and a warning is logged
        // first if the flag was up and the day is 20 or later. Since the flag is then lowered,
        // each loss logs at most once.
        if (!HasStatus(sergorodCurse = Property.FindByUID( "reciYlYGxA2OMEkUG"))) 
        {
            if (sergorodOn && dayCount >= 20) 
            {
                // Both placeholders in the log template are filled with titles: the achievement
                // and the curse whose status was lost.
                string log = TextTemplate.GetText(TextTemplateType.GameLog, "AchievementNotUnlockable").Replace(
					"%achievement%", Achievement.FindByUID("rec5LljLVJNFBbqM7").GetTitle() ).Replace(
					"%curse%", sergorodCurse.GetTitle(false) );

                GameLogUI.Add(GameLogType.Warning, log, "" );
            }
            sergorodOn = false;
        }
        else if (dayCount < 20) sergorodOn = true;
        
        // Same pattern as above, with ahskulOn as the flag.
        Property ahskulCurse = null;
        if (!HasStatus(ahskulCurse = Property.FindByUID( "recPz7824zWs9OSlO"))) 
        {
            if (ahskulOn && dayCount >= 20) 
            {
                string log = TextTemplate.GetText(TextTemplateType.GameLog, "AchievementNotUnlockable").Replace(
					"%achievement%", Achievement.FindByUID("rec3hh7oB9ruv6JGU").GetTitle() ).Replace(
					"%curse%", ahskulCurse.GetTitle(false) );

                GameLogUI.Add(GameLogType.Warning, log, "" );
            }
            ahskulOn = false;
        }
        else if (dayCount < 20) ahskulOn = true;

        // Same pattern, with the flag field spelled balurkaalOn.
        Property balurakaalCurse = null;
        if (!HasStatus(balurakaalCurse = Property.FindByUID( "recq4hY6CpF4xxayL"))) 
        {
            if (balurkaalOn && dayCount >= 20) 
            {
                string log = TextTemplate.GetText(TextTemplateType.GameLog, "AchievementNotUnlockable").Replace(
					"%achievement%", Achievement.FindByUID("recg4E4fIULrcmWHf").GetTitle() ).Replace(
					"%curse%", balurakaalCurse.GetTitle(false) );

                GameLogUI.Add(GameLogType.Warning, log, "" );
            }
            balurkaalOn = false;
        }
        else if (dayCount < 20) balurkaalOn = true;
    }

    ///////////////////////////////////////////////////////////////////////////

	// Transition Handler
	public void EndTurn(bool autocamp = false)
	{
		// Runs the end-of-day steps in order. The calendar advances, the path is cleared, tasks
		// and node conditions update, then statuses, then movement and resourcefulness are
		// refilled, scheduled actions run, and the day is saved. Later steps read values set by
		// earlier ones, so the order matters.
		InvalidateUI();

		// NextDay returning false means the day limit was hit.
		if (!game.calendar.NextDay())
		    ReachMaxDays();		// too much caravan day

        // Runs after the day advances, so achievements see the state at the start of the new day.
        CaravanAchievementChecks(); 

		Console.Debug("[DAY] " + game.calendar.GetDayCount());
		
		Node.CloseRadialUI();

		ClearPath();

		taskHolder.Update();

		Node.UpdateConditions();

		// Settlement resources are regenerated only while the caravan is inside one.
		if (InSettlement()) curNode.GenerateResources(true);

		// Both counters rise every day; EndCampEvent resets the one that matches the event it
		// triggers.
		++daysWithoutEvent;
		++daysWithoutCrewCombat;

		// The daily dependency pass runs before the end-of-turn status update.
		Property.UpdateStatuses(DependencyScope.Daily, null);
        UpdateStatusesEndTurn();		
				
		// Refill MP counters
		UpdateMaxMovements(true);
		// Stored movements are updated after the maximums are refreshed by the line above.
		game.camp.UpdateStoredMovements();
		
		Console.Debug("[CAMP] Reload movement: " + FormatProperty(PropList.Movement, "="));

		SetTargetNode(null, true);

		// Scheduled actions run after movement is refilled and before resourcefulness is reset to
		// its maximum.
		game.RunScheduledActions();	
		
		FindProperty(Prop.Resourcefulness).SetToMax();
		Console.Debug("[CAMP] Reload resourcefulness: " + GetProperty(Prop.Resourcefulness));

		// Rebuilt at the end so that it uses the new day's statuses and conditions.
		curNode.BuildHFChances();

		// The daily save is skipped when camping automatically, after game over, or while an event
		// is active.
		if (!autocamp && (!Tutorial.status.gameOver && !game.IsActiveEvent())) 
			game.saveGame.Save( SaveGame.GetDailySaveFile(), false, true );
		
		// The checkpoint-2 flag is cleared before saving, so this save happens only once.
		if (Game.IsPrologueTutorial() && Tutorial.saveCheckPoint2NextDay)
		{
		  Tutorial.saveCheckPoint2NextDay = false;
		  game.saveGame.Save( SaveGame.GetCheckpointFile(2), true, true );
		}
		else if (Game.IsVanillaTutorial() && game.calendar.GetDayCount() < 4)
		{
		  game.caravan.ShowVanillaTutorial();
		}

		// DoBlackRot runs only when the caravan has that status.
		if (game.caravan.HasStatus(Property.FindByUID("recM9jq6PpGnPov2I"))) game.camp.DoBlackRot();

		if ((Game.IsPrologueTutorial() || Game.IsVanillaTutorial()) && game.calendar.GetDayCount() >= 30) 
			ShowTutorialMarchQuickCamp();
	}
	///////////////////////////////////////////////////////////////////////////
	
	private void ReachMaxDays() 
	{
		// Once reachMaxDaysPass is set, hitting the day limit no longer opens the time-limit UI.
		if (Game.reachMaxDaysPass)
			return;

		OpenTimeLimitUI();
	}

	///////////////////////////////////////////////////////////////////////////

	public bool CanEnterSettlement(Node node, bool checkUI = true)
	{
		// Only points of interest count as settlements. The checks then fail on open UI, disabled
		// tutorial actions, or an active scouting tutorial.
		if (!node.IsPOI()) return false;

		if (checkUI && IsOpenAnyDynamicUI()) return false;
		
		// The nested if works like an and: both tutorial switches must be on in the prologue.
		if (Game.IsPrologueTutorial()) if (!Tutorial.status.enterSettlementEnabled || !Tutorial.status.nodeActionsEnabled) return false;

		if (Game.IsPrologueTutorial() && IsTutorialActive("ScoutingActive")) return false;

		return true;
	}

	public bool CanCamp(Node node, bool checkUI = true) 
	{
		// An open camp UI blocks camping even when checkUI is false.
		if (IsOpenCampUI()) return false;

		if (checkUI && IsOpenAnyDynamicUI()) return false;
		
		if (Game.IsPrologueTutorial()) if (!Tutorial.status.campEnabled || !Tutorial.status.nodeActionsEnabled) return false;

		if (Game.IsPrologueTutorial() && IsTutorialActive("ScoutingActive")) return false;

		return true;
	}

	public bool CanExplore(Node node, bool checkUI = true) 
	{
		// Exploring needs a pending explore event from PullExploreEvent, enough movement, and a
		// node that is not a point of interest.
		if (!IsExploreEvent()) return false;
		
		if (!IsExploreEnabled(node)) return false;
		
		if (node.IsPOI()) return false;

		if (checkUI && IsOpenAnyDynamicUI()) return false;
		
		if (Game.IsPrologueTutorial() && !Tutorial.status.nodeActionsEnabled) return false;

		if (Game.IsPrologueTutorial() && IsTutorialActive("ScoutingActive")) return false;

		return true;
	}

	public bool IsExploreEnabled(Node node = null)
	{
		// Without a node, only the base explore cost is checked. With a node, the path cost from
		// the current node is added. For example, a base cost of 2 and a path of 3 need at least
		// 5.
		if (node == null) return GetMovePlusMarch() >= CaravanTweak.ExploreMovementPoints;
		int mps = 0;
		Node.PathFinding(curNode, node, ref mps, 1000, false);	
		return GetMovePlusMarch() >= (CaravanTweak.ExploreMovementPoints + mps);
	}

	public bool CanScout(Node node, bool checkUI = true)
	{
		if (Game.IsPrologueTutorial()) if (!Tutorial.status.scoutEnabled || !Tutorial.status.nodeActionsEnabled) return false;
		
		if (checkUI && IsOpenAnyDynamicUI()) return false;

		return true;
	}
	
	///////////////////////////////////////////////////////////////////////////

	public void UpdateAvailableCityEvents()
	{
		InvalidateUI();

		// Without a current node the previous cityEvents list is kept and passed on as it is.
		if (curNode != null) 
			cityEvents = GameEvent.GetNodeEvents(curNode, EventOccurrence.City);

		if (storyUI) storyUI.UpdateAvailableStories(cityEvents);
	}

	///////////////////////////////////////////////////////////////////////////
	
  	public void EndCampEvent(System.Action callback) 
    {
        // In the prologue on day 3 a fixed event is used. Otherwise a common, a task and a
        // crew-combat event are each picked with their own chance, and ChooseEvent picks among
        // them.
        bool major = false;

		GameEvent evt = null;
           
		if (Game.IsPrologueTutorial() && game.calendar.GetDayCount() == 3)
		{
			evt = GameEvent.FindByUID("tGX3M8iipaCMb2PB"); // Agos5 (In Coop);
		}
		else
		{
			GameEvent nodeCommonAct = GameEvent.PickEvent(curNode, EventOccurrence.Camping, CityEventType.None, EventCategory.Normal, GetEventChance(), null, major, false);
			GameEvent nodeTaskAct = GameEvent.PickEvent(curNode, EventOccurrence.Camping, CityEventType.None, EventCategory.Task, GetTaskChance(), null, major, false);
        	GameEvent nodeCrewCombatAct = GameEvent.PickEvent(curNode, EventOccurrence.Camping, CityEventType.None, EventCategory.CrewCombat, GetCrewCombatChance(), null, major, false);

			evt = ChooseEvent( curNode, nodeCommonAct, nodeCrewCombatAct, nodeTaskAct );
		} 

        if (evt)
        {
			// Only the counter that matches the chosen event's kind is reset.
			if (evt.IsCrewCombat()) daysWithoutCrewCombat = 0;
			else daysWithoutEvent = 0;

            GameEvent.TriggerNewEvent(evt, curNode, callback);
        }
        else 
        {
            // With no event the callback runs at once, so the caller's follow-up happens on both
            // paths.
            callback();
        }
	}

	///////////////////////////////////////////////////////////////////////////

	public bool InSettlement()
	{
		return insettlement;
	}

	public void EnterSettlement()
	{
		// The settlement-entry tutorial is closed first, so it does not stay open over the city
		// event or settlement UI.
		if (Game.IsPrologueTutorial() && IsTutorialActive("EnterSettlement")) CloseTutorialUI();

		InvalidateUI();

		game.scouting.Reset();

    	// Try to trigger a city event
		GameEvent nodeCityAct = GameEvent.PickEvent(curNode, EventOccurrence.City, CityEventType.Enter, EventCategory.Normal, 100, null, false, false);

        // The entry event is picked with chance 100. If it is found, opening the settlement is
        // left to EnterSettlementEventCallBack; otherwise the settlement opens directly.
        if (nodeCityAct)
            GameEvent.TriggerNewEvent(nodeCityAct, curNode, EnterSettlementEventCallBack);
		else 
			OpenSettlement();
	}

	public void LeaveSettlement(bool fromEvent = false) 
	{
		InvalidateUI();

		insettlement = false;
		Console.Debug("LeaveSettlement(" + fromEvent.ToString() + ")");
		// Stored for EnterSettlementEventCallBack, which skips reopening the settlement when an
		// event made the caravan leave.
		leaveSettlementFromEvent = fromEvent;
		CloseCaravanUI();
		OpenMiniCaravanUI();
		// The autosave happens after the UI switches from the caravan view to the mini caravan
		// view.
		game.saveGame.Save( SaveGame.GetAutoSaveFile(), true, true );

		if (Game.IsPrologueTutorial()) 
		{
			// Save on Voor
			if (curNode.GetUID() == "nod5n8z3KmLqu035000y") ShowTutorialSaveLoad();
			// Agos about more hints
			else if (curNode.GetUID() == "nodrPu63L9Yxcd31f00A") ShowTutorialLeaveAvernum();
		}
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialCrewCombatActive()
	{
		// Each tutorial opens only if it is not registered yet. Its pin callback then points the
		// cursor at the UI element for each pin number.
		Tutorial tutorial = Tutorial.FindByName("CrewCombatActive");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, TutorialCrewCombatActivePin);
	}

	private void TutorialCrewCombatActivePin(int pin)
	{
		// Pin steps run only while both crew-combat UIs exist. Every other UI is closed except
		// codex, journal and chart.
		if (!game.crewCombat.crewCombatUI || game.crewCombat.crewCombatOpenUI == null) return;

        List<MenuType> excludes = new List<MenuType>();
		excludes.Add(MenuType.Codex);
		excludes.Add(MenuType.Journal);
		excludes.Add(MenuType.Chart);
		CloseUIs(excludes);

		if (pin == 1) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatUI.crewCombatPlayerFlag.value1.gameObject, 0, -60);
		}
		else if (pin == 2) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatUI.crewCombatEnemyFlag.value1.gameObject, 0, -60);
		}
		else if (pin == 3) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatOpenUI.choiceFight.button.gameObject, 0, -50);
		}
		else if (pin == 4) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatOpenUI.choiceMoveOn.button.gameObject, 0, -50);
		}
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialCrewCombatFlee()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatFlee");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, null);
	}

	public void ShowTutorialCrewCombatSack()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatSack");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, null);
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialCrewCombatGoals()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatGoals");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, TutorialCrewCombatGoalsActivePin);
	}

	private void TutorialCrewCombatGoalsActivePin(int pin)
	{
		if (!game.crewCombat.crewCombatUI || game.crewCombat.crewCombatOpenUI == null) return;

        List<MenuType> excludes = new List<MenuType>();
		excludes.Add(MenuType.Codex);
		excludes.Add(MenuType.Journal);
		excludes.Add(MenuType.Chart);
		CloseUIs(excludes);

		if (pin == 1) 
		{
			// With no goal instances, pin 1 shows no cursor.
			if (game.crewCombat.crewCombatOpenUI.goalInstances != null && game.crewCombat.crewCombatOpenUI.goalInstances.Count > 0)
				ShowTutorialCursor(game.crewCombat.crewCombatOpenUI.goalInstances[0].transform.Find("Holder/Button").gameObject, 0, -50 );
		}
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialCrewCombatFight1()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatFight1");
		if (tutorial.IsRegistered()) return; 

		// ShowTutorialCrewCombatFight2 is handed to OpenTutorialUI in the same slot that
		// ShowTutorialSaveLoad uses for EndOfGatekeepers.
		OpenTutorialUI(tutorial, ShowTutorialCrewCombatFight2, TutorialCrewCombatFight1Pin);
	}

	private void TutorialCrewCombatFight1Pin(int pin)
	{
		if (!game.crewCombat.crewCombatUI || game.crewCombat.crewCombatOpenUI == null) return;

        List<MenuType> excludes = new List<MenuType>();
		excludes.Add(MenuType.Codex);
		excludes.Add(MenuType.Journal);
		excludes.Add(MenuType.Chart);
		CloseUIs(excludes);

		if (pin == 1) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.round.gameObject, 150, -50);
		}
		else if (pin == 2) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.chanceMeter.holder, 0, -50);
		}
	}

	private void ShowTutorialCrewCombatFight2()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatFight2");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, TutorialCrewCombatFight2Pin);
	}

	private void TutorialCrewCombatFight2Pin(int pin)
	{
		if (!game.crewCombat.crewCombatUI || game.crewCombat.crewCombatOpenUI == null) return;

        List<MenuType> excludes = new List<MenuType>();
		excludes.Add(MenuType.Codex);
		excludes.Add(MenuType.Journal);
		excludes.Add(MenuType.Chart);
		CloseUIs(excludes);

		if (pin == 1) 
		{
			// The cursor points at the first non-empty player group in this order: worker,
			// fighter, outrider, scout, beast. If all are empty, none is shown.
			if (game.crewCombat.GetCrewCount(CrewSide.Player, Prop.Worker) > 0)
				ShowTutorialCursor( game.crewCombat.crewCombatFightUI.GetGroupCenterPosition(CrewSide.Player, CrewSlotCategory.Worker), 0, 0 );
			else if (game.crewCombat.GetCrewCount(CrewSide.Player, Prop.Fighter) > 0)
				ShowTutorialCursor( game.crewCombat.crewCombatFightUI.GetGroupCenterPosition(CrewSide.Player, CrewSlotCategory.Fighter), 0, 0 );
			else if (game.crewCombat.GetCrewCount(CrewSide.Player, Prop.Outrider) > 0)
				ShowTutorialCursor( game.crewCombat.crewCombatFightUI.GetGroupCenterPosition(CrewSide.Player, CrewSlotCategory.Outrider), 0, 0 );
			else if (game.crewCombat.GetCrewCount(CrewSide.Player, Prop.Scout) > 0)
				ShowTutorialCursor( game.crewCombat.crewCombatFightUI.GetGroupCenterPosition(CrewSide.Player, CrewSlotCategory.Scout), 0, 0 );
			else if (game.crewCombat.GetCrewCount(CrewSide.Player, Prop.Beast) > 0)
				ShowTutorialCursor( game.crewCombat.crewCombatFightUI.GetGroupCenterPosition(CrewSide.Player, CrewSlotCategory.Beast), 0, 0 );
		}
		else if (pin == 2) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.GetGroupCenterPosition(CrewSide.Player, CrewSlotCategory.Slave), 0, 0 );
		}
		else if (pin == 3) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.buttonExecute.gameObject, 0, -50);
		}
		else if (pin == 4) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.buttonLog.gameObject, 0, -50);
		}
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialCrewCombatHeal()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatHeal");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, TutorialCrewCombatHealPin);
	}

	private void TutorialCrewCombatHealPin(int pin)
	{
		if (!game.crewCombat.crewCombatUI || game.crewCombat.crewCombatOpenUI == null) return;

        List<MenuType> excludes = new List<MenuType>();
		excludes.Add(MenuType.Codex);
		excludes.Add(MenuType.Journal);
		excludes.Add(MenuType.Chart);
		CloseUIs(excludes);

		if (pin == 1) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.buttonExecute.gameObject, 0, -50);
		}
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialCrewCombatResults()
	{
		Tutorial tutorial = Tutorial.FindByName("CrewCombatResults");
		if (tutorial.IsRegistered()) return; 

		OpenTutorialUI(tutorial, null, TutorialCrewCombatResultsPin);
	}

	private void TutorialCrewCombatResultsPin(int pin)
	{
		if (!game.crewCombat.crewCombatUI || game.crewCombat.crewCombatOpenUI == null) return;

        List<MenuType> excludes = new List<MenuType>();
		excludes.Add(MenuType.Codex);
		excludes.Add(MenuType.Journal);
		excludes.Add(MenuType.Chart);
		CloseUIs(excludes);

		if (pin == 1) 
		{
			ShowTutorialCursor( game.crewCombat.crewCombatFightUI.buttonExecute.gameObject, 0, -50);
		}
	}

	///////////////////////////////////////////////////////////////////////////

  	private void ShowTutorialSaveLoad() 
	{
		// The game log is enabled and checkpoint 1 is saved on every call, even when the tutorial
		// is already registered.
		Tutorial.status.gameLogEnabled = true;

		game.saveGame.Save( SaveGame.GetCheckpointFile(1), true, true );

		Tutorial tutorial = Tutorial.FindByName("SaveLoad");
		if (tutorial.IsRegistered()) return;
        
		game.caravan.OpenGameLogUI();
		OpenTutorialUI(tutorial, ShowTutorialEndOfGatekeepers, null);
		
		// Clicking and moving stay disabled until ShowTutorialEndOfGatekeepers turns them back on.
		// If the tutorial was already registered, they are never disabled.
		Tutorial.status.nodeClickable = false;
		Tutorial.status.moveEnabled = false;
	}

	public void ShowTutorialEndOfGatekeepers() 
	{
		Tutorial tutorial = Tutorial.FindByName("EndOfGatekeepers");
		if (tutorial.IsRegistered()) return;
        
		OpenTutorialUI(tutorial, null, null);

		Tutorial.status.nodeClickable = true;
		Tutorial.status.moveEnabled = true;
	}

	///////////////////////////////////////////////////////////////////////////

	public void ShowTutorialLeaveAvernum() 
	{
		Tutorial.status.commonEventsEnabled = true;

		// The checkPoint6Saved flag makes this checkpoint save happen once even if this method
		// runs again.
		if (!Tutorial.status.checkPoint6Saved) 
		{
            Tutorial.status.checkPoint6Saved = true;
            game.saveGame.Save( SaveGame.GetCheckpointFile(6), true, true );
		}

		Tutorial tutorial = Tutorial.FindByName("Agos7");
		if (tutorial.IsRegistered()) return;
        
		OpenTutorialUI(tutorial, null, null);
	}	

	///////////////////////////////////////////////////////////////////////////

  	public void ShowTutorialCampCleared() 
	{
		// The checkPoint7Saved flag keeps checkpoint 7 to a single save.
		if (!Tutorial.status.checkPoint7Saved) 
		{
            Tutorial.status.checkPoint7Saved = true;
            game.saveGame.Save( SaveGame.GetCheckpointFile(7), true, true );
		}

		Tutorial tutorial = Tutorial.FindByName("Agos8");
		if (tutorial.IsRegistered()) return;
        
		OpenTutorialUI(tutorial, null, null);
	}

	///////////////////////////////////////////////////////////////////////////

	private void EnterSettlementEventCallBack()
	{
		// If the entry event moved the caravan out, only the settlement flag is cleared and no
		// settlement UI opens.
		if (leaveSettlementFromEvent) 
		{
			insettlement = false;
		}
		else OpenSettlement();
	}
	
	public GameEvent PullExploreEvent(Node pickedNode = null, bool allEvents = false)
	{
		// With no node given, the current node is used.
		GameEvent evt = PickEvent(pickedNode == null ? curNode : pickedNode, null, true, -1, -1, -1);

		if (evt != null) 
		{
			// Unless allEvents is set, only high-priority events are kept. In every failed case
			// exploreEvent is cleared, so IsExploreEvent reflects the most recent pull.
			if (!evt.IsHighPriority() && !allEvents) 
			{
				exploreEvent = null;
				return null;
			}

			exploreEvent = evt;
			return exploreEvent;
		}
		else 
		{
			exploreEvent = null;
			return null;
		}		
	}

	public bool IsExploreEvent()
	{
		// CanExplore relies on this, so a pull that returns nothing disables exploring until the
		// next successful pull.
		return exploreEvent != null;
	}
}
