using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A tutorial or narration panel, shown once: opening it registers it in the history.
/// </summary>
public class Tutorial : AirTableItem<Tutorial>
{
	/// <summary>
	/// The switches the tutorials turn on and off; saved and loaded with the game.
	/// </summary>
	public static TutorialStatus status = new TutorialStatus();
	/// <summary>
	/// Tutorials already shown, in the order they were shown.
	/// </summary>
	public static List<Tutorial> history = new List<Tutorial>();
	public static bool minimized;
	public static bool saveCheckPoint2NextDay;
	public static string autosaveTutorialCaravanUI => SaveGame.GetAutoSaveFile();

	public string name = "";
	public TutorialType type;
	public string description = "";
	public string actionDescription = "";
	public bool holdAnyKey;
	public bool aspectRatioCorrection;
	/// <summary>
	/// Box width and position in percent of the screen; 0 takes the panel's default.
	/// </summary>
	public float width;
	public float left;
	public float top;

	public override string GetName() => name;

	public string GetDescription() => description;

	public bool IsRegistered() => history.Contains(this);

	public void Register()
	{
		if (!history.Contains(this)) history.Add(this);
	}

	/// <summary>
	/// True while the open tutorial panel waits for a key to be held before it lets the game go on.
	/// </summary>
	public static bool IsWaitForHoldAnyKey()
	{
		TutorialUI ui = Game.game != null && Game.game.caravan ? Game.game.caravan.tutorialUI : null;
		return ui && ui.IsNeedHoldAnyKey();
	}

	public static void LoadHistory(List<TutorialHistorySave> saves)
	{
		history.Clear();
		foreach (TutorialHistorySave save in saves)
		{
			Tutorial tutorial = FindByUID(save.tutorial);
			if (tutorial) tutorial.Register();
		}
	}
}
