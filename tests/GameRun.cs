using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game the way the start does (its scene registration, its first scene) in a fresh
/// data folder, and drives the player loop.
/// </summary>
public static class GameRun
{
	static bool registered;

	public static string DataPath { get; private set; }

	public static void Start()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
		if (!registered) Scenes.Register();
		registered = true;
		Player.Reset();
		// The console's open state and the keys it turns off are static, as in the game; a new
		// start begins with the console closed and the keys on.
		Console.open = false;
		Keybinding.EnableKeys(true);
		Player.LoadFirstScene(Scenes.First);
	}

	/// <summary>
	/// Runs frames until the condition holds, at most maxFrames; true if it held.
	/// </summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition()) return true;
			Player.Step();
		}
		return condition();
	}

	/// <summary>
	/// From the start to the open main menu: holds a key through the disclaimer and skips the
	/// videos and quotes with Escape, as a player does. Unless the test is about tutorials, the
	/// player then turns the Options' "Open World Tutorials" off (a saved option).
	/// </summary>
	public static void ToMainMenu(bool tutorials = false)
	{
		Start();
		Assert.True(RunUntil(() => Game.phase == GamePhase.Disclaimer), "no disclaimer, phase " + Game.phase);
		Player.HoldKey(KeyCode.Space, true);
		Assert.True(RunUntil(() => Game.phase != GamePhase.Disclaimer, 300), "disclaimer stays");
		Player.HoldKey(KeyCode.Space, false);
		Assert.True(RunUntil(() =>
		{
			if (Time.frameCount % 20 == 0) Player.PressKey(KeyCode.Escape);
			return Game.phase == GamePhase.MainMenu;
		}), "no main menu, phase " + Game.phase);
		if (!tutorials)
		{
			Assert.True(UIHost.Click("设 置"));
			// The seventh check box of the first tab, as the screen prints them, is "Open World Tutorials".
			Assert.True(UIHost.Click("Checkbox(Clone)/Holder/CheckMarkButton#7"));
			Assert.False(Game.game.settings.pubSettings.enableOpenWorldTutorials);
			Assert.True(UIHost.Click("BtnBack"));
		}
		Player.Run(5);
	}

	/// <summary>
	/// A new game in progress, started as the console's "newgame" starts it, on the map with the
	/// caravan at its starting node.
	/// </summary>
	public static void NewGame()
	{
		ToMainMenu();
		Game.game.NewGame();
		Assert.True(RunUntil(() => Game.phase == GamePhase.Playing && Game.game.caravan.curNode != null), "no game, phase " + Game.phase);
		Player.Run(5);
	}

	/// <summary>
	/// A new game at the town (by default VASADO), entered with the Enter key; the gate event's
	/// toll is paid and the event ended.
	/// </summary>
	public static Caravan EnterTown(int seed = 1, string node = "node-1")
	{
		Caravan caravan = AtTheGate(seed, node);
		Assert.True(UIHost.Click("/ Pay the toll."));
		Player.Run(5);
		Assert.True(UIHost.Click("End"));
		Player.Run(5);
		Assert.True(caravan.InSettlement());
		return caravan;
	}

	/// <summary>
	/// A new game at the town's gate: the Enter key pressed, the gate event open.
	/// </summary>
	public static Caravan AtTheGate(int seed = 1, string node = "node-1")
	{
		NewGame();
		Game.TestRandomize(seed);
		Caravan caravan = Game.game.caravan;
		Assert.True(caravan.TeleportToNode(Node.FindByUID(node)));
		Player.Run(3);
		Player.PressKey(HotKey.EnterSettlement);
		Player.Run(5);
		return caravan;
	}
}
