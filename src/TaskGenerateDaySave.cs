/*
 * Saves a TaskGenerateDay as its faction's UID, or "" when there is none, and the stored day
 * count.
 */
using UnityEngine;

// Save / load state of TaskGenerateDay
[System.Serializable]
public class TaskGenerateDaySave
{
	public string faction;
	public int day;

	// Save
	public TaskGenerateDaySave(TaskGenerateDay taskGenerateDay)
	{
		this.faction = taskGenerateDay.faction ? taskGenerateDay.faction.GetUID() : "";
		this.day = taskGenerateDay.day;
	}
}
