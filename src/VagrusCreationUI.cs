/*
 * Runs the leader creation screen. It instantiates a prefab and takes the player through six steps
 * in a fixed order: race, background, calling, ambition, perks and name. At the end it writes the
 * result onto game.leader and game.caravan. The four choice steps list Initial entries on the left
 * and show the selected one's description and bonus rows on the right, and each real change of
 * choice rebuilds the base properties through SetupInitialProperties. The perk step edits the
 * shared virtualVagrus copy, which only CreateVagrus commits. Update calls Refresh every frame,
 * and Kill tears everything down and may run the static callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus;

/// <summary>
/// The component sits on its own GameObject, while every visual element lives in the separate
/// prefab instance created in Awake; Kill destroys both the instance and this component.
/// </summary>
public class VagrusCreationUI : MonoBehaviour
{
    /// <summary>
    /// Awake reads this at once (caravan, leader, virtualVagrus), so it must be assigned before the
    /// component is added.
    /// </summary>
    public static Game game;
    private Vagrus.VagrusNameGenerator vagrusNameGen;
    /// <summary>
    /// prefab is the loaded asset and instance is its live copy; every Find in FindComponents
    /// searches instance, never this component's own GameObject.
    /// </summary>
    private GameObject prefab, instance;
    public Canvas canvas;
    private GameObject holder, back, flag, topDivider;
    private GameObject leftBlock, rightBlock;
    private GameObject perkBlock;
    private GameObject nameBlock;
    private ButtonUI buttonBack, buttonRevert, buttonConfirm;
    private TMP_Dropdown dropdownRace;
    private Button buttonMale, buttonFemale, buttonBothGender;
    private ButtonUI buttonVagrusLeft, buttonVagrusRight;
    private ButtonUI buttonResourcefulnessPlus, buttonResourcefulnessMinus;
    private ButtonUI buttonAuthorityPlus, buttonAuthorityMinus;
    /// <summary>
    /// Working copy of resourcefulness, authority, insight and perk levels, taken from
    /// game.caravan. The plus/minus handlers and the perk columns change it, ClickRevert and
    /// SetupInitialProperties reset it, and CreateVagrus copies it back to the caravan and leader.
    /// </summary>
    private VirtualVagrus virtualVagrus;
    private TextInputUI textInputName;
    private GameObject leftVerticalDivider, leftMask, rightMask, leftContent, rightContent;
    private TextMeshProUGUI rightText, rightBlockTitle;
    private TextMeshProUGUI resourcefulnessValue, authorityValue, insightValue;
    private GameObject bonusBlock;
    /// <summary>
    /// Steps in display order; curStepIdx indexes this list, and reaching its Count in ClickConfirm
    /// ends creation.
    /// </summary>
    private List<VagrusCreationStep> vcsteps = new List<VagrusCreationStep>();
    /// <summary>
    /// Choice buttons of the current step. DestroyContent empties this together with faceEntries
    /// and perkColumns on every step change.
    /// </summary>
    private List<VagrusEntry> entries = new List<VagrusEntry>();
    private List<FaceEntry> faceEntries = new List<FaceEntry>();
    private List<PerkColumnUI> perkColumns = new List<PerkColumnUI>();
    
    /// <summary>
    /// Index into vcsteps; only ClickBack and ClickConfirm move it, one step at a time.
    /// </summary>
    private int curStepIdx;
    /// <summary>
    /// Set by ClickEntry from the first selected button; it stays null on the perk and name steps
    /// because they build no entries.
    /// </summary>
    private VagrusEntry selectedEntry;
    /// <summary>
    /// Non-null only after a face tile was clicked on the name step (ShowStep clears it), and
    /// ClickConfirm commits faceId only in that case.
    /// </summary>
    private FaceEntry selectedFace;
    private GameObject leaderBlock;
    private LeaderFace leaderActiveFace;
    /// <summary>
    /// Resourcefulness bar segments R1, R2, … in order; UpdateRFBar shows as many of them as
    /// maxresourcefulness allows.
    /// </summary>
    List<GameObject> rfbars = new List<GameObject>();
    
    /// <summary>
    /// The four current choices start from the leader defaults, are pushed to game.leader on each
    /// click in ClickEntry, and are written again by the Confirm* methods.
    /// </summary>
    private RaceType raceType;
    private BackgroundType backgroundType;
    private CallingType callingType;
    private AmbitionType ambitionType;
    /// <summary>
    /// One-based face index within the current race; 0 means no face, which keeps Confirm disabled
    /// on the name step.
    /// </summary>
    private int faceId = 0;
    /// <summary>
    /// Running downward offset for the left column. DestroyContent resets it to 0, each entry or
    /// face tile adds its height, and the final value becomes the left scroller's content height.
    /// </summary>
    private float leftVOffset = 0;
    const float entryHeight = 100;
    const float faceHeight = 400;
    /// <summary>
    /// True while the race dropdown is on "Any Race"; GenerateName then draws a new random race
    /// before each name.
    /// </summary>
    private bool isAnyRaceName = true;
    Tooltip tooltip;
    Scroller leftScroller;
    Scroller rightScroller;
    /// <summary>
    /// Static, so SetKillCallback can store it before any instance exists; it is kept for later
    /// instances too.
    /// </summary>
    static System.Action callback;
    
    /// <summary>
    /// Tests the mouse against the prefab instance rather than this component's GameObject.
    /// </summary>
    public bool IsMouseOver()
    {
        return game.IsMouseOverUI(instance);
    }
    /// <summary>
    /// The order of calls matters here. The prefab must exist before FindComponents, and the
    /// Tooltip component must be added before FindComponents registers links. Initialize resets the
    /// leader before its defaults are read, and virtualVagrus must be set before ShowStep, because
    /// ShowStep can reach SetupInitialProperties through BuildLeft and ClickEntry.
    /// </summary>
    void Awake()
    {
        LoadResources();
        instance = Instantiate(prefab);
        // The canvas starts invisible while content is built; the first Update sets alpha back to
        // 1.
        instance.GetComponent<CanvasGroup>().alpha = 0;
        canvas = instance.GetComponent<Canvas>();
        // Takes a sorting order from BaseUI; IsTop compares against it and Kill gives it back
        // through BaseUI.DecreaseOrder.
        canvas.sortingOrder = BaseUI.GetIncrementOrder(1);
        tooltip = gameObject.AddComponent<Tooltip>();
        
        vagrusNameGen = new Vagrus.VagrusNameGenerator();
        isAnyRaceName = true;
        
        FindComponents();
        Initialize();
        virtualVagrus = game.caravan.virtualVagrus;
        virtualVagrus.Initialize(MenuType.VagrusCreation);
        // Defaults are read only after Initialize has called game.leader.Reset.
        faceId = game.leader.GetDefaultFaceId();
        raceType = game.leader.GetDefaultRaceType();
        backgroundType = game.leader.GetDefaultBackgroundType();
        callingType = game.leader.GetDefaultCallingType();
        ambitionType = game.leader.GetDefaultAmbitionType();
        curStepIdx = 0;
        ShowStep(curStepIdx);
        // Runs even when ShowStep already triggered it through a changed choice, so the caravan
        // properties and virtualVagrus always start from the default mix.
        SetupInitialProperties();
    }
    /// <summary>
    /// Clears leader and caravan creation state and effect sources, then loads the face icons that
    /// LeaderFace needs before any tile is built.
    /// </summary>
    public void Initialize() {
        game.leader.Reset();
        game.caravan.CreationReset();
        PropInstance.RemoveEffectSources();
        LeaderFace.LoadIcons();
    }
    public static void SetKillCallback(System.Action callback) {
        VagrusCreationUI.callback = callback;
    }
    
    /// <summary>
    /// Only the prefab instance is toggled; Update keeps running because it lives on this
    /// component's GameObject.
    /// </summary>
    public void SetVisible(bool show)
    {
        instance.SetActive(show);
    }

    void LoadResources()
    {
        // If the asset is missing, prefab is null and the Instantiate call in Awake fails.
        prefab = Resources.Load("VagrusCreation/Prefab/VagrusCreationUI") as GameObject;
    }
    /// <summary>
    /// Resolves the prefab's children by name and path, wires the click handlers and tooltips, and
    /// builds the step list. A renamed child makes Transform.Find return null, and the following
    /// .gameObject or GetComponent throws.
    /// </summary>
    void FindComponents()
    {
        holder = instance.transform.Find("Holder").gameObject;
        back = holder.transform.Find("Back").gameObject;
        flag = holder.transform.Find("Flag").gameObject;
        leaderBlock = back.transform.Find("Leader").gameObject;
        topDivider = back.transform.Find("TopDivider").gameObject;
        leftBlock = back.transform.Find("LeftBlock").gameObject;
        rightBlock = back.transform.Find("RightBlock").gameObject;
        perkBlock = back.transform.Find("PerkBlock").gameObject;
        GameObject face = leaderBlock.transform.Find("Face").gameObject;
        // Placeholder for the large portrait, with RaceType.Unknown, face 0 and no click handler;
        // UpdateActiveFace later gives it the real race and face.
        leaderActiveFace = new LeaderFace(face, RaceType.Unknown, 0, null);
        rfbars = new List<GameObject>();
        // Collects bars until the first missing index. Children R1 to R5 give five bars; if R3
        // were absent, only R1 and R2 would be used.
        for (int i=1; true; i++) {
        if (!leaderBlock.transform.Find("RFbar/R" + i.ToString())) break;
            rfbars.Add(leaderBlock.transform.Find("RFbar/R" + i.ToString()).gameObject);
        }
        
        buttonVagrusLeft = leaderBlock.transform.Find("ButtonLeft").GetComponent<ButtonUI>();
        buttonVagrusLeft.SetClickMethod(ClickVagrusLeft);
        // All tooltips go to the "vagruscreation" page, which Refresh activates only while this
        // screen is on top.
        buttonVagrusLeft.InitializeTooltip("vagruscreation", false);
        buttonVagrusLeft.UpdateTooltip(Tooltip.GetDescription("VagrusLeaderLeftArrowButton"));
        buttonVagrusLeft.UpdateInactiveTooltip(Tooltip.GetDescription("VagrusLeaderLeftArrowDisabledButton"));

        buttonVagrusRight = leaderBlock.transform.Find("ButtonRight").GetComponent<ButtonUI>();
        buttonVagrusRight.SetClickMethod(ClickVagrusRight);
        buttonVagrusRight.InitializeTooltip("vagruscreation", false);
        buttonVagrusRight.UpdateTooltip(Tooltip.GetDescription("VagrusLeaderRightArrowButton"));
        buttonVagrusRight.UpdateInactiveTooltip(Tooltip.GetDescription("VagrusLeaderRightArrowDisabledButton"));
        
        /* left block */
        leftVerticalDivider = leftBlock.transform.Find("VerticalDivider").gameObject;
        
        /* bottom buttons */
        buttonBack = back.transform.Find("ButtonBack").GetComponent<ButtonUI>();
        buttonBack.SetClickMethod(ClickBack);
        buttonBack.InitializeTooltip("vagruscreation", false);
        buttonBack.UpdateTooltip(Tooltip.GetDescription("VagrusCreateLeftArrowButton"));
        buttonBack.UpdateInactiveTooltip(Tooltip.GetDescription("VagrusCreateLeftArrowDisabledButton"));
        
        buttonConfirm = back.transform.Find("ButtonConfirm").GetComponent<ButtonUI>();
        buttonConfirm.SetClickMethod(ClickConfirm);
        buttonConfirm.InitializeTooltip("vagruscreation", false);
        buttonConfirm.UpdateTooltip(Tooltip.GetDescription("VagrusCreateRightArrowButton"));
        
        GameObject header = perkBlock.transform.Find("Header").gameObject;
        buttonResourcefulnessPlus = header.transform.Find("ButtonResourcefulnessPlus").GetComponent<ButtonUI>();
        buttonResourcefulnessPlus.SetClickMethod(ClickResourcefulnessPlus);
        buttonResourcefulnessPlus.InitializeTooltip("vagruscreation", false);
        // The plus buttons get empty tooltips here; UpdateCostTooltips fills in the current cost
        // on every refresh.
        buttonResourcefulnessPlus.UpdateTooltip("");
        buttonResourcefulnessPlus.UpdateInactiveTooltip("");
        
        buttonResourcefulnessMinus = header.transform.Find("ButtonResourcefulnessMinus").GetComponent<ButtonUI>();
        buttonResourcefulnessMinus.SetClickMethod(ClickResourcefulnessMinus);
        buttonResourcefulnessMinus.InitializeTooltip("vagruscreation", false);
        buttonResourcefulnessMinus.UpdateTooltip(Tooltip.GetDescription("LeaderResourcefulnessButtonMinus"));
        buttonResourcefulnessMinus.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderResourcefulnessDisabledButtonMinus"));
        
        buttonAuthorityPlus = header.transform.Find("ButtonAuthorityPlus").GetComponent<ButtonUI>();
        buttonAuthorityPlus.SetClickMethod(ClickAuthorityPlus);
        buttonAuthorityPlus.InitializeTooltip("vagruscreation", false);
        buttonAuthorityPlus.UpdateTooltip("");
        buttonAuthorityPlus.UpdateInactiveTooltip("");
        
        buttonAuthorityMinus = header.transform.Find("ButtonAuthorityMinus").GetComponent<ButtonUI>();
        buttonAuthorityMinus.SetClickMethod(ClickAuthorityMinus);
        buttonAuthorityMinus.InitializeTooltip("vagruscreation", false);
        buttonAuthorityMinus.UpdateTooltip(Tooltip.GetDescription("LeaderAuthorityButtonMinus"));
        buttonAuthorityMinus.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderAuthorityDisabledButtonMinus"));
        
        buttonRevert = perkBlock.transform.Find("ButtonRevert").GetComponent<ButtonUI>();
        buttonRevert.SetClickMethod(ClickRevert);
        buttonRevert.InitializeTooltip("vagruscreation", false);
        buttonRevert.UpdateTooltip(Tooltip.GetDescription("VagrusCreateResetButton"));
        buttonRevert.UpdateInactiveTooltip(Tooltip.GetDescription("VagrusCreateResetDisabledButton"));

        GameObject rfTitle = header.transform.Find("ResourcefulnessTitle").gameObject;
        tooltip.AddLink("vagruscreation", "p_rf", Property.FindByProp(Prop.Resourcefulness).GetDescription(), instance, rfTitle);

        GameObject authTitle = header.transform.Find("AuthorityTitle").gameObject;
        tooltip.AddLink("vagruscreation", "p_authority", Property.FindByProp(Prop.Authority).GetDescription(), instance, authTitle);

        GameObject insightTitle = header.transform.Find("InsightTitle").gameObject;
        tooltip.AddLink("vagruscreation", "p_insight", Property.FindByProp(Prop.Insight).GetDescription(), instance, insightTitle);
        
        perkBlock.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = TextTemplate.GetText(TextTemplateType.VagrusCreation, "PerkHeader", true);
        resourcefulnessValue = header.transform.Find("ResourcefulnessValue").GetComponent<TextMeshProUGUI>();
        authorityValue = header.transform.Find("AuthorityValue").GetComponent<TextMeshProUGUI>();
        insightValue = header.transform.Find("InsightValue").GetComponent<TextMeshProUGUI>();
        
        // Clicks on parts of the background whose alpha is below 0.5 are not caught by this image.
        back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
        
        leftMask = leftBlock.transform.Find("Mask").gameObject;
        rightMask = rightBlock.transform.Find("Mask").gameObject;
        
        leftContent = leftMask.transform.Find("Content").gameObject;
        rightContent = rightMask.transform.Find("Content").gameObject;
        
        rightBlockTitle = rightBlock.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        rightBlockTitle.text = "";
        rightText = rightContent.transform.Find("Description").GetComponent<TextMeshProUGUI>();
        // Unity's null check; the description text is optional in the prefab.
        if (rightText) rightText.text = "";
        
        nameBlock = rightContent.transform.Find("NameBlock").gameObject;
        // The name block stays hidden until UpdateNameRight shows it on the name step.
        nameBlock.SetActive(false);
        textInputName = nameBlock.transform.Find("TextInputName").GetComponent<TextInputUI>();
        dropdownRace = nameBlock.transform.Find("GenerationText/ButtonHolder/DropdownRace").GetComponent<TMP_Dropdown>();
        dropdownRace.onValueChanged.AddListener(SetNameGeneratorRace);
        // Option 0 is "Any Race" and option k maps to GetAllRacesWithNames()[k-1];
        // SetNameGeneratorRace and ConfirmRaceType both depend on this shift.
        dropdownRace.AddOptions(GetRaceOptions());
        
        // The description holds the three button labels, separated by ';' and ordered male,
        // female, both; fewer than three parts makes the indexing below throw.
        string[] words = Tooltip.GetDescription("VagrusNameGeneratorButtons").Split(';');

        buttonMale = nameBlock.transform.Find("GenerationText/ButtonHolder/ButtonMale").GetComponent<Button>();
        buttonMale.onClick.AddListener(() => GenerateName(NameGender.Male));
        // canvas was taken from instance, so these links attach to the same root object as the
        // title links above.
        tooltip.AddLink("vagruscreation", "buttonMale", words[0], canvas.gameObject, buttonMale.gameObject);
        
        buttonFemale = nameBlock.transform.Find("GenerationText/ButtonHolder/ButtonFemale").GetComponent<Button>();
        buttonFemale.onClick.AddListener(() => GenerateName(NameGender.Female));
        tooltip.AddLink("vagruscreation", "buttonFemale", words[1], canvas.gameObject, buttonFemale.gameObject);
        
        buttonBothGender = nameBlock.transform.Find("GenerationText/ButtonHolder/ButtonBothGender").GetComponent<Button>();
        buttonBothGender.onClick.AddListener(() => GenerateName(NameGender.Both));
        tooltip.AddLink("vagruscreation", "buttonBothGender", words[2], canvas.gameObject, buttonBothGender.gameObject);
        
        // The order of the Add calls sets the step order. The ids given here are the keys that
        // FindVCStepById and the string checks in BuildContent, AppendBonusList,
        // IsConfirmButtonEnabled and Refresh compare against.
        vcsteps.Clear();
        vcsteps.Add(new VagrusCreationStep(InitialType.Race, instance, topDivider, "Race", TextTemplate.GetText(TextTemplateType.VagrusCreation, "RaceDescription", true), true, null));
        vcsteps.Add(new VagrusCreationStep(InitialType.Background, instance, topDivider, "Background", TextTemplate.GetText(TextTemplateType.VagrusCreation, "BackgroundDescription", true), false, null));
        // The step shown as "Calling" uses InitialType.Goal, which the switches map to
        // callingType.
        vcsteps.Add(new VagrusCreationStep(InitialType.Goal, instance, topDivider, "Calling", TextTemplate.GetText(TextTemplateType.VagrusCreation, "CallingDescription", true), false, null));
        vcsteps.Add(new VagrusCreationStep(InitialType.Ambition, instance, topDivider, "Ambition", TextTemplate.GetText(TextTemplateType.VagrusCreation, "AmbitionDescription", true), false, null));
        vcsteps.Add(new VagrusCreationStep(InitialType.Unknown, instance, topDivider, "Perks", TextTemplate.GetText(TextTemplateType.VagrusCreation, "PerkDescription", true), false, null));
        vcsteps.Add(new VagrusCreationStep(InitialType.Unknown, instance, topDivider, "Name", TextTemplate.GetText(TextTemplateType.VagrusCreation, "NameDescription", true), false, null)); // InitialType.Unknown is name
        
        FindVCStepById("Race").TooltipInitialize(tooltip, "vagruscreation", Tooltip.GetDescription("VagrusCreateRace"));
        FindVCStepById("Background").TooltipInitialize(tooltip, "vagruscreation", Tooltip.GetDescription("VagrusCreateBackground"));
        FindVCStepById("Calling").TooltipInitialize(tooltip, "vagruscreation", Tooltip.GetDescription("VagrusCreateCalling"));
        FindVCStepById("Ambition").TooltipInitialize(tooltip, "vagruscreation", Tooltip.GetDescription("VagrusCreateAmbition"));
        FindVCStepById("Perks").TooltipInitialize(tooltip, "vagruscreation", Tooltip.GetDescription("VagrusCreatePerks"));
        FindVCStepById("Name").TooltipInitialize(tooltip, "vagruscreation", Tooltip.GetDescription("VagrusCreateName"));
    }
    /// <summary>
    /// Both input checks return true when the name field is absent.
    /// </summary>
    public bool IsInputSelected()
    {
        if (textInputName) return textInputName.IsSelected();
        return true;
    }
    public bool IsInputEmpty()
    {
        if (textInputName) return textInputName.IsEmpty();
        return true;
    }
    /// <summary>
    /// Linear search by id; returns null when no step has that id.
    /// </summary>
    private VagrusCreationStep FindVCStepById(string id)
    {
        foreach (VagrusCreationStep vcs in vcsteps) {
            if (vcs.id == id) {
                return vcs;
            }
        }
        return null;
    }
    /// <summary>
    /// Sets the generator's gender only when it differs. While "Any Race" is chosen, each call
    /// draws a fresh random race, and the result replaces the contents of the name field.
    /// </summary>
    private void GenerateName(NameGender gender)
    {
        if (vagrusNameGen.Gender != gender) {
            vagrusNameGen.SetGender(gender);
        }
        if (isAnyRaceName) {
            SetNameGeneratorRace(0);
        }
        textInputName.UpdateText(vagrusNameGen.GenerateName());
    }
    /// <summary>
    /// Maps a dropdown index to a race. Index 0 picks a random index over the list size from the
    /// generator's own random source and keeps isAnyRaceName true. Any other index is shifted down
    /// by one, so index 3 selects the third listed race.
    /// </summary>
    private void SetNameGeneratorRace(int raceIndex)
    {
        isAnyRaceName = (raceIndex == 0);
        if (raceIndex == 0) raceIndex = vagrusNameGen.random.Next(0, GeneratedName.GetAllRacesWithNames().Count);
        else raceIndex -= 1;
        vagrusNameGen.SetRace(GeneratedName.GetAllRacesWithNames()[raceIndex]);
    }
    
    /// <summary>
    /// Builds "Any Race" followed by one title per race, in the same order as
    /// GeneratedName.GetAllRacesWithNames, so the option indices line up with SetNameGeneratorRace.
    /// </summary>
    private List<TMP_Dropdown.OptionData> GetRaceOptions()
    {
        List<TMP_Dropdown.OptionData> result = new List<TMP_Dropdown.OptionData>();
        List<RaceType> racesWithNames = GeneratedName.GetAllRacesWithNames();
        result.Add(new TMP_Dropdown.OptionData("Any Race"));
        foreach (RaceType race in racesWithNames) {
            result.Add(new TMP_Dropdown.OptionData(Initial.FindByNameAndType(race.ToString(), InitialType.Race).GetTitle()));
        }
        return result;
    }
    
    /// <summary>
    /// Returns null when curStepIdx is outside the list.
    /// </summary>
    private VagrusCreationStep GetCurStep()
    {
        if (curStepIdx < 0 || curStepIdx >= vcsteps.Count) return null;
        return vcsteps[curStepIdx];
    }
    
    /// <summary>
    /// Marks the step as confirmed and gives it a label. For the four choice steps the label is the
    /// leader's title for the current type, or null if that type is still Unknown; the perk and
    /// name steps always get null.
    /// </summary>
    private void ConfirmStep(int idx)
    {
        VagrusCreationStep vcstep = vcsteps[idx];
        string text = null;
        switch (vcstep.type)
        {
            case InitialType.Race:
                if (game.leader.GetRaceType() != RaceType.Unknown) {
                    text = game.leader.GetRaceTitle(RaceType.Unknown);
                } else text = null;
                break;
            case InitialType.Background:
                if (game.leader.GetBackgroundType() != BackgroundType.Unknown) {
                    text = game.leader.GetBackgroundTitle(BackgroundType.Unknown);
                } else text = null;
                break;
            case InitialType.Goal:
                if (game.leader.GetCallingType() != CallingType.Unknown) {
                    text = game.leader.GetCallingTitle(CallingType.Unknown);
                } else text = null;
                break;
            case InitialType.Ambition:
                if (game.leader.GetAmbitionType() != AmbitionType.Unknown) {
                    text = game.leader.GetAmbitionTitle(AmbitionType.Unknown);
                } else text = null;
                break;
        }
        vcstep.Confirmed(true, text);
    }
    
    /// <summary>
    /// Clears the selection, destroys the previous step's content, and shows only the step at idx,
    /// building its content. ClickEntry then picks up whichever entry BuildLeft preselected and
    /// fills the right panel; on the perk and name steps it finds nothing and only hides the right
    /// title.
    /// </summary>
    private void ShowStep(int idx)
    {
        selectedEntry = null;
        selectedFace = null;
        DestroyContent();
        for (int i = 0; i < vcsteps.Count; i++) {
            VagrusCreationStep vcstep = vcsteps[i];
            bool show = (i == idx);
            vcstep.Show(show);
            if (show) BuildContent(vcstep);
        }
        ClickEntry(); // update entry right panel
    }
    /// <summary>
    /// Frees everything the builders create: entry and face objects, the bonus block, perk columns
    /// and the tooltip source texts. Resetting leftVOffset lets the next build lay out from the top
    /// again.
    /// </summary>
    private void DestroyContent()
    {
        foreach (VagrusEntry ve in entries) Destroy(ve.instance);
        entries.Clear();
        foreach (FaceEntry face in faceEntries) Destroy(face.instance);
        faceEntries.Clear();
        if (bonusBlock) Destroy(bonusBlock);
        foreach (PerkColumnUI pc in perkColumns) pc.Destroy();
        perkColumns.Clear();
        if (tooltip) tooltip.ClearSourceTextList();
        leftVOffset = 0;
    }
    /// <summary>
    /// The perk step swaps the left and right blocks for the perk block. The choice steps build
    /// both sides, and the two Unknown-typed steps are told apart by id.
    /// </summary>
    private void BuildContent(VagrusCreationStep step)
    {
        bool isPerkStep = (step.id == "Perks");
        leftBlock.SetActive(!isPerkStep);
        rightBlock.SetActive(!isPerkStep);
        perkBlock.SetActive(isPerkStep);
        
        switch (step.type)
        {
            case InitialType.Race:
            case InitialType.Background:
            case InitialType.Goal:
            case InitialType.Ambition:
                BuildLeft(step);
                BuildRight(step);
                break;
            case InitialType.Unknown:
                if (step.id == "Name") {
                    BuildNameLeft(step);
                    BuildNameRight(step);
                } else if (isPerkStep) BuildPerk(step);
                break;
        }
    }
    /// <summary>
    /// Rebuilds the base state from the combined mix of Initial.GetList(true). Leader and comitatus
    /// perks are cleared and refilled, resourcefulness and its maximum both get the mix value, and
    /// authority, insight and beast type are set. virtualVagrus.Reset comes last so the perk step
    /// starts from these values. ClickEntry calls this only after the leader setters have run.
    /// </summary>
    private void SetupInitialProperties()
    {
        InitialMix initialMix = new InitialMix(Initial.GetList(true));
        game.leader.perks.RemoveAll();
        game.comitatus.perks.RemoveAll();
        foreach (PerkLevel perkLevel in initialMix.leaderperks) {
            game.leader.perks.AddBase(perkLevel.perk, perkLevel.level, false, false);
        }
        game.caravan.SetProperty(Prop.MaxResourcefulness, initialMix.resourcefulness, false);
        game.caravan.SetProperty(Prop.Resourcefulness, initialMix.resourcefulness, false);
        game.caravan.SetProperty(Prop.Authority, initialMix.authority, false);
        game.caravan.SetProperty(Prop.Insight, initialMix.insight, false);
        game.caravan.beastType = initialMix.beastType;
        virtualVagrus.Reset();
    }
    /// <summary>
    /// Maps Leadership, Profession and Attribute to Column1, Column2 and Column3 in that order. It
    /// stops at the first missing column object, and all columns share virtualVagrus and the
    /// tooltip.
    /// </summary>
    private void BuildPerk(VagrusCreationStep step)
    {
        perkColumns = new List<PerkColumnUI>();
        List<PerkType> types = new List<PerkType>();
        types.Add(PerkType.Leadership);
        types.Add(PerkType.Profession);
        types.Add(PerkType.Attribute);
        int idx = 1;
        foreach (PerkType type in types) {
            if (!perkBlock.transform.Find("Columns/Column" + idx.ToString())) break;
            GameObject col = perkBlock.transform.Find("Columns/Column" + idx.ToString()).gameObject;
            PerkColumnUI pcui = new PerkColumnUI(virtualVagrus, type, col, tooltip);
            perkColumns.Add(pcui);
            idx++;
        }
        RefreshPerkTooltipText();
    }
    public void RefreshPerkTooltipText()
    {
        foreach (PerkColumnUI pcui in perkColumns) pcui.RefreshPerkTooltipText();
    }
    /// <summary>
    /// Lays out every face of the current race, starting 200 below the top and 400 apart. With
    /// three faces the tiles sit at 200, 600 and 1000 down, and the scroller height becomes 1400.
    /// The loop variable shadows the field, so this.faceId marks the stored choice.
    /// </summary>
    private void BuildNameLeft(VagrusCreationStep step)
    {
        leftVOffset += 200;
        GameObject entry = Resources.Load("UI/Prefab/LeaderFace") as GameObject;
        
        int facesCount = LeaderFace.GetFacesCount(raceType);
        for (int faceId = 1; faceId <= facesCount; faceId++) {
            FaceEntry fe = new FaceEntry();
            faceEntries.Add(fe);
            fe.instance = Instantiate(entry);
            fe.instance.transform.SetParent(leftContent.transform);
            fe.instance.transform.localPosition = new Vector3(0, -leftVOffset, 0);
            fe.instance.transform.localScale = new Vector3(1, 1, 1);
            fe.leaderFace = new LeaderFace(fe.instance, raceType, faceId, ClickFace);
            fe.leaderFace.ShowBorder(faceId == this.faceId);
            leftVOffset += faceHeight;
        }
        // If the stored id does not exist for this race, the first face of the race is selected
        // instead.
        ClickFace(FindFaceById(faceId) ?? FindFaceById(1));
        
        // The scroller is created once, on whichever step first needs it, and reused afterwards;
        // only its height and position change.
        if (leftScroller == null) {
            leftScroller = new Scroller(canvas, leftMask);
            leftScroller.Initialize();
            leftScroller.SetHideFrame(leftVerticalDivider);
        }
        
        leftScroller.UpdateHeight(leftVOffset);
        leftScroller.ScrollToTop();
    }
    /// <summary>
    /// Returns the tile's LeaderFace with that face id, or null if none matches.
    /// </summary>
    private LeaderFace FindFaceById(int id)
    {
        foreach (FaceEntry fe in faceEntries) {
            if (fe.leaderFace.GetFaceId() == id) return fe.leaderFace;
        }
        return null;
    }
    
    /// <summary>
    /// Null is ignored, which covers a race with no faces, where both lookups in BuildNameLeft
    /// fail. Otherwise it borders only the clicked tile, records it as selectedFace, adopts its id
    /// and updates the large portrait.
    /// </summary>
    private void ClickFace(LeaderFace leaderFace)
    {
        if (leaderFace == null) return;
        foreach (FaceEntry fe in faceEntries) {
            bool isSelected = (fe.leaderFace == leaderFace);
            if (isSelected) selectedFace = fe;
            fe.leaderFace.ShowBorder(isSelected);
        }
        faceId = leaderFace.GetFaceId();
        UpdateActiveFace();
        game.caravan.InvalidateUI();
    }
    /// <summary>
    /// Keeps the large portrait in step with raceType and faceId, always without a border.
    /// </summary>
    private void UpdateActiveFace()
    {
        leaderActiveFace.SelectFace(raceType, faceId);
        leaderActiveFace.ShowBorder(false);
    }
    /// <summary>
    /// The right panel on the name step holds the header, the name block and the leader's bonus
    /// list, all filled by UpdateNameRight.
    /// </summary>
    private void BuildNameRight(VagrusCreationStep step)
    {
        if (rightScroller == null) {
            rightScroller = new Scroller(canvas, rightMask);
            rightScroller.Initialize();
        }
        UpdateNameRight();
    }
    
    /// <summary>
    /// Concatenates two lists from Initial.ListType, each sorted by GetOrder, so all of the first
    /// list comes before the second; entries that are not IsVisible are skipped. Each entry becomes
    /// a checkbox button 100 units below the last, so five entries give a height of 500.
    /// </summary>
    private void BuildLeft(VagrusCreationStep step)
    {
        List<Initial> visibleInitials = Initial.ListType(step.type, true);
        visibleInitials.Sort((a,b) => a.GetOrder().CompareTo(b.GetOrder()));
        List<Initial> hiddenInitials = Initial.ListType(step.type, false);
        hiddenInitials.Sort((a, b) => a.GetOrder().CompareTo(b.GetOrder()));
        List<Initial> initials = new List<Initial>();
        initials.AddRange(visibleInitials);
        initials.AddRange(hiddenInitials);
        GameObject entry = Resources.Load("UI/Buttons/Prefab/TextButtonCheck") as GameObject;
        bool somethingSelected = false;
        entries.Clear();
        foreach (Initial initial in initials) {
            if (!initial.IsVisible()) continue;
            VagrusEntry ve = new VagrusEntry();
            entries.Add(ve);
            ve.initial = initial;
            ve.instance = Instantiate(entry);
            ve.instance.transform.SetParent(leftContent.transform);
            ve.instance.transform.localPosition = new Vector3(0, -leftVOffset, 0);
            ve.instance.transform.localScale = new Vector3(1, 1, 1);
            ve.button = ve.instance.GetComponent<ButtonUI>();
            ve.button.SetTitle(initial.GetTitle());
            // Toggle mode with the "Entry" group, paired with the scan in ClickEntry that takes
            // the first selected button.
            ve.button.SetToggleMode(true, "Entry");
            ve.button.SetClickMethod(ClickEntry);
            ve.button.SetCheckBoxMode();
            ve.button.Enable(initial.IsSelectable());
            ve.button.InitializeTooltip("vagruscreation", false);
            // Selectable entries get no tooltip. Disabled ones explain why, checking availability
            // first and then race restrictions, with a generic fallback.
            if (initial.IsSelectable()) ve.button.UpdateTooltip("");
            else {
                if (!initial.IsAvailable()) ve.button.UpdateTooltip(Tooltip.GetDescription("VagrusCreateChoiceDisabledButtonNotYetAvailable"));
                else if (!initial.IsAvailableForRace()) ve.button.UpdateTooltip(Tooltip.GetDescription("VagrusCreateChoiceDisabledButtonNotAvailableDueToRace"));
                else ve.button.UpdateTooltip("Unavailable by unknown reason");
            }
            switch (initial.type) {
                // Select is passed whether the entry matches the stored choice, and its result
                // records whether any entry ended up selected.
                case InitialType.Race: if (ve.button.Select(ve.GetRaceType() == raceType)) somethingSelected = true; break;
                case InitialType.Background: if (ve.button.Select(ve.GetBackgroundType() == backgroundType)) somethingSelected = true; break;
                case InitialType.Goal: if (ve.button.Select(ve.GetCallingType() == callingType)) somethingSelected = true; break;
                case InitialType.Ambition: if (ve.button.Select(ve.GetAmbitionType() == ambitionType)) somethingSelected = true; break; 
            }
            leftVOffset += entryHeight;
        }
        // If the stored choice is not among the enabled entries, the first enabled entry is
        // selected and applied at once; if none is enabled, nothing is selected.
        if (!somethingSelected) {
            foreach (VagrusEntry ve in entries) if (ve.button.IsEnabled()) {
                ve.button.Select(true);
                ClickEntry();
                break;
            }
        }
        if (leftScroller == null) {
            leftScroller = new Scroller(canvas, leftMask);
            leftScroller.Initialize();
            leftScroller.SetHideFrame(leftVerticalDivider);
        }
        leftScroller.UpdateHeight(leftVOffset);
        leftScroller.ScrollToTop();
    }
    /// <summary>
    /// Only prepares the scroller; the text is filled when ShowStep's ClickEntry reaches
    /// UpdateRight.
    /// </summary>
    private void BuildRight(VagrusCreationStep step)
    {
        if (rightScroller == null) {
            rightScroller = new Scroller(canvas, rightMask);
            rightScroller.Initialize();
        }
    }
    
    /// <summary>
    /// Without a selected entry it only hides the title. Returning early also leaves the name block
    /// visible on the name step.
    /// </summary>
    private void UpdateRight()
    {
        if (selectedEntry == null) {
            rightBlockTitle.gameObject.SetActive(false);
            return;
        }
        
        nameBlock.SetActive(false);
        string s = "";
        
        Initial initial = selectedEntry.initial;
        // The header size is expressed relative to 36: if HeaderFontSize were 45, the tag would
        // read 125%.
        s += "<size=" + (100 * VagrusCreationTweak.HeaderFontSize / 36).ToString() + "%><color=#ad9572><uppercase><align=\"center\">" + initial.GetTitle() + "</align></uppercase></color></size>\n\n";
        s += "<size=" + VagrusCreationTweak.InitialDescriptionSize.ToString() + "%><color=" + VagrusCreationTweak.InitialDescriptionColor + ">" + initial.GetDescription() + "</color></size>";
        rightText.text = s;
        // The template key is built from the type name, for example "RaceHeader" or "GoalHeader".
        rightBlockTitle.text = TextTemplate.GetText(TextTemplateType.VagrusCreation, initial.type.ToString() + "Header", true);
        rightBlockTitle.gameObject.SetActive(true);
        InitialMix initialMix = new InitialMix(initial);
        // The bonus block starts below the description's preferred height, and the returned bottom
        // becomes the scroll height.
        float y = AppendBonusList(rightContent, initialMix, rightText.preferredHeight);
        rightScroller.UpdateHeight(y);
        rightScroller.ScrollToTop();
    }
    /// <summary>
    /// Places the bonus block 70 below startYoffset and returns its bottom edge. With a start of
    /// 300 and a preferred text height of 200, the block sits at -370, its height is 276, and 656
    /// is returned. With no rows nothing is built and startYoffset comes back unchanged.
    /// </summary>
    private float AppendBonusList(GameObject holder, InitialMix initialMix, float startYoffset)
    {
        VagrusCreationStep step = vcsteps[curStepIdx];
        
        string s = FormatBonusRows(initialMix);
        if (s.Length == 0) return startYoffset; // empty
        
        float y = startYoffset + 70f;
        
        GameObject bonus = Resources.Load("VagrusCreation/Prefab/VagrusBonusBlock") as GameObject;
        // Only one bonus block exists at a time; a previous one is destroyed before the new one is
        // created.
        if (bonusBlock) Destroy(bonusBlock);
        bonusBlock = Instantiate(bonus);
        bonusBlock.transform.SetParent(holder.transform);
        bonusBlock.transform.localPosition = new Vector3(0, -y, 0);
        bonusBlock.transform.localScale = new Vector3(1, 1, 1);
        
        GameObject topDivider = bonusBlock.transform.Find("Holder/TopDivider").gameObject;
        GameObject topDividerHalf = bonusBlock.transform.Find("Holder/TopDividerHalf").gameObject;
        GameObject bottomDivider = bonusBlock.transform.Find("Holder/BottomDivider").gameObject;
        TextMeshProUGUI title = bonusBlock.transform.Find("Holder/Title").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI text = bonusBlock.transform.Find("Holder/Content").GetComponent<TextMeshProUGUI>();
        
        // The tooltip resolves links in the new text only, so the old sources are dropped and the
        // link targets are registered afterwards.
        tooltip.ClearSourceTextList();
        tooltip.AddSourceText(text);
        AddBonusTooltips(initialMix);

        // The name step uses the half-width divider and a visible title; the choice steps use the
        // full divider and no title.
        bool isName = (step.id == "Name");
        topDivider.SetActive(!isName);
        topDividerHalf.SetActive(isName);
        title.gameObject.SetActive(isName);
        if (isName) title.text = "Character Bonuses";
        text.text = "<size=" + VagrusCreationTweak.BonusDescriptionSize.ToString() + "%><color=" + VagrusCreationTweak.BonusDescriptionColor + ">" + s + "</color></size>";
        float height = text.preferredHeight + 76f;
        // The offset is added to the divider's prefab position, moving it down by the content
        // height plus 76.
        bottomDivider.transform.localPosition += new Vector3(0, -height, 0);
        y += height + 10;
        return y;
    }
    /// <summary>
    /// Registers one tooltip per link id that FormatBonusRows can emit. Each id string here has to
    /// match what the row builders produce, or the link shows nothing.
    /// </summary>
    private void AddBonusTooltips(InitialMix initial)
    {
        // stats
        List<Prop> statList = new List<Prop>();
        statList.Add(Prop.Authority);
        statList.Add(Prop.Insight);
        statList.Add(Prop.Renown);
        statList.Add(Prop.Resourcefulness);
        statList.Add(Prop.Beast);
        statList.Add(Prop.Fighter);
        statList.Add(Prop.Mount);
        statList.Add(Prop.Outrider);
        statList.Add(Prop.Scout);
        statList.Add(Prop.Slave);
        statList.Add(Prop.Worker);
        statList.Add(Prop.Bross);
        statList.Add(Prop.Changer);
        statList.Add(Prop.Lyrg);
        statList.Add(Prop.Morale);
        statList.Add(Prop.Nutrition);
        statList.Add(Prop.Obedience);
        statList.Add(Prop.Supply);
        statList.Add(Prop.Vigor);
        // GetBonusRow builds ids as "vclink_" plus the literal name it is given, so these Prop
        // names must match the strings passed to GetBonusRow, including Changer, Lyrg and Bross
        // for the money rows.
        foreach (Prop prop in statList) tooltip.AddLink("vagruscreation", "vclink_" + prop.ToString(), Property.FindByProp(prop).GetDescription());
        
        // gears
        foreach (Gear gear in initial.gears) {
            tooltip.AddLink("vagruscreation", "vclink_gear_" + gear.GetID(), gear.GetTooltip());
        }
        
        // equipments
        foreach (Equipment equipment in initial.equipments) {
            tooltip.AddLink("vagruscreation", "vclink_equipment_" + equipment.GetID(), equipment.GetTooltip(false, false));
        }
        
        // containers - goods and items
        foreach (Container container in initial.containers) {
            if (container.IsGoods()) tooltip.AddLink("vagruscreation", "vclink_goods_" + container.goods.GetID(), container.goods.GetTooltip(false));
            else if (container.IsItem()) tooltip.AddLink("vagruscreation", "vclink_item_" + container.item.GetID(), container.item.GetTooltip());
        }
        
        // leader perks
        foreach (PerkLevel perklevel in initial.leaderperks) {
            tooltip.AddLink("vagruscreation", "vclink_perk_" + perklevel.perk.GetID(), perklevel.perk.GetTooltip(1));
        }
        
        // faction reputations
        foreach (FactionReputation fr in initial.factions) {
            tooltip.AddLink("vagruscreation", "vclink_faction_" + fr.faction.GetUID(), fr.faction.GetDescription());
        }
    }
    /// <summary>
    /// Collects one rich-text row per non-zero bonus in a fixed group order. Perks, factions,
    /// gears, equipment, goods and items are each sorted by name. The rows are then laid out in two
    /// columns, and an empty string is returned when there are no rows.
    /// </summary>
    private string FormatBonusRows(InitialMix initial)
    {
        string s = "";
        
        List<string> rows = new List<string>();
        
        List<PerkLevel> leaderPerks = new List<PerkLevel>();
        foreach (PerkLevel perklevel in initial.leaderperks) leaderPerks.Add(perklevel);
        leaderPerks.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (PerkLevel perklevel in leaderPerks) {
            string name = perklevel.level.ToString() + " " + perklevel.GetName();
            string row = "<link=vclink_perk_" + perklevel.perk.GetID() + ">" + VagrusCreationTweak.LeaderPerkPrefix + name + VagrusCreationTweak.LeaderPerkPostfix + "</link>";
            rows.Add(row);
        }
        
        // The four stats are added with an empty postfix, while crew counts below use
        // GetBonusRow's default "s".
        if (initial.authority != 0) rows.Add(GetBonusRow(initial.authority, "Authority", ""));
        if (initial.insight != 0) rows.Add(GetBonusRow(initial.insight, "Insight", ""));
        if (initial.renown != 0) rows.Add(GetBonusRow(initial.renown, "Renown", ""));
        if (initial.resourcefulness != 0) rows.Add(GetBonusRow(initial.resourcefulness, "Resourcefulness", ""));
        
        
        List<FactionReputation> sortedFactions = new List<FactionReputation>();
        foreach (FactionReputation fr in initial.factions) sortedFactions.Add(fr);
        sortedFactions.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (FactionReputation fr in sortedFactions) {
            string name = VagrusCreationTweak.ReputationPrefix;
            // The template's %repu% is replaced with the signed reputation and %faction% with the
            // faction name.
            String.Replace(ref name, "%repu%", String.Sign(fr.reputation, true));
            String.Replace(ref name, "%faction%", fr.faction.GetName(false));
            string row = "<link=vclink_faction_" + fr.faction.GetUID() + ">" + name + "</link>";
            rows.Add(row);
        }
        
        if (initial.beasts != 0) rows.Add(GetBonusRow(initial.beasts, "Beast"));
        if (initial.fighters != 0) rows.Add(GetBonusRow(initial.fighters, "Fighter"));
        if (initial.mounts != 0) rows.Add(GetBonusRow(initial.mounts, "Mount"));
        if (initial.outriders != 0) rows.Add(GetBonusRow(initial.outriders, "Outrider"));
        if (initial.scouts != 0) rows.Add(GetBonusRow(initial.scouts, "Scout"));
        if (initial.slaves != 0) rows.Add(GetBonusRow(initial.slaves, "Slave"));
        if (initial.workers != 0) rows.Add(GetBonusRow(initial.workers, "Worker"));
        
        int bronzees, lyrgs, bross;
        // Money is split into three amounts, and each non-zero amount becomes its own row,
        // labelled Lyrg, Bross and Changer in that order.
        game.caravan.MoneyToCurrency(
            out bronzees,
            out lyrgs,
            out bross,
            initial.money
        );
        if (lyrgs != 0) rows.Add(GetBonusRow(lyrgs, "Lyrg", ""));
        if (bross != 0) rows.Add(GetBonusRow(bross, "Bross", ""));
        if (bronzees != 0) rows.Add(GetBonusRow(bronzees, "Changer", ""));
        
        if (initial.morale != 0) rows.Add(GetBonusRow(initial.morale, "Morale", ""));
        if (initial.nutrition != 0) rows.Add(GetBonusRow(initial.nutrition, "Nutrition", ""));
        if (initial.obedience != 0) rows.Add(GetBonusRow(initial.obedience, "Obedience", ""));
        if (initial.supply != 0) rows.Add(GetBonusRow(initial.supply, "Supply", ""));
        if (initial.vigor != 0) rows.Add(GetBonusRow(initial.vigor, "Vigor", ""));
        
        List<Gear> gears = new List<Gear>();
        foreach (Gear gear in initial.gears) gears.Add(gear);
        gears.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (Gear gear in gears) {
            string name = "<link=vclink_gear_" + gear.GetID() + ">" + VagrusCreationTweak.GearPrefix + gear.GetName() + VagrusCreationTweak.GearPostfix + "</link>";
            rows.Add(name);
        }
        
        List<Equipment> equipments = new List<Equipment>();
        foreach (Equipment equipment in initial.equipments) equipments.Add(equipment);
        equipments.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (Equipment equipment in equipments) {
            string name = "<link=vclink_equipment_" + equipment.GetID() + ">" + VagrusCreationTweak.EquipmentPrefix + equipment.GetName() + VagrusCreationTweak.EquipmentPostfix + "</link>";
            rows.Add(name);
        }
        
        List<GoodsQty> goodsQtys = new List<GoodsQty>();
        // GoodsQty.Add and ItemQty.Add merge containers into quantity rows before sorting.
        foreach (Container container in initial.containers) if (container.IsGoods()) GoodsQty.Add(ref goodsQtys, container);
        goodsQtys.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (GoodsQty goodsQty in goodsQtys) {
            string name = "<link=vclink_goods_" + goodsQty.goods.GetID() + ">" + VagrusCreationTweak.GoodsPrefix + goodsQty.qty.ToString() + " " + goodsQty.GetName() + VagrusCreationTweak.GoodsPostfix + "</link>";
            rows.Add(name);
        }
        
        List<ItemQty> itemQtys = new List<ItemQty>();
        foreach (Container container in initial.containers) if (container.IsItem()) ItemQty.Add(ref itemQtys, container);
        itemQtys.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (ItemQty itemQty in itemQtys) {
            string name = "<link=vclink_item_" + itemQty.item.GetID() + ">" + VagrusCreationTweak.ItemPrefix + itemQty.qty.ToString() + " " + itemQty.GetName() + VagrusCreationTweak.ItemPostfix + "</link>";
            rows.Add(name);
        }
        
        if (rows.Count == 0) return s; // empty
        
        // Column height is the row count divided by two, rounded up, and line i pairs rows[i] with
        // rows[i + halfCount]. Five rows give three lines: 0 with 3, 1 with 4, and 2 with an empty
        // right cell.
        int halfCount = rows.Count / 2;
        if (rows.Count % 2 != 0) halfCount++;
        for (int i = 0; i < halfCount; i++) {
            int leftHalfIdx = i;
            int rightHalfIdx = i + halfCount;
            string leftText = (leftHalfIdx < rows.Count ? rows[leftHalfIdx] : "");
            string rightText = (rightHalfIdx < rows.Count ? rows[rightHalfIdx] : "");
            s += "<indent=" + VagrusCreationTweak.ImpactLeftColumnOffset.ToString() + "%>" + leftText + "</indent>";
            s += "<indent=" + VagrusCreationTweak.ImpactRightColumnOffset.ToString() + "%>" + rightText + "</indent>";
            s += "\n";
        }
        return s;
    }
    /// <summary>
    /// The link id uses the bare name, for example vclink_Fighter, while PluralSign builds the
    /// visible text from qty, name and post.
    /// </summary>
    private string GetBonusRow(int qty, string name, string post = "s")
    {
        return "" + "<link=vclink_" + name + ">" + String.PluralSign(qty, name, post) + "</link>";
    }
    /// <summary>
    /// Shows the name block and a header only. The bonus list comes from the leader's current
    /// combined mix and starts at a fixed 430 offset rather than below the text.
    /// </summary>
    private void UpdateNameRight()
    {
        nameBlock.SetActive(true);
        string s = "";
        s += "<size=" + (100 * VagrusCreationTweak.HeaderFontSize / 36).ToString() + "%><color=#ad9572><uppercase><align=\"center\">" + TextTemplate.GetText(TextTemplateType.VagrusCreation, "NameHeader", true) + "</align></uppercase></color></size>\n\n";
        rightText.text = s;
        InitialMix initialMix = InitialMix.GetMixByLeader();
        float y = AppendBonusList(rightContent, initialMix, 430f);
        rightScroller.UpdateHeight(y);
        rightScroller.ScrollToTop();
    }
    
    /// <summary>
    /// Takes the first selected entry and copies its type into the matching field and game.leader.
    /// A race change also refreshes the portrait, since the face set depends on race.
    /// SetupInitialProperties runs only on a real change, so clicking the already chosen entry
    /// keeps the current properties.
    /// </summary>
    private void ClickEntry()
    {
        // If no button is selected, selectedEntry keeps its previous value; ShowStep clears it
        // before each build.
        foreach (VagrusEntry ve in entries) if (ve.button.IsSelected()) {
            selectedEntry = ve;
            break;
        }
        bool updated = false;
        if (selectedEntry != null)
        switch (selectedEntry.initial.type) {
            case InitialType.Race: updated = (raceType != selectedEntry.GetRaceType()); raceType = selectedEntry.GetRaceType(); game.leader.SetRaceType(raceType); UpdateActiveFace(); break;
            case InitialType.Background: updated = (backgroundType != selectedEntry.GetBackgroundType()); backgroundType = selectedEntry.GetBackgroundType(); game.leader.SetBackgroundType(backgroundType); break;
            case InitialType.Goal: updated = (callingType != selectedEntry.GetCallingType()); callingType = selectedEntry.GetCallingType(); game.leader.SetCallingType(callingType); break;
            case InitialType.Ambition: updated = (ambitionType != selectedEntry.GetAmbitionType()); ambitionType = selectedEntry.GetAmbitionType(); game.leader.SetAmbitionType(ambitionType); break;
        }
        UpdateRight();
        if (updated) SetupInitialProperties();
    }
    /// <summary>
    /// The left arrow wraps: with four faces, going left from face 1 gives face 4.
    /// </summary>
    private void ClickVagrusLeft()
    {
        faceId--;
        if (faceId < 1) faceId = LeaderFace.GetFacesCount(raceType);
        UpdateActiveFace();
    }
    /// <summary>
    /// The right arrow wraps: with four faces, going right from face 4 gives face 1.
    /// </summary>
    private void ClickVagrusRight()
    {
        faceId++;
        if (faceId > LeaderFace.GetFacesCount(raceType)) faceId = 1;
        UpdateActiveFace();
    }
    /// <summary>
    /// Does nothing on the first step. Going back only rebuilds the earlier step; nothing already
    /// written to the leader is undone.
    /// </summary>
    private void ClickBack()
    {
        if (curStepIdx == 0) return;
        Console.ClickLog("vagruscreation.Back");
        curStepIdx--;
        ShowStep(curStepIdx);
    }
    /// <summary>
    /// Resets virtualVagrus and every perk column; the game properties are untouched until
    /// CreateVagrus.
    /// </summary>
    private void ClickRevert()
    {
        Console.ClickLog("vagruscreation.Revert");
        virtualVagrus.Reset();
        foreach (PerkColumnUI pcui in perkColumns) pcui.Reset();
    }
    /// <summary>
    /// Commits the selected choice, if any. Steps without entries log their index instead.
    /// </summary>
    private void ClickConfirm()
    {
        if (selectedEntry != null) {
            Console.ClickLog("vagruscreation.Confirm " + selectedEntry.initial.type.ToString());
            switch (selectedEntry.initial.type)
            {
                case InitialType.Race: ConfirmRaceType(); break;
                case InitialType.Background: ConfirmBackgroundType(); break;
                case InitialType.Goal: ConfirmCallingType(); break;
                case InitialType.Ambition: ConfirmAmbitionType(); break;
            }
        } else 
            Console.ClickLog("vagruscreation.Confirm " + curStepIdx.ToString());
        // ConfirmStep runs before the index moves, so it labels the step being left.
        ConfirmStep(curStepIdx);
        // faceId is written only if a tile was clicked; the arrows alone change the field but do
        // not make selectedFace non-null.
        if (selectedFace != null) ConfirmFaceId();
        curStepIdx++;
        // Passing the last step ends creation instead of showing a step.
        if (curStepIdx == vcsteps.Count) {
            CreateVagrus();
        } else {
            ShowStep(curStepIdx);
        }
    }
    /// <summary>
    /// Cost is looked up at the value before the increment, and current resourcefulness is kept
    /// equal to its maximum.
    /// </summary>
    private void ClickResourcefulnessPlus()
    {
        int cost = LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness);
        virtualVagrus.maxresourcefulness++;
        virtualVagrus.resourcefulness = virtualVagrus.maxresourcefulness;
        virtualVagrus.insight -= cost;
        Console.ClickLog("vagruscreation.RFPlus " + virtualVagrus.maxresourcefulness.ToString());
    }
    /// <summary>
    /// Cost is looked up after the decrement, so the refund equals what the matching plus charged:
    /// going from 3 to 2 refunds the cost at 2, which is what going from 2 to 3 charged.
    /// </summary>
    private void ClickResourcefulnessMinus()
    {
        virtualVagrus.maxresourcefulness--;
        virtualVagrus.resourcefulness = virtualVagrus.maxresourcefulness;
        int cost = LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness);
        virtualVagrus.insight += cost;
        Console.ClickLog("vagruscreation.RFMinus " + virtualVagrus.maxresourcefulness.ToString());
    }
    /// <summary>
    /// As with resourcefulness, the cost is charged at the pre-increment value.
    /// </summary>
    private void ClickAuthorityPlus()
    {
        int cost = LeaderTweak.GetAuthorityCost(virtualVagrus.authority);
        virtualVagrus.authority++;
        virtualVagrus.insight -= cost;
        Console.ClickLog("vagruscreation.AuthorityPlus " + virtualVagrus.authority.ToString());
    }
    /// <summary>
    /// Cost is looked up after the decrement, so the refund matches the earlier charge.
    /// </summary>
    private void ClickAuthorityMinus()
    {
        virtualVagrus.authority--;
        int cost = LeaderTweak.GetAuthorityCost(virtualVagrus.authority);
        virtualVagrus.insight += cost;
        Console.ClickLog("vagruscreation.AuthorityMinus " + virtualVagrus.authority.ToString());
    }
    /// <summary>
    /// A name counts as valid when its trimmed length is between 1 and 30.
    /// </summary>
    private bool IsValidName()
    {
        string name = textInputName.GetText().Trim();
        if (name.Length == 0) return false;
        if (name.Length > 30) return false;
        return true;
    }
    /// <summary>
    /// Writes the trimmed name, copies virtualVagrus's four values to the caravan and replaces the
    /// leader's perks with its perk levels, then closes the screen with the callback.
    /// </summary>
    private void CreateVagrus()
    {
        game.leader.SetName(textInputName.GetText().Trim());
        // The perk step's spending is committed as the leader screen commits it.
        game.caravan.SetProperty(Prop.MaxResourcefulness, virtualVagrus.maxresourcefulness, false);
        game.caravan.SetProperty(Prop.Resourcefulness, virtualVagrus.resourcefulness, false);
        game.caravan.SetProperty(Prop.Authority, virtualVagrus.authority, false);
        game.caravan.SetProperty(Prop.Insight, virtualVagrus.insight, false);
        game.leader.perks.RemoveAll();
        foreach (PerkLevel pl in virtualVagrus.perkLevels) game.leader.perks.AddBase(pl.perk, pl.level);
        Kill();
    }
    
    private void ConfirmFaceId()
    {
        game.leader.SetFaceId(faceId);
    }
    /// <summary>
    /// Besides setting the leader's race, this points the name generator and the dropdown at it.
    /// The dropdown index is the race's position plus one to skip "Any Race". When the value
    /// changes, its listener runs SetNameGeneratorRace, which clears isAnyRaceName.
    /// </summary>
    private void ConfirmRaceType()
    {
        game.leader.SetRaceType(raceType);
        vagrusNameGen.SetRace(raceType);
        List<RaceType> raceysWithNames = GeneratedName.GetAllRacesWithNames();
        int ratyName;
        for (ratyName = 0; ratyName < raceysWithNames.Count; ratyName++) {
            if (raceType == raceysWithNames[ratyName]) break;
        }
        dropdownRace.value = ratyName + 1;
    }
    private void ConfirmBackgroundType()
    {
        game.leader.SetBackgroundType(backgroundType);
    }
    private void ConfirmCallingType()
    {
        game.leader.SetCallingType(callingType);
    }
    private void ConfirmAmbitionType()
    {
        game.leader.SetAmbitionType(ambitionType);
    }
    private bool IsBackButtonEnabled()
    {
        if (curStepIdx == 0) return false;
        return true;
    }
    private bool IsPerksChanged()
    {
        foreach (PerkColumnUI pcui in perkColumns) if (pcui.IsAnyPerkChanged()) return true;
        return false;
    }
    private bool IsAnyPerkActiveEmpty()
    {
        foreach (PerkColumnUI pcui in perkColumns) if (pcui.IsAnyPerkActiveEmpty()) return true;
        return false;
    }
    private bool IsRevertButtonEnabled()
    {
        if (IsPerksChanged()) return true;
        if (virtualVagrus.IsChanged()) return true;
        return false;
    }
    /// <summary>
    /// Both arrow checks always return true because the arrows wrap.
    /// </summary>
    private bool IsVagrusLeftButtonEnabled()
    {
        return true;
    }
    private bool IsVagrusRightButtonEnabled()
    {
        return true;
    }
    /// <summary>
    /// On the perk step, Confirm waits until insight can buy no more resourcefulness or authority
    /// and no perk column reports an empty active slot.
    /// </summary>
    private bool IsRemainInsight()
    {
        if (IsResourcefulnessButtonPlusEnabled()) return true;
        if (IsAuthorityButtonPlusEnabled()) return true;
        if (IsAnyPerkActiveEmpty()) return true;
        return false;
    }
    /// <summary>
    /// Enabled when insight covers the next step's cost and the maximum is below
    /// GeneralSettings.MaximumResourcefulness.
    /// </summary>
    private bool IsResourcefulnessButtonPlusEnabled()
    {
        int cost = LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness);
        if (virtualVagrus.insight < cost) return false;
        if (virtualVagrus.maxresourcefulness == GeneralSettings.MaximumResourcefulness) return false;
        return true;
    }
    /// <summary>
    /// The minus buttons are disabled at the values virtualVagrus started with, so spending can be
    /// undone but never pushed below the base.
    /// </summary>
    private bool IsResourcefulnessButtonMinusEnabled()
    {
        if (virtualVagrus.maxresourcefulness == virtualVagrus.initialMaxResourcefulness) return false;
        return true;
    }
    /// <summary>
    /// Authority is capped by the caravan's MaxAuthority property rather than a global setting.
    /// </summary>
    private bool IsAuthorityButtonPlusEnabled()
    {
        int cost = LeaderTweak.GetAuthorityCost(virtualVagrus.authority);
        if (virtualVagrus.insight < cost) return false;
        if (virtualVagrus.authority == game.caravan.GetProperty(Prop.MaxAuthority)) return false;
        return true;
    }
    private bool IsAuthorityButtonMinusEnabled()
    {
        if (virtualVagrus.authority == virtualVagrus.initialAuthority) return false;
        return true;
    }
    /// <summary>
    /// Each step has its own gate. Name needs a valid name and a face, Perks needs all insight
    /// spent, and the choice steps need a type other than Unknown. A null step, reached when
    /// curStepIdx is out of range, would throw here.
    /// </summary>
    private bool IsConfirmButtonEnabled()
    {
        VagrusCreationStep curStep = GetCurStep();
        if (curStep.id == "Name") {
            if (!IsValidName()) return false;
            if (faceId == 0) return false;
        } else if (curStep.id == "Perks") {
            if (IsRemainInsight()) return false;
        } else if (curStep.type == InitialType.Race) {
            if (raceType == RaceType.Unknown) return false;
        } else if (curStep.type == InitialType.Background) {
            if (backgroundType == BackgroundType.Unknown) return false;
        } else if (curStep.type == InitialType.Goal) {
            if (callingType == CallingType.Unknown) return false;
        } else if (curStep.type == InitialType.Ambition) {
            if (ambitionType == AmbitionType.Unknown) return false;
        }
        return true;
    }
    
    void Update()
    {
        // Sets alpha every frame; the first frame after Awake is when the screen becomes visible.
        instance.GetComponent<CanvasGroup>().alpha = 1;
        Refresh();
    }
    /// <summary>
    /// Top only when its sorting order is one below BaseUI.order and neither the console nor the
    /// bug report is open.
    /// </summary>
    public bool IsTop()
    {
        if (canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open) return true;
        return false;
    }
    
    /// <summary>
    /// Runs every frame but does nothing beyond tooltip paging unless the screen is on top. Escape
    /// leaves the screen; otherwise the scrollers and perk columns are updated, and button states
    /// are recomputed only when the caravan reports that a refresh is needed.
    /// </summary>
    private void Refresh()
    {
        Tooltip.ActivatePage("vagruscreation", IsTop());
        if (!IsTop()) return;
        if (Game.IsEscapeSafe(true, true)) {
            Console.KeyLog("vagruscreation.ESC");
            // In test mode without the campfire UI, Escape closes the screen without running the
            // callback; otherwise it opens the main menu and leaves this screen in place.
            if (Game.IsTest() && !game.caravan.IsOpenCampFireUI()) {
                Kill(false);
                return;
            } else {
                game.caravan.OpenMainMenuUI(false, true);
                return;
            }
        }
        VagrusCreationStep curStep = GetCurStep();
        if (leftScroller != null) leftScroller.Update();
        // The right panel does not scroll while the race dropdown list is open.
        if (rightScroller != null && !dropdownRace.IsExpanded) rightScroller.Update();
        if (curStep.id == "Perks") {
            foreach (PerkColumnUI pcui in perkColumns) pcui.Update();
        }
        if (game.caravan.IsNeedRefresh()) {
            if (curStep.id == "Name") buttonConfirm.UpdateInactiveTooltip(Tooltip.GetDescription("VagrusCreateNameRightArrowDisabledButton"));
            else if (curStep.id == "Perks") buttonConfirm.UpdateInactiveTooltip(Tooltip.GetDescription("VagrusCreatePerkRightArrowDisabledButton"));
            buttonBack.Enable(IsBackButtonEnabled());
            buttonRevert.Enable(IsRevertButtonEnabled());
            buttonConfirm.Enable(IsConfirmButtonEnabled());
            buttonResourcefulnessPlus.Enable(IsResourcefulnessButtonPlusEnabled());
            buttonResourcefulnessMinus.Enable(IsResourcefulnessButtonMinusEnabled());
            buttonAuthorityPlus.Enable(IsAuthorityButtonPlusEnabled());
            buttonAuthorityMinus.Enable(IsAuthorityButtonMinusEnabled());
            buttonVagrusLeft.Enable(IsVagrusLeftButtonEnabled());
            buttonVagrusRight.Enable(IsVagrusRightButtonEnabled());
            UpdateCostTooltips();
            UpdateRFBar(curStep);
            
            if (curStep.id == "Perks") {
                // Colour of the authority change: gray when caravan authority exceeds its maximum,
                // green above virtualVagrus.initialAuthority, red below it, and nothing when
                // equal.
                string colorAuthorityChange = (game.caravan.GetProperty(Prop.Authority) > game.caravan.GetProperty(Prop.MaxAuthority)) ? VisualTweak.Gray : (game.caravan.GetProperty(Prop.Authority) > virtualVagrus.initialAuthority) ? VisualTweak.Green : (game.caravan.GetProperty(Prop.Authority) < virtualVagrus.initialAuthority) ? VisualTweak.Red : "";
                // The bracketed figure is caravan authority minus the initial value plus the
                // virtual value. With caravan 5, initial 4 and virtual 6, the line reads 6 (7) in
                // green, followed by the maximum.
                string authorityChange = (colorAuthorityChange.Length > 0) ? "<size=85%>" + "<color=" + colorAuthorityChange + "> (" + (game.caravan.GetProperty(Prop.Authority) - virtualVagrus.initialAuthority + virtualVagrus.authority).ToString() + ")" + "</color>" + "</size>" : "";
                resourcefulnessValue.text = virtualVagrus.maxresourcefulness.ToString() + "/" + GeneralSettings.MaximumResourcefulness.ToString();
                authorityValue.text = virtualVagrus.authority.ToString() + authorityChange + "/" + game.caravan.GetProperty(Prop.MaxAuthority).ToString();
                insightValue.text = virtualVagrus.insight.ToString();
            }
        }
    }
    /// <summary>
    /// Fills the cost placeholders at the current values, so each tooltip always names the price of
    /// the next step.
    /// </summary>
    private void UpdateCostTooltips()
    {
        string res = Tooltip.GetDescription("LeaderResourcefulnessButtonPlus");
        String.Replace(ref res, "%resourcefulnesscost%", LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness));
        buttonResourcefulnessPlus.UpdateTooltip(res);
        string rest = Tooltip.GetDescription("LeaderResourcefulnessDisabledButtonPlus");
        String.Replace(ref rest, "%resourcefulnesscost%", LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness));
        buttonResourcefulnessPlus.UpdateInactiveTooltip(rest);
        
        string auc = Tooltip.GetDescription("LeaderAuthorityButtonPlus");
        String.Replace(ref auc, "%authoritycost%", LeaderTweak.GetAuthorityCost(virtualVagrus.authority));
        buttonAuthorityPlus.UpdateTooltip(auc);
        // When authority is at its maximum, the disabled tooltip explains the cap; otherwise it
        // explains the missing insight.
        string auct = (virtualVagrus.authority == game.caravan.GetProperty(Prop.MaxAuthority)) ? Tooltip.GetDescription("LeaderAuthorityDisabledMaxButtonPlus") : Tooltip.GetDescription("LeaderAuthorityDisabledButtonPlus");
        String.Replace(ref auct, "%authoritycost%", LeaderTweak.GetAuthorityCost(virtualVagrus.authority));
        String.Replace(ref auct, "%maxauthority%", game.caravan.GetProperty(Prop.MaxAuthority).ToString());
        buttonAuthorityPlus.UpdateInactiveTooltip(auct);
    }
    
    /// <summary>
    /// Bar k, counting from 1, is shown when maxresourcefulness is at least k; a maximum of 3 with
    /// five bars shows three of them.
    /// </summary>
    private void UpdateRFBar(VagrusCreationStep curStep)
    {
        int counter = 0;
        foreach (GameObject bar in rfbars) {
            counter++;
            bar.SetActive(virtualVagrus.maxresourcefulness >= counter);
        }
    }
    
    /// <summary>
    /// Teardown order: drop the tooltip and its page, return the sorting order taken in Awake,
    /// destroy the instance and this component, then clear the caravan's reference. The callback
    /// runs last, and only if withCallback is set and one was stored.
    /// </summary>
    public void Kill(bool withCallback = true)
    {
        if (tooltip) {
            tooltip.ClearSourceTextList();
            Destroy(tooltip);
        }
        Tooltip.ActivatePage("vagruscreation", false);
        BaseUI.DecreaseOrder();
        Destroy(instance);
        Destroy(this);
        game.caravan.InvalidateUI();
        game.caravan.vagrusCreationUI = null;
        if (withCallback && callback != null) callback();
    }
}
