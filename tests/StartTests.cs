/*
 * These tests boot the game to the main menu and check its label, then start a new game by typing
 * newgame into the console at the menu and waiting until play begins at a node.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootsToTheMainMenu()
	{
		GameRun.ToMainMenu();
		Assert.True(Game.game.caravan.IsOpenUI(MenuType.MainMenu));
		string screen = UIHost.Print();
		Assert.Contains("新 游 戏", screen);
	}

	[Fact]
	public void ConsoleStartsANewGame()
	{
		GameRun.ToMainMenu();
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText("newgame");
		Player.Run(10);
		Player.PressKey(KeyCode.Return);
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && Game.game.caravan.curNode != null));
	}
}
