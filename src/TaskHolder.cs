/*
 * Keeps the caravan's list of task instances and answers queries over it: it filters active tasks
 * by type, trigger node and passenger status, counts them by status and category, and finds
 * instances by their trade, mercenary, exploration or passenger definition. Additions and removals
 * go through overloads that refuse null or unheld definitions and invalidate the caravan UI, and
 * most of them can run in simulate mode to report success without changing the list. Removal has
 * two phases: instances are first marked with flagToRemove, then RemoveFlaggedInstances deletes
 * every marked entry. Update fails overdue tasks, runs the achievement checks and then flushes
 * flagged instances, in that order. The static game field must be set before any add, remove,
 * status or cargo call, since those reach the caravan through it.
 */
using System;
using Vagrus.Data;
using System.Collections.Generic;
using UnityEngine;

public class TaskHolder
{
    /// <summary>
    /// Shared by every holder; the add, remove, status and cargo methods reach the caravan through
    /// it, while GetActiveTasks, FixActiveTasks and the mercenary Add read Game.game instead.
    /// </summary>
    public static Game   game;

    /// <summary>
    /// Kept in insertion order; flagged entries stay here until RemoveFlaggedInstances runs.
    /// </summary>
    List<TaskInstance>   instances  = new List<TaskInstance>();
    /// <summary>
    /// Read by TaskAchievementChecks against a threshold of 100; nothing in this class changes it.
    /// </summary>
    public static int    passengersCompleted;

