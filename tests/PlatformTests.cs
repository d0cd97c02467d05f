/*
 * These tests drive the running game through simulated key presses, typed text and clicks, then
 * check the printed UI tree, game objects and files on disk. Every input is followed by Player.Run
 * with a frame count, so the game handles it before the next step or assertion. Command opens the
 * dev console when needed, types a row and submits it, and leaves the console open. Most tests
 * therefore change the game through console commands and read the result back through game objects
 * or UIHost.Print. They cover the console, achievements, bug and crash reports, sound, notes and
 * the journal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Vagrus;
using Xunit;

public class PlatformTests
{
	// The console's open state is static: a console left open by an earlier run is closed first.
	static void NewGame()
	{
		GameRun.NewGame();
		// Up to three toggles are tried, with two frames after each, stopping as soon as
		// Console.open reads false; if the console is still open after three presses, the test
		// carries on anyway.
		for (int i = 0; i < 3 && Console.open; i++)
		{
			Player.PressKey(Game.game.hotKeys.DevConsole);
			Player.Run(2);
		}
	}

	static void OpenConsole()
	{
		// The toggle key is pressed when the console is closed, and also when Console.debug is set
		// even if it is open; an open console without debug is left as it is.
		if (!Console.open || Console.debug) Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
	}

	static void Command(string row)
	{
		OpenConsole();
		Player.TypeText(row);
		// The wait grows with the text, one frame per character plus three; for "nextday" (7
		// characters) that is 10 frames before Return is pressed.
		Player.Run(row.Length + 3);
		Player.PressKey(KeyCode.Return);
		Player.Run(5);
	}

	static void Type(string text)
	{
		Player.TypeText(text);
		// Uses the same frame budget as Command, length plus three, but presses no key afterwards.
		Player.Run(text.Length + 3);
	}

	[Fact]
	public void ConsoleRunsCommandsCompletesWithTabAndRecallsHistory()
	{
		NewGame();
		OpenConsole();
		Assert.True(Console.open);
		Type("getd");
		// Tab completes the prefix "getd" to "getday " with a trailing space, and the assertion
		// matches that exact field text.
		Player.PressKey(KeyCode.Tab);
		Player.Run(2);
		Assert.Contains("[TextField] \"getday \"", UIHost.Print());
		// Return runs the completed getday, so it enters the history before nextday.
		Player.PressKey(KeyCode.Return);
		Player.Run(3);
		Command("nextday");
		// The expected text is built from the calendar after the command, so the message must
		// report the date the calendar now holds, in y.m.d form.
		Assert.Contains("new date is " + Game.game.calendar.FormatDate("y.m.d"), UIHost.Print());
		// Up steps back through history, newest first: nextday, then getday without the
		// completion's trailing space; Down moves forward to nextday again.
		Player.PressKey(KeyCode.UpArrow);
		Player.Run(2);
		Assert.Contains("[TextField] \"nextday\"", UIHost.Print());
		Player.PressKey(KeyCode.UpArrow);
		Player.Run(2);
		Assert.Contains("[TextField] \"getday\"", UIHost.Print());
		Player.PressKey(KeyCode.DownArrow);
		Player.Run(2);
		Assert.Contains("[TextField] \"nextday\"", UIHost.Print());
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(2);
		Assert.False(Console.open);
	}

	[Fact]
	public void TypingInTheConsoleWorksNoGameKey()
	{
		NewGame();
		// A typed command must not act as game keys: nodeTracking must keep its value and no
		// JournalUI may appear.
		bool tracking = Game.nodeTracking;
		Command("getjournals");
		Assert.Equal(tracking, Game.nodeTracking);
		Assert.DoesNotContain("JournalUI", UIHost.Print());
		// Escape closes the console without opening the main menu, which the null mainMenuUI
		// confirms.
		Player.PressKey(KeyCode.Escape);
		Player.Run(3);
		Assert.False(Console.open);
		Assert.Null(Game.game.caravan.mainMenuUI);
		// With the console closed, the journal hotkey reaches the game again.
		Player.PressKey(HotKey.JournalUI);
		Player.Run(10);
		Assert.Contains("JournalUI", UIHost.Print());
	}

	[Fact]
	public void ConsoleCommandsChangeTheGame()
	{
		NewGame();
		Caravan caravan = Game.game.caravan;
		Goods salt = Goods.FindByUID("goods-salt");
		Faction merchants = Faction.FindByUID("faction-merchants");
		// Baselines are read first, so each assertion checks a change of +5 rather than an
		// absolute amount.
		int qty = caravan.cargo.CountGoodsQty(salt), reputation = merchants.GetReputation();
		// The command arguments are a UID and an amount separated by a comma.
		Command("goods goods-salt,5");
		Command("addreputation faction-merchants,5");
		Command("rumor rumor-salt-prices");
		Command("weather 2");
		Assert.Equal(qty + 5, caravan.cargo.CountGoodsQty(salt));
		Assert.Equal(reputation + 5, merchants.GetReputation());
		Assert.Contains(caravan.rumorHolder.GetRumors(), r => r.GetUID() == "rumor-salt-prices");
		Assert.Equal(WeatherType.Weather2, Game.game.map.weather);
	}

	[Fact]
	public void AnAchievementUnlockedWithoutAPlatformIsScheduledAndKeptInTheSave()
	{
		NewGame();
		Command("achievement Vanilla_GearCollection");
		// Without an initialized platform, the console reports it, while a direct Unlock still
		// returns true and only schedules the achievement.
		Assert.Contains("platforms not initialized", UIHost.Print());
		Achievement gear = Achievement.FindByName("Vanilla_GearCollection");
		Assert.True(Achievement.Unlock("Vanilla_GearCollection"));
		Assert.True(gear.IsScheduled());
		Assert.False(gear.IsUnlocked());
		Assert.True(Game.game.saveGame.Save("achievements"));
		// The achievement is cleared in memory before loading, so the scheduled flag seen
		// afterwards must come from the save.
		Achievement.Clear(gear, false);
		Assert.True(Game.game.saveGame.Load("achievements"));
		// Loading goes through the game's phases; RunUntil waits for Playing with a current node
		// before any state is read.
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && Game.game.caravan.curNode != null));
		Assert.True(Achievement.FindByName("Vanilla_GearCollection").IsScheduled());
	}

	[Fact]
	public void BugReportSubmitFailsWithoutNetworkAndIsHandled()
	{
		NewGame();
		Player.PressKey(HotKey.SendBugReport);
		Player.Run(5);
		Assert.Contains("Submit Report", UIHost.Print());
		// Hotkeys are off while the report dialog is open, and the end of the test checks that
		// Continue turns them back on.
		Assert.False(Game.hotKeysEnabled);
		// The three lists are side by side; a label clicks the last drawn button of that name.
		foreach (string pick in new[] { "Other", "Performance Issue", "Bug" })
		{
			UIHost.Click("Select One");
			Player.Run(2);
			// Click returns false when no button has that label, and the pick names the failing
			// list.
			Assert.True(UIHost.Click(pick), pick);
			Player.Run(2);
		}
		// Focus is set by the control name "description", so the typed text lands in that field.
		GUI.FocusControl("description");
		Type("The journal shows nothing");
		Assert.Contains("\"The journal shows nothing\"", UIHost.Print());
		UIHost.Click("Submit Report");
		// Up to 600 frames are allowed for the failure message before Continue is clicked.
		Assert.True(GameRun.RunUntil(() => UIHost.Print().Contains("Submission failed!"), 600));
		UIHost.Click("Continue");
		Player.Run(3);
		Assert.DoesNotContain("Submit Report", UIHost.Print());
		Assert.True(Game.hotKeysEnabled);
	}

	[Fact]
	public void ErrorsGoToTheCrashLogUnderTheDataFolder()
	{
		NewGame();
		// Crash reports are off here, so the crash command is expected only to write logs.
		Assert.False(Console.sendCrashReport);
		Command("crash");
		// The crash log sits under DataRoot, while the regular log file must also hold the error
		// and lie under GameRun.DataPath.
		string crashLog = GeneralSettings.DataRoot() + "Logs/crash.log";
		Assert.Contains("Test error", File.ReadAllText(crashLog));
		Assert.Contains("Test error", File.ReadAllText(Console.GetLogFile()));
		Assert.StartsWith(GameRun.DataPath, Console.GetLogFile());
	}

	[Fact]
	public void OptInFilesTurnOnCrashAndStatReports()
	{
		GameRun.ToMainMenu();
		Assert.False(Console.sendStatReport);
		// The files are empty; only their presence is what the restarted game is checked against.
		File.WriteAllText(GeneralSettings.DataRoot() + "sendcrash", "");
		File.WriteAllText(GeneralSettings.DataRoot() + "sendstat", "");
		string root = GameRun.DataPath;
		// The player is reset and pointed at the same data folder through the environment
		// variable, so the fresh start sees the files just written.
		Player.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", root);
		Player.LoadFirstScene(Scenes.First);
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Disclaimer));
		Assert.True(Console.sendCrashReport);
		Assert.True(Console.sendStatReport);
		// At least one archived debug log must exist under Logs/Archive after the restart.
		Assert.NotEmpty(Directory.GetFiles(GeneralSettings.DataRoot() + "Logs/Archive", "debug_*.log"));
		// The stat report goes after the disclaimer; with no network its post fails and is logged.
		Player.HoldKey(KeyCode.Space, true);
		// Space is held for up to 300 frames, until the phase leaves Disclaimer, and is released
		// before the log is polled.
		Assert.True(GameRun.RunUntil(() => Game.phase != GamePhase.Disclaimer, 300));
		Player.HoldKey(KeyCode.Space, false);
		Assert.True(GameRun.RunUntil(() => File.ReadAllText(Console.GetLogFile()).Contains("[POST] UnityInits not sent"), 600));
		// An error builds the crash report and posts it; with no network the post fails and is logged.
		Command("crash");
		Assert.True(GameRun.RunUntil(() => File.ReadAllText(Console.GetLogFile()).Contains("[POST] UnityCrash not sent"), 600));
		// Both flags are static and would otherwise stay on for later tests, so they are switched
		// off again.
		Console.sendCrashReport = Console.sendStatReport = false;
	}

	[Fact]
	public void VolumesAndMutesAreAppliedAndSaved()
	{
		NewGame();
		Command("mastervolume 50");
		// The percentage 50 becomes 0.5, compared to three decimal places.
		Assert.Equal(0.5f, Game.game.sound.GetMasterVolume(), 3);
		// A newly constructed Settings reports the same value, so the change reaches the stored
		// settings and not only the sound object.
		Assert.Equal(0.5f, new Settings().pubSettings.masterVolume, 3);
		AudioSource music = Game.game.sound.GetComponent<AudioSource>();
		Player.Run(30);
		Assert.True(music.volume > 0f);
		// The music command toggles the mute, so its state is recorded first and the test works
		// from either starting state.
		bool muted = Game.game.sound.IsMusicMuted();
		Command("music");
		Assert.NotEqual(muted, Game.game.sound.IsMusicMuted());
		Assert.Equal(!muted, new Settings().pubSettings.muteMusic);
		Player.Run(2);
		// The source must be silent two frames later only when the music has just gone from
		// unmuted to muted.
		if (!muted) Assert.Equal(0f, music.volume);
	}

	[Fact]
	public void AClickPlaysItsSoundEffect()
	{
		NewGame();
		Assert.True(UIHost.Click("CaravanBack/BtnToggle"));
		Player.Run(1);
		// One frame after the click, a playing source on the sound object must have the clip named
		// "Paper".
		Assert.Contains(Game.game.sound.GetComponents<AudioSource>(), a => a.isPlaying && a.clip.name == "Paper");
	}

	[Fact]
	public void RegionMusicPlaysOnGameTimeAndComesAgainAfterTheDelay()
	{
		NewGame();
		AudioSource music = Game.game.sound.GetComponent<AudioSource>();
		Assert.True(GameRun.RunUntil(() => music.isPlaying, 300));
		string region = Game.game.caravan.curNode.GetParentRegion().GetName();
		// The track is chosen by region: the clip name equals the name of the current node's
		// parent region.
		Assert.Equal(region, music.clip.name);
		float length = music.clip.length;
		// The frame limit counts 30 frames per second of clip plus 60; a 120-second clip gives
		// 3660 frames.
		Assert.True(GameRun.RunUntil(() => !music.isPlaying, (int)(length * 30) + 60));
		// The track then has up to 30 × 600 = 18000 frames to start again.
		Assert.True(GameRun.RunUntil(() => music.isPlaying, 30 * 600));
	}

	[Fact]
	public void NotesAreAddedEditedAndDeletedInTheJournal()
	{
		NewGame();
		Player.PressKey(HotKey.NotesUI);
		Player.Run(10);
		Assert.True(UIHost.Click("EntryButton"));
		Player.Run(3);
		UIHost.Click("TitleInput");
		Type("Salt");
		Assert.True(UIHost.Click("ButtonAccept"));
		Player.Run(3);
		// Notes are looked up under the node UID "self", and exactly one note must exist after the
		// first accept.
		List<Note> notes = NotesUI.GetNotesByNodeUID("self");
		Assert.Single(notes);
		Assert.Equal("Salt", notes[0].title);

		Assert.True(UIHost.Click("ButtonEditNote"));
		Player.Run(3);
		UIHost.Click("TitleInput");  // a click into the field selects its text, typing replaces it
		Type("Salt road");
		UIHost.Click("ButtonAccept");
		Player.Run(3);
		Assert.Equal("Salt road", NotesUI.GetNotesByNodeUID("self")[0].title);
		// Saved days after it was written, the note is loaded with the day it was written.
		int written = NotesUI.GetNotesByNodeUID("self")[0].daystamp;
		// Two days pass before saving, so the loaded daystamp can be told apart from the current
		// day.
		Command("nextday 2");
		Assert.True(Game.game.saveGame.Save("notes"));
		Assert.True(Game.game.saveGame.Load("notes"));
		Assert.True(GameRun.RunUntil(() => Game.phase == GamePhase.Playing && Game.game.caravan.curNode != null));
		Assert.Equal(written, NotesUI.GetNotesByNodeUID("self")[0].daystamp);
		// Command left the console open, and toggling it closed lets the notes key reach the game.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(3);
		Player.PressKey(HotKey.NotesUI);
		Player.Run(10);
		Assert.True(UIHost.Click("BookEntry(Clone)/Holder/Button"));
		Player.Run(3);

		Assert.True(UIHost.Click("ButtonDeleteNote"));
		Player.Run(3);
		// BtnCheck confirms the delete prompt; the note list must then be empty.
		Assert.True(UIHost.Click("BtnCheck"));
		Player.Run(3);
		Assert.Empty(NotesUI.GetNotesByNodeUID("self"));
	}

	[Fact]
	public void CodexAndJournalOpenFromTheirKeys()
	{
		NewGame();
		Player.PressKey(HotKey.CodexUI);
		Player.Run(10);
		Assert.Contains("CodexUI", UIHost.Print());
		Player.PressKey(HotKey.JournalUI);
		Player.Run(10);
		Assert.Contains("JournalUI", UIHost.Print());
		// Opening the journal replaces the codex, and a second press of the journal key closes it.
		Assert.DoesNotContain("CodexUI", UIHost.Print());
		Player.PressKey(HotKey.JournalUI);
		Player.Run(10);
		Assert.DoesNotContain("JournalUI", UIHost.Print());
	}

	[Fact]
	public void TaskAndPassengerCardsShowInTheJournal()
	{
		NewGame();
		Command("task trade-salt-run");
		Command("passenger passenger-pilgrims");
		// The console that Command left open is closed so the journal hotkey reaches the game.
		Player.PressKey(Game.game.hotKeys.DevConsole);
		Player.Run(2);
		Player.PressKey(HotKey.JournalUI);
		Player.Run(10);
		Assert.True(UIHost.Click("ButtonTask"));
		Player.Run(5);
		// Opens the Active tasks, unless an earlier journal of this run left them open (the book keeps them).
		if (!UIHost.Print().Contains("\"Salt Run\"")) Assert.True(UIHost.Click("ButtonPlus"));
		Player.Run(5);
		string screen = UIHost.Print();
		Assert.Contains("\"Salt Run\"", screen);
		// The passenger entry is matched only up to "to ", leaving the rest of the entry out of
		// the check.
		Assert.Contains("\"Pilgrims (2) to ", screen);
		Assert.True(UIHost.Click("BookEntry(Clone)/Holder/Button"));
		Player.Run(5);
		Assert.Contains("TaskCard(Clone)", UIHost.Print());
		Assert.Contains("\"Level Trade Task\"", UIHost.Print());
	}
}
