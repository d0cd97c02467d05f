/*
 * Runs a full-screen campfire scene that walks the player through scripted choices and then shows
 * an end screen. Awake instantiates the UI prefab and loads the step list. Each frame, Update
 * animates flickering light and a looping fire sprite sequence, fades the story box in, and turns
 * a click on a link in the story text into SelectStep. SelectStep either shows a step's text and
 * narration or hands its action to GoAction, which starts the prologue, starts vanilla mode or
 * opens character creation. Once ShowFinalScreen has run, Update only polls the end screen until a
 * held key returns to the main menu; Kill tears everything down.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

public class CampFireUI : MonoBehaviour {
    /// <summary>
    /// Static and shared by every instance; it must be assigned before Awake runs, because Awake
    /// already reads game.caravan.
    /// </summary>
    public static Game game;
    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;

    private GameObject holder;
    private GameObject blackLayer;
    private GameObject finalInstance;
    /// <summary>
    /// Once true, Update skips the scene animation and only calls UpdateFinalScreen.
    /// </summary>
    private bool finalscreen;
    private TextMeshProUGUI holdAnyKey;

    private List<CampFireStep> campFireSteps = new List<CampFireStep>()
;    private Image lightback;
    private Image lighttent;
    private Image lightrocks;
    private List<Image> agosFrames = new List<Image>();
    private Image fireImage;
    private Image smallFireImage;
    /// <summary>
    /// Fractional frame counters: the integer part, taken modulo the sprite count, picks the sprite
    /// shown.
    /// </summary>
    private float fireFrameTime;
    private float smallFireFrameTime;
    /// <summary>
    /// Upper bound for sprite loading in FindComponents; loading stops at the first missing file.
    /// </summary>
    private const int NumFrames = 256;
    private List<Sprite> fireSprites = new List<Sprite>();
    /// <summary>
    /// fireTime is resampled only at VisualTweak.LightFPS, so the base flicker changes in steps
    /// rather than every frame.
    /// </summary>
    private float fireTime;
    private float nextUpdateLight;

    private GameObject box;
    private TextMeshProUGUI storyText;

    private TextMeshProUGUI finalTitle;
    private TextMeshProUGUI finalText;
    private TextMeshProUGUI finalFooter;

    private bool endtutorial;
    private AudioSource campfiresfx;

    private CampFireStep curStep;

    /// <summary>
    /// Black layer starts opaque and the box transparent; Update fades the first out and then the
    /// second in.
    /// </summary>
    private float blackLayerOpacity;
    private float boxOpacity;
    /// <summary>
    /// Set while a prologue start is pending; it blocks further clicks and is reported by
    /// IsInputDisabled.
    /// </summary>
    private bool clickScheduled;

    /// <summary>
    /// Linear search that returns the first step with a matching id, or null when none matches.
    /// </summary>
    public CampFireStep FindStep(string choiceid) {
        foreach (CampFireStep step in this.campFireSteps)
            if (step.choiceid == choiceid)
                return step;
        return null;
    }

    /// <summary>
    /// Clicks pass check = true, so an id the current step does not offer is refused; internal
    /// callers pass false to jump to any step. The previous step's narration is stopped before
    /// curStep changes.
    /// </summary>
    public bool SelectStep(string choiceid, bool check = false) {
        CampFireStep step = this.FindStep(choiceid);
        if (step == null) {
            Debug.LogWarning("Cannot find campfire step " + choiceid);
            return false;
        }
        // With no current step, the selectability check is skipped and any existing id is
        // accepted.
        if (check && this.curStep != null && !this.curStep.IsChoiceSelectable(choiceid))
            return false;
        this.StopNarrationSfx(this.curStep);
        this.curStep = step;
        // A "ShowStep" step replaces the story text with the step text followed by its formatted
        // choices; any other action goes to GoAction.
        if (step.action == "ShowStep") {
            this.PlayNarrationSfx(step);
            this.storyText.text = step.text + step.FormatChoicesText();
            return true;
        }
        if (!this.GoAction(step)) {
            Debug.LogWarning("Invalid step action: " + step.action);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starting narration stops the campfire ambience, and StopFireSfx nulls campfiresfx, so
    /// Unpause will not resume it later.
    /// </summary>
    private void PlayNarrationSfx(CampFireStep step) {
        if (step.narrationSfx != null) {
            this.StopFireSfx();
            // Playback delay is the global narration delay plus the step's own delay.
            game.sound.PlaySfx(step.narrationSfx, AudioGroup.Narration, GeneralSettings.NarrationDelay + step.narrationDelay, false, step.narrationVolume, 0f);
        }
    }

    private void StopNarrationSfx(CampFireStep step) {
        if (step != null && step.narrationSfx != null)
            game.sound.StopSfx(step.narrationSfx);
    }

    /// <summary>
    /// Plays the click sound before matching the action, then runs one of three actions. It returns
    /// false for a null step or an unrecognised action name.
    /// </summary>
    private bool GoAction(CampFireStep step) {
        if (step == null)
            return false;
        bool result = true;
        game.sound.ClickSfx();
        string action = step.action;
        if (action == "StartPotW") {
            Console.ClickLog("campfire.PlayPrologue");
            this.PlayPrologue();
        }
        else if (action == "StartVanilla") {
            Console.ClickLog("campfire.PlayVanilla");
            this.PlayVanilla();
        }
        else if (action == "VagrusCreation") {
            Console.ClickLog("campfire.VagrusCreation");
            this.VagrusCreation();
        }
        else
            result = false;
        return result;
    }

    public bool IsMouseOver() {
        return game.IsMouseOverUI(this.instance, null);
    }

    /// <summary>
    /// Order matters here: the prefab must load before Instantiate, and FindComponents must run
    /// before storyText is used. Alpha 0 hides the first frame, and Update sets it to 1.
    /// </summary>
    private void Awake() {
        this.LoadResources();
        this.instance = Instantiate(this.prefab);
        this.instance.GetComponent<CanvasGroup>().alpha = 0f;
        this.canvas = this.instance.GetComponent<Canvas>();
        this.canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        this.FindComponents();

        // Replaces the empty list from the field initializer with the configured campfire script.
        this.campFireSteps = TweakFunctions.GetCampFireScript();

        this.storyText.text = "Awake Text";

        this.blackLayerOpacity = 1f;
        this.boxOpacity = 0f;
        this.clickScheduled = false;
        this.blackLayer.GetComponent<CanvasGroup>().alpha = this.blackLayerOpacity;
        this.box.GetComponent<Image>().color = new Color(1f, 1f, 1f, this.boxOpacity);
        game.caravan.virtualVagrus = new VirtualVagrus();
    }

    /// <summary>
    /// Goes straight to the end screen. EndTutorial instead selects a step, and the end screen then
    /// opens when a "continue" link is clicked.
    /// </summary>
    public void EndDemo() {
        this.endtutorial = true;
        this.ShowFinalScreen();
        this.StopFireSfx();
    }

    public void EndTutorial() {
        this.endtutorial = true;
        this.SelectStep("EndGamePotW", false);
    }

    public bool IsEndTutorial() {
        return this.endtutorial;
    }

    public void StartGame() {
        this.SelectStep("StartGame", false);
    }

    /// <summary>
    /// Sounds load in Start, after Awake has built the UI.
    /// </summary>
    private void Start() {
        this.LoadSounds();
    }

    public void SetVisible(bool show) {
        this.instance.SetActive(show);
    }

    /// <summary>
    /// Stops the ambience and the narration of every step, not just the current one.
    /// </summary>
    private void StopSounds() {
        this.StopFireSfx();
        foreach (CampFireStep step in this.campFireSteps)
            step.StopNarrationSfx();
    }

    private void StopFireSfx() {
        if (this.campfiresfx != null) {
            game.sound.StopSfx(this.campfiresfx);
            this.campfiresfx = null;
        }
    }

    private void LoadResources() {
        this.prefab = Resources.Load("CampFire/Prefab/CampFireUI") as GameObject;
    }

    private void LoadSounds() {
        // When sounds are not needed, campfiresfx stays null, so Pause, Unpause and StopFireSfx do
        // nothing for the ambience.
        if (!Game.IsNeedLoadSounds())
            return;
        this.campfiresfx = game.sound.LoadSfx("CampFire/campfire2");
        game.sound.PlaySfx(this.campfiresfx, AudioGroup.Ambience, 0f, true, 1f, 0f);
    }

    private void FindComponents() {
        this.holder = this.instance.transform.Find("Holder").gameObject;
        this.blackLayer = this.holder.transform.Find("BlackLayer").gameObject;
        this.lightback = this.holder.transform.Find("LightBack").gameObject.GetComponent<Image>();
        this.lighttent = this.holder.transform.Find("LightTent").gameObject.GetComponent<Image>();
        this.lightrocks = this.holder.transform.Find("LightRocks").gameObject.GetComponent<Image>();
        this.agosFrames.Add(this.holder.transform.Find("Agos2").gameObject.GetComponent<Image>());
        this.agosFrames.Add(this.holder.transform.Find("Agos3").gameObject.GetComponent<Image>());
        this.fireImage = this.holder.transform.Find("Fire").gameObject.GetComponent<Image>();
        this.smallFireImage = this.holder.transform.Find("SmallFire").gameObject.GetComponent<Image>();

        // Names are padded to two digits: i = 7 gives "fire07" and i = 100 gives "fire100". The
        // list holds only the consecutive frames found before the first gap.
        for (int i = 1; i <= NumFrames; i++) {
            Sprite spr = Game.LoadSprite("CampFire/FireImages/", "fire" + i.ToString("00"), false);
            if (spr == null)
                break;
            this.fireSprites.Add(spr);
        }

        this.box = this.holder.transform.Find("Box").gameObject;
        this.storyText = this.box.transform.Find("Story").gameObject.GetComponent<TextMeshProUGUI>();
        // The box stays hidden until Update activates it while the campfire UI is on top.
        this.box.SetActive(false);
    }

    public void Pause() {
        if (this.campfiresfx != null)
            game.sound.PauseSfx(this.campfiresfx, AudioGroup.Sound);
        if (this.curStep != null)
            this.curStep.PauseNarrationSfx();
    }

    public void Unpause() {
        if (this.campfiresfx != null)
            game.sound.ContinueSfx(this.campfiresfx, AudioGroup.Sound);
        if (this.curStep != null)
            this.curStep.ContinueNarrationSfx();
    }

    /// <summary>
    /// Counts as top when its canvas holds the most recently issued sort order (BaseUI.order - 1)
    /// and neither the console nor the bug report is open.
    /// </summary>
    public bool IsTop() {
        return (this.canvas.sortingOrder == BaseUI.order - 1) && !Console.open && !BugReport.open;
    }

    /// <summary>
    /// Forces full alpha every frame, undoing the alpha 0 set in Awake.
    /// </summary>
    private void Update() {
        this.instance.GetComponent<CanvasGroup>().alpha = 1f;
        if (this.finalscreen) {
            this.UpdateFinalScreen();
            return;
        }
        // Sounds pause whenever another UI covers this one and resume when it is on top again.
        if (this.IsTop())
            this.Unpause();
        else
            this.Pause();

        this.UpdateLight();
        this.UpdateFire();

        // Alpha is applied before the decrement, so the shown value lags one frame. At 0.5 per
        // second, the layer goes from 1 to 0 in 2 seconds.
        this.blackLayer.GetComponent<CanvasGroup>().alpha = this.blackLayerOpacity;
        this.blackLayerOpacity -= 0.5f * Time.deltaTime;
        if (this.blackLayerOpacity < 0f)
            this.blackLayerOpacity = 0f;

        // The box stays invisible until the black layer reaches 0.1 (about 1.8 s in), then fades
        // in at 1 per second, reaching full about a second later.
        if (this.blackLayerOpacity > 0.1f)
            this.boxOpacity = 0f;
        else
            this.boxOpacity += 1f * Time.deltaTime;
        if (this.boxOpacity > 1f)
            this.boxOpacity = 1f;

        // The box background tops out at 0.65 alpha while the story text reaches full opacity.
        this.box.GetComponent<Image>().color = new Color(1f, 1f, 1f, this.boxOpacity * 0.65f);
        this.box.SetActive(this.IsTop());
        this.storyText.color = new Color(1f, 1f, 1f, this.boxOpacity);

        string choiceid = RichText.GetHoverLink(this.storyText);
        // A click counts only when the UI is on top, the left button went down this frame, nothing
        // is scheduled, the box is over 95% faded in and the pointer is over the box.
        if (this.IsTop() && Input.GetMouseButtonDown(0) && !this.clickScheduled && this.boxOpacity > 0.95f && Game.IsMouseOverObjectRect(this.canvas, this.box, 1f))
            this.ClickOnText(choiceid);
    }

    public bool IsInputDisabled() { return clickScheduled;  }
    public bool IsAllInputDisabled() { return IsInputDisabled(); }

    /// <summary>
    /// The guard plus the flag stops a double click from starting two games. Loading shows at once,
    /// and the real start runs 0.5 s later.
    /// </summary>
    private void PlayPrologue() {
        if (this.clickScheduled)
            return;
        this.clickScheduled = true;
        Game.SetMode(GameMode.Prologue);
        game.ShowLoadGame(true);
        // Invoke looks the method up by name, so renaming SchedulePlayPrologue needs this string
        // changed too.
        this.Invoke("SchedulePlayPrologue", 0.5f);
    }

    /// <summary>
    /// Kills the campfire UI first, then starts the new game and hides the loading screen.
    /// </summary>
    private void SchedulePlayPrologue() {
        this.Kill();
        game.NewGame(true, null, null);
        game.ShowLoadGame(false);
        this.clickScheduled = false;
    }

    /// <summary>
    /// Kills the campfire UI before switching the game phase.
    /// </summary>
    private void PlayVanilla() {
        Game.SetMode(GameMode.Vanilla);
        this.Kill();
        Game.phase = GamePhase.VanillaQuote;
    }

    /// <summary>
    /// Vanilla mode is set before creation opens; finishing creation selects the
    /// "EndVagrusCreation" step through the callback.
    /// </summary>
    private void VagrusCreation() {
        Game.SetMode(GameMode.Vanilla);
        game.caravan.OpenVagrusCreationUI(false, this.VagrusCreationCallback);
    }

    private void VagrusCreationCallback() {
        this.SelectStep("EndVagrusCreation", false);
    }

    /// <summary>
    /// Stops all sounds and hides the scene. It instantiates a separate end-screen prefab, with its
    /// own variant on Steam builds, and fills it from MainMenu text templates.
    /// </summary>
    private void ShowFinalScreen() {
        this.StopSounds();
        this.instance.SetActive(false);
        if (Game.build.IsSteam())
            this.finalInstance = Instantiate((Resources.Load("Start/EndGameSteam") as GameObject));
        else
            this.finalInstance = Instantiate((Resources.Load("Start/EndGame") as GameObject));
        this.finalTitle = this.finalInstance.transform.Find("Holder/Back/Title").GetComponent<TextMeshProUGUI>();
        this.finalFooter = this.finalInstance.transform.Find("Holder/Back/Footer").GetComponent<TextMeshProUGUI>();
        this.finalText = this.finalInstance.transform.Find("Holder/Back/Text").GetComponent<TextMeshProUGUI>();
        this.finalTitle.text = TextTemplate.GetText(TextTemplateType.MainMenu, "EndGameHeader", false);
        this.finalFooter.text = TextTemplate.GetText(TextTemplateType.MainMenu, "EndGameFooter", false);
        // The body template depends on whether the game is in vanilla mode.
        string text = Game.IsVanilla() ? "EndGameOWBody" : "EndGameBody";
        string body = TextTemplate.GetText(TextTemplateType.MainMenu, text, false);
        string availableAt = "";
        if (Game.build.IsSteam())
            availableAt = "<b>Purchase or Wishlist</b> Vagrus on <link=steam><color=#d2a14d>Steam</color></link>, and be sure to check on our progress at one of these links: ";
        else if (Game.build.IsGog())
            availableAt = "<b>Purchase or Wishlist</b> Vagrus on <link=gog><color=#d2a14d>GOGcom</color></link>, and be sure to check on our progress at one of these links: ";
        else
            availableAt = "<b>Purchase or Wishlist</b> Vagrus on <link=steam><color=#d2a14d>Steam</color></link> & <link=gog><color=#d2a14d>GOGcom</color></link>, or get your Early Access key via <link=fig><color=#d2a14d>fig.co/vagrus</color></link>. Be sure to check on our progress at one of these links:";
        // Swaps the %platform% placeholder in body for the build-specific purchase text. Its link
        // ids (steam, gog, fig) are handled by ClickOnText.
        String.Replace(ref body, "%platform%", availableAt);
        this.finalText.text = body;
        // Six social and site buttons are always wired. Store buttons are wired per build
        // platform, and only when the prefab contains them, since a failed Find tests false.
        GameObject back = this.finalInstance.transform.Find("Holder/Back").gameObject;
        back.transform.Find("ButtonDiscord").GetComponent<Button>().onClick.AddListener(() => this.ButtonDiscord());
        back.transform.Find("ButtonFacebook").GetComponent<Button>().onClick.AddListener(() => this.ButtonFacebook());
        back.transform.Find("ButtonInstagram").GetComponent<Button>().onClick.AddListener(() => this.ButtonInstagram());
        back.transform.Find("ButtonTwitter").GetComponent<Button>().onClick.AddListener(() => this.ButtonTwitter());
        back.transform.Find("ButtonYoutube").GetComponent<Button>().onClick.AddListener(() => this.ButtonYoutube());
        back.transform.Find("ButtonVagrus").GetComponent<Button>().onClick.AddListener(() => this.ButtonVagrus());
        switch (Game.build.GetBuildPlatform()) {
        case BuildPlatform.Steam:
        case BuildPlatform.SteamVa:
        case BuildPlatform.SteamEa:
            if (back.transform.Find("ButtonSteam"))
                back.transform.Find("ButtonSteam").GetComponent<Button>().onClick.AddListener(() => this.ButtonSteam());
            break;
        case BuildPlatform.Gog:
        case BuildPlatform.GogEa:
            if (back.transform.Find("ButtonGOG"))
                back.transform.Find("ButtonGOG").GetComponent<Button>().onClick.AddListener(() => this.ButtonGOG());
            break;
        default:
            if (back.transform.Find("ButtonSteam"))
                back.transform.Find("ButtonSteam").GetComponent<Button>().onClick.AddListener(() => this.ButtonSteam());
            if (back.transform.Find("ButtonGOG"))
                back.transform.Find("ButtonGOG").GetComponent<Button>().onClick.AddListener(() => this.ButtonGOG());
            if (back.transform.Find("ButtonPatreon"))
                back.transform.Find("ButtonPatreon").GetComponent<Button>().onClick.AddListener(() => this.ButtonPatreon());
            if (back.transform.Find("ButtonFig"))
                back.transform.Find("ButtonFig").GetComponent<Button>().onClick.AddListener(() => this.ButtonFig());
            break;
        }
        // The hold-key state is reset before UpdateFinalScreen starts polling it each frame.
        this.holdAnyKey = back.transform.Find("HoldAnyKey").GetComponent<TextMeshProUGUI>();
        this.finalscreen = true;
        Game.ResetHoldAnyKey();
    }

    /// <summary>
    /// Each button handler plays the click sound, then opens the matching URL held in a static
    /// field on Game.
    /// </summary>
    private void ButtonSteam() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.steamURL);
    }

    private void ButtonVagrus() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.vagrusURL);
    }

    private void ButtonGOG() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.gogURL);
    }

    private void ButtonGameJolt() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.gamejoltURL);
    }

    private void ButtonFig() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.figURL);
    }

    private void ButtonItchio() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.itchioURL);
    }

    private void ButtonIndieDB() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.indiedbURL);
    }

    private void ButtonDiscord() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.discordURL);
    }

    private void ButtonFacebook() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.facebookURL);
    }

    private void ButtonInstagram() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.instagramURL);
    }

    private void ButtonPatreon() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.patreonURL);
    }

    private void ButtonTwitter() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.twitterURL);
    }

    private void ButtonYoutube() {
        game.sound.ClickSfx();
        Application.OpenURL(Game.youtubeURL);
    }

    /// <summary>
    /// Rewrites the hold hint each frame. When the hold completes, it destroys the end screen,
    /// kills this UI, opens the main menu and returns.
    /// </summary>
    private void UpdateFinalScreen() {
        string pressSpaceToText = "<color=" + Game.highLightColor + ">Hold Space</color>";
        string generalInfoText = pressSpaceToText + Game.GetHoldingText() + "\n";
        this.holdAnyKey.text = generalInfoText;
        if (Game.IsHoldAnyKey()) {
            UnityEngine.Object.Destroy(this.finalInstance);
            this.Kill();
            game.caravan.OpenMainMenuUI(true, false);
            return;
        }
        // Clicks on links in the end-screen body are handled by ClickOnText, which only acts on
        // store and site links in this state.
        string choiceid = RichText.GetHoverLink(this.finalText);
        if (this.IsTop() && Input.GetMouseButtonDown(0) && Game.IsMouseOverObjectRect(this.canvas, finalInstance, 1f))
            this.ClickOnText(choiceid);
    }

    /// <summary>
    /// On the end screen, only the four store and site link ids act, and every other id is ignored.
    /// After the tutorial ends but before the end screen, "continue" opens it. Any other non-empty
    /// id becomes a checked step selection.
    /// </summary>
    private void ClickOnText(string choiceid) {
        if (this.endtutorial) {
            if (this.finalscreen) {
                if (choiceid == "vagrus") {
                    game.sound.ClickSfx();
                    Application.OpenURL(Game.vagrusURL);
                    return;
                }
                if (choiceid == "fig") {
                    game.sound.ClickSfx();
                    Application.OpenURL(Game.figURL);
                    return;
                }
                if (choiceid == "gog") {
                    game.sound.ClickSfx();
                    Application.OpenURL(Game.gogURL);
                    return;
                }
                if (choiceid == "steam") {
                    game.sound.ClickSfx();
                    Application.OpenURL(Game.steamURL);
                    return;
                }
                return;
            }
            else {
                if (choiceid == "continue") {
                    game.sound.ClickSfx();
                    this.ShowFinalScreen();
                    return;
                }
            }
        }
        // Clicks outside any link give an empty id and select nothing.
        if (choiceid.Length > 0)
            this.SelectStep(choiceid, true);
    }

    /// <summary>
    /// Example: at 12 frames per second with 30 sprites, after 3 s the counter is 36 and 36 % 30 =
    /// 6, showing sprite 6. The small fire uses the same sprites at its own rate, so the two drift
    /// apart.
    /// </summary>
    private void UpdateFire() {
        this.fireFrameTime += VisualTweak.FireFPS * Time.deltaTime;
        this.smallFireFrameTime += VisualTweak.SmallFireFPS * Time.deltaTime;
        int fireFrame = (int)this.fireFrameTime % (this.fireSprites.Count);
        int smallFireFrame = (int)this.smallFireFrameTime % (this.fireSprites.Count);
        this.fireImage.sprite = this.fireSprites[fireFrame];
        this.smallFireImage.sprite = this.fireSprites[smallFireFrame];
    }

    /// <summary>
    /// Brightness is a product of six sine waves at unrelated rates. a and b range 0.7 to 1 and the
    /// others 0.9 to 1, so light stays between about 0.32 and 1.
    /// </summary>
    private void UpdateLight() {
        if (Time.time > this.nextUpdateLight) {
            this.nextUpdateLight = Time.time + 1f / VisualTweak.LightFPS;
            this.fireTime = Time.time;
        }
        float a = 0.85f + 0.15f * Mathf.Sin(this.fireTime * 0.75f);
        float b = 0.85f + 0.15f * Mathf.Sin(this.fireTime * 0.85f);
        float c = 0.95f + 0.05f * Mathf.Sin(this.fireTime * 2.21f);
        float d = 0.95f + 0.05f * Mathf.Sin(this.fireTime * 3.73f);
        float e = 0.95f + 0.05f * Mathf.Sin(this.fireTime * 10.3f);
        float f = 0.95f + 0.05f * Mathf.Sin(this.fireTime * 25.5f);
        float light = Mathf.Clamp(a * b * c * d * e * f, 0f, 1f);
        // Each of the two frames gets its own random offset of up to ±0.04 every frame, so they
        // shimmer even between light steps.
        float agos1 = Mathf.Clamp(light + UnityEngine.Random.Range(-0.04f, 0.04f), 0f, 1f);
        float agos2 = Mathf.Clamp(light + UnityEngine.Random.Range(-0.04f, 0.04f), 0f, 1f);
        this.lightback.color = new Color(1f, 1f, 1f, light);
        this.lighttent.color = new Color(1f, 1f, 1f, light);
        this.lightrocks.color = new Color(1f, 1f, 1f, light);
        this.agosFrames[0].color = new Color(1f, 1f, 1f, agos1);
        this.agosFrames[1].color = new Color(1f, 1f, 1f, agos2);
    }

    /// <summary>
    /// Stops sounds and calls BaseUI.DecreaseOrder(1), balancing the GetIncrementOrder(1) in Awake.
    /// It then destroys the prefab instance and this component, and clears the caravan's reference
    /// so the UI is rebuilt without it.
    /// </summary>
    public void Kill() {
        this.StopSounds();
        BaseUI.DecreaseOrder(1);
        if (this.instance) {
            Destroy(this.instance);
            this.instance = null;
        }
        Destroy(this);
        game.caravan.InvalidateUI();
        game.caravan.campFireUI = null;
    }
}
