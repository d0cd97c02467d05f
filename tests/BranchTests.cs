/*
 * Drives a new game, or a town visit, through developer console rows and simulated clicks to check
 * how crew combat ends and how the faction screen handles debt and rewards. The combat endings
 * covered are fleeing with an offer, the heal options, and enslaving a retreating enemy. Command
 * opens the console, types a row, submits it and closes the console, running frames between steps
 * so each input is taken. ExecuteUntil keeps pressing the fight's execute button while it polls a
 * condition. Each test then checks game state and the text tree from UIHost.Print.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BranchTests
{
	// Types a row into the developer console and closes it again.
	static void Command(string row)
	{
		// The same hotkey opens the console here and closes it again after the row is submitted.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText(row);
		// The wait grows with the row: "crewcombat Bandits" has 18 characters, so 20 frames run
		// before Return is pressed.
		Player.Run(row.Length + 2);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
	}

	// Clicks the execute button until the combat reaches the condition.
	static bool ExecuteUntil(System.Func<bool> condition) => GameRun.RunUntil(() =>
	{
		// The condition is checked every frame, but the button is clicked only every 30th frame,
		// leaving the combat time to advance between presses; the 3000-frame cap allows about 100
		// clicks.
		if (Time.frameCount % 30 == 0) UIHost.Click("Holder/Fight/ButtonExecute");
		return condition();
	}, 3000);

	/// <summary>
	/// Returns the displayed text of the Chance3 label, so callers compare strings rather than
	/// numbers.
	/// </summary>
	static string HealChance() => UIHost.Find("Holder/Fight/ChanceMeter/Holder/Chance3").GetComponent<TMPro.TMP_Text>().text;

	[Fact]
	public void CrewCombatFleeHandsOverTheOfferedCargo()
	{
		GameRun.NewGame();
		CrewCombat cc = Game.game.crewCombat;
		Goods supply = Goods.FindByUID("goods-supply");
		// Counted before the combat so the cost of the offer can be measured afterwards.
		int supplies = Game.game.caravan.cargo.CountGoodsQty(supply);
		Command("crewcombat Bandits");
		Player.Run(30);
		Assert.True(UIHost.Click("Holder/Open/Choices/Flee/Button"));
		Player.Run(10);
		Assert.True(cc.IsFlee());
		Assert.Contains("Fight/ButtonExecute [Button] \"Offer\"", UIHost.Print());
		// One click on plus offers a single supply, shown as "1 / total" on the row.
		Assert.True(UIHost.Click("Holder/Fight/Offers/Content/OfferRow(Clone)/ButtonPlus"));
		Player.Run(5);
		Assert.Contains("OfferRow(Clone)/Value \"1 / " + supplies + "\"", UIHost.Print());
		// A flee offer leads the combat into its heal phase, where the abort reason is recorded.
		Assert.True(ExecuteUntil(() => cc.IsHeal()), "no heal after the flee, status " + cc.GetStatus());
		Assert.Equal(AbortReason.Flee, cc.GetAbortReason(out CrewSide side));
		Assert.Equal(CrewSide.Player, side);
		// Exactly the one offered supply has left the cargo.
		Assert.Equal(supplies - 1, Game.game.caravan.cargo.CountGoodsQty(supply));
		// The heal phase is not the end; the combat is driven on until it stops running.
		Assert.True(ExecuteUntil(() => !cc.IsRunning()), "combat not over");
	}

	[Fact]
	public void CrewCombatHealOptionsCostAndRaiseTheChance()
	{
		GameRun.NewGame();
		Caravan caravan = Game.game.caravan;
		CrewCombat cc = Game.game.crewCombat;
		Command("crewcombat Bandits");
		Player.Run(30);
		Assert.True(UIHost.Click("Holder/Open/Choices/Flee/Button"));
		Player.Run(10);
		Assert.True(ExecuteUntil(() => cc.IsHeal()), "no heal, status " + cc.GetStatus());
		Player.Run(10);
		// Captured before the resourcefulness heal so the change can be seen; only a difference is
		// checked, not its direction.
		string chance = HealChance();
		int rf = caravan.GetProperty(Prop.Resourcefulness);
		Assert.True(UIHost.Click("Holder/Fight/Heal/ButtonHealRF"));
		Player.Run(5);
		Assert.NotEqual(chance, HealChance());
		Assert.True(UIHost.Click("Holder/Fight/ButtonExecute"));
		Player.Run(10);
		Assert.True(cc.IsEnd());
		// Executing after the heal choice ends the combat and charges the tweak's resourcefulness
		// cost once.
		Assert.Equal(rf - CrewCombatTweak.HealResourcefulnessCost, caravan.GetProperty(Prop.Resourcefulness));
	}

	[Fact]
	public void CrewCombatDealEnslavesTheRetreatingEnemy()
	{
		GameRun.NewGame();
		Caravan caravan = Game.game.caravan;
		CrewCombat cc = Game.game.crewCombat;
		Game.TestRandomize(1);
		// A caravan strong enough to drive the bandits off, with the riders and vigor to catch some.
		Command("add Fighter 2");
		Command("add Outrider 10");
		Command("set Vigor 10");
		Command("crewcombat Bandits");
		Player.Run(30);
		Assert.True(UIHost.Click("Holder/Open/Choices/Fight/Button"));
		Player.Run(10);
		// Picks the first listed goal.
		Assert.True(UIHost.Click("Holder/Open/Goals/GoalEntry(Clone)/Holder/Button"));
		Player.Run(30);
		Assert.True(ExecuteUntil(() => cc.IsHeal()), "no heal, status " + cc.GetStatus());
		// Unlike the flee test, here it is the enemy side that aborts, by retreating.
		Assert.Equal(AbortReason.Retreat, cc.GetAbortReason(out CrewSide side));
		Assert.Equal(CrewSide.Enemy, side);
		Player.Run(10);
		int slaves = caravan.GetProperty(Prop.Slave), obedience = caravan.GetProperty(Prop.Obedience);
		Assert.True(UIHost.Click("Holder/Fight/Deal/Types/Enslave"));
		Player.Run(5);
		// The deal text previews the change; the asserts below check the slave gain exactly but
		// only that obedience fell.
		Assert.Contains("Deal/Text \"+1 Slave / -1 Obedience /\"", UIHost.Print());
		Assert.True(UIHost.Click("Holder/Fight/ButtonExecute"));
		Player.Run(10);
		Assert.Equal(slaves + 1, caravan.GetProperty(Prop.Slave));
		Assert.True(caravan.GetProperty(Prop.Obedience) < obedience);
	}

	[Fact]
	public void FactionDebtIsPaidFromTheTaskList()
	{
		Caravan caravan = GameRun.EnterTown(4);
		Faction faction = Faction.FindByName("Merchants");
		Command("adddebt Merchants,100");
		Player.PressKey(HotKey.FactionUI);
		Player.Run(5);
		Assert.Contains("Pay Debt - Merchants' Guild", UIHost.Print());
		// While the debt is open the Take button is disabled; it is checked enabled again after
		// payment.
		Assert.Contains("TaskRow(Clone)/Holder/Button [Button (disabled)] \"Take\"", UIHost.Print());
		int money = caravan.GetMoney();
		Assert.True(UIHost.Click("Pay"));
		Player.Run(5);
		Assert.Equal(0, faction.GetDebt());
		Assert.Equal(money - 100, caravan.GetMoney());
		// The debt task row has gone from the list once the debt is zero.
		Assert.DoesNotContain("Description \"Pay Debt", UIHost.Print());
		Assert.Contains("TaskRow(Clone)/Holder/Button [Button] \"Take\"", UIHost.Print());
	}

	[Fact]
	public void FactionRewardIsClaimedOnce()
	{
		Caravan caravan = GameRun.EnterTown(4);
		Goods salt = Goods.FindByUID("goods-salt");
		Command("addreputation Merchants,50");
		Player.PressKey(HotKey.FactionUI);
		Player.Run(5);
		Assert.True(UIHost.Click("Category/BtnRewards"));
		Player.Run(5);
		// With 50 reputation added, exactly one tier reward is claimable.
		Assert.Contains("RewardDescription \"1 faction reward available\"", UIHost.Print());
		int count = caravan.cargo.CountGoodsQty(salt);
		Assert.True(UIHost.Click("TierRow(Clone)/Holder/BtnClaim"));
		Player.Run(5);
		// Claiming that tier adds 10 salt to the cargo.
		Assert.Equal(count + 10, caravan.cargo.CountGoodsQty(salt));
		string screen = UIHost.Print();
		Assert.Contains("Holder/Claimed \"Claimed\"", screen);
		Assert.Contains("RewardDescription \"0 faction rewards available\"", screen);
		// The claim is recorded once in the faction's claimedRewards.
		Assert.Single(Faction.FindByName("Merchants").claimedRewards);
	}
}
