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
}
