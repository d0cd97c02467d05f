/*
 * Serializable record naming one trade, mercenary or exploration task with a status, logic flags
 * and a value.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public TradeTask tradeTask;

	public MercenaryTask mercenaryTask;

	public ExplorationTask explorationTask;

	public TaskStatus status;

	public int value;

	/// <summary>
	/// Sets only the index, flags and value; the three task fields and status keep their defaults
	/// until assigned.
	/// </summary>
	public TaskDependency(int blockidx, bool logic_not, bool logic_or, int value)
	{
		this.blockidx = blockidx;
		this.logic_not = logic_not;
		this.logic_or = logic_or;
		this.value = value;
	}

	/// <summary>
	/// Checks trade, then mercenary, then exploration task; the first present one supplies the
	/// name, and "?" is returned when none is set.
	/// </summary>
	public string GetName()
	{
		if (tradeTask) return tradeTask.GetName();
		if (mercenaryTask) return mercenaryTask.GetName();
		if (explorationTask) return explorationTask.GetName();

		return "?";
	}
}
