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

	// Shift+Y: camps and ends the day without the camp screen.
	static void QuickCamp()
	{
		int day = Day;
		Player.HoldKey(KeyCode.LeftShift, true);
		Player.PressKey(KeyCode.Y);
		Player.Step();
		Player.HoldKey(KeyCode.LeftShift, false);
		Assert.True(GameRun.RunUntil(() => Day == day + 1 && !Game.game.map.campShadow, 300), "quick camp did not end the day");
	}

	[Fact]
	public void QuickCampEndsTheDayWithoutTheCampScreen()
	{
		GameRun.NewGame();
		QuickCamp();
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
		Player.Run(command.Length + 3);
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

	// A choice that asks for a companion: confirm waits for the minimum, auto-fill picks the
	// drover, a drag of the second companion onto the slot picks Ilsa in his place, and the next
	// step's check counts only the perks of the one picked.
	[Fact]
	public void OnlyThePickedCompanionCountsForTheCheck()
	{
		GameRun.NewGame();
		Console("character char-companion");
		Console("character char-drover");
		Console("event ev-road-traveller");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 60), "no event");
		Player.Run(10);
		Choose("Send a companion");
		HeroSelectUI select = Object.FindObjectOfType<HeroSelectUI>();
		Assert.True(select != null, UIHost.Print());
		UIHost.Click("HeroSelectUI/buttonConfirm");
		Player.Run(2);
		Assert.True(select.gameObject.activeSelf, "confirmed with no companion");
		Assert.True(UIHost.Click("HeroSelectUI/buttonAutoFill"));
		Player.Run(2);
		Assert.Equal("char-drover", Caravan.heroselects.Single().character.ID);
		Assert.True(UIHost.Drag("companionCirclePrefab(Clone)#2", "Select1"));
		Player.Run(2);
		Assert.True(UIHost.Click("HeroSelectUI/buttonConfirm"));
		Player.Run(5);
		Assert.Equal("char-companion", Caravan.heroselects.Single().character.ID);
		// Ilsa's Terrifying makes the check High; the drover, who has no such perk, would leave it
		// Moderate.
		Assert.Contains("chanceText \"High chance of success\"", UIHost.Print());
	}

	// A choice's sure outcome runs through Game.ScheduleAction: a quality and a quest.
	[Fact]
	public void ChoiceOutcomesChangeTheGame()
	{
		GameRun.NewGame();
		Journal renown = Journal.FindByUID("journal-renown"), roads = Journal.FindByUID("journal-roads");
		int quality = renown.GetQuality();
		Console("event ev-settlement-gate");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 60), "no event");
		Player.Run(10);
		Choose("Pay the toll.");
		Assert.Equal(quality + 1, renown.GetQuality());
		Assert.True(roads.IsAssigned());
	}

	static void PlayEvent(string id)
	{
		Console("event " + id);
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 60), "no event " + id);
		Player.Run(10);
	}

	// Goods and item outcomes of the event script land in the cargo and the caravan's items.
	[Fact]
	public void GoodsAndItemOutcomesLandInTheCaravan()
	{
		GameRun.NewGame();
		Goods salt = Goods.FindByUID("goods-salt"), supply = Goods.FindByUID("goods-supply");
		Item medkit = Item.FindByUID("item-medkit");
		int salts = Caravan.cargo.CountGoodsQty(salt), supplies = Caravan.cargo.CountGoodsQty(supply), medkits = Caravan.itemHolder.GetCount(medkit);
		PlayEvent("ev-road-traveller");
		Choose("Trade her some of your supplies for salt.");
		Assert.Equal(salts + 2, Caravan.cargo.CountGoodsQty(salt));
		Assert.Equal(supplies - 5, Caravan.cargo.CountGoodsQty(supply));
		Choose("End");
		Assert.True(GameRun.RunUntil(() => !Game.game.IsActiveEvent(), 60), "event not over");
		PlayEvent("ev-explore-waymark");
		Choose("Lift the top stone.");
		Assert.Equal(medkits + 1, Caravan.itemHolder.GetCount(medkit));
	}

	// An outcome with afterdays waits in the schedule and lands when its day comes.
	[Fact]
	public void DelayedOutcomeLandsDaysLater()
	{
		GameRun.NewGame();
		Goods salt = Goods.FindByUID("goods-salt");
		int salts = Caravan.cargo.CountGoodsQty(salt);
		PlayEvent("ev-mansio-tale");
		Choose("Hire his cart");
		Choose("End");
		Assert.True(GameRun.RunUntil(() => !Game.game.IsActiveEvent(), 60), "event not over");
		QuickCamp();
		Assert.Equal(salts, Caravan.cargo.CountGoodsQty(salt));
		QuickCamp();
		Assert.Equal(salts + 5, Caravan.cargo.CountGoodsQty(salt));
		Assert.Empty(Game.game.GetScheduledEventActions());
	}

	// The mansio's Rest opens the settlement camp, whose End Day ends the day.
	[Fact]
	public void RestInASettlementEndsTheDay()
	{
		GameRun.EnterTown();
		int day = Day;
		// The labourers, of tier 2 and with a hall here, are offered the odd jobs.
		Console("addreputation rec3KrHbFI1xZe3co,300");
		Faction.FindByUID("rec3KrHbFI1xZe3co").OverrideLocationLevel(Caravan.curNode, 2);
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		Assert.True(UIHost.Click("BtnRest"));
		Assert.True(GameRun.RunUntil(() => Caravan.IsOpenCampUI(), 100), "camp not open");
		Player.Run(5);
		Assert.Contains("SuppliesUI/Manual/Left/FactionTitle \"Labourers' Union\"", UIHost.Print());
		Assert.True(UIHost.Click("BtnEndDay"), UIHost.Print());
		Assert.True(GameRun.RunUntil(() => !Caravan.IsOpenCampUI() && Day == day + 1, 300), "day not ended");
	}

	static bool Enabled(string path) => UIHost.Find(path).GetComponent<Button>().interactable;

	// With only a new-day save, game over's daily button is the one offered, and it loads that day.
	[Fact]
	public void GameOverLoadsTheNewDaySave()
	{
		GameRun.NewGame();
		QuickCamp();
		int money = Caravan.GetMoney();
		Console("set Money 1");
		Assert.Equal(1, Caravan.GetMoney());
		Console("gameover");
		Player.Run(30);
		Assert.False(Enabled("GameOverUI(Clone)/Holder/Back/ButtonLoadLeftSettlement"));
		Assert.True(Enabled("GameOverUI(Clone)/Holder/Back/ButtonLoadDaily"));
		Assert.True(UIHost.Click("GameOverUI(Clone)/Holder/Back/ButtonLoadDaily"));
		Assert.True(GameRun.RunUntil(() => !Game.game.saveGame.IsLoading() && Game.phase == GamePhase.Playing && Caravan.GetMoney() == money, 600), "new-day save not loaded");
		Player.Run(5);
		Assert.DoesNotContain("GameOverUI(Clone)", UIHost.Print());
	}

	// The win's slides run from the start to the Ending, which shows its own text.
	[Fact]
	public void TheLastWinSlideShowsTheEnding()
	{
		GameRun.NewGame();
		Console("wingame");
		// The slideshow starts after a two-second delay.
		Player.Run(90);
		Assert.False(Enabled("WinGameUI(Clone)/Holder/Back/SlideShow/ButtonLeft"));
		string ending = TextTemplate.GetText(TextTemplateType.Epilogue, "Ending");
		TMP_Text text = UIHost.Find("WinGameUI(Clone)/Holder/Back/SlideShow/TextBase/Text").GetComponent<TMP_Text>();
		for (int i = 0; i < 3 && text.text != ending; i++)
		{
			Assert.True(UIHost.Click("WinGameUI(Clone)/Holder/Back/SlideShow/ButtonRight"));
			Player.Run(5);
		}
		Assert.Equal(ending, text.text);
	}
}
