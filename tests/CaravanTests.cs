using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CaravanTests
{
	static Caravan Caravan => Game.game.caravan;
	static readonly List<string> faults = new List<string>();

	// A game in progress; what the engine loop catches and logs from here on fails the test at NoFaults.
	static void NewGame()
	{
		GameRun.NewGame();
		faults.Clear();
		Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) faults.Add(text + "\n" + stack); };
	}

	static void NoFaults() => Assert.True(faults.Count == 0, string.Join("\n", faults));

	static void Key(KeyCode key, int frames = 10)
	{
		Player.PressKey(key);
		Player.Run(frames);
	}

	static void Click(string path, int frames = 5)
	{
		Assert.True(UIHost.Click(path), "no " + path);
		Player.Run(frames);
	}

	static GameCharacter AddCompanion()
	{
		GameCharacter companion = Caravan.AddPlayerCharacter(Character.FindByUID("char-companion"));
		Assert.NotNull(companion);
		Player.Run(5);
		return companion;
	}

	[Fact]
	public void CargoTabMergesPartStacks()
	{
		NewGame();
		Key(KeyCode.R);
		Assert.True(BaseUIEx.IsOpenCargoUI);
		Goods grain = Goods.FindByUID("goods-grain");
		Cargo cargo = Caravan.cargo;
		int qty = cargo.CountGoodsQty(grain);
		CargoSlot[] parts = Enumerable.Range(0, 20).Select(x => cargo.GetSlot(x, 0)).Where(c => c != null && c.avail && !c.extra && !c.stash && c.qty == 0).Take(2).ToArray();
		foreach (CargoSlot part in parts)
		{
			part.goods = grain;
			part.qty = 5;
		}
		Click("ButtonMerge");
		Assert.Equal(qty + 10, cargo.CountGoodsQty(grain));
		Assert.Single(parts, c => c.qty == 0);
		NoFaults();
	}

	[Fact]
	public void ThrowOutDropsTheCargoBeyondTheHold()
	{
		NewGame();
		Key(KeyCode.R);
		Cargo cargo = Caravan.cargo;
		Goods iron = Goods.FindByUID("goods-iron");
		int free = cargo.GetFreeSlots();
		cargo.ForceAdd(iron, 5 * (free + 1));
		Player.Run(5);
		Assert.True(BaseUIEx.IsOpenThrowOutUI);
		Click("ButtonConfirm");
		Assert.False(BaseUIEx.IsOpenThrowOutUI);
		Assert.Equal(5 * free, cargo.CountGoodsQty(iron, true, true));
		Assert.Equal(0, cargo.GetFreeSlots());
		NoFaults();
	}

	[Fact]
	public void CrewTabMountsOutriders()
	{
		NewGame();
		Caravan.SetProperty(Prop.Mount, 2);
		Key(KeyCode.W);
		Assert.True(BaseUIEx.IsOpenCrewUI);
		int fighters = Caravan.GetProperty(Prop.Fighter), outriders = Caravan.GetProperty(Prop.Outrider);
		Click("Outriders/ButtonPlus");
		Assert.Equal(outriders + 1, Caravan.GetProperty(Prop.Outrider));
		Click("Outriders/ButtonMinus");
		Assert.Equal(outriders, Caravan.GetProperty(Prop.Outrider));
		Assert.Equal(fighters, Caravan.GetProperty(Prop.Fighter));
		NoFaults();
	}

	[Fact]
	public void PassengersTakenAtTheMansioPayOnArrival()
	{
		NewGame();
		Assert.True(Caravan.TeleportToNode(Node.FindByUID("node-1")));
		Caravan.OpenSettlement();
		Player.Run(10);
		Key(KeyCode.O);
		Click("BtnPass");
		Passenger passenger = Caravan.curNode.GetAvailPassengers().First();
		Click("Passengers/1/BuyButtonBox/Button");
		Assert.Contains(passenger, Caravan.passengerHolder.GetPassengers());

		int money = Caravan.GetMoney();
		Click("rightTabExit", 20);
		Assert.True(Caravan.TeleportToNode(passenger.GetDestNode()));
		Caravan.OpenSettlement();
		Player.Run(10);
		Assert.True(Caravan.bigMessageBoxUI);
		Click("ButtonCheck");
		Assert.DoesNotContain(passenger, Caravan.passengerHolder.GetPassengers());
		Assert.True(Caravan.GetMoney() > money);
		NoFaults();
	}

	[Fact]
	public void ExpiredPassengersLeaveWithoutPaying()
	{
		NewGame();
		Passenger passenger = Passenger.FindByUID("passenger-pilgrims");
		passenger.Randomize();
		Assert.True(Caravan.passengerHolder.Add(passenger));
		int money = Caravan.GetMoney();
		Game.game.calendar.SetDayStamp(Game.game.calendar.GetDayStamp() + 100);
		Node elsewhere = Node.GetPool().First(n => n.IsSettlement() && n != passenger.GetDestNode());
		Assert.True(Caravan.TeleportToNode(elsewhere));
		Caravan.OpenSettlement();
		Player.Run(10);
		Click("ButtonCheck");
		Assert.Empty(Caravan.passengerHolder.GetPassengers());
		Assert.Equal(money, Caravan.GetMoney());
		NoFaults();
	}

	[Fact]
	public void CharacterSheetMountsGear()
	{
		NewGame();
		GameCharacter companion = AddCompanion();
		Assert.True(Caravan.gearHolder.Add(Gear.FindByUID("gear-leather-armor")));
		Key(KeyCode.C);
		Assert.True(BaseUIEx.IsOpenCharUI);
		Assert.Contains(companion.GameName(), UIHost.Print());
		UniGear armor = Caravan.gearHolder.GetUniGears().First();
		Assert.True(Caravan.gearHolder.Mount(armor, companion.character, 0));
		Assert.True(Caravan.gearHolder.IsMounted(armor, companion.character));
		Assert.True(Caravan.gearHolder.Unmount(armor));
		Assert.False(Caravan.gearHolder.IsMounted(armor.gear));
		NoFaults();
	}

	[Fact]
	public void BoughtEquipmentMountsOnTheCaravan()
	{
		NewGame();
		Equipment cover = Equipment.FindByUID("equip-map-case");
		int money = Caravan.GetMoney();
		Assert.True(Caravan.equipmentHolder.Buy(cover, 10));
		Assert.Equal(money - 10, Caravan.GetMoney());
		Assert.True(Caravan.equipmentHolder.TryMount(cover));
		Assert.True(Caravan.equipmentHolder.IsMounted(cover));
		Key(KeyCode.R);
		Assert.True(BaseUIEx.IsOpenCargoUI);
		Assert.True(Caravan.equipmentHolder.Sell(cover, 5));
		Assert.False(Caravan.equipmentHolder.Find(cover));
		NoFaults();
	}

	[Fact]
	public void RoleTabSeatsTheDeputySlots()
	{
		NewGame();
		GameCharacter companion = AddCompanion();
		Key(KeyCode.D);
		Assert.True(BaseUIEx.IsOpenRoleUI);
		Assert.Equal(9, CompanionCircle.slotCircles.Count);
		Assert.Contains(CompanionCircle.poolCircles, c => c.GetCharacter()?.GetGameCharacter() == companion);
		NoFaults();
	}

	[Fact]
	public void PerkScreenConfirmsProwess()
	{
		NewGame();
		GameCharacter companion = AddCompanion();
		Key(KeyCode.C);
		Click("buttonLevel");
		Assert.True(BaseUIEx.IsOpenPerkUI);
		Caravan.SetProperty(Prop.Insight, 10);
		Player.Run(5);
		Click("perkUI/Holder/Back/Prowess/Button2");
		Click("perkUI/Holder/Back/ButtonConfirm");
		Assert.Equal(2, companion.GetProperty(Prop.Prowess, true));
		Assert.Equal(8, Caravan.GetProperty(Prop.Insight, true));
		NoFaults();
	}

	[Fact]
	public void LeaderPanelSwitchesTabs()
	{
		NewGame();
		Key(KeyCode.V);
		Assert.True(Caravan.IsOpenLeaderUI());
		Caravan.leaderUI.ClickFactions();
		Player.Run(5);
		Key(KeyCode.V);
		Assert.False(Caravan.IsOpenLeaderUI());
		NoFaults();
	}

	[Fact]
	public void HudBoostsTheMarchAndTogglesTheLog()
	{
		NewGame();
		Assert.Contains("Day", Caravan.calendarUI ? UIHost.Print() : "");
		Assert.True(Game.game.leader.perks.AddBase(Perk.GetTraverse()));
		Caravan.InvalidateUI();
		Player.Run(5);
		int rf = Caravan.GetProperty(Prop.Resourcefulness, true);
		Click("ButtonMoveBoost");
		Assert.True(Caravan.HasStatus(Property.GetMoveBoost()));
		Click("ButtonMoveBoost");
		Assert.False(Caravan.HasStatus(Property.GetMoveBoost()));
		Assert.Equal(rf, Caravan.GetProperty(Prop.Resourcefulness, true));

		Caravan.OpenGameLogUI();
		GameLogUI.Add(GameLogType.People, "hello log");
		Assert.Contains(GameLogUI.GetRows(), r => r.text == "hello log");
		Caravan.gameLogUI.ButtonToggle();
		Assert.True(GameLogUI.IsMaximized());
		NoFaults();
	}
}
