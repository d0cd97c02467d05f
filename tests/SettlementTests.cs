/*
 * These tests cover settlement play: the toll gate, the market, the mansio, faction tasks and
 * stories. Each one starts from a new game or a GameRun helper that places the caravan, opens
 * panels by hotkey and clicks buttons by label or path. Money, cargo, crew and tasks are compared
 * against values recorded just before each action. SupplyStock reads the market's stock back from
 * the printed UI with a regex, so stock changes are measured from the screen rather than from game
 * objects.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettlementTests
{
	[Fact]
	public void EnterPaysTheTollAndLeaveSaves()
	{
		GameRun.NewGame();
		Caravan caravan = Game.game.caravan;
		// TeleportToNode returns false if the move fails, which stops the test before the
		// settlement key is pressed.
		Assert.True(caravan.TeleportToNode(Node.FindByUID("node-1")));
		Player.Run(3);
		int money = caravan.GetMoney();
		Player.PressKey(HotKey.EnterSettlement);
		Player.Run(5);
		Assert.Contains("Toll Wardens", UIHost.Print());
		Assert.True(UIHost.Click("/ Pay the toll."));
		Player.Run(5);
		// The toll costs 5, checked against the money read before entering.
		Assert.Equal(money - 5, caravan.GetMoney());
		Assert.True(UIHost.Click("End"));
		Player.Run(5);
		Assert.True(caravan.InSettlement());
		Assert.Null(GameObject.Find("EventUI(Clone)"));
		// After End, no event UI remains and the story panel is titled with the node's name.
		Assert.Contains("storyUI/Holder/Back/Title \"Node VASADO\"", UIHost.Print());

		Player.PressKey(HotKey.LeaveSettlement);
		Player.Run(5);
		Assert.False(caravan.InSettlement());
		Assert.DoesNotContain("BaseUI(Clone)", UIHost.Print());
		// Leaving must produce a file whose path contains "Left Settlement" somewhere under
		// DataPath, searched recursively.
		Assert.Contains(Directory.GetFiles(GameRun.DataPath, "*", SearchOption.AllDirectories), f => f.Contains("Left Settlement"));
	}

	// The market's stock of supplies, as its first row shows it ("Supply x155 (20)").
	static int SupplyStock()
	{
		// The regex captures the digits after "Supply x" in the first matching Title; for "Supply
		// x155 (20)" it returns 155, and a failed match fails the test before any parse.
		Match m = Regex.Match(UIHost.Print(), "Title \"Supply x(\\d+)");
		Assert.True(m.Success);
		return int.Parse(m.Groups[1].Value);
	}

	[Fact]
	public void MarketBuysAndSellsGoods()
	{
		Caravan caravan = GameRun.EnterTown();
		Assert.True(UIHost.Click("rightTabButtons 1"));
		Player.Run(5);
		int stock = SupplyStock();
		int money = caravan.GetMoney(), used = caravan.cargo.GetUsedQty();

		// The first market row is the supply row; the default quantity of 10 costs 20 coins, adds
		// 10 to cargo and takes 10 from stock.
		Assert.True(UIHost.Click("MarketRow(Clone)/Holder/Buy/Button"));
		Player.Run(5);
		Assert.True(UIHost.Click("MarketQty(Clone)/Holder/Back/BtnCheck"));
		Player.Run(5);
		Assert.Equal(money - 20, caravan.GetMoney());
		Assert.Equal(used + 10, caravan.cargo.GetUsedQty());
		Assert.Equal(stock - 10, SupplyStock());

		Assert.True(UIHost.Click("MarketRow(Clone)/Holder/Sell/Button"));
		Player.Run(5);
		Assert.True(UIHost.Click("MarketQty(Clone)/Holder/Back/BtnCheck"));
		Player.Run(5);
		// Selling the same 10 back returns 10 coins, so after buying and selling, money stands 10
		// below the start.
		Assert.Equal(money - 10, caravan.GetMoney());
		Assert.Equal(used, caravan.cargo.GetUsedQty());

		// 8 supplies go into the first slot, emptied by the sale; a stack dragged onto it tops it up
		// and the rest goes beside it.
		Assert.True(UIHost.Click("MarketRow(Clone)/Holder/Buy/Button"));
		Player.Run(5);
		// Two minus clicks bring the default 10 down to 8, which the slot's text then shows.
		Assert.True(UIHost.Click("MarketQty(Clone)/Holder/Back/BtnMinus"));
		Assert.True(UIHost.Click("MarketQty(Clone)/Holder/Back/BtnMinus"));
		Assert.True(UIHost.Click("MarketQty(Clone)/Holder/Back/BtnCheck"));
		Player.Run(5);
		// The path ending in "#1" is the drag target; with "#1" replaced by the quoted quantity,
		// it matches the slot's printed text.
		string slot = "Cargo/Holder/Goods(Clone)/Holder/Qty/Text#1";
		Assert.Contains(slot.Replace("#1", " \"8\""), UIHost.Print());
		stock = SupplyStock();
		money = caravan.GetMoney();
		int supply = caravan.GetProperty(Prop.Supply, true);
		Assert.True(UIHost.Drag("MarketRow(Clone)/Holder/Icon", slot));
		Player.Run(5);
		Assert.Equal(stock - 10, SupplyStock());
		// The drag buys a full 10 again: stock drops by 10, money by 20, and the Supply property
		// rises by 10 × Goods.StackOfSupply.
		Assert.Equal(supply + 10 * Goods.StackOfSupply, caravan.GetProperty(Prop.Supply, true));
		Assert.Equal(money - 20, caravan.GetMoney());
	}

	[Fact]
	public void RefusingTheTollTurnsTheCaravanBack()
	{
		Caravan caravan = GameRun.AtTheGate();
		Assert.True(UIHost.Click("Refuse and turn back."));
		Player.Run(5);
		Assert.True(UIHost.Click("End"));
		Player.Run(5);
		// After refusing the toll and ending the event, the caravan is outside and no base UI is
		// drawn.
		Assert.False(caravan.InSettlement());
		Assert.DoesNotContain("BaseUI(Clone)", UIHost.Print());
	}

	[Fact]
	public void MansioHiresCrewSellsRumorsAndTradesNews()
	{
		Caravan caravan = GameRun.EnterTown();
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		int money = caravan.GetMoney(), workers = caravan.GetProperty(Prop.Worker, true);
		Assert.Contains("Crew/Worker/HireButtonBox/Price \"2 1\"", UIHost.Print());
		Assert.True(UIHost.Click("Crew/Worker/HireButtonBox/Button"));
		Player.Run(5);
		Assert.Equal(workers + 1, caravan.GetProperty(Prop.Worker, true));
		// Hiring costs 21; the rumor below adds 2, making the running total 23.
		Assert.Equal(money - 21, caravan.GetMoney());

		Assert.True(UIHost.Click("Rumors/1/BuyButtonBox/Button"));
		Player.Run(5);
		Assert.Single(caravan.rumorHolder.GetRumors());
		Assert.Equal(money - 23, caravan.GetMoney());
		// A rumor already heard is not sold again.
		Assert.True(UIHost.Click("Rumors/1/BuyButtonBox/Button"));
		Player.Run(5);
		// The second click on the same rumor leaves the money at the start minus 23.
		Assert.Equal(money - 23, caravan.GetMoney());

		Assert.Contains("Exchange/ExchangeText \"Trade news / Receive: 1 local news\"", UIHost.Print());
		Assert.True(UIHost.Click("Exchange/BtnExchangeNews"));
		Player.Run(5);
		// One exchange sets newsExchanged to 1, after which nothing more is offered.
		Assert.Equal(1, caravan.newsExchanged);
		Assert.Contains("Exchange/ExchangeText \"Trade news / Receive: Nothing\"", UIHost.Print());
	}

	[Fact]
	public void FactionTaskIsTakenAndGivenUp()
	{
		Caravan caravan = GameRun.EnterTown(2);
		Player.PressKey(HotKey.FactionUI);
		Player.Run(5);
		int money = caravan.GetMoney(), used = caravan.cargo.GetUsedQty();
		Assert.True(UIHost.Click("TaskRow(Clone)/Holder/Button"));
		Player.Run(5);
		Assert.Single(caravan.taskHolder.GetActiveTasks());
		// Taking the task loads 20 units into cargo.
		Assert.Equal(used + 20, caravan.cargo.GetUsedQty());

		Assert.True(UIHost.Click("Category/BtnActive"));
		Player.Run(5);
		Assert.True(UIHost.Click("Give Up"));
		Player.Run(5);
		Assert.Contains("costs 6 reputation and 300 coins", UIHost.Print());
		Assert.True(UIHost.Click("MessageBox(Clone)/Holder/Back/BtnCheck"));
		Player.Run(5);
		Assert.Empty(caravan.taskHolder.GetActiveTasks());
		// The message box states the cost, and confirming it removes the task and takes 300 coins;
		// the reputation is not checked here.
		Assert.Equal(money - 300, caravan.GetMoney());
	}

	[Fact]
	public void StoryIsToldOnce()
	{
		Caravan caravan = GameRun.EnterTown();
		Player.PressKey(HotKey.StoryUI);
		Player.Run(5);
		int money = caravan.GetMoney();
		Assert.True(UIHost.Click("StoryElem2(Clone)"));
		Player.Run(5);
		Assert.True(UIHost.Click("/ Buy him a drink."));
		Player.Run(5);
		// The chosen story option costs 2 coins.
		Assert.Equal(money - 2, caravan.GetMoney());
		Assert.True(UIHost.Click("End"));
		Player.Run(5);
		Assert.True(caravan.InSettlement());
		Assert.Contains("storyUI", UIHost.Print());
		// After the story ends, the panel remains but no longer lists the tale, so it cannot be
		// told twice.
		Assert.DoesNotContain("A Tale at the Mansio", UIHost.Print());
		// The tale leaves the leader a status, listed in the leader panel's statuses tab.
		Player.PressKey(HotKey.LeaderUI);
		Player.Run(5);
		Assert.True(UIHost.Click("ButtonStatusEffects"));
		Player.Run(5);
		Assert.Contains("StatusRow(Clone)/Holder/Status \"Road Lore\"", UIHost.Print());
	}
}
