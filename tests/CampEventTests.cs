using UnityEngine;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Vagrus.UI;
using Xunit;

public class CampEventTests
{
	static Caravan Caravan => Game.game.caravan;
	static int Day => Game.game.calendar.GetDayStamp();

	static void CampOneDay(string payButton)
	{
		int day = Day;
		Player.PressKey(KeyCode.Y);
		Assert.True(GameRun.RunUntil(() => Caravan.IsOpenCampUI(), 100), "camp not open");
		Player.Run(5);
		Assert.True(UIHost.Click(payButton));
		Player.Run(2);
		Assert.True(UIHost.Click("BtnEndDay"));
		Assert.True(GameRun.RunUntil(() => !Caravan.IsOpenCampUI() && Day == day + 1 && !Game.game.map.campShadow, 300), "day not ended");
	}

	// Camp from the hotkey and end the day twice: wages left unpaid pile up as debt, paying at the
	// next camp settles all of it.
	[Fact]
	public void CampEndsTheDayAndSettlesWages()
	{
		GameRun.NewGame();
		Camp camp = Game.game.camp;
		int money = Caravan.GetProperty(Prop.Money);
		CampOneDay("BtnPayLater");
		Assert.Equal(1, camp.GetUnpaidDays());
		Assert.Equal(money - camp.GetDefenceCost(1), Caravan.GetProperty(Prop.Money));
		money = Caravan.GetProperty(Prop.Money);
		int debt = camp.GetUpkeepAccruedTotal();
		Assert.True(debt > 0);
		CampOneDay("BtnPayNow");
		Assert.Equal(0, camp.GetUnpaidDays());
		Assert.True(Caravan.GetProperty(Prop.Money) <= money - debt, "debt not paid");
	}

	[Fact]
	public void QuickCampEndsTheDayWithoutTheCampScreen()
	{
		GameRun.NewGame();
		int day = Day;
		Player.HoldKey(KeyCode.LeftShift, true);
		Player.PressKey(KeyCode.Y);
		Player.Step();
		Player.HoldKey(KeyCode.LeftShift, false);
		Assert.True(GameRun.RunUntil(() => Day == day + 1 && !Game.game.map.campShadow, 300), "quick camp did not end the day");
		Assert.False(Caravan.IsOpenCampUI());
	}

	// Send the scouts hunting from the daytime screen: it costs movement and shows the result.
	[Fact]
	public void HuntingSpendsMovementAndShowsTheResult()
	{
		GameRun.NewGame();
		int move = Caravan.GetMove();
		Player.PressKey(KeyCode.H);
		Assert.True(GameRun.RunUntil(() => Caravan.IsHuntForageUIOpen(), 100), "hunt screen not open");
		Player.Run(3);
		Assert.True(UIHost.Click("Manual/Left/Scout/Holder/Mask/Button"));
		Player.Run(3);
		Assert.True(UIHost.Click("buttonSend"));
		Player.Run(3);
		Assert.False(Caravan.IsHuntForageUIOpen());
		Assert.Equal(move - ForagingTweak.ForagingMoveCost, Caravan.GetMove());
		Assert.True(Caravan.hfResultUI);
	}

	static void Console(string command)
	{
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText(command);
		Player.Run(3);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		Player.PressKey(KeyCode.F3);
		Player.Run(3);
	}

	// The choice button whose text starts with the given words, clicked as the player does.
	static void Choose(string text)
	{
		EventChoiceButton button = Object.FindObjectsOfType<EventChoiceButton>().FirstOrDefault(b => b.transform.Find("choiceText").GetComponent<TextMeshProUGUI>().text.Contains(text));
		Assert.True(button != null, "no choice " + text + " in\n" + UIHost.Print());
		button.Click();
		Player.Run(5);
	}

	[Fact]
	public void ConsoleEventPlaysToItsEnd()
	{
		GameRun.NewGame();
		Console("event ev-road-traveller");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 60), "no event");
		Player.Run(10);
		Assert.Contains("A lone traveller waves", UIHost.Print());
		Choose("Ride on.");
		Choose("End");
		Assert.True(GameRun.RunUntil(() => !Game.game.IsActiveEvent(), 60), "event not over");
		Assert.Equal("1", GameEvent.GetGlobalVariable("passed_traveller").val);
	}

	// A choice that asks for a companion: confirm waits for the minimum, auto-fill picks one, and
	// the choice then rolls its test.
	[Fact]
	public void HeroSelectPicksACompanionForTheCheck()
	{
		GameRun.NewGame();
		Console("character char-companion");
		Console("event ev-road-traveller");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 60), "no event");
		Player.Run(10);
		Assert.Null(Object.FindObjectOfType<HeroSelectUI>());
		Choose("Send a companion");
		HeroSelectUI select = Object.FindObjectOfType<HeroSelectUI>();
		Assert.True(select != null, "companions " + Caravan.GetDepoyableCompanions() + " chars " + Caravan.GetCharacters(false, true).Count + "\n" + UIHost.Print());
		UIHost.Click("HeroSelectUI/buttonConfirm");
		Player.Run(2);
		Assert.True(select.gameObject.activeSelf, "confirmed with no companion");
		Assert.True(UIHost.Click("HeroSelectUI/buttonAutoFill"));
		Player.Run(2);
		Assert.True(UIHost.Click("HeroSelectUI/buttonConfirm"));
		Player.Run(5);
		Assert.False(select.gameObject.activeSelf);
		Assert.Single(Caravan.heroselects);
		Assert.Matches("Success|Failure", UIHost.Print());
	}

	// A choice's sure outcome runs through Game.RunAction: coins, a quality and a quest.
	[Fact]
	public void ChoiceOutcomesChangeTheGame()
	{
		GameRun.NewGame();
		int money = Caravan.GetProperty(Prop.Money);
		Journal renown = Journal.FindByUID("journal-renown"), roads = Journal.FindByUID("journal-roads");
		int quality = renown.GetQuality();
		Console("event ev-settlement-gate");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 60), "no event");
		Player.Run(10);
		Choose("Pay the toll.");
		Assert.Equal(money - 5, Caravan.GetProperty(Prop.Money));
		Assert.Equal(quality + 1, renown.GetQuality());
		Assert.True(roads.IsAssigned());
	}

	// A scheduled action waits for its day and runs once when the day ends.
	[Fact]
	public void ScheduledActionRunsWhenItsDayComes()
	{
		GameRun.NewGame();
		Game.game.ScheduleAction(new VariableAction { prop = "sched_test", value = "5", relation = SetRelation.Equal }, 1, false);
		Assert.Null(GameEvent.GetGlobalVariable("sched_test"));
		Player.HoldKey(KeyCode.LeftShift, true);
		Player.PressKey(KeyCode.Y);
		Player.Step();
		Player.HoldKey(KeyCode.LeftShift, false);
		Assert.True(GameRun.RunUntil(() => GameEvent.GetGlobalVariable("sched_test") != null, 300), "not run at the end of the day");
		Assert.Equal("5", GameEvent.GetGlobalVariable("sched_test").val);
		Assert.Empty(Game.game.GetScheduledEventActions());
	}
}
