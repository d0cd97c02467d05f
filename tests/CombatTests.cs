using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class CombatTests
{
	private readonly ITestOutputHelper log;
	public CombatTests(ITestOutputHelper log) { this.log = log; }

	private static void Command(string row)
	{
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText(row);
		Player.Run(row.Length + 2);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
	}

	[Fact]
	public void Scratch()
	{
		GameRun.NewGame();
		Command("combat Bandits Party");
		bool ok = GameRun.RunUntil(() => Game.game.IsActiveHeroCombat(), 300);
		log.WriteLine("active " + ok);
		Player.Run(300);
		log.WriteLine(UIHost.Print());
	}
}
