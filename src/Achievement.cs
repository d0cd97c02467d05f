using Vagrus.Data;

/// <summary>
/// An achievement of one game build (its dlc). Unlocking marks it scheduled in the game and the
/// save; it becomes unlocked once the platform store has taken it, which needs a signed-in store.
/// </summary>
public class Achievement : AirTableItem<Achievement>
{
	public const int FARAWAY_NEWS_DISTANCE = 200;  // movement points from where news counts as distant

	public string name;
	public string title;
	public string apiName;
	public DLCVersion dlc = DLCVersion.Vanilla;
	public bool disabled;

	bool scheduled;
	bool unlocked;

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public override bool IsAvailable() => !disabled;

	public bool IsMatch() => Game.IsDLC(dlc);
	public bool IsScheduled() => scheduled;
	public bool IsUnlocked() => unlocked;
	public static bool IsUnlocked(Achievement achievement) => achievement && achievement.unlocked;

	public static bool Unlock(string name) => Unlock(FindByName(name));

	/// <summary>
	/// Refused for an achievement of another build, a disabled one, one already unlocked, and, when
	/// checkMode is set, while the game runs with achievements off.
	/// </summary>
	public static bool Unlock(Achievement achievement, bool checkMode = true)
	{
		if (!achievement || !achievement.IsAvailable() || !achievement.IsMatch()) return false;
		if (checkMode && Game.IsNoAchievementMode()) return false;
		if (achievement.unlocked) return false;
		if (!achievement.scheduled) Console.Debug("Achievement scheduled: " + achievement.GetName());
		achievement.scheduled = true;
		achievement.SendToStore();
		return true;
	}

	/// <summary>
	/// Sends every scheduled achievement to the store, once the store has signed in.
	/// </summary>
	public static void StartSync()
	{
		foreach (Achievement achievement in pool.Values)
			if (achievement.scheduled && !achievement.unlocked) achievement.SendToStore();
	}

	/// <summary>
	/// Locks the achievement again in the game and, with store set, in the store.
	/// </summary>
	public static bool Clear(Achievement achievement, bool store = true)
	{
		if (!achievement) return false;
		achievement.scheduled = false;
		achievement.unlocked = false;
		if (!store) return true;
		if (Game.build.IsSteam() && Game.steamInitialized)
			return new Steamworks.Data.Achievement(achievement.apiName).Clear();
		if (Game.build.IsGog() && GalaxyManager.Instance && GalaxyManager.Instance.IsSignedIn(true))
		{
			Galaxy.Api.GalaxyInstance.Stats().ClearAchievement(achievement.apiName);
			Galaxy.Api.GalaxyInstance.Stats().StoreStatsAndAchievements();
			return true;
		}
		return false;
	}

	public static Achievement Load(AchievementSave save)
	{
		Achievement achievement = FindByUID(save.uid);
		if (!achievement) return null;
		achievement.scheduled = save.scheduled;
		achievement.unlocked = save.unlocked;
		return achievement;
	}

	void SendToStore()
	{
		if (Game.build.IsSteam() && Game.steamInitialized)
			unlocked = new Steamworks.Data.Achievement(apiName).Trigger();
		else if (Game.build.IsGog() && GalaxyManager.Instance && GalaxyManager.Instance.IsSignedIn(true))
		{
			Galaxy.Api.GalaxyInstance.Stats().SetAchievement(apiName);
			Galaxy.Api.GalaxyInstance.Stats().StoreStatsAndAchievements();
			unlocked = true;
		}
		if (unlocked)
		{
			scheduled = false;
			Console.Debug("Achievement unlocked: " + GetName());
		}
	}
}
