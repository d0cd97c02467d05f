/*
 * Checks the in-game and main menus by playing them: saving, loading and deleting through slots,
 * the options and key tabs, credits and extras, quitting, and the developer settings file. Tests
 * reach a starting point with GameRun.NewGame or GameRun.ToMainMenu and act through clicks, keys
 * and console rows. Reboot runs the program's start again in the same data folder, so saved files
 * and settings can be read back. State packs node, money, grain, day and leader name into one
 * string, so a game before saving and after loading compare with a single Equal.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static Game game => Game.game;
	/// <summary>
	/// This is null whenever no menu is open, which tests use to tell whether a click left the
	/// menu.
	/// </summary>
	static MainMenuUI Menu => game.caravan.mainMenuUI;
	/// <summary>
	/// Saves are read from the SaveGame folder under the data root, which GameRun creates fresh for
	/// each test.
	/// </summary>
	static string SaveDir => Path.Combine(GeneralSettings.DataRoot(), "SaveGame");

	static void Click(string what, int frames = 5)
	{
		// The path goes into the failure message, so a missing button names itself.
		Assert.True(UIHost.Click(what), "cannot click " + what);
		Player.Run(frames);
	}

	static void Command(string line)
	{
		Player.PressKey(game.hotKeys.DevConsole);
		Player.Run(3);
		Player.TypeText(line);
		Player.Run(line.Length + 2);
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		// The console is closed only if it is still open after the row, so rows that close it
		// themselves are handled too.
		if (!Console.open) return;
		Player.PressKey(game.hotKeys.DevConsole);
		Player.Run(3);
	}

	static void OpenGameMenu()
	{
		// This uses the first primary key bound to the menu action, so it still works after a
		// rebinding, and waits up to 60 frames for the menu object.
		Player.PressKey(Keybinding.GetKeyCode(KeyType.MainMenu, true)[0]);
		Assert.True(GameRun.RunUntil(() => Menu != null, 60), "no in-game menu");
		Player.Run(5);
	}

	// The next start of the program, in the same data folder.
	static void Reboot()
	{
		// Unlike GameRun.Start, this keeps DataPath, does not reset the console or keys, and
		// changes no option, so what the earlier run wrote is what the new run reads.
		Player.Reset();
		Player.LoadFirstScene(Scenes.First);
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Disclaimer), "no disclaimer");
		Player.HoldKey(KeyCode.Space, true);
		Assert.True(GameRun.RunUntil(() => Game.phase != GamePhase.Disclaimer, 300));
		Player.HoldKey(KeyCode.Space, false);
		Assert.True(GameRun.RunUntil(() =>
		{
			if (Time.frameCount % 20 == 0) Player.PressKey(KeyCode.Escape);
			return Game.phase == GamePhase.MainMenu;
		}), "no main menu");
		Player.Run(5);
	}

	// What a click on a button or toggle does (rows and slots repeat the same paths).
	static void Press(Component c, int frames = 5)
	{
		// Invoking onClick or flipping isOn skips finding a path, for rows and slots whose paths
		// repeat.
		if (c is Button b) b.onClick.Invoke();
		else if (c is Toggle t) t.isOn = !t.isOn;
		Player.Run(frames);
	}

	// The option row of the open menu that shows the title; the save slot that shows the file.
	static GameObject Row(string title) => Menu.canvas.GetComponentsInChildren<TMPro.TMP_Text>()
		.First(t => t.text == title && t.gameObject.activeInHierarchy).transform.parent.gameObject;

	/// <summary>
	/// With no part, this takes the first T anywhere under the row; with a part, it takes the named
	/// child's T, such as the CheckMarkButton of "Node Tracking". Row's First throws if no active
	/// text matches.
	/// </summary>
	static T In<T>(string title, string part = null) where T : Component => part == null ? Row(title).GetComponentInChildren<T>() : Row(title).transform.Find(part).GetComponent<T>();

	/// <summary>
	/// Slot texts read as the file name then " (", for example "late (Manual save)", so "early"
	/// does not match a file "early2"; the slot root is two parents above the text.
	/// </summary>
	static GameObject Slot(string file) => Menu.canvas.GetComponentsInChildren<TMPro.TMP_Text>()
		.First(t => t.name == "LeftText" && t.text.StartsWith(file + " (")).transform.parent.parent.gameObject;

	static Goods Grain => Goods.FindByUID("goods-grain");

	static string State() => string.Join(" | ", game.caravan.curNode.GetUID(), game.caravan.GetMoney(),
		game.caravan.cargo.CountGoodsQty(Grain), game.calendar.GetDayCount(), game.leader.GetName());

	// A game that has moved on from its start: another node, more money and grain, a later day.
	static string PlayOn()
	{
		// The start values are read first so each command's effect is checked as a difference: 250
		// more money, 7 more grain, 3 more days, and node-2 after the node row.
		int money = game.caravan.GetMoney(), day = game.calendar.GetDayCount();
		Command("node Node EMOGAL");
		Command("add money 250");
		// Grain is counted just before the goods row, after the money row has run.
		int grain = game.caravan.cargo.CountGoodsQty(Grain);
		Command("goods Grain,7");
		Command("nextday 3");
		Assert.Equal("node-2", game.caravan.curNode.GetUID());
		Assert.Equal(money + 250, game.caravan.GetMoney());
		Assert.Equal(grain + 7, game.caravan.cargo.CountGoodsQty(Grain));
		Assert.Equal(day + 3, game.calendar.GetDayCount());
		return State();
	}

	// The save menu's new slot, named by typing over the proposed name, saved with Enter.
	static void SaveFromMenu(string name)
	{
		OpenGameMenu();
		Click("保 存 游 戏");
		Player.TypeText(name);
		Player.Run(name.Length + 2);
		Player.PressKey(KeyCode.Return);
		Player.Run(5);
	}

	[Fact]
	public void SavedFromTheMenuAndContinuedAtTheNextStartIsTheSameGame()
	{
		GameRun.NewGame();
		string before = PlayOn();
		SaveFromMenu("camp");
		// A successful save closes the menu.
		Assert.Null(Menu);
		// The file name is the leader's name, a space, and the typed name; on failure the message
		// lists the folder's files.
		Assert.True(File.Exists(Path.Combine(SaveDir, game.leader.GetName() + " camp")), string.Join(",", Directory.GetFiles(SaveDir)));

		Reboot();
		// After the restart, this button loads the game saved above; the wait also needs loading
		// finished and the menu closed before comparing.
		Click("继 续 游 戏");
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && !game.saveGame.IsLoading() && Menu == null, 600), "not loaded");
		Assert.Equal(before, State());
	}

	[Fact]
	public void SavingUnderATakenNameOverwritesOnlyWhenConfirmed()
	{
		GameRun.NewGame();
		SaveFromMenu("camp");
		string file = game.leader.GetName() + " camp";
		int day = game.saveGame.LoadHeader(file).daystamp;
		string after = PlayOn();
		SaveFromMenu("camp");
		// The second save under the same name writes nothing yet: the header still carries the
		// first save's daystamp until the warning is confirmed.
		Assert.Equal(day, game.saveGame.LoadHeader(file).daystamp);
		Click(TextTemplate.GetText(TextTemplateType.MainMenu, "RenameWarningConfirm"));
		Assert.NotEqual(day, game.saveGame.LoadHeader(file).daystamp);
		Assert.True(game.saveGame.Load(file));
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && game.caravan.curNode != null, 600), "not loaded");
		Assert.Equal(after, State());
	}

	[Fact]
	public void TheLoadMenuListsTheSavesLoadsTheChosenOneAndDeletesOnConfirm()
	{
		GameRun.NewGame();
		Command("save early");
		string early = State();
		PlayOn();
		Command("save late");
		// A file changed on disk fails its checksum: it is neither listed nor loaded.
		byte[] data = File.ReadAllBytes(Path.Combine(SaveDir, "late"));
		// Flipping bits of the third-last byte in a copy leaves late itself intact while the copy,
		// broken, fails its check.
		data[data.Length - 3] ^= 0x55;
		File.WriteAllBytes(Path.Combine(SaveDir, "broken"), data);
		Assert.False(game.saveGame.Load("broken"));

		OpenGameMenu();
		Click("载 入 游 戏");
		string screen = UIHost.Print();
		Assert.Contains("early (Manual save)", screen);
		Assert.Contains("late (Manual save)", screen);
		Assert.DoesNotContain("broken", screen);

		// A slot's ButtonClose only asks to delete; the file goes once the confirm text is
		// clicked.
		Press(Slot("late").transform.Find("ButtonClose").GetComponent<Button>());
		Click(TextTemplate.GetText(TextTemplateType.MainMenu, "DeleteWarningConfirm"));
		Assert.False(File.Exists(Path.Combine(SaveDir, "late")));
		Assert.DoesNotContain("late (Manual save)", UIHost.Print());

		// The slot's main Button loads it, and the state must then equal the one taken right after
		// saving early.
		Press(Slot("early").transform.Find("Button").GetComponent<Button>());
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && !game.saveGame.IsLoading() && Menu == null, 600), "not loaded");
		Assert.Equal(early, State());
	}

	[Fact]
	public void TheDailyAutosaveLoadsButCannotBeDeletedOrOverwritten()
	{
		GameRun.NewGame();
		string day = State();
		// Ending the turn starts a new day and writes the daily autosave, so next is the state at
		// that save.
		game.caravan.EndTurn();
		Player.Run(5);
		string file = SaveGame.GetDailySaveFile();
		Assert.Equal("Vanilla Wasteland New Day", file);
		Assert.True(game.saveGame.LoadHeader(file).isAutoSave);
		string next = State();
		Assert.NotEqual(day, next);

		// One more day passes, so loading the autosave visibly returns to next.
		Command("nextday");
		OpenGameMenu();
		Click("保 存 游 戏");
		// On the save screen the autosave slot's button is off, so it cannot be overwritten; on
		// the load screen its delete button is off too.
		Assert.False(Slot(file).transform.Find("Button").GetComponent<Button>().interactable);
		Click("BtnBack");
		Click("载 入 游 戏");
		Assert.Contains(file + " (Autosave)", UIHost.Print());
		Assert.False(Slot(file).transform.Find("ButtonClose").GetComponent<Button>().interactable);
		Press(Slot(file).transform.Find("Button").GetComponent<Button>());
		Assert.True(GameRun.RunUntil(() => !game.saveGame.IsLoading() && Menu == null && Game.phase == GamePhase.Playing, 600), "not loaded");
		Assert.Equal(next, State());
	}

	[Fact]
	public void DuringAnEventTheSaveMenuRefusesToSave()
	{
		GameRun.NewGame();
		Command("event ev-road-traveller");
		Assert.True(game.IsActiveEvent());
		// Neither the direct Save call nor the menu writes a file while the event is active.
		Assert.False(game.saveGame.Save("during"));
		OpenGameMenu();
		Click("保 存 游 戏");
		Assert.Contains(TextTemplate.GetText(TextTemplateType.MainMenu, "SaveDisabled"), UIHost.Print());
		Assert.Empty(Directory.GetFiles(SaveDir));
	}

	[Fact]
	public void OptionsOfEveryTabApplyAndAreReadBackAtTheNextStart()
	{
		GameRun.ToMainMenu();
		Click("设 置");
		Press(In<Button>("Node Tracking", "CheckMarkButton"));
		// Setting value on a TMP_Dropdown fires its change handler, so the option applies as a
		// player's choice would.
		In<TMPro.TMP_Dropdown>("Event Image Camera").value = 0;
		Click("ButtonOptionsGraphics");
		Press(In<Button>("VSync", "CheckMarkButton"));
		In<TMPro.TMP_Dropdown>("Display Mode").value = 1;
		Assert.NotEqual(FullScreenMode.Windowed, Screen.fullScreenMode);
		Click("ButtonOptionsAudio");
		// The master volume's pin, dragged left past the bar's end onto the row's label.
		Assert.True(UIHost.Drag("HSlider(Clone)/Holder/SliderBar/SliderPin#1", "Master Volume"));
		Player.Run(5);
		// With the pin at the far left, master volume reads 0 and also counts as muted.
		Assert.Equal(0f, game.sound.GetMasterVolume());
		Assert.True(game.sound.IsMasterMuted());
		Press(In<Button>("Music Volume", "CheckMarkButton"));
		Click("ButtonOptionsCombat");
		Press(In<Button>("Hide Base Frames", "CheckMarkButton"));
		Press(In<Button>("Confirm Target", "CheckMarkButton"));
		Assert.False(Game.nodeTracking);
		Assert.False(Game.vsyncEnabled);
		Assert.True(game.sound.IsMusicMuted());

		// Everything after this line is read back from what the first run saved in the same
		// folder.
		Reboot();
		Assert.False(Game.nodeTracking);
		Assert.Equal(0, Game.eventillustrationCamera);
		Assert.False(Game.vsyncEnabled);
		Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
		Click("设 置");
		Click("ButtonOptionsGraphics");
		Assert.Equal(1, In<TMPro.TMP_Dropdown>("Display Mode").value);
		Assert.True(game.sound.IsMusicMuted());
		Assert.Equal(0f, game.sound.GetMasterVolume());
		Assert.True(game.sound.IsMasterMuted());
		Assert.True(game.settings.pubSettings.hideBaseFrames);
		Assert.True(game.settings.pubSettings.combatOneClick);
		Assert.Equal(36, game.GetFontSize());
	}

	[Fact]
	public void AKeyIsBoundInTheKeysTabKeptAtTheNextStartAndReset()
	{
		GameRun.ToMainMenu();
		Click("设 置");
		Click("ButtonOptionsKeybindings");
		// The primary bind toggle takes the next key pressed; F8 replaces the default F9, which
		// ResetKeybindings restores after the restart.
		Press(In<Toggle>("Load Game", "KeyBindButtonPrimary"));
		Player.PressKey(KeyCode.F8);
		Player.Run(10);
		Assert.Equal(KeyCode.F8, Keybinding.GetKeyCode(KeyType.LoadGame, true)[0]);

		Reboot();
		Assert.Equal(KeyCode.F8, Keybinding.GetKeyCode(KeyType.LoadGame, true)[0]);
		Click("设 置");
		Click("ButtonOptionsKeybindings");
		Click("ResetKeybindings");
		Assert.Equal(KeyCode.F9, Keybinding.GetKeyCode(KeyType.LoadGame, true)[0]);
	}

	[Fact]
	public void AKeyTakenByAnotherActionIsMovedOnlyWhenThePlayerAgrees()
	{
		GameRun.ToMainMenu();
		Click("设 置");
		Click("ButtonOptionsKeybindings");
		Press(In<Toggle>("Load Game", "KeyBindButtonPrimary"));
		Player.PressKey(KeyCode.E);
		Player.Run(10);
		// E is EnterSettlement's primary key. Answering No leaves both bindings as they were,
		// while Yes below moves E to LoadGame and leaves EnterSettlement unassigned.
		Click("No");
		Assert.Equal(KeyCode.F9, Keybinding.GetKeyCode(KeyType.LoadGame, true)[0]);
		Assert.Equal(KeyCode.E, Keybinding.GetKeyCode(KeyType.EnterSettlement, true)[0]);

		Press(In<Toggle>("Load Game", "KeyBindButtonPrimary"));
		Player.PressKey(KeyCode.E);
		Player.Run(10);
		Click("Yes");
		Assert.Equal(KeyCode.E, Keybinding.GetKeyCode(KeyType.LoadGame, true)[0]);
		Assert.True(Keybinding.IsUnassigned(KeyType.EnterSettlement));
	}

	[Fact]
	public void CreditsAndExtrasShowTheirContentAndTheLinksOpen()
	{
		GameRun.ToMainMenu();
		Click("制 作 人 员");
		Assert.Contains("The comitatus", UIHost.Print());
		Click("BtnBack");
		Click("其 他");
		string opened = null;
		// The link click is detected by a logged line starting with Application.OpenURL; finally
		// removes the handler even if the click fails.
		Application.LogCallback log = (text, trace, type) => { if (text.StartsWith("Application.OpenURL")) opened = text; };
		Application.logMessageReceived += log;
		try { Click("OfficialSite/VagrusButton"); }
		finally { Application.logMessageReceived -= log; }
		Assert.EndsWith(Game.vagrusURL, opened);
		// The intro box closes the menu to play the intro, and Escape every 20 frames skips it
		// back to the main menu.
		Click("IntroBox");
		Assert.Null(Menu);
		Assert.True(GameRun.RunUntil(() =>
		{
			if (Time.frameCount % 20 == 0) Player.PressKey(KeyCode.Escape);
			return Game.phase == GamePhase.MainMenu && Menu != null;
		}), "no main menu after the intro");
	}

	[Fact]
	public void TheGameMenuResumesExitsToTheMainMenuAndQuits()
	{
		GameRun.NewGame();
		OpenGameMenu();
		Click("返 回 游 戏");
		Assert.Null(Menu);
		Assert.Equal(GamePhase.Playing, Game.phase);
		OpenGameMenu();
		// Exiting keeps a menu open but removes the caravan's mini UI; the quit button's effect is
		// read from Player.Quit.
		Click("退 至 主 菜 单");
		Assert.NotNull(Menu);
		Assert.Null(game.caravan.miniCaravanUI);
		Click("退 出 游 戏");
		Assert.True(Player.Quit);
	}

	[Fact]
	public void DeveloperSettingsAreKeptOnlyWithTheConfirmFile()
	{
		GameRun.ToMainMenu();
		Command("dayevents");
		// Without the confirm file, the dayevents flag is set but no settings file is written, so
		// the restart clears it.
		Assert.True(game.caravan.dayeventsDisabled);
		Assert.False(File.Exists(GeneralSettings.DataRoot() + "settings"));
		Reboot();
		Assert.False(game.caravan.dayeventsDisabled);

		// With the empty confirm file present, the same row writes the settings file and the flag
		// survives a restart.
		File.WriteAllText(GeneralSettings.DataRoot() + "surgav", "");
		Command("dayevents");
		Assert.True(File.Exists(GeneralSettings.DataRoot() + "settings"));
		Reboot();
		Assert.True(game.caravan.dayeventsDisabled);
	}
}
