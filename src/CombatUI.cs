/*
 * Drives the combat screen's interface: the closed side panels, the full character sheets, the
 * center log, the initiative bar, the leader bar, the deployment pickers and the end-of-combat
 * banner. Awake loads sprites and prefabs, instantiates the holders and wires button callbacks.
 * Update then reads the current state of heroCombat each frame and pushes it into those panels.
 * Most redrawing is gated by a short-lived invalidation counter: InvalidateUI raises it,
 * IsNeedRefresh tests it and LateUpdate counts it down. The deployment UI is built by
 * InitDeployment and torn down automatically once the combat status leaves player deployment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Vagrus.UI;

public partial class CombatUI : MonoBehaviour
{
    List<Color> colorTable;
    public Game game;

    public HeroCombat heroCombat;

    /// <summary>
    /// Refresh counter. InvalidateUI sets it to 2 and LateUpdate lowers it by one per frame, so
    /// IsNeedRefresh stays true for the rest of the frame in which it was raised and for the whole
    /// next frame.
    /// </summary>
    int invalidateUI = 0;

    /// <summary>
    /// Read from the game settings on every access, so a change to the setting takes effect without
    /// reinitialising this component.
    /// </summary>
    public bool UseAreaTargeting { get { return game.settings.pubSettings.combatAreaTarget; } }

    /// <summary>
    /// These are static, so every CombatUI instance shares them; each Awake reloads them in
    /// LoadResources.
    /// </summary>
    static ResistIcons resistIcons;
    static EffectCategoryIcons effectCategoryIcons;

    ButtonIcons buttonIcons;
    LeaderButtons leaderButtons;
    DeployImages deployImages;
    IniImages iniImages;
    ButtonIcons blockIcons;
    ButtonIcons evadeIcons;
    //temporary variables to avoid updating every character sheet every frame
    public CombatCharacter theStepChar;
    public CombatCharacter theSelectChar;
    // Character being previewed from the drag UI
    public Character depchar;
    /// <summary>
    /// Last seen step and select characters, updated during refreshes whether the closed or the
    /// full sheets are showing.
    /// </summary>
    CombatCharacter prevLeftChar;
    CombatCharacter prevRightChar;
    Character previousUICharacter;
    CombatCharacter previousCombatCharacter;

    //universal popup variables
    GameObject skillPopupGO, skillPopup;
    GameObject skillNameGO, skillName;
    const int INI_ICONS = 12;
    const int MAX_CLOSED_EFFECT_ICONS = 3;
    const int CLOSED_STAT_ROWS = 10;
    const int CLOSED_GENERAL_STAT_ROWS = 6;
    const int CLOSED_SKILL_STAT_ROWS = 4;
    const int CLOSED_RES_ROWS = 2;
    const int FULL_STAT_ROWS = 12;
    const int FULL_RES_ROWS = 8;
    const int FULL_PERK_ROWS = 6;
    const int FULL_SKILLS = 4;
    const int FULL_SKILL_STATS = 3;
    const int FULL_SKILL_EFFECT_ICONS = 3;
    const int SKILL_POPUP_BUTTONS = 6;
    const int DEPLOY_MAX_PLAYER = 6;

    const int logHolderOpenOffset = 730;
    const int statHolderOpenOffset = 820;
    const int statHolderHideOffset = -730;

    /// <summary>
    /// Public so it can be tuned from the inspector.
    /// </summary>
    public float skillPopupDelay = 0.0f;

    Vagrus.UI.CharUI2 altCharUI;

    //end game variables
    GameObject endCombatPrefab;
    EndCombatScreen endCombatScreen;
    GameObject leaderHolderGO;
    public GameObject leaderHolder;
    GameObject initiativeHolderGO;
    GameObject initiativeHolder;
    public List<GameObject> initiativeActionMarkers;
    /// <summary>
    /// Parallel to initiativeActionMarkers: Awake adds one -1 entry per marker, so both lists share
    /// indices.
    /// </summary>
    List<float> PosX_Of_Before_First_action_N;
    float initiativeIconBound;
    float initiative_BIG_IconBound;
    float initiative_IconScale;
    float initiative_BIG_IconScale;
    Vector3 firstIniIconPosition;
    public float standardIconActionTime;
    GameObject deploySelectHolderGO;
    GameObject deploySelectHolder;
    GameObject leftDeploySelectHolder;
    GameObject rightDeploySelectHolder;

    // HACK: Fight is a replacement for dead/hireling bubbles held in the companion bar
    GameObject deployBeginFightHolderGO;
    GameObject deployBeginFightHolder;

    GameObject instanceGO;
    public GameObject instance;
    GameObject closedHolder;
    GameObject fullHolder;
    GameObject logHolder;
    public Canvas canvas;
    bool combatLogClosed;
    bool statClosed;
    public UILeader uiLeader;

    public List<UIInitiativeButton> iniButtons;
    //so that the updated text stays through minimization
    GameObject currentCombatantIndicator;
    GameObject currentCombatantFriendly;
    GameObject currentCombatantHostile;
    TextMeshProUGUI currentCombatantText;
    UIClosedSide uiClosedLeft;
    UIClosedSide uiClosedRight;
    CharUI2 leftCharSheetFull;  // NOTE: This is inverted, left sheet shows the right character and vice versa
    Vector3 leftSheetBasePos;
    Vector3 leftSheetTargetPos;
    CharUI2 rightCharSheetFull;
    Vector3 rightSheetBasePos;
    Vector3 rightSheetTargetPos;
    UIDeploySelect uiDeploySelect;
    UIDeployBeginFight uiDeployBeginFight;
    UICenter uiCenter;
    LeaderFace leaderFace;
    float sheetStartPositionY;
    const int sheetHideDelayFrames = 5;
    List<Character> deployCharacters;
    int firstCharId;
    int hideLeftFrame;
    int hideRightFrame;

    //tooltip
    public Tooltip tooltip;

    //flare effect variables
    public float targetBlinkOpacity;

    //initiative icon special variables
    DeployDrag drag = null;

    // NOTE: Used to make things overlap during drag, always non-null
    CompanionCircle dragDummy = null;

    CombatPosition mouseHoverPosition;
    /// <summary>
    /// Read-only view of mouseHoverPosition.
    /// </summary>
    public CombatPosition MouseHoverPosition { get { return mouseHoverPosition; } }

    // NOTE: This is to distinguish move vs highlight from tooltip
    const float dragNearDistance = 50.0f;
    const float dragMinMoveDistance = 15.0f;

    /// <summary>
    /// Velocity carried between frames by Vector3.SmoothDamp in UpdateUIPosition; it must persist
    /// as a field for the damping to stay continuous.
    /// </summary>
    Vector3 centerVelocity = Vector3.zero;

    int enemyCharacterListIndex = 0;
    int companionCharacterListIndex = 0;
    int currentFormationIdx = 0;

    PortraitButtons portraitButtonsLeft;
    PortraitButtons portraitButtonsRight;

    public UIInitiativeButton temporarayActualIniIcon;
    bool temporaryDisplayHappens;

    static string fieldTooltipCached;

    /// <summary>
    /// Sets up the UI. LoadResources must run first because every Instantiate below uses a prefab
    /// it loads. The main instance starts fully transparent, and Update sets its alpha back to 1.
    /// </summary>
    void Awake()
    {
        LoadResources();
        leaderHolder = Instantiate(leaderHolderGO);
        instance = Instantiate(instanceGO);
        instance.GetComponent<CanvasGroup>().alpha = 0.0f;  //to hide the UI until moving to the first position
        canvas = instance.GetComponent<Canvas>();
        tooltip = gameObject.AddComponent<Tooltip>();
        initiativeHolder = Instantiate(initiativeHolderGO);
        PosX_Of_Before_First_action_N = new List<float>();
        initiativeActionMarkers = new List<GameObject>();
        // Every child of "Holder" whose name contains "Action_" becomes an initiative action
        // marker, in child order.
        Transform iniParent = initiativeHolder.transform.Find("Holder");
        for (int i = 0; i < iniParent.childCount; i++)
            if(iniParent.transform.GetChild(i).name.Contains("Action_"))
            {
                initiativeActionMarkers.Add(iniParent.transform.GetChild(i).gameObject);
                PosX_Of_Before_First_action_N.Add(-1.0f);
            }

        // The right side gets no cancel or select callback (null), so only the left closed side
        // can cancel or select skills; both sides can skip, toggle, defend and boost.
        uiLeader = new UILeader();
        uiClosedLeft = new UIClosedSide("combat", "ClosedLeft", SkipTurn, ToggleLeftSide, ToggleLeftDefend, SkillCancelButton, SkillBoostButton, SkillSelectButton);
        uiClosedRight = new UIClosedSide("combat", "ClosedRight", SkipTurn, ToggleRightSide, ToggleRightDefend, null, SkillBoostButton, null);
        uiCenter = new UICenter();
        deployCharacters = new List<Character>();

        closedHolder = instance.transform.Find("Closed").gameObject;
        fullHolder = instance.transform.Find("Full").gameObject;
        logHolder = instance.transform.Find("Center").gameObject;
        fullHolder.SetActive(false);
        combatLogClosed = true;
        statClosed = true;
        //work for the clicking on leftsides, fixes description popup trigger
        closedHolder.transform.Find("Left").GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        closedHolder.transform.Find("Right").GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        logHolder.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        // The Find* calls cache child references, so they need the holders above to exist already.
        FindPortraitButtons();
        FindStatComponents(uiClosedLeft, "Left", closedHolder);
        FindStatComponents(uiClosedRight, "Right", closedHolder);
        FindStatComponents(uiCenter, logHolder);
        FindLeaderComponents();
        FindInitiativeComponents();

        leftCharSheetFull = fullHolder.transform.Find("CharUI2-SmallLeft").GetComponent<CharUI2>();
        rightCharSheetFull = fullHolder.transform.Find("CharUI2-SmallRight").GetComponent<CharUI2>();
        // Applying null clears both full sheets before they are first shown.
        leftCharSheetFull.ApplyCharacter(null, false, false, false);
        rightCharSheetFull.ApplyCharacter(null, false, false, false);
        sheetStartPositionY = fullHolder.transform.position.y;
        // The current world positions become both the base and the first target, so the sheets
        // start out at rest.
        leftSheetTargetPos = leftSheetBasePos = leftCharSheetFull.transform.position;
        rightSheetTargetPos = rightSheetBasePos = rightCharSheetFull.transform.position;
    }

    /// <summary>
    /// Builds the end-of-combat banner once; later calls return early while a screen already
    /// exists. UpdateEndCombatScreen animates it each frame.
    /// </summary>
    public void ShowEndCombatScreen()
    {
        if (endCombatScreen != null) return;
        endCombatScreen = new EndCombatScreen();
        endCombatScreen.go = Instantiate(endCombatPrefab);
        endCombatScreen.holder = endCombatScreen.go.transform.Find("Holder").gameObject;
        endCombatScreen.textHolder = endCombatScreen.go.transform.Find("Holder/TextHolder").gameObject;
        
        // Only one of the three text objects is active: Undecided, or Victory for Success, or
        // Defeat for any other result.
        if (heroCombat.combatResult == CombatResult.Undecided) //undecided
        {
            endCombatScreen.textHolder.transform.Find("Undecided").gameObject.SetActive(true);
            endCombatScreen.textHolder.transform.Find("Victory").gameObject.SetActive(false);
            endCombatScreen.textHolder.transform.Find("Defeat").gameObject.SetActive(false);
        }
        else
        {
            endCombatScreen.textHolder.transform.Find("Undecided").gameObject.SetActive(false);
            endCombatScreen.textHolder.transform.Find("Victory").gameObject.SetActive(heroCombat.combatResult == CombatResult.Success);
            endCombatScreen.textHolder.transform.Find("Defeat").gameObject.SetActive(heroCombat.combatResult != CombatResult.Success);
        }


        // The background starts invisible and fades in, while the text starts fully opaque at
        // normal scale.
        endCombatScreen.opacity = 0.0f;
        endCombatScreen.textOpacity = 1.0f;
        endCombatScreen.textScale = 1.0f;

        // Set to 32767 so this canvas draws above canvases with a lower sorting order.
        endCombatScreen.go.GetComponent<Canvas>().sortingOrder = 32767;
        endCombatScreen.go.GetComponent<CanvasGroup>().alpha = endCombatScreen.opacity;
        endCombatScreen.textHolder.GetComponent<CanvasGroup>().alpha = endCombatScreen.textOpacity;

        //floats to count time
        endCombatScreen.FadeInEndTime = Time.time + VisualTweak.EndScreenFadeInDuration;
        endCombatScreen.HoldEndTime = endCombatScreen.FadeInEndTime + VisualTweak.EndScreenHoldDuration;
        endCombatScreen.FadeOutEndTime = endCombatScreen.HoldEndTime + VisualTweak.EndScreenFadeOutDuration;
    }

    /// <summary>
    /// Turns off the combat tooltip page before removing this component.
    /// </summary>
    public void Kill()
    {
        Tooltip.ActivatePage("combat", false);
        Destroy(this);
    }

    /// <summary>
    /// Runs every frame from Update and does nothing until ShowEndCombatScreen has created the
    /// screen.
    /// </summary>
    void UpdateEndCombatScreen()
    {
        if (endCombatScreen == null) return;

        // Opacity rises by deltaTime over the fade-in duration, so it reaches about 1 when the
        // fade-in ends, and it is snapped to 1 afterwards.
        if (Time.time < endCombatScreen.FadeInEndTime)
            endCombatScreen.opacity += Time.deltaTime / VisualTweak.EndScreenFadeInDuration;
        else
            endCombatScreen.opacity = 1.0f;

        // Once the hold ends, the text fades over the fade-out duration. The background stays
        // opaque.
        if (Time.time > endCombatScreen.HoldEndTime)
            endCombatScreen.textOpacity -= Time.deltaTime / VisualTweak.EndScreenFadeOutDuration;

        // The text keeps growing for as long as the screen exists, with no upper limit on scale.
        endCombatScreen.textScale += Time.deltaTime * VisualTweak.EndScreenScaleSpeed;

        // Clamp both opacities to the 0..1 range before writing them to the CanvasGroups.
        if(endCombatScreen.opacity >= 1.0f)
            endCombatScreen.opacity = 1.0f;
        if (endCombatScreen.textOpacity < 0.0f)
            endCombatScreen.textOpacity = 0.0f;

        endCombatScreen.go.GetComponent<CanvasGroup>().alpha = endCombatScreen.opacity;
        endCombatScreen.textHolder.GetComponent<CanvasGroup>().alpha = endCombatScreen.textOpacity;
        endCombatScreen.textHolder.transform.localScale = Vector3.one * endCombatScreen.textScale;
    }

    /// <summary>
    /// Maps ids 0 to 3 to VisualTweak color strings; any other id falls back to a fixed literal.
    /// </summary>
    string GetColorTag(int id)
    {
        if (id == 0) return VisualTweak.Red;
        if (id == 1) return VisualTweak.Black;
        if (id == 2) return VisualTweak.Green;
        if (id == 3) return VisualTweak.Blue;
        return "#f0f";
    }

    /// <summary>
    /// Rebuilds the deployment UI. It collapses open sheets, destroys any previous deployment
    /// holders, then collects and orders the caravan's characters before creating fresh holders.
    /// </summary>
    public void InitDeployment()
    {
        Minimize();
        DestroyDeployment();

        // HACK: Refresh caravan transforms before sorting otherwise sort will be against previous positions
        game.caravan.UpdateFormations();

        // NOTE: Sorted list here to make sure it starts with injured characters, then regular, then non-fighting hirelings last
        //       Also does not count injury lasting for more than combat
        firstCharId = 0;
        this.deployCharacters.Clear();
        foreach (GameCharacter gCharacter in game.caravan.GetCharacters(true, true))
            this.deployCharacters.Add(gCharacter.character);
        // Sorted ascending by weight, so lower weights come first. A character with no
        // GameCharacter starts at 1000; severely wounded adds 1, mortally wounded adds 2 and
        // hireling-no-fight adds 4. For example, a healthy fighter is 0, a mortally wounded one is
        // 2 (3 if also severe), a non-fighting hireling is 4, and a character without a
        // GameCharacter is at least 1000.
        this.deployCharacters.Sort(delegate(Character c1, Character c2)
        {
            GameCharacter gc1 = c1.GetGameCharacter();
            GameCharacter gc2 = c2.GetGameCharacter();
            int c1Weight = gc1 == null ? 1000 : 0;
            int c2Weight = gc2 == null ? 1000 : 0;
            if (gc1 != null)
            {
                if (gc1.IsSeverelyWounded()) ++c1Weight;
                if (gc1.IsMortallyWounded()) c1Weight += 2;
            }
            if (gc2 != null)
            {
                if (gc2.IsSeverelyWounded()) ++c2Weight;
                if (gc2.IsMortallyWounded()) c2Weight += 2;
            }
            if (c1.IsHirelingNoFight()) c1Weight += 4;
            if (c2.IsHirelingNoFight()) c2Weight += 4;
            return c1Weight.CompareTo(c2Weight);
        });

        CreateDeploySelectSheet();
        CreateDeployBeginFight();
    }

    /// <summary>
    /// Unity's Destroy is deferred until the end of the frame. Nulling the fields right away lets
    /// the Create* methods instantiate new holders in the same frame instead of returning early on
    /// the dying ones.
    /// </summary>
    void DestroyDeployment()
    {
        if (deploySelectHolder) { Destroy(deploySelectHolder); deploySelectHolder = null; }
        if (deployBeginFightHolder) { Destroy(deployBeginFightHolder); deployBeginFightHolder = null; }
    }

    /// <summary>
    /// Does nothing if the holder already exists. Otherwise it instantiates the prefab and caches
    /// the left and right panels.
    /// </summary>
    void CreateDeploySelectSheet()
    {
        // NOTE: We deploy directly, this UI is only used to track deployment state
        if (deploySelectHolder) return;
        deploySelectHolder = Instantiate(deploySelectHolderGO);
        uiDeploySelect = new UIDeploySelect();

        leftDeploySelectHolder = deploySelectHolder.transform.Find("Left").gameObject;
        // Transparent areas of the deploy panels don't catch clicks (same 0.5 alpha threshold as
        // the closed sides).
        leftDeploySelectHolder.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        rightDeploySelectHolder = deploySelectHolder.transform.Find("Right").gameObject;
        rightDeploySelectHolder.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        FindStatComponents(uiDeploySelect, leftDeploySelectHolder.transform, rightDeploySelectHolder.transform);
    }

    /// <summary>
    /// Builds the begin-fight button once. UpdateDeployBeginFight then toggles its Active and
    /// Inactive children each frame.
    /// </summary>
    void CreateDeployBeginFight()
    {
        if (deployBeginFightHolder) return;
        deployBeginFightHolder = Instantiate(deployBeginFightHolderGO);
        uiDeployBeginFight = new UIDeployBeginFight();

        GameObject holder = deployBeginFightHolder.transform.Find("Holder").gameObject;
        uiDeployBeginFight.buttonFight = holder.transform.Find("Button").GetComponent<Button>();
        // Clicking starts the fight through UIButtonBeginFight.
        uiDeployBeginFight.buttonFight.onClick.AddListener(() => UIButtonBeginFight());
        uiDeployBeginFight.inactive = uiDeployBeginFight.buttonFight.transform.Find("Inactive").gameObject;
        uiDeployBeginFight.active = uiDeployBeginFight.buttonFight.transform.Find("Active").gameObject;
    }

    /// <summary>
    /// Start runs after Awake, so both sides begin collapsed once all components exist.
    /// </summary>
    void Start()
    {
        Minimize();
    }

    /// <summary>
    /// Loads every sprite and prefab this UI uses. Sprites go through Game.LoadSprite with a folder
    /// and a name; prefabs go through Resources.Load and are cast to GameObject.
    /// </summary>
    void LoadResources()
    {
        resistIcons.bleed = Game.LoadSprite("Combat/UI/Icons/Resistance/", "bleed", true);
        resistIcons.cold = Game.LoadSprite("Combat/UI/Icons/Resistance/", "cold", true);
        resistIcons.electric = Game.LoadSprite("Combat/UI/Icons/Resistance/", "electric", true);
        resistIcons.mind = Game.LoadSprite("Combat/UI/Icons/Resistance/", "mind", true);
        resistIcons.fire = Game.LoadSprite("Combat/UI/Icons/Resistance/", "fire", true);
        resistIcons.poison = Game.LoadSprite("Combat/UI/Icons/Resistance/", "poison", true);
        resistIcons.magic = Game.LoadSprite("Combat/UI/Icons/Resistance/", "magic", true);
        resistIcons.imped = Game.LoadSprite("Combat/UI/Icons/Resistance/", "imped", true);

        effectCategoryIcons.buff = Game.LoadSprite("Combat/UI/Icons/Category/", "buff", true);
        effectCategoryIcons.debuff = Game.LoadSprite("Combat/UI/Icons/Category/", "debuff", true);
        effectCategoryIcons.dot = Game.LoadSprite("Combat/UI/Icons/Category/", "dot", true);
        effectCategoryIcons.imped = Game.LoadSprite("Combat/UI/Icons/Category/", "imped", true);

        buttonIcons.active = Game.LoadSprite("Combat/UI/Buttons/", "btn-active", true);
        buttonIcons.inactive = Game.LoadSprite("Combat/UI/Buttons/", "btn-not-active", true);
        buttonIcons.notavail = Game.LoadSprite("Combat/UI/Buttons/", "btn-not-available", true);
        blockIcons.inactive = Game.LoadSprite("UI/Buttons/TinyButtons/", "char-block", true);
        blockIcons.active = Game.LoadSprite("UI/Buttons/TinyButtons/", "char-block-hover", true);
        blockIcons.notavail = Game.LoadSprite("AUI/Buttons/TinyButtons/", "char-block-inactive", true);
        evadeIcons.inactive = Game.LoadSprite("UI/Buttons/TinyButtons/", "char-evade", true);
        evadeIcons.active = Game.LoadSprite("UI/Buttons/TinyButtons/", "char-evade-hover", true);
        evadeIcons.notavail = Game.LoadSprite("UI/Buttons/TinyButtons/", "char-evade-inactive", true);

        leaderButtons.menu = Game.LoadSprite("Combat/UI/Leader/", "menu", true);
        leaderButtons.menuActive = Game.LoadSprite("Combat/UI/Leader/", "menu-active", true);
        leaderButtons.objective = Game.LoadSprite("Combat/UI/Leader/", "objective", true);
        leaderButtons.objectiveActive = Game.LoadSprite("Combat/UI/Leader/", "objective-active", true);
        leaderButtons.retreat = Game.LoadSprite("Combat/UI/Leader/", "retreat", true);
        leaderButtons.retreatActive = Game.LoadSprite("Combat/UI/Leader/", "retreat-active", true);

        deployImages.selected = Game.LoadSprite("Combat/UI/Deploy/", "portrait-circle", true);
        deployImages.gold = Game.LoadSprite("Combat/UI/Deploy/", "portrait-circle-filled", true);
        deployImages.gray = Game.LoadSprite("UI/Char/", "color-base", true);
        deployImages.red = Game.LoadSprite("UI/Char/", "color-red", true);

        iniImages.playerBack = Game.LoadSprite("Combat/UI/", "background-ally", true);
        iniImages.enemyBack = Game.LoadSprite("Combat/UI/", "background-enemy", true);
        iniImages.normalBorder = Game.LoadSprite("Combat/UI/Initiative/", "initiative-border", true);
        iniImages.firstBorder = Game.LoadSprite("Combat/UI/Initiative/", "initiative-border-first", true);
        iniImages.selectBorder = Game.LoadSprite("Combat/UI/Initiative/", "initiative-border-select", true);
        iniImages.grayBack = Game.LoadSprite("UI/Companion/", "portrait-gray", true);

        // These prefabs are only loaded here. Awake and the Create* methods instantiate them
        // later.
        skillPopupGO = (GameObject)Resources.Load("Combat/UI/Prefab/SkillPopup");
        instanceGO = (GameObject)Resources.Load("Combat/UI/Prefab/StatHolder");
        initiativeHolderGO = (GameObject)Resources.Load("Combat/UI/Prefab/InitiativeHolder");
        deploySelectHolderGO = (GameObject)Resources.Load("Combat/UI/Prefab/DeploySelectHolder");
        deployBeginFightHolderGO = (GameObject)Resources.Load("Combat/UI/Prefab/DeployBeginFight");
        skillNameGO = (GameObject)Resources.Load("Combat/UI/Prefab/SkillName");
        leaderHolderGO = (GameObject)Resources.Load("Combat/UI/Prefab/LeaderHolder");
        endCombatPrefab = (GameObject)Resources.Load("Combat/UI/Prefab/EndCombat");
    }

    /// <summary>
    /// Removes any skill popup and closes both sides, whatever state they are in.
    /// </summary>
    public void Minimize()
    {
        DestroySkillPopup();
        OpenBothSide(false);
    }

    /// <summary>
    /// Same as Minimize, but skipped when IsMaximized reports nothing open.
    /// </summary>
    public void MinimizeIfMaximized()
    {
        if (!IsMaximized())
            return;

        DestroySkillPopup();
        OpenBothSide(false);
    }

    /// <summary>
    /// True when the pointer is over the skill popup, the main stat holder or the deploy picker.
    /// The tooltip uses this to tell UI hovers from battlefield hovers.
    /// </summary>
    public bool IsMouseHoverUI()
    {
        //for tooltip to check
        if (game.IsMouseOverUI(skillPopup)) return true;
        if (game.IsMouseOverUI(instance)) return true;
        if (game.IsMouseOverUI(deploySelectHolder)) return true;
        return false;
    }

    /// <summary>
    /// Eases the closed sides and the center log toward their target positions. The sides use
    /// Game.SmoothVector with factor 0.02; the center uses SmoothDamp with a 0.02 second smooth
    /// time and the persistent centerVelocity.
    /// </summary>
    void UpdateUIPosition()
    {
        uiClosedLeft.holder.transform.position = Game.SmoothVector(uiClosedLeft.holder.transform.position, uiClosedLeft.targetPosition, 0.02f);
        uiClosedRight.holder.transform.position = Game.SmoothVector(uiClosedRight.holder.transform.position, uiClosedRight.targetPosition, 0.02f);
        uiCenter.holder.transform.position = Vector3.SmoothDamp(uiCenter.holder.transform.position, uiCenter.targetPosition, ref centerVelocity, 0.02f);
    }

    /// <summary>
    /// Searches only the left closed side's skill buttons and returns the matching button's icon
    /// object, or null if no skill matches.
    /// </summary>
    public GameObject FindSkillObject(Skill skill)
    {
        foreach (UIButtonSkill skillICP in uiClosedLeft.buttonSkills)
            if (Skill.IsSameSkill(skillICP.skill, skill))
                return skillICP.icon.gameObject;
        return null;
    }

    /// <summary>
    /// Compares characters by reference against the deploy circles and returns the circle's object,
    /// or null. It needs uiDeploySelect, which CreateDeploySelectSheet builds.
    /// </summary>
    public GameObject FindDeployObject(Character character)
    {
        foreach (CompanionCircle comCircle in uiDeploySelect.characters)
            if (comCircle.GetCharacter() == character) return comCircle.gameObject;
        return null;
    }

    /// <summary>
    /// When the acting character is the player's, the left side shows the acting character and the
    /// right side shows the selection; otherwise the two are swapped. GetRightCharacter mirrors
    /// this.
    /// </summary>
    CombatCharacter GetLeftCharacter()
    {
        if (heroCombat.IsPlayerCharacter(heroCombat.stepChar))
            return heroCombat.uiStepChar; // HACK: uiStepChar letting sheet last a bit longer
        return heroCombat.uiSelectChar;
    }

    CombatCharacter GetRightCharacter()
    {
        if (heroCombat.IsPlayerCharacter(heroCombat.stepChar))
            return heroCombat.uiSelectChar; // HACK: See comment above
        return heroCombat.uiStepChar;
    }
    
    void UpdateDeployBeginFight()
    {
        bool enabled = heroCombat.IsBeginCombatEnabled();
        // "Inactive" shows while combat cannot begin and "Active" once it can.
        uiDeployBeginFight.inactive.SetActive(!enabled);
        uiDeployBeginFight.active.SetActive(enabled);
    }

    /// <summary>
    /// Per-frame driver. It raycasts, shows the UI and advances the end screen, then updates the
    /// tooltip. Everything after that runs only when this UI is on top and heroCombat reports that
    /// the UI needs updating.
    /// </summary>
    void Update()
    {
        RaycastPositions();

        instance.GetComponent<CanvasGroup>().alpha = 1.0f;
        UpdateEndCombatScreen();

        // The combat tooltip page is active only while no main menu covers the combat. Tooltips
        // are also disabled during clash status and while loading.
        Tooltip.ActivatePage("combat", IsTop());
        tooltip.Enable(!heroCombat.IsClashStatus(true) && !heroCombat.IsLoading());
        tooltip.MouseHoverUI(IsMouseHoverUI());

        if (!IsTop())
            return; // NOTE: Main menu open or something

        // Dynamic tutorial test
        if (heroCombat.anyTutorialCombat)
            leaderHolder.SetActive(!Tutorial.status.disableCombatLeader);

        // The first tutorial hides the deploy picker entirely. The second shows the begin-fight
        // button only once combat can begin.
        if (heroCombat.tutorialCombat1)
        {
            // HACK: Disable deploy GO during first tutorial
            if (deploySelectHolder)
                deploySelectHolder.SetActive(false);
        }
        else if (heroCombat.tutorialCombat2)
        {
            if(deployBeginFightHolder)
                deployBeginFightHolder.SetActive(heroCombat.IsBeginCombatEnabled());
        }

        if (!heroCombat.IsNeedUpdateUI()) return;

        UpdateUIPosition();
        UpdateSheetPositions();
        UpdateLeader();

        //for clearing popup skill buttons after cast
        theStepChar = heroCombat.uiStepChar;
        theSelectChar = heroCombat.uiSelectChar;

        //for closed sheet deployment status indication
        depchar = heroCombat.status == CombatStatus.PlayerDeployment ? heroCombat.deploySelectChar : null;
        
        // During player deployment the closed sides and center log are hidden and only the
        // deployment UI shows.
        bool updateUIState = heroCombat.status != CombatStatus.PlayerDeployment;
        uiClosedLeft.holder.SetActive(updateUIState);
        uiClosedRight.holder.SetActive(updateUIState);
        uiCenter.holder.SetActive(updateUIState);

        // A forfeit button that has stayed visible past its hide time is hidden, and the UI is
        // invalidated so the next refresh reflects it.
        if (uiClosedLeft.buttonForfeit && Time.time > uiClosedLeft.forfeitHideTime && uiClosedLeft.IsForfeitVisible())
        {
            uiClosedLeft.ShowForfeit(false);
            InvalidateUI();
        }

        if (uiClosedRight.buttonForfeit && Time.time > uiClosedRight.forfeitHideTime && uiClosedRight.IsForfeitVisible())
        {
            uiClosedRight.ShowForfeit(false);
            InvalidateUI();
        }

        // The left portrait follows the acting character when it is the player's, otherwise the
        // selection. Its buttons are interactive only when that character is the player's, under
        // player control and the one currently acting. The right side mirrors this for non-player
        // characters.
        CombatCharacter portLeftChar = ((heroCombat.stepChar != null) && heroCombat.stepChar.player) ? heroCombat.stepChar : heroCombat.uiSelectChar;
        portraitButtonsLeft.Update(this, portLeftChar, portLeftChar != null && portLeftChar.player && heroCombat.IsPlayerControlCharacter(portLeftChar) && (heroCombat.stepChar == portLeftChar));

        CombatCharacter portRightChar = ((heroCombat.stepChar != null) && !heroCombat.stepChar.player) ? heroCombat.stepChar : heroCombat.uiSelectChar;
        portraitButtonsRight.Update(this, portRightChar, portRightChar != null && !portRightChar.player && heroCombat.IsPlayerControlCharacter(portRightChar) && (heroCombat.stepChar == portRightChar));

        // Heavy redraws run only while the invalidation counter is positive.
        if (IsNeedRefresh())
        {
            if (statClosed)
            {
                // The acting character's side also gets depchar, which is non-null only during
                // player deployment.
                if (heroCombat.IsPlayerCharacter(heroCombat.stepChar))
                {
                    UpdateStatSide(uiClosedLeft, theStepChar, theSelectChar, depchar);
                    UpdateStatSide(uiClosedRight, theSelectChar, theStepChar);
                }
                else
                {
                    UpdateStatSide(uiClosedRight, theStepChar, theSelectChar, depchar);
                    UpdateStatSide(uiClosedLeft, theSelectChar, theStepChar);
                }

                // Remember what was shown, so later frames can tell a change of character from an
                // unchanged one.
                if (heroCombat.uiStepChar != prevLeftChar) prevLeftChar = heroCombat.uiStepChar;
                if (heroCombat.uiSelectChar != prevRightChar) prevRightChar = heroCombat.uiSelectChar;
            }
            else
            {
                // HACK: Keep track even while full sheet is open, to monitor for sheet swap vs permanent change
                if (heroCombat.uiStepChar != prevLeftChar) prevLeftChar = heroCombat.uiStepChar;
                if (heroCombat.uiSelectChar != prevRightChar) prevRightChar = heroCombat.uiSelectChar;

                // NOTE: Swapped here to keep left/right on whatever hidden side they are on, until the side is hidden
                if (heroCombat.IsPlayerCharacter(heroCombat.stepChar))
                {
                    // The full sheets are inverted: each shows the character of the other closed side.
                    // The second argument marks a non-player character.
                    leftCharSheetFull.ApplyCharacter(theSelectChar, (theSelectChar != null) && !theSelectChar.player);
                    rightCharSheetFull.ApplyCharacter(theStepChar, (theStepChar != null) && !theStepChar.player);
                }
                else
                {
                    leftCharSheetFull.ApplyCharacter(theStepChar, (theStepChar != null) && !theStepChar.player);
                    rightCharSheetFull.ApplyCharacter(theSelectChar, (theSelectChar != null) && !theSelectChar.player);
                }
            }

            // The center log and the initiative bar are redrawn on every refresh, whether the
            // closed or the full sheets are showing.
            UpdateUICenter();
            UpdateInitiative();
        }

        // HACK: Scroll is hard-locked to 30fps updates, so moved outside NeedRefresh()
        UpdateUICenterScroll();

        // All deploy work is skipped once the picker is destroyed. The drag is updated every frame
        // so it follows the pointer between refreshes.
        if (deploySelectHolder)
        {
            // NOTE: Party and enemy list scroll update after select, as deploy command will set last member as selected
            if (IsNeedRefresh())
                UpdateDeploySelect(uiDeploySelect);

            UpdateDeployDrag();

            // The deployment UI removes itself as soon as the combat status leaves player
            // deployment.
            if (heroCombat.status != CombatStatus.PlayerDeployment)
                DestroyDeployment();
        }

        // Keeps the fight button's active look in step with whether combat can begin.
        if (deployBeginFightHolder)
            UpdateDeployBeginFight();

        // Hotkeys are handled last, after the panels reflect the current frame's state.
        CheckHotKeys();
    }

    /// <summary>
    /// True from the frame InvalidateUI is called through the following frame, so a refresh isn't
    /// missed whichever script's Update calls InvalidateUI.
    /// </summary>
    public bool IsNeedRefresh() { return invalidateUI > 0; }
    public void InvalidateUI()
    {
        // HACK: Ignore after game over to prevent bleeding into next fight during autobattle
        if (heroCombat.simulate)
            return;

        // A value of 2 survives this frame's LateUpdate (down to 1), so the next frame's Update
        // still refreshes, and then drops to 0.
        invalidateUI = 2;
    }
    /// <summary>
    /// Counts the invalidation down once per frame and stops at zero.
    /// </summary>
    void LateUpdate()
    {
        if (invalidateUI > 0)
            --invalidateUI;
    }

    /// <summary>
    /// False only while the caravan has the main menu open; every other UI state counts as top.
    /// </summary>
    public bool IsTop()
    {
        if (game.caravan.IsOpenUI(MenuType.MainMenu)) return false;
        return true;
    }
}
