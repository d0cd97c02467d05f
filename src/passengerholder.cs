using System.Collections.Generic;
using UnityEngine;
using Vagrus;

/// <summary>
/// Holds the passenger groups travelling with the caravan. Each passenger appears in at most one
/// slot, because Add checks Find first.
/// </summary>
public class PassengerHolder
{
    private List<PassengerSlot> slots = new List<PassengerSlot>();
    public static Game game;

    public PassengerHolder() { slots.Clear(); }

    public List<PassengerSlot> GetSlots()
    {
        return slots;
    }

    // is used during game start, to load data from the save file.
    //===============================================
    public void LoadSlots(List<PassengerSlotSave> slotSaves)
    {
        slots.Clear();
        foreach (PassengerSlotSave ss in slotSaves)
        {
            PassengerSlot slot = new PassengerSlot(ss);
            // Saved slots whose passenger no longer resolves are dropped.
            if (slot.passenger)
            {
                slots.Add(slot);
            }
        }
    }
    //===============================================
    public void LoadPassengers(List<PassengerSave> passengerSaves)
    {
        // Resets all pooled passengers first, so passengers missing from the save keep no stale
        // state.
        foreach (Passenger passenger in Passenger.GetPool(false)) { passenger.Initialize(); }

        foreach (PassengerSave ss in passengerSaves)
        {
            Passenger p = Passenger.FindByUID(ss.passenger);

            if (p)
            {
                p.Load(ss);
            }
        }
    }

    // new method: to calculate avarage combat strength of passengers based on their number of fighters (now it vev depend on passenger reputation)
    // it's very simular to GameQuest GetCombatStrength(bool considerCaravan)  
    public int GetAvgPassengerCombatStrength()
    {
        int totalimpact = 0;
        int sumfighters = 0;

        foreach (Passenger passenger in GetPassengers())
        {
            int fighters = passenger.GetFighters();
            sumfighters += fighters;
            // Weights each group's strength by its fighter count.
            totalimpact += fighters * passenger.GetCombatStrength(false);
        }

        // With no fighters at all, the result is 0.
        if (sumfighters > 0)
        {
            // Integer division happens before rounding, so the result truncates. For example, 25 /
            // 4 gives 6.
            totalimpact = Mathf.RoundToInt(totalimpact / sumfighters);
        }

        return totalimpact;
    }

    // new method: to calculate avarage combat strength of passengers based on their number of fighters (now it vev depend on passenger reputation) used for caravan defense
    // it's very simular to GameQuest GetCombatStrength(bool considerCaravan)  
    public int GetAvgPassengerDefense()
    {
        int totalimpact = 0;
        int sumfighters = 0;

        foreach (Passenger passenger in GetPassengers())
        {
            int fighters = passenger.GetFighters();
            sumfighters += fighters;
            totalimpact += fighters * passenger.GetDefense(false);
        }

        if (sumfighters > 0)
        {
            totalimpact = Mathf.RoundToInt(totalimpact / sumfighters);
        }

        return totalimpact;
    }

    // ok that's just a simple code to ("sum up"?) consumption rates for passengers present in the passengerHolder, doesnt care how passengers were engaged etc.
    public int GetConsumption()
    {
        int rate = 0;
        foreach (Passenger passenger in GetPassengers())
        {
            rate += passenger.GetConsumption(true);
        }
        return rate;
    }

    public int GetWorkforce()
    {
        float tot = 0;
        foreach (Passenger passenger in GetPassengers())
        {
            // Workforce values are scaled by 100 before rounding. For example, 0.25 workforce with
            // 3 passengers gives 75.
            tot += 100 * (passenger.workforce * passenger.GetPassengers());
        }
        return Mathf.RoundToInt(tot);
    }
	public int GetWorkforceNeed()
	{
		float tot = 0;
		foreach (Passenger passenger in GetPassengers())
		{
			tot += 100 * (passenger.workforceNeed * passenger.GetPassengers());
		}
		return Mathf.RoundToInt(tot);
	}
	public List<Passenger> GetPassengers()
    {
        List<Passenger> passengers = new List<Passenger>();

        foreach (PassengerSlot slot in slots)
        {
            passengers.Add(slot.passenger);
        }

        return passengers;
    }

