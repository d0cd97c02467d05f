/*
 * Sets up the in-game console's logging and command-line helpers. Awake creates the log file and
 * sorts the command list. Start then writes a block of build, settings, device, application and
 * screen details through Debug and snapshots the rows gathered so far into initialRows. The static
 * path getters join GeneralSettings.DataRoot() with relative path fields. The static game
 * reference is shared by Start and FormatConditionEntry and must be assigned before either runs.
 * GetCmdParam splits a typed row into a lowercase command and its argument text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vagrus;

public partial class Console : MonoBehaviour
{
    private void Awake()
    {
        CreateLogFile();
        // Sorts command names alphabetically with string.CompareTo, which is culture-sensitive
        // rather than ordinal.
        cmdlist.Sort((string a, string b) => a.CompareTo(b));
    }

    /// <summary>
    /// Resets both posted flags to false each time a game starts, so they can be set again during
    /// the new game.
    /// </summary>
    public static void StartGame()
    {
        Console.crashAlreadyPosted = false;
        Console.warningAlreadyPosted = false;
    }

    public static string GetLogDir()
    {
        // Joins the two strings with no separator, so DataRoot() or logDir must supply the slash
        // between them; the getters below work the same way.
        return GeneralSettings.DataRoot() + Console.logDir;
    }

    private static string GetLogArchiveDir()
    {
        return GeneralSettings.DataRoot() + Console.logArchiveDir;
    }

    public static string GetLogFile()
    {
        return GeneralSettings.DataRoot() + Console.logFile;
    }

    private static string GetCrashLogFile()
    {
        return GeneralSettings.DataRoot() + Console.crashLogFile;
    }

    /// <summary>
    /// Every setting line reads through Console.game, so it throws NullReferenceException if the
    /// static game field is still null when Start runs.
    /// </summary>
    private void Start()
    {
        Debug("define UNITY_64");
        Debug("define UNITY_STANDALONE_WIN");
        Debug("Date: " + Game.FormatDate(0, "yyyy.MM.dd HH:mm:ss"));
        Debug("");
        Debug("sendCrashReport: " + Console.sendCrashReport.ToString());
        Debug("sendStatReport: " + Console.sendStatReport.ToString());
        Debug("");
        Debug("Game Version: " + Game.GetVersion());
        Debug("Unity Version: " + Application.unityVersion);
        Debug("");
        Debug(Build2.GetBuildString());
        Debug("");
        Debug("Settings master: " + (!Console.game.settings.pubSettings.muteMaster).ToString());
        Debug("Settings music: " + (!Console.game.settings.pubSettings.muteMusic).ToString());
        Debug("Settings sfx: " + (!Console.game.settings.pubSettings.muteSfx).ToString());
        Debug("Settings masterVolume: " + Console.game.settings.pubSettings.masterVolume.ToString());
        Debug("Settings musicVolume: " + Console.game.settings.pubSettings.musicVolume.ToString());
        Debug("Settings sfxVolume: " + Console.game.settings.pubSettings.sfxVolume.ToString());
        Debug("Settings customCursor: " + Console.game.settings.pubSettings.customCursor.ToString());
        Debug("Settings nodeTracking: " + Console.game.settings.pubSettings.nodeTracking.ToString());
        Debug("Settings companion combat animation: " + Console.game.settings.pubSettings.animationCoC.ToString());
        Debug("Settings crew combat animation: " + Console.game.settings.pubSettings.animationCrC.ToString());
        Debug("Settings easeScroll: " + Console.game.settings.pubSettings.easeScroll.ToString());
        Debug("Settings vsync: " + Console.game.settings.pubSettings.vsync.ToString());
        Debug("Settings tooltipDelay: " + Console.game.settings.pubSettings.tooltipDelay.ToString());
        Debug("Settings easeSpeed: " + Console.game.settings.pubSettings.easeSpeed.ToString());
        Debug("Settings cameraSpeed: " + Console.game.settings.pubSettings.cameraSpeed.ToString());
        Debug("Settings musicLoopDelay: " + Console.game.settings.pubSettings.musicLoopDelay.ToString());
        Debug("Settings gfxLevel: " + Console.game.settings.pubSettings.gfxLevel.ToString());
        Debug("Settings fontScale: " + Console.game.settings.pubSettings.fontScale.ToString());
        Debug("Settings tooltipShow: " + Console.game.settings.pubSettings.tooltipShow.ToString());
        Debug("");
        Debug("DevSettings test: " + Console.game.settings.devSettings.test.ToString());
        Debug("DevSettings tutorial: " + Console.game.settings.devSettings.tutorial.ToString());
        Debug("DevSettings dayevents: " + Console.game.settings.devSettings.dayevents.ToString());
        Debug("DevSettings freemove: " + Console.game.settings.devSettings.freemove.ToString());
        Debug("DevSettings freeRF: " + Console.game.settings.devSettings.freeRF.ToString());
        Debug("DevSettings singlecoin: " + Console.game.settings.devSettings.singlecoin.ToString());
        Debug("");
        Debug("deviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier);
        Debug("deviceModel: " + SystemInfo.deviceModel);
        Debug("deviceType: " + SystemInfo.deviceType.ToString());
        Debug("operatingSystem: " + SystemInfo.operatingSystemFamily.ToString() + " (" + SystemInfo.operatingSystem + ")");
        Debug("processorType: " + SystemInfo.processorType);
        Debug("processorFrequency: " + SystemInfo.processorFrequency.ToString());
        Debug("processorCount: " + SystemInfo.processorCount.ToString());
        Debug("graphicsDeviceID: " + SystemInfo.graphicsDeviceID.ToString());
        Debug("graphicsDeviceType: " + SystemInfo.graphicsDeviceType.ToString());
        Debug("graphicsDeviceName: " + SystemInfo.graphicsDeviceName);
        Debug("graphicsDeviceVendorID: " + SystemInfo.graphicsDeviceVendorID.ToString());
        Debug("graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
        Debug("graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
        Debug("graphicsMemorySize: " + SystemInfo.graphicsMemorySize.ToString());
        Debug("maxTextureSize: " + SystemInfo.maxTextureSize.ToString());
        Debug("graphicsShaderLevel: " + SystemInfo.graphicsShaderLevel.ToString());
        Debug("graphicsMultiThreaded: " + SystemInfo.graphicsMultiThreaded.ToString());
        Debug("");
        Debug("Application.isEditor: " + Application.isEditor.ToString());
        Debug("Application.isMobilePlatform: " + Application.isMobilePlatform.ToString());
        Debug("Application.platform: " + Application.platform.ToString());
        Debug("Application.installMode: " + Application.installMode.ToString());
        Debug("Application.genuine: " + Application.genuine.ToString());
        Debug("Application.genuineCheckAvailable: " + Application.genuineCheckAvailable.ToString());
        Debug("Application.persistentDataPath: " + Application.persistentDataPath);
        Debug("Application.dataPath: " + Application.dataPath);
        Debug("Application.consoleLogPath: " + Application.consoleLogPath);
        Debug("");
        Debug("Screen.fullScreen: " + Screen.fullScreen.ToString());
        Debug("Screen.width: " + Screen.width.ToString());
        Debug("Screen.height: " + Screen.height.ToString());
        Debug("Screen.currentResolution: " + Screen.currentResolution.ToString());
        Debug("");
        // Runs after the diagnostic block so that initialRows holds exactly the startup header.
        CopyToInitialRows();
    }

    private void CopyToInitialRows()
    {
        // Allocates a new list on each call, so initialRows never shares storage with debugRows
        // and later rows are not added to it.
        this.initialRows = new List<string>();
        foreach (var tmp in this.debugRows)
            this.initialRows.Add(tmp);
	}

    /// <summary>
    /// Stores the caller's list reference rather than a copy, then trims it and scrolls to the
    /// bottom. Changes made by TruncateConsoleRows therefore show up in the caller's list as well.
    /// </summary>
    public void LoadConsoleRows(List<string> consoleRows)
    {
        this.consoleRows = consoleRows;
        TruncateConsoleRows();
        ScrollToBottomConsole();
    }

    public bool IsActive()
    {
        // Reports only whether the input field has focus, not whether the console panel is open.
        return this.inputFocus;
    }

    /// <summary>
    /// Splitting on a null separator array breaks on any whitespace and leaves empty entries for
    /// repeated spaces, which the length check skips. For example, "  Give  gold 10 " yields cmd
    /// "give" and param "gold 10": the command is lowercased, parameter case is kept, and gaps
    /// collapse to single spaces. An empty or all-space row gives "" for both outputs.
    /// </summary>
    private void GetCmdParam(string row, out string cmd, out string param)
    {
        string[] array = row.Trim().Split((char[])null);
        cmd = "";
        param = "";
        for (int i = 0; i < array.Length; i++)
        {
            string text = array[i].Trim();
            if (text.Length != 0)
            {
                if (cmd == "")
                {
                    cmd = text.ToLower();
                }
                else
                {
                    if (param.Length > 0)
                    {
                        param += " ";
                    }
                    param += text;
                }
            }
        }
    }

    /// <summary>
    /// Each daystamp goes through calendar.GetDayCount, and the daystamp argument defaults to 0
    /// when none is given. The result ends in a newline so entries can be appended one after
    /// another.
    /// </summary>
    public static string FormatConditionEntry(ConditionEntry conditionEntry, int daystamp = 0)
    {
        return conditionEntry.condition.ToString() + " at day " + Console.game.calendar.GetDayCount(daystamp) + " (start: day " + Console.game.calendar.GetDayCount(conditionEntry.startDaystamp) + ", expire: day " + Console.game.calendar.GetDayCount(conditionEntry.expireDaystamp) + ", protect: " + Console.game.calendar.GetDayCount(conditionEntry.protectDaystamp) + ")\n";
    }

    public static void WareDebug(string msg)
    {
        // Output is written only while the static waredebug switch is true; otherwise the message
        // is dropped.
        if (!Console.waredebug)
            return;
        UnityEngine.Debug.Log(msg);
    }

    private static bool crashAlreadyPosted;
    private static bool warningAlreadyPosted;
    /// <summary>
    /// Static shared game instance that Start and FormatConditionEntry read settings and the
    /// calendar from.
    /// </summary>
    public static Game game;
    public static bool open;
    public static bool debug;
    public static bool waredebug;
    private int fontSize;
    /// <summary>
    /// Returned by IsActive as the console's active state.
    /// </summary>
    private bool inputFocus;
    private bool moveCursorToEnd;
    private int consoleRowIdx;
    private bool nextCommand;
    private bool prevCommand;
}
