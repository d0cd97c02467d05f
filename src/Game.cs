/*
 * Central MonoBehaviour that boots the game and holds its shared state. Awake points the static
 * game field of many model and UI classes at this instance, then loads the build kind, data pools,
 * icons and settings and creates the caravan, leader, sound and other subsystems. Update walks the
 * phase value through disclaimer, logo video, quote and intro video to the main menu, after which
 * NewGame and NewGamePhase2 start or load a run. Input helpers filter presses through frame guards
 * and the keybinding table, and the RunAction handlers apply or only simulate storylet actions,
 * some queued by day stamp.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using TMPro;
using System;
using System.Globalization;
using System.Reflection;

using Vagrus;
using Vagrus.Data;

public partial class Game : MonoBehaviour
{
    // Important global production stuff do not touch
    public static string version = "0725F";
    /// <summary>
    /// LoadBuildConfig sets this from the loaded build, Prologue or Vanilla, and SetMode can change
    /// it later. IsPrologue, IsVanilla, IsMode and AreContentRequirementsMet all compare against
    /// it, so it reads Unknown until Awake has reached LoadBuildConfig.
    /// </summary>
    public static GameMode gameMode { get; protected set; }

    // Text label for version
    protected static TextMeshProUGUI versionLabelText = null;

    // Game class
    public static Game game = null;
    /// <summary>
    /// LoadBuildConfig sets this to Vanilla for both valid build kinds, the prologue build
    /// included. IsDLC compares against it. It plays no part in the ownership checks made by
    /// HasDLC.
    /// </summary>
    public static DLCVersion dlc = DLCVersion.Unknown;
    /// <summary>
    /// Loaded in LoadBuildConfig during Awake. Static helpers such as IsTest, IsDemo, HasDLC,
    /// GetTutorial and the trace call in OnGUI read it without a null check, so none of them may
    /// run before Awake has got that far.
    /// </summary>
    public static Build2 build = null;

    // Game phase value
    public static GamePhase phase = GamePhase.Loading;

    // Game configuration
    public static GameConfig config;

    // Precached fonts
    public static Font mapFontBold;
    /// <summary>
    /// LoadFonts fills these from Resources, and an asset that is not found leaves its field null.
    /// The IMGUI helpers draw with them: GUIButton and GUIButtonNoSkin use mapFontBold, and GUIBox
    /// uses gameFontRegular.
    /// </summary>
    public static Font mapFontRegular;
    public static Font gameFontRegular;
    /// <summary>
    /// Uses the same dark grey RGB as grayFontColor below. The two differ only in alpha, 1 against
    /// 0.33, so dimmed text keeps the hue of normal text.
    /// </summary>
    public static Color normalFontColor = new Color(0.25f, 0.25f, 0.25f, 1f);
    public static Color grayFontColor = new Color(0.25f, 0.25f, 0.25f, 0.33f);
    public static Color redFontColor = new Color(0.55f, 0f, 0f, 1f);
    /// <summary>
    /// Kept as a hex string rather than a Color because it is spliced straight into rich-text color
    /// tags, as GetHoldingText does.
    /// </summary>
    public static string highLightColor = "#d2a14d";

    // The main debug class
    public ScreenRecorder screenRecorder;
    /// <summary>
    /// Awake adds Console, ScreenRecorder and BugReport as components only when the build has tests
    /// enabled. In any other build these fields stay null, which is why Awake checks console and
    /// SendBugReport checks bugReport before using them.
    /// </summary>
    public BugReport bugReport;
    public Console console;

    // Clickable map
    public Map map;

    // The active game Leader
    public Leader leader;

    // The active game Comitatus
    public Comitatus comitatus;

    // The active caravan on the map
    public Caravan caravan;

    // Sounds object
    public Sound sound;

    // The only settings object
    public Settings settings;

    // Game Save Object
    public SaveGame saveGame;

    // The active HeroCombat object if any; null if not in hero combat
    public HeroCombat herocombat;

    // The active game Calendar
    public Calendar calendar;

    // The active game Camp
    public Camp camp;

    // The active game CrewCombat object if any
    public CrewCombat crewCombat;

    // The active game Scout object if any
    public Scouting scouting;

    // Result of the last combat (print default to logs)
    public CombatResult combatResult = CombatResult.Waiting;
    /// <summary>
    /// This is not the raw callback passed to StartHeroCombat. StartHeroCombat builds a wrapper
    /// that reloads the stored UIs, clears caravan.storedUIs and then calls the caller's callback.
    /// ExitHeroCombat invokes the wrapper on its normal path, and does not invoke it on the
    /// waitForKillHeroCombat path.
    /// </summary>
    private System.Action combatCallback;

    // Cheat
    public static bool test = false;
    /// <summary>
    /// Awake copies this override from the dev settings. GetTutorial is true when it is set or when
    /// the build is a tutorial build, and the prologue and vanilla tutorial checks are both built
    /// on GetTutorial.
    /// </summary>
    public static bool tutorial = false;
    public static bool flight = false;

    // Game global preferences
    public static bool customCursor = false;
    /// <summary>
    /// Awake copies these preference flags from settings.pubSettings. The Toggle methods further
    /// down flip the static value, apply it at once and write it back through settings, which keeps
    /// the flag, the running game and the stored settings in step.
    /// </summary>
    public static bool nodeTracking = false;
    public static bool instantMarch = false;
    public static bool quickCamp = false;
    public static bool animationEnabledCoC = false;
    public static bool animationEnabledCrC = false;
    public static bool vsyncEnabled = true;
    public static bool easeScroll = false;
    public static int eventillustrationCamera = 2;
    public static bool showfps = false;
    public static bool aiverbose = false;
    public static bool debuginfo = false;
    public static bool UIdebuginfo = false;

    /// <summary>
    /// Grows by Time.deltaTime on every Update.
    /// </summary>
    public static float TimeSinceKeyOne = 0f;

    /// <summary>
    /// The float preferences hold normalised slider values. GetEaseSpeedRange, GetFontSize,
    /// GetMusicLoopDelayRange and UpdateGfxLevel map them linearly into ranges whose ends are
    /// GeneralSettings minimum and maximum constants.
    /// </summary>
    public static float tooltipDelay = 0f;
    public static float easeSpeed = 0f;
    public static float scrollSpeed = 0f;
    public static float cameraSpeed = 0f;
    public static float musicLoopDelay = 0f;
    public static float gfxLevel = 0f;
    /// <summary>
    /// Integer form of gfxLevel, recomputed by UpdateGfxLevel in Awake and in SetGfxLevel.
    /// IsGfxLevel(n) is true when this value is at least n.
    /// </summary>
    public static int gfxLevelInt = 0;
    public static float fontScale = 0f;
    public static bool tooltipShow = true;

    /// <summary>
    /// Instance of the VersionLabel prefab. ShowVersion creates it and HideVersion destroys it.
    /// Awake calls ShowVersion only in test-enabled builds with showVersion set.
    /// </summary>
    protected GameObject versionLabel = null;
    /// <summary>
    /// Non-null while the disclaimer screen exists. IsAllInputDisabled returns true for that whole
    /// time. UpdateDisclaimer uses the field to tell its first call, which builds the screen, from
    /// later calls, which refresh the screen.
    /// </summary>
    private GameObject disclaimerInstance = null;
    /// <summary>
    /// Absolute Time.time after which UpdateQuote moves on without input. It is set when a quote
    /// screen is created, from the VisualTweak delay that belongs to the current quote phase.
    /// </summary>
    private float quoteAutoEndTime = 0.0f;
    /// <summary>
    /// Check-mark objects of the disclaimer toggles, shown or hidden by the matching Toggle
    /// methods. The crash and stat marks are looked up only in test-enabled builds, so they stay
    /// null in other builds.
    /// </summary>
    private GameObject introCheckMark = null;
    private GameObject crashCheckMark = null;
    private GameObject statCheckMark = null;
    /// <summary>
    /// The current quote screen. After Destroy, Unity's null test on this field is false, so the
    /// next quote phase builds a fresh instance.
    /// </summary>
    private GameObject quoteInstance = null;
    /// <summary>
    /// Full-screen loading overlay managed by ShowLoadGame. The show branch creates one only when
    /// none exists, so at most one instance is alive at a time.
    /// </summary>
    private GameObject loadGameInstance = null;

    // Useful links
    public static string vagrusURL = "https://www.studio.example/";
    public static string facebookURL = "https://www.facebook.com/examplestudio/";
    public static string instagramURL = "https://www.instagram.com/examplestudio/";
    public static string patreonURL = "https://www.patreon.com/examplestudio";
    public static string twitterURL = "https://twitter.com/examplestudio";
    public static string discordURL = "https://discord.gg/examplestudio";
    public static string gogURL = "https://www.gog.com/game/example_game";
    public static string steamURL = "https://store.steampowered.com/app/STEAM_APP_ID/";
    public static string itchioURL = "https://examplestudio.itch.example/game";
    public static string indiedbURL = "https://www.indiedb.com/games/example-game";
    public static string gamejoltURL = "https://gamejolt.com/games/example-game/GAMEJOLT_GAME_ID";
    public static string youtubeURL = "https://www.youtube.com/channel/YOUTUBE_CHANNEL_ID/featured";
    public static string figURL = "https://www.fig.co/campaigns/example-game";
    public static string steamroadmapURL = "https://steamcommunity.com/app/STEAM_APP_ID/discussions/0/STEAM_DISCUSSION_ID";
    public static string gogroadmapURL = "https://www.gog.com/forum/example_game/indev_feature_roadmap";
    public static string figroadmapURL = "https://www.fig.co/campaigns/example-game/milestones";

    // Steam phase value
    public static bool steamInitialized = false;

    // GOG phase value
    public static bool gogInitialized = false;

    // Application easy mode value
    private static bool easyMode = false;

    // Application dev mode
    private static bool noAchievementMode = false;

    // Application reached passed max days stuff
    public static bool reachMaxDaysPass = false;

    // Light scene detected
    private static bool lightSceneTested = false;
    /// <summary>
    /// IsLightScene caches its lookup in this pair. Awake clears lightSceneTested, so a scene
    /// reload makes the next call look again.
    /// </summary>
    private static bool lightScene = false;

    // Playing scene
    private VideoPlayer videoPlayer = null;
    /// <summary>
    /// PlayIntroVideo creates both players together. They are non-null while a logo or intro video
    /// runs, and Update polls skip input only while videoPlayer is set.
    /// </summary>
    private AudioSource audioPlayer = null;

    // Slow motion stuff
    private static bool slowmotion = false;
    /// <summary>
    /// Time scale that UpdateTimeScale applies while slow motion is on: 0.15 times normal speed.
    /// </summary>
    private static float slowmotionrate = 0.15f;
    /// <summary>
    /// In UpdateTimeScale, pause takes precedence over slow motion. While paused the time scale is
    /// 0, whatever slowmotion holds.
    /// </summary>
    private static bool pause = false;

    // Idle timer
    private static float idleTimer;

    // Holding any key
    private static bool holdAnyKey = false;

    // Holding any key success flag (next time)
    private static float holdAnyKeySuccess;

    // Key down protecting fast key repeated actions
    private static int keyDownFrame = 0;

    // Mouse down protecting
    private static int mouseDownFrame = 0;

    // Drag protecting
    private static int dragFrame = 0;
    /// <summary>
    /// Mouse-button state seen by the previous IsDrag call, used to detect the press edge. It is
    /// accurate only when IsDrag runs every frame.
    /// </summary>
    private static bool dragButton;

    // HotKeys
    public HotKeys hotKeys = new HotKeys();
    /// <summary>
    /// Set at the start of every Update to a key from Keybinding.CommandKeys that is held, or to
    /// None when no such key is held. If several are held, the last one in CommandKeys order wins.
    /// GetKeyDownSafe(KeyType) and GetKeySafe use it to match two-key bindings.
    /// </summary>
    private static KeyCode heldDownKey;

    // BackupCamera
    private BackupCamera backupCamera = new BackupCamera();

    // Jump effect
    public static float jumpSmoothTime = 0.03f;

    // Input cover prefab
    protected GameObject inputCoverPrefab = null;
    /// <summary>
    /// Full-screen cover built from inputCoverPrefab while IsInputDisabled is true.
    /// UpdateInputCover destroys it in the first frame the check turns false.
    /// </summary>
    private GameObject inputCover = null;

    // Combat loading screen
    private GameObject combatLoading = null;
    /// <summary>
    /// Time.time when the combat loading screen was created. The show delay, the dot animation and
    /// the minimum display time are all measured from this value.
    /// </summary>
    private float combatLoadingStart;

    // Datetimestamp for the game
    public int startGameTime;
    /// <summary>
    /// Play time carried over from earlier sessions. NewGamePhase2 resets it to 0, and
    /// GetTotalPlayTime adds the seconds elapsed since startGameTime.
    /// </summary>
    public int totalPlayTime = 0;

    // Hot key enabling state
    public static bool hotKeysEnabled = true;

    // UI global preferences
    public static float UIScale = 1.00f;

    // Wait for HeroCombat exit to load or restart
    public bool waitForKillHeroCombat = false;
    /// <summary>
    /// Holds "openmainmenu", "newgame" or "loadgame". ExitToMainMenu and NewGame set it when
    /// caravan.Kill() returns false. ExitHeroCombat runs it on the waitForKillHeroCombat path, and
    /// any other value does nothing there.
    /// </summary>
    private string actionAfterExitCombat;

    // User cheated vagrus
    public bool cheatVagrus = false;

    // Runing an action
    private bool processingScheduledActions;

    // Play the intro video
    private bool playIntroVideo;

    /// <summary>
    /// poolsLoaded is static, so it survives a scene reload. LoadAllPool reads it to load the
    /// persistent pools once and to load only the scene pools on every later call.
    /// </summary>
    public static void PoolsLoaded() => poolsLoaded = true;

    public static bool IsPoolsLoaded() => poolsLoaded;

    /// <summary>
    /// NewGame stores these and NewGamePhase2 consumes them. NewGamePhase2 may run in a later
    /// frame, after hero combat has been torn down, so the values must outlive the NewGame call.
    /// </summary>
    private System.Action<SaveData> loadCallback;
    private SaveData saveData;

    /// <summary>
    /// ShowFPS appends one sample to fpslist each frame. Every 0.25 s it replaces lastfps with the
    /// integer average of the batch and clears the list.
    /// </summary>
    private float fpsviewtime;
    private int lastfps;

    private List<int> fpslist = new List<int>();

    // The usual mousehover stuff
    List<RaycastResult> hoverRaycastResults = new List<RaycastResult>();

    // The value of scheduled actions list
    List<ScheduledEventAction> scheduledEventActions = new List<ScheduledEventAction>();

    // Pools loaded flag
    private static bool poolsLoaded = false;

    /// <summary>
    /// Sets cheatVagrus when four conditions hold together: the build is a public test build, left
    /// Shift, left Control and Space are held, and the cursor lies within 20 pixels of the
    /// top-right corner. Input.mousePosition counts from the bottom-left, so both coordinates must
    /// exceed the screen size minus 20. Update calls this every frame.
    /// </summary>
    void CheckCheatClick()
    {
        if (build.IsPublicTest() && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Space) &&
            Input.mousePosition.x > Screen.width - 20 && Input.mousePosition.y > Screen.height - 20)
        {
            cheatVagrus = true;
        }
    }

    /// <summary>
    /// Reports the flag that CheckCheatClick sets.
    /// </summary>
    public bool IsVagrusCheat() => cheatVagrus;

    /// <summary>
    /// Keeps RGB and multiplies alpha by the factor, then clamps alpha to 0..1. For example, alpha
    /// 0.33 at opacity 2 gives 0.66, and alpha 0.8 at opacity 2 gives 1.6, which clamps to 1.
    /// </summary>
    public static Color ColorOpacity(Color color, float opacity = 1.0f)
    {
        return new Color(
            color.r,
            color.g,
            color.b,
            Mathf.Clamp(color.a * opacity, 0.0f, 1.0f)
        );
    }

    /// <summary>
    /// Looks only at the root objects of the active scene, so a child object with the same name is
    /// not found. The name must match exactly, case included.
    /// </summary>
    public static bool IsRootObjectExists(string name)
    {
        Scene scene = SceneManager.GetActiveScene();
        GameObject[] list = scene.GetRootGameObjects();
        foreach (GameObject go in list)
        {
            if (go.name == name) return true;
        }
        return false;
    }

    /// <summary>
    /// Any Relation value without a case yields an empty string.
    /// </summary>
    public static string GetRelationSign(Relation relation)
    {
        string str = "";

        switch (relation)
        {
            case Relation.Equal: str = "=="; break;
            case Relation.NotEqual: str = "!="; break;
            case Relation.Less: str = "<"; break;
            case Relation.LessOrEqual: str = "<="; break;
            case Relation.Greater: str = ">"; break;
            case Relation.GreaterOrEqual: str = ">="; break;
        }

        return str;
    }

    /// <summary>
    /// Only the keys script1 and script2 have fixed texts. Any other key comes back wrapped in
    /// question marks, so "foo" becomes "?foo?", which makes an unknown key visible in the output.
    /// </summary>
    public static string GetScriptText(string prop)
    {
        if (prop == "script1") return "Script Modified Text 1";
        if (prop == "script2") return "Script Modified Text 2";
        return "?" + prop + "?";
    }

    /// <summary>
    /// Turns each "#Name" of a codex entry into a link tag, matching the name case-insensitively.
    /// The text inside the tag keeps its original casing and drops the '#'. For example, with an
    /// entry named Ash whose ID is 7, "see #ash now" becomes "see " + opentag + "ash" + closetag +
    /// " now", where opentag carries link=codex_7. Every linked entry gets MarkAsAvailable(false).
    /// </summary>
    public static string MakeCodexLinks(string text)
    {
        string newtext = text;
        List<CodexEntry> entries = new List<CodexEntry>();
        entries.InsertRange(0, AirTableItem<CodexEntry>.GetAll()); // clone
        // The entries are copied into a new list before sorting, so the pool keeps its order.
        // Sorting longest name first lets a long name claim its text before a shorter name that is
        // its prefix can match there.
        entries.Sort((a, b) => b.GetName().Length.CompareTo(a.GetName().Length)); // sort by name length to find the longest match first

        foreach (CodexEntry entry in entries)
        {
            int length = entry.GetName().Length;
            string word = '#' + entry.GetName().ToLower();
            int start = 0;

            while (true)
            {
                // The search runs on a lowercased copy each time, because earlier insertions have
                // changed newtext. The index found is then applied to newtext itself.
                start = newtext.ToLower().IndexOf(word, start); // start word
                if (start == -1) break;
                // Checks the character right after the name. If it is a letter or digit, the hit
                // is part of a longer word, and the loop ends for this entry, so later occurrences
                // of the same entry in the text stay unlinked. A name that ends the text skips
                // this check.
                if (start + 1 + length < newtext.Length && String.IsAlphaNumeric(newtext[start + 1 + length])) break; // end word

                string opentag = "<color=" + VisualTweak.CodexLinkColor + "><link=codex_" + entry.ID + "><nobr>";
                string closetag = "</nobr></link></color>";
                int opentaglength = opentag.Length;
                int closetaglength = closetag.Length;

                // Insert link
                newtext = newtext.Substring(0, start)
                          + opentag
                          + newtext.Substring(start + 1, length)
                          + closetag
                          + newtext.Substring(start + 1 + length);

                // After the insertion, the text at start reads opentag + name + closetag with the
                // '#' gone. Advancing by those three lengths puts the next search just past the
                // closing tag, so the inserted link is never searched again.
                start += opentaglength + length + closetaglength;
                entry.MarkAsAvailable(false);
            }
        }

        return newtext;
    }

    // FormatText is the basic text formatter
    public static string FormatText(string text, bool makeCodexLinks = true)
    {
        // The input is read once, left to right. "**" toggles bold together with the tooltip
        // header size, a single "*" toggles bold, "/" toggles italic, and a backslash is output as
        // '/'. Tags still open at the end are not closed. For example, "*Hi* there" becomes
        // "<b>Hi</b>  there": the closing '*' is followed by a space, so an extra space is
        // appended, and the original space is then copied as well.
        StringBuilder formattedText = new StringBuilder(text.Length);

        // Comment
        int comment = text.IndexOf("//");
        // Everything from the first "//" onward is cut off, wherever it appears, and the remainder
        // is trimmed.
        if (comment >= 0) text = text.Substring(0, comment).Trim();

        // Text format
        bool bold = false;
        bool bold2 = false;
        bool italic = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // At the last character next is '\0', so a trailing '*' is always read as a single
            // star and never as "**".
            char next = i < text.Length - 1 ? text[i + 1] : '\0';

            // Examples:
            // *bold**
            // *bold* *bold*
            // /italic/
            // wrong io\/iow
            // bold*io\//*iow

            if (c == '*' && next == '*') // Strong
            {
                // The index is moved past the second star, so the pair is consumed in one step.
                formattedText.Append(bold2 ? "</size></b>" : "<b><size=" + VisualTweak.TooltipHeaderSize + "%>");
                bold2 = !bold2;
                i++;
            }
            else if (c == '*') // Bold
            {
                formattedText.Append(bold ? "</b>" : "<b>");
                // The space stays in the output twice: once here, right after the tag, and once
                // more when the loop reaches it as an ordinary character.
                if (next == ' ')
                {
                    // Solution for breaking the following space before open/close tag
                    formattedText.Append(' ');
                }
                bold = !bold;
            }
            else if (c == '/') // Italic
            {
                formattedText.Append(italic ? "</i>" : "<i>");
                if (next == ' ')
                {
                    // Solution for breaking the following space before open/close tag
                    formattedText.Append(' ');
                }
                italic = !italic;
            }
            else if (c == '\\') // Escape
            {
                formattedText.Append('/');
            }
            else
            {
                formattedText.Append(c);
            }
        }
        // When makeCodexLinks is false, the formatted text is returned without the codex pass.
        if (!makeCodexLinks) return formattedText.ToString();

        // Links
        return MakeCodexLinks(formattedText.ToString());
    }

    /// <summary>
    /// Multiplies the value by percent/100 and rounds with Mathf.RoundToInt, which sends exact
    /// halves to the even neighbour. For example, 15 at 50% gives 7.5, which rounds to 8, and 5 at
    /// 50% gives 2.5, which rounds to 2.
    /// </summary>
    public static int GetPercentOfValue(int val, int percent = 100)
    {
        return Mathf.RoundToInt(val * (percent / 100f));
    }

    /// <summary>
    /// The float overload rounds to a whole number as well. For example, 7 at 50% gives 3.5, which
    /// rounds to 4.
    /// </summary>
    public static float GetPercentOfValue(float val, float percent = 100f)
    {
        return Mathf.Round(val * (percent / 100f));
    }

    /// <summary>
    /// Prologue is checked before Vanilla. A build that is neither makes Exception log and throw,
    /// so Awake stops at this call and no further setup runs.
    /// </summary>
    protected virtual void LoadBuildConfig()
    {
        build = Build2.Load();

        gameMode = GameMode.Unknown;
        dlc = DLCVersion.Unknown;

        if (build.IsPrologue())
        {
            gameMode = GameMode.Prologue;
            dlc = DLCVersion.Vanilla;
        }
        else if (build.IsVanilla())
        {
            gameMode = GameMode.Vanilla;
            dlc = DLCVersion.Vanilla;
        }
        else
        {
            Exception("Invalid build: " + gameMode.ToString());
        }
    }

    public static bool IsPrologue() => gameMode == GameMode.Prologue;

    public static bool IsVanilla() => gameMode == GameMode.Vanilla;

    public static GameMode GetMode() => gameMode;

    public static void SetMode(GameMode mode) => gameMode = mode;

    /// <summary>
    /// Awake subscribes this to Application.logMessageReceived. It puts "!" and the log type in
    /// front of each Unity log message and appends the stack trace, so Unity warnings and errors
    /// reach the game console.
    /// </summary>
    protected void HandleLog(string logString, string stackTrace, LogType type)
    {
        Console.Debug("!" + type.ToString() + ": " + logString + "\n" + stackTrace);
    }

    /// <summary>
    /// Start schedules this to run first after 60 s and then every 300 s. Each run asks
    /// GalaxyManager to check its login again when an instance exists. It retries InitializeSteam
    /// when Steam is not up yet, and otherwise logs the Steam id and name.
    /// </summary>
    private void CheckPlatforms()
    {
        if (GalaxyManager.Instance) GalaxyManager.Instance.RepeatCheckLogin();
        if (!steamInitialized) InitializeSteam();
        else Console.Debug("id=" + Steamworks.SteamClient.SteamId + " name=" + Steamworks.SteamClient.Name);
    }

    /// <summary>
    /// Runs before any Update and sets up shared state. It assigns the static back-references
    /// first, then loads the build kind, because the test-component check reads build. Resources
    /// and pools load before Settings, and Settings before the preference copy and the subsystems
    /// that read it.
    /// </summary>
    void Awake()
    {
        #region BaseConfiguration

        // Forward unity logs to the console
        Application.logMessageReceived += HandleLog;

        // Loading phase; not playable
        phase = GamePhase.Loading;
        // Clearing the cached flag makes IsLightScene look again, since this Awake may belong to a
        // freshly loaded scene.
        lightSceneTested = false;

        // All custom functions
        game = this;

        // Base
        Caravan.game = this;
        // Each class listed here gets a static reference to this instance. Their code reaches
        // shared state through it, so these assignments must run before any of those objects does
        // work.
        Leader.game = this;
        Comitatus.game = this;
        BugReport.game = this;
        Console.game = this;
        Node.game = this;
        Region.game = this;
        Line.game = this;
        GameEvent.game = this;
        EventStep.game = this;
        Camp.game = this;
        CrewCombat.game = this;
        Scouting.game = this;
        Journal.game = this;
        Calendar.game = this;
        Tooltip.game = this;
        TextTemplate.game = this;
        Sound.game = this;
        Faction.game = this;
        FactionLocation.game = this;
        TradeTask.game = this;
        MercenaryTask.game = this;
        MercenaryTaskFlavorText.game = this;
        ExplorationTask.game = this;
        Perk.game = this;
        Achievement.game = this;

        // UI
        GameLogUI.game = this;
        CalendarUI.game = this;

        BaseUI.game = this;
        BaseUIEx.game = this;
        BaseUIExTab.game = this;
        UserInterfaceButton.game = this;
        UserInterfaceText.game = this;
        UserInterfaceScroll.game = this;
        UserInterfaceOption.game = this;
        StickyUI.game = this;
        MiniCaravanUI.game = this;
        PerkUI.game = this;
        LeaderUI.game = this;
        ChartUI.game = this;
        BookUI.game = this;
        CampFireUI.game = this;
        VagrusCreationUI.game = this;
        CampUI.game = this;
        GameOverUI.game = this;
        WinGameUI.game = this;
        TimeLimitUI.game = this;
        HeroSelectUI.game = this;
        TutorialUI.game = this;
        MarketQtyUI.game = this;
        MessageBoxUI.game = this;
        VagrusMessageBoxUI.game = this;
        HFResultUI.game = this;
        BigMessageBoxUI.game = this;
        MainMenuUI.game = this;
        ScoutUI.game = this;
        CrewCombatUI.game = this;
        PerkEntryUI.game = this;
        PerkButtonUI.game = this;
        PerkPerkButtonUI.game = this;
        TextInputUI.game = this;
        CrewCombatUI.game = this;
        CrewCombatFightUI.game = this;
        CrewCombatOpenUI.game = this;
        EquipmentHolder.game = this;
        ItemHolder.game = this;
        NewsHolder.game = this;
        RumorHolder.game = this;
        GearHolder.game = this;
        PassengerHolder.game = this;
        Cargo.game = this;
        TaskHolder.game = this;
        ButtonUI.game = this;

        // Load layout
        Map.mapHolder = GameObject.Find("MapHolder");
        // The scene must contain a root-level or active MapHolder. When it does not, Exception
        // throws and the rest of Awake is skipped.
        if (!Map.mapHolder)
        {
            Exception("MainScene/MapHolder not found");
            return;
        }

        // LoadBuildConfig must run before the build.IsTestEnabled() check below, because build is
        // null until it runs.
        LoadBuildConfig();

        if (build.IsTestEnabled())
        {
            console = gameObject.AddComponent(typeof(Console)) as Console;
            screenRecorder = gameObject.AddComponent(typeof(ScreenRecorder)) as ScreenRecorder;
            bugReport = gameObject.AddComponent(typeof(BugReport)) as BugReport;
        }

        Console.Debug("LogVersion1");

        // Load resources
        LoadResources();
        // PoolLoader.Load runs after LoadResources, so the AirTable and scene pools are already
        // filled when it starts.
        PoolLoader.Load();

        // Backup old data
        SaveGame.CopyOldData();

        // Settings (changeable options)
        settings = new Settings();
        settings.UpdateLoadingTipIndex();

        // Game Save Object
        saveGame = new SaveGame(this);

        // Set preferences
        test = settings.devSettings.test;
        // Copies the dev and public settings into the static preference fields. Later code reads
        // those fields rather than settings.
        showfps = settings.devSettings.showfps;
        tutorial = settings.devSettings.tutorial;
        customCursor = settings.pubSettings.customCursor;
        // Called right after customCursor is assigned, so the cursor matches the saved preference
        // from the first frame.
        UpdateCustomCursor();
        nodeTracking = settings.pubSettings.nodeTracking;
        instantMarch = settings.pubSettings.instantMarch;
        quickCamp = settings.pubSettings.quickCamp;
        animationEnabledCoC = settings.pubSettings.animationCoC;
        animationEnabledCrC = settings.pubSettings.animationCrC;
        easeScroll = settings.pubSettings.easeScroll;
        eventillustrationCamera = settings.pubSettings.eventIllustrationCamera;
        vsyncEnabled = settings.pubSettings.vsync;
        tooltipDelay = settings.pubSettings.tooltipDelay;
        easeSpeed = settings.pubSettings.easeSpeed;
        scrollSpeed = settings.pubSettings.scrollSpeed;
        cameraSpeed = settings.pubSettings.cameraSpeed;
        musicLoopDelay = settings.pubSettings.musicLoopDelay;
        gfxLevel = settings.pubSettings.gfxLevel;
        fontScale = settings.pubSettings.fontScale;
        tooltipShow = settings.pubSettings.tooltipShow;
        // Loads the saved bindings into Keybinding. GetKeyDownSafe(KeyType) and GetKeySafe depend
        // on them.
        Keybinding.Load(settings.pubSettings.keybindings);

        // Hero combat stuff
        HeroCombat.CombatSpeed = settings.pubSettings.combatClashSpeed;

        // Applies the freshly copied vsync and graphics values. UpdateGfxLevel turns gfxLevel into
        // gfxLevelInt here for the first time.
        UpdateVSync();
        UpdateGfxLevel();

        // UI scale
        UIScale = settings.devSettings.UIScale;

        #endregion

        #region GameConfiguration

        // Load the clickable map
        map = (Map)FindObjectOfType(typeof(Map));
        // FindObjectOfType expects a Map component in the scene. Without one, map is null and this
        // line throws.
        map.game = this;

        // Load the caravan
        caravan = gameObject.AddComponent(typeof(Caravan)) as Caravan;

        // Load the leader
        leader = gameObject.AddComponent(typeof(Leader)) as Leader;

        // Load the comitatus
        comitatus = gameObject.AddComponent(typeof(Comitatus)) as Comitatus;

        // Load sounds
        sound = gameObject.AddComponent(typeof(Sound)) as Sound;
        // Sound and caravan are added above, and their settings load now that both components
        // exist.
        sound.LoadSettings();
        caravan.LoadSettings();

        // Load save console rows
        if (console) console.LoadConsoleRows(settings.devSettings.consoleRows);

        // Load calendar
        calendar = new Calendar();

        // Load camp
        camp = new Camp();

        // Load crewcombat
        crewCombat = new CrewCombat();

        // Load scouting
        scouting = new Scouting();

        // Version
        if (build.IsTestEnabled() && settings.pubSettings.showVersion) ShowVersion();

        // Show intro
        playIntroVideo = !File.Exists(GetSkipIntroFile());

        // Skip update options
        Console.sendCrashReport = File.Exists(GetSendCrashFile());
        // Each option is a marker file: the file's presence alone sets the flag. The Toggle
        // methods create or delete the file, so the choice persists across runs.
        Console.sendStatReport = File.Exists(GetSendStatFile());

        #endregion
    }

    /// <summary>
    /// Marker paths under the data root. Only existence matters; the "1" written into them is never
    /// read here.
    /// </summary>
    private string GetSendCrashFile() => GeneralSettings.DataRoot() + "sendcrash";
    private string GetSendStatFile() => GeneralSettings.DataRoot() + "sendstat";
    private string GetSkipIntroFile() => GeneralSettings.DataRoot() + "skipintro";

    /// <summary>
    /// The flag is cleared first, so any failure leaves it false. Exceptions from SteamClient.Init
    /// are caught and logged with the app id. On success the flag is set, and achievement sync
    /// starts.
    /// </summary>
    private void InitializeSteam()
    {
        steamInitialized = false;
        try
        {
            Steamworks.SteamClient.Init(GeneralSettings.SteamAppId(), true);
            Console.Debug("Steam initialized");
            steamInitialized = true;
            Achievement.StartSync();
        }
        catch (Exception e)
        {
            Console.Debug("Cannot initialize steam for appid=" + GeneralSettings.SteamAppId() + " : " + e);
        }
    }

    /// <summary>
    /// Joins the build version from GeneralSettings and the static version string with a dot.
    /// </summary>
    public static string GetVersion() => GeneralSettings.FormatBuildVersion() + "." + version;

    /// <summary>
    /// The label canvas gets sortingOrder 32767, the highest value a Canvas accepts, so the version
    /// draws above every other canvas. The text component is kept in the static field that
    /// UpdateVersion writes each frame.
    /// </summary>
    public void ShowVersion()
    {
        // Add version layer
        versionLabel = Instantiate(Resources.Load("UI/Prefab/VersionLabel") as GameObject);
        versionLabelText = versionLabel.transform.Find("Holder/Version").GetComponent<TextMeshProUGUI>();
        versionLabel.GetComponent<Canvas>().sortingOrder = 32767;
    }

    /// <summary>
    /// The static versionLabelText reference is left as is. Once its object is destroyed, Unity's
    /// null test on it is false, so UpdateVersion stops writing to it.
    /// </summary>
    public void HideVersion()
    {
        if (versionLabel)
        {
            Destroy(versionLabel);
            versionLabel = null;
        }
    }

    private string versionStringCache = null;
    private bool versionStringIsTest = false;
    /// <summary>
    /// Rebuilds the cached string only when it is empty or when IsTest() has changed since the last
    /// build, so the per-frame call normally just reassigns the cached text. The version shows in
    /// red while testing is active and in white otherwise.
    /// </summary>
    private void UpdateVersion()
    {
        // Version string
        bool isTest = IsTest();
        if (string.IsNullOrEmpty(versionStringCache) || isTest != versionStringIsTest)
        {
            versionStringIsTest = isTest;
            versionStringCache = (isTest ? "<color=#f33>" : "<color=#fff>") + GetVersion() + "</color>\nPress F1 to report an issue";
        }
        if (versionLabelText) versionLabelText.text = versionStringCache;
    }

    /// <summary>
    /// The order matters. Fonts load first, then the pools. Icons and PostInit need the pools to be
    /// filled, and the input-cover prefab is loaded last.
    /// </summary>
    void LoadResources()
    {
        Console.Debug("LoadResources");

        // Fonts
        LoadFonts();

        // AirTable elements
        LoadAllPool();

        // Icons
        LoadIcons();

        // Calculations after loading
        PostInit();

        // Input Cover
        inputCoverPrefab = Resources.Load("UI/Prefab/InputCover") as GameObject;
    }

    /// <summary>
    /// Reloads the config on every call. On the first call it also loads the AirTable, scene and
    /// local pools and sets the static flag. Later calls reload only the scene pools for nodes,
    /// lines and regions, which are tied to the loaded scene, while the other pools persist.
    /// </summary>
    public static void LoadAllPool()
    {
        // Gameconfig object
        LoadAirTableConfig();

        if (!IsPoolsLoaded())
        {
            // Pool elements
            LoadAirTable();
            LoadScenePool();
            LoadLocalPool();

            // Pool loaded
            PoolsLoaded();
        }
        else
        {
            LoadScenePool();
        }
    }

    /// <summary>
    /// Runs after the pools are loaded, because it works on pool entries.
    /// </summary>
    static void PostInit()
    {
        // Calculate effectivechancemod for crew combat
        Goods.PostInit();
        Item.PostInit();
        Equipment.PostInit();
        Gear.PostInit();
    }

    /// <summary>
    /// Resources.Load returns null for a missing path, and the cast passes that null through, so a
    /// missing font gives a null field rather than an exception.
    /// </summary>
    void LoadFonts()
    {
        // Map fonts
        mapFontBold = (Font)Resources.Load("Fonts/Spectral/SpectralSC-SemiBold");
        mapFontRegular = (Font)Resources.Load("Fonts/Spectral/SpectralSC-Regular");
        gameFontRegular = (Font)Resources.Load("Fonts/CrimsonText/CrimsonText-Regular");
    }

    /// <summary>
    /// Each class loads its own icon sprites. The pools must already be filled, since icons belong
    /// to pool entries.
    /// </summary>
    public static void LoadIcons()
    {
        // Skill
        Skill.LoadIcons();

        // Goods
        Goods.LoadIcons();

        // Equipment
        Equipment.LoadIcons();

        // Gear
        Gear.LoadIcons();

        // Crew
        Crew.LoadIcons();

        // Passenger
        Passenger.LoadIcons();

        // Crewcircle icons
        CrewCircle.LoadIcons();

        // Faction icons
        Faction.LoadIcons();
    }

    // Game gonfig must be loaded first
    public static void LoadAirTableConfig()
    {
        // When the prefab or its GameConfig component is missing, config keeps its previous value,
        // which is null on a first run. GetChanceValue and GetChanceModValue read config.
        GameObject go = Resources.Load("AirTable/Config/GameConfig") as GameObject;
        if (go) config = go.GetComponent<GameConfig>();
    }

    // Giant AirTable resources loadings
    public static void LoadAirTable()
    {
        // Must be first for array class values
        Skill.LoadPool();
        EffectProp.LoadPool();

        // Must be first for instantiation
        Character.LoadPool();
        LocalSkill.LoadPool();
        LocalCharacter.LoadPool();
        LocalCombatBack.LoadPool();
        CharacterPhase.LoadPool();

        // Must be second
        CombatTemplate.LoadPool();
        CrewCombatTemp.LoadPool();
        CrewCombatAttribute.LoadPool();
        CrewCombatAction.LoadPool();
        Perk.LoadPool();
        Crew.LoadPool();
        Equipment.LoadPool();
        Status.LoadPool();
        Goods.LoadPool();
        Gear.LoadPool();
        Item.LoadPool();
        Passenger.LoadPool();
        Rumor.LoadPool();
        FactionLocation.LoadPool();
        Faction.LoadPool();
        TradeTask.LoadPool();
        MercenaryTask.LoadPool();
        MercenaryTaskFlavorText.LoadPool();
        ExplorationTask.LoadPool();
        Container.LoadPool();

        // Must be before some other type
        Initial.LoadPool();
        CodexEntryTable.LoadPool();
        CodexTag.LoadPool();
        Impact.LoadPool();
        Tutorial.LoadPool();
        Tooltip.LoadPool();
        TextTemplate.LoadPool();
        GeneratedName.LoadPool();
        Method.LoadPool();
        Effect.LoadPool();
        Dependency.LoadPool();
        Property.LoadPool();
        SourceLevel.LoadPool();

        // Must be before native achievements
        Achievement.LoadPool();
    }

    // These elements won't be destroyed when you leave the scene
    public static void LoadLocalPool()
    {
        // Other local stuff like background
        Background.LoadPool(); // one element
        // LoadAllPool loads these on its first call only, together with the AirTable pools, so
        // they persist across scene reloads.
        CombatBack.LoadPool(); // background for the matrix combat
    }

    /// <summary>
    /// The existing comments give the order: Node first, Line next because it needs Node, and
    /// Region last.
    /// </summary>
    public static void LoadScenePool()
    {
        // Node must be loaded before region
        Node.LoadPool();

        // Line needs Node
        Line.LoadPool();

        Region.LoadPool();
    }

    /// <summary>
    /// GameEvent.stack works as a stack held in a list. The last element is the active event and
    /// the first is the root, so any entry at all means an event is active.
    /// </summary>
    public bool IsActiveEvent() => GameEvent.stack.Count > 0;

    /// <summary>
    /// Returns the top of the event stack, or null when the stack is empty.
    /// </summary>
    public static GameEvent GetActiveEvent()
    {
        if (GameEvent.stack.Count == 0) return null;
        return GameEvent.stack[GameEvent.stack.Count - 1];
    }

    /// <summary>
    /// Returns the bottom of the event stack, the event that started the chain, or null when the
    /// stack is empty.
    /// </summary>
    public static GameEvent GetRootEvent()
    {
        if (GameEvent.stack.Count == 0) return null;
        return GameEvent.stack[0];
    }

    /// <summary>
    /// herocombat is set by StartHeroCombat and cleared by ExitHeroCombat, so this is true between
    /// those two calls.
    /// </summary>
    public bool IsActiveHeroCombat() => herocombat != null;

    /// <summary>
    /// Caches whether an active object named LIGHT-SCENE exists. Later calls reuse the cached
    /// answer unless force is true. GameObject.Find ignores inactive objects, so a disabled marker
    /// reads as absent.
    /// </summary>
    public static bool IsLightScene(bool force = false)
    {
        if (!force && lightSceneTested) return lightScene;

        lightSceneTested = true;
        lightScene = (GameObject.Find("LIGHT-SCENE") ? true : false);
        return lightScene;
    }

    /// <summary>
    /// A light scene never loads sounds. The SFX and master mute switches are honoured only when
    /// IsTest() is true, so in a normal run this is true outside a light scene even with sound
    /// muted.
    /// </summary>
    public static bool IsNeedLoadSounds()
    {
        if (IsLightScene()) return false;
        if (IsTest())
        {
            if (game.sound.IsSfxMuted()) return false;
            if (game.sound.IsMasterMuted()) return false;
        }
        return true;
    }

    /// <summary>
    /// Same rule as IsNeedLoadSounds, applied to music: the mute switches count only in test mode,
    /// and a light scene never plays music.
    /// </summary>
    public static bool IsNeedPlayMusic()
    {
        if (IsLightScene()) return false;
        if (IsTest())
        {
            if (game.sound.IsMusicMuted()) return false;
            if (game.sound.IsMasterMuted()) return false;
        }
        return true;
    }

    /// <summary>
    /// Captures a new key binding while Keybinding.IsListening is set, storing keys in
    /// Keybinding.LastPressed. A command key pressed first moves PressIndex to 1 and keeps
    /// listening, so holding Control and then pressing S stores [LeftControl, S]. A plain key or a
    /// mouse release ends listening. Releasing the command key before a second key ends listening
    /// with only the first slot filled.
    /// </summary>
    void OnGUI()
    {
        if (Keybinding.IsListening && Event.current != null)
        {
            if (Event.current.type == EventType.KeyDown)
            {
                // Ignores KeyCode.None. It also ignores a second slot that would repeat the first
                // key and a forbidden key in the first slot, so these never reach LastPressed.
                if (Event.current.keyCode == KeyCode.None) return;
                if (Keybinding.PressIndex > 0 && Event.current.keyCode == Keybinding.LastPressed[0]) return;
                if (Keybinding.PressIndex == 0 && Keybinding.ForbiddenKeys.Contains(Event.current.keyCode)) return;

                Keybinding.LastPressed[Keybinding.PressIndex] = Event.current.keyCode;
                // A command key in the first slot moves to the second slot. Any other key finishes
                // the capture, and resetting FramesPassed keeps that key from also firing an
                // action (see GetKeyDownSafe(KeyType)).
                if (Keybinding.CommandKeys.Contains(Event.current.keyCode) && Keybinding.PressIndex == 0) Keybinding.PressIndex++;
                else
                {
                    Keybinding.IsListening = false;
                    Keybinding.PressIndex = 0;
                    Keybinding.FramesPassed = 0;
                }
            }
            else if (Event.current.type == EventType.MouseUp)
            {
                int button = Event.current.button;
                // Builds the KeyCode by name from the button index, so button 1 becomes
                // KeyCode.Mouse1.
                KeyCode mouseButton = (KeyCode)Enum.Parse(typeof(KeyCode), "Mouse" + button);
                if (Keybinding.PressIndex == 0 && Keybinding.ForbiddenKeys.Contains(mouseButton)) return;

                Keybinding.LastPressed[Keybinding.PressIndex] = mouseButton;
                Keybinding.IsListening = false;
                Keybinding.PressIndex = 0;
                Keybinding.FramesPassed = 0;
            }
            else if (Event.current.type == EventType.KeyUp && Keybinding.CommandKeys.Contains(Event.current.keyCode) && Keybinding.PressIndex > 0)
            {
                // The command key was released before a second key came, so capture ends with only
                // LastPressed[0] set.
                Keybinding.PressIndex = 0;
                Keybinding.IsListening = false;
                Keybinding.FramesPassed = 0;
            }
        }

        // In test-enabled builds the debug trace is drawn in the top-right corner every GUI pass.
        if (build.IsTestEnabled())
        {
            Trace.Show("topright");
        }
    }

    /// <summary>
    /// StartHeroCombat saves the camera, and ExitHeroCombat restores it on its normal path.
    /// </summary>
    public void SaveCamera() => backupCamera.Save();
    public void RestoreCamera() => backupCamera.Restore();

    public static bool IsCustomCursor() => customCursor;
    public static bool IsNodeTracking() => nodeTracking;
    public static bool IsInstantMarch() => instantMarch;
    public static bool IsQuickCamp() => quickCamp;
    public static bool IsAnimationEnabledCoC() => animationEnabledCoC;
    public static bool IsAnimationEnabledCrC() => !animationEnabledCrC;
    public static bool IsEaseScrollEnabled() => easeScroll;
    public int GetEventillustrationCamera() => eventillustrationCamera;

    /// <summary>
    /// The cursor size is a multiple of 10 picked from the screen height, then clamped between 20
    /// and 50. For example, a height of 1080 gives 1080/40 = 27, which becomes 2 after integer
    /// division by 10 and 20 after multiplying back, so the asset is "cursor20". A height of 1440
    /// gives 36 and "cursor30". A height of 720 gives 10, which clamps to 20, and 2400 gives 60,
    /// which clamps to 50.
    /// </summary>
    static string GetCursorAssetName()
    {
        // Terminology here:
        // customCursorQuantum: a quantum of height pixels used to select the right resolution for custom cursor
        // customCursorMinSize: the minimum number of quantums for custom cursor
        // customCursorMaxSize: the maximum number of quantums for custom cursor
        // customCursorResolution: selected number of quantums for the given resolution

        int customCursorQuantum = 10; // quantum of 10 for each resolution asset (e.g. "cursor20", "cursor30")
        int customCursorMinSize = 20;
        int customCursorMaxSize = 50;

        int customCursorResolution = Screen.height / 40 / customCursorQuantum * customCursorQuantum; // automatic selection
        if (customCursorResolution < customCursorMinSize) customCursorResolution = customCursorMinSize;
        else if (customCursorResolution > customCursorMaxSize) customCursorResolution = customCursorMaxSize;

        // Logs only when Console.game has been assigned, which happens in Awake, because
        // Console.Debug may need it.
        if (Console.game != null) Console.Debug("Custom cursor size " + customCursorResolution);
        return "cursor" + customCursorResolution;
    }

    /// <summary>
    /// With the custom cursor on, the asset named by GetCursorAssetName is loaded from UI/, falling
    /// back to "noimage". The hotspot is the texture's top-left corner. Linux uses CursorMode.Auto
    /// and other systems use ForceSoftware. With the custom cursor off, a null texture restores the
    /// system cursor.
    /// </summary>
    public static void UpdateCustomCursor()
    {
        if (customCursor)
        {
            string customCursorAssetName = GetCursorAssetName();
            Cursor.SetCursor(LoadTexture("UI/", customCursorAssetName), Vector2.zero, IsLinux() ? CursorMode.Auto : CursorMode.ForceSoftware);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    /// <summary>
    /// All four pools are looked up. When the uid is found in more than one, goods wins, then
    /// equipment, then item, then gear. withType appends the kind in parentheses, and an unknown
    /// uid gives "?".
    /// </summary>
    public static string GetWareName(string uid, bool withType = false)
    {
        Goods goods = Goods.FindByUID(uid);
        Equipment equipment = Equipment.FindByUID(uid);
        Item item = Item.FindByUID(uid);
        Gear gear = Gear.FindByUID(uid);
        if (goods) return goods.GetName() + (withType ? " (Goods)" : "");
        if (equipment) return equipment.GetName() + (withType ? " (Equipment)" : "");
        if (item) return item.GetName() + (withType ? " (Item)" : "");
        if (gear) return gear.GetName() + (withType ? " (Gear)" : "");

        return "?";
    }

    // Update node tracking things (for example chart)
    public void UpdateNodeTracking() => Node.UpdateNodeImages();

    // Update animations if we cannot wait to other updates
    public void UpdateAnimation() => caravan.InvalidateUI();

    // Set new VSyncCount to influence framerate (0 = disabled, 1 = enabled)
    public void UpdateVSync()
    {
        // vSyncCount 1 syncs to every refresh and 0 turns syncing off. The frame-rate cap from
        // VisualTweak is applied on both paths.
        QualitySettings.vSyncCount = (vsyncEnabled ? 1 : 0);
        Application.targetFrameRate = VisualTweak.FrameRateLimit;
    }

    // Update easing scrolling inside dropdown menus
    public void UpdateEaseScroll()
    {
        // None
    }

    /// <summary>
    /// The Toggle methods share one order: flip the static flag, apply it to the running game, then
    /// persist it through settings.
    /// </summary>
    public void ToggleCustomCursor()
    {
        customCursor = !customCursor;
        UpdateCustomCursor();
        settings.SetCustomCursor(customCursor);
    }

    public void ToggleNodeTracking()
    {
        nodeTracking = !nodeTracking;
        UpdateNodeTracking();
        settings.SetNodeTracking(nodeTracking);
    }

    public void ToggleAnimation()
    {
        animationEnabledCoC = !animationEnabledCoC;
        UpdateAnimation();
        settings.SetCoCAnimation(animationEnabledCoC);
    }

    public void ToggleEaseScroll()
    {
        easeScroll = !easeScroll;
        UpdateEaseScroll();
        settings.SetEaseScroll(easeScroll);
    }

    public void UpdateLoadingTipIndex() => settings.UpdateLoadingTipIndex();

    public float GetEaseSpeed() => easeSpeed;
    public float GetScrollSpeed() => scrollSpeed;
    public float GetCameraSpeed() => cameraSpeed;
    public float GetMusicLoopDelay() => musicLoopDelay;
    public float GetGfxLevel() => gfxLevel;
    /// <summary>
    /// Compares against the integer level computed by UpdateGfxLevel, so IsGfxLevel(2) holds at
    /// level 2 and above.
    /// </summary>
    public bool IsGfxLevel(int level) => gfxLevelInt >= level;

    /// <summary>
    /// A linear map from the 0..1 slider to the GeneralSettings ease range: min + easeSpeed × (max
    /// − min). With an example min of 1 and max of 5, a slider at 0.25 gives 2.
    /// </summary>
    public float GetEaseSpeedRange() => (GeneralSettings.EaseMinSpeed + (easeSpeed) * (GeneralSettings.EaseMaxSpeed - GeneralSettings.EaseMinSpeed));
    /// <summary>
    /// Mirrors the range value inside the same bounds. With the example above, 1 + 5 − 2 gives 4,
    /// so a fast ease setting maps to a slow value here.
    /// </summary>
    public float GetEaseSpeedInverse() => (GeneralSettings.EaseMinSpeed + GeneralSettings.EaseMaxSpeed - GetEaseSpeedRange());
    /// <summary>
    /// The floor of 0.01 keeps event scrolling moving when the slider is at zero.
    /// </summary>
    public float GetEventScrollSpeed() => Mathf.Max(0.01f, scrollSpeed);

    public void SetEaseSpeed(float spd) => easeSpeed = spd;
    public void SetScrollSpeed(float spd) => scrollSpeed = spd;
    public void SetCameraSpeed(float spd) => cameraSpeed = spd;
    /// <summary>
    /// Resets regionMusic.playAgainMusicTime only when the delay actually changes. Moving the
    /// slider to a new value therefore cancels the pending replay time, while setting the same
    /// value leaves it alone.
    /// </summary>
    public void SetMusicLoopDelay(float delay)
    {
        if (delay != musicLoopDelay) game.caravan.regionMusic.playAgainMusicTime = 0;
        musicLoopDelay = delay;
    }
    /// <summary>
    /// The integer level is recomputed right away, so IsGfxLevel reflects the new value at once.
    /// </summary>
    public void SetGfxLevel(float level) { gfxLevel = level; UpdateGfxLevel(); }

    /// <summary>
    /// The cast truncates toward zero. With an example range of 0 to 3, a slider at 0.9 gives 2.7,
    /// so the level is 2.
    /// </summary>
    private void UpdateGfxLevel() => gfxLevelInt = (int)(GeneralSettings.MinimumGfxLevel + gfxLevel * (GeneralSettings.MaximumGfxLevel - GeneralSettings.MinimumGfxLevel));

    /// <summary>
    /// Maps the slider into the GeneralSettings music-delay range, multiplies by 60 and truncates.
    /// A random factor between 0.8 and 1.2 is then applied, with a floor of 3. For example, a
    /// mapped value of 2 gives 120, and after the random factor the result lies between about 96
    /// and 144.
    /// </summary>
    public int GetMusicLoopDelayRange()
    {
        float r = (int)(60 * (GeneralSettings.MinimumMusicLoopDelay + (musicLoopDelay) * (GeneralSettings.MaximumMusicLoopDelay - GeneralSettings.MinimumMusicLoopDelay))); // min - max
        // The random factor makes each replay wait differ a little, so two calls with the same
        // settings can return different delays.
        r *= GetFloatRandom(0.8f, 1.2f);
        if (r < 3) r = 3f;
        return (int)r;
    }

    public float GetTooltipDelay() => tooltipDelay;

    public void SetTooltipDelay(float delay) => tooltipDelay = delay;

    public float GetFontScale() => fontScale;
    /// <summary>
    /// fontScale is an offset from 100%, so 0.25 gives 125 and 0 gives 100.
    /// </summary>
    public int GetFontScalePercent() => (int)(100 * (1 + GetFontScale()));
    public void SetFontScale(float scale) => fontScale = scale;

    /// <summary>
    /// A linear map from the 0..1 scale into the GeneralSettings font-size range, rounded to the
    /// nearest integer.
    /// </summary>
    public int GetFontSize() => Mathf.RoundToInt(GeneralSettings.MinFontSize + fontScale * (GeneralSettings.MaxFontSize - GeneralSettings.MinFontSize));

    public void SetTooltipShow(bool show) => tooltipShow = show;
    public bool IsTooltipShow() => tooltipShow;

    /// <summary>
    /// Input counts as disabled while a help screen is open, while an active hero combat refuses
    /// input, or while the campfire UI blocks input. It reads game.caravan, so it must not run
    /// before Awake has created the caravan.
    /// </summary>
    public static bool IsInputDisabled()
    {
        if (game.caravan.IsOpenHelpScreen()) return true;
        if (game.herocombat && !game.herocombat.IsInputEnabled()) return true;
        if (game.caravan.campFireUI && game.caravan.campFireUI.IsInputDisabled()) return true;
        return false;
    }

    /// <summary>
    /// A stricter block than IsInputDisabled. The campfire UI can block everything, and the
    /// disclaimer screen counts as well for as long as it exists.
    /// </summary>
    public static bool IsAllInputDisabled()
    {
        if (game.caravan.campFireUI && game.caravan.campFireUI.IsAllInputDisabled()) return true;
        if (game.disclaimerInstance) return true;
        return false;
    }

    /// <summary>
    /// Returns false while input is disabled, even when a Shift key is physically held, so
    /// shift-modified actions stay blocked too.
    /// </summary>
    public static bool IsShiftKey()
    {
        if (IsInputDisabled()) return false;
        if (Input.GetKey(KeyCode.LeftShift)) return true;
        if (Input.GetKey(KeyCode.RightShift)) return true;
        return false;
    }

    public static bool IsCtrlKey()
    {
        if (IsInputDisabled()) return false;
        if (Input.GetKey(KeyCode.LeftControl)) return true;
        if (Input.GetKey(KeyCode.RightControl)) return true;
        return false;
    }

    /// <summary>
    /// Checks the CloseUI binding through GetKeyDownSafe(KeyType). On a hit it collapses every open
    /// dropdown before returning true, so closing a menu never leaves a dropdown list behind.
    /// </summary>
    public static bool IsEscapeSafe(bool alsoRightClick = true, bool checkIfDisabled = true)
    {
        if (checkIfDisabled && IsInputDisabled()) return false;

        if (GetKeyDownSafe(KeyType.CloseUI))
        {
            DropDownUI.CollapseAll();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps 0..9 to the keypad keys. Any other number, or disabled input, gives KeyCode.None, which
    /// no real press matches.
    /// </summary>
    public static KeyCode GetKeypadKeyCode(int key)
    {
        if (IsInputDisabled()) return KeyCode.None;

        switch (key)
        {
            case 0: return KeyCode.Keypad0;
            case 1: return KeyCode.Keypad1;
            case 2: return KeyCode.Keypad2;
            case 3: return KeyCode.Keypad3;
            case 4: return KeyCode.Keypad4;
            case 5: return KeyCode.Keypad5;
            case 6: return KeyCode.Keypad6;
            case 7: return KeyCode.Keypad7;
            case 8: return KeyCode.Keypad8;
            case 9: return KeyCode.Keypad9;
        }

        return KeyCode.None;
    }

    public static bool IsCloseSafe(bool checkIfDisabled = true) => IsEscapeSafe(true, checkIfDisabled);

    /// <summary>
    /// keyDownFrame is shared by this overload and the KeyCode one. The first call in a frame that
    /// sees its key pressed wins, and any other check through either overload in the same frame
    /// returns false. A hit also calls InvalidateUI on the caravan.
    /// </summary>
    public static bool GetKeyDownSafe(string key, bool checkIfDisabed = true)
    {
        if (checkIfDisabed && IsInputDisabled()) return false;

        if (Input.GetKeyDown(key) && keyDownFrame != Time.frameCount)
        {
            // Refresh the UI frame to avoid double action / repeated on one State Change (i.e.: on holding down key scheduler)
            keyDownFrame = Time.frameCount;

            // Call InvalidateUI() to avoid double event fire up
            game.caravan.InvalidateUI();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same frame guard as the string overload, sharing the same keyDownFrame. Two different keys
    /// pressed in one frame therefore pass only one check.
    /// </summary>
    public static bool GetKeyDownSafe(KeyCode keyCode, bool checkIfDisabed = true)
    {
        if (checkIfDisabed && IsInputDisabled()) return false;

        if (Input.GetKeyDown(keyCode) && keyDownFrame != Time.frameCount)
        {
            // Refresh the UI frame to avoid double action / repeated on one State Change (i.e.: on holding down key scheduler)
            keyDownFrame = Time.frameCount;

            // Call InvalidateUI() to avoid double event fire up
            game.caravan.InvalidateUI();
            return true;
        }
        return false;
    }

    // Use it for same action invoked with KeyCode and number (or more keys)
    public static bool GetKeyDownSafe(KeyType type, bool checkIfDisabed = true)
    {
        // Cheap early exits come first. The method returns false when nothing was pressed this
        // frame, when keybindings are disabled, or when input is blocked. It also returns false
        // while a key is being captured or within two frames after a capture ends, so the captured
        // key does not trigger an action.
        if (!Input.anyKeyDown) return false;

        if (!Keybinding.IsEnabled) return false;
        if (checkIfDisabed && IsInputDisabled()) return false;

        // FramesPassed is reset when a capture ends, and Update increments it only while the main
        // menu is open.
        if (Keybinding.IsListening || Keybinding.FramesPassed <= 2) return false; // skip lingering repeated key pressing

        bool use = false;

        KeyCode[] keyCodes;

        // Dynamic
        keyCodes = Keybinding.GetKeyCode(type, true); // dynamic
        // A binding is either [key] or [commandKey, key]. If a command key is held, the binding
        // must start with it: [LeftControl, S] fires on S with Control held, while [S] breaks at
        // once, so Control+S never also fires plain S. With no command key held, a two-key binding
        // breaks at its second slot. A binding whose first key is Mouse0 is never matched.
        for (int i = 0; i < keyCodes.Length; i++)
        {
            // Skip bad userdata
            if (!use && heldDownKey != KeyCode.None && heldDownKey != keyCodes[i])
            {
                // Wrong position -> skip others
                break;
            }

            if (!use && heldDownKey != KeyCode.None && heldDownKey == keyCodes[i])
            {
                use = true;
            }
            else
            {
                // The second slot is reached only after a matching held command key. A binding
                // whose first slot is Mouse0 breaks here, so a left click never triggers a key
                // binding.
                if ((i > 0 && !use) || (i == 0 && keyCodes[i] == KeyCode.Mouse0))
                {
                    // Wrong key combination -> skip others
                    break;
                }

                if (Input.GetKeyDown(keyCodes[i]))
                {
                    return true;
                }
            }
        }

        // Non-Dynamic
        use = false;
        // The dynamic binding did not fire, so the static binding is tried with the same rules.
        // use is reset first so that the state from the first loop does not carry over.
        keyCodes = Keybinding.GetKeyCode(type, false);
        for (int i = 0; i < keyCodes.Length; i++)
        {
            // Skip bad userdata
            if (!use && heldDownKey != KeyCode.None && heldDownKey != keyCodes[i])
            {
                // Wrong position -> skip others
                break;
            }

            if (!use && heldDownKey != KeyCode.None && heldDownKey == keyCodes[i])
            {
                use = true;
            }
            else
            {
                if ((i > 0 && !use) || (i == 0 && keyCodes[i] == KeyCode.Mouse0))
                {
                    // Wrong key combination -> skip others
                    break;
                }

                if (Input.GetKeyDown(keyCodes[i]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    // Use it for same action invoked with KeyCode and number (or more keys)
    public static bool GetKeySafe(KeyType type, bool checkIfDisabed = true)
    {
        // Same matching rules as GetKeyDownSafe(KeyType), but it uses Input.anyKey and
        // Input.GetKey, so it stays true for every frame the bound key is held.
        if (!Input.anyKey) return false;

        if (!Keybinding.IsEnabled) return false;
        if (checkIfDisabed && IsInputDisabled()) return false;

        if (Keybinding.IsListening || Keybinding.FramesPassed <= 2) return false; // skip lingering repeated key pressing

        bool use = false;

        KeyCode[] keyCodes;

        // Dynamic
        keyCodes = Keybinding.GetKeyCode(type, true); // dynamic
        for (int i = 0; i < keyCodes.Length; i++)
        {
            // Skip bad userdata
            if (!use && heldDownKey != KeyCode.None && heldDownKey != keyCodes[i])
            {
                // Wrong position -> skip others
                break;
            }

            if (!use && heldDownKey != KeyCode.None && heldDownKey == keyCodes[i])
            {
                use = true;
            }
            else
            {
                if ((i > 0 && !use) || (i == 0 && keyCodes[i] == KeyCode.Mouse0))
                {
                    // Wrong key combination -> skip others
                    break;
                }

                if (Input.GetKey(keyCodes[i]))
                {
                    return true;
                }
            }
        }

        // Non-Dynamic
        use = false;
        keyCodes = Keybinding.GetKeyCode(type, false);
        for (int i = 0; i < keyCodes.Length; i++)
        {
            // Skip bad userdata
            if (!use && heldDownKey != KeyCode.None && heldDownKey != keyCodes[i])
            {
                // Wrong position -> skip others
                break;
            }

            if (!use && heldDownKey != KeyCode.None && heldDownKey == keyCodes[i])
            {
                use = true;
            }
            else
            {
                if ((i > 0 && !use) || (i == 0 && keyCodes[i] == KeyCode.Mouse0))
                {
                    // Wrong key combination -> skip others
                    break;
                }

                if (Input.GetKey(keyCodes[i]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps its own frame guard, mouseDownFrame, separate from the key guard, so one click passes
    /// one check per frame. Unlike the key overloads, it does not invalidate the caravan UI.
    /// </summary>
    public static bool GetMouseDownSafe(int button = 0)
    {
        if (IsInputDisabled()) return false;

        if (Input.GetMouseButtonDown(button) && mouseDownFrame != Time.frameCount)
        {
            // Refresh the UI frame to avoid double action / repeated on one State Change (i.e.: on holding down key scheduler)
            mouseDownFrame = Time.frameCount;
            return true;
        }

        return false;
    }

    // Easy drag detection
    public static bool IsDrag()
    {
        // Returns false while input is disabled, and in that case the button state is not updated
        // either.
        if (IsInputDisabled()) return false;

        bool b = Input.GetMouseButton(0);
        // On the press edge, dragFrame is set to the next frame. The method then returns true in
        // the press frame and the one after it, and false while the button stays held after that.
        // For example, a press in frame 10 reports true in frames 10 and 11 and false from frame
        // 12 on.
        if (b && !dragButton) dragFrame = Time.frameCount + 1;
        dragButton = b;
        return Time.frameCount <= dragFrame;
    }

    /// <summary>
    /// Creates the screen inactive with its holder at 0.85 alpha and records the start time.
    /// UpdateCombatLoadingScreen switches it on after the delay, so a fast load never shows it. If
    /// a screen already exists, the call does nothing.
    /// </summary>
    public void ShowCombatLoadingScreen()
    {
        if (!combatLoading)
        {
            // Add screen
            combatLoading = Instantiate(Resources.Load("Combat/UI/Prefab/CombatLoading") as GameObject);
            combatLoading.transform.Find("Holder").GetComponent<CanvasGroup>().alpha = 0.85f;

            // Hide screen
            combatLoading.SetActive(false);
            combatLoadingStart = Time.time;
        }
    }

    /// <summary>
    /// Once the screen has appeared, it is kept up until LoadingScreenDuration has passed since it
    /// appeared. For example, with a delay of 0.5 s and a duration of 2 s, finishing 1.5 s after
    /// creation gives time 1 and a wait of 1 s. A screen that never appeared is destroyed at once.
    /// </summary>
    public void DestroyCombatLoadingScreen()
    {
        // Calculate remaining time
        float time = Time.time - combatLoadingStart - CombatTweak.LoadingScreenDelay;

        // Calculate loading screen duration
        float duration = time > 0 ? CombatTweak.LoadingScreenDuration - time : 0.0f;
        // Time past the duration gives a negative value, which is clamped to zero so the screen
        // goes immediately. The Invoke below calls DestroyCombatLoading by name, so renaming that
        // method breaks it without a compile error.
        if (duration < 0) duration = 0f;

        // Wait for it
        Invoke("DestroyCombatLoading", duration);
    }

    /// <summary>
    /// Does nothing if the screen is already gone. This makes the delayed call harmless when the
    /// screen was removed in another way.
    /// </summary>
    private void DestroyCombatLoading()
    {
        if (!combatLoading) return;

        Destroy(combatLoading);
        combatLoading = null;
    }

    /// <summary>
    /// Sets the phase to HeroCombat, ending the LoadingCombat phase that StartHeroCombat set.
    /// </summary>
    public void CombatSceneLoaded() => phase = GamePhase.HeroCombat;

    /// <summary>
    /// Called every Update. The screen is hidden until LoadingScreenDelay has passed, and after
    /// that it is shown with an animated text.
    /// </summary>
    private void UpdateCombatLoadingScreen()
    {
        if (!combatLoading) return;

        // Calculate remaining time
        float time = Time.time - combatLoadingStart;

        // Switch visibility by time passed
        bool shouldShow = time > CombatTweak.LoadingScreenDelay;
        // The active state follows elapsed time on every call, so the screen appears without any
        // other code having to switch it on.
        combatLoading.SetActive(shouldShow);
        if (!shouldShow) return;

        // Update combat loading screen
        GameObject holderSelf = combatLoading.transform.Find("Holder").gameObject;
        GameObject skullImage = holderSelf.transform.Find("Back/Skull").gameObject;
        TextMeshProUGUI loadingText = holderSelf.transform.Find("Back/LoadingText").GetComponent<TextMeshProUGUI>();

        // Animate text
        int numpoint = (int)time;
        // One dot per whole second since creation, not since the screen appeared. For example, 2.7
        // s gives "Loading..".
        string text = "Loading";
        for (int i = 0; i < numpoint; i++) text += ".";
        loadingText.text = text;
    }

    /// <summary>
    /// Order matters here. The phase is set first, then the UI is hidden or saved, the wrapped
    /// callback is stored, the map panels close, the loading screen and camera are prepared, and
    /// finally the HeroCombat component is added and configured.
    /// </summary>
    public void StartHeroCombat(System.Action combatCallback = null, CombatTemplate enemyTemplate = null, CombatTemplate playerTemplate = null, CombatBack combatBack = null, int combatDeployMax = 0)
    {
        phase = GamePhase.LoadingCombat;

        Console.Debug("StartHeroCombat() enemy=" + (enemyTemplate ? enemyTemplate.GetName() : "null") + " player=" + (playerTemplate ? playerTemplate.GetName() : "null") + " backgnd=" + (combatBack ? combatBack.GetName() : "null"));

        // Close UI
        if (crewCombat.IsRunning())
        {
            // Hide all UI if we are in CrewCombat
            // (not so fast! because we have screen after firing)
            caravan.ShowAllUI(false);
            // During crew combat the UI is only hidden, not closed, so crew combat can continue
            // with its own screens once hero combat returns.
            if (BaseUIEx.Instance != null && BaseUIEx.Instance.gameObject.activeInHierarchy) BaseUIEx.Instance.gameObject.SetActive(false);
        }
        else
        {
            // Close all UI
            caravan.storedUIs.Clear();
            // Outside crew combat, the list of open UIs is recorded and saved before everything
            // closes. The wrapped callback reloads them after combat.
            caravan.storedUIs.AddRange(caravan.GetAllUI(false));
            caravan.SaveAllUI(false);
            caravan.CloseAllUI();
        }
        // Inside the lambda, combatCallback is the method parameter, while this.combatCallback is
        // the field that receives the lambda. The wrapper reloads the UI, clears storedUIs, and
        // then calls the caller's callback if one was given.
        this.combatCallback = () =>
        {
            caravan.LoadAllUI();
            caravan.storedUIs.Clear();
            if (combatCallback != null) combatCallback();
        };

        // Close circle UI
        map.ShowMapCodex(false);
        map.ShowMapJournal(false);
        map.ShowMapChart(false);
        map.ShowMapLeader(false);
        caravan.ShowCalendarUI(false);

        // Add Combat loading screen
        ShowCombatLoadingScreen();

        // Save camera
        SaveCamera();

        // Create HeroCombat object; this one starts the scene
        combatResult = CombatResult.Waiting;
        // AddComponent runs HeroCombat's Awake straight away. The deploy limit, templates and
        // background set below are therefore visible only to HeroCombat code that runs later, such
        // as its Start.
        herocombat = gameObject.AddComponent(typeof(HeroCombat)) as HeroCombat;
        herocombat.game = this;

        // Set max deploy
        herocombat.deployMax = combatDeployMax;

        // Set enemy template
        herocombat.enemyTemplate = enemyTemplate;
        herocombat.playerTemplate = playerTemplate;
        herocombat.combatBack = combatBack;
    }

    /// <summary>
    /// Resets combatResult before handing the choice and event to CrewCombat.Begin.
    /// </summary>
    public void StartCrewCombat(ChoiceCrewCombat choiceCrewCombat, GameEvent gameEvent)
    {
        combatResult = CombatResult.Waiting;
        crewCombat.Begin(choiceCrewCombat, gameEvent);
    }

    /// <summary>
    /// Both paths set the phase back to Playing, clear herocombat and reset the region music. With
    /// waitForKillHeroCombat set, every UI closes and the queued actionAfterExitCombat runs.
    /// Otherwise the camera is restored, the UI comes back, the wrapped callback runs and the map
    /// is shown again.
    /// </summary>
    public void ExitHeroCombat()
    {
        phase = GamePhase.Playing;

        Console.Debug("Game.ExitHeroCombat()");

        herocombat = null;

        // The flag is cleared before the queued action runs, so the kill path cannot run a second
        // time on a later exit.
        if (waitForKillHeroCombat)
        {
            // Make sure destroying HeroCombat and its leftovers too
            waitForKillHeroCombat = false;

            // Close all UI
            caravan.CloseAllUI(true, true);

            // "newgame" and "loadgame" resume the start that NewGame had to defer, and
            // "openmainmenu" resumes ExitToMainMenu. Any other string does nothing.
            switch (actionAfterExitCombat)
            {
                case "openmainmenu": caravan.OpenMainMenuUI(); break;
                case "newgame": NewGamePhase2(true); break;
                case "loadgame": NewGamePhase2(false); break;
                default: break;
            }
        }
        else
        {
            // Restore camera if the game loaded before combat
            RestoreCamera();

            // Matches the two ways StartHeroCombat hid the UI: shown again during crew combat, and
            // reloaded from the saved set otherwise.
            if (crewCombat.IsRunning()) caravan.ShowAllUI(true);
            else caravan.LoadAllUI();

            // Callback for CrewCombat itself
            if (combatCallback != null) combatCallback();

            // Restore circle UI
            map.Show(true);
        }

        caravan.regionMusic.Reset();
    }

    public static bool IsErrorPopupDisabled() // only disable popup on specific machines
    {
        if (IsMe()) return true;
        if (IsTester()) return true;
        return false;
    }

    public static bool IsTester()
    {
        return true;
    }

    /// <summary>
    /// True only on the machine whose SystemInfo.deviceUniqueIdentifier equals the fixed string.
    /// GetHoldingDelay uses this to shorten the hold time.
    /// </summary>
    public static bool IsMe()
    {
        if (SystemInfo.deviceUniqueIdentifier == "DEVELOPER_DEVICE_ID") return true;
        return false;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Steam builds initialise Steam here, and CheckPlatforms retries later if this fails.
        if (build.IsSteam()) InitializeSteam();

        map.Show(false);

        // Checks the external live services
        CancelInvoke("CheckPlatforms");
        // CancelInvoke first keeps a second Start from stacking a second repeating call.
        // CheckPlatforms runs 60 s after start and every 300 s after that.
        InvokeRepeating("CheckPlatforms", 60f, 300f);
    }

    /// <summary>
    /// Each frame's instant rate is 1/deltaTime truncated, so a 16 ms frame counts as 62. The trace
    /// rows begin at index 50, apart from ShowDebugInfo's rows.
    /// </summary>
    private void ShowFPS()
    {
        int fps = (int)(1f / Time.deltaTime);
        fpslist.Add(fps);

        // Every 0.25 s the batch is averaged with integer division and cleared. Frames within a
        // window only add samples.
        if (Time.time > fpsviewtime)
        {
            fpsviewtime = Time.time + 0.25f;
            lastfps = 0;
            foreach (int f in fpslist) lastfps += f;
            lastfps /= fpslist.Count;
            fpslist.Clear();
        }

        int idx = 50;
        Trace.Set(idx++, "fps", lastfps.ToString());

        // The refresh row is true when either the caravan UI or the hero combat UI has a refresh
        // pending.
        bool caravanUI = caravan.IsNeedRefresh();
        bool combatUI = (herocombat && herocombat.combatUI) ? herocombat.combatUI.IsNeedRefresh() : false;
        bool needrefreshUI = caravanUI || combatUI;

        Trace.Set(idx++, "refresh ui", needrefreshUI.ToString());
        Trace.Set(idx++, "Clamp", Property.clampCounter.ToString());
        Trace.Set(idx++, "InvalidateCache", Property.invalidateCacheCounter.ToString());
        Trace.Set(idx++, "charui", "null");
    }

    /// <summary>
    /// Writes the event, crew-combat and task chance ranges as "min-max%" into trace rows 0 to 2.
    /// </summary>
    private void ShowDebugInfo()
    {
        int idx = 0;
        int eventMin, eventMax;
        caravan.GetEventChanceRange(out eventMin, out eventMax);
        int crewCombatMin, crewCombatMax;
        caravan.GetCrewCombatChanceRange(out crewCombatMin, out crewCombatMax);
        int taskMin, taskMax;
        caravan.GetTaskChanceRange(out taskMin, out taskMax);
        Trace.Set(idx++, "Event Chance", eventMin + "-" + eventMax + "%");
        Trace.Set(idx++, "CC Chance", crewCombatMin + "-" + crewCombatMax + "%");
        Trace.Set(idx++, "Task Chance", taskMin + "-" + taskMax + "%");

        // Clears rows 3 to 63. This also removes the fps rows from 50 on, so with both options
        // enabled the FPS rows are overwritten each frame.
        for (; idx < 64; idx++) Trace.Remove(idx);
    }

    /// <summary>
    /// Creates the cover once when input becomes disabled and destroys it in the first frame input
    /// is enabled again. Its sorting order is the highest a Canvas allows, so it sits above all
    /// other UI.
    /// </summary>
    void UpdateInputCover()
    {
        if (IsInputDisabled())
        {
            if (inputCover) return;
            inputCover = Instantiate(inputCoverPrefab);
            inputCover.GetComponent<Canvas>().sortingOrder = 32767;
        }
        else
        {
            if (inputCover)
            {
                Destroy(inputCover);
                inputCover = null;
            }
        }
    }

    /// <summary>
    /// Does nothing in builds without the BugReport component.
    /// </summary>
    public void SendBugReport()
    {
        if (bugReport) bugReport.Show();
    }

    private List<int> deltas = new List<int>();
    private void DeltaLog()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The held command key is found before anything else runs, so every key check later in the
        // frame sees the current state. Per-frame upkeep such as raycast caching, idle, version,
        // input cover and debug output comes next, then the phase machine and the video skip
        // checks.
        bool heldDown = false;
        foreach (KeyCode kc in Keybinding.CommandKeys)
        {
            if (Input.GetKey(kc))
            {
                heldDownKey = kc;
                heldDown = true;
            }
        }
        // No command key is held this frame, so heldDownKey is cleared and two-key bindings stop
        // matching.
        if (!heldDown) heldDownKey = KeyCode.None; // KEY LIFTED

        // FramesPassed counts frames only while the main menu is open. GetKeyDownSafe(KeyType)
        // refuses input until it is above 2.
        if (caravan.IsOpenUI(MenuType.MainMenu)) Keybinding.FramesPassed++;
        TimeSinceKeyOne += Time.deltaTime * 1;
        if (IsTest()) DeltaLog();
        // Refreshes the cached 2D object under the cursor once per frame, for
        // GetObjectOnMouseCursor.
        CacheRaycasts();
        CheckCheatClick();
        UpdateIdle();
        UpdateVersion();
        UpdateInputCover();
        if (showfps) ShowFPS();
        if (debuginfo) ShowDebugInfo();
        if (UIdebuginfo && caravan) caravan.ShowUIDebugInfo();

        // Game start phases
        if (phase == GamePhase.Starting)
        {
            // Disclaimer first
            phase = GamePhase.Disclaimer;
        }

        // The phase checks run in order within one Update, so one frame can pass through several
        // phases. With no disclaimer and no intro video: Loading → Starting; next frame Starting →
        // Disclaimer → DisclaimerEnd; next frame DisclaimerEnd → StartLogoVideo → FirstQuote; next
        // frame the quote is skipped; and in the fifth frame FirstQuoteStop → StartIntroVideo →
        // StartMainMenu → MainMenu.
        if (phase == GamePhase.DisclaimerEnd)
        {
            // Logo Video
            phase = GamePhase.StartLogoVideo;
        }

        if (phase == GamePhase.FirstQuoteStop)
        {
            // Intro video
            phase = GamePhase.StartIntroVideo;
        }

        // After the new-game quote, the campfire UI opens and starts the game, and the phase moves
        // to CampFire.
        if (phase == GamePhase.NewGameQuoteStop)
        {
            phase = GamePhase.CampFire;
            caravan.OpenUI(MenuType.CampFire, false, false, -1);
            caravan.campFireUI.StartGame();
        }

        // This check comes after the Starting check, so moving from Loading to Starting takes
        // effect on the next Update.
        if (phase == GamePhase.Loading)
        {
            // Start phase
            phase = GamePhase.Starting;
        }

        // Without a disclaimer in the build, the phase moves straight to DisclaimerEnd. With one,
        // UpdateDisclaimer drives the screen and sets DisclaimerEnd once the player holds a key
        // long enough.
        if (phase == GamePhase.Disclaimer)
        {
            if (build.Disclaimer)
            {
                UpdateDisclaimer();
                Cursor.visible = true;
            }
            else
            {
                phase = GamePhase.DisclaimerEnd;
            }
        }

        // All three quote phases share UpdateQuote. SkipQuote maps each one to its own Stop phase.
        if (phase == GamePhase.FirstQuote || phase == GamePhase.NewGameQuote || phase == GamePhase.VanillaQuote) UpdateQuote();
        // Starting a new game here replaces the phase, and the early return skips the
        // loading-screen update and the video skip check for this frame.
        if (phase == GamePhase.VanillaQuoteStop)
        {
            NewGame(true);
            return;
        }


        // With an intro video, StartLogoVideo sets LogoVideo and VideoEndReached later moves on to
        // FirstQuote. Without one, the first quote follows directly.
        if (phase == GamePhase.StartLogoVideo)
        {
            if (build.IntroVideo) StartLogoVideo();
            else phase = GamePhase.FirstQuote;
        }

        // Plays the intro only when the build has intro videos and the skipintro marker file is
        // absent. Otherwise the main menu follows in the same frame.
        if (phase == GamePhase.StartIntroVideo)
        {
            if (build.IntroVideo && playIntroVideo) StartIntroVideo();
            else phase = GamePhase.StartMainMenu;
        }

        // Makes the cursor visible again, since the videos hide it, and moves to MainMenu before
        // opening it, so this block runs once.
        if (phase == GamePhase.StartMainMenu)
        {
            Cursor.visible = true;
            phase = GamePhase.MainMenu;

            // open main menu / start game
            OpenMainMenu();
        }

        UpdateCombatLoadingScreen();

        // While a video plays, holding Space or the left button long enough, or pressing Escape,
        // skips it. In test mode the right arrow jumps ahead. Both are ignored during the logo
        // video.
        if (videoPlayer)
        {
            if (IsHoldAnyKey() || Input.GetKeyDown(KeyCode.Escape)) SkipIntroVideo();
            if (IsTest() && GetKeyDownSafe(KeyCode.RightArrow)) ForwardIntroVideo();
        }
    } // Update()

    // Abstraction method for "throw new Exception()"
    public static void Exception(string err = "")
    {
        // Logs the message before throwing, so the text also reaches the game console. Code after
        // a call to this method does not run.
        Console.Debug(err);
        throw new Exception(err);
    }

    // Abstraction method for closing the game
    public static void Exit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Linux gets CursorMode.Auto in UpdateCustomCursor, while other systems force the software
    /// cursor.
    /// </summary>
    private static bool IsLinux() => SystemInfo.operatingSystemFamily == OperatingSystemFamily.Linux;

    // Check if the user is in an UI input
    public bool IsInputFieldSelected()
    {
        // True while the book, vagrus-creation or main-menu UI has its text input focused.
        if (caravan.bookUI && caravan.bookUI.IsInputSelected()) return true;
        if (caravan.vagrusCreationUI && caravan.vagrusCreationUI.IsInputSelected()) return true;
        if (caravan.mainMenuUI && caravan.mainMenuUI.IsInputSelected()) return true;
        return false;
    }

    // Check if the user is in an UI input
    public bool IsInputFieldEmpty()
    {
        if (!caravan.bookUI || caravan.bookUI.IsInputEmpty()) return true;
        if (caravan.vagrusCreationUI && caravan.vagrusCreationUI.IsInputEmpty()) return true;
        if (caravan.mainMenuUI && caravan.mainMenuUI.IsInputEmpty()) return true;
        return false;
    }

    // Space key or mouse is pressed
    public static bool IsAnyKey()
    {
        // Despite the name, only Space and the left mouse button count. Other keys neither start a
        // hold nor reset the idle timer.
        if (Input.GetKey(KeyCode.Space)) return true;
        if (Input.GetMouseButton(0)) return true;
        return false;
    }

    /// <summary>
    /// Every machine uses GeneralSettings.KeyHoldingDelay except the one IsMe matches, which uses
    /// 0.25 s.
    /// </summary>
    public static float GetHoldingDelay()
    {
        if (IsMe() == false) return GeneralSettings.KeyHoldingDelay;
        return 0.25f;
    }

    // Reset any key start
    public static void ResetHoldAnyKey()
    {
        holdAnyKey = false;
        holdAnyKeySuccess = 0;
    }

    // Check if any key hold down X seconds
    public static bool IsHoldAnyKey()
    {
        // The first call that sees Space or the left button down records the success time as now
        // plus the holding delay. The method is true once Time.time passes that time while the
        // input is still down. For example, a press at 10 s with a 1 s delay reads true after 11
        // s.
        bool anyKeyOrMouse = IsAnyKey();

        // any key or mouse down first time
        if (anyKeyOrMouse && !holdAnyKey)
        {
            holdAnyKey = true;
            holdAnyKeySuccess = Time.time + GetHoldingDelay();
        }

        // reset if not down or main menu is open
        if (!anyKeyOrMouse && holdAnyKey || game.caravan.IsOpenUI(MenuType.MainMenu))
        {
            // Releasing the input resets the hold. An open main menu resets it on every call,
            // because the OR is applied after the AND, so no hold can complete while the menu is
            // open.
            holdAnyKey = false;
            holdAnyKeySuccess = 0;
        }

        // check success
        if (holdAnyKeySuccess > 0) return Time.time > holdAnyKeySuccess;

        return false;
    }

    // Get percent full
    private static float GetKeyHoldingProgress()
    {
        // Returns the fraction of the delay that has passed, clamped to 0..1. For example, with a
        // 1 s delay and 0.25 s left, progress is 1 − 0.25/1 = 0.75.
        float p = 0f;
        if (holdAnyKeySuccess > 0f)
        {
            p = 1f - (holdAnyKeySuccess - Time.time) / GetHoldingDelay();
        }
        return Mathf.Clamp(p, 0f, 1f);
    }

    // Get a progress bar for holding down
    public static string GetHoldingText()
    {
        // Draws up to 16 dots in the highlight colour while Space or the left button is down. A
        // progress of 0.75 gives 12 dots, and with nothing held the string is empty.
        string s = "";
        if (IsAnyKey())
        {
            s += "<color=" + highLightColor + ">";
            int p = (int)(16f * GetKeyHoldingProgress());
            for (int i = 0; i < p; i++) s += ".";
            s += "</color>";
        }
        return s;
    }

    /// <summary>
    /// The first call only builds the screen and returns. Later calls refresh the text with the
    /// hold progress, and a completed hold closes the screen and sets DisclaimerEnd.
    /// </summary>
    private void UpdateDisclaimer()
    {
        // Create instance
        if (!disclaimerInstance)
        {
            // Protect from continue
            if (IsHoldAnyKey()) return;
            // The screen is not built while a hold from before has already completed. Otherwise
            // the hold state is cleared, so a press carried over from earlier does not count
            // toward closing the new screen.
            ResetHoldAnyKey();

            // Show disclaimer
            disclaimerInstance = Instantiate(Resources.Load("Start/Disclaimer") as GameObject);

            // Button must be hidded
            GameObject sendCrashObj = disclaimerInstance.transform.Find("Holder/Back/SendCrash").gameObject;
            GameObject sendStatObj = disclaimerInstance.transform.Find("Holder/Back/SendStat").gameObject;
            // The crash-report and statistics toggles are visible and wired only in test-enabled
            // builds. The intro-video toggle is always present.
            sendCrashObj.SetActive(build.IsTestEnabled());
            sendStatObj.SetActive(build.IsTestEnabled());

            // Intialize checkboxes
            Button introButton = disclaimerInstance.transform.Find("Holder/Back/IntroVideo/CheckMarkButton").GetComponent<Button>();
            introButton.onClick.AddListener(() => ToggleIntroVideo());
            introCheckMark = introButton.transform.Find("Mark").gameObject;
            introCheckMark.SetActive(playIntroVideo);

            if (build.IsTestEnabled())
            {
                // Button click event
                Button sendCrashButton = disclaimerInstance.transform.Find("Holder/Back/SendCrash/CheckMarkButton").GetComponent<Button>();
                sendCrashButton.onClick.AddListener(() => ToggleSendCrash());
                crashCheckMark = sendCrashButton.transform.Find("Mark").gameObject;
                crashCheckMark.SetActive(Console.sendCrashReport);

                // Button click event
                Button sendStatButton = disclaimerInstance.transform.Find("Holder/Back/SendStat/CheckMarkButton").GetComponent<Button>();
                sendStatButton.onClick.AddListener(() => ToggleSendStat());
                statCheckMark = sendStatButton.transform.Find("Mark").gameObject;
                statCheckMark.SetActive(Console.sendStatReport);
            }

            return;
        }

        // Update disclaimer
        string text = TextTemplate.GetText(TextTemplateType.MainMenu, "Disclaimer");
        // The template text is set again each frame, so the progress dots follow the hold as it
        // fills.
        disclaimerInstance.transform.Find("Holder/Back/Text").GetComponent<TextMeshProUGUI>().text = text + GetHoldingText() + "\n";

        // This is where it gets destroyed
        if (IsHoldAnyKey())
        {
            // Runs the console's post-initial step before the screen is destroyed and the phase
            // moves on.
            if (console) console.PostInitial();
            Destroy(disclaimerInstance);
            phase = GamePhase.DisclaimerEnd;
        }
    }

    /// <summary>
    /// Each toggle flips the flag, creates or deletes its marker file, and updates its check mark.
    /// The file persists the choice across runs.
    /// </summary>
    void ToggleSendCrash()
    {
        Console.sendCrashReport = !Console.sendCrashReport;
        // AppendAllText creates the file if needed. File.Delete raises no error for a file that
        // does not exist.
        if (Console.sendCrashReport) File.AppendAllText(GetSendCrashFile(), "1");
        else File.Delete(GetSendCrashFile());
        crashCheckMark.SetActive(Console.sendCrashReport);
    }

    void ToggleSendStat()
    {
        Console.sendStatReport = !Console.sendStatReport;
        if (Console.sendStatReport) File.AppendAllText(GetSendStatFile(), "1");
        else File.Delete(GetSendStatFile());
        statCheckMark.SetActive(Console.sendStatReport);
    }

    /// <summary>
    /// The logic is reversed here: the marker file means skip, so turning the video on deletes the
    /// file and turning it off creates it.
    /// </summary>
    void ToggleIntroVideo()
    {
        playIntroVideo = !playIntroVideo;
        if (playIntroVideo) File.Delete(GetSkipIntroFile());
        else File.AppendAllText(GetSkipIntroFile(), "1");
        introCheckMark.SetActive(playIntroVideo);
    }

    /// <summary>
    /// Builds the screen from the prefab "Start/GamePhase" plus the phase name, for example
    /// "Start/GamePhaseFirstQuote", and takes its text from the template of the same name. Any key
    /// or mouse press, or reaching quoteAutoEndTime, ends the quote.
    /// </summary>
    private void UpdateQuote()
    {
        // Skip quote
        if (build.Disclaimer == false)
        {
            // A build without a disclaimer also shows no quotes. The phase moves straight to the
            // matching Stop phase.
            SkipQuote();
            return;
        }

        // Do something with quote
        if (!quoteInstance)
        {
            // Protect from continue
            ResetHoldAnyKey();

            // Load first quote
            quoteInstance = Instantiate(Resources.Load("Start/GamePhase" + phase.ToString()) as GameObject);
            quoteInstance.transform.Find("Holder/Back/Text").GetComponent<TextMeshProUGUI>().text = TextTemplate.GetText(TextTemplateType.General, phase.ToString());

            switch (phase)
            {
                case GamePhase.FirstQuote: quoteAutoEndTime = Time.time + VisualTweak.FirstQuoteAutoContinueAfter; break;
                case GamePhase.NewGameQuote: quoteAutoEndTime = Time.time + VisualTweak.NewGameQuoteAutoContinueAfter; break;
                case GamePhase.VanillaQuote: quoteAutoEndTime = Time.time + VisualTweak.VanillaQuoteAutoContinueAfter; break;
            }
        }

        // Wait for input to go further
        if (Input.anyKeyDown || Time.time > quoteAutoEndTime)
        {
            // Input.anyKeyDown counts mouse buttons as well as keys, so a click ends the quote,
            // just as the timeout does.
            Destroy(quoteInstance);
            SkipQuote();
        }
    }

    /// <summary>
    /// show true creates the overlay once, at the highest canvas sorting order. show false destroys
    /// it. Calls that match the current state do nothing.
    /// </summary>
    public void ShowLoadGame(bool show = true)
    {
        // Instance must be created
        if (show && !loadGameInstance)
        {
            // Show loading screen
            loadGameInstance = Instantiate(Resources.Load("Start/GameLoading") as GameObject);
            loadGameInstance.GetComponent<Canvas>().sortingOrder = 32767;
            loadGameInstance.transform.Find("Holder/Back/Text").GetComponent<TextMeshProUGUI>().text = "Loading...";
        }

        // Hide instance
        if (!show && loadGameInstance)
        {
            Destroy(loadGameInstance);
            loadGameInstance = null;
        }
    }

    /// <summary>
    /// Maps each quote phase to its Stop phase, which Update turns into the next step. Any other
    /// phase is left unchanged.
    /// </summary>
    private void SkipQuote()
    {
        switch (phase)
        {
            case GamePhase.FirstQuote: phase = GamePhase.FirstQuoteStop; break;
            case GamePhase.NewGameQuote: phase = GamePhase.NewGameQuoteStop; break;
            case GamePhase.VanillaQuote: phase = GamePhase.VanillaQuoteStop; break;
        }
    }

    /// <summary>
    /// The logo cannot be skipped or fast-forwarded, because both handlers return during LogoVideo.
    /// The cursor is hidden until StartMainMenu shows it again.
    /// </summary>
    public void StartLogoVideo()
    {
        Console.Debug("StartLogoVideo");
        phase = GamePhase.LogoVideo;
        Cursor.visible = false;
        ResetHoldAnyKey();
        PlayIntroVideo("logo.webm");
    }
    
    public void StartIntroVideo()
    {
        Console.Debug("StartIntroVideo");
        phase = GamePhase.IntroVideo;
        Cursor.visible = false;
        ResetHoldAnyKey();
        PlayIntroVideo("intro.webm");
    }

    /// <summary>
    /// True only for the intro video, not for the logo.
    /// </summary>
    public bool IsVideoPlaying() => phase == GamePhase.IntroVideo;

    /// <summary>
    /// Returns at once while a player already exists, so a video never starts twice. The video
    /// player goes on the object named "Main Camera" and draws over that camera. Its audio is
    /// routed through a new AudioSource on this object at the master volume. Playback starts when
    /// preparation finishes.
    /// </summary>
    private void PlayIntroVideo(string filename)
    {
        if (videoPlayer) return;

        string url = Application.streamingAssetsPath + "/" + filename;

        // Add the VideoPlayer to the GameObject
        GameObject cameraMain = GameObject.Find("Main Camera");
        // The audio mode and target are set before Prepare, so the sound track is routed to
        // audioPlayer from the first frame.
        videoPlayer = cameraMain.AddComponent<VideoPlayer>();
        audioPlayer = gameObject.AddComponent<AudioSource>();

        videoPlayer.aspectRatio = VideoAspectRatio.FitInside;
        videoPlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.AudioSource;
        videoPlayer.EnableAudioTrack(0, true);
        videoPlayer.SetTargetAudioSource(0, audioPlayer);
        videoPlayer.controlledAudioTrackCount = 1;
        // The volume is read once, when the video starts. A mute or volume change during playback
        // does not affect the running video.
        audioPlayer.volume = sound.IsMasterMuted() ? 0f : sound.GetMasterVolume();

        audioPlayer.playOnAwake = false;
        videoPlayer.playOnAwake = false;
        videoPlayer.targetCameraAlpha = 1f;
        videoPlayer.url = url;
        videoPlayer.isLooping = false;

        // PrepareCompleted starts playback and VideoEndReached moves the phase on. Since looping
        // is off, the end event fires once.
        videoPlayer.loopPointReached += VideoEndReached;
        videoPlayer.prepareCompleted += PrepareCompleted;
        videoPlayer.Prepare();
    }

    /// <summary>
    /// Jumps the intro to the 200-second mark. It does nothing during the logo.
    /// </summary>
    void ForwardIntroVideo()
    {
        if (phase == GamePhase.LogoVideo) return;

        if (videoPlayer) videoPlayer.time = 200;
    }

    // Skip intro video
    private void SkipIntroVideo()
    {
        // The logo cannot be skipped. Otherwise playback stops and the reference is dropped, which
        // ends Update's skip polling, and StartMainMenu is handled on the next Update.
        if (phase == GamePhase.LogoVideo) return;

        // Stop video
        if (videoPlayer)
        {
            videoPlayer.Stop();
            videoPlayer = null;
        }

        // Main menu
        phase = GamePhase.StartMainMenu;
    }

    // Intro video end event
    void VideoEndReached(VideoPlayer vp)
    {
        // Kill all
        Destroy(videoPlayer);
        // Destroys both players and clears the fields, then moves on: the logo leads to FirstQuote
        // and the intro to StartMainMenu.
        Destroy(audioPlayer);
        videoPlayer = null;
        audioPlayer = null;

        // Next phase
        if (phase == GamePhase.IntroVideo) phase = GamePhase.StartMainMenu;
        else if (phase == GamePhase.LogoVideo) phase = GamePhase.FirstQuote;
    }

    /// <summary>
    /// Starts playback only once preparation is done. Calling Play earlier could start before the
    /// first frame is ready.
    /// </summary>
    void PrepareCompleted(VideoPlayer vp)
    {
        videoPlayer.Play();
    }

    /// <summary>
    /// A ratio above 1 means wider than 16:9. For example, 2560×1080 gives about 2.37, divided by
    /// 1.777 is about 1.33.
    /// </summary>
    public static float GetAspectCorrection() => Screen.width / (float)Screen.height / 1.777f; // e.g. 1920x1200 -> 1.6 -> 0.9f

    /// <summary>
    /// A build without a main menu goes straight into a new game with the default leader.
    /// </summary>
    void OpenMainMenu()
    {
        if (build.MainMenu)
        {
            // Load main menu ui and play track
            caravan.OpenMainMenuUI(true, true);
        }
        else
        {
            // Skip main menu
            leader.SetDefault();
            NewGame();
        }
    }

    /// <summary>
    /// Tears down the previous run, then starts either a fresh game (newgame true) or a load. When
    /// caravan.Kill() cannot finish right away, the second half is deferred through
    /// actionAfterExitCombat.
    /// </summary>
    public void NewGame(bool newgame = true, System.Action<SaveData> loadCallback = null, SaveData saveData = null)
    {
        // The Debug call passes 3 as a second argument.
        Console.StartGame();
        Console.Debug("Game.NewGame(" + (newgame ? "new" : "load") + ")", 3);

        // The phase moves to StartNewGame, leaving the menu phases, and becomes Playing at the end
        // of NewGamePhase2.
        phase = GamePhase.StartNewGame;

        // Clear UI
        BaseUIEx.Kill(game);

        // Leader regenerated
        caravan.SetLeaderDependency(false);

        // Clear throwouts
        caravan.cargo.ClearThrowOut();

        // Truncate scheduled actions
        game.ResetScheduledActions();

        // Load leader face
        LeaderFace.LoadIcons(); // must update earlier than LeaderUI.OpenUI updates the top left icon

        // Reset all nodes
        foreach (Node rnode in Node.GetPool(false)) rnode.ResetNode();
        // Every node is reset before the pool is initialised again, so no state from the previous
        // run remains on the map.
        Node.InitializePool();

        if (newgame)
        {
            // Reset days pass reminder
            reachMaxDaysPass = false;
            // A new game's log starts empty, as a loaded game's starts with its own rows
            GameLogUI.Load(new List<GameLogRowSave>());

            // A new game loads the initial caravan, clears scouting and starts with an empty event
            // history and variable set. A load instead refreshes the mansio products when the
            // caravan starts at a settlement.
            caravan.LoadInitialGame();
            scouting.Reset(true);
            // A new game starts with no event history or variables, as a loaded game starts with its own
            GameEvent.LoadHistory(null, null, null, null, null, null, null);
            GameEvent.LoadVars(null);
            LeaderUI.activeTab = LeaderTab.Perks;
        }
        else if (caravan.curNode && caravan.curNode.IsSettlement() && caravan.mansioUI) caravan.mansioUI.FillMansioProducts(true);

        // If a hero combat is still active, its stats are reloaded for the new leader and caravan.
        if (IsActiveHeroCombat()) herocombat.ReloadStats(true);

        // Remove Darkness
        map.RemoveDarkCover();

        // Remember callback for continue game -- do some stuff if everything killed
        this.loadCallback = loadCallback;
        // Stored for NewGamePhase2, which may run in a later frame.
        this.saveData = saveData;

        // Make shouldStartFirstTutorial properly
        if (!newgame && saveData != null) caravan.shouldStartFirstTutorial = saveData.shouldStartFirstTutorial;

        // Clear UI and Exit Combat if already started some stuffs
        if (caravan.Kill()) NewGamePhase2(newgame);
        else actionAfterExitCombat = (newgame ? "newgame" : "loadgame");

        // Clear ChartUI regions
        ChartUI.chartStatus.initialized = false;
        ChartUI.chartStatus.curNode = game.caravan.curNode;
    }

    /// <summary>
    /// Marks the caravan as loaded and stamps the start time. map.StartGame places the camera
    /// first, then camp, crew combat, caravan and nodes start. The random generator is reseeded,
    /// and the load callback gets the save data. The phase becomes Playing, and for a new game the
    /// starting node is added to the history last.
    /// </summary>
    private void NewGamePhase2(bool newgame = true)
    {
        caravan.loaded = true;

        // Start time
        startGameTime = GetUnixTime();
        // The session clock restarts here, so GetElapsedTime counts from this moment.
        totalPlayTime = 0;

        // This will place the camera at curnode
        map.StartGame(newgame);

        // New game or reset variables for load
        camp.StartGame(newgame);
        // Camp, crew combat, caravan and nodes start in this fixed order after the map.
        crewCombat.StartGame(newgame);
        caravan.StartGame(newgame);
        Node.StartGame(newgame);

        // Reinitialize randomizer for more randomness
        TestRandomize();

        // Callback to disable overlay screen
        if (loadCallback != null) loadCallback(saveData);

        // Start actual playing
        phase = GamePhase.Playing;

        // Update history (wait for loadcallback savedata)
        if (newgame) caravan.AddLocationToHistory(caravan.curNode, true);
    }

    /// <summary>
    /// Hides the map first. If Kill cannot finish at once, opening the main menu is queued for
    /// ExitHeroCombat.
    /// </summary>
    public void ExitToMainMenu()
    {
        Console.Debug("ExitToMainMenu()");
        map.Show(false);
        if (caravan.Kill()) caravan.OpenMainMenuUI();
        else actionAfterExitCombat = "openmainmenu";
    }

    public void ContinueGame() => NewGame(false);

    public static float GetTime() => Time.time;
    public static int GetTickCount() => Environment.TickCount;

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, with the fraction dropped by the int cast.
    /// </summary>
    public static int GetUnixTime()
    {
        DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return (int)(DateTime.UtcNow - epochStart).TotalSeconds;
    }

    /// <summary>
    /// Adds the seconds to the Unix epoch and converts the result to the machine's local time.
    /// </summary>
    public static DateTime UnixTimeToDateTime(int timestamp)
    {
        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dt = dt.AddSeconds(timestamp).ToLocalTime();
        return dt;
    }

    /// <summary>
    /// A timestamp of 0 or below means now. The format string is spliced into a composite format,
    /// so the default gives year.month.day followed by hours:minutes:seconds.
    /// </summary>
    public static string FormatDate(int ts = 0, string format = "yyyy.MM.dd HH:mm:ss")
    {
        DateTime dateTime = UnixTimeToDateTime(ts > 0 ? ts : GetUnixTime());
        return string.Format("{0:" + format + "}", dateTime);
    }

    /// <summary>
    /// Seconds since NewGamePhase2 stamped startGameTime.
    /// </summary>
    public int GetElapsedTime() => GetUnixTime() - startGameTime;

    public int GetTotalPlayTime() => totalPlayTime + GetElapsedTime();

    /// <summary>
    /// Accumulates frame time, and any frame with Space, the left button or a wheel movement sets
    /// it back to 0.
    /// </summary>
    private void UpdateIdle()
    {
        idleTimer += Time.deltaTime;
        if (IsAnyKey() || GetMouseScroll() != 0) idleTimer = 0f;
    }

    /// <summary>
    /// True after more than 60 s without Space, the left button or the wheel.
    /// </summary>
    public static bool IsIdle() => idleTimer > 60f;

    /// <summary>
    /// A seed of -1 means "derive one from the clock": 12.3456 s gives 12345. An explicit -1
    /// therefore cannot be used as a seed.
    /// </summary>
    public static void TestRandomize(int seed = -1) => UnityEngine.Random.InitState((seed == -1) ? (int)(1000 * Time.time) : seed);

    public static int GetRandomSeed() => (int)(Time.time * 1000);

    /// <summary>
    /// Produces a roll from 1 to 100, where lower is better for Test. A roll above 50 becomes a
    /// weighted blend of itself and a second roll, with pls tenths on the first. For example,
    /// normally, rolls of 90 and 10 give (8×90 + 2×10)/10 = 74. In easy or demo mode they give
    /// (5×90 + 5×10)/10 = 50.
    /// </summary>
    public static int GetFakeTestVal()
    {
        int res = 1 + GetRandom(0, 100);

        if (res > 50) // more likely to random-down, we don't need up for very low values
        {
            int res2 = 1 + GetRandom(0, 100);
            int max = 10; // normalize chance for low tails
            int pls = (IsEasyMode() || IsDemo()) ? 5 : 8; // player luck stat (10 is serious, lower is lucky; default 8)
            // Integer division truncates the blend. The largest possible result is (pls×100 +
            // (10−pls)×100)/10 = 100.
            res = (pls * res + (max - pls) * res2) / 10;
        }

        if (res > 100)
        {
            Debug.LogWarning("val > 100");
            res = 100;
        }

        return res;
    }

    /// <summary>
    /// Succeeds when the roll is at or below the chance, so 50 passes on 50 and fails on 51. In
    /// test mode, a forced Console.testresult decides instead: AlwaysSuccess passes, and any other
    /// forced value fails.
    /// </summary>
    public static bool Test(int chance = 50)
    {
        if (IsTest() && Console.testresult != TestResult.Normal)
        {
            if (Console.testresult != TestResult.AlwaysSuccess) return false;
            return true;
        }

        if (GetFakeTestVal() > chance) return false;
        return true;
    }

    /// <summary>
    /// The forced outcome reports 0 for success and 100 for failure. realRandom uses one plain roll
    /// from 1 to 100, without the blend that GetFakeTestVal applies.
    /// </summary>
    public static bool Test(int chance, out int result, bool realRandom = false)
    {
        if (IsTest() && Console.testresult != TestResult.Normal)
        {
            result = (Console.testresult == TestResult.AlwaysSuccess) ? 0 : 100;
            if (Console.testresult != TestResult.AlwaysSuccess) return false;
            return true;
        }

        int selectedValue;
        if (realRandom) selectedValue = (1 + GetRandom(0, 100));
        else selectedValue = GetFakeTestVal();

        result = selectedValue;
        if (selectedValue > chance) return false;
        return true;
    }

    // Test by Chance enum
    public static bool Test(Chance chance)
    {
        // Same test with the threshold taken from config through GetChanceValue.
        if (IsTest() && Console.testresult != TestResult.Normal)
        {
            if (Console.testresult != TestResult.AlwaysSuccess) return false;
            return true;
        }

        int sc = GetFakeTestVal();
        int cr = GetChanceValue(chance);
        if (sc > cr) return false;
        return true;
    }

    // Test by Chance enum, result in integer
    public static bool Test(Chance chance, out int result)
    {
        if (IsTest() && Console.testresult != TestResult.Normal)
        {
            result = (Console.testresult == TestResult.AlwaysSuccess) ? 0 : 100;
            if (Console.testresult != TestResult.AlwaysSuccess) return false;
            return true;
        }

        int sc = GetFakeTestVal();
        result = sc;
        int cr = GetChanceValue(chance);
        if (sc > cr) return false;
        return true;
    }

    /// <summary>
    /// Reads the thresholds from config, so the config must be loaded. A Chance value without a
    /// case gives 0, which every roll of 1 or more exceeds, so such a test always fails unless it
    /// is forced.
    /// </summary>
    public static int GetChanceValue(Chance chance)
    {
        switch (chance)
        {
            case Chance.VeryLow: return config.testChanceVeryLow;
            case Chance.Low: return config.testChanceLow;
            case Chance.Mid: return config.testChanceMid;
            case Chance.High: return config.testChanceHigh;
            case Chance.VeryHigh: return config.testChanceVeryHigh;
        }

        return 0;
    }

    /// <summary>
    /// Maps each ChanceMod level to its config value. A level without a case gives 0.
    /// </summary>
    public static int GetChanceModValue(ChanceMod chancemod)
    {
        switch (chancemod)
        {
            case ChanceMod.VVL: return config.testModChanceVVL;
            case ChanceMod.VL: return config.testModChanceVL;
            case ChanceMod.L: return config.testModChanceL;
            case ChanceMod.M: return config.testModChanceM;
            case ChanceMod.H: return config.testModChanceH;
            case ChanceMod.VH: return config.testModChanceVH;
        }

        return 0;
    }

    /// <summary>
    /// The bands are: up to 35 very low, 36–45 low, 46–65 moderate, 66–85 high, and above that very
    /// high. For example, 50 with colour gives
    /// "&lt;b&gt;&lt;color=…&gt;Moderate&lt;/color&gt;&lt;/b&gt; chance of success".
    /// </summary>
    public static string GetTestDifficultyText(int chance, bool colorize = true, bool chanceOfSuccess = true)
    {
        string res = "";
        string bf = "<b>";
        string af = "</b>";
        res += bf;
        if (chance <= 35) res += (colorize ? "<color=" + VisualTweak.VeryLowChanceColor + ">" : "") + "Very low";
        else if (chance <= 45) res += (colorize ? "<color=" + VisualTweak.LowChanceColor + ">" : "") + "Low";
        else if (chance <= 65) res += (colorize ? "<color=" + VisualTweak.ModerateChanceColor + ">" : "") + "Moderate";
        else if (chance <= 85) res += (colorize ? "<color=" + VisualTweak.HighChanceColor + ">" : "") + "High";
        else res += (colorize ? "<color=" + VisualTweak.VeryHighChanceColor + ">" : "") + "Very high";
        if (colorize) res += "</color>";
        res += af;
        if (chanceOfSuccess) res += " chance of success";
        return res;
    }

    // min inclusive, max inclusive
    // (0, 3) = {0,1,2,3}
    public static int GetRandomIncludeMax(int min = 0, int max = 100)
    {
        return UnityEngine.Random.Range(min, (max > 0) ? max + 1 : max - 1);
    }

    // min inclusive, max exclusive
    // (0, 3) = {0,1,2}
    public static int GetRandom(int min = 0, int max = 100) => UnityEngine.Random.Range(min, max);

    // min inclusive, max exclusive
    // (0, 3) = {0,1,2}
    public static float GetFloatRandom(float min = 0f, float max = 1f) => UnityEngine.Random.Range(min, max);

    // Check rectangles, (-1,0) -> out left, (1,0) -> out right, (0,-1) -> out down, (0,1) -> out up, (0,0) -> inside
    public static bool IsInsideWorldRect(Rect rect, Rect insiderect)
    {
        // Calls the full overload and throws away the four offsets, leaving only the inside test.
        float xunder;
        float yunder;
        float xover;
        float yover;
        return IsInsideWorldRect(rect, insiderect, out xunder, out yunder, out xover, out yover);
    }

    // Check rectangles, (-1,0) -> out left, (1,0) -> out right, (0,-1) -> out down, (0,1) -> out up, (0,0) -> inside
    // Returns rect overlays
    public static bool IsInsideWorldRect(Rect rect, Rect insiderect, out float xunder, out float yunder, out float xover, out float yover)
    {
        // Outside: at least one pointer must be outside of the rect
        // Inbound: all pointers must be inside of the rect

        xover = 0;
        // Treats y as a rect's top edge and y − height as its bottom. xunder and yunder stay at 0
        // or below, xover and yover at 0 or above, and any non-zero value means the inner rect
        // sticks out. For example, with outer x 0, y 10, 10×10 and inner x −2, y 5, 4×2, xunder is
        // −2 and the result is false.
        yover = 0;
        xunder = 0;
        yunder = 0;

        // Positive differences are cut to 0, so only how far the inner rect sticks out to the left
        // remains.
        xunder = (insiderect.x) - (rect.x);
        if (xunder > 0) xunder = 0;

        yover = insiderect.y - rect.y;
        if (yover < 0) yover = 0;

        xover = insiderect.x + insiderect.width - (rect.x + rect.width);
        if (xover < 0) xover = 0;

        // Compares the bottom edges, top minus height for each rect. A negative value means the
        // inner rect reaches below the outer one.
        yunder = insiderect.y - insiderect.height - (rect.y - rect.height);
        if (yunder > 0) yunder = 0;

        // If one of the values changed, it is not in the rect
        if (xover != 0 || yover != 0 || xunder != 0 || yunder != 0) return false;

        return true;
    }

    /// <summary>
    /// Expects a Renderer on the object and switches only its visibility. The object stays active,
    /// so its scripts keep running.
    /// </summary>
    public static void ShowObject(GameObject go, bool show)
    {
        Renderer rend = go.GetComponent<Renderer>();
        rend.enabled = show;
    }

    /// <summary>
    /// Draws an unskinned IMGUI button and moves the layout cursor. "bottom" adds height plus
    /// 2×UIScale to y, so a 60-high button at scale 1 adds 62. "right" adds the width plus the same
    /// gap to x. Any other value leaves both unchanged.
    /// </summary>
    public static bool GUIButtonNoSkin(string text, ref float x, ref float y, float width = 200f, float height = 60f, int fontSize = 13, string nextoffs = "bottom")
    {
        GUIStyle style = GUIStyle.none; // Reset style
        style.normal.textColor = Color.black;
        style.fontSize = fontSize;
        style.font = mapFontBold;
        var r = GUI.Button(new Rect(x, y, width, height), text, style);
        // The bottom branch returns early, so only one of x or y changes per call.
        if (nextoffs == "bottom") { y += (height + 2f * UIScale); return r; }
        else if (nextoffs == "right") x += (width + 2f * UIScale);
        return r;
    }

    /// <summary>
    /// Same layout rules as GUIButtonNoSkin, but the style is a copy of the skin's button style
    /// with white text.
    /// </summary>
    public static bool GUIButton(string text, ref float x, ref float y, float width = 200f, float height = 60f, int fontSize = 13, string nextoffs = "bottom")
    {
        GUIStyle style = new GUIStyle(GUI.skin.button);
        style.normal.textColor = Color.white;
        style.fontSize = fontSize;
        style.font = mapFontBold;
        var r = GUI.Button(new Rect(x, y, width, height), text, style);
        if (nextoffs == "bottom") { y += (height + 2f * UIScale); return r; }
        else if (nextoffs == "right") x += (width + 2f * UIScale);
        return r;
    }

    /// <summary>
    /// A word-wrapped, top-left aligned box in the regular game font. The cursor moves like the
    /// button helpers.
    /// </summary>
    public static void GUIBox(string text, ref float x, ref float y, float width = 200f, float height = 200f, int fontSize = 13, string nextoffs = "bottom")
    {
        GUIStyle style = new GUIStyle(GUI.skin.box);
        style.normal.textColor = Color.white;
        style.alignment = TextAnchor.UpperLeft;
        style.wordWrap = true;
        style.fontSize = fontSize;
        style.font = gameFontRegular;
        GUI.Box(new Rect(x, y, width, height), text, style);
        if (nextoffs == "bottom") { y += (height + 2f * UIScale); return; }
        else if (nextoffs == "right") x += (width + 2f * UIScale);
    }

    /// <summary>
    /// Wraps a label in a scroll view no taller than 1000 inside the rect. The caller must keep
    /// scrollPosition between OnGUI calls, or the view jumps back to the top.
    /// </summary>
    public static void GUIScrollBox(Rect rect, string text, GUIStyle style, ref Vector2 scrollPosition)
    {
        GUILayout.BeginArea(rect);
        scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.MaxHeight(1000f), GUILayout.ExpandHeight(false));
        GUILayout.Label(text, style, GUILayout.ExpandHeight(true));
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Fills a width×height array with one colour. Apply uploads it, so the texture is ready to
    /// draw on return.
    /// </summary>
    public static Texture2D GenerateTexture(int width, int height, Color color)
    {
        Color[] pixels = new Color[width * height];

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }

        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pixels);
        result.Apply();
        return result;
    }

    /// <summary>
    /// Lists the names, not the paths, of files directly inside path that match filter. A missing
    /// directory makes GetFiles throw.
    /// </summary>
    public static List<string> FileList(string path, string filter = "*.*", bool withExtension = true)
    {
        List<string> files = new List<string>();
        DirectoryInfo dir = new DirectoryInfo(path);
        foreach (var info in dir.GetFiles(filter))
        {
            string name = info.Name;
            if (!withExtension)
            {
                // Only the last extension is removed: "save.dat" becomes "save" and "a.tar.gz"
                // becomes "a.tar". A name with no dot is kept as is.
                int extPos = name.LastIndexOf(".");
                if (extPos != -1) name = name.Substring(0, extPos);
            }
            files.Add(name);
        }
        return files;
    }

    /// <summary>
    /// Lists the directories directly inside path, either as full paths or by their last segment
    /// only.
    /// </summary>
    public static List<string> DirectoryList(string path, bool fullpath = false)
    {
        //Process the list of files found in the directory.

        List<string> files = new List<string>();

        string[] fileEntries = Directory.GetDirectories(path);
        foreach (string fileName in fileEntries)
        {
            if (fullpath) files.Add(fileName);
            else
            {
                // Splitting on both separators handles either style, so "C:\\games\\saves" yields
                // "saves".
                string[] split = fileName.Split('/', '\\');
                if (split.Length > 0) files.Add(split[split.Length - 1]);
            }
        }

        return files;
    }

    /// <summary>
    /// Calls Unity's non-public Debug.LogPlayerBuildError through reflection, passing the message
    /// followed by an empty string and two zeros.
    /// </summary>
    public static void Log(string message)
    {
        typeof(UnityEngine.Debug).GetMethod(
            "LogPlayerBuildError",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod)
            .Invoke(null, new object[] { message, "", 0, 0 });
    }

    /// <summary>
    /// The two path parts are joined as they are, so assetPath must end with "/", as in "UI/" plus
    /// "cursor20". When forceNoImage is true, a missing texture is replaced by the "noimage" asset.
    /// </summary>
    public static Texture2D LoadTexture(string assetPath, string assetName, bool forceNoImage = true)
    {
        Texture2D res = Resources.Load(assetPath + assetName, typeof(Texture2D)) as Texture2D;
        if (forceNoImage && !res) res = Resources.Load("noimage", typeof(Texture2D)) as Texture2D;
        return res;
    }

    /// <summary>
    /// Same lookup for a sprite, with the same "noimage" fallback when forceNoImage is true.
    /// </summary>
    public static Sprite LoadSprite(string assetPath, string assetName, bool forceNoImage = true)
    {
        Sprite res = Resources.Load(assetPath + assetName, typeof(Sprite)) as Sprite;
        if (forceNoImage && !res) res = Resources.Load("noimage", typeof(Sprite)) as Sprite;
        return res;
    }

    /// <summary>
    /// Falls back to defaultAssetName in the same folder. If that is missing too, the result is
    /// null.
    /// </summary>
    public static Sprite LoadSprite(string assetPath, string assetName, string defaultAssetName)
    {
        Sprite res = Resources.Load(assetPath + assetName, typeof(Sprite)) as Sprite;
        if (!res) res = Resources.Load(assetPath + defaultAssetName, typeof(Sprite)) as Sprite;
        return res;
    }

    // Makes vector to smooth
    public static Vector3 SmoothVector(Vector3 curPos, Vector3 targetPos, float smoothTime = 0.02f, float maxSpeed = Mathf.Infinity)
    {
        // The velocity starts at zero on every call, so each call is one step that starts at rest
        // and carries no momentum between frames.
        Vector3 vel = Vector3.zero;
        return Vector3.SmoothDamp(curPos, targetPos, ref vel, smoothTime, maxSpeed);
    }

    // Scalar version
    public static float SmoothScalar(float curVal, float targetVal, float smoothTime = 0.02f, float maxSpeed = Mathf.Infinity)
    {
        float vel = 0f;
        return Mathf.SmoothDamp(curVal, targetVal, ref vel, smoothTime, maxSpeed);
    }

    // Color version
    public static Color SmoothColor(Color curColor, Color targetColor, float smoothTime = 0.02f)
    {
        // Each channel, alpha included, moves toward its target on its own, using the same at-rest
        // step.
        curColor.r = SmoothScalar(curColor.r, targetColor.r, smoothTime);
        curColor.g = SmoothScalar(curColor.g, targetColor.g, smoothTime);
        curColor.b = SmoothScalar(curColor.b, targetColor.b, smoothTime);
        curColor.a = SmoothScalar(curColor.a, targetColor.a, smoothTime);
        return curColor;
    }

    /// <summary>
    /// RGB is taken on a 0–255 scale and alpha as a 0–100 percentage. For example, {255, 128, 0,
    /// 50} gives (1, 0.502, 0, 0.5). The array needs at least four entries.
    /// </summary>
    public static Color RGBAToColor(int[] rgba)
    {
        return new Color((float)rgba[0] / 255f, (float)rgba[1] / 255f, (float)rgba[2] / 255f, (float)rgba[3] / 100f);
    }

    /// <summary>
    /// Reading Renderer.material makes a material instance for this renderer, so the change does
    /// not affect other objects that share the asset.
    /// </summary>
    public static void SetColor(GameObject go, Color color)
    {
        Renderer rend = go.GetComponent<Renderer>();
        var material = rend.material;

        material.color = color;
    }

    /// <summary>
    /// Clamps opacity to 0..1. An object without a renderer is ignored. When the material has
    /// _TintColor, only that colour's alpha changes. Otherwise the alpha of the main colour
    /// changes.
    /// </summary>
    public static void SetOpacity(GameObject go, float _opacity)
    {
        float opacity = _opacity;
        if (opacity > 1) opacity = 1;
        else if (opacity < 0) opacity = 0;

        Renderer rend = go.GetComponent<Renderer>();
        if (!rend) return;

        Material material = rend.material;

        if (material.HasProperty("_TintColor"))
        {
            Color updColor = material.GetColor("_TintColor");
            updColor.a = opacity;
            material.SetColor("_TintColor", updColor);
            return;
        }

        Color color = material.color;
        color.a = opacity;
        material.color = color;
    }

    /// <summary>
    /// Sets the sprite and, when asked, the native size. A null sprite sets alpha to 0, so an empty
    /// Image draws nothing. Flipping negates localScale.x only when its sign differs from the
    /// request, so repeated calls leave the scale as it is.
    /// </summary>
    public static void UpdateSprite(Image image, Sprite sprite = null, bool flip = false, bool setnative = false, float _opacity = 1f)
    {
        // Set sprite to image
        image.sprite = sprite;

        // Set native size
        if (setnative) image.SetNativeSize();

        // Set opacity
        float opacity = (sprite) ? _opacity : 0f;
        image.color = new Color(image.color.r, image.color.g, image.color.b, opacity);

        // Flip
        Vector3 scale = image.transform.localScale;
        // For example, with scale.x at 2 and flip true, the scale becomes −2. A second call with
        // flip true leaves it at −2.
        if ((flip && scale.x > 0) || (!flip && scale.x < 0)) scale.x *= -1;
        image.transform.localScale = scale;
    }

    /// <summary>
    /// Easy mode also switches the no-achievement mode to the same value. To turn achievements off
    /// without easy mode, call SetNoAchievementMode after this method.
    /// </summary>
    public static void SetEasyMode(bool _easyMode)
    {
        easyMode = _easyMode;
        SetNoAchievementMode(easyMode);
    }

    /// <summary>
    /// Sets the flag on its own, without touching easy mode.
    /// </summary>
    public static void SetNoAchievementMode(bool _noAchievementMode) => noAchievementMode = _noAchievementMode;

    public static bool IsEasyMode() => easyMode;
    public static bool IsNoAchievementMode() => noAchievementMode;

    // Both are true
    public static bool IsTest() => test ? build.IsTestEnabled() : false;

    public static bool IsOfficeRats() => build.IsOfficeRats();

    /// <summary>
    /// The prologue tutorial keeps scouting locked until the DeputyPane tutorial has been
    /// registered. Other modes always allow scouting.
    /// </summary>
    public static bool IsScoutingEnabled()
    {
        if (IsPrologueTutorial() && !Tutorial.FindByName("DeputyPane").IsRegistered()) return false;
        return true;
    }

    public static void SetTest(bool _test) => test = _test;

    // Game in the only tutorial game
    public static bool IsAnyTutorial() => GetTutorial();

    // Game in the prologue tutorial game
    public static bool IsPrologueTutorial() => IsPrologue() ? GetTutorial() : false;

    // Game in the vanilla tutorial game
    public static bool IsVanillaTutorial() => IsVanilla() ? (GetTutorial() ? game.settings.pubSettings.enableOpenWorldTutorials : false) : false;

    public static bool IsDemo() => build.IsDemo();

    /// <summary>
    /// Lists each DLC that Steam reports, with its name, app id and availability. Non-Steam builds
    /// and an uninitialised Steam client give a fixed message instead.
    /// </summary>
    public static string DLCInfo()
    {
        if (build.IsSteam())
        {
            if (!steamInitialized) return "DLCInfo: Steam not initialized";

            string info = "DLC Info:\n";
            foreach (Steamworks.Data.DlcInformation dlcInfo in Steamworks.SteamApps.DlcInformation())
            {
                info += dlcInfo.Name + " // " + dlcInfo.AppId + " // " + (dlcInfo.Available ? "Available" : "Not available") + "\n";
            }
            return info;
        }
        else
        {
            return "DLCInfo: (NOT A STEAM BUILD)";
        }
    }

    // Check if the required DLCs are owned
    public static bool AreContentRequirementsMet(System.Collections.Generic.ICollection<DLCVersion> DLCs)
    {
        // Keeps only the listed DLCs the player owns. None owned, or an empty list, gives false.
        // If Prologue is not among them, the content needs Vanilla mode. If it is, Prologue mode
        // accepts it, and other modes need one more owned DLC. For example, {Prologue, Vanilla} in
        // Vanilla mode passes, while {Prologue} alone fails there.
        HashSet<DLCVersion> myDLCs = new HashSet<DLCVersion>();
        bool anyFound = false;

        foreach (DLCVersion dlc in DLCs)
        {
            if (HasDLC(dlc))
            {
                myDLCs.Add(dlc);
                anyFound = true;
            }
        }

        // Vanilla and Prologue always count as owned, so any list containing either one reaches
        // this branch.
        if (anyFound)
        {
            if (!myDLCs.Contains(DLCVersion.Prologue))
            {
                return gameMode == GameMode.Vanilla;
            }
            else
            {
                switch (gameMode)
                {
                    case GameMode.Prologue: return true;
                    default: return myDLCs.Count > 1;
                }
            }
        }
        else return false;
    }

    // Check if the user has the specified DLC
    public static bool HasDLC(DLCVersion dlc)
    {
        // Vanilla and Prologue are always owned and Unknown never is. Demo builds own nothing
        // else, and OfficeRats builds own everything. Steam builds need the client initialised and
        // a mapped app id. GOG builds need a mapped id and a GalaxyManager. Anything else gives
        // false.
        if (dlc == DLCVersion.Vanilla) return true;
        if (dlc == DLCVersion.Prologue) return true;
        if (dlc == DLCVersion.Unknown) return false;
        // Demo is checked before OfficeRats, so a build that is both still owns no extra DLCs.
        if (build.IsDemo()) return false;
        if (IsOfficeRats()) return true;

        // A DLC that GeneralSettings maps to app id 0 has no store entry and counts as not owned.
        if (build.IsSteam())
        {
            if (!steamInitialized) return false;

            Steamworks.AppId appid = GeneralSettings.DLCToSteamApp(dlc);
            if (appid == 0) return false;

            return Steamworks.SteamApps.IsDlcInstalled(appid);
        }
        else if (build.IsGog())
        {
            // Without a mapped id or a GalaxyManager instance, this falls through to false.
            ulong appid = GeneralSettings.DLCToGOGApp(dlc);
            if (appid != 0 && GalaxyManager.Instance) return GalaxyManager.Instance.IsDlcInstalled(appid);
        }

        return false;
    }

    /// <summary>
    /// Checks every DLCVersion value in turn. Vanilla and Prologue are always included, because
    /// HasDLC accepts them unconditionally.
    /// </summary>
    public static List<DLCVersion> GetDLCs()
    {
        List<DLCVersion> probably = new List<DLCVersion>();
        foreach (DLCVersion dlc in (DLCVersion[])Enum.GetValues(typeof(DLCVersion)))
        {
            if (HasDLC(dlc)) probably.Add(dlc);
        }
        return probably;
    }

    // Check whether or not the save file should mention given DLC in its required DLCs
    public static bool DLCRequiredForSave(DLCVersion dlc)
    {
        // Only the SupporterPack, EmperorsPass, SeasonPass2 and VoraxDLC cases return true. Any
        // value without a case logs a warning and returns false.
        switch (dlc)
        {
            // These are not actual stuffs
            case DLCVersion.Unknown: return false;
            case DLCVersion.Vanilla: return false;
            case DLCVersion.Prologue: return false;
            case DLCVersion.DLC1:
            case DLCVersion.DLC2:
            case DLCVersion.DLC3:
                return false;

            // Not relevant for savegames
            case DLCVersion.Soundtracks:
            case DLCVersion.CosmeticsPack: return false;

            // Required for a specific save to be able to continue (some questing, etc.)
            case DLCVersion.SupporterPack:
            case DLCVersion.EmperorsPass:
            case DLCVersion.SeasonPass2:
            case DLCVersion.VoraxDLC:
                return true;
        }

        // WARNING only shows up when running in editor
        Debug.LogWarning("Unable to decide whether DLC \"" + dlc.ToString() + "\" should be saved in a save file!");
        return false;
    }

    /// <summary>
    /// Unknown and DLC1–DLC3 give an empty name. Any value without a case logs a warning and
    /// returns the generic "DLC".
    /// </summary>
    public static string DLCName(DLCVersion dlc)
    {
        switch (dlc)
        {
            // These are not actual stuffs
            case DLCVersion.Unknown: return "";
            case DLCVersion.DLC1: return "";
            case DLCVersion.DLC2: return "";
            case DLCVersion.DLC3: return "";

            // Core
            case DLCVersion.Vanilla: return "Base Game";
            case DLCVersion.Soundtracks: return "Vagrus Original Soundtrack";
            case DLCVersion.SupporterPack: return "Supporter Pack";
            case DLCVersion.EmperorsPass: return "Emperor's Pass";
            case DLCVersion.SeasonPass2: return "Season Pass";
            case DLCVersion.CosmeticsPack: return "Cosmetics Pack";
        }

        // WARNING only shows up when running in editor
        Debug.LogWarning("No name specified for DLC \"" + dlc.ToString() + "\"!");
        return "DLC";
    }

    /// <summary>
    /// Returns the Steam id when Steam is running. On GOG it returns the Galaxy id only when
    /// GalaxyManager reports the user as both signed in and logged on. Otherwise it returns null.
    /// </summary>
    public static string GetStoreUserID()
    {
        if (build.IsSteam() && steamInitialized)
        {
            return Steamworks.SteamClient.SteamId.ToString();
        }
        else if (build.IsGog() && GalaxyManager.Instance &&
         GalaxyManager.Instance.IsSignedIn(true) && GalaxyManager.Instance.IsLoggedOn(true))
        {
            return Galaxy.Api.GalaxyInstance.User().GetGalaxyID().GetRealID().ToString();
        }
        else
        {
            return null;
        }
    }

    public static bool IsDLC(DLCVersion dlc) => Game.dlc == dlc;
    public static bool IsMode(GameMode mode) => gameMode == mode;
    /// <summary>
    /// The dev-settings tutorial flag takes precedence. Otherwise the build decides.
    /// </summary>
    public static bool GetTutorial() => tutorial ? true : build.IsTutorial();
    public static void SetTutorial(bool _tutorial) => tutorial = _tutorial;

    /// <summary>
    /// Pause gives time scale 0, slow motion gives slowmotionrate, and otherwise it is 1. Pause and
    /// SlowMotion both call this after setting their flag.
    /// </summary>
    static void UpdateTimeScale()
    {
        if (pause) Time.timeScale = 0.0f;
        else Time.timeScale = slowmotion ? slowmotionrate : 1.0f;
    }

    public static bool IsPaused() => pause;
    public static void Pause(bool p) { pause = p; UpdateTimeScale(); }

    public static bool IsSlowMotion() => slowmotion;
    public static float GetSlowMotionRate() => slowmotionrate;
    public static void SlowMotion(bool slow) { slowmotion = slow; UpdateTimeScale(); }

    public static WeatherType GetWeather() => WeatherType.Weather1;

    // Handling the fancy hover activated ship markers BEGIN
    void CacheRaycasts()
    {
        // Raycast for ship markers
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, Mathf.Infinity, 0xFFFF ^ 1 << LayerMask.NameToLayer("RaycastSpecial"));

        // Hover checks
        raycast2Dcached = (hit.collider != null) ? hit.collider.gameObject : null;
    }

    // Access raycasts
    // Usage: if(Game.GetObjectOnMouseCursor() == gameObject) {...}
    private static GameObject raycast2Dcached;
    /// <summary>
    /// CacheRaycasts fills this once per Update with a zero-length 2D ray at the mouse's world
    /// point, which works as a point query. It needs Camera.main. In the mask, 0xFFFF ^ 1 &lt;&lt;
    /// layer, the shift binds first, so the mask is layers 0–15 with the RaycastSpecial bit flipped
    /// by the XOR. The result is null when nothing is hit.
    /// </summary>
    public static GameObject GetObjectOnMouseCursor() => raycast2Dcached;
    // Handling the fancy hover activated ship markers END

    EventSystem eventSystem;
    /// <summary>
    /// The event system is found once and the pointer event is reused, so these checks allocate
    /// nothing new on later calls.
    /// </summary>
    PointerEventData raycastEventData;
    /// <summary>
    /// Raycasts the given GraphicRaycaster at the mouse and is true only when child itself is among
    /// the hits. Hits on its descendants do not count. The results list is reused between calls.
    /// </summary>
    public bool IsMouseOverUI2(GraphicRaycaster raycaster, GameObject child)
    {
        if (raycaster == null) return false;

        if (!eventSystem) eventSystem = FindObjectOfType<EventSystem>();
        if (raycastEventData == null) raycastEventData = new PointerEventData(eventSystem);

        bool state = false;
        hoverRaycastResults.Clear();
        raycastEventData.position = Input.mousePosition;
        raycaster.Raycast(raycastEventData, hoverRaycastResults);
        foreach (RaycastResult r in hoverRaycastResults)
        {
            if (r.gameObject == child)
            {
                state = true;
                break;
            }
        }
        return state;

    }

    /// <summary>
    /// The holder must carry a GraphicRaycaster. With no child given, any hit on that canvas
    /// counts. With a child, only that exact object does.
    /// </summary>
    public bool IsMouseOverUI(GameObject holder, GameObject child = null)
    {
        if (!holder) return false;

        bool state = false;

        if (!eventSystem) eventSystem = FindObjectOfType<EventSystem>();
        if (raycastEventData == null) raycastEventData = new PointerEventData(eventSystem);

        // Unlike IsMouseOverUI2, this allocates a new results list on every call.
        List<RaycastResult> results = new List<RaycastResult>();
        GraphicRaycaster x = holder.GetComponent<GraphicRaycaster>();
        raycastEventData.position = Input.mousePosition;
        x.Raycast(raycastEventData, results);
        foreach (RaycastResult r in results)
        {
            if (child)
            {
                if (r.gameObject == child)
                {
                    state = true;
                    break;
                }
            }
            else
            {
                state = true;
                break;
            }
        }
        return state;
    }

    // Easy item position calculation
    public static void TransformYOffset(GameObject go, float yoffset)
    {
        // A positive offset moves the object down in local space, since it is subtracted from y.
        RectTransform rt = go.GetComponent<RectTransform>();
        Vector3 oldpos = rt.gameObject.transform.localPosition;
        rt.gameObject.transform.localPosition = oldpos + new Vector3(0, -yoffset, 0);
    }

    // Get the rect of object
    public static Rect GetObjectRect(Canvas canvas, GameObject go, float scale = 1f)
    {
        // Extract values from gameobject
        Vector3 pos = go.transform.position;
        // Builds the rect from the world position plus the RectTransform's rect offset and
        // sizeDelta, scaled by the canvas scale factor and the extra scale. sizeDelta matches the
        // visible size only when the anchors coincide, so stretched elements give a different
        // rect.
        RectTransform rt = go.GetComponent<RectTransform>();

        // Create rect
        return new Rect(
            (pos.x + (rt.rect.x * canvas.scaleFactor) * scale),
            (pos.y + (rt.rect.y * canvas.scaleFactor) * scale),
            (rt.sizeDelta.x * canvas.scaleFactor) * scale,
            (rt.sizeDelta.y * canvas.scaleFactor) * scale);
    }

    // Return mouse position relative to the vector of rect (with the scale) (0,0) = left top -> (1,1) = right down
    public static Vector2 GetMouseOverObjectRect(Canvas canvas, GameObject go, float scale = 1f)
    {
        // Extract values from gameobject
        if (!canvas || !go) return Vector2.zero;

        // Returns the mouse position relative to the rect. For example, a rect at (100, 200) of
        // size 50×100 and the mouse at (125, 250) give (0.5, 0.5). A null canvas or object gives
        // zero, and a mouse outside the rect gives values below 0 or above 1.
        Rect rec = GetObjectRect(canvas, go, scale);

        // Create rect
        Vector3 mousePos = Input.mousePosition;
        return new Vector2((mousePos.x - rec.x) / rec.width, (mousePos.y - rec.y) / rec.height);

    }

    // Return mouse position inside of the rect
    public static bool IsMouseOverObjectRect(Canvas canvas, GameObject go, float scale = 1f)
    {
        // Extract values from gameobject
        if (!canvas || !go) return false;

        // Uses strict comparisons, so a mouse exactly on an edge counts as outside.
        Rect rec = GetObjectRect(canvas, go, scale);

        // Create rect
        Vector3 mousePos = Input.mousePosition;
        if (mousePos.x > rec.x && mousePos.y > rec.y && mousePos.x < rec.x + rec.width && mousePos.y < rec.y + rec.height) return true;
        return false;
    }

    // Zero is nothing; -1 and +1 is up or down
    public static int GetMouseScroll()
    {
        // The mapping is reversed: a positive wheel delta, a scroll up, returns −1, and a negative
        // one returns +1.
        float dy = 0;
        if (dy == 0) dy = Input.mouseScrollDelta.y;
        if (dy == 0) return 0;
        if (dy > 0) return -1;
        else return 1;
    }

    // Run the journal task
    public bool RunAction(JournalAction journalAction, bool simulate = false)
    {
        // A simulation always succeeds without looking the journal up.
        if (simulate)
        {
            return true;
        }

        // An action with no objective updates a Quality journal. Any other action updates an
        // Objective journal. A journal of the other type is rejected below.
        JournalType desiredType = journalAction.objective == JournalObjective.None ? JournalType.Quality : JournalType.Objective;

        // Do it
        Journal journal = AirTableItem<Journal>.FindByUID(journalAction.journalID);
        if (journal.type == desiredType)
        {
            if (journalAction.hide)
            {
                journal.Hide(journalAction.hide);
            }

            if (desiredType == JournalType.Objective)
            {
                if (journalAction.remove)
                    journal.UpdateObjectiveRecursive(JournalObjective.None);
                else
                    journal.UpdateObjectiveRecursive(journalAction.objective);
            }
            else if (desiredType == JournalType.Quality)
            {
                // For a Quality journal, remove sets the quality to 0, AddValue adds rvalue, and
                // SetValue replaces the quality with rvalue.
                if (journalAction.remove)
                    journal.UpdateQuality(0);
                else if (journalAction.type == ValueType.AddValue)
                    journal.Increment(journalAction.rvalue);
                else if (journalAction.type == ValueType.SetValue)
                    journal.UpdateQuality(journalAction.rvalue);
            }

            // Unlock Achievements
            CheckAllSideQuests();
        }
        else
        {
            // A type mismatch only logs an error. The method still returns true, like a successful
            // update.
            Debug.LogError("Cannot update journalType (" + desiredType.ToString() + "). " + journal.GetName() + " is " + journal.type.ToString());
        }

        return !simulate;
    }

    /// <summary>
    /// Re-checks achievement conditions after each journal change. The side-quest goal needs all
    /// four journals of the first group and either of the next two. The bounty goal needs all
    /// eleven plus any of the three finals. The ruiner goal needs all three, and the patterns goal
    /// needs both patterns plus the melody variable. Unlock is called again on every check while a
    /// condition holds.
    /// </summary>
    private void CheckAllSideQuests()
    {
        Journal journalAVeseniumProblem = AirTableItem<Journal>.FindByUID("yJd3LMc1uLXjDNDL");
        Journal journalBillofRights = AirTableItem<Journal>.FindByUID("CtB3LRdkyLXjDxqK");
        Journal journalCassiasDisease = AirTableItem<Journal>.FindByUID("iDc3LSTcaLXjDdsi");
        Journal journalATwistedChase = AirTableItem<Journal>.FindByUID("CeU3LRf6JLXjDxqT");
        Journal journalAVisittothePerpetuals = AirTableItem<Journal>.FindByUID("4sg3LVCV1fdyvxof");
        Journal journalTheRotWithin = AirTableItem<Journal>.FindByUID("ijk3LRefoLXjDxqP");

        // The first group of four must all be completed.
        bool a =
            journalAVeseniumProblem.IsCompleted() &&
            journalBillofRights.IsCompleted() &&
            journalCassiasDisease.IsCompleted() &&
            journalATwistedChase.IsCompleted();

        bool b =
            journalAVisittothePerpetuals.IsCompleted() ||
            journalTheRotWithin.IsCompleted();

        if (a && b)
        {
            Achievement.Unlock(Achievement.FindByName("Vanilla_CompleteAllSideQuests"));
        }

        // Bounties
        Journal bounty1 = AirTableItem<Journal>.FindByUID("7ZU3RZEhgXagJxH8");
        Journal bounty2 = AirTableItem<Journal>.FindByUID("cm53RZCXwXagJxGu");
        Journal bounty3 = AirTableItem<Journal>.FindByUID("DYk3RZDWHXagJxGz");
        Journal bounty4 = AirTableItem<Journal>.FindByUID("FdE3RZE55XagJxH3");
        Journal bounty5 = AirTableItem<Journal>.FindByUID("PEB3NqZkZ5ET7mJ6");
        Journal bounty6 = AirTableItem<Journal>.FindByUID("Z5D3TjrUjh4s28cy");
        Journal bounty7 = AirTableItem<Journal>.FindByUID("nN83Tjr8ah4s28cv");
        Journal bounty8 = AirTableItem<Journal>.FindByUID("UcC3NqZhD5ET7mJ4");
        Journal bounty9 = AirTableItem<Journal>.FindByUID("Uxe3NqZYG5ET7mJ3");
        Journal bounty10 = AirTableItem<Journal>.FindByUID("Xys3Tjrnoh4s28d3");
        Journal bounty11 = AirTableItem<Journal>.FindByUID("YMp3NqZiw5ET7mJ5");
        Journal bountyFinal1 = AirTableItem<Journal>.FindByUID("ZaM3PjoADDJrFv8a");
        Journal bountyFinal2 = AirTableItem<Journal>.FindByUID("Tco3PjnTaDJrFv8W");
        Journal bountyFinal3 = AirTableItem<Journal>.FindByUID("Qvx3PoN7UDJrFW8F");

        // Each bounty journal is checked for null before IsCompleted, so a journal that is not
        // found makes the condition false instead of throwing.
        bool allBounties =
            bounty1 && bounty1.IsCompleted() &&
            bounty2 && bounty2.IsCompleted() &&
            bounty3 && bounty3.IsCompleted() &&
            bounty4 && bounty4.IsCompleted() &&
            bounty5 && bounty5.IsCompleted() &&
            bounty6 && bounty6.IsCompleted() &&
            bounty7 && bounty7.IsCompleted() &&
            bounty8 && bounty8.IsCompleted() &&
            bounty9 && bounty9.IsCompleted() &&
            bounty10 && bounty10.IsCompleted() &&
            bounty11 && bounty11.IsCompleted();

        bool anyFinalBounty =
            (bountyFinal1 && bountyFinal1.IsCompleted()) ||
            (bountyFinal2 && bountyFinal2.IsCompleted()) ||
            (bountyFinal3 && bountyFinal3.IsCompleted());

        if (allBounties && anyFinalBounty)
        {
            Achievement.Unlock("Vanilla_AllBounties");
        }

        // Ruiner
        Journal ruiner1 = AirTableItem<Journal>.FindByUID("naN3MRdTxMgQrbah");
        Journal ruiner2 = AirTableItem<Journal>.FindByUID("zxs3TnXc1h4s2NQC");
        Journal ruiner3 = AirTableItem<Journal>.FindByUID("s973MjS8VTwZnopn");

        if (ruiner1 && ruiner1.IsCompleted() && ruiner2 && ruiner2.IsCompleted() && ruiner3 && ruiner3.IsCompleted())
        {
            Achievement.Unlock("Vanilla_Ruiner");
        }

        // Unseen patterns
        Journal patterns1 = AirTableItem<Journal>.FindByUID("j1J3UYHvDJiXJw5r");
        Journal patterns2 = AirTableItem<Journal>.FindByUID("H6o3Q1of2Ahv3Arf");

        // The melody counts only when the global variable ventuliummelody holds the exact string
        // "1".
        bool melody = false;
        foreach (EventVar eventVar in GameEvent.globalVars)
        {
            if (eventVar.prop == "ventuliummelody" && eventVar.val == "1")
            {
                melody = true;
                break;
            }
        }

        melody = melody && patterns1 && patterns1.IsCompleted() && patterns2 && patterns2.IsCompleted();
        if (melody)
        {
            Achievement.Unlock("Vanilla_UnseenPatterns");
        }
    }

    // Run the perk task
    public bool RunAction(PerkAction perkAction, bool simulate = false)
    {
        // Only a real run is logged. The perk is removed, or added once through AddBase with count
        // 1, and the simulate flag is passed through.
        bool success = false;
        if (!simulate) Console.ActionLog("[PERK] " + String.RemoveAdd(perkAction.remove, perkAction.perk.GetName()));
        if (perkAction.remove) success = leader.perks.Remove(perkAction.perk, simulate);
        else success = leader.perks.AddBase(perkAction.perk, 1, false, simulate);
        return success;
    }

    // Run the goods task
    public bool RunAction(GoodsAction goodsAction, bool simulate = false)
    {
        // Buy / Sell is selected for merchant action
        MarketBlock marketBlock = goodsAction.marketBlock;
        // A market block with a price mode turns the action into a trade. A positive qty buys and
        // a negative qty sells. Any other action is a plain give or remove for each goods entry.
        if (marketBlock != null && marketBlock.mode != PriceMode.None)
        {
            int qty = marketBlock.qty;
            int price = goodsAction.goods.GetMarketPrice(marketBlock);

            if (price == 0) Debug.LogWarning("No price found for "+goodsAction.goods.GetName());

            if (!simulate) Console.ActionLog("[TRADE] " + String.Sign(qty) + " " + goodsAction.goods.GetName() + " @" + price);
            if (qty > 0)
            {
                // A simulated purchase returns whether the goods fit in the cargo.
                bool fits = caravan.cargo.IsAvailableSlotsForGoods(goodsAction.goods, qty);
                if (simulate) return fits;
                if (fits)
                {
                    caravan.cargo.Buy(goodsAction.goods, qty, price);
                }
                else
                {
                    // Goods that do not fit go to the throw-out list, and the price is still
                    // deducted.
                    caravan.cargo.AddThrow(goodsAction.goods, qty);
                    caravan.AddMoney(-price);
                }
            }
            else
            {
                // A sale needs at least -qty units in cargo. Without enough, the method removes
                // what it can with the partial flag set, logs a warning and adds price.
                bool hasEnough = caravan.cargo.CountGoodsQty(goodsAction.goods) >= -qty;
                if (simulate) return hasEnough;

                if (hasEnough)
                {
                    caravan.cargo.Sell(goodsAction.goods, -qty, price);
                }
                else
                {
                    caravan.cargo.Remove(goodsAction.goods, -qty, true, true, true, true, false);
                    Debug.LogWarning("Goods sell partially (" + goodsAction.goods.GetName() + ")");
                    caravan.AddMoney(price);
                }
            }

            return !simulate;
        }

        // Simple give/remove actions without buy/sell
        List<GoodsQty> gql = goodsAction.GetGoodsQtyList();
        // An action with no goods entries fails, in a simulation and in a real run alike.
        if (gql.Count == 0) return false;
        foreach (GoodsQty gq in gql)
        {
            Goods goods = gq.goods;
            int qty = gq.qty;

            if (goodsAction.remove)
            {
                if (!simulate) Console.ActionLog("remove " + goods.GetName());
                // Remove takes the whole held quantity and ignores the entry's qty. A simulation
                // fails on the first goods with none in cargo.
                int qtycount = caravan.cargo.CountGoodsQty(goods);
                if (simulate)
                {
                    // Simulation success (or try next)
                    if (qtycount == 0) return false;
                    else continue;
                }
                caravan.cargo.Remove(goods, qtycount, false, true, true, true, false);
            }
            else if (goodsAction.type == ValueType.AddValue || goodsAction.type == ValueType.AddPercent)
            {
                int changeval = 0;
                // For AddPercent, the change is the difference that a ModValue of qty percent
                // makes when applied to the held count. A simulation fails when none are held.
                if (goodsAction.type == ValueType.AddPercent)
                {
                    int cnt1 = caravan.cargo.CountGoodsQty(goods);
                    if (simulate && cnt1 == 0) return false;
                    var check = new ModValue(qty, ModType.AddPercent);
                    int test = cnt1;
                    check.Apply(ref test);
                    changeval = (test - cnt1);
                }
                else if (goodsAction.type == ValueType.AddValue)
                {
                    changeval = qty;
                }
                else
                {
                    Debug.LogError("Invalid action");
                }

                if (!simulate) Console.ActionLog(String.Sign(changeval) + " " + goods.GetName());

                // Positive changes need cargo room, and overflow goes to the throw-out list. In a
                // simulation, any goods that does not fit fails the whole action.
                if (changeval > 0)
                {
                    bool fits = caravan.cargo.IsAvailableSlotsForGoods(goods, changeval);
                    if (simulate)
                    {
                        // Simulation success (or try next)
                        if (fits) continue;
                        return false;
                    }

                    if (fits) caravan.cargo.Add(goods, changeval);
                    else caravan.cargo.AddThrow(goods, changeval);
                }
                else
                {
                    // Removal passes the nostash and dostash flags to Remove. If too few are held,
                    // it removes partially and logs a warning.
                    bool hasEnough = caravan.cargo.CountGoodsQty(goods) >= -changeval;
                    if (simulate)
                    {
                        // Simulation success (or try next)
                        if (hasEnough) continue;
                        return false;
                    }

                    if (hasEnough) caravan.cargo.Remove(goods, -changeval, false, true, !goodsAction.nostash, true, goodsAction.dostash);
                    else
                    {
                        caravan.cargo.Remove(goods, -changeval, true, true, !goodsAction.nostash, true, goodsAction.dostash);
                        Debug.LogWarning("Goods partially removed (" + goods.GetName() + ")");
                    }
                }
            }
        }

        // A simulation that reaches this point returns true, and a real run returns false, which
        // is the same !simulate value the other handlers return.
        if (simulate) return true;
        return !simulate;
    }

    // Run the item task
    public bool RunAction(ItemAction itemAction, bool simulate = false)
    {
        // Buy / Sell is selected for merchant action
        MarketBlock marketBlock = itemAction.marketBlock;
        // Buying always succeeds in a simulation. A real purchase adds the items and deducts the
        // price. Selling first tries an exact removal, which the simulation checks, and then falls
        // back to a partial removal. The price is added either way.
        if (marketBlock != null && marketBlock.mode != PriceMode.None)
        {
            int qty = marketBlock.qty;
            int price = itemAction.item.GetMarketPrice(marketBlock);

            if (price == 0) Debug.LogWarning("No price found for "+itemAction.item.GetName());

            if (!simulate) Console.ActionLog("[TRADE] " + String.Sign(qty) + " " + itemAction.item.GetName() + " @" + price);
            if (qty > 0)
            {
                if (simulate) return true;
                caravan.itemHolder.Add(itemAction.item, qty);
                caravan.AddMoney(-price);
            }
            else
            {
                // The simulation result is the exact removal's success, so a simulated sale fails
                // when too few items are held.
                bool isSuccess = caravan.itemHolder.Remove(itemAction.item, -qty, false, simulate);
                if (simulate) return isSuccess;
                if (!isSuccess)
                {
                    caravan.itemHolder.GetCount(itemAction.item);
                    caravan.itemHolder.Remove(itemAction.item, -qty, true, false);
                    Debug.LogWarning("Item partially removed (" + itemAction.item.GetName() + ")");
                }
                caravan.AddMoney(price);
            }

            return !simulate;
        }

        // Simple give/remove actions without buy/sell
        if (itemAction.remove)
        {
            // Remove takes every item of this kind that is held. A simulation succeeds when at
            // least one is held.
            int cnt = caravan.itemHolder.GetCount(itemAction.item);
            if (simulate) return cnt > 0;

            Console.ActionLog("remove " + itemAction.item.GetName());
            if (!simulate) caravan.itemHolder.Remove(itemAction.item, cnt, false, false);
        }
        else if (itemAction.type == ValueType.AddValue)
        {
            // A positive rvalue adds that many items. Zero or a negative value removes -rvalue,
            // with a partial removal when the exact one fails.
            if (itemAction.rvalue > 0)
            {
                bool isSuccess = caravan.itemHolder.Add(itemAction.item, itemAction.rvalue, simulate);
                if (simulate) return isSuccess;

                Console.ActionLog(String.Sign(itemAction.rvalue) + " " + itemAction.item.GetName());
            }
            else
            {
                bool isSuccess = caravan.itemHolder.Remove(itemAction.item, -itemAction.rvalue, false, simulate);
                if (simulate) return isSuccess;

                Console.ActionLog(String.Sign(itemAction.rvalue) + " " + itemAction.item.GetName());
                if (!isSuccess)
                {
                    caravan.itemHolder.Remove(itemAction.item, -itemAction.rvalue, true, false);
                    Debug.LogWarning("Item partially removed (" + itemAction.item.GetName() + ")");
                }
            }
        }

        return !simulate;
    }

    // Run the gear task
    public bool RunAction(GearAction gearAction, bool simulate = false)
    {
        // Buy / Sell is selected for merchant action
        MarketBlock marketBlock = gearAction.marketBlock;
        // Buying adds one gear per unit of qty and then deducts the price. Selling removes one at
        // a time, stops at the first missing gear, and adds the price.
        if (marketBlock != null && marketBlock.mode != PriceMode.None)
        {
            int qty = marketBlock.qty;
            int price = gearAction.gear.GetMarketPrice(marketBlock);

            if (price == 0) Debug.LogWarning("No price found for "+gearAction.gear.GetName());

            if (!simulate) Console.ActionLog("[TRADE] " + String.Sign(qty) + " " + gearAction.gear.GetName() + " @" + price);
            if (qty > 0)
            {
                if (simulate) return true;
				// Each unit is added separately, so buying three calls Add three times.
				for (int i = 0; i < qty; i++) caravan.gearHolder.Add(gearAction.gear);
				caravan.AddMoney(-price);
            }
            else
            {
                int removed = 0;
                // A simulated sale needs at least -qty gears held.
                if (simulate) return caravan.gearHolder.GetCount(gearAction.gear) >= -qty;
                for (int i = 0; i < -qty; i++) if (caravan.gearHolder.Remove(gearAction.gear)) removed++; else { Debug.LogWarning("Gear not found to remove (" + gearAction.gear.GetName() + ")"); break; }
				caravan.AddMoney(price);
            }

            return !simulate;
        }

        // Simple give/remove actions without buy/sell
        if (gearAction.remove)
        {
            // remove takes every gear of this kind through RemoveAll. A simulation needs at least
            // one held.
            if (simulate) return caravan.gearHolder.GetCount(gearAction.gear) > 0;
            Console.ActionLog("remove " + gearAction.gear.GetName());
            if (!caravan.gearHolder.RemoveAll(gearAction.gear)) Debug.LogWarning("Gear not found to remove (" + gearAction.gear.GetName() + ")");
        }
        else if (gearAction.type == ValueType.AddValue && gearAction.rvalue < 0)
        {
            // A negative rvalue removes exactly one gear, whatever its size.
            if (simulate) return caravan.gearHolder.GetCount(gearAction.gear) > 0;
            Console.ActionLog(String.Sign(gearAction.rvalue) + " " + gearAction.gear.GetName());
            if (!caravan.gearHolder.Remove(gearAction.gear)) Debug.LogWarning("Gear not found to remove (" + gearAction.gear.GetName() + ")");
        }
        else
        {
            // Every other case adds exactly one gear, whatever rvalue holds.
            if (simulate) return true;
            Console.ActionLog("add " + gearAction.gear.GetName());
            caravan.gearHolder.Add(gearAction.gear);
        }

        return !simulate;
    }

    // Run the equipment task
    public bool RunAction(EquipmentAction equipmentAction, bool simulate = false)
    {
        // Buy / Sell is selected for merchant action
        MarketBlock marketBlock = equipmentAction.marketBlock;
        // Trades go through the equipment holder's Buy and Sell, passing price and count. A
        // simulated sale needs at least -qty pieces held.
        if (marketBlock != null && marketBlock.mode != PriceMode.None)
        {
            int qty = marketBlock.qty;
            int price = equipmentAction.equipment.GetMarketPrice(marketBlock);

            if (price == 0) Debug.LogWarning("No price found for "+equipmentAction.equipment.GetName());

            if (!simulate) Console.ActionLog("[TRADE] " + String.Sign(qty) + " " + equipmentAction.equipment.GetName() + " @" + price);
            if (qty > 0)
            {
                if (simulate) return true;
                caravan.equipmentHolder.Buy(equipmentAction.equipment, price, qty);
            }
            else
            {
                if (simulate) return caravan.equipmentHolder.GetCount(equipmentAction.equipment) >= -qty;
                caravan.equipmentHolder.Sell(equipmentAction.equipment, price, -qty);
            }

            return !simulate;
        }

        // Simple give/remove actions without buy/sell
        if (equipmentAction.remove)
        {
            // remove calls Remove with true, a negative value calls it with false, and any other
            // case adds one piece. The two removal calls differ only in that flag.
            if (simulate) return caravan.equipmentHolder.GetCount(equipmentAction.equipment) > 0;
            Console.ActionLog("remove " + equipmentAction.equipment.GetName());
            if (!caravan.equipmentHolder.Remove(equipmentAction.equipment, true)) Debug.LogWarning("Equipment not found to remove (" + equipmentAction.equipment.GetName() + ")");
        }
        else if (equipmentAction.type == ValueType.AddValue && equipmentAction.value < 0)
        {
            if (simulate) return caravan.equipmentHolder.GetCount(equipmentAction.equipment) > 0;
            Console.ActionLog(String.Sign(equipmentAction.value) + " " + equipmentAction.equipment.GetName());
            if (!caravan.equipmentHolder.Remove(equipmentAction.equipment, false)) Debug.LogWarning("Equipment not found to remove (" + equipmentAction.equipment.GetName() + ")");
        }
        else
        {
            if (simulate) return true;
            Console.ActionLog("add " + equipmentAction.equipment.GetName());
            caravan.equipmentHolder.Add(equipmentAction.equipment, true);
        }

        return !simulate;
    }

    // Run the character task
    public bool RunAction(CharacterAction characterAction, bool simulate = false)
    {
        // Add/Remove a character (always one)
        if (characterAction.type != ValueType.AddValue || characterAction.stat == CharacterStat.Unknown)
        {
            // This branch adds, removes or resets a whole side character. It applies when the type
            // is Unknown and the stat is not Health. A simulation checks membership: remove and
            // reset need the character in the caravan, and add needs it absent.
            if (characterAction.stat != CharacterStat.Health && characterAction.type == ValueType.Unknown)
            {
                // Side character add/remove/resetting
                Character character = characterAction.GetCharacter();
                if (characterAction.remove)
                {
                    if (simulate) return caravan.HasCharacter(character);
                    caravan.RemoveCharacter(character);
                }
                else if (characterAction.reset)
                {
                    if (simulate) return caravan.HasCharacter(character);
                    caravan.ResetCharacter(character);
                }
                else
                {
                    if (simulate) return !caravan.HasCharacter(character);
                    caravan.AddPlayerCharacter(character);
                }

                if (!simulate && character)
                {
                    if (characterAction.reset) Console.ActionLog("[COMPANION] reset " + character.GetName());
                    else Console.ActionLog("[COMPANION] " + String.RemoveAdd(characterAction.remove, character.GetName()));
                }

                return !simulate;
            }
        }

        // Modify character. gchar is selected from Vagrus, Some Companion or All Companion? gread and gslot too
        bool modified = false;
        // All selects GetCharacters(true) and IgnoreHeroselect selects GetCharacters(false). A
        // specific character is used only when no hero selection is active or the character is
        // part of it. The other cases log a warning and select nobody.
        List<GameCharacter> gcharList = new List<GameCharacter>();
        if (characterAction.GetCharacter())
        {
            if (characterAction.character.IsAll())
            {
                // All companion
                foreach (GameCharacter gc in caravan.GetCharacters(true))
                {
                    gcharList.Add(gc);
                }
            }
            else if (characterAction.character.IsIgnoreHeroselect())
            {
                // All companion
                foreach (GameCharacter gc in caravan.GetCharacters(false))
                {
                    gcharList.Add(gc);
                }
            }
            else
            {
                // A character that is absent, or left out of an active hero selection, is skipped
                // with a warning explaining which check failed.
                GameCharacter gc = caravan.GetGameCharacter(characterAction.GetCharacter());
                if (gc != null && (!caravan.HasHeroSelect() || caravan.IsCharacterHeroselect(gc)))
                {
                    gcharList.Add(gc);
                }
                else
                {
                    if (gc == null) Debug.LogWarning("gchar == null while characterAction.character=" + (characterAction.character ? characterAction.character.GameName() : " null"));
                    else Debug.LogWarning("gchar != null while caravan.HasHeroSelect()=" + caravan.HasHeroSelect() + " and caravan.IsCharacterHeroselect(gchar))=" + caravan.IsCharacterHeroselect(gc));
                }
            }
        }
        else if (characterAction.GetCharacter() == null) Debug.LogWarning("characterAction.GetCharacter()");

        // No crew members
        if (gcharList.Count < 1)
        {
            Debug.LogWarning("No selected character for characterAction while characterAction.character=" + (characterAction.character ? characterAction.character.GameName() : " null"));
            return false;
        }

        // Debug the selected characters
        if (IsTest())
        {
            // In test mode the selected names are logged before the changes are applied.
            string debughelp = "";
            foreach (GameCharacter gc in gcharList) debughelp += gc.GameName() + ", ";
            Debug.LogWarning("Characters in RunAction " + debughelp);
        }

        // Selected characters ok
        foreach (GameCharacter gchar in gcharList)
        {
            // AddValue with a known stat goes through ModifyCharacterStat. The method returns true
            // if any selected character was changed.
            if (characterAction.type == ValueType.AddValue && characterAction.stat != CharacterStat.Unknown)
            {
                if (caravan.ModifyCharacterStat(gchar, characterAction.stat, characterAction.health, characterAction.value, simulate))
                {
                    modified = true;
                }
            }
            else
            {
                if (characterAction.stat == CharacterStat.Health)
                {
                    // HealAction heals each character twice with a critical success, and four
                    // times in easy mode. A simulation reports success without healing.
                    if (characterAction.health == Health.HealAction)
                    {
                        if (gchar != null)
                        {
                            modified = true;
                            if (!simulate)
                            {
                                int ignored = 0;
                                gchar.Heal(CriticalTestResult.CritSuccess, true, ref ignored);
                                gchar.Heal(CriticalTestResult.CritSuccess, true, ref ignored);
                                if (IsEasyMode())
                                {
                                    gchar.Heal(CriticalTestResult.CritSuccess, true, ref ignored);
                                    gchar.Heal(CriticalTestResult.CritSuccess, true, ref ignored);
                                }
                            }
                        }
                    }
                    else if (caravan.ModifyCharacterStat(gchar, characterAction.stat, characterAction.health, characterAction.value, simulate))
                    {
                        modified = true;
                    }
                }
            }
        }
        return modified;
    }

    // Run the passenger task
    public bool RunAction(PassengerAction passengerAction, bool simulate = false)
    {
        // The passenger is randomised before every add, simulated or real, and Add then receives
        // the simulate flag.
        if (!simulate && passengerAction.passenger) Console.ActionLog("[PASSENGER] " + String.RemoveAdd(passengerAction.remove, passengerAction.passenger.GetName()));
        if (passengerAction.remove) return caravan.passengerHolder.Remove(passengerAction.passenger, simulate);
        passengerAction.passenger.Randomize();
        return caravan.passengerHolder.Add(passengerAction.passenger, simulate);
    }

    // Run the achievement task
    public bool RunAction(AchievementAction achievementAction, bool simulate = false) => simulate ? true : Achievement.Unlock(achievementAction.achievement);

    // Run the node task
    public bool RunAction(NodeAction nodeAction, bool simulate = false)
    {
        // A node that is missing fails, and a simulation otherwise succeeds. The first field that
        // differs from its default decides the effect, in the order written: POI type, settlement
        // type, condition, beast, contraband, slavery, mansio level, unrest, jump. When none is
        // set, a news item is added.
        Node node = nodeAction.rnode;
        if (!node) return false;
        if (simulate) return true;

        if (nodeAction.poiType != POIType.None)
        {
            Console.ActionLog("POIType." + nodeAction.poiType.ToString() + " @" + node.GetName());
            node.OverridePOIType(nodeAction.poiType);
        }
        else if (nodeAction.settlementType != SettlementType.None)
        {
            Console.ActionLog("SettlementType." + nodeAction.settlementType.ToString() + " @" + node.GetName());
            node.OverrideSettlementType(nodeAction.settlementType);
        }
        else if (nodeAction.condition != NodeCondition.None)
        {
            // Command 1 adds the condition and 2 replaces it, with a start of today, an expiry
            // after conditionExpire days and protection for conditionProtect days past the expiry.
            // For example, day 100 with 5 and 3 gives 100, 105 and 108. Command 3 removes the
            // condition.
            if (nodeAction.conditionCmd == 1 || nodeAction.conditionCmd == 2)
            {
                // Set Max(); 2 = Force = Set();
                ConditionEntry c = new ConditionEntry(nodeAction.condition, calendar.GetDayStamp(), calendar.GetDayStamp() + nodeAction.conditionExpire, calendar.GetDayStamp() + nodeAction.conditionExpire + nodeAction.conditionProtect);
                if (nodeAction.conditionCmd == 1) node.AddCondition(c);
                else node.SetCondition(c);
            }
            else if (nodeAction.conditionCmd == 3)
            {
                // Remove
                node.RemoveCondition(nodeAction.condition);
            }
        }
        else if (nodeAction.beastType != BeastType.Unknown)
        {
            node.AddBeastType(nodeAction.beastType);
        }
        else if (nodeAction.contraband != 0)
        {
            Console.ActionLog("Contraband " + nodeAction.contraband.ToString() + " @" + node.GetName());
            node.OverrideContraband(nodeAction.contraband);
        }
        else if (nodeAction.slavery != 0)
        {
            Console.ActionLog("Slavery " + nodeAction.slavery.ToString() + " @" + node.GetName());
            node.OverrideSlavery(nodeAction.slavery);
        }
        else if (nodeAction.mansiolevel != 0)
        {
            Console.ActionLog("Mansiolevel " + nodeAction.mansiolevel.ToString() + " @" + node.GetName());
            node.OverrideMansioLevel(nodeAction.mansiolevel);
        }
        else if(nodeAction.unrest != 0)
        {
            // Add/Remove Unrest
            Console.ActionLog("Unrest " + nodeAction.unrest.ToString() + " @" + node.GetName());
            node.AddUnrest(nodeAction.unrest);
        }
        else if(nodeAction.jumpto != false)
        {
            // The jump uses the node found by the UID in nodeAction.node, not rnode. An unknown
            // UID leaves the caravan where it is.
            Node n = Node.FindByUID(nodeAction.node);
            if(n != null)
            {
                Console.ActionLog("Jumped to " + n?.GetName());
                game.caravan.TeleportToNode(n);
            }
        }
        else
        {
            // News type; newsvalue can be empty 1 digit
            // major = 1, normal = 2, minor = 3
            int newsType = (nodeAction.rfreshvalue >= 0) ? nodeAction.rfreshvalue : 1;
            // A negative rfreshvalue falls back to news type 1.
            Console.ActionLog("News (" + newsType + ") @" + node.GetName());
            game.caravan.newsHolder.Add(node, newsType);
        }

        return true;
    }

    // Run the node task
    public bool RunAction(RegionAction regionAction, bool simulate = false)
    {
        // Only unrest is supported. Any other region action logs an error but still returns true.
        Region region = Region.FindByUID(regionAction.region);
        if (!region) return false;
        if (simulate) return true;

        // Node effects to the affected region
        if (regionAction.unrest != 0)
        {
            Console.ActionLog(String.Sign(regionAction.unrest) + " unrest @" + region.GetName());
            region.AddUnrest(regionAction.unrest);
        }
        else
        {
            Debug.LogError("Unknown region action");
        }


        return true;
    }

    // Run the line task
    public bool RunAction(LineAction lineAction)
    {
        // Has no simulate mode. Each listed line is hidden or shown, unknown UIDs are skipped, and
        // all nodes refresh once afterwards.
        foreach (string luid in lineAction.lines)
        {
            Line line = Line.FindByUID(luid);
            if (line) line.SetHidden(!lineAction.show);
        }
        Node.RefreshAll();
        return true;
    }

    // Run the faction task
    public bool RunAction(FactionAction factionAction, bool simulate = false)
    {
        // A simulation always succeeds. A real run logs the change and adds rvalue to the
        // faction's reputation.
        Faction faction = factionAction.faction;
        if (!simulate)
        {
            Console.ActionLog(String.Sign(factionAction.rvalue) + " reputation @" + (faction ? faction.GetName(false) : "null"));
            faction.AddReputation(factionAction.rvalue);
        }
        return true;
    }

    // Run the faction task
    public bool RunAction(RumorAction rumorAction, bool simulate = false)
    {
        // Only a real run is logged. Add or Remove receives the simulate flag, and its result is
        // returned.
        if (!simulate) Console.ActionLog("[RUMOR] " + String.RemoveAdd(rumorAction.remove, rumorAction.rumor.GetName()));
        if (rumorAction.remove) return caravan.rumorHolder.Remove(rumorAction.rumor, simulate);
        return caravan.rumorHolder.Add(rumorAction.rumor, simulate);
    }

    // Run the property task
    public bool RunAction(PropertyAction propertyAction, bool simulate = false)
    {
        // Selected prop
        Prop prop = propertyAction.property.prop;

        // Buy / Sell is selected for merchant action
        MarketBlock marketBlock = propertyAction.marketBlock;
        // Trades crew properties. Slave trades also notify the caravan with the direction. The
        // price comes from the Crew entry bound to the property, or 0 without one. A simulation
        // succeeds only when AddCrewAction reports exactly qty.
        if (marketBlock != null && marketBlock.mode != PriceMode.None)
        {
            // Property remove is not supported now (use status instead except crew)

            int qty = marketBlock.qty;

            if (prop == Prop.Slave) caravan.SlaveTradeAction(qty < 0);

            Crew crewprop = Crew.FindByProperty(prop);
            int price = crewprop ? crewprop.GetMarketPrice(marketBlock) : 0;

            if (price == 0) Debug.LogWarning("No price found for " + prop.ToString());

            int res = 0;
            if (!simulate) Console.ActionLog("[TRADE] " + String.Sign(qty) + " " + prop.ToString() + " @" + price);
            if (qty > 0)
            {
                res = caravan.AddCrewAction(prop, qty, simulate);
                if (simulate) return (res == qty);
                caravan.AddMoney(-price);
            }
            else
            {
                res = caravan.AddCrewAction(prop, qty, simulate);
                if (simulate) return (res == qty);
                caravan.AddMoney(price);
            }

            return !simulate;
        }

        // It is needed for changer function (crew.health - agent.health = player's crew score)
        bool success = true;
        // An Any-companion target is rejected, because an action must name whom it changes.
        if (propertyAction.rcharacter && propertyAction.rcharacter.IsAny())
        {
            Debug.LogError("Cannot execute action on Any Companion ");
            return false;
        }

        // Selected characters
        List<GameCharacter> gcharList = new List<GameCharacter>();
        // Selection works as in the character handler. Without rcharacter, a single null entry
        // makes the caravan itself the target. An unusable specific character leaves success
        // false.
        if (propertyAction.rcharacter)
        {
            if (propertyAction.rcharacter.IsAll())
            {
                // All companion
                foreach (GameCharacter gc in caravan.GetCharacters(true))
                {
                    gcharList.Add(gc);
                }
            }
            else if (propertyAction.rcharacter.IsIgnoreHeroselect())
            {
                // All companions, not just whos on the heroselect
                foreach (GameCharacter gc in caravan.GetCharacters(false))
                {
                    gcharList.Add(gc);
                }
            }
            else
            {
                GameCharacter gc = caravan.GetGameCharacter(propertyAction.rcharacter);
                if (gc != null)
                {
                    if (!caravan.HasHeroSelect() || caravan.IsCharacterHeroselect(gc))
                    {
                        gcharList.Add(gc);
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
        }
        else
        {
            // Crew
            gcharList.Add(null);
        }

        // Selected characters ok
        foreach (GameCharacter gchar in gcharList)
        {
            // Target property
            PropInstance pr = null;

            // Find for gameobject or caravan
            if (gchar != null)
            {
                // Numeric properties are looked up on the character or on the caravan. A missing
                // one fails the whole action at once, with a warning only when the property is
                // available.
                if (propertyAction.property.type == PropertyType.Numeric) pr = gchar.FindProperty(prop);
            }
            else
            {
                if (propertyAction.property.type == PropertyType.Numeric) pr = caravan.FindProperty(prop);
            }

            // Condition, action while event choice is visible
            bool noWhileCondition = (propertyAction.rprop == null) || (propertyAction.rprop.Count == 0);

            // Property changers
            if (propertyAction.property.type == PropertyType.Numeric)
            {
                if (pr == null)
                {
                    if (propertyAction.property.IsAvailable()) Debug.LogWarning("Cannot find property: " + prop.ToString() + " (character: " + (gchar != null ? gchar.GetName() : "none") + ")");
                    return false;
                }

                // Value action
                if (propertyAction.type == ValueType.AddValue)
                {
                    // Success (simulate condition)
                    if (simulate)
                    {
                        // In a simulation, an action with rprop entries always passes. Otherwise
                        // pr.Add's simulated result decides.
                        if (!noWhileCondition || pr.Add(propertyAction.rvalue, true)) continue;
                        else success = false;
                    }
                    else
                    {
                        if (noWhileCondition)
                        {
                            // Properties in the CrewTotal list go through caravan.AddCrew, and all
                            // other properties change directly through pr.Add.
                            if (pr.IsPropList(PropList.CrewTotal))
                            {
                                Console.PropActionLog(propertyAction.rvalue, pr.property.prop, gchar);
                                caravan.AddCrew(pr.property.prop, propertyAction.rvalue);
                            }
                            else
                            {
                                Console.PropActionLog(propertyAction.rvalue, pr.property.prop, gchar);
                                pr.Add(propertyAction.rvalue);
                            }
                        }
                        else
                        {
                            // If event chance is good...
                            int res = 0;
                            // With rprop entries, rvalue is not used. Each PropQty is applied to
                            // the crew through AddCrewAction instead.
                            foreach (PropQty pq in propertyAction.rprop)
                            {
                                Console.PropActionLog(pq.qty, pq.prop, gchar);
                                res += caravan.AddCrewAction(pq.prop, pq.qty, simulate);
                            }
                        }
                    }
                }

                // Percent action
                else if (propertyAction.type == ValueType.AddPercent)
                {
                    // Success (simulate condition)
                    if (simulate)
                    {
                        // A percent change sets optional min and max limits only when maxchange is
                        // non-zero. The limits are cleared afterwards, so they never carry over to
                        // the next action.
                        if (!pr.AddPercent(propertyAction.rvalue, true)) success = false;
                    }
                    else
                    {
                        // Always do something on instance, total missing
                        if (propertyAction.maxchange != 0) pr.SetMinMaxChange(propertyAction.minchange, propertyAction.maxchange);
                        if (pr.IsPropList(PropList.CrewTotal))
						{
							Console.PropActionLog(propertyAction.rvalue, pr.property.prop);
							caravan.AddCrew(pr.property.prop, propertyAction.rvalue, false, true);
						}
                        else
                        {
                            Console.PropActionLog(propertyAction.rvalue, pr.property.prop);
                            pr.AddPercent(propertyAction.rvalue);
                        }
                        pr.ResetMinMaxChange();
                    }
                }
            }

            // Status action
            else if (propertyAction.property.type == PropertyType.Status)
            {
                // Status properties are added to or removed from the character, or from the
                // caravan when no character is set. A simulation fails when removing a status that
                // is absent or adding one already present.
                if (gchar != null)
                {
                    if (propertyAction.remove)
                    {
                        if (simulate)
                        {
                            if (!gchar.HasStatus(propertyAction.property)) success = false;
                        }
                        else
                        {
                            Console.ActionLog("[STATUS] remove " + propertyAction.property.GetName() + " @" + gchar.GetName());
                            gchar.RemoveStatus(propertyAction.property);
                        }
                    }
                    else
                    {
                        if (simulate)
                        {
                            if (gchar.HasStatus(propertyAction.property)) success = false;
                        }
                        else
                        {
                            Console.ActionLog("[STATUS] add " + propertyAction.property.GetName() + " @" + gchar.GetName());
                            gchar.AddStatus(propertyAction.property);
                        }
                    }
                }
                else
                {
                    if (propertyAction.remove)
                    {
                        if (simulate)
                        {
                            if (!caravan.HasStatus(propertyAction.property)) success = false;
                        }
                        else
                        {
                            Console.ActionLog("[STATUS] remove " + propertyAction.property.GetName());
                            caravan.RemoveStatus(propertyAction.property);
                        }
                    }
                    else
                    {
                        if (simulate)
                        {
                            if (caravan.HasStatus(propertyAction.property)) success = false;
                        }
                        else
                        {
                            Console.ActionLog("[STATUS] add " + propertyAction.property.GetName());
                            caravan.AddStatus(propertyAction.property);
                        }
                    }
                }
            }
            else
            {
                // An unknown property type fails at once, even when more characters remain in the
                // list.
                Debug.LogError("Property type unknown for property " + propertyAction.property.GetName());
                return false;
            }
        }

        // return
        return success;
    }

    /// <summary>
    /// With a status set, the task's status changes. Otherwise the task is removed or added. Only
    /// the first task present, checked as trade, then mercenary, then exploration, is used. Without
    /// any task the result is false.
    /// </summary>
    public bool RunAction(TaskAction taskAction, bool simulate = false)
    {
        if (taskAction.status != TaskStatus.None)
        {
            // Replace the task in the holder
            if (taskAction.tradeTask) return caravan.taskHolder.SetStatus(taskAction.tradeTask, taskAction.status, simulate);
            if (taskAction.mercenaryTask) return caravan.taskHolder.SetStatus(taskAction.mercenaryTask, taskAction.status, simulate);
            if (taskAction.explorationTask) return caravan.taskHolder.SetStatus(taskAction.explorationTask, taskAction.status, simulate);
        }
        else
        {
            if (taskAction.remove)
            {
                // Remove the task from the holder
                if (taskAction.tradeTask) return caravan.taskHolder.Remove(taskAction.tradeTask, simulate);
                if (taskAction.mercenaryTask) return caravan.taskHolder.Remove(taskAction.mercenaryTask, simulate);
                if (taskAction.explorationTask) return caravan.taskHolder.Remove(taskAction.explorationTask, simulate);
            }
            else
            {
                // Add the task to the holder and schedule it
                if (taskAction.tradeTask) return caravan.taskHolder.Add(taskAction.tradeTask, simulate);
                if (taskAction.mercenaryTask) return caravan.taskHolder.Add(taskAction.mercenaryTask, simulate);
                if (taskAction.explorationTask) return caravan.taskHolder.Add(taskAction.explorationTask, simulate);
            }
        }
        return false; // debug trough
    }

    // Allow to add/remove calling, race and background types to the player on storylets
    public bool RunAction(LeaderAction leaderAction, bool simulate = false)
    {
        // A simulation always succeeds. Otherwise the first leader trait that is not Unknown is
        // set, in the order calling, race, background, ambition, and that setter's result is
        // returned.
        if (simulate) return true;

        if (leaderAction.callingType != CallingType.Unknown) return leader.SetCallingType(leaderAction.callingType);
        if (leaderAction.raceType != RaceType.Unknown) return leader.SetRaceType(leaderAction.raceType);
        if (leaderAction.backgroundType != BackgroundType.Unknown) return leader.SetBackgroundType(leaderAction.backgroundType);
        if (leaderAction.ambitionType != AmbitionType.Unknown) return leader.SetAmbitionType(leaderAction.ambitionType);
        return !simulate;
    }

    // Run the variable task
    public bool RunAction(VariableAction variableAction, bool simulate = false)
    {
        // The variable is set only when not simulating.
        if (!simulate) GameEvent.SetGlobalVariable(variableAction.prop, variableAction.value, variableAction.relation);
        // A simulation never sets the variable and returns false. A real run returns true.
        return !simulate;
    }

    /// <summary>
    /// Marks the entry as fired before it runs, so the cleanup in RunScheduledActions removes it.
    /// Only the first non-null action field runs, as a real run, and its result is ignored.
    /// </summary>
    public void RunAction(ScheduledEventAction sact)
    {
        // Fired
        sact.fired = true;

        // Do real action
        if (sact.journalAction != null) RunAction(sact.journalAction);
        else if (sact.perkAction != null) RunAction(sact.perkAction);
        else if (sact.goodsAction != null) RunAction(sact.goodsAction);
        else if (sact.gearAction != null) RunAction(sact.gearAction);
        else if (sact.itemAction != null) RunAction(sact.itemAction);
        else if (sact.equipmentAction != null) RunAction(sact.equipmentAction);
        else if (sact.characterAction != null) RunAction(sact.characterAction);
        else if (sact.passengerAction != null) RunAction(sact.passengerAction);
        else if (sact.achievementAction != null) RunAction(sact.achievementAction);
        else if (sact.nodeAction != null) RunAction(sact.nodeAction);
        else if (sact.regionAction != null) RunAction(sact.regionAction);
        else if (sact.lineAction != null) RunAction(sact.lineAction);
        else if (sact.factionAction != null) RunAction(sact.factionAction);
        else if (sact.rumorAction != null) RunAction(sact.rumorAction);
        else if (sact.propertyAction != null) RunAction(sact.propertyAction);
        else if (sact.taskAction != null) RunAction(sact.taskAction);
        else if (sact.leaderAction != null) RunAction(sact.leaderAction);
        else if (sact.variableAction != null) RunAction(sact.variableAction);
    }

    // Run the required scheduled actions on storylet
    public void RunScheduledActions()
    {
        // Calender stamp for the check
        int timestamp = calendar.GetDayStamp();

        // Prevention for loop recursion by choices run actions
        if (processingScheduledActions) return;

        // Iterate trough all scheduled events
        processingScheduledActions = true;
        // Every entry whose day stamp is today or earlier runs. For example, on day 10 the entries
        // for days 9 and 10 run and the one for day 12 waits.
        foreach (ScheduledEventAction sact in scheduledEventActions)
        {
            if (timestamp >= sact.daystamp)
            {
                RunAction(sact);
            }
        }

        // Remove fired scheduled event
        processingScheduledActions = false;
        // Fired entries are removed walking backwards, so the indices still to be visited stay
        // valid while items are removed.
        for (int i = scheduledEventActions.Count - 1; i >= 0; i--) if (scheduledEventActions[i].fired) scheduledEventActions.RemoveAt(i);
    }

    // Remove all scheduled events
    public void ResetScheduledActions() => scheduledEventActions.Clear();

    // Fetch actions for saving
    public List<ScheduledEventAction> GetScheduledEventActions() => scheduledEventActions;

    /// <summary>
    /// Formats the stamp's day count and its difference from GetDayCount(0).
    /// </summary>
    private string FormatScheduleDay(int daystamp)
    {
        int days = calendar.GetDayCount(daystamp);
        int currentday = calendar.GetDayCount(0);
        return ("day=" + days + " (" + (days - currentday) + " days left), ");
    }

    /// <summary>
    /// Builds one line per action found on each entry, using that action's Format.
    /// </summary>
    public string FormatScheduledActions()
    {
        string res = "";
        foreach (ScheduledEventAction sact in scheduledEventActions)
        {
            if (sact.journalAction != null) res += FormatScheduleDay(sact.daystamp) + sact.journalAction.Format() + "\n";
            if (sact.propertyAction != null) res += FormatScheduleDay(sact.daystamp) + sact.propertyAction.Format() + "\n";
            if (sact.variableAction != null) res += FormatScheduleDay(sact.daystamp) + sact.variableAction.Format() + "\n";
            if (sact.leaderAction != null) res += FormatScheduleDay(sact.daystamp) + sact.leaderAction.Format() + "\n";

            if (sact.perkAction != null) res += FormatScheduleDay(sact.daystamp) + sact.perkAction.Format() + "\n";
            if (sact.goodsAction != null) res += FormatScheduleDay(sact.daystamp) + sact.goodsAction.Format() + "\n";
            if (sact.gearAction != null) res += FormatScheduleDay(sact.daystamp) + sact.gearAction.Format() + "\n";
            if (sact.itemAction != null) res += FormatScheduleDay(sact.daystamp) + sact.itemAction.Format() + "\n";
            if (sact.factionAction != null) res += FormatScheduleDay(sact.daystamp) + sact.factionAction.Format() + "\n";
            if (sact.nodeAction != null) res += FormatScheduleDay(sact.daystamp) + sact.nodeAction.Format() + "\n";
            if (sact.regionAction != null) res += FormatScheduleDay(sact.daystamp) + sact.regionAction.Format() + "\n";
            if (sact.lineAction != null) res += FormatScheduleDay(sact.daystamp) + sact.lineAction.Format() + "\n";
            if (sact.rumorAction != null) res += FormatScheduleDay(sact.daystamp) + sact.rumorAction.Format() + "\n";
            if (sact.propertyAction != null) res += FormatScheduleDay(sact.daystamp) + sact.propertyAction.Format() + "\n";
            if (sact.taskAction != null) res += FormatScheduleDay(sact.daystamp) + sact.taskAction.Format() + "\n";

            if (sact.equipmentAction != null) res += FormatScheduleDay(sact.daystamp) + sact.equipmentAction.Format() + "\n";
            if (sact.characterAction != null) res += FormatScheduleDay(sact.daystamp) + sact.characterAction.Format() + "\n";
            if (sact.passengerAction != null) res += FormatScheduleDay(sact.daystamp) + sact.passengerAction.Format() + "\n";
            if (sact.variableAction != null) res += FormatScheduleDay(sact.daystamp) + sact.variableAction.Format() + "\n";
        }
        return res;
    }

    // Load save scheduled actions
    public void LoadScheduledEventActions(List<ScheduledEventActionSave> eventActionSaves)
    {
        // Replaces the whole queue with fresh entries built from the saved records.
        scheduledEventActions = new List<ScheduledEventAction>();

        // Load and create object from the given action class type
        foreach (ScheduledEventActionSave eventActionSave in eventActionSaves)
        {
            scheduledEventActions.Add(new ScheduledEventAction(eventActionSave));
        }
    }

    // Run the journal task (postpone after days)
    public bool ScheduleAction(JournalAction journalAction, int afterdays, bool simulate)
    {
        // Each ScheduleAction method follows one pattern. A simulation delegates to RunAction with
        // simulate true. Otherwise the action is queued for today plus afterdays and the queue is
        // processed at once, so an afterdays of 0 runs immediately. Non-simulated calls always
        // return true.
        if (simulate) return RunAction(journalAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.journalAction = journalAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run achievement trigger
    public bool ScheduleAction(AchievementAction achievementAction, bool simulate)
    {
        // Achievements are queued for today, so the processing call right after unlocks them at
        // once.
        if (simulate) return RunAction(achievementAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp());
        se.achievementAction = achievementAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the leader task  (postpone after days);
    public bool ScheduleAction(LeaderAction leaderAction, int afterdays, bool simulate)
    {
        // Leader traits queued this way change on the day the stamp is reached.
        if (simulate) return RunAction(leaderAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.leaderAction = leaderAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the variable task (postpone after days)
    public bool ScheduleAction(VariableAction variableAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(variableAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.variableAction = variableAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the perk task  (postpone after days);
    public bool ScheduleAction(PerkAction perkAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(perkAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.perkAction = perkAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the goods task (postpone after days)
    public bool ScheduleAction(GoodsAction goodsAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(goodsAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.goodsAction = goodsAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the gear task (postpone after days)
    public bool ScheduleAction(GearAction gearAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(gearAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.gearAction = gearAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the item task (postpone after days)
    public bool ScheduleAction(ItemAction itemAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(itemAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.itemAction = itemAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the equipment task (postpone after days)
    public bool ScheduleAction(EquipmentAction equipmentAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(equipmentAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.equipmentAction = equipmentAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the character task (postpone after days)
    public bool ScheduleAction(CharacterAction characterAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(characterAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.characterAction = characterAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the passenger task (postpone after days)
    public bool ScheduleAction(PassengerAction passengerAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(passengerAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.passengerAction = passengerAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the node task (postpone after days)
    public bool ScheduleAction(NodeAction nodeAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(nodeAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.nodeAction = nodeAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the node task (postpone after days)
    public bool ScheduleAction(RegionAction regionAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(regionAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.regionAction = regionAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the line task (postpone after days after caravan arival (move thread))
    public bool ScheduleAction(LineAction lineAction)
    {
        // Line actions are always queued for today and have no simulate mode.
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp());
        se.lineAction = lineAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the faction task (postpone after days after caravan arival (move thread))
    public bool ScheduleAction(FactionAction factionAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(factionAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.factionAction = factionAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the faction task (postpone after days after caravan arival (move thread))
    public bool ScheduleAction(RumorAction rumorAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(rumorAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.rumorAction = rumorAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the property task  (postpone after days);
    public bool ScheduleAction(PropertyAction propertyAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(propertyAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.propertyAction = propertyAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }

    // Run the task task  (postpone after days);
    public bool ScheduleAction(TaskAction taskAction, int afterdays, bool simulate)
    {
        if (simulate) return RunAction(taskAction, true);
        ScheduledEventAction se = new ScheduledEventAction(calendar.GetDayStamp() + afterdays);
        se.taskAction = taskAction;
        scheduledEventActions.Add(se);
        RunScheduledActions();
        return true;
    }
    /// <summary>
    /// Unless force is set, test mode skips the game over. The prologue tutorial shows its own
    /// game-over tutorial. Any other mode unlocks an achievement and opens the game-over UI.
    /// </summary>
    public bool GameOver(bool force = true)
    {
        if (!force && IsTest())
        {
            Debug.LogWarning("GameOver skipped by test mode");
            return false;
        }

        Console.Debug("GameOver()");

        // Vanilla game mechanism
        if (IsPrologueTutorial()) ShowTutorialGameOver();
        else
        {
            // The achievement is unlocked before the game-over UI opens.
            Achievement.Unlock(Achievement.FindByUID("rec6oPbOGOIN9SJRJ"));
            game.caravan.OpenGameOverUI();
        }

        return true;
    }
    /// <summary>
    /// Unless force is set, test mode skips the win. The win achievement is unlocked first, then
    /// the ambition achievement. Each region achievement needs its region enabled and its status
    /// held. Extra achievements cover auto-save-only runs and runs with all three regions. Finally
    /// the win UI opens.
    /// </summary>
    public bool WinGame(bool force = true)
    {
        if (!force && IsTest())
        {
            Debug.LogWarning("WinGame skipped by test mode");
            return false;
        }

        Console.Debug("WinGame()");

        // Player wins
        Achievement.Unlock(Achievement.FindByUID("recF8r33B2v0OJLoU"));

        // Ambition achievements
        switch (game.leader.GetAmbitionType())
        {
            // Only the ambition the leader holds is unlocked. Ambitions without a case add
            // nothing.
            case AmbitionType.Wealth: Achievement.Unlock(Achievement.FindByUID("recAHUR9Ot4Ona25m")); break;
            case AmbitionType.Renown: Achievement.Unlock(Achievement.FindByUID("recCISCQbiyKlZ48r")); break;
            case AmbitionType.Knowledge: Achievement.Unlock(Achievement.FindByUID("recjGu504MBPuat8M")); break;
        }

        // Region achievements
        if (game.caravan.sergorodOn && caravan.HasStatus(Property.FindByUID("reciYlYGxA2OMEkUG"))) Achievement.Unlock(Achievement.FindByUID("rec5LljLVJNFBbqM7"));
        if (game.caravan.ahskulOn && caravan.HasStatus(Property.FindByUID("recPz7824zWs9OSlO"))) Achievement.Unlock(Achievement.FindByUID("rec3hh7oB9ruv6JGU"));
        if (game.caravan.balurkaalOn && caravan.HasStatus(Property.FindByUID("recq4hY6CpF4xxayL"))) Achievement.Unlock(Achievement.FindByUID("recg4E4fIULrcmWHf"));

        // allRegions adds one achievement of its own, plus a further one when the run also used
        // auto-save only.
        bool allRegions = game.caravan.sergorodOn && game.caravan.ahskulOn && game.caravan.balurkaalOn;
        if (game.caravan.autoSaveOnly)
        {
            Achievement.Unlock(Achievement.FindByUID("reci2n7ETvVoLirfw"));
            if (allRegions) Achievement.Unlock(Achievement.FindByUID("recZCFmbe7ntmqBwP"));
        }
        if (allRegions) Achievement.Unlock(Achievement.FindByUID("recUWSZeO20bxbIwY"));

        game.caravan.OpenWinGameUI();

        return true;
    }

    // End of game only in tutorial
    public void TutorialEnd()
    {
        // Closes the map panels and all UI, then opens the campfire, which ends the demo in demo
        // builds and the tutorial otherwise.
        Console.Debug("TutorialEnd()");

        // Close map
        map.ShowMapCodex(false);
        map.ShowMapJournal(false);
        map.ShowMapChart(false);
        map.ShowMapLeader(false);

        // Close others in tutorial mode
        caravan.CloseAllUI(true, true);

        // Lunch Campfire
        caravan.OpenUI(MenuType.CampFire);

        if (IsDemo())
        {
            caravan.campFireUI.EndDemo();
        }
        else
        {
            caravan.campFireUI.EndTutorial();
        }
    }

    /// <summary>
    /// Marks the tutorial as over, opens one of the game-over tutorials with GoMainMenuLoad as its
    /// callback, and switches off movement, node actions, the mini panels, node clicks and event
    /// choices.
    /// </summary>
    private void ShowTutorialGameOver()
    {
        // Tutorial stuff
        Tutorial.status.gameOver = true;

        // GetRandom(1, 5) excludes its maximum, so the name is GameOver1 to GameOver4.
        Tutorial tutorial = Tutorial.FindByName("GameOver" + GetRandom(1, 5));
        caravan.OpenTutorialUI(tutorial, GoMainMenuLoad);

        // Disable all icons
        Tutorial.status.moveEnabled = false;
        Tutorial.status.nodeActionsEnabled = false;
        Tutorial.status.miniCaravanEnabled = false;
        Tutorial.status.miniRoleEnabled = false;
        Tutorial.status.miniRoleEnabled = false;
        Tutorial.status.nodeClickable = false;
        Tutorial.status.eventChoicesEnabled = false;
        map.ShowMapCodex(false);
        map.ShowMapJournal(false);
        map.ShowMapChart(false);
        map.ShowMapLeader(false);
    }

    /// <summary>
    /// Opens the main menu with Resume and SaveGame disabled.
    /// </summary>
    private void GoMainMenuLoad()
    {
        // Open Main Menu
        caravan.OpenMainMenuUI(false, true);

        // Disable continue button on the main menu
        caravan.mainMenuUI.ButtonEnable(MMButton.Resume, false);
        caravan.mainMenuUI.ButtonEnable(MMButton.SaveGame, false);
    }
}
