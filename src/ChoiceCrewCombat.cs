/*
 * Holds one crew combat choice: enemy templates, ambush and match flags, a strength range, a
 * disposition, and the task instance that started it.
 */
using System.Collections.Generic;

[System.Serializable]
public class ChoiceCrewCombat
{
    public List<CrewCombatTemp> templates;
    public bool ambush;
    public bool match;

    public MinMax combatStrength;
    public EnemyDisposition disposition;

    // runtime
    TaskInstance initByTask;

    public ChoiceCrewCombat()
    {
        // Sharing Reset means a new instance and a reset one start from the same empty list, zero
        // range and no task.
        Reset();
    }

    public void Reset()
    {
        templates = new List<CrewCombatTemp>();
        ambush = false;
        match = false;
        combatStrength = new MinMax(0, 0);
        disposition = EnemyDisposition.None;
        initByTask = null;
    }

    public void SetInitByTask(TaskInstance taskInstance)
    {
        initByTask = taskInstance;
    }

    public TaskInstance GetInitByTask()
    {
        return initByTask;
    }

    public CrewCombatTemp GetRandomTemplate()
    {
        // With no templates this returns null, so callers must check before use.
        if (templates.Count <= 0)
            return null;

        return templates[Game.GetRandom(0, templates.Count)];
    }
}
