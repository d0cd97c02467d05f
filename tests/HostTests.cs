using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostTests
{
	[Fact]
	public void MansioTradeNewsButtonTradesTheNews()
	{
		Caravan caravan = GameRun.EnterTown();
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		Assert.Contains("Exchange/ExchangeText \"Trade news / Receive: 1 local news\"", UIHost.Print());

		Assert.True(UIHost.Click("Exchange/BtnExchangeNews"));
		Player.Run(5);
		Assert.Equal(1, caravan.newsExchanged);
		Assert.Contains("Exchange/ExchangeText \"Trade news / Receive: Nothing\"", UIHost.Print());
	}
}
