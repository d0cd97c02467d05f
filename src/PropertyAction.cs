/*
 * Runtime forms of three kinds of scheduled actions, each rebuildable from its save object and
 * each able to describe itself as a short text through Format. TaskAction resolves its task
 * references by UID when restored, LeaderAction carries leader trait choices, and VariableAction
 * names a variable, a value and a relation between them.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TaskAction
{
	public TradeTask tradeTask;
	public MercenaryTask mercenaryTask;
	public ExplorationTask explorationTask;
	public TaskStatus status;
	public int value;
	public int value2;
	public int rvalue;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;

	public TaskAction(TaskActionSave save)
	{
		tradeTask = TradeTask.FindByUID(save.tradeTask);
		mercenaryTask = MercenaryTask.FindByUID(save.mercenaryTask);
		explorationTask = ExplorationTask.FindByUID(save.explorationTask);
		value = save.value;
		value2 = save.value2;
		rvalue = save.rvalue;
		afterdays = save.afterdays;
		remove = save.remove;
		hide = save.hide;
		random = save.random;
	}

	/// <summary>
	/// This constructor leaves all three task references unset and rvalue at 0.
	/// </summary>
	public TaskAction(int value, int value2, int afterdays, bool remove, bool hide, bool random)
	{
		this.value = value;
		this.value2 = value2;
		this.afterdays = afterdays;
		this.remove = remove;
		this.hide = hide;
		this.random = random;
	}

	public string Format()
	{
		// Shows rvalue rather than value; with no task set and rvalue 5, the result is "task=null
		// value=5".
		string tip = "task=" + GetName() + " value=" + rvalue.ToString();

		return tip;
	}

	public string GetName()
	{
		// Checks the task references in the order trade, mercenary, exploration through their bool
		// conversion, and returns the literal text "null" when none is set.
		string result = "null";
		if (tradeTask)
			result = tradeTask.GetName();
		else if (mercenaryTask)
			result = mercenaryTask.GetName();
		else if (explorationTask)
			result = explorationTask.GetName();
		return result;
	}
}

[System.Serializable]
public class LeaderAction
{
	public CallingType callingType;
	public RaceType raceType ;
	public BackgroundType backgroundType;
	public AmbitionType ambitionType;
	public int afterdays;
	public bool hide;

	public LeaderAction() { }

	public LeaderAction(LeaderActionSave save)
	{
		callingType = save.callingType;
		raceType = save.raceType;
		backgroundType = save.backgroundType;
		ambitionType = save.ambitionType;
		afterdays = save.afterdays;
		hide = save.hide;
	}

	public string Format()
	{
		// afterdays and hide are left out of the text.
		string tip = "callingType=" + callingType.ToString() + " raceType=" + raceType.ToString() + " backgroundType=" + backgroundType.ToString() + " ambitionType=" + ambitionType.ToString();

		return tip;
	}
}

[System.Serializable]
public class VariableAction
{
	public string prop;
	public string value;
	public SetRelation relation;
	public int afterdays;
	public bool random;

	public VariableAction() { }

	public VariableAction(VariableActionSave save)
	{
		prop = save.prop;
		value = save.value;
		relation = save.relation;
		afterdays = save.afterdays;
		random = save.random;
	}

	public string Format()
	{
		string tip = "variable: " + prop + " " + relation.ToString() + " " + value;

		return tip;
	}
}
