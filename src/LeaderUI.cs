/*
 * Runs the leader screen: it instantiates a prefab canvas, wires its buttons and tooltips, and
 * switches between perk, perk summary, faction, status effect and flag selection views. Attribute
 * and perk edits are staged on the caravan's VirtualVagrus copy and are written to game.caravan
 * and game.leader only when Confirm is clicked; Revert, or a change in the caravan's Insight,
 * discards them. Awake builds everything, and each frame Update calls Refresh, which handles
 * Escape, updates the active view and, on frames when the caravan asks for a refresh, recomputes
 * button states, tooltips and displayed values. Most clicks act only while IsTop holds, and Kill
 * tears the screen down, giving back its sort order and tooltip page and clearing
 * game.caravan.leaderUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderUI : MonoBehaviour
{
	
	// fields
	public static Game game = null;
	/// <summary>
	/// Loaded from Resources in LoadResources; Awake instantiates it, so it must be loaded before
	/// that call.
	/// </summary>
	private GameObject prefab = null;
	/// <summary>
	/// The live copy of the prefab; every child lookup in FindComponents searches under it, and
	/// Kill destroys it.
	/// </summary>
	private GameObject instance = null;
	/// <summary>
	/// Its sortingOrder comes from BaseUI when the screen opens, and IsTop compares it with
	/// BaseUI.order to decide whether input is accepted.
	/// </summary>
	public Canvas canvas = null;
	private GameObject holder = null;
	private GameObject back = null;
	/// <summary>
	/// Shows the caravan's current flag; it is set again after each flag choice and whenever
	/// ShowFlagSelect runs.
	/// </summary>
	private Image flag = null;
	private ButtonUI buttonClose = null;
	private ButtonUI buttonRevert = null;
	private ButtonUI buttonBack = null;
	public ButtonUI buttonConfirm = null;
	private ButtonUI buttonPerks = null;
	private ButtonUI buttonPerkSummary = null;
	private ButtonUI buttonFactions = null;
	private ButtonUI buttonStatusEffects = null;
	private Button buttonFlagSelect = null;
	private ButtonUI buttonDeputy = null;
	public ButtonUI buttonCharacter = null;
	private ButtonUI buttonResourcefulnessPlus = null;
	private ButtonUI buttonResourcefulnessMinus = null;
	private ButtonUI buttonAuthorityPlus = null;
	private ButtonUI buttonAuthorityMinus = null;
	/// <summary>
	/// Staged copy of the leader's attributes and perk levels, taken from game.caravan; the plus
	/// and minus clicks and the perk columns edit it, and ClickConfirm writes it back.
	/// </summary>
	public VirtualVagrus virtualVagrus = null;

	// objects
	private List<PerkColumnUI> perkColumns = new List<PerkColumnUI>();
	private TextMeshProUGUI leaderName = null;
	private TextMeshProUGUI raceValue = null;
	private TextMeshProUGUI callingValue = null;
	private TextMeshProUGUI backgroundValue = null;
	private TextMeshProUGUI ambitionValue = null;
	private TextMeshProUGUI renownValue = null;
	private TextMeshProUGUI resourcefulnessValue = null;
	private TextMeshProUGUI authorityValue = null;
	private TextMeshProUGUI insightValue = null;
	private FactionThumbHolderUI factionThumbHolder = null;
	private PerkSummaryHolderUI perkSummaryHolder = null;
	private FactionStatusHolderUI factionStatusHolder = null;
	private FactionDetailsHolderUI factionDetailsHolder = null;
	private GameObject leaderBlock = null;
	private LeaderFace leaderActiveFace = null;
	/// <summary>
	/// Resourcefulness segments RF/m1, RF/m2, ...; each is shown for a point up to the maximum that
	/// is not currently filled.
	/// </summary>
	private List<GameObject> rfbarsMax = new List<GameObject>();
	/// <summary>
	/// Filled segments RF/a1, RF/a2, ...; index-aligned with rfbarsMax, because FindComponents adds
	/// to both lists in pairs.
	/// </summary>
	private List<GameObject> rfbarsAct = new List<GameObject>();
	private Tooltip tooltip = null;
	/// <summary>
	/// Flag toggles keyed by the ID their listener passes on when switched on; ShowFlagSelect looks
	/// entries up by faction ID and by the caravan's current flag ID.
	/// </summary>
	private Dictionary<string, Toggle> flagButtons = new Dictionary<string, Toggle>();
	/// <summary>
	/// Static, so the last chosen tab outlives this instance and is the one shown the next time the
	/// screen opens.
	/// </summary>
	public static LeaderTab activeTab = LeaderTab.Perks;
	/// <summary>
	/// Faction whose details are open inside the factions tab; null shows the thumbnail grid
	/// instead.
	/// </summary>
	private Faction selectedFaction = null;
	/// <summary>
	/// While true, each Is...Tab check except IsFlagTab returns false, so the flag selector
	/// replaces all other content views.
	/// </summary>
	private bool isFlagSelection = false;

	// methods
	public bool IsMouseOver()
	{
		// Hit-tests the pointer against the instantiated prefab, not against the object this
		// component sits on.
		return game.IsMouseOverUI(this.instance);
	}

	private void Awake()
	{
		// If the caravan's perk UI is open, its pending changes are reset before this screen is
		// built.
		if (BaseUIEx.IsOpenPerkUI) game.caravan.perkUI.ResetChanges(true);
		// load resources
		this.LoadResources();
		// instantiate
		this.instance = GameObject.Instantiate(this.prefab);
		// set alpha
		this.instance.GetComponent<CanvasGroup>().alpha = 0.0f;
		// find canvas
		this.canvas = this.instance.GetComponent<Canvas>();
		// set sorting order
		this.canvas.sortingOrder = BaseUI.GetIncrementOrder(1);
		// add tooltip script
		this.tooltip = this.instance.AddComponent<Tooltip>();
		this.tooltip.useScaleFactor = true;
		// The tooltip component has to exist before this call, because FindComponents registers
		// tooltip links on this.tooltip.
		this.FindComponents();

        // start
        this.virtualVagrus = game.caravan.virtualVagrus;
        // virtualVagrus must be assigned before RefreshTabs below, because BuildPerkColumns passes
        // it to each PerkColumnUI it creates.
        this.virtualVagrus.Initialize(MenuType.Leader);
        this.virtualVagrus.Reset();

        // fill leader datas
        this.leaderName.text = game.leader.GetName();
		this.raceValue.text = game.leader.GetRaceTitle(RaceType.Unknown);
		this.callingValue.text = game.leader.GetCallingTitle(CallingType.Unknown);
		this.backgroundValue.text = game.leader.GetBackgroundTitle(BackgroundType.Unknown);
		this.ambitionValue.text = game.leader.GetAmbitionTitle(AmbitionType.Unknown);

		// Builds the content view for the remembered activeTab; isFlagSelection starts false, so
		// the flag selector stays hidden.
		this.RefreshTabs();
    }

	/// <summary>
	/// Resets the staged copy, then calls ActualizeLevel on each column instead of the Reset that
	/// ResetPerks uses; ClickConfirm calls it after writing the staged values back.
	/// </summary>
	private void ActualizePerks()
	{
		this.virtualVagrus.Reset();
		foreach (PerkColumnUI perkColumn in this.perkColumns)
			perkColumn.ActualizeLevel();
	}

	/// <summary>
	/// Discards pending edits; it is called by Revert and by Update when the caravan's Insight no
	/// longer matches the staged initial value.
	/// </summary>
	public void ResetPerks()
	{
		this.virtualVagrus.Reset();
		foreach (PerkColumnUI perkColumn in this.perkColumns)
			perkColumn.Reset();
	}

	/// <summary>
	/// Plays the click sound once, before the first frame of the new screen.
	/// </summary>
	private void Start()
	{
		game.sound.ClickSfx();
	}
	
	public void Initialize()
	{
	}

	/// <summary>
	/// Shows or hides the instantiated canvas only; this component exists before the instance is
	/// created, so it is not on that object and its Update keeps running.
	/// </summary>
	public void SetVisible(bool show)
	{
		this.instance.SetActive(show);
	}
	
	private void LoadResources()
	{
		// Returns null if the path is missing, and the Instantiate call in Awake then throws.
		this.prefab = Resources.Load("Leader/Prefab/LeaderUI") as GameObject;
	}

	private void FindComponents()
	{
		// find
		this.holder = this.instance.transform.Find("Holder").gameObject;
		// All lookups here use fixed child paths, so a renamed child in the prefab makes Find
		// return null and the access that follows throw.
		this.back = this.holder.transform.Find("Back").gameObject;
		this.flag = this.holder.transform.Find("Flag").GetComponent<Image>();
		// find
		this.leaderBlock = this.back.transform.Find("Leader").gameObject;
		// find
		GameObject leaderFace = this.leaderBlock.transform.Find("Face").gameObject;
		this.leaderActiveFace = new LeaderFace(leaderFace, RaceType.Unknown, 0);
		// init
		this.leaderActiveFace.UpdateFace(false);

		// create rfs		
		this.rfbarsAct.Clear();
		this.rfbarsMax.Clear();
		// Scans RF/a1 with RF/m1, then RF/a2 with RF/m2, and so on, stopping when either child of
		// a pair is missing, so both lists keep the same length; with a1 to a5 but only m1 to m4
		// present, each list gets 4 entries.
		for (int i = 1; ; i++)
		{
			if (this.leaderBlock.transform.Find("RF/a" + i) == null || this.leaderBlock.transform.Find("RF/m" + i) == null)
				break;
			this.rfbarsAct.Add(this.leaderBlock.transform.Find("RF/a" + i).gameObject);
			this.rfbarsMax.Add(this.leaderBlock.transform.Find("RF/m" + i).gameObject);
		}
		
		this.leaderName = this.leaderBlock.transform.Find("LeaderName").GetComponent<TextMeshProUGUI>();
		this.raceValue = this.leaderBlock.transform.Find("Race/Value").GetComponent<TextMeshProUGUI>();
		this.callingValue = this.leaderBlock.transform.Find("Calling/Value").GetComponent<TextMeshProUGUI>();
		this.backgroundValue = this.leaderBlock.transform.Find("Background/Value").GetComponent<TextMeshProUGUI>();
		this.ambitionValue = this.leaderBlock.transform.Find("Ambition/Value").GetComponent<TextMeshProUGUI>();
		this.renownValue = this.leaderBlock.transform.Find("Renown/Eagle/Value").GetComponent<TextMeshProUGUI>();

		// tooltip
		string renownDescription = Property.FindByProp(Prop.Renown).GetDescription();
		// The TooltipRect child is the hover area for the renown description, registered on the
		// leader tooltip page.
		this.tooltip.AddLink("leader", "p_renown", renownDescription, this.instance, this.leaderBlock.transform.Find("Renown/Eagle/TooltipRect").gameObject);

		// find
		this.buttonDeputy = this.leaderBlock.transform.Find("ButtonDeputy").GetComponent<ButtonUI>();
		// Each button follows the same setup: a click handler, a tooltip on the leader page, then
		// enabled and disabled texts looked up by key.
		this.buttonDeputy.SetClickMethod(this.ClickDeputy);
		this.buttonDeputy.InitializeTooltip("leader", false);
		this.buttonDeputy.UpdateTooltip(Tooltip.GetDescription("LeaderDeputyButton"));
		this.buttonDeputy.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderDeputyDisabledButton"));

		// find
		this.buttonCharacter = this.leaderBlock.transform.Find("ButtonCharacter").GetComponent<ButtonUI>();
		this.buttonCharacter.SetClickMethod(this.ClickCharacter);
		this.buttonCharacter.InitializeTooltip("leader", false);
		this.buttonCharacter.UpdateTooltip(Tooltip.GetDescription("LeaderCharacterButton"));
		this.buttonCharacter.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderCharacterDisabledButton"));
		
		// find
		this.buttonClose = this.back.transform.Find("ButtonClose").GetComponent<ButtonUI>();
		// Close, Revert, Back and Confirm are activated here, and Refresh later hides or shows
		// them per tab through Visible.
		this.buttonClose.gameObject.SetActive(true);
		this.buttonClose.SetClickMethod(this.ClickClose);
		this.buttonClose.InitializeTooltip("leader", false);
		this.buttonClose.UpdateTooltip(Tooltip.GetDescription("LeaderCloseButton"));
		this.buttonClose.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderCloseDisabledButton"));

		// find
		this.buttonRevert = this.back.transform.Find("ButtonRevert").GetComponent<ButtonUI>();
		this.buttonRevert.gameObject.SetActive(true);
		this.buttonRevert.SetClickMethod(this.ClickRevert);
		this.buttonRevert.InitializeTooltip("leader", false);
		this.buttonRevert.UpdateTooltip(Tooltip.GetDescription("LeaderResetButton"));
		this.buttonRevert.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderResetDisabledButton"));

		// find
		this.buttonBack = this.back.transform.Find("ButtonBack").GetComponent<ButtonUI>();
		this.buttonBack.gameObject.SetActive(true);
		this.buttonBack.SetClickMethod(this.ClickBack);
		this.buttonBack.InitializeTooltip("leader", false);
		this.buttonBack.UpdateTooltip(Tooltip.GetDescription("LeaderBackButton"));
		this.buttonBack.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderBackDisabledButton"));

		// find
		this.buttonConfirm = this.back.transform.Find("ButtonConfirm").GetComponent<ButtonUI>();
		this.buttonConfirm.gameObject.SetActive(true);
		this.buttonConfirm.SetClickMethod(this.ClickConfirm);
		this.buttonConfirm.InitializeTooltip("leader", false);
		this.buttonConfirm.UpdateTooltip(Tooltip.GetDescription("LeaderConfirmButton"));
		this.buttonConfirm.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderConfirmDisabledButton"));

		// find
		this.buttonPerks = this.back.transform.Find("ButtonPerks").GetComponent<ButtonUI>();
		this.buttonPerks.gameObject.SetActive(true);
		this.buttonPerks.SetClickMethod(this.ClickPerks);
		this.buttonPerks.InitializeTooltip("leader", false);
		this.buttonPerks.UpdateTooltip(Tooltip.GetDescription("LeaderPerkButton"));
		this.buttonPerks.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderPerkDisabledButton"));
		// The four tab buttons share the toggle group page, and each starts selected only if it
		// matches the remembered tab.
		this.buttonPerks.SetToggleMode(true, "page");
		this.buttonPerks.Select(this.IsPerkTab());

		// find
		this.buttonPerkSummary = this.back.transform.Find("ButtonPerkSummary").GetComponent<ButtonUI>();
		this.buttonPerkSummary.gameObject.SetActive(true);
		this.buttonPerkSummary.SetClickMethod(this.ClickPerkSummary);
		this.buttonPerkSummary.InitializeTooltip("leader", false);
		this.buttonPerkSummary.UpdateTooltip(Tooltip.GetDescription("LeaderPerkSummaryButton"));
		this.buttonPerkSummary.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderPerkSummaryDisabledButton"));
		this.buttonPerkSummary.SetToggleMode(true, "page");
		this.buttonPerkSummary.Select(this.IsPerkSummaryTab());

		// find
		this.buttonFactions = this.back.transform.Find("ButtonFactions").GetComponent<ButtonUI>();
		this.buttonFactions.gameObject.SetActive(true);
		this.buttonFactions.SetClickMethod(this.ClickFactions);
		this.buttonFactions.InitializeTooltip("leader", false);
		this.buttonFactions.UpdateTooltip(Tooltip.GetDescription("LeaderFactionsButton"));
		this.buttonFactions.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderFactionsDisabledButton"));
		this.buttonFactions.SetToggleMode(true, "page");
		this.buttonFactions.Select(this.IsFactionsTab());

		// find
		this.buttonStatusEffects = this.back.transform.Find("ButtonStatusEffects").GetComponent<ButtonUI>();
		this.buttonStatusEffects.gameObject.SetActive(true);
		this.buttonStatusEffects.SetClickMethod(this.ClickStatusEffects);
		this.buttonStatusEffects.InitializeTooltip("leader", false);
		this.buttonStatusEffects.UpdateTooltip(Tooltip.GetDescription("LeaderStatusEffectsButton"));
		this.buttonStatusEffects.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderStatusEffectsDisabledButton"));
		this.buttonStatusEffects.SetToggleMode(true, "page");
		this.buttonStatusEffects.Select(this.IsStatusEffectsTab());

		// find
		this.buttonFlagSelect = this.back.transform.parent.Find("FlagButton").GetComponent<Button>();
		// The flag button is a plain Unity Button found beside back rather than under it, so it is
		// wired through onClick instead of SetClickMethod.
		this.buttonFlagSelect.onClick.AddListener(ClickFlag);
		
		// The selector's own close button only clears flag selection, while ClickFlag toggles it.
		this.back.transform.Find("FlagSelect/ButtonClose").GetComponent<Button>().onClick.AddListener(CloseFlag);
		// get prefab
		Toggle toggle = Resources.Load<Toggle>("Leader/Prefab/FlagButton");
		// get toggle group
		ToggleGroup group = this.back.transform.Find("FlagSelect").GetComponentInChildren<ToggleGroup>();

		// first flag, the imperial flag
		{
			// This entry is parented to the group before any other flag, and it is keyed by the
			// same ID its listener passes to SelectFlag, so ShowFlagSelect can switch it on when
			// the caravan's flag ID equals that key.
			Toggle newToggle = GameObject.Instantiate(toggle);
			newToggle.transform.SetParent(group.transform);
			newToggle.transform.localScale = Vector3.one;
			newToggle.group = group;
			// A toggle in a group also fires onValueChanged with false when another one is
			// switched on, so each listener acts only on true.
			newToggle.onValueChanged.AddListener(x =>
			{
				if (x) SelectFlag("");
			});
			newToggle.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>("Factions/Flags/flag-imperialcomitatus1");
			newToggle.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = "Imperial Flag";

			flagButtons.Add("", newToggle);
		}

		// dlc supporter flag
		foreach(DLCVersion dlcVer in Enum.GetValues(typeof(DLCVersion)))
		{
			// Only owned DLC versions get toggles, so flagButtons holds no keys for flags the
			// player cannot pick.
			if (Game.HasDLC(dlcVer))
			{
				// Tries indexes 1 to 4 and skips missing sprites; for example, enum value 2 with
				// only sprites 1 and 3 present yields the keys dlc-2-1 and dlc-2-3.
				for(int i = 1; i < 5; i++) // we only have 4 flags per dlc
				{
					Sprite dlcFlag = Resources.Load<Sprite>("Factions/Flags/flag-dlc-" + (int)dlcVer + "-" + i);
					if (dlcFlag != null)
					{
						Toggle newToggle = GameObject.Instantiate(toggle);
						newToggle.transform.SetParent(group.transform);
						newToggle.transform.localScale = Vector3.one;
						newToggle.group = group;
						// Declared inside the loop so each listener captures its own ID rather
						// than a value shared across iterations.
						string flagID = "dlc-" + (int)dlcVer + "-" + i;
						newToggle.onValueChanged.AddListener(x =>
						{
							if (x) SelectDLCFlag(flagID);
						});
						newToggle.transform.Find("Image").GetComponent<Image>().sprite = dlcFlag;
						newToggle.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = "Exclusive Reward Flag";

						// Dictionary.Add throws on a duplicate key, so each flag ID can be added
						// only once per build.
						this.flagButtons.Add(flagID, newToggle);
					}
				}
			}
		}

		foreach (Faction fac in Faction.GetAvailableFactions())
		{
			// These two faction IDs get no toggle; ShowFlagSelect skips the same two, and both
			// checks must stay in step or its indexer lookup throws KeyNotFoundException.
			if (fac.airtableUID == "rec3V8PqyNH08aZpA" || fac.airtableUID == "recAFyEzsKe4eYkbl") continue; // they don't have a flag
			{
				{
					Toggle newToggle = GameObject.Instantiate(toggle);
					newToggle.transform.SetParent(group.transform);
					newToggle.transform.localScale = Vector3.one;
					newToggle.group = group;
					// Copied into a loop-local so each listener uses its own faction.
					Faction factionClosure = fac;
					newToggle.onValueChanged.AddListener(x =>
					{
						if (x) SelectFlag(factionClosure.airtableUID);
					});
					newToggle.transform.Find("Image").GetComponent<Image>().sprite = factionClosure.GetFlag();
					newToggle.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = factionClosure.GetName(false);

					// Keyed by the faction's airtableUID, which is the value SelectFlag receives
					// and ShowFlagSelect looks up.
					this.flagButtons.Add(factionClosure.airtableUID, newToggle);
				}
			}
					
		}

		// find
		GameObject header = this.back.transform.Find("Header").gameObject;
		// The plus buttons get no fixed tooltip text here; UpdateCostTooltips fills it with the
		// current cost on each refresh.
		this.buttonResourcefulnessPlus = header.transform.Find("ButtonResourcefulnessPlus").GetComponent<ButtonUI>();
		this.buttonResourcefulnessPlus.SetClickMethod(this.ClickResourcefulnessPlus);
		this.buttonResourcefulnessPlus.InitializeTooltip("leader", false);

		this.buttonResourcefulnessMinus = header.transform.Find("ButtonResourcefulnessMinus").GetComponent<ButtonUI>();
		this.buttonResourcefulnessMinus.SetClickMethod(this.ClickResourcefulnessMinus);
		this.buttonResourcefulnessMinus.InitializeTooltip("leader", false);
		this.buttonResourcefulnessMinus.UpdateTooltip(Tooltip.GetDescription("LeaderResourcefulnessButtonMinus"));
		this.buttonResourcefulnessMinus.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderResourcefulnessDisabledButtonMinus"));

		this.buttonAuthorityPlus = header.transform.Find("ButtonAuthorityPlus").GetComponent<ButtonUI>();
		this.buttonAuthorityPlus.SetClickMethod(this.ClickAuthorityPlus);
		this.buttonAuthorityPlus.InitializeTooltip("leader", false);

		this.buttonAuthorityMinus = header.transform.Find("ButtonAuthorityMinus").GetComponent<ButtonUI>();
		this.buttonAuthorityMinus.SetClickMethod(this.ClickAuthorityMinus);
		this.buttonAuthorityMinus.InitializeTooltip("leader", false);
		this.buttonAuthorityMinus.UpdateTooltip(Tooltip.GetDescription("LeaderAuthorityButtonMinus"));
		this.buttonAuthorityMinus.UpdateInactiveTooltip(Tooltip.GetDescription("LeaderAuthorityDisabledButtonMinus"));

		// find
		GameObject resourcefulnessTitle = header.transform.Find("ResourcefulnessTitle").gameObject;
		// tooltip
		string resourcefulnessDescription = Property.FindByProp(Prop.Resourcefulness).GetDescription();
		this.tooltip.AddLink("leader", "p_rf", resourcefulnessDescription, this.instance, resourcefulnessTitle);

		// find
		GameObject authorityTitle = header.transform.Find("AuthorityTitle").gameObject;
		// tooltip
		string authorityDescription = Property.FindByProp(Prop.Authority).GetDescription();
		this.tooltip.AddLink("leader", "p_authority", authorityDescription, this.instance, authorityTitle);

		// find
		GameObject insightTitle = header.transform.Find("InsightTitle").gameObject;
		// tooltip
		string insightDescription = Property.FindByProp(Prop.Insight).GetDescription();
		this.tooltip.AddLink("leader", "p_insight", insightDescription, this.instance, insightTitle);

		// find
		this.resourcefulnessValue = header.transform.Find("ResourcefulnessValue").GetComponent<TextMeshProUGUI>();
		this.authorityValue = header.transform.Find("AuthorityValue").GetComponent<TextMeshProUGUI>();
		this.insightValue = header.transform.Find("InsightValue").GetComponent<TextMeshProUGUI>();

		// tooltip
		this.tooltip.AddLink("leader", "v_rf", "", this.instance, this.resourcefulnessValue.gameObject);
		// The three value links start empty, and Refresh fills them from the caravan's property
		// tooltips.
		this.tooltip.AddLink("leader", "v_authority", "", this.instance, this.authorityValue.gameObject);
		this.tooltip.AddLink("leader", "v_insight", "", this.instance, this.insightValue.gameObject);

		// Clicks on parts of the background with alpha below 0.5 pass through, which needs the
		// sprite's texture to be readable.
		this.back.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;
	}

	public bool IsTop()
	{
        // True only when this canvas has order BaseUI.order minus one and neither the console nor
        // the bug report is open; most click handlers and every Is...Enabled check start with this
        // test.
        if (this.canvas.sortingOrder == BaseUI.order-1 && !Console.open && !BugReport.open) return true;
		return false;
	}

    private void BuildPerkColumns()
    {
		// Builds one column per perk type, in the order Leadership, Profession, Attribute, matched
		// to Column1, Column2 and Column3; if the prefab has fewer columns, the remaining types
		// are skipped.
		this.perkColumns.Clear();
		List<PerkType> perkTypes = new List<PerkType>();
		perkTypes.Add(PerkType.Leadership);
		perkTypes.Add(PerkType.Profession);
		perkTypes.Add(PerkType.Attribute);
		
		int i = 1;
		foreach (PerkType perkType in perkTypes)
		{
			if (this.back.transform.Find("PerkColumns/Column" + i) == null)
				break;
			GameObject perkColumn = this.back.transform.Find("PerkColumns/Column" + i).gameObject;
			PerkColumnUI newPerkColumn = new PerkColumnUI(this.virtualVagrus, perkType, perkColumn, this.tooltip);
			this.perkColumns.Add(newPerkColumn);
			i++;
		}
		// Marks the Perks tab button as selected, since columns are only built while that tab is
		// shown.
		this.buttonPerks.Select(true);

		this.RefreshPerkTooltipText();
    }

	private void BuildFactionThumbHolder()
	{
		GameObject factionThumbHolder = this.back.transform.Find("FactionThumbHolder").gameObject;
		// Passes ClickFactionThumb so that choosing a thumbnail sets selectedFaction and opens its
		// details through RefreshTabs.
		this.factionThumbHolder = new FactionThumbHolderUI("leader", this.instance, factionThumbHolder, this.tooltip, this.ClickFactionThumb);
	}

	private void BuildPerkSummaryHolder()
	{
		GameObject PerkSummaryHolder = this.back.transform.Find("PerkSummaryHolder").gameObject;
		this.perkSummaryHolder = new PerkSummaryHolderUI("leader", this.instance, PerkSummaryHolder, this.tooltip);
	}

	private void BuildFactionDetailsHolder()
	{
		GameObject FactionDetailsHolder = this.back.transform.Find("FactionDetailsHolder").gameObject;
		// Built for the current selectedFaction; ClickBack and ClickFactionThumb let the details
		// view return to the grid or switch to another faction.
		this.factionDetailsHolder = new FactionDetailsHolderUI("leader", this.selectedFaction, this.instance, FactionDetailsHolder, this.tooltip, this.ClickBack, this.ClickFactionThumb);
	}

	private void BuildFactionStatusHolder()
	{
		GameObject factionStatusHolder = this.back.transform.Find("FactionStatusHolder").gameObject;
		this.factionStatusHolder = new FactionStatusHolderUI("leader", this.instance, factionStatusHolder, this.tooltip);
	}

	private void ShowPerkColumns(bool show)
	{
		// Unlike the other views, perk columns are kept while shown: a repeated RefreshTabs on the
		// perk tab leaves the built columns and their state alone, and they are destroyed only
		// when hidden.
		this.back.transform.Find("PerkColumns").gameObject.SetActive(show);
		if (show)
		{
			// reject if already initialized
			if (this.perkColumns.Count != 0)
				return;
			this.BuildPerkColumns();
		}
		else
		{
			foreach (PerkColumnUI perkColumn in this.perkColumns)
				perkColumn.Destroy();
			this.perkColumns.Clear();
		}
	}

	private void ShowFactionThumbHolder(bool show)
	{
		// Destroyed and rebuilt on every call while shown, so each RefreshTabs gives a fresh view;
		// when hidden it is only destroyed.
		this.back.transform.Find("FactionThumbHolder").gameObject.SetActive(show);
		// destroy if ui already
		if (this.factionThumbHolder != null)
		{
			this.factionThumbHolder.Destroy();
			this.factionThumbHolder = null;
		}
		if (show)
			this.BuildFactionThumbHolder();
	}

	private void ShowPerkSummaryHolder(bool show)
	{
		this.back.transform.Find("PerkSummaryHolder").gameObject.SetActive(show);
		// destroy if ui already
		if (this.perkSummaryHolder != null)
		{
			this.perkSummaryHolder.Destroy();
			this.perkSummaryHolder = null;
		}
		if (show)
			this.BuildPerkSummaryHolder();
	}

	private void ShowFactionDetailsHolder(bool show)
	{
		// Rebuilt on each call, so the details always match the current selectedFaction.
		this.back.transform.Find("FactionDetailsHolder").gameObject.SetActive(show);
		// destroy if ui already
		if (this.factionDetailsHolder != null)
		{
			this.factionDetailsHolder.Destroy();
			this.factionDetailsHolder = null;
		}
		if (show)
			this.BuildFactionDetailsHolder();
	}

	private void ShowFactionStatusHolder(bool show)
	{
		this.back.transform.Find("FactionStatusHolder").gameObject.SetActive(show);
		// destroy if ui already
		if (this.factionStatusHolder != null)
		{
			this.factionStatusHolder.Destroy();
			this.factionStatusHolder = null;
		}
		if (show)
			this.BuildFactionStatusHolder();
	}

	private void ShowFlagSelect(bool show)
	{
		// RefreshTabs calls this with either value, so the toggle setup below also runs when the
		// selector is being hidden.
		this.back.transform.Find("FlagSelect").gameObject.SetActive(show);

		// The tab buttons are hidden while the selector is open and shown again when it closes.
		this.buttonPerks.gameObject.SetActive(!show);
		this.buttonPerkSummary.gameObject.SetActive(!show);
		this.buttonFactions.gameObject.SetActive(!show);
		this.buttonStatusEffects.gameObject.SetActive(!show);

		// show dlc supporter flag
		if (Game.HasDLC(DLCVersion.SupporterPack))
		{
			// Checks indexes 1 to 16 and activates only keys that exist, so missing indexes are
			// skipped.
			for(int i = 1; i <= 16; i++)
				if (this.flagButtons.ContainsKey("dlc-" + (int)DLCVersion.SupporterPack + "-" + i))
					this.flagButtons["dlc-" + (int)DLCVersion.SupporterPack + "-" + i].gameObject.SetActive(true);
		}

		// flags
		foreach (Faction fac in Faction.GetAvailableFactions())
		{
			if (fac.airtableUID == "rec3V8PqyNH08aZpA" || fac.airtableUID == "recAFyEzsKe4eYkbl") continue; // they don't have a flag
			// A faction's flag is offered only at tier 4 or above; the indexer relies on every
			// available faction except the two skipped ones having a toggle from FindComponents.
			this.flagButtons[fac.airtableUID].gameObject.SetActive(fac.GetTier() >= 4);
		}


		// Switching the current flag's toggle on fires its listener, which sets the same flag
		// again and updates the image; if the caravan's flag ID has no toggle, none is switched
		// on.
		if (this.flagButtons.ContainsKey(game.caravan.GetFlagID()))
			this.flagButtons[game.caravan.GetFlagID()].isOn = true;

		// Also set directly, because no listener fires when the toggle was already on.
		this.flag.sprite = game.caravan.GetFlag();

	}

	/// <summary>
	/// Does nothing while the perk columns are not built, because the list is then empty.
	/// </summary>
	public void RefreshPerkTooltipText()
	{
		foreach (PerkColumnUI perkColumn in this.perkColumns)
			perkColumn.RefreshPerkTooltipText();
	}

	/// <summary>
	/// Returns the button from the first column of the given type, or null if none matches, which
	/// is always the case off the perk tab because hiding destroys the columns.
	/// </summary>
	public GameObject GetPerkButton(PerkType perkType, Perk perk)
	{
		foreach (PerkColumnUI pc in perkColumns)
			if (pc.perkType == perkType)
				return pc.GetPerkButton(perk);
		return null;
	}

	private void ClickCharacter()
	{
		if (!this.IsTop()) return;

		// During the prologue tutorial the click is ignored until the tutorial enables it, and
		// once allowed it also unlocks closing and the mini caravan.
		if (Game.IsPrologueTutorial() && !Tutorial.status.charEnabled)
			return;

		if (Game.IsPrologueTutorial())
		{
			Tutorial.status.leaderCloseEnabled = true;
			Tutorial.status.miniCaravanEnabled = true;
		}
		Console.ClickLog("leader.OpenCompanion");
		// Kill runs before the caravan UI opens, so this screen gives back its sort order and
		// tooltip page before the next screen is created.
		this.Kill();
		LeaderUI.game.caravan.OpenCaravanUI(LeaderUI.game.caravan.InSettlement(), MenuType.Character, false, false, -1);
	}
	
	private void ClickDeputy()
	{
		if (!this.IsTop()) return;

		if (Game.IsPrologueTutorial() && !Tutorial.status.roleEnabled)
			return;

		if (Game.IsPrologueTutorial())
			Tutorial.status.leaderCloseEnabled = true;
		Console.ClickLog("leader.OpenRole");
		this.Kill();
		LeaderUI.game.caravan.OpenCaravanUI(LeaderUI.game.caravan.InSettlement(), MenuType.Role, false, false, -1);
	}

	private void ClickFactionThumb(Faction faction)
	{
		// The faction is tested through its bool conversion, so a null selection logs null and,
		// through RefreshTabs, brings back the thumbnail grid.
		Console.ClickLog("leader.FactionThumb " + (faction ? faction.GetName(false) : "null"));
		this.selectedFaction = faction;
		this.RefreshTabs();

		if (Game.IsVanillaTutorial()) game.caravan.ShowTutorialLeaderFactionDetails();
	}
	
	private bool IsPerkTab()
	{
		if (this.isFlagSelection)
			return false;

		// activeTab is consulted only while the flag selector is closed, and the three checks
		// below follow the same rule.
		return LeaderUI.activeTab == LeaderTab.Perks;
	}
	
	private bool IsPerkSummaryTab()
	{
		if (this.isFlagSelection)
			return false;

		return LeaderUI.activeTab == LeaderTab.PerkSummary;
	}

	private bool IsFactionsTab()
	{
		if (this.isFlagSelection)
			return false;

		return LeaderUI.activeTab == LeaderTab.Factions;
	}

	private bool IsStatusEffectsTab()
	{
		if (this.isFlagSelection)
			return false;

		return LeaderUI.activeTab == LeaderTab.StatusEffects;
	}


	private bool IsFlagTab()
	{
		return this.isFlagSelection;
	}
	
	private void ClickPerks()
	{
		if (!this.IsTop()) return;

		Console.ClickLog("leader.PerkTab");
		LeaderUI.activeTab = LeaderTab.Perks;
		this.RefreshTabs();
	}
	
	private void ClickPerkSummary()
	{
		if (!this.IsTop()) return;

		Console.ClickLog("leader.PerkSummaryTab");
		LeaderUI.activeTab = LeaderTab.PerkSummary;
		this.RefreshTabs();
	}

	public void ClickFactions()
	{
		if (!this.IsTop()) return;

		Console.ClickLog("leader.FactionsTab");
		LeaderUI.activeTab = LeaderTab.Factions;
		// Entering the tab always starts on the thumbnail grid, even if a faction's details were
		// open.
		this.selectedFaction = null;
		this.RefreshTabs();

		if (Game.IsVanillaTutorial()) game.caravan.ShowTutorialLeaderFactions();
	}

	private void ClickStatusEffects()
	{
		if (!this.IsTop()) return;

		Console.ClickLog("leader.StatusEffectsTab");
		LeaderUI.activeTab = LeaderTab.StatusEffects;
		this.RefreshTabs();
	}

	private void ClickFlag()
	{
		if (!this.IsTop()) return;

		Console.ClickLog("leader.FlagTab");
		// The flag button toggles the selector; while it is open, RefreshTabs hides every other
		// content view.
		this.isFlagSelection = !this.isFlagSelection;
		this.RefreshTabs();
	}

	private void CloseFlag()
	{
		if (!this.IsTop()) return;

		Console.ClickLog("leader.CloseFlagTab");
		this.isFlagSelection = false;
		this.RefreshTabs();
	}

	/// <summary>
	/// Has no IsTop check because it is called from toggle listeners, including when ShowFlagSelect
	/// switches on the current flag.
	/// </summary>
	private void SelectFlag(string factionID)
	{
		game.caravan.SetFlagFaction(factionID);
		this.flag.sprite = game.caravan.GetFlag();
	}
	private void SelectDLCFlag(string id)
	{
		game.caravan.SetFlagDLC(id);
		this.flag.sprite = game.caravan.GetFlag();
	}

	/// <summary>
	/// Public entry that jumps to the factions tab, optionally with one faction's details open;
	/// unlike ClickFactions it has no IsTop check and keeps the given selection.
	/// </summary>
	public void OpenFaction(Faction faction = null)
	{
		LeaderUI.activeTab = LeaderTab.Factions;
		this.selectedFaction = faction;
		this.RefreshTabs();

		if (Game.IsVanillaTutorial())
		{
			game.caravan.ShowTutorialLeaderFactions();
			game.caravan.ShowTutorialLeaderFactionDetails();
		}
	}

	/// <summary>
	/// Flag selection overrides every tab, and the factions tab shows either the thumbnail grid or
	/// the details depending on selectedFaction, so at most one content view ends up active.
	/// </summary>
	private void RefreshTabs()
	{
		this.ShowPerkColumns(this.IsPerkTab());
		this.ShowPerkSummaryHolder(this.IsPerkSummaryTab());
		this.ShowFactionThumbHolder(this.IsFactionsTab() && this.selectedFaction == null);
		this.ShowFactionDetailsHolder(this.IsFactionsTab() && this.selectedFaction != null);
		this.ShowFactionStatusHolder(this.IsStatusEffectsTab());
		this.ShowFlagSelect(this.isFlagSelection);
		game.caravan.InvalidateUI();
	}


// button clicks

	private void ClickRevert()
	{
		if (!this.IsTop()) return;

		// Revert and Confirm act only on the perk tab, which matches their visibility rules.
		if (!this.IsPerkTab())
			return;

		Console.ClickLog("leader.Revert");
		this.ResetPerks();
	}

	private void ClickBack()
	{
		if (!this.IsTop()) return;

		// Back works only inside the factions tab; it clears the selection so RefreshTabs swaps
		// the details for the grid.
		if (!this.IsFactionsTab())
			return;

		Console.ClickLog("leader.Back");
		this.selectedFaction = null;
		this.RefreshTabs();
	}

	private void ClickConfirm()
	{
		if (!this.IsTop()) return;

		if (!this.IsPerkTab())
			return;

		Console.ClickLog("leader.Confirm");
		if (Game.IsPrologueTutorial())
			game.caravan.ShowTutorialLeader2();
		// Writes the staged attributes to the caravan, then replaces the leader's perks as a
		// whole: RemoveAll followed by AddBase for each staged perk level, so a perk missing from
		// the staged list is dropped.
		game.caravan.SetProperty(Prop.MaxResourcefulness, virtualVagrus.maxresourcefulness, false);
		game.caravan.SetProperty(Prop.Resourcefulness, virtualVagrus.resourcefulness, false);
		game.caravan.SetProperty(Prop.Authority, virtualVagrus.authority, false);
		game.caravan.SetProperty(Prop.Insight, virtualVagrus.insight, false);
		LeaderUI.game.leader.perks.RemoveAll();
		foreach (PerkLevel pl in this.virtualVagrus.perkLevels)
			LeaderUI.game.leader.perks.AddBase(pl.perk, pl.level);
		// The staged values are all read above, before this call resets the virtual copy; the
		// leader's perk effects are recalculated last, once the new perk set is in place.
		this.ActualizePerks();
		Perk.RecalculateLeaderPerkEffects();
	}

	private void ClickResourcefulnessPlus()
	{
		if (!this.IsTop()) return;

		// No bounds are checked here, because the button is enabled only when allowed. The cost is
		// taken at the current maximum before raising it: going from 3 to 4 costs
		// GetResourcefulnessCost(3), and Minus from 4 lowers first and refunds
		// GetResourcefulnessCost(3), so the round trip returns Insight to where it was.
		int resourcefulnessCost = LeaderTweak.GetResourcefulnessCost(this.virtualVagrus.maxresourcefulness);
		this.virtualVagrus.maxresourcefulness += 1;
		this.virtualVagrus.resourcefulness += 1;
		this.virtualVagrus.insight -= resourcefulnessCost;
		Console.ClickLog("leader.RFPlus " + this.virtualVagrus.maxresourcefulness.ToString());
	}

	private void ClickResourcefulnessMinus()
	{
		if (!this.IsTop()) return;

		this.virtualVagrus.maxresourcefulness -= 1;
		this.virtualVagrus.resourcefulness -= 1;
		int resourcefulnessCost = LeaderTweak.GetResourcefulnessCost(this.virtualVagrus.maxresourcefulness);
		this.virtualVagrus.insight += resourcefulnessCost;
		Console.ClickLog("leader.RFMinus " + this.virtualVagrus.maxresourcefulness.ToString());
	}

	private void ClickAuthorityPlus()
	{
		if (!this.IsTop()) return;

		// Priced the same way as resourcefulness: raising from A costs GetAuthorityCost(A),
		// charged before the increase.
		int authorityCost = LeaderTweak.GetAuthorityCost(this.virtualVagrus.authority);
		this.virtualVagrus.authority += 1;
		this.virtualVagrus.insight -= authorityCost;
		Console.ClickLog("leader.AuthorityPlus " + this.virtualVagrus.authority.ToString());
	}

	private void ClickAuthorityMinus()
	{
		if (!this.IsTop()) return;

		// Lowers first so the refund is the cost of the level given back, exactly what the
		// matching plus click paid.
		this.virtualVagrus.authority -= 1;
		int authorityCost = LeaderTweak.GetAuthorityCost(this.virtualVagrus.authority);
		this.virtualVagrus.insight += authorityCost;
		Console.ClickLog("leader.AuthorityMinus " + this.virtualVagrus.authority.ToString());
	}

	public void ClickClose()
	{
		if (!this.IsTop()) return;

		// click
		game.sound.ClickSfx();
		// return
		if (Game.IsPrologueTutorial() && !Tutorial.status.leaderCloseEnabled)
			return;

		// Reached only when the prologue tutorial allows closing, while the click sound above
		// plays even when the close is blocked.
		Console.ClickLog("leader.Close");
		this.Kill();
	}

// button enables

	private bool IsPerksChanged()
	{
		// True if any column has a changed perk, and false when no columns are built.
		foreach (PerkColumnUI pc in this.perkColumns)
			if (pc.IsAnyPerkChanged())
				return true;
		return false;
	}

	private bool IsCloseButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial() && !Tutorial.status.leaderCloseEnabled)
				return false;
		}
		return true;
	}

	private bool IsRevertButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			// While the Leader2 prologue step is active the player can't revert; otherwise the
			// button is enabled by a changed perk or a changed staged attribute.
			if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("Leader2"))
				return false;
			if (this.IsPerksChanged())
				return true;
			if (this.virtualVagrus.IsChanged())
				return true;
		}
		return false;
	}

	private bool IsCloseButtonVisible()
	{
		return true;
	}

	private bool IsRevertButtonVisible()
	{
		return this.IsPerkTab();
	}

	private bool IsConfirmButtonVisible()
	{
		return this.IsPerkTab();
	}

	private bool IsBackButtonVisible()
	{
		// Refresh never shows this button; the details view gets ClickBack as its own callback
		// instead.
		return false;
	}
	
	private bool IsBackButtonEnabled()
	{
		if (!this.IsTop()) return false;
		
		return true;
	}

	private bool IsCharacterButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial() && !Tutorial.status.charEnabled)
				return false;
		}
		return true;
	}

	private bool IsDeputyButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial() && !Tutorial.status.roleEnabled)
				return false;
		}
		return true;
	}
	
	private bool IsPerksButtonVisible()
	{
		// The tab buttons hide while a faction's details are open, and the next three checks use
		// the same condition.
		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		return true;
	}

	private bool IsPerkSummaryButtonVisible()
	{
		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		return true;
	}

	private bool ISFactionsButtonVisible()
	{
		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		return true;
	}

	private bool IsStatusEffectsButtonVisible()
	{
		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		return true;
	}

	private bool IsPerksButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		return true;
	}

	private bool IsPerkSummaryButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		// During the prologue tutorial only the Perks tab button stays enabled.
		if (Game.IsPrologueTutorial())
			return false;

		return true;
	}

	private bool IsFactionsButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		if (Game.IsPrologueTutorial())
			return false;

		return true;
	}

	private bool IsStatusEffectsButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsFactionsTab() && this.selectedFaction != null)
			return false;

		if (Game.IsPrologueTutorial())
			return false;

		return true;
	}

	private bool IsResourcefulnessButtonPlusEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial())
				if (game.caravan.IsTutorialActive("Leader1") || game.caravan.IsTutorialActive("Leader2"))
					return false;

			// no enough capacity
			int resourcefulnessCost = LeaderTweak.GetResourcefulnessCost(this.virtualVagrus.maxresourcefulness);
			// Enabled only if staged Insight covers the cost of the next point and the maximum is
			// below GeneralSettings.MaximumResourcefulness; for example, Insight 2 against a cost
			// of 3 disables it.
			if (this.virtualVagrus.insight < resourcefulnessCost)
				return false;
			if (this.virtualVagrus.maxresourcefulness == GeneralSettings.MaximumResourcefulness)
				return false;
			return true;
		}
		return false;
	}

	private bool IsResourcefulnessButtonMinusEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("Leader1"))
				return false;
			// The minus can't go below the staged copy's initialMaxResourcefulness, so it only
			// undoes points added on top of it.
			if (this.virtualVagrus.maxresourcefulness == this.virtualVagrus.initialMaxResourcefulness)
				return false;
			return true;
		}
		return false;
	}

	private bool IsAuthorityButtonPlusEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial())
				if (game.caravan.IsTutorialActive("Leader1") || game.caravan.IsTutorialActive("Leader2"))
					return false;

			// no enough capacity
			int authorityCost = LeaderTweak.GetAuthorityCost(this.virtualVagrus.authority);
			if (this.virtualVagrus.insight < authorityCost)
				return false;
			// Capped by the caravan's MaxAuthority property rather than by a fixed setting.
			if (this.virtualVagrus.authority == game.caravan.GetProperty(Prop.MaxAuthority, true))
				return false;
			return true;
		}
		return false;
	}

	private bool IsAuthorityButtonMinusEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("Leader1"))
				return false;
			if (this.virtualVagrus.authority == this.virtualVagrus.initialAuthority)
				return false;
			return true;
		}
		return false;
	}

	private bool IsConfirmButtonEnabled()
	{
		if (!this.IsTop()) return false;

		if (this.IsPerkTab())
		{
			// Confirm is enabled exactly when Revert is, that is, when a staged perk or attribute
			// differs.
			return this.IsRevertButtonEnabled();
		}
		return false;
	}

// main loop

	private void Update()
	{
		// Awake starts the canvas fully transparent, and Update makes it visible once everything
		// has been built.
		instance.GetComponent<CanvasGroup>().alpha = 1f;
		// If the caravan's Insight changes while the screen is open, the staged edits no longer
		// match it and are discarded.
		if (game.caravan.GetProperty(Prop.Insight, true) != virtualVagrus.initialInsight)
			this.ResetPerks();
		this.Refresh();
	}

	private void UpdateButtonEnable()
	{
		// Skipped unless the caravan reports a pending refresh, so button states change only on
		// those frames.
		if (!game.caravan.IsNeedRefresh())
			return;

		this.buttonClose.Enable(this.IsCloseButtonEnabled());
		this.buttonRevert.Enable(this.IsRevertButtonEnabled());
		this.buttonConfirm.Enable(this.IsConfirmButtonEnabled());
		this.buttonBack.Enable(this.IsBackButtonEnabled());
		this.buttonResourcefulnessPlus.Enable(this.IsResourcefulnessButtonPlusEnabled());
		this.buttonResourcefulnessMinus.Enable(this.IsResourcefulnessButtonMinusEnabled());
		this.buttonAuthorityPlus.Enable(this.IsAuthorityButtonPlusEnabled());
		this.buttonAuthorityMinus.Enable(this.IsAuthorityButtonMinusEnabled());
		this.buttonCharacter.Enable(this.IsCharacterButtonEnabled());
		this.buttonDeputy.Enable(this.IsDeputyButtonEnabled());
		this.buttonPerks.Enable(this.IsPerksButtonEnabled());
		this.buttonPerkSummary.Enable(this.IsPerkSummaryButtonEnabled());
		this.buttonFactions.Enable(this.IsFactionsButtonEnabled());
		// The flag button is a plain Button, so it is controlled through interactable, and it is
		// locked for the whole prologue tutorial.
		this.buttonFlagSelect.interactable = !Game.IsPrologueTutorial();
		this.buttonStatusEffects.Enable(this.IsStatusEffectsButtonEnabled());
	}

	private void Refresh()
	{
		// page
		Tooltip.ActivatePage("leader", this.IsTop());
		// Runs before the IsTop test, so on refresh frames the buttons are recomputed, and come
		// out disabled, even while another UI is on top.
		this.UpdateButtonEnable();
		// reject
		if (!this.IsTop()) return;

		// check escape
		if (Game.IsEscapeSafe(true, true))
			if (!Game.IsAnyTutorial() || !Tutorial.IsWaitForHoldAnyKey())
			{
				// Escape closes the screen unless a tutorial is waiting for a key press, and
				// Refresh returns at once because Kill has torn the screen down.
				Console.KeyLog("leader.ESC");
				this.ClickClose();
				return;
			}

		// Only the active view is updated each frame; the null checks matter in the factions tab,
		// where only one of the two holders exists at a time.
		if (this.IsPerkTab())
		{
			foreach (PerkColumnUI pc in this.perkColumns)
					pc.Update();
		}
		else if (this.IsFactionsTab())
		{
			if (Game.IsVanillaTutorial()) game.caravan.ShowTutorialLeaderFactions();

			if (this.factionThumbHolder != null) 
				this.factionThumbHolder.Update();
			if (this.factionDetailsHolder != null) 
				this.factionDetailsHolder.Update();
		}
		else if (this.IsStatusEffectsTab())
		{

			if (this.factionStatusHolder != null)
				this.factionStatusHolder.Update();
		}
		else if (this.IsPerkSummaryTab())
		{
			if (this.perkSummaryHolder != null)
				this.perkSummaryHolder.Update();
		}

		// check refresh
		if (game.caravan.IsNeedRefresh())
		{
			// Everything in this block runs only on refresh frames, not every frame.
			this.buttonClose.Visible(this.IsCloseButtonVisible());
			this.buttonRevert.Visible(this.IsRevertButtonVisible());
			this.buttonConfirm.Visible(this.IsConfirmButtonVisible());
			this.buttonBack.Visible(this.IsBackButtonVisible());
			this.buttonPerks.Visible(this.IsPerksButtonVisible());
			this.buttonPerkSummary.Visible(this.IsPerkSummaryButtonVisible());
			this.buttonFactions.Visible(this.ISFactionsButtonVisible());
			this.buttonStatusEffects.Visible(this.IsStatusEffectsButtonVisible());
			
			// update cost tooltips
			this.UpdateCostTooltips();
			// update rfbar
			this.UpdateRFBar();

			// fill datas
			string authorityColor = game.caravan.GetProperty(Prop.Authority, true) > virtualVagrus.initialAuthority ? VisualTweak.Green :
				(game.caravan.GetProperty(Prop.Authority, true) < virtualVagrus.initialAuthority ? VisualTweak.Red : "");
			// The bracketed authority value appears only when the caravan's Authority differs from
			// the staged initial value, green when above and red when below, and is computed as
			// caravan Authority minus initial plus staged; for example, caravan 6, initial 5,
			// staged 5 and max 8 shows 5 followed by a green (6), then /8.
			string authorityDiff = authorityColor.Length > 0 ? "<size=85%><color=" + authorityColor + "> (" + (game.caravan.GetProperty(Prop.Authority, true) - 
				virtualVagrus.initialAuthority + virtualVagrus.authority) + ")</color></size>" : "";
			// Shows the staged maximum against the global cap, not the current resourcefulness.
			this.resourcefulnessValue.text = virtualVagrus.maxresourcefulness + "/" + GeneralSettings.MaximumResourcefulness;
			this.authorityValue.text = virtualVagrus.authority + authorityDiff + "/" + game.caravan.GetProperty(Prop.MaxAuthority, true);
			this.insightValue.text = virtualVagrus.insight.ToString();

			// tooltip
			this.tooltip.UpdateLink("v_rf", game.caravan.GetPropertyTooltip(Prop.Resourcefulness, true));
			this.tooltip.UpdateLink("v_authority", game.caravan.GetPropertyTooltip(Prop.Authority, true));
			this.tooltip.UpdateLink("v_insight", game.caravan.GetPropertyTooltip(Prop.Insight, true));
			// renown
			this.renownValue.text = game.caravan.GetProperty(Prop.Renown, true).ToString();
		}
	}
    
	/// <summary>
	/// Fills %resourcefulnesscost% and %authoritycost% with the price of the next point at the
	/// staged values, so the tooltips follow each plus or minus click; outside the perk tab all
	/// four texts are cleared.
	/// </summary>
	private void UpdateCostTooltips()
	{
		if (this.IsPerkTab())
		{
			string resourcefulnessPlus = Tooltip.GetDescription("LeaderResourcefulnessButtonPlus");
			String.Replace(ref resourcefulnessPlus, "%resourcefulnesscost%", LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness));
			this.buttonResourcefulnessPlus.UpdateTooltip(resourcefulnessPlus);
			string resourcefulnessPlusInactive = Tooltip.GetDescription("LeaderResourcefulnessDisabledButtonPlus");
			String.Replace(ref resourcefulnessPlusInactive, "%resourcefulnesscost%", LeaderTweak.GetResourcefulnessCost(virtualVagrus.maxresourcefulness));
			this.buttonResourcefulnessPlus.UpdateInactiveTooltip(resourcefulnessPlusInactive);
			string authorityPlus = Tooltip.GetDescription("LeaderAuthorityButtonPlus");
			String.Replace(ref authorityPlus, "%authoritycost%", LeaderTweak.GetAuthorityCost(virtualVagrus.authority));
			this.buttonAuthorityPlus.UpdateTooltip(authorityPlus);
			// At the authority cap the inactive tooltip uses the cap text instead of the Insight
			// shortfall text, and %maxauthority% is replaced in both cases.
			string authorityPlusInactive = virtualVagrus.authority == game.caravan.GetProperty(Prop.MaxAuthority, true) 
				? Tooltip.GetDescription("LeaderAuthorityDisabledMaxButtonPlus") : Tooltip.GetDescription("LeaderAuthorityDisabledButtonPlus");
			String.Replace(ref authorityPlusInactive, "%authoritycost%", LeaderTweak.GetAuthorityCost(virtualVagrus.authority));
			String.Replace(ref authorityPlusInactive, "%maxauthority%", game.caravan.GetProperty(Prop.MaxAuthority, true) + "");
			this.buttonAuthorityPlus.UpdateInactiveTooltip(authorityPlusInactive);
		}
		else
		{
			this.buttonResourcefulnessPlus.UpdateTooltip("");
            this.buttonResourcefulnessPlus.UpdateInactiveTooltip("");
			this.buttonAuthorityPlus.UpdateTooltip("");
		    this.buttonAuthorityPlus.UpdateInactiveTooltip("");
        }
	}
	
	private void UpdateRFBar()
	{
		// For example, with five segment pairs, resourcefulness 2 and maximum 4: a1 and a2 show,
		// m3 and m4 show, and pair 5 shows nothing.
		int actualRF = virtualVagrus.resourcefulness;
		int maximumRF = virtualVagrus.maxresourcefulness;
		// baseline
		int i = 0;
		foreach (GameObject go in rfbarsMax)
		{
			i++;
			// A max segment shows only where no filled segment does, so the two never overlap.
			go.SetActive(maximumRF >= i && actualRF < i);
		}
		i = 0;
		// actual
		foreach(GameObject go in rfbarsAct)
		{
			i++;
			go.SetActive(actualRF >= i);
		}
	}

	public void Kill()
	{
		// Closing during the Leader1 prologue step also closes the tutorial panel.
		if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("Leader1"))
			game.caravan.CloseTutorialUI();
		// destroy Tooltip
		if (this.tooltip)
			GameObject.Destroy(this.tooltip);
		// deactivate page
		Tooltip.ActivatePage("leader", false);
		// decrease order
		BaseUI.DecreaseOrder(1);
		// kill
		GameObject.Destroy(this.instance);
		// Destroying this component as well as the instance stops Update; Destroy takes effect at
		// the end of the frame, so the lines below still run.
		GameObject.Destroy(this);
		// invalidate
		game.caravan.InvalidateUI();
		// Clears the caravan's reference so it no longer points at the destroyed screen, then
		// shows the leader on the map again.
		game.caravan.leaderUI = null;
		game.map.ShowMapLeader(true);
    }
}
