using System;

/// <summary>
/// Whether an achievement is scheduled for the store and unlocked there.
/// </summary>
[Serializable]
public class AchievementSave
{
	public string uid;
	public bool scheduled;
	public bool unlocked;

	public AchievementSave(Achievement achievement)
	{
		uid = achievement.GetUID();
		scheduled = achievement.IsScheduled();
		unlocked = achievement.IsUnlocked();
	}
}
