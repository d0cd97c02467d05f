/*
 * Snapshots a TaskAction for saving. Each of the three task references (trade, mercenary and
 * exploration) is stored as its own UID string, or "" when unset. The status, values, delay and
 * flags are saved alongside them.
 */
using UnityEngine;

// Save / load state of TaskAction
[System.Serializable]
public class TaskActionSave
{
	public string tradeTask;
	public string mercenaryTask;
	public string explorationTask;
	public TaskStatus status;
	public int value;
	public int value2;
	public int rvalue;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;

	public TaskActionSave(TaskAction task)
	{
		// The three task slots are converted independently, so any mix of them can be empty.
		this.tradeTask = task.tradeTask ? task.tradeTask.GetUID() : "";
		this.mercenaryTask = task.mercenaryTask ? task.mercenaryTask.GetUID() : "";
		this.explorationTask = task.explorationTask ? task.explorationTask.GetUID() : "";
		this.value = task.value;
		this.value2 = task.value2;
		this.rvalue = task.rvalue;
		this.afterdays = task.afterdays;
		this.remove = task.remove;
		this.hide = task.hide;
		this.random = task.random;
		this.status = task.status;
	}
}