    public TaskHolder()
    {
        instances.Clear();
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers who change it change this holder, and they
    /// also see flagged entries that have not been flushed yet.
    /// </summary>
    public List<TaskInstance> GetTasks() { return instances; }

    /// <summary>
    /// Ensures that no two ranged markers share a node. Nodes held by assigned objective journals
    /// with an assigned parent are claimed first; active tasks, passengers included, then claim
    /// nodes in name order, and any later task on a node that is already claimed is queued for a
    /// new random node. Example: tasks "A" and "B" both on node X, which no journal holds: A claims
    /// X and B is reset.
    /// </summary>
    public void FixActiveTasks() {
        
        // Get all claimed positions.
        List<Node> claimed = new List<Node>();
        Node n = null;
        foreach( Journal j in AirTableItem<Journal>.GetAll() ) {
            if( j.IsObjective() && j.IsAssigned() && j.parent != null && j.parent.IsAssigned() && j.GetMarker() != null ) {
                JournalMarker m = j.GetMarker();
                if( m != null ) {
                    n = m.GetMarkerNode(true);
                }
                 
                // Only markers with a positive range are recorded, so markers with zero or
                // negative range neither block other tasks nor get reset.
                if( m != null && n != null && m.range > 0 ) {
                    claimed.Add(n);
                }
            }
        }
        List<TaskInstance> resetTasks = new List<TaskInstance>();
        // The list comes back sorted by name, so when two tasks collide, the task whose name sorts
        // later is the one that loses its node.
        foreach( TaskInstance ti in GetActiveTasks(null, TaskType.None, true) ) {
            JournalMarker m = ti.GetMarker();
            if( m != null ) {
                n = m.GetMarkerNode(true);
                if( n != null && m.range > 0 ) {
                    if( claimed.Contains(n) ) {
                        m.randomNode = null; // Reset it so we can refresh it below.
                        resetTasks.Add(ti);
                    } else {
                        claimed.Add(n);
                    }
                }
            }
        }
        // Runs once, after every conflicting randomNode has been cleared and before any new node
        // is generated.
        Game.game.caravan.GetMarkerNodes(true);
        foreach( TaskInstance ti in resetTasks ) {
            JournalMarker m = ti.GetMarker();
            // m cannot be null here, because only tasks with a marker were queued.
            m.GenerateNewRandomMarkerNode();
        }
    }

    /// <summary>
    /// Builds a new list, sorted by name, of active tasks. Passenger tasks are excluded unless
    /// passengersIncluded is true, and TaskType.None matches any type. With a null triggerNode no
    /// node filter applies. Otherwise an instance passes only through the special mercenary case
    /// below or through its targetNodes.
    /// </summary>
    public List<TaskInstance> GetActiveTasks( Node triggerNode=null, TaskType taskType=TaskType.None, bool passengersIncluded=false ) {
        
        List<TaskInstance> activeTasks = new List<TaskInstance>();
        Node curNode = Game.game.caravan.curNode;
        
        foreach (TaskInstance instance in instances)
        {
            if( instance.IsActive() == false ) { continue; } 
            if( instance.IsPassengerTask() && passengersIncluded == false ) { continue; }
            if( taskType != TaskType.None && instance.taskType != taskType) { continue; }
            if( triggerNode != null ) {
                bool valid = false;
                // Because && binds before ||, this passes a Deliver mercenary task, or an Escort
                // task while HasPassengerNeeded is true, at any trigger node.
                if( instance.HasPassengerNeeded() && instance.mercenaryTask.type == MercenaryTaskType.Escort || instance.mercenaryTask.type == MercenaryTaskType.Deliver ) {
                    valid = true;
                } else if( instance.targetNodes != null ) {
                    foreach( Node n in instance.targetNodes ) {
                        if (n == triggerNode) {
                            valid = true;
                            break;
                        }
                    }
                } else {
                    // When there are no targetNodes, valid stays false in every branch below, so
                    // the instance is never returned for a trigger node; the branches differ only
                    // in what they log.
                    if (instance.destNode == null)
                    {
                        if( Game.build.IsDebug() ) {
                            Debug.LogWarning( "triggerNode=" + triggerNode.GetName() + " but NO target or destination node for " + instance.GetUID() );
                        }
                        continue;
                    } else if( instance.mercenaryTask.type != MercenaryTaskType.Escort ) {// Task won't be able to trigger.
                        Debug.LogWarning("triggerNode="+triggerNode.GetName()+" while NO target but destination node="+instance.destNode.GetName() + " for " + instance.GetUID());
                    }
                }

                if (valid) {
                    activeTasks.Add(instance);
                }
            } else {
                activeTasks.Add(instance);
            }
        }
         
        // Sort tasks by their names.
        activeTasks.Sort( delegate(TaskInstance a, TaskInstance b)
        {
            // string.CompareTo compares using the current culture, and List.Sort is not stable, so
            // tasks with equal names may come back in any order.
            return a.GetName().CompareTo(b.GetName());
        });
        
        return activeTasks;
    }

    /// <summary>
    /// Every other unlock is gated on at least 50 completed tasks. Example: with 49 completed
    /// tasks, nothing unlocks even if passengersCompleted has already reached 100.
    /// </summary>
    public void TaskAchievementChecks() {
        int countCompl, countFail, countTrade, countMerc, countExpl, countPass;
        // Passing true counts passenger tasks toward countCompl; they fall into the passenger
        // bucket unless they report as trade, mercenary or exploration.
        CountTasks(out countCompl, out countFail, out countTrade, out countMerc, out countExpl, out countPass, true);

        if( countCompl >= 50 ) {
            Achievement.Unlock( Achievement.FindByUID("rec2EYQfu71zwx4z0") );
        } else {
            return; // Other tasks checks are within this one.
        }
        // The 250 tier is reached only inside the 100 tier, which always holds when 250 does; the
        // mercenary tiers below nest the same way.
        if( countTrade >= 100 ) {
            Achievement.Unlock( Achievement.FindByUID("recoj7BrsLaC0VWok") );

            if( countTrade >= 250 ) {
                Achievement.Unlock( Achievement.FindByUID("recXyjRa9KZegGHvp") );
            }
        }
        if( countMerc >= 100 ) {
            Achievement.Unlock( Achievement.FindByUID("receEglIuXce9xtjk") );

            if( countMerc >= 250 ) {
                Achievement.Unlock( Achievement.FindByUID("recRqIGmkEjQM9ojg") );

            }
        }
        // Uses the static field, not the countPass value returned by CountTasks.
        if( passengersCompleted >= 100 ) {
            Achievement.Unlock( Achievement.FindByUID("recns5fd3b8ZMWtZc") );
        }

    }

    /// <summary>
    /// Fills the out counters by walking instances, skipping passenger tasks unless
    /// passengerIncluded is true. With status None, the return value is instances.Count and ignores
    /// passengerIncluded; otherwise it counts the instances that were not skipped and have that
    /// status. Example: 10 instances, 3 of them passengers, passengerIncluded false: status None
    /// returns 10, and status Completed returns only the completed non-passenger tasks.
    /// </summary>
    public int CountTasks( out int countCompleted, out int countFailed, out int tradeCompleted, out int mercenaryCompleted, out int explorationCompleted, out int passengerCompleted, bool passengerIncluded=false, TaskStatus status=TaskStatus.None ) {

        int count = status == TaskStatus.None ? instances.Count : 0;
        countCompleted = 0;
        countFailed = 0;
        tradeCompleted = 0;
        mercenaryCompleted = 0;
        explorationCompleted = 0;
        passengerCompleted = 0;

        foreach (TaskInstance ti in instances)
        {
            if( passengerIncluded == false && ti.IsPassengerTask() ) { continue; }

            if( ti.status == TaskStatus.Completed ) {
                countCompleted++;
            } else if( ti.status == TaskStatus.Failed ) {
                countFailed++;
            }

            // Completed tasks are bucketed by category, tested in the order trade, mercenary,
            // exploration; anything else counts as passengerCompleted.
            if( ti.status == TaskStatus.Completed ) {
                if( ti.IsTradeTask() ) {
                    tradeCompleted++;
                } else if( ti.IsMercenaryTask() ) {
                    mercenaryCompleted++;
                } else if( ti.IsExplorationTask() ) {
                    explorationCompleted++;
                } else {
                    passengerCompleted++;
                }
            }

            // Only counts when a status was given, because in the None case count already starts
            // at the full total.
            if (status != TaskStatus.None && ti.status == status)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts active non-passenger tasks of taskType whose GetStatus equals status; with the
    /// default None, this counts tasks whose status is None. With combatTargetCheck, only tasks
    /// still short of their encounter target count. Example: a target of 3 with 2 encounters
    /// counts, and 3 with 3 is skipped.
    /// </summary>
    public int CountActiveTasks(TaskType taskType=TaskType.None, TaskStatus status=TaskStatus.None, bool combatTargetCheck=false)
    {
        int count=0;
        List<TaskInstance> activeTasks = GetActiveTasks(null, taskType);
        foreach (TaskInstance task in activeTasks)
        {
            if (task.GetStatus() == status) {
                if( combatTargetCheck && task.encounterTarget <= task.numberOfEncounters ) { continue; }
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Works on active mercenary tasks valid at triggerNode. Each criterion that is set (type,
    /// minimum level, status) adds its own matches, so a positive result means at least one
    /// criterion matched rather than all of them. With a forced instance, each criterion that
    /// instance meets sets count to 1. With all defaults the result is 0.
    /// </summary>
    private int CountActiveTasks(Node triggerNode, MercenaryTaskType mtasktype=MercenaryTaskType.Unknown, int minlevel=0, TaskStatus status=TaskStatus.None, TaskInstance forceTaskInstance=null) {

        List<TaskInstance> activeTasks = GetActiveTasks(triggerNode, TaskType.Mercenary);
        int count=0;

        // A forced instance that is not among the active tasks at the trigger node makes the
        // result 0, whatever the criteria.
        if( forceTaskInstance != null ) {
            bool found = false;
            foreach (TaskInstance ti in activeTasks) {
                if( forceTaskInstance == ti ) {
                    found = true;
                }
            }
            if( found == false ) {
                return count;
            }
        }

        if (mtasktype != MercenaryTaskType.Unknown) {
            if( forceTaskInstance != null ) {
                if( forceTaskInstance.IsMercenaryTask() && forceTaskInstance.mercenaryTask.type == mtasktype ) {
                    count = 1;
                }
            } else {
                foreach (TaskInstance task in activeTasks) {
                    if (task.IsMercenaryTask() && task.mercenaryTask.type == mtasktype) {
                        count++;
                    }
                }
            }
        }
        if( minlevel > 0 ) {
            if( forceTaskInstance != null ) {
                if( forceTaskInstance.GetLevel() >= minlevel ) {
                    count = 1;
                }
            } else {
                foreach (TaskInstance task in activeTasks) {
                    if (task.GetLevel() >= minlevel) {
                        count++;
                    }
                }
            }
        }
        if (status != TaskStatus.None) {
            if( forceTaskInstance != null ) {
                if (forceTaskInstance.GetStatus() == status) {
                    count = 1;
                }
            } else {
                foreach (TaskInstance task in activeTasks) {
                    if (task.GetStatus() == status) {
                        count++;
                    }
                }
            }
        }

        return count;

    }

    /// <summary>
    /// True when a matching mercenary type is active at triggerNode, or when the given instance is
    /// of that type.
    /// </summary>
    public bool FindActiveTask(Node triggerNode, MercenaryTaskType mtasktype, TaskInstance taskInstance=null) {
        return CountActiveTasks(triggerNode, mtasktype, 0, TaskStatus.None, taskInstance) > 0;
    }

    /// <summary>
    /// True when an active mercenary task at triggerNode, or the given instance, is at least level
    /// minlevel.
    /// </summary>
    public bool FindActiveTask(Node triggerNode, int minlevel, TaskInstance taskInstance=null) {
        return CountActiveTasks(triggerNode, MercenaryTaskType.Unknown, minlevel, TaskStatus.None, taskInstance) > 0;
    }

    /// <summary>
    /// Passing TaskStatus.None sets no criterion, so this overload then always returns false.
    /// </summary>
    public bool FindActiveTask(Node triggerNode, TaskStatus status, TaskInstance taskInstance=null) {
        return CountActiveTasks(triggerNode, MercenaryTaskType.Unknown, 0, status, taskInstance) > 0;
    }

    /// <summary>
    /// Uses the default filter, so an active passenger task reports false here; the faction and
    /// turn-in checks below skip passenger tasks the same way.
    /// </summary>
    public bool IsTaskActive(TaskInstance taskInstance) {
        List<TaskInstance> activeTasks = GetActiveTasks();
        foreach (TaskInstance task in activeTasks) {
            if( taskInstance == task ) {
                return true;
            }
        }
        return false;
    }

    public bool HasFactionActiveTask(Faction faction) {
        List<TaskInstance> activeTasks = GetActiveTasks();
        foreach (TaskInstance task in activeTasks) {
            if( task.GetFaction() == faction ) {
                return true;
            }
        }
        return false;
    }
    public bool HasOpposingFactionActiveTask(Faction faction) {
        List<TaskInstance> activeTasks = GetActiveTasks();
        foreach (TaskInstance task in activeTasks) {
            if( task.GetOpposingFaction() == faction ) {
                return true;
            }
        }
        return false;
    }

    public bool HasTurnInTask() {
        List<TaskInstance> activeTasks = GetActiveTasks();
        foreach( TaskInstance task in activeTasks ) {
            if( task.CanTurnIn() ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Replaces the whole list. Saves that fail the task, node or faction checks are dropped
    /// without notice, and the rest keep their saved order.
    /// </summary>
    public void LoadTasks(List<TaskInstanceSave> instanceSaves)
    {
        instances.Clear();

        foreach (TaskInstanceSave save in instanceSaves)
        {
            if( save.CheckTaskUID() && save.CheckNodeUIDs() && save.CheckFactions() ) {
                TaskInstance instance = new TaskInstance(save);
                instances.Add(instance);
            }
        }
    }

    public int CountTaskInstances() { return instances.Count; }

    /// <summary>
    /// Scans instances directly, with no sorting and no trigger-node logic, counting active
    /// non-passenger tasks whose faction is this one.
    /// </summary>
    public int CountActiveFactionTasks(Faction _faction) {
        int count=0;
        foreach( TaskInstance instance in instances ) {
            if( instance.faction == _faction && instance.IsActive() && instance.IsPassengerTask() == false ) {
                ++count;
            }
        }
        return count;
    }

    public bool HasTaskInstance(TaskInstance _taskInstance)
    {
        // Matching is by reference, so an equal but separate instance is not found.
        if (_taskInstance == null) { return false; }

        foreach (TaskInstance instance in instances)
        {
            if (instance == _taskInstance)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasTask(TradeTask task)
    {
        // The negation relies on the task type's bool conversion; the mercenary and exploration
        // overloads below work the same way.
        if (!task) { return false; }

        foreach (TaskInstance instance in instances)
        {
            if (instance.tradeTask == task)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasTask(MercenaryTask task)
    {
        if (!task) { return false; }

        foreach (TaskInstance instance in instances)
        {
            if (instance.mercenaryTask == task)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasTask(ExplorationTask task)
    {
        if (!task) { return false; }

        foreach (TaskInstance instance in instances)
        {
            if (instance.explorationTask == task)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first instance in list order that matches any one of the three definitions, so
    /// list order decides, not the order of the fields.
    /// </summary>
    public TaskInstance FindTask(TradeTask tradeTask, MercenaryTask mercenaryTask, ExplorationTask explorationTask)
    {
        foreach( TaskInstance instance in instances ) {
            if( instance.tradeTask == tradeTask) {
                return instance;
            }
            if( instance.mercenaryTask == mercenaryTask) {
                return instance;
            }
            if( instance.explorationTask == explorationTask) {
                return instance;
            }
        }

        return null;
    }

    public bool TaskLevelDependency( TaskInstance taskInstance, int level ) {
        if( taskInstance.GetLevel() >= level ) {
            return true;
        }
        return false;
    }

    public TaskInstance FindByPassenger(Passenger passenger)
    {
        foreach( TaskInstance instance in instances ) {
            if( instance.passenger == passenger ) {
                return instance;
            }
        }
        return null;
    }

    public bool HasTask(Passenger passenger)
    {
        foreach (TaskInstance instance in instances)
        {
            if (instance.passenger == passenger)
            {
                return true;
            }
        }
        return false;
    }

    public bool Search( string search ) {
        // Matching is case-insensitive in the current culture and works on substrings. Only the
        // search text is trimmed, not the titles, and the first title that matches returns true.
        string _search = search.ToLower().Trim();

        foreach (TaskInstance taskInstance in instances)
        {
            if (taskInstance.GetTitle().ToLower().Contains(_search))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// All three lookups run, then a trade task wins over a mercenary task, which wins over an
    /// exploration task; simulate is never used here.
    /// </summary>
    public bool Add(string name)
    {
        TradeTask tTask = TradeTask.FindByName(name);
        MercenaryTask mTask = MercenaryTask.FindByName(name);
        ExplorationTask eTask = ExplorationTask.FindByName(name);

        if (tTask) { return Add(tTask); }
        if (mTask) { return Add(mTask); }
        if (eTask) { return Add(eTask); }

        return false;
    }

    /// <summary>
    /// Appends without the HasTask duplicate check that the definition overloads make, and always
    /// returns true.
    /// </summary>
    public bool Add(TaskInstance taskInstance) {
        game.caravan.InvalidateUI();
        instances.Add(taskInstance);
        return true;
    }

    /// <summary>
    /// The checks run in the order null, duplicate, simulate, so a simulated call reports what a
    /// real call would return without touching the UI or the list. The new instance starts at a
    /// random source node of the task.
    /// </summary>
    public bool Add(TradeTask task, bool simulate = false)
    {
        if (!task) { return false; }
        if (HasTask(task)) { return false; }
        if (simulate) { return true; }

        game.caravan.InvalidateUI();

        TaskInstance taskInstance = new TaskInstance(task, 0, task.GetRandomSourceNode());
        instances.Add(taskInstance);

        return true;
    }

    public bool Add(MercenaryTask task, bool simulate = false)
    {
        if (!task) { return false; }
        if (HasTask(task)) { return false; }
        if (simulate) { return true; }

        game.caravan.InvalidateUI();

        // A mercenary instance is anchored to the caravan's current node at the time it is added.
        TaskInstance taskInstance = new TaskInstance(task, 0, 1, Game.game.caravan.curNode );
        instances.Add(taskInstance);

        return true;
    }

    public bool Add(ExplorationTask task, bool simulate = false)
    {
        if (!task) { return false; }
        if (HasTask(task)) { return false; }
        if (simulate) { return true; }

        game.caravan.InvalidateUI();

        TaskInstance taskInstance = new TaskInstance(task, 0);
        instances.Add(taskInstance);
        
        return true;
    }

    //
    // Add a passenger task.
    //
    public bool AddPassenger(Passenger passenger, bool simulate = false)
    {
        // Unlike the definition overloads, this has no duplicate check, so simulate only confirms
        // that the passenger is non-null.
        if (!passenger) { return false; }
        if (simulate) { return true; }

        game.caravan.InvalidateUI();

        TaskInstance taskInstance = new TaskInstance(passenger);
        // Pick runs before the instance joins the list and before its faction and reputation are
        // read below.
        taskInstance.Pick();
        instances.Add(taskInstance);

        // The faction is met only when it exists, is not the faction found under that name, and
        // its reputation on the instance is at least 5.
        if( taskInstance.faction != null && taskInstance.faction != Faction.FindByName("Abolitionists") && taskInstance.factionReputation >= 5 ) {
            taskInstance.faction.Meet();
        }
        
        return true;
    }

    public bool RemovePassenger(Passenger passenger, bool simulate = false, bool success=false)
    {
        // Every instance carrying this passenger is flagged, so duplicates are removed together in
        // one flush.
        if (!passenger) { return false; }
        if (simulate) { return true; }
        
        game.caravan.InvalidateUI();

        // Flag all instances that have it.
        foreach (TaskInstance taskInstance in instances)
        {
            if( taskInstance.passenger == passenger ) {
                taskInstance.flagToRemove = true;
            }
        }

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    public bool RemoveAllPassenger() {
        // Flags every instance that has any passenger, then flushes once.
        game.caravan.InvalidateUI();

        // Flag all instances that have it.
        foreach (TaskInstance taskInstance in instances)
        {
            if( taskInstance.passenger != null ) {
                taskInstance.flagToRemove = true;
            }
        }

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    /// <summary>
    /// The lookups are tried in the order trade, mercenary, exploration, and the first definition
    /// found decides; if this holder does not hold that task, the result is false and the later
    /// kinds are not tried.
    /// </summary>
    public bool Remove( string name) {
        TradeTask tTask = TradeTask.FindByName(name);
        if( tTask ) {
            return Remove(tTask);
        }

        MercenaryTask mTask = MercenaryTask.FindByName(name);
        if( mTask ) {
            return Remove(mTask);
        }

        ExplorationTask eTask = ExplorationTask.FindByName(name);
        if( eTask ) {
            return Remove(eTask);
        }

        return false;
    }

    /// <summary>
    /// Flags and flushes, and returns true even when the instance was not in the list.
    /// </summary>
    public bool Remove(TaskInstance taskInstance) {
        if (taskInstance == null) { return false; }

        game.caravan.InvalidateUI();

        taskInstance.flagToRemove = true;

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    /// <summary>
    /// Unlike Add, this invalidates the UI before the simulate return, so even a simulated removal
    /// refreshes the UI; the mercenary and exploration overloads do the same.
    /// </summary>
    public bool Remove(TradeTask task, bool simulate = false)
    {
        if (!task) { return false; }
        if (!HasTask(task)) { return false; }

        game.caravan.InvalidateUI();

        if (simulate) { return true; }

        // Flag all instances that have it.
        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.tradeTask == task ) {
                taskInstance.flagToRemove = true;
            }
        }

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    public bool Remove(MercenaryTask task, bool simulate = false)
    {
        if (!task) { return false; }
        if (!HasTask(task)) { return false; }
        game.caravan.InvalidateUI();
        if (simulate) { return true; }

        // Flag all instances that have it.
        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.mercenaryTask == task ) {
                taskInstance.flagToRemove = true;
            }
        }

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    public bool Remove(ExplorationTask task, bool simulate = false)
    {
        if (!task) { return false; }
        if (!HasTask(task)) { return false; }

        game.caravan.InvalidateUI();
        if (simulate) { return true; }

        // Flag all instances that have it.
        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.explorationTask == task ) {
                taskInstance.flagToRemove = true;
            }
        }

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    /// <summary>
    /// Flags every instance and flushes, which leaves the list empty.
    /// </summary>
    public bool RemoveAll()
    {
        game.caravan.InvalidateUI();

        // Flag all.
        foreach (TaskInstance taskInstance in instances) {
            taskInstance.flagToRemove = true;
        }

        // Flush.
        RemoveFlaggedInstances();

        return true;
    }

    public void RemoveFlaggedInstances()
    {
        // Walks backward so that each RemoveAt shifts only indices already visited. Example: for
        // [A,B,C] with B and C flagged, t=2 removes C and t=1 removes B, while a forward walk
        // would skip the element after each removal.
        for (int t = instances.Count - 1; t >= 0; t--)
        {
            if (instances[t].flagToRemove)
            {
                instances.RemoveAt(t);
            }
        }
    }

    /// <summary>
    /// Sets the status on every instance of the task, not only the first; the UI is invalidated
    /// before the simulate return.
    /// </summary>
    public bool SetStatus(TradeTask task, TaskStatus status, bool simulate = false)
    {
        if (!task) { return false; }
        if (!HasTask(task)) { return false; }
        game.caravan.InvalidateUI();
        if (simulate) { return true; }

        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.tradeTask == task ) {
                taskInstance.SetStatus(status, true);
            }
        }

        return true;
    }

    public bool SetStatus(MercenaryTask task, TaskStatus status, bool simulate = false)
    {
        if (!task) { return false; }
        if (!HasTask(task)) { return false; }
        game.caravan.InvalidateUI();
        if (simulate) { return true; }

        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.mercenaryTask == task ) {
                taskInstance.SetStatus(status, true);
            }
        }

        return true;
    }

    public bool SetStatus(ExplorationTask task, TaskStatus status, bool simulate = false)
    {
        if (!task) { return false; }
        if (!HasTask(task)) { return false; }
        game.caravan.InvalidateUI();
        if (simulate) { return true; }

        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.explorationTask == task ) {
                taskInstance.SetStatus(status, true );
            }
        }

        return true;
    }

    /// <summary>
    /// Returns None when the task is null or not held; otherwise it returns the status of the first
    /// matching instance in list order.
    /// </summary>
    public TaskStatus GetStatus(TradeTask task)
    {
        if (!task) { return TaskStatus.None; }
        if (!HasTask(task)) { return TaskStatus.None; }

        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.tradeTask == task ) {
                return taskInstance.GetStatus();
            }
        }

        return TaskStatus.None;
    }

    public TaskStatus GetStatus(MercenaryTask task)
    {
        if (!task) { return TaskStatus.None; }
        if (!HasTask(task)) { return TaskStatus.None; }

        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.mercenaryTask == task ) {
                return taskInstance.GetStatus();
            }
        }

        return TaskStatus.None;
    }

    public TaskStatus GetStatus(ExplorationTask task)
    {
        if (!task) { return TaskStatus.None; }
        if (!HasTask(task)) { return TaskStatus.None; }

        foreach (TaskInstance taskInstance in instances) {
            if( taskInstance.explorationTask == task ) {
                return taskInstance.GetStatus();
            }
        }

        return TaskStatus.None;
    }

    /// <summary>
    /// Accumulates the goods of active non-passenger tasks with GoodsQty.Add. With inCargo, each
    /// entry is clamped to what the caravan cargo holds, and goods with none on hand are dropped.
    /// Example: tasks need 10 of a good and cargo holds 6, giving 6; if cargo holds 0, the good is
    /// omitted.
    /// </summary>
    public List<GoodsQty> GetTaskCargoGoodsQty(bool inCargo=false)
    {
        List<GoodsQty> goodsList = new List<GoodsQty>();
        List<GoodsQty> confList = new List<GoodsQty>();

        foreach (TaskInstance instance in instances) {
            if( instance.goodsList == null ) { continue; }
            if( instance.IsActive() == false ) { continue; }
            if( instance.IsPassengerTask() ) { continue; }
            foreach( GoodsQty goodsQty in instance.goodsList )
			{
				GoodsQty.Add(ref goodsList, goodsQty);
			}
        }

        if (inCargo == true)
        {
            foreach (GoodsQty goodsQty in goodsList)
            {
                int avail = game.caravan.cargo.CountGoodsQty(goodsQty.goods, true, false, false);
                if( avail > 0 ) {
                    GoodsQty.Add(ref confList, goodsQty.goods, Mathf.Min(goodsQty.qty, avail), 0);
                }
            }
        } else {
            // Without inCargo, the accumulated list itself is returned.
            confList = goodsList;
        }
        
        return confList;
    }

    public int GetTaskCargoWorth(bool inCargo = false)
    {
        // Prices the same list that GetTaskCargoGoodsQty builds, so inCargo limits the worth to
        // goods actually on hand.
        List<GoodsQty> gQty = GetTaskCargoGoodsQty(inCargo);
        return GoodsQty.GetWorth(ref gQty);
    }

    /// <summary>
    /// Order matters: overdue tasks fail first, the achievement counts then include those failures,
    /// and the flush runs last, so instances flagged during this pass are gone by the time the
    /// method returns.
    /// </summary>
    public void Update()
    {
        // Task passed due date?
        foreach (TaskInstance t in instances)
        {
            if (t.IsPassedLateDelivery() == true)
            {
                t.Fail(false,false,0);
            }
        }

        // Achievement
        TaskAchievementChecks();

        // Flush dead tasks.
        RemoveFlaggedInstances();
    }
}
