using UnityEngine;

// Contorls when thefaction was genrated tasks of particular type last time
public class TaskGenerateDay
{
	public Faction faction;
	public int day; // Generate day stamp

	// --- Build, save -------------------------------------------------------------------------

	// Build new
	public TaskGenerateDay(Faction faction)
	{
		this.faction = faction;
		// Stamps the record with the current calendar day when it is created.
		this.day = Game.game.calendar.GetDayCount();
	}

	// Build on save
	public TaskGenerateDay(TaskGenerateDaySave taskGenerateDaySave)
	{
		this.faction = Faction.FindByUID(taskGenerateDaySave.faction);
		this.day = taskGenerateDaySave.day;
	}

	// --- Faction cooldowns -------------------------------------------------------------------

	// Refresh last generate day
	public void Refresh()
	{
		this.day = Game.game.calendar.GetDayCount();
	}
}
