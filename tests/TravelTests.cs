/*
 * These tests move the caravan by clicking map nodes and radial buttons, then check its planned
 * path, move and march points, the calendar, scouting, events and panels. The helpers wrap each
 * click in an assertion with a message and run a few frames after it. Arrive waits up to 900
 * frames until the caravan stops, then checks the node it stopped at. Caravan is re-read from
 * Game.game on every access, so it follows a new game started in the middle of a test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The map and travel: clicking nodes, the radial menu's actions, the day's end, scouting,
/// exploring, the chart and price history, the hotkeys and the game log.
/// </summary>
public class TravelTests
{
	static Caravan Caravan => Game.game.caravan;

	// A node on the map is clicked as a player clicks it: the mouse goes there and presses.
	static void ClickNode(string name)
	{
		Assert.True(UIHost.Click(name), "no node " + name);
		Player.Run(3);
	}

	static void ClickRadial(string button)
	{
		Assert.True(UIHost.Click("RadialUI(Clone)/" + button), "no radial button " + button);
		Player.Run(3);
	}

	static void Arrive(string name)
	{
		Assert.True(GameRun.RunUntil(() => !Caravan.IsMoving(), 900), "still moving");
		Assert.Equal(name, Caravan.curNode.name);
	}

	[Fact]
	public void ClickingANodePlansTheRouteAndMoveTravelsIt()
	{
		GameRun.NewGame();
		ClickNode("Node VASADO");
		// The planned path includes the starting node as its first element.
		Assert.Equal(new[] { "NodeSTARTING", "Node VASADO" }, Caravan.movePath.Select(n => n.name));
		Assert.True(Node.IsMenuOpen());
		Assert.Contains("moveText \"6\"", UIHost.Print());

		ClickRadial("buttonLeft");
		Assert.True(Caravan.moving);
		Arrive("Node VASADO");
		Assert.Equal(2, Caravan.GetMove());
		Assert.Equal(6, Caravan.GetMarch());
	}

	[Fact]
	public void AFarNodeIsReachedByMarch_AndANodeOnThePathCutsItBack()
	{
		GameRun.NewGame();
		ClickNode("Node EMOGAL");
		// The path to EMOGAL has three nodes; clicking VASADO, which lies on it, replaces the plan
		// with the two-node path.
		Assert.Equal(3, Caravan.movePath.Count);
		Assert.Contains("moveText \"14\"", UIHost.Print());

		ClickNode("Node VASADO");
		Assert.Equal(new[] { "NodeSTARTING", "Node VASADO" }, Caravan.movePath.Select(n => n.name));

		ClickNode("Node EMOGAL");
		ClickRadial("buttonLeft");
		Arrive("Node EMOGAL");
		Assert.Equal(0, Caravan.GetMove());
		Assert.Equal(0, Caravan.GetMarch());
		// Travelling the long route uses up both move and march, and marks the node passed on the
		// way as visited.
		Assert.True(Node.FindByName("Node VASADO").IsVisited());
	}

	[Fact]
	public void WheelZoomsTheMapWithinItsLimits()
	{
		GameRun.NewGame();
		MainCamera camera = Game.game.map.mainCamera;
		Assert.Equal(camera.minZoom, camera.GetZoom());
		// The mouse is placed at the screen centre, so the wheel acts on the map.
		Player.SetMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
		Player.ScrollMouse(1f);
		Player.Run(30);
		Assert.Equal(camera.minZoom, camera.GetZoom());
		Player.ScrollMouse(-1f);
		Player.Run(30);
		// Zoom starts at minZoom; scrolling up cannot push it below that, while scrolling down
		// raises it by exactly one zoomStep.
		Assert.Equal(camera.minZoom + camera.zoomStep, camera.GetZoom());
	}

	[Fact]
	public void QuickCampFromTheRadialEndsTheDay()
	{
		GameRun.NewGame();
		int day = Game.game.calendar.GetDayStamp();
		ClickNode("Node VASADO");
		ClickRadial("buttonLeft");
		Arrive("Node VASADO");
		Player.Run(10);

		ClickNode("Node VASADO");
		// On the node it stands on, buttonLeftBot camps; up to 600 frames are allowed for the day
		// stamp to reach day + 1.
		ClickRadial("buttonLeftBot");
		Assert.True(GameRun.RunUntil(() => Game.game.calendar.GetDayStamp() == day + 1, 600), "no new day");
		Player.Run(60);
		Assert.Equal(Caravan.GetMaxMove(), Caravan.GetMove());
		// Sixty frames after the new day, move is back at its maximum and a file with "New Day" in
		// its path exists under DataPath.
		Assert.NotEmpty(Directory.GetFiles(GameRun.DataPath, "*New Day*", SearchOption.AllDirectories));
	}

	[Fact]
	public void ScoutsAreSentFromTheScoutKey_AndTheScoutedEventHappensOnArriving()
	{
		GameRun.NewGame();
		// TestRandomize(1) is called before scouting, and the assertions below expect a success.
		Game.TestRandomize(1);
		Player.PressKey(KeyCode.S);
		Player.Run(5);
		Assert.True(Caravan.IsOpenUI(MenuType.Scout));
		Assert.True(UIHost.Click("ButtonPlus"));
		Player.Run(3);
		Assert.True(UIHost.Click("Send Scouts"));
		Player.Run(3);

		// Single requires exactly one scout node with any outcome flag set, and throws otherwise.
		ScoutNode sent = Game.game.scouting.GetScoutNodes().Single(s => s.success || s.fail || s.critSuccess || s.critFail);
		Assert.Equal("Node VASADO", sent.node.name);
		Assert.True(sent.success);
		Assert.Contains("\"Move On\"", UIHost.Print());
		Assert.True(UIHost.Click("Move On"));
		Player.Run(3);

		ClickNode("Node VASADO");
		ClickRadial("buttonLeft");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 900), "no event");
		Player.Run(10);
		Assert.Equal("Node VASADO", Caravan.curNode.name);
		// The first step's description must appear on arrival, tying the event shown there to the
		// one scouting found.
		Assert.Contains(sent.gameEvent.steps[0].description, UIHost.Print());
		Assert.True(UIHost.Click("Leave the cairn be."));
		Player.Run(5);
		Assert.True(UIHost.Click("End"));
		Player.Run(5);

		// At the new node the scouts are sent afresh to its neighbours.
		Player.PressKey(KeyCode.S);
		Player.Run(5);
		string screen = UIHost.Print();
		Assert.Contains("\"Send Scouts\"", screen);
		Assert.Contains("Node EMOGAL", screen);
	}

	/// <summary>
	/// The helper requires exploring to be allowed at the current node, then waits up to 100 frames
	/// for the cairn event; it runs twice, so the second new game must allow exploring again.
	/// </summary>
	static void Explore()
	{
		Assert.True(Caravan.CanExplore(Caravan.curNode, false));
		ClickNode("NodeSTARTING");
		ClickRadial("buttonRight");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 100), "no event");
		Assert.Contains("cairn of old stones", UIHost.Print());
	}

	[Fact]
	public void ExploringStartsTheExploreEventOnceAGame()
	{
		GameRun.NewGame();
		Explore();
		// Exploring takes ExploreMovementPoints from a full move, and afterwards neither an
		// explore event nor another explore is available.
		Assert.Equal(Caravan.GetMaxMove() - CaravanTweak.ExploreMovementPoints, Caravan.GetMove());
		Assert.Null(Caravan.PullExploreEvent());
		Assert.False(Caravan.CanExplore(Caravan.curNode, false));
		Assert.True(UIHost.Click("Leave the cairn be."));
		Player.Run(5);
		Assert.True(UIHost.Click("End"));
		Player.Run(5);

		// A second new game, from the console, offers it again, and starts with no event variable
		// and no log row of the first.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		foreach (string row in new[] { "variable helped_traveller 1", "addgamelog Journal Old rumor" })
		{
			Player.TypeText(row);
			// Each row gets 40 frames of typing before Return; the variable and log row are set so
			// the next new game can be shown to clear them.
			Player.Run(40);
			Player.PressKey(KeyCode.Return);
			Player.Run(3);
		}
		Assert.NotNull(GameEvent.GetGlobalVariable("helped_traveller"));
		Assert.Contains(GameLogUI.GetRows(), r => r.text.Contains("Old rumor"));
		Player.TypeText("newgame");
		Player.Run(10);
		Player.PressKey(KeyCode.Return);
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && Caravan.curNode != null), "no game, phase " + Game.phase);
		// The console is toggled before exploring, so the node click reaches the map.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(5);
		Explore();
		// globalVars must be empty as a whole, not merely without helped_traveller.
		Assert.Empty(GameEvent.globalVars);
		Assert.DoesNotContain(GameLogUI.GetRows(), r => r.text.Contains("Old rumor"));
	}

	[Fact]
	public void ChartAndPriceHistoryOpenFromTheMapButtons()
	{
		GameRun.NewGame();
		Assert.True(UIHost.Click("Map/MapChart(Clone)/Button"));
		Player.Run(5);
		Assert.True(Caravan.IsOpenUI(MenuType.Chart));
		Assert.Contains("POIHolder/Node OBUTOR/Holder/TextHolder/Text \"Node OBUTOR\"", UIHost.Print());
		// Escape closes the chart that the map button opened.
		Player.PressKey(KeyCode.Escape);
		Player.Run(5);
		Assert.False(Caravan.IsOpenUI(MenuType.Chart));

		Assert.True(UIHost.Click("Map/PriceHistory(Clone)/Button"));
		Player.Run(5);
		string screen = UIHost.Print();
		Assert.Contains("PriceHistoryBox(Clone)", screen);
		Assert.Contains("PriceHistoryRow(Clone)/Holder/Name \"Grain\"", screen);
	}

	[Fact]
	public void HotkeysOpenThePanelsAndHelpShowsTheKeys()
	{
		GameRun.NewGame();
		Player.PressKey(KeyCode.A);
		Player.Run(5);
		Assert.True(Caravan.IsOpenUI(MenuType.Chart));
		Player.PressKey(KeyCode.A);
		Player.Run(5);
		Assert.False(Caravan.IsOpenUI(MenuType.Chart));
		// The log starts minimized, which the Q and arrow checks below build on.
		Assert.False(GameLogUI.IsMaximized());
		// A row for the log, from the console; the log shows it under its day's date.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText("addgamelog Journal New rumor");
		Player.Run(40);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		// The console is closed before Q, so Q reaches the game instead of being typed.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.PressKey(KeyCode.Q);
		Player.Run(5);
		Assert.True(GameLogUI.IsMaximized());
		string log = UIHost.Print();
		Assert.Contains("LogTextHolder/logText \"New rumor\"", log);
		Assert.Contains("DateHeaderHolder/dateText", log);
		// The panel's arrow closes and opens it, as Q does.
		Assert.True(UIHost.Click("GameLog(Clone)/openArrowButton"));
		Player.Run(5);
		Assert.False(GameLogUI.IsMaximized());
		Assert.True(UIHost.Click("GameLog(Clone)/openArrowButton"));
		Player.Run(5);
		Assert.True(GameLogUI.IsMaximized());
		Player.PressKey(KeyCode.Q);
		Player.Run(5);
		Assert.False(GameLogUI.IsMaximized());

		Player.PressKey(KeyCode.F11);
		Player.Run(10);
		Assert.True(Caravan.IsOpenUI(MenuType.MainMenu));
		string screen = UIHost.Print();
		Assert.Contains("KeybindBox(Clone)/Title \"Price History\"", screen);
		// F11 opens the main menu on the key bindings, where Price History shows P as its primary
		// key.
		Assert.Contains("KeybindBox(Clone)/KeyBindButtonPrimary [Toggle off] \"P\"", screen);
	}

	[Fact]
	public void AGuardCampOffersAMercenaryContract()
	{
		GameRun.EnterTown(1, "node-4");
		Player.PressKey(HotKey.FactionUI);
		Player.Run(5);
		Assert.Contains("TaskRow(Clone)/Holder/Description \"Bandit Hunt /", UIHost.Print());
		Assert.True(UIHost.Click("Take"));
		Player.Run(5);
		TaskInstance task = Caravan.taskHolder.GetActiveTasks()[0];
		// Fighters are hired for it at the mansio before the caravan leaves.
		Player.PressKey(HotKey.MansioUI);
		Player.Run(5);
		// Two fighters are hired, and Escape closes the mansio before the caravan leaves.
		for (int i = 0; i < 2; i++) Assert.True(UIHost.Click("Crew/Fighter/HireButtonBox/Button"));
		Player.PressKey(KeyCode.Escape);
		Player.PressKey(HotKey.LeaveSettlement);
		Player.Run(5);

		// Its target is reached from the fort beside it; there its task event is fought and won.
		Assert.True(Caravan.TeleportToNode(Node.FindByUID("node-3")));
		ClickNode("Central-Ajahuf Wastes");
		ClickRadial("buttonLeft");
		Assert.True(GameRun.RunUntil(() => Game.game.IsActiveEvent(), 900), "no task event");
		Assert.True(UIHost.Click("Fight them off."));
		Player.Run(30);
		// The bandits are as strong as the contract said, not as the fight's template.
		Assert.True(Caravan.GetProperty(Prop.CombatStrengthEnemy) + Caravan.GetProperty(Prop.DefenseEnemy) >= task.csDefRange.iMin * 0.92f);
		Assert.True(UIHost.Click("Holder/Open/Choices/Fight/Button"));
		Player.Run(10);
		Assert.True(UIHost.Click("Holder/Open/Goals/GoalEntry(Clone)/Holder/Button"));
		Assert.True(GameRun.RunUntil(() =>
		{
			// The execute button is clicked every 30th frame until combat has stopped and its UI
			// is gone, within 3000 frames.
			if (Time.frameCount % 30 == 0) UIHost.Click("Holder/Fight/ButtonExecute");
			return !Game.game.crewCombat.IsRunning() && !UIHost.Print().Contains("CrewCombatUI(Clone)");
		}, 3000), "crew combat not over");
		Player.Run(10);
		Assert.Contains("The contract is done", UIHost.Print());
		Assert.True(task.IsReady());
		Assert.True(UIHost.Click("End"));
		Player.Run(5);

		// Back at the camp, the Active row turns it in: the pay and the reputation it showed.
		Assert.True(Caravan.TeleportToNode(Node.FindByUID("node-4")));
		Player.PressKey(HotKey.EnterSettlement);
		Player.Run(5);
		Player.PressKey(HotKey.FactionUI);
		Player.Run(5);
		Assert.True(UIHost.Click("factionUI/Holder/Back/Category/BtnActive"));
		Player.Run(5);
		int money = Caravan.GetMoney(), reputation = task.faction.GetReputation();
		int pay = task.GetActualPayment(), gain = task.GetExpectedFactionReputation();
		// Pay and reputation are read from the task before Turn In and must both be positive, so
		// the exact-change checks below cannot pass with zero.
		Assert.True(pay > 0 && gain > 0);
		Assert.True(UIHost.Click("Turn In"));
		Player.Run(5);
		Assert.True(task.IsSuccess());
		Assert.Equal(money + pay, Caravan.GetMoney());
		Assert.Equal(reputation + gain, task.faction.GetReputation());
	}
}