    // number of passengers in slots
    public int CountPassengers()
    {
        int count = 0;
        foreach (PassengerSlot slot in slots) { count += slot.passenger.GetPassengers(); }
        return count;
    }

    // number of fighters in slots
    public int CountFighters()
    {
        int count = 0;
        foreach (PassengerSlot slot in slots)
        {
            count += slot.passenger.GetFighters();
        }
        return count;
    }

    private List<Passenger> GetPassengersWithFighters()
    {
        List<Passenger> fighters = new List<Passenger>();
        foreach (PassengerSlot slot in slots)
        {
            if(slot.passenger.GetFighters() > 0)
            {
                fighters.Add(slot.passenger);
            }
        }
        return fighters;
    }

    // decrease/increase fighters count randomly in slots (e.g. after caravan defence against attackers)
    public bool RemoveFighter(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            // Candidates are recomputed on each step, because a passenger that drops to zero
            // fighters must not be picked again.
            List<Passenger> candidates = GetPassengersWithFighters();
            // Returns false once nobody has fighters left, but the fighters already removed stay
            // removed.
            if(candidates.Count == 0)
                return false;
            // The upper bound is exclusive here, so any candidate can be picked.
            int idx = Game.GetRandom(0, candidates.Count);
            candidates[idx].ChangeFighters(-1);
            continue;
        }
        return true;
    }

    // doesnt seem to do anything. Used after defense in caravan encounter. Returns no false as well..
    // this will be needed if a battle that adds passengers to the caravan ever needs to be implemented
    public bool AddFighter(int count)
    {
        return true;
    }

    // a direct bool
    public bool Find(Passenger passenger)
    {
        if (!passenger) { return false; }
        foreach (PassengerSlot slot in slots)
        {
            if (slot.passenger == passenger)
            {
                return true;
            }
        }
        return false;
    }


    // if there is a slot that contains this passenger - return it
    public PassengerSlot FindSlot(Passenger passenger)
    {
        if (!passenger) { return null; }
        foreach (PassengerSlot slot in slots)
        {
            if (slot.passenger == passenger)
            {
                return slot;
            }
        }
        return null;
    }

    /// <summary>
    /// Makes every passenger in a slot have an active task. Faction-only passengers without a task
    /// are removed instead of being given one.
    /// </summary>
    public void FixTaskPassengers()
    {
        List<TaskInstance> actTasks = Game.game.caravan.taskHolder.GetActiveTasks(null, TaskType.None, true);
        // Walks backwards so Remove can delete slots without skipping any.
        for (int i = slots.Count-1; i>=0; --i) // go from the end so we can delete them inside
        {
            Passenger p = slots[i].passenger;
            if (p == null) { continue; }
            bool found = false;
            foreach (TaskInstance taskInstance in actTasks)
            {
                if (taskInstance.passenger == p)
                {
                    found = true;
                    break;
                }
            }
            // wasn't found, add a new (previously, cause a bug - clear it (disbands passengers usually))
            if (!found)
            {
                if(p.rarity == Rarity.FactionOnly)
				{
                    Remove(p, false);   // faction passengers are created new for each battle/encounter, when we destroy them, we don't update their tasks (probably it causes some bugs in case of Cavvo warriors battle)
                }
                else
                {
                    bool ok = game.caravan.taskHolder.AddPassenger(p, false);
                    if (Game.build.IsDebug() || !ok) Debug.LogWarning(p.rarity.ToString() + " passenger " + p.GetUID() + " in passengerHolder without related task. Tying to add task=" + (ok ? " Successful" : " Failed"));
                }
            }
        }
    }

    // tries to find "passenger" by the specified "name" and then tries to "Add" it into the caravan passengerHolder.
    public bool Add(string name)         // a string alternative for the below, funny how the argument refers to a "name" containing a (something+something).asset file instead of an actual name... what a bad choice of naming that is...    
    {
        return Add(Passenger.FindByName(name));
    }
    // tries to "Add" a passenger into the caravan passengerHolder - or in other words, it tries to find an empty slot in the container for the specified passenger.
    public bool Add(Passenger passenger, bool simulate = false, bool noTaskAction = false)
    {
        // might be null if nothing could be found
        if (!passenger) { return false; }

        // is already a passenger - then it's already in there... FindSlot (in Gamequest) results in the numbersign "#" that can be seen in some events
        if (Find(passenger)) { return false; }

        // pretend it was done
        if (simulate) { return true; }

        // may affect count-based property calcs
        game.caravan.InvalidateUI();

        // point in time after which property changes are tracked
        Property.ClampAll();

        PassengerSlot slot = new PassengerSlot(passenger);
        // With noTaskAction, neither Pick nor task creation runs. Callers then have to tie the
        // task up themselves, for example through FixTaskPassengers.
        if (!noTaskAction) passenger.Pick();    // this is not triggering issues with countdown; Game FindPassenger (Passenger.cs) is good enough about it
        slots.Add(slot);
        if(!noTaskAction) game.caravan.taskHolder.AddPassenger(passenger, simulate);
        // Statuses are refreshed only after both the slot and the task exist.
        Property.UpdateStatuses(DependencyScope.Always, null);
        return true;
    }
    public bool Remove(string name)
    {
        return Remove(Passenger.FindByName(name));
    }
    // try to remove a passenger from the caravan passengerHolder. If the specified passenger is actually in some of the slots, it returns true. [ caution! if it is in one of the "useless" slots and is considered active, it may return still "true" despite of real removed is not happening !!!
    public bool Remove(Passenger passenger, bool simulate = false)
    {
        if (!passenger) { return false; }
        PassengerSlot slot = FindSlot(passenger);
        if (slot == null) { return false; }
        if (simulate) { return true; }

        // may affect count-based property calcs
        game.caravan.InvalidateUI();

        // point in time after which property changes are tracked
        Property.ClampAll();

        slots.Remove(slot);

        // old mark of unique to be cleared upon death of passenger
        if (passenger.GetUID() == "recToTYBsXMAKGwQL")  ////Legacy Journal - FCs3SJtwvZvL5jLm/ Madoc crew - recToTYBsXMAKGwQL
        {
            Journal journal = (Journal)Vagrus.Data.AirTableItem<Journal>.FindByUID("FCs3SJtwvZvL5jLm");     // a copy of the famous green Journal - 
            // Fighters are read before Initialize below resets the passenger.
            if (journal && journal.IsAvailable() && journal.GetQuality() > 0) { journal.AddQuality(passenger.GetFighters()); } // Madoc's people left their mark
        }

        // Captured before Initialize, since faction-only passengers have no task to remove.
        bool update = passenger.rarity != Rarity.FactionOnly;
        passenger.Initialize();
        // Sets from today when the passenger can next be offered again.
        passenger.CalculateNextAvailDayStamp(game.calendar.GetDayStamp());
        if(update) game.caravan.taskHolder.RemovePassenger(passenger, simulate, false);
        return true;
    }
    // removes all passenger - uses in RemoveAllPassengers event and in OnDie()
    public bool RemoveAll()
    {
        // may affect count-based property calcs
        game.caravan.InvalidateUI();

        // point in time after which property changes are tracked
        Property.ClampAll();

        // Unlike Remove, passengers are not re-initialised here and get no next-available day.
        slots.Clear();
        // if everyone is dead, then no tasks available - clear then
        game.caravan.taskHolder.RemoveAllPassenger();
        return true;
    }
}
