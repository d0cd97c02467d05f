/*
 * Exercises the caravan's screens through hotkeys, clicks and drags, then checks game state after
 * each action. The screens covered are cargo, crew, mansio passengers, the character sheet,
 * equipment, roles, perks, the leader panel and the HUD. NewGame starts a game or enters the town,
 * clears the shared faults list and hooks the Unity log so that logged exceptions are collected.
 * NoFaults, called at the end of each test, fails with their text. Key, Click and Drag each act
 * and then run a few frames so the UI catches up; Click and Drag fail at once when a path is not
 * found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CaravanTests
{
	static Caravan Caravan => Game.game.caravan;
	/// <summary>
	/// Exception messages with their stack traces, shared by every test in the class.
	/// </summary>
	static readonly List<string> faults = new List<string>();

	// A game in progress (at the town, entered); what the engine loop catches and logs from here on fails the test at NoFaults.
	static void NewGame(bool inTown = false)
	{
		if (inTown) GameRun.EnterTown();
		else GameRun.NewGame();
		// Cleared before hooking so only exceptions logged after this point count against the
		// test.
		faults.Clear();
		// Only LogType.Exception entries are kept; errors and warnings logged any other way do not
		// fail the test.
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

	// A drag with the mouse, as the start's drag makes it.
	static void Drag(string from, string to, int frames = 5)
	{
		Assert.True(UIHost.Drag(from, to), "no " + from + " or " + to);
		Player.Run(frames);
	}

	static GameCharacter AddCompanion(string id = "char-companion")
	{
		GameCharacter companion = Caravan.AddPlayerCharacter(Character.FindByUID(id));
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
		// Takes up to two empty, available, regular slots (not extra, not stash) from the first 20
		// columns of row 0, and fills each by hand with 5 grain to make two part stacks.
		CargoSlot[] parts = Enumerable.Range(0, 20).Select(x => cargo.GetSlot(x, 0)).Where(c => c != null && c.avail && !c.extra && !c.stash && c.qty == 0).Take(2).ToArray();
		foreach (CargoSlot part in parts)
		{
			part.goods = grain;
			part.qty = 5;
		}
		Click("ButtonMerge");
		Assert.Equal(qty + 10, cargo.CountGoodsQty(grain));
		// The merge pours one part into the other, so exactly one of the two ends empty while the
		// total rises by 10.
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
		// Adds one slot's worth more than fits: with 3 free slots it adds 20 iron, and after the
		// throw-out 15 are expected to remain with no free slot.
		cargo.ForceAdd(iron, 5 * (free + 1));
		Player.Run(5);
		// The overflow alone opens the throw-out screen; no click is needed.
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
		// Two mounts are given so that an outrider can be added.
		Caravan.SetProperty(Prop.Mount, 2);
		Key(KeyCode.W);
		Assert.True(BaseUIEx.IsOpenCrewUI);
		int fighters = Caravan.GetProperty(Prop.Fighter), outriders = Caravan.GetProperty(Prop.Outrider);
		Click("Outriders/ButtonPlus");
		Assert.Equal(outriders + 1, Caravan.GetProperty(Prop.Outrider));
		Click("Outriders/ButtonMinus");
		Assert.Equal(outriders, Caravan.GetProperty(Prop.Outrider));
		// Adding and removing an outrider leaves the fighter count unchanged.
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
		// Taken from the available list before the buy, so the asserts check that the bought row
		// is this passenger.
		Passenger passenger = Caravan.curNode.GetAvailPassengers().First();
		Click("Passengers/1/BuyButtonBox/Button");
		Assert.Contains(passenger, Caravan.passengerHolder.GetPassengers());

		int money = Caravan.GetMoney();
		Click("rightTabExit", 20);
		// Arriving at the passenger's destination raises a message box; its check button settles
		// the fare.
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
		// Jumping 100 days ahead expires the passenger, and the settlement chosen is anywhere but
		// its destination.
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
	public void CharacterSheetMountsGearByDrag()
	{
		NewGame();
		GameCharacter companion = AddCompanion();
		Assert.True(Caravan.gearHolder.Add(Gear.FindByUID("gear-tower-shield")) && Caravan.gearHolder.Add(Gear.FindByUID("gear-war-horn")));
		Key(KeyCode.C);
		// Selecting slot 0 shows the base armor of 1 before anything is mounted.
		Click("gearSlots 0");
		Assert.Contains("labelStatArmor \"1\"", UIHost.Print());
		Drag("LeatherArmor", "gearSlots 0");
		Assert.True(Caravan.gearHolder.IsMounted(Gear.FindByUID("gear-leather-armor"), companion.character));
		Assert.Contains("labelStatArmor \"2\"", UIHost.Print());
		// The second slot takes a second piece; the first keeps its own.
		Drag("WarHorn", "gearSlots 1");
		Assert.True(Caravan.gearHolder.IsMounted(Gear.FindByUID("gear-war-horn"), companion.character));
		Assert.True(Caravan.gearHolder.IsMounted(Gear.FindByUID("gear-leather-armor"), companion.character));
		// Dragging a mounted slot onto the unmount target frees the piece and drops the armor back
		// to 1.
		Drag("gearSlots 0", "gearUnmountTarget");
		Assert.False(Caravan.gearHolder.IsMounted(Gear.FindByUID("gear-leather-armor")));
		Assert.Contains("labelStatArmor \"1\"", UIHost.Print());
		// The shield asks for a perk the companion lacks.
		Drag("TowerShield", "gearSlots 1");
		Assert.False(Caravan.gearHolder.IsMounted(Gear.FindByUID("gear-tower-shield")));
		NoFaults();
	}

	[Fact]
	public void CargoScreenMountsEquipmentByDrag()
	{
		NewGame();
		Equipment strongbox = Equipment.FindByUID("equip-strongbox"), mapCase = Equipment.FindByUID("equip-map-case"), spears = Equipment.FindByUID("equip-spears");
		Assert.True(Caravan.equipmentHolder.Add(strongbox));
		Key(KeyCode.R);
		Assert.Contains("leftTitle \"Strongbox\"", UIHost.Print());
		Drag("leftIcon", "Equipments/Miscellaneous/Icon");
		Assert.True(Caravan.equipmentHolder.IsMounted(strongbox));
		Assert.Contains("leftTitle \"Strongbox (Equipped)\"", UIHost.Print());
		// The mounted strongbox provides two stash slots.
		Assert.Equal(2, Caravan.cargo.GetStashSlots());
		// A row of two: the right piece goes to the box it is dropped on; the left one is refused by a box of another category.
		Assert.True(Caravan.equipmentHolder.Add(mapCase) && Caravan.equipmentHolder.Add(spears));
		Player.Run(5);
		Assert.Contains("rightTitle \"Spears\"", UIHost.Print());
		Drag("rightIcon", "Equipments/Arms/Icon");
		Assert.Equal(spears, Caravan.equipmentHolder.GetMountEquipment(EquipmentCategory.Arms, 0));
		Drag("leftIcon", "Equipments/Arms/Icon");
		Assert.False(Caravan.equipmentHolder.IsMounted(mapCase));
		NoFaults();
	}

	[Fact]
	public void CargoStacksMoveByDragToASlotAndIntoTheStash()
	{
		NewGame();
		Assert.True(Caravan.equipmentHolder.Add(Equipment.FindByUID("equip-strongbox")));
		Assert.True(Caravan.equipmentHolder.TryMount(Equipment.FindByUID("equip-strongbox")));
		Key(KeyCode.R);
		Cargo cargo = Caravan.cargo;
		Goods grain = Goods.FindByUID("goods-grain");
		// Starting cargo has grain in column 2; the clone names count from 1, so #3 is that slot
		// and #1 is column 0.
		Assert.Equal(grain, cargo.GetSlot(2, 0).goods);
		// The grain goes onto the first slot, whose supply takes its place.
		Drag("Goods(Clone)#3", "Goods(Clone)#1");
		Assert.Equal(grain, cargo.GetSlot(0, 0).goods);
		Assert.True(cargo.GetSlot(2, 0).goods.IsSupply());
		Assert.True(cargo.GetSlot(4, 0).stash);
		// Column 4 is a stash slot from the strongbox; moving the grain there leaves column 0
		// empty.
		Drag("Goods(Clone)#1", "Goods(Clone)#5");
		Assert.Equal(grain, cargo.GetSlot(4, 0).goods);
		Assert.Equal(0, cargo.GetSlot(0, 0).qty);
		NoFaults();
	}

	[Fact]
	public void RoleTabSeatsACompanionByDragAndResets()
	{
		NewGame(true);
		GameCharacter companion = AddCompanion();
		Key(KeyCode.D);
		Assert.True(BaseUIEx.IsOpenRoleUI);
		// Select6 is the Supercargo, a role he can't take: the drop there is refused.
		Drag("companionCirclePrefab(Clone)", "Select6");
		Assert.Equal(RoleType.Unknown, Caravan.role.GetRole(companion.character));
		Drag("companionCirclePrefab(Clone)", "Select1");
		Assert.Equal(companion.character, Caravan.role.GetCharacter(RoleType.GuardCaptain));
		// The role count shows one seat taken after the drop.
		Assert.Contains("availRoles \"1/", UIHost.Print());
		Click("btnReset");
		Assert.Null(Caravan.role.GetCharacter(RoleType.GuardCaptain));
		NoFaults();
	}

	[Fact]
	public void RoleTabStatsButtonOpensTheCharacterSheet()
	{
		NewGame();
		AddCompanion();
		Key(KeyCode.D);
		Click("companionCirclePrefab(Clone)/statsButton");
		Assert.True(BaseUIEx.IsOpenCharUI);
		NoFaults();
	}

	[Fact]
	public void PerkScreenConfirmsProwess()
	{
		NewGame();
		GameCharacter leader = AddCompanion("char-leader");
		Key(KeyCode.C);
		Click("buttonLevel");
		Assert.True(BaseUIEx.IsOpenPerkUI);
		// Insight is set after the perk screen opens; confirming Prowess 2 leaves 8, so the step
		// costs 2.
		Caravan.SetProperty(Prop.Insight, 10);
		Player.Run(5);
		Click("perkUI/Holder/Back/Prowess/Button2");
		Click("perkUI/Holder/Back/ButtonConfirm");
		Assert.Equal(2, leader.GetProperty(Prop.Prowess, true));
		Assert.Equal(8, Caravan.GetProperty(Prop.Insight, true));
		Click("perkUI/Holder/Back/ButtonClose");
		Assert.False(BaseUIEx.IsOpenPerkUI);
		NoFaults();
	}

	[Fact]
	public void LeaderPanelSwitchesTabs()
	{
		NewGame();
		Key(KeyCode.V);
		Assert.True(Caravan.IsOpenLeaderUI());
		Click("ButtonPerks");
		Assert.Equal(LeaderTab.Perks, LeaderUI.activeTab);
		Click("ButtonFactions");
		Assert.Equal(LeaderTab.Factions, LeaderUI.activeTab);
		Key(KeyCode.V);
		Assert.False(Caravan.IsOpenLeaderUI());
		NoFaults();
	}

	[Fact]
	public void HudBoostsTheMarch()
	{
		NewGame();
		// If calendarUI is unset, the actual string is empty and the assert fails, so this also
		// requires the calendar to be shown.
		Assert.Contains("Day", Caravan.calendarUI ? UIHost.Print() : "");
		// The leader gets the Traverse perk, and the UI is invalidated before the boost button is
		// used.
		Assert.True(Game.game.leader.perks.AddBase(Perk.GetTraverse()));
		Caravan.InvalidateUI();
		Player.Run(5);
		int rf = Caravan.GetProperty(Prop.Resourcefulness, true), march = Caravan.GetProperty(Prop.MaxMarch);
		Click("ButtonMoveBoost");
		Assert.True(Caravan.HasStatus(Property.GetMoveBoost()));
		// The boost adds 2 to max march; the second click removes both the status and the bonus,
		// and leaves resourcefulness where it was.
		Assert.Equal(march + 2, Caravan.GetProperty(Prop.MaxMarch));
		Click("ButtonMoveBoost");
		Assert.False(Caravan.HasStatus(Property.GetMoveBoost()));
		Assert.Equal(march, Caravan.GetProperty(Prop.MaxMarch));
		Assert.Equal(rf, Caravan.GetProperty(Prop.Resourcefulness, true));
		NoFaults();
	}
}
