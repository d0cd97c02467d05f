using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostTests
{
	[Fact]
	public void MansioTradeNewsButtonTradesTheNews()
	{
		GameRun.NewGame();
		Game.TestRandomize(1);
		Caravan caravan = Game.game.caravan;
		Assert.True(caravan.TeleportToNode(Node.FindByUID("node-1")));
		Player.Run(3);
		Player.PressKey(HotKey.EnterSettlement);
		Player.Run(5);
		Assert.True(UIHost.Click("/ Pay the toll."));
		Player.Run(5);
		Assert.True(UIHost.Click("End"));
		Player.Run(5);
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		Assert.Contains("Exchange/ExchangeText \"Trade news / Receive: 1 local news\"", UIHost.Print());

		Assert.True(UIHost.Click("Exchange/BtnExchangeNews"));
		Player.Run(5);
		Assert.Equal(1, caravan.newsExchanged);
		Assert.Contains("Exchange/ExchangeText \"Trade news / Receive: Nothing\"", UIHost.Print());
	}
}
