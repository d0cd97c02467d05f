/*
 * Draws the console as a box over the top half of the screen, showing either the read-only debug
 * rows or the console rows with an input field below them. Keys pressed in that field either run
 * the row through RunRow and TestCommand, complete it, or step through the commands typed before.
 * RunRow stores each row with its output and saves the console rows to the settings. Game keys are
 * turned off while the field holds focus. Log helpers archive and prune the previous session's
 * logs and append timestamped rows, and PostThread is a coroutine that posts a report form with
 * the savegame and the debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The console's window (OnGUI), its row buffers, the log files and the report post.
/// </summary>
public partial class Console : MonoBehaviour
{
	public static bool sendCrashReport;
	public static bool sendStatReport;
	public static TestResult testresult = TestResult.Normal;

	// Relative to GeneralSettings.DataRoot().
	private static string logDir = "Logs";
	private static string logArchiveDir = "Logs/Archive";
	private static string logFile = "Logs/debug.log";
	private static string crashLogFile = "Logs/crash.log";
	/// <summary>
	/// PostThread adds the device id, the Unity version and the game version to this address as
	/// query values.
	/// </summary>
	private static string CrashPostURL = "https://studio.example/editor/unitycrash/";
	/// <summary>
	/// CreateLogFile keeps this many archives of each kind; with 12 debug archives, the two oldest
	/// are deleted.
	/// </summary>
	private const int MaxArchivedLogs = 10;
	/// <summary>
	/// GetCrashLog takes at most this many of the newest debug rows.
	/// </summary>
	private const int CrashLogRows = 100;
	/// <summary>
	/// This control name lets OnGUI give the text field focus and handle keys only while the field
	/// holds focus.
	/// </summary>
	private const string InputName = "ConsoleInput";

	/// <summary>
	/// When set, the next OnGUI focuses the input and scrolls the console rows to the bottom, then
	/// clears the flag; debug mode clears it without focusing.
	/// </summary>
	private static bool justOpen;
	private List<string> consoleRows = new List<string>();
	private List<string> debugRows = new List<string>();
	private List<string> initialRows = new List<string>();
	private int maxConsoleRows = 500;
	private int maxDebugRows = 2000;
	/// <summary>
	/// This is the input field's text, passed into and read back from the TextField on every GUI
	/// pass.
	/// </summary>
	private string lastcmd = "";
	/// <summary>
	/// Both scroll positions are kept between passes. ScrollToBottom sets y to float.MaxValue,
	/// which the scroll view clamps to the end of its content.
	/// </summary>
	private Vector2 consoleScroll;
	private Vector2 debugScroll;

	/// <summary>
	/// The commands of TestCommand, and help; AutoComplete completes these.
	/// </summary>
	private List<string> cmdlist = new List<string>
	{
		"achievement", "add", "addaction", "adddebt", "addgamelog", "addheroselect", "addnodecondition", "addreputation", "addstatus", "aiverbose", "allskill", "ambition",
		"animation", "applyimpact", "applystatus", "audiowarning", "background", "beast", "boost", "calling", "campdays", "character", "characterperk", "chartintro",
		"checkachievements", "checkdlc", "checkmarket", "clamp", "clearachievement", "cleardebug", "cleargamelog", "clearlog", "close", "closeallui", "codex", "combat",
		"combatback", "combatspeed", "crash", "crewcombat", "cursor", "date", "day", "dayevents", "debug", "emptycargo", "endtutorial", "equipment",
		"event", "eventfilter", "eventfilterclear", "exit", "faction", "flight", "fps", "framerate", "freemove", "freerf", "gameover", "gear",
		"get", "getallperks", "getattributes", "getcargo", "getcharacterperks", "getcharacters", "getchoicecount", "getcodexes", "getcompanions", "getday", "getenemies", "getequipment",
		"geteventcount", "getgears", "getgoods", "getheroselect", "getheroselects", "getitems", "getjournal", "getjournals", "getjournaltree", "getleaderperks", "getlocalvariables", "getmaxperks",
		"getnews", "getnode", "getnodecondition", "getnodehistory", "getpassenger", "getpassengers", "getperk", "getproperties", "getregion", "getregionhistory", "getroles", "getrumors",
		"getscheduledactions", "getstatus", "getstepcount", "gettasks", "getunigears", "getvariables", "getware", "goods", "help", "hidelegend", "hideversion", "highlightskills",
		"initial", "isleaderdependency", "item", "journal", "leaderdependency", "listactions", "listevent", "load", "lockzoom", "master", "mastervolume", "missingsounds",
		"mode", "morality", "music", "musicvolume", "newgame", "news", "nextday", "node", "nodetracking", "passenger", "path", "pathfinding",
		"perk", "race", "readcodex", "region", "removeaction", "removecharacter", "removecodex", "removecrew", "removeequipment", "removegear", "removegoods", "removeheroselect",
		"removeitem", "removejournal", "removenews", "removenodecondition", "removepassenger", "removeperk", "removerole", "removerumor", "removestatus", "removetask", "res", "resetactions",
		"resetcharacter", "role", "roundlimit", "rumor", "save", "saveinfo", "scrolllimit", "sendscout", "set", "setnodecondition", "setnodecontraband", "setnodemansiolevel",
		"setnodeslavery", "setnodeunrest", "setregionunrest", "setreputation", "setsettlement", "settlement", "sfx", "sfxvolume", "show", "singlecoin", "syncinfo", "task",
		"test", "testaction", "testccevent", "testevent", "testresult", "testscout", "testtaskevent", "tutorial", "ui", "uidebug", "variable", "virtualvagrus",
		"vsync", "waredebug", "warereport", "warning", "weather", "wingame"
	};

	private void OnGUI()
	{
		// When the console is closed, focus is released so the game keys work again.
		if (!open)
		{
			SetInputFocus(false);
			return;
		}
		// The font scales with the screen height and is never below 12; a height of 1080 gives
		// font 18, pad 9 and row 27, and a height of 720 gives 12.
		fontSize = Mathf.Max(12, Screen.height / 60);
		float pad = fontSize * 0.5f;
		float rowHeight = fontSize * 1.5f;
		float height = Screen.height * 0.5f;
		GUIStyle style = new GUIStyle(GUI.skin.label);
		style.fontSize = fontSize;
		style.normal.textColor = debug ? Color.yellow : Color.white;

		GUI.Box(new Rect(0f, 0f, Screen.width, height), "");
		// Debug mode uses the whole box for the debug rows and draws no input field, so input
		// focus is dropped.
		if (debug)
		{
			SetInputFocus(false);
			DrawRows(debugRows, ref debugScroll, new Rect(pad, pad, Screen.width - 2f * pad, height - 2f * pad), style);
			justOpen = false;
			return;
		}
		// The rows area leaves room at the bottom for the input row and one extra pad.
		DrawRows(consoleRows, ref consoleScroll, new Rect(pad, pad, Screen.width - 2f * pad, height - rowHeight - 3f * pad), style);

		// Enter runs the row, Tab completes it, Up and Down walk the commands typed before.
		Event e = Event.current;
		// Keys are handled before the TextField is drawn, and e.Use() consumes them so the field
		// never sees Return, Tab or the arrow keys.
		if (e != null && e.type == EventType.KeyDown && GUI.GetNameOfFocusedControl() == InputName)
		{
			switch (e.keyCode)
			{
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					e.Use();
					RunRow(lastcmd);
					break;
				case KeyCode.Tab:
					e.Use();
					lastcmd = AutoComplete(lastcmd);
					moveCursorToEnd = true;
					break;
				case KeyCode.UpArrow:
					e.Use();
					prevCommand = true;
					break;
				case KeyCode.DownArrow:
					e.Use();
					nextCommand = true;
					break;
				case KeyCode.Escape:
					e.Use();
					open = false;
					InvalidateUI();
					break;
			}
		}
		// The history step runs after key handling, so an arrow key press takes effect in the same
		// pass; the flags are then cleared so each press moves one step.
		if (prevCommand || nextCommand)
		{
			WalkHistory(prevCommand);
			prevCommand = nextCommand = false;
			moveCursorToEnd = true;
		}
		// Escape or a closing command may have closed the console above; the field is then not
		// drawn.
		if (!open) return;

		GUI.SetNextControlName(InputName);
		// The input accepts at most 512 characters.
		lastcmd = GUI.TextField(new Rect(pad, height - rowHeight - pad, Screen.width - 2f * pad, rowHeight), lastcmd, 512);
		if (justOpen)
		{
			GUI.FocusControl(InputName);
			justOpen = false;
			ScrollToBottomConsole();
		}
		SetInputFocus(GUI.GetNameOfFocusedControl() == InputName);
	}

	// The game's keys are off while the field has focus, as in the note editors.
	private void SetInputFocus(bool focus)
	{
		if (focus != IsActive()) Keybinding.EnableKeys(!focus);
		inputFocus = focus;
	}

	private void DrawRows(List<string> rows, ref Vector2 scroll, Rect area, GUIStyle style)
	{
		GUILayout.BeginArea(area);
		scroll = GUILayout.BeginScrollView(scroll);
		foreach (string r in rows)
			GUILayout.Label(r, style);
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Runs one typed row and keeps it with its output in the console rows (saved with the dev
	/// settings). A command may ask to close the console.
	/// </summary>
	private void RunRow(string row)
	{
		// A blank row does nothing and is not added to the history.
		row = row.Trim();
		if (row.Length == 0) return;
		string cmd, param;
		GetCmdParam(row, out cmd, out param);
		List<string> output = new List<string>();
		bool closelog = false;
		bool forceclose = false;
		// help is answered here by listing cmdlist, joined with spaces.
		if (cmd == "help")
		{
			output.Add(string.Join(" ", cmdlist));
		}
		else
		{
			try
			{
				// TestCommand returns false for an unknown row. An exception becomes an output row
				// and is logged, so a failing command cannot break OnGUI.
				if (!TestCommand(row, output, ref closelog, ref forceclose))
					output.Add("Unknown command or parameter: " + row + " (help lists the commands)");
			}
			catch (Exception ex)
			{
				output.Add(ex.GetType().Name + ": " + ex.Message);
				UnityEngine.Debug.LogException(ex);
			}
		}
		// The row is stored even when the command is unknown or throws, so it can still be
		// recalled from history.
		AddConsoleRow(row, output);
		game.settings.SetConsoleRows(consoleRows);
		if (closelog || forceclose)
		{
			open = false;
			InvalidateUI();
		}
	}

	/// <summary>
	/// Puts the previous or the next command of the console rows into the input; output rows
	/// (indented) are skipped. Past the newest command the input is emptied.
	/// </summary>
	private void WalkHistory(bool back)
	{
		// consoleRowIdx sits one row before the last command recalled, and rows starting with four
		// spaces count as output. For example, with rows cmdA, output, cmdB, output and an index
		// of 3, stepping back gives cmdB (index 1), then cmdA (index -1), and after that nothing
		// changes.
		if (back)
		{
			for (int i = Mathf.Min(consoleRowIdx, consoleRows.Count - 1); i >= 0; i--)
			{
				if (consoleRows[i].StartsWith("    ")) continue;
				lastcmd = consoleRows[i];
				consoleRowIdx = i - 1;
				return;
			}
			return;
		}
		// Stepping forward from index -1 starts at row 1, skips the output and gives cmdB. From
		// index 1, no command follows, so the input is emptied and the index moves to the last
		// row.
		for (int i = consoleRowIdx + 2; i < consoleRows.Count; i++)
		{
			if (consoleRows[i].StartsWith("    ")) continue;
			lastcmd = consoleRows[i];
			consoleRowIdx = i - 1;
			return;
		}
		lastcmd = "";
		consoleRowIdx = consoleRows.Count - 1;
	}

	private void ScrollToBottomConsole()
	{
		consoleScroll = new Vector2(0f, float.MaxValue);
	}

	private void ScrollToBottomDebug()
	{
		debugScroll = new Vector2(0f, float.MaxValue);
	}

	/// <summary>
	/// Starts a new debug log. The logs of the last session go to the archive, which keeps the
	/// newest MaxArchivedLogs of each kind.
	/// </summary>
	private void CreateLogFile()
	{
		// CreateDirectory does nothing if the folder already exists.
		Directory.CreateDirectory(GetLogDir());
		Directory.CreateDirectory(GetLogArchiveDir());
		string stamp = Game.FormatDate(0, "yyyyMMdd_HHmmss");
		// Passing true lets the move overwrite an archive that has the same stamp.
		if (File.Exists(GetLogFile())) File.Move(GetLogFile(), GetLogArchiveDir() + "/debug_" + stamp + ".log", true);
		if (File.Exists(GetCrashLogFile())) File.Move(GetCrashLogFile(), GetLogArchiveDir() + "/crash_" + stamp + ".log", true);
		foreach (string kind in new string[] { "debug", "crash" })
		{
			List<string> files = new List<string>(Directory.GetFiles(GetLogArchiveDir(), kind + "_*.log"));
			// Because the stamp is yyyyMMdd_HHmmss, ordinal name order is also time order, so the
			// first Count minus MaxArchivedLogs files are the oldest.
			files.Sort(string.CompareOrdinal);
			for (int i = 0; i < files.Count - MaxArchivedLogs; i++) File.Delete(files[i]);
		}
		// Only the debug log is started empty here; the crash log is not created.
		File.WriteAllText(GetLogFile(), "");
	}

	private void WriteLogFile(string row, int emptyrows = 0)
	{
		// emptyrows adds blank lines after the row; 2 writes the stamped row followed by two empty
		// lines.
		string text = GetTimeStamp() + " " + row + "\n";
		for (int i = 0; i < emptyrows; i++) text += "\n";
		File.AppendAllText(GetLogFile(), text);
	}

	/// <summary>
	/// The start-up rows (version, settings, system) and the last debug rows.
	/// </summary>
	private string GetCrashLog()
	{
		string log = GetInitialLog() + "\n...\n";
		// With fewer than CrashLogRows rows, all of them are taken; with 250 rows, copying starts
		// at row 150.
		for (int i = Mathf.Max(0, debugRows.Count - CrashLogRows); i < debugRows.Count; i++)
			log += debugRows[i] + "\n";
		return log;
	}

	private string GetInitialLog()
	{
		return string.Join("\n", initialRows);
	}

	/// <summary>
	/// Posts a report with the savegame and the debug log. With no answer "success" it is dropped.
	/// </summary>
	private IEnumerator PostThread(string postdata, string saveGameID, string debugLogID, string savegame, string debuglog)
	{
		WWWForm form = new WWWForm();
		form.AddField("data", postdata);
		form.AddField("savegameid", saveGameID);
		form.AddField("debuglogid", debugLogID);
		form.AddField("savegame", savegame);
		form.AddField("debuglog", debuglog);

		using (UnityWebRequest www = UnityWebRequest.Post(CrashPostURL
			+ "?deviceuid=" + SystemInfo.deviceUniqueIdentifier
			+ "&unity=" + Application.unityVersion
			+ "&game=" + Game.GetVersion()
			, form))
		{
			// The coroutine waits here until the request completes.
			yield return www.SendWebRequest();
			// Any body other than exactly "success", including a failed request, only logs the
			// first ten characters of postdata and the error. Nothing is retried.
			if (www.downloadHandler.text != "success")
				Debug("[POST] " + String.Sub(postdata, 0, 10) + " not sent: " + www.error);
		}
	}
}
