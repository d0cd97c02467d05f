/*
 * Drives a persistent loading overlay. At startup it reads the build config and settings, loads
 * every data pool, then loads "MainScene" asynchronously while filling a progress bar and cycling
 * tips. The bar fills in two parts: each of the 43 pool loads adds SinglePoolStep, up to about
 * 0.72. Scene loading then maps op.progress onto the next 0.18, and the bar is set to 1 once the
 * scene is done. After that first load, other code calls FadeInAnim and FadeOutAnim to show and
 * hide the overlay. Update animates those fades frame by frame from the shared fade state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vagrus;
using Vagrus.Data;
using draveVel;
using System.Globalization;

/// <summary>
/// Single persistent instance (see Start); the static Instance is how callers reach the coroutines.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// Seconds for each of the two timed fades at the end of the first load, driven directly by
    /// Load rather than Update.
    /// </summary>
    [SerializeField] private float firstLoadFadeDuration = 1.5f;
    /// <summary>
    /// Seconds per canvas group in the Update-driven fades, so a full fade in or out takes about
    /// twice this (1s with the default).
    /// </summary>
    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private TextMeshProUGUI loadingText;
    /// <summary>
    /// Outer layer: it fades out first and fades in last.
    /// </summary>
    [SerializeField] private CanvasGroup fadeGroup1 = null;
    [SerializeField] private CanvasGroup fadeGroup2 = null;
    [SerializeField] private Image progressImage = null;
    [SerializeField] private TextMeshProUGUI debugText;
    [SerializeField] private GameObject firstLoadBackground = null;
    [SerializeField] private Image backgroundImage = null;
    [SerializeField] private float loadingTipDuration = 5;
    /// <summary>
    /// Resource names under "Big/Background/Region/Images/"; the _DEMO array is used instead when
    /// Game.IsDemo() is true.
    /// </summary>
    [SerializeField] private string[] randomBackgrounds = null;
    [SerializeField] private string[] randomBackgrounds_DEMO = null;
    /// <summary>
    /// Set in LoadBuildConfig; enables stopwatch logging, the debug text and PrintDebugInfo.
    /// </summary>
    private bool test = false;
    /// <summary>
    /// Running fraction of the bar covered by pool loads; grows by SinglePoolStep per pool.
    /// </summary>
    private float progress;
    private Stopwatch sw = new Stopwatch();
    private FadeType fade;
    private enum FadeType
    {
        None, FadeIn, FadeOut
    }
    private List<string> tips = new List<string>();
    /// <summary>
    /// Starts at the lowest float so the first unforced ShowTip call always passes the elapsed-time
    /// check.
    /// </summary>
    private float lastTipTime = -float.MaxValue;
    public static LoadingScreen Instance { get; private set; }
    /// <summary>
    /// Starts from the saved setting and advances each time a tip is shown.
    /// </summary>
    public static int LoadingTipIndex { get; private set; }

    /// <summary>
    /// The first instance becomes the singleton, survives scene loads and starts the load sequence;
    /// any later copy, such as one in a reloaded scene, destroys itself. The culture is fixed to
    /// en-US before any data is loaded.
    /// </summary>
    private void Start()
    {
        if (Instance == null)
        {
            new YX().initYX();
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Instance = this;
            DontDestroyOnLoad(gameObject);
            StartCoroutine(Load());
        }
        else Destroy(gameObject);
    }

    /// <summary>
    /// Advances the fade state machine. Fade-in raises fadeGroup2 fully, then fadeGroup1; fade-out
    /// reverses that order. Each step adds deltaTime / fadeDuration, clamped to [0,1].
    /// </summary>
    private void Update()
    {
        if (fade == FadeType.FadeIn)
        {
            if (fadeGroup2.alpha < 1)
            {
                fadeGroup2.alpha = Mathf.Clamp01(fadeGroup2.alpha + Time.deltaTime / fadeDuration);
            }
            else if (fadeGroup1.alpha < 1)
            {
                fadeGroup1.alpha = Mathf.Clamp01(fadeGroup1.alpha + Time.deltaTime / fadeDuration);
            }

            // The state returns to None only when both groups reach the target. FadeInAnim and
            // FadeOutAnim poll for this.
            if (fadeGroup1.alpha >= 1 && fadeGroup2.alpha >= 1) fade = FadeType.None;
        }
        else if (fade == FadeType.FadeOut)
        {
            if (fadeGroup1.alpha > 0)
            {
                fadeGroup1.alpha = Mathf.Clamp01(fadeGroup1.alpha - Time.deltaTime / fadeDuration);
            }
            else if (fadeGroup2.alpha > 0)
            {
                fadeGroup2.alpha = Mathf.Clamp01(fadeGroup2.alpha - Time.deltaTime / fadeDuration);
            }

            // At the end of a fade-out the object deactivates itself, which also stops Update
            // until FadeIn reactivates it.
            if (fadeGroup1.alpha <= 0 && fadeGroup2.alpha <= 0)
            {
                fade = FadeType.None;
                gameObject.SetActive(false);
                var game = FindObjectOfType<Game>();
                if (game != null) game.UpdateLoadingTipIndex();
            }
        }
    }

    [ContextMenu("Fade OUT")]
    private void FadeOut()
    {
        fade = FadeType.FadeOut;
    }

    [ContextMenu("Fade IN")]
    private void FadeIn()
    {
        // When the object was hidden, both groups restart from 0 so the fade begins transparent.
        // If it is already visible, the alphas carry on from their current values.
        fade = FadeType.FadeIn;
        if (!gameObject.activeSelf)
        {
            fadeGroup1.alpha = 0;
            fadeGroup2.alpha = 0;
            gameObject.SetActive(true);
            ShowTip(true);
        }
    }

    /// <summary>
    /// Yields until the overlay is fully faded in. If a fade-in is already running it just waits,
    /// without picking a new tip or background.
    /// </summary>
    public IEnumerator FadeInAnim(bool resetProgress = true)
    {
        if (resetProgress) progressImage.fillAmount = 0;
        if (fade != FadeType.FadeIn)
        {
            FadeIn();
            ShowTip(true);
            SetRandomBackground();
        }
        while (fade != FadeType.None) yield return null;
    }

    /// <summary>
    /// Yields until the fade-out ends, at which point Update has deactivated the object.
    /// </summary>
    public IEnumerator FadeOutAnim()
    {
        if (fade != FadeType.FadeOut) FadeOut();
        while (fade != FadeType.None) yield return null;
    }

    public void SetProgress(float percent)
    {
        progressImage.fillAmount = Mathf.Clamp01(percent);
    }

    public void StartLoading()
    {
        
    }
    public void EndLoading(Action onEnded)
    {
        
    }

    /// <summary>
    /// First-load sequence. LoadTips runs before LoadBuildConfig, and LoadBuildConfig sets test and
    /// LoadingTipIndex before the first ShowTip. Pools must finish before PoolLoader.Load and
    /// before the scene loads.
    /// </summary>
    private IEnumerator Load()
    {
        Cursor.visible = false;
        progress = 0;
        DontDestroyOnLoad(this);
        LoadTips();
        LoadBuildConfig();

        ShowTip();
        // The one-second waits give the first tip and the bar time to show on screen.
        yield return new WaitForSeconds(1);

        yield return LoadAllPool();

        if (test)
        {
            sw.Reset();
            sw.Start();
        }
        PoolLoader.Load();
        if (test)
        {
            sw.Stop();
            Debug.Log("...New pool loader finished in " + sw.Elapsed);
        }

        if (test) PrintDebugInfo();

        yield return new WaitForSeconds(1);

        // Snaps the bar to exactly the pool share (0.72), so float rounding from the 43 steps
        // cannot leave a gap.
        progressImage.fillAmount = TotalPoolPercent;

        ShowTip(true);
        yield return null;

        var backgroundPriority = Application.backgroundLoadingPriority;
        // Raises background loading priority only for the scene load; the previous value is
        // restored right after.
        Application.backgroundLoadingPriority = ThreadPriority.High;

        if (test)
        {
            sw.Reset();
            sw.Start();
        }
        var op = SceneManager.LoadSceneAsync("MainScene");
        // Each frame maps scene progress onto the bar and may rotate the tip. Example: op.progress
        // 0.5 gives 0.72 + 0.18 × 0.5 = 0.81.
        while (!op.isDone)
        {
            SetSceneProgress(op.progress);
            ShowTip();
            yield return null;
        }
        if (test)
        {
            sw.Stop();
            Debug.Log("...Loaded SCENE in " + sw.Elapsed);
        }

        Application.backgroundLoadingPriority = backgroundPriority;
        debugText.gameObject.SetActive(false);
        progressImage.fillAmount = 1;

        yield return null;

        var start = Time.time;
        // Linear timed fade of fadeGroup1 from 1 to 0 over firstLoadFadeDuration, then fadeGroup2.
        // The fade field stays None, so Update does not interfere.
        while (Time.time - start < firstLoadFadeDuration)
        {
            fadeGroup1.alpha = 1 - (Time.time - start) / firstLoadFadeDuration;
            yield return null;
        }

        start = Time.time;
        while (Time.time - start < firstLoadFadeDuration)
        {
            fadeGroup2.alpha = 1 - (Time.time - start) / firstLoadFadeDuration;
            yield return null;
        }
        // Swaps the first-load background for backgroundImage, which later fade-ins fill via
        // SetRandomBackground.
        firstLoadBackground.SetActive(false);
        backgroundImage.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads 43 pools in a fixed order, one per frame. Game.PoolsLoaded is called only after the
    /// last one. The count must match the 43 that SinglePoolStep is based on, or the bar will not
    /// reach 0.72 before the snap.
    /// </summary>
    private IEnumerator LoadAllPool()
    {
        new YX().initYX();
        yield return Load("skills", () => Skill.LoadPool());
        yield return Load("effectprops", () => EffectProp.LoadPool());
        yield return Load("characters", () => Character.LoadPool());
        yield return Load("local skills", () => LocalSkill.LoadPool());
        yield return Load("local characters", () => LocalCharacter.LoadPool());
        yield return Load("crew", () => Crew.LoadPool());
        yield return Load("local combat background", () => LocalCombatBack.LoadPool());
        yield return Load("character phases", () => CharacterPhase.LoadPool());
        yield return Load("combat templates", () => CombatTemplate.LoadPool());
        yield return Load("crew combat templates", () => CrewCombatTemp.LoadPool());
        yield return Load("crew combat attributes", () => CrewCombatAttribute.LoadPool());
        yield return Load("crew combat actions", () => CrewCombatAction.LoadPool());
        yield return Load("perks", () => Perk.LoadPool());
        yield return Load("equipment", () => Equipment.LoadPool());
        yield return Load("statuses", () => Status.LoadPool());
        yield return Load("goods", () => Goods.LoadPool());
        yield return Load("gear", () => Gear.LoadPool());
        yield return Load("items", () => Item.LoadPool());
        yield return Load("passengers", () => Passenger.LoadPool());
        yield return Load("rumors", () => Rumor.LoadPool());
        yield return Load("faction locations", () => FactionLocation.LoadPool());
        yield return Load("factions", () => Faction.LoadPool());
        yield return Load("trade tasks", () => TradeTask.LoadPool());
        yield return Load("mercenary tasks", () => MercenaryTask.LoadPool());
        yield return Load("mercenary tasks flavor texts", () => MercenaryTaskFlavorText.LoadPool());
        yield return Load("exploration tasks", () => ExplorationTask.LoadPool());
        yield return Load("containers", () => Container.LoadPool());
        yield return Load("initials", () => Initial.LoadPool());
        yield return Load("codex entry tables", () => CodexEntryTable.LoadPool());
        yield return Load("codex tags", () => CodexTag.LoadPool());
        yield return Load("impacts", () => Impact.LoadPool());
        yield return Load("tutorials", () => Tutorial.LoadPool());
        yield return Load("tooltips", () => Tooltip.LoadPool());
        yield return Load("text templates", () => TextTemplate.LoadPool());
        yield return Load("generated names", () => GeneratedName.LoadPool());
        yield return Load("methods", () => Method.LoadPool());
        yield return Load("effects", () => Effect.LoadPool());
        yield return Load("dependencies", () => Dependency.LoadPool());
        yield return Load("properties", () => Property.LoadPool());
        yield return Load("source levels", () => SourceLevel.LoadPool());
        yield return Load("achievements", () => Achievement.LoadPool());
        yield return Load("backgrounds", () => Background.LoadPool());
        yield return Load("combat backgrounds", () => CombatBack.LoadPool());
        Game.PoolsLoaded();
    }

    /// <summary>
    /// Logs each pool's entry count in one message; only called in test mode.
    /// </summary>
    private void PrintDebugInfo()
    {
        string text = "";
        text += "nodes: " + "N/A\n";
        text += "regions: " + "N/A\n";
        text += "codextags: " + CodexTag.GetPool(false).Count + "\n";
        text += "passengers: " + Passenger.GetPool(false).Count + "\n";
        text += "rumors: " + Rumor.GetPool(false).Count + "\n";
        text += "factionslocation: " + FactionLocation.GetPool(false).Count + "\n";
        text += "tradetasks: " + TradeTask.GetPool(false).Count + "\n";
        text += "mercenarytasks: " + MercenaryTask.GetPool(false).Count + "\n";
        text += "mercenarytasksflavortexts: " + MercenaryTaskFlavorText.GetPool(false).Count + "\n";
        text += "explorationtasks: " + ExplorationTask.GetPool(false).Count + "\n";
        text += "game: " + "N/A\n";
        text += "sourcelevels: " + SourceLevel.GetPool(false).Count + "\n";
        text += "factions: " + Faction.GetPool(false).Count + "\n";
        text += "methods: " + Method.GetPool(false).Count + "\n";
        text += "properties: " + Property.GetPool(false, true).Count + "\n";
        text += "dependencies: " + Dependency.GetPool(false).Count + "\n";
        text += "impacts: " + Impact.GetPool(false).Count + "\n";
        text += "effects: " + Effect.GetPool(false).Count + "\n";
        text += "crewcombatactions: " + CrewCombatAction.GetPool(false).Count + "\n";
        text += "status: " + Status.GetPool(false).Count + "\n";
        text += "crew: " + Crew.GetPool(false).Count + "\n";
        text += "perks: " + Perk.GetPool(false).Count + "\n";
        text += "effectprops: " + EffectProp.GetPool(false).Count + "\n";
        text += "characters: " + Character.GetPool(false).Count + "\n";
        text += "skills: " + Skill.GetPool(false).Count + "\n";
        text += "items: " + Item.GetPool(false).Count + "\n";
        text += "equipment: " + Equipment.GetPool(false).Count + "\n";
        text += "goods: " + Goods.GetPool(false).Count + "\n";
        text += "gears: " + Gear.GetPool(false).Count + "\n";
        text += "combattemplates: " + CombatTemplate.GetPool(false).Count + "\n";
        text += "crewcombattemp: " + CrewCombatTemp.GetPool(false).Count + "\n";
        text += "crewcombatattributes: " + CrewCombatAttribute.GetPool(false).Count + "\n";
        text += "containers: " + Container.GetPool(false).Count + "\n";
        text += "initial: " + Initial.GetPool(false).Count + "\n";
        text += "codexentries: " + AirTableItem<CodexEntry>.Count + "\n";
        text += "achievements: " + Achievement.GetPool(false).Count + "\n";
        text += "tooltips: " + Tooltip.GetPool(false).Count + "\n";
        text += "texttemplates: " + TextTemplate.GetPool(false).Count + "\n";
        text += "tutorial: " + Tutorial.GetPool(false).Count + "\n";
        text += "codex: " + AirTableItem<CodexEntry>.Count + "\n";
        text += "event: " + AirTableItem<GameEvent>.Count + "\n";
        text += "step: " + AirTableItem<EventStep>.Count + "\n";
        text += "journal: " + AirTableItem<Journal>.Count + "\n";
        Debug.Log(text);
    }

    /// <summary>
    /// Advances the bar and shows the title before the work, then yields a frame so the update is
    /// drawn. The synchronous action then blocks that next frame.
    /// </summary>
    private IEnumerator Load(string title, Action action)
    {
        progress += SinglePoolStep;
        SetPoolProgress(title);
        ShowTip();
        yield return null;
        if (test)
        {
            sw.Reset();
            sw.Start();
        }
        action();
        if (test)
        {
            sw.Stop();
            Debug.Log($"...Loaded {title} in {sw.Elapsed}");
        }
    }

    private void SetPoolProgress(string title)
    {
        // The debug label shows only in test mode.
        debugText.gameObject.SetActive(test);
        if (test) debugText.text = "[Loading " + title + "]";
        progressImage.fillAmount = progress;
    }

    private void SetSceneProgress(float percent)
    {
        debugText.gameObject.SetActive(test);
        if (test) debugText.text = "[Loading main scene]";
        // Pools occupy 0–0.72 and the scene 0.72–0.9. The last 0.1 is filled only when Load sets
        // the bar to 1.
        progressImage.fillAmount = TotalPoolPercent + TotalSceneLoadPercent * percent;
    }

    private void LoadBuildConfig()
    {
        // Loads the build descriptor first. Any build that is neither prologue nor vanilla raises
        // Game.Exception.
        Game.build = Build2.Load();

        if (!Game.build.IsPrologue() && !Game.build.IsVanilla()) Game.Exception("Invalid build!");

        var settings = new Settings();
        if (settings != null) LoadingTipIndex = settings.pubSettings.loadingTipIndex;
        else LoadingTipIndex = 0;
        // Test mode needs both the dev setting and a build that allows tests.
        test = settings.devSettings.test && Game.build.IsTestEnabled();

        // Defaults to the current resolution, refresh rate and fullscreen mode.
        var width = Screen.currentResolution.width;
        var height = Screen.currentResolution.height;
        var refresh = Screen.currentResolution.refreshRate;
        var mode = Screen.fullScreenMode;

        // Restart values replace width, height and refresh only when all three are set (not -1).
        // The mode is overridden on its own.
        if (settings.pubSettings.restartScreenWidth != -1 && settings.pubSettings.restartScreenHeight != -1 && settings.pubSettings.restartScreenRefresh != -1)
        {
            width = settings.pubSettings.restartScreenWidth;
            height = settings.pubSettings.restartScreenHeight;
            refresh = settings.pubSettings.restartScreenRefresh;
        }

        if (settings.pubSettings.restartScreenMode != -1) mode = (FullScreenMode)settings.pubSettings.restartScreenMode;

        Screen.SetResolution(width, height, mode, refresh);

        // Clears the restart values on this settings object back to the -1 "unset" value after
        // use.
        settings.pubSettings.restartScreenWidth = -1;
        settings.pubSettings.restartScreenHeight = -1;
        settings.pubSettings.restartScreenRefresh = -1;
        settings.pubSettings.restartScreenMode = -1;

        // Copies the cursor preference into Game before applying it.
        Game.customCursor = settings.pubSettings.customCursor;
        Game.UpdateCustomCursor();
    }

    [ContextMenu("Set random background")]
    private void SetRandomBackground()
    {
        Sprite sprite = null;
        while (sprite == null)
        {
            string path;
            if (Game.IsDemo())
            {
                path = randomBackgrounds_DEMO[UnityEngine.Random.Range(0, randomBackgrounds_DEMO.Length)];
            }
            else
            {
                path = randomBackgrounds[UnityEngine.Random.Range(0, randomBackgrounds.Length)];
            }
            sprite = Resources.Load<Sprite>("Big/Background/Region/Images/" + path);
        }

        backgroundImage.sprite = sprite;
    }

    /// <summary>
    /// Loads the text template pool here so tips are available before the pool loads. Only
    /// TipOfTheDay entries are kept, in pool order.
    /// </summary>
    private void LoadTips()
    {
        TextTemplate.LoadPool();
        foreach (var t in TextTemplate.GetPool(false))
            if (t.type == TextTemplateType.TipOfTheDay)
            {
                tips.Add(t.text);
            }
    }

    /// <summary>
    /// With no tips the label is hidden. Otherwise a new tip appears when forced or when
    /// loadingTipDuration (5s by default) has passed since the last one.
    /// </summary>
    private void ShowTip(bool force = false)
    {
        if (tips.Count == 0)
        {
            loadingText.gameObject.SetActive(false);
        }
        else
        if (force || Time.time - lastTipTime > loadingTipDuration)
        {
            // An out-of-range index restarts at 0. Example with 3 tips: index 2 shows tips[2] and
            // stores 3; the next call finds 3 >= 3 and shows tips[0].
            var index = LoadingTipIndex;
            if (index >= tips.Count) index = 0;
            loadingText.text = Game.FormatText(tips[index], false);
            loadingText.gameObject.SetActive(true);
            lastTipTime = Time.time;
            index++;
            if (index > tips.Count) index = 0;
            LoadingTipIndex = index;
        }
    }

    private const float TotalPoolCount = 43;
    /// <summary>
    /// Bar shares: 0.72 for pools, 0.18 for the scene, the rest filled on completion.
    /// </summary>
    private const float TotalPoolPercent = 0.72f;
    private const float TotalSceneLoadPercent = 0.17999998f;
    /// <summary>
    /// Equals 0.72 / 43, so 43 Load calls together add up to TotalPoolPercent.
    /// </summary>
    private const float SinglePoolStep = 0.016744187f;
}
