/*
 * Walks the new-game paths from the main menu: the mode choice and its quote to the campfire,
 * leader creation with its insight-spending perk step, the prologue's first journey up to its
 * first checkpoint, the start tutorial panel, and beast trading in a town. ToCampFire and
 * ToPerkStep chain the helpers so tests can begin partway through. SkipUntil presses Space through
 * quotes while polling a condition. Shown reads the text a label displays, so values can be
 * compared across screens.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NewGameTests
{
	static Game game => Game.game;

	static void Click(string what, int frames = 5)
	{
		Assert.True(UIHost.Click(what), "cannot click " + what);
		Player.Run(frames);
	}

	// The main menu, with the developer console closed (Console.open is static and outlives a run).
	static void ToMainMenu()
	{
		GameRun.ToMainMenu();
		// The console key toggles, so it is pressed only when the console is open.
		if (Console.open) Player.PressKey(game.hotKeys.DevConsole);
		Player.Run(3);
	}

	// A key skips the quote on the way until the condition holds. Not Escape: on the frame the
	// game starts it also opens the menu.
	static void SkipUntil(System.Func<bool> condition)
	{
		Assert.True(GameRun.RunUntil(() =>
		{
			bool quote = Game.phase == GamePhase.NewGameQuote || Game.phase == GamePhase.VanillaQuote;
			// Space is pressed every 20th frame and only in the two quote phases, so it never
			// reaches the screens that follow.
			if (quote && Time.frameCount % 20 == 0) Player.PressKey(KeyCode.Space);
			return condition();
		}), "not reached, phase " + Game.phase);
	}

	// From the main menu through the new-game menu and its quote to the campfire.
	static void ToCampFire(string mode)
	{
		ToMainMenu();
		Click("新 游 戏");
		Click(mode);
		SkipUntil(() => Game.phase == GamePhase.CampFire);
		// The text box fades in before it takes clicks.
		Player.Run(150);
	}

	// Spends the insight on the perk step: stats first, then the perk levels still open.
	static void SpendInsight()
	{
		// Each pass tries to confirm first; while confirm is refused, it spends on
		// resourcefulness, else authority, else an open perk level, for at most 20 passes.
		for (int i = 0; i < 20 && !UIHost.Click("ButtonConfirm"); i++)
		{
			// This is found before the plus clicks and used only when both of them fail; the
			// button is invoked directly.
			PerkButtonUI open = Object.FindObjectsOfType<PerkButtonUI>().FirstOrDefault(b => b.GetStatus() == PerkButtonStatus.ActiveEmpty);
			if (!UIHost.Click("ButtonResourcefulnessPlus") && !UIHost.Click("ButtonAuthorityPlus") && open != null)
				open.transform.Find("Holder/Button").GetComponent<Button>().onClick.Invoke();
			Player.Run(3);
		}
	}

	[Fact]
	public void CreatesALeaderAtTheCampfireAndSetsOut()
	{
		ToCampFire("Wasteland Mode");
		Assert.False(Game.IsEasyMode());
		Click("Create a new leader.");
		Click("Decide who you are.");
		Assert.True(game.caravan.IsOpenVagrusCreationUI());

		Click("Dwarf");
		// The four confirms after Dwarf and Laborer bring the perk step, whose screen shows
		// InsightValue.
		Click("ButtonConfirm");
		Click("Laborer");
		Click("ButtonConfirm");
		Click("ButtonConfirm");
		Click("ButtonConfirm");
		Assert.Contains("InsightValue", UIHost.Print());
		SpendInsight();
		Player.Run(3);
		// The shown values and the summed perk levels are kept for comparison with the leader
		// panel after setting out.
		string rf = Shown("ResourcefulnessValue"), insight = Shown("InsightValue");
		int levels = game.caravan.virtualVagrus.perkLevels.Sum(p => p.level);
		// Confirm is refused while the name is empty.
		Assert.False(UIHost.Click("ButtonConfirm"), "a leader without a name is confirmed");
		Click("TextInputName/Holder/InputField");
		Player.TypeText("Ulla Kessan");
		Player.Run(15);
		Click("ButtonConfirm");

		Assert.False(game.caravan.IsOpenVagrusCreationUI());
		Assert.Equal(RaceType.Dwarf, game.leader.GetRaceType());
		Assert.Equal(BackgroundType.Laborer, game.leader.GetBackgroundType());
		Assert.Equal("Ulla Kessan", game.leader.GetName());
		Assert.Contains("Set out.", UIHost.Print());
		Click("Set out.");
		SkipUntil(() => Game.phase == GamePhase.Playing && game.caravan.curNode != null);
		Assert.True(Game.IsVanilla());
		Assert.Equal("Ulla Kessan", game.leader.GetName());
		Assert.Equal(RaceType.Dwarf, game.leader.GetRaceType());

		// The leader panel shows what the perk step bought.
		Player.PressKey(HotKey.LeaderUI);
		Player.Run(5);
		Assert.Equal(rf, Shown("LeaderUI(Clone)/Holder/Back/Header/ResourcefulnessValue"));
		Assert.Equal(insight, Shown("LeaderUI(Clone)/Holder/Back/Header/InsightValue"));
		// The leader's levels summed over the perk pool must equal the levels bought on the
		// virtual leader at creation.
		Assert.Equal(levels, Perk.GetPool().Sum(p => game.leader.GetPerkLevel(p, false, true)));
	}

	/// <summary>
	/// Find returns null for a missing path, so reading text throws if there is no object or no
	/// TMP_Text.
	/// </summary>
	static string Shown(string path) => UIHost.Find(path).GetComponent<TMP_Text>().text;

	// The campfire script up to the leader's perk step, with the first race and background.
	static void ToPerkStep()
	{
		ToCampFire("Wasteland Mode");
		Click("Create a new leader.");
		Click("Decide who you are.");
		// Four confirms pass the race, the background and the two steps after them, as in the
		// creation test.
		for (int i = 0; i < 4; i++) Click("ButtonConfirm");
	}

	[Fact]
	public void NewGameMenuOffersBothModes()
	{
		ToCampFire("Dissonance Mode");
		Assert.True(Game.IsEasyMode());
		string screen = UIHost.Print();
		Assert.Contains("Tell of the first journey.", screen);
		Assert.Contains("Create a new leader.", screen);
		Assert.False(game.caravan.IsOpenUI(MenuType.MainMenu));
	}

	// Holds a key through the tutorial panel that waits for it, once it has faded in.
	static void HoldThroughTutorial()
	{
		// The panel is awaited for up to 300 frames; 40 frames pass for its fade, then Space is
		// held for 60 frames and released.
		Assert.True(GameRun.RunUntil(() => game.caravan.IsOpenTutorialUI(), 300), "no tutorial");
		Player.Run(40);
		Player.HoldKey(KeyCode.Space, true);
		Player.Run(60);
		Player.HoldKey(KeyCode.Space, false);
		Player.Run(5);
	}

	[Fact]
	public void TheFirstJourneyStartsThePrologue_AndSavesCheckpoint1AtTheScrapheap()
	{
		ToCampFire("Wasteland Mode");
		Click("Tell of the first journey.");
		Assert.Contains("Begin the tale.", UIHost.Print());
		Click("Begin the tale.");
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && game.caravan.curNode != null, 600), "no game, phase " + Game.phase);
		Assert.True(Game.IsPrologue());
		Assert.False(game.caravan.IsOpenCampFireUI());

		// The start and welcome panels, then the road to the scrapheap, where the caravan is let in.
		HoldThroughTutorial();
		HoldThroughTutorial();
		// The node click and the radial's left button send the caravan out; the wait is for the
		// scrapheap node's UID with its gate event open.
		Click("Node VOOR");
		Click("RadialUI(Clone)/buttonLeft");
		Assert.True(GameRun.RunUntil(() => game.caravan.curNode.GetUID() == "nod5n8z3KmLqu035000y" && game.IsActiveEvent(), 600), "not let in at the scrapheap");
		Player.Run(10);
		Click("/ Pay the toll.");
		Click("End");
		Assert.True(game.caravan.InSettlement());
		Player.PressKey(HotKey.LeaveSettlement);
		Player.Run(10);
		// Leaving the settlement has written the first checkpoint file into the data folder's
		// Vanilla save path.
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(GameRun.DataPath, "Data", "Vanilla", "SaveGame", SaveGame.GetCheckpointFile(1))));
	}

	[Fact]
	public void PerkStepHoldsUntilTheInsightIsSpent()
	{
		ToPerkStep();
		string insight = Shown("InsightValue"), rf = Shown("ResourcefulnessValue");
		// Confirm is refused while insight is unspent; a plus spends insight, revert restores both
		// shown values, and minus is refused at the starting value.
		Assert.False(UIHost.Click("ButtonConfirm"));
		Click("ButtonResourcefulnessPlus");
		Assert.True(int.Parse(Shown("InsightValue")) < int.Parse(insight));
		Assert.NotEqual(rf, Shown("ResourcefulnessValue"));
		Click("ButtonRevert");
		Assert.Equal(insight, Shown("InsightValue"));
		Assert.Equal(rf, Shown("ResourcefulnessValue"));
		Assert.False(UIHost.Click("ButtonResourcefulnessMinus"));
		Click("ButtonBack");
		// Back returns to the previous step, whose title contains Ambition.
		Assert.Contains("Ambition", Shown("RightBlock/Title"));
	}

	[Fact]
	public void VanillaStartTutorialMinimisesAndOpensAgain()
	{
		GameRun.ToMainMenu(true);
		// Opened with tutorials on, the console takes newgame directly, and the later console-key
		// press closes it, as the open check confirms.
		Player.PressKey(game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText("newgame");
		Player.Run(10);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && game.caravan.curNode != null), "no game, phase " + Game.phase);
		Player.PressKey(game.hotKeys.DevConsole);
		Player.Run(5);
		Assert.True(Game.IsVanillaTutorial());
		Assert.False(Console.open);
		Click("CaravanBack/DataHolder/BtnOpen", 30);
		Assert.True(game.caravan.IsOpenTutorialUI());
		Assert.Contains("The Wasteland forgives little", Shown("TutorialUI(Clone)/Holder/Description"));
		// Closing minimises the panel: the flag is set and the description leaves the tree until
		// the mini panel's open button brings it back.
		Click("TutorialUI(Clone)/Holder/ButtonClose");
		Assert.True(Tutorial.minimized);
		Assert.Null(UIHost.Find("TutorialUI(Clone)/Holder/Description"));
		Click("TutorialMini(Clone)/Holder/ButtonOpen");
		Assert.False(Tutorial.minimized);
		Assert.NotNull(UIHost.Find("TutorialUI(Clone)/Holder/Description"));

		// Shown once: the caravan screen built again brings no new panel.
		game.caravan.CloseTutorialUI();
		// Rebuilding after closing brings no panel, because the start tutorial already counts as
		// shown.
		game.WatchTutorial();
		Assert.False(game.caravan.IsOpenTutorialUI());
	}

	[Fact]
	public void TheMansioSellsANewCaravansBeastWithoutAChange()
	{
		Caravan caravan = GameRun.EnterTown();
		Assert.Equal(BeastType.Mammal, caravan.GetBeastType());
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		Click("BtnBeasts");
		int money = caravan.GetMoney(), beasts = caravan.GetProperty(Prop.Beast, true);
		// The caravan starts with mammals, so the change button is disabled, while selling one
		// beast lowers the count by one and raises money.
		Assert.Contains("Beasts/Change/ChangeButtonBox/Button [Button (disabled)]", UIHost.Print());
		Click("Beasts/Beasts/SellButtonBox/Button");
		Assert.Equal(beasts - 1, caravan.GetProperty(Prop.Beast, true));
		Assert.True(caravan.GetMoney() > money);
	}

	[Fact]
	public void TheMansioPaysForAMountSoldAndPricesAChangeOfKind()
	{
		Caravan caravan = GameRun.EnterTown();
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		Click("BtnBeasts");
		for (int i = 0; i < 4; i++) Click("Beasts/Mounts/BuyButtonBox/Button");
		Assert.Equal(4, caravan.GetProperty(Prop.Mount, true));
		int money = caravan.GetMoney();
		// With four mounts, the sell price label prints "3 9", which the money check below reads
		// as 39.
		Assert.Contains("Beasts/Mounts/SellButtonBox/Price \"3 9\"", UIHost.Print());
		Click("Beasts/Mounts/SellButtonBox/Button");
		Assert.Equal(3, caravan.GetProperty(Prop.Mount, true));
		Assert.Equal(money + 39, caravan.GetMoney());
		// A change to reptiles costs 113 (3 mounts at 52-39, 2 beasts at 84-47), shown as 11 lyrg 3 changer.
		Click("ButtonReptile");
		// Worked out: 3 × 13 = 39 plus 2 × 37 = 74 gives 113, printed in two parts as "11 3".
		Assert.Contains("Beasts/Change/ChangeButtonBox/Price \"11 3\"", UIHost.Print());
	}
}
