/*
 * Drives the caravan's crew pane. It shows counts and action buttons for each crew type, tables of
 * crew properties, status, upkeep and consumption, a pooled list of active effects, a fixed list
 * of conditions, and a crew-details view that switches between per-type rows and per-passenger
 * rows. Awake loads prefabs and hides the canvas. Start finds every child and builds the tables,
 * and Update shows the canvas, turns the "crew" tooltip page on or off and calls Refresh. Refresh
 * redraws every section only while the pane is on top and the caravan reports a pending refresh.
 * Tooltip links are registered under the "crew" page by key and later rewritten through the same
 * keys.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Text.RegularExpressions;

/// <summary>
/// Uses inherited members it does not declare: instance, holder, canvas, prefab, tooltip, ontop and
/// game. Start calls FindBaseComponents before FindComponents reads them.
/// </summary>
public class CrewUI : BaseUI 
{
	/// <summary>
	/// Value labels and title labels for the eight crew-details stats. UpdateUpkeep writes the
	/// value labels and attaches tooltips to both the values and the titles.
	/// </summary>
	[Header("Crew Status")]
	[SerializeField] private TextMeshProUGUI labelMorale;
	[SerializeField] private TextMeshProUGUI labelObedience;
	[SerializeField] private TextMeshProUGUI labelNutrition;
	[SerializeField] private TextMeshProUGUI labelVigor;
	[SerializeField] private TextMeshProUGUI labelAccrued;
	[SerializeField] private TextMeshProUGUI labelDailyTotal;
	[SerializeField] private TextMeshProUGUI labelConsumption;
	[SerializeField] private TextMeshProUGUI labelWorkNeeded;
	[SerializeField] private TextMeshProUGUI titleMorale;
	[SerializeField] private TextMeshProUGUI titleObedience;
	[SerializeField] private TextMeshProUGUI titleNutrition;
	[SerializeField] private TextMeshProUGUI titleVigor;
	[SerializeField] private TextMeshProUGUI titleAccrued;
	[SerializeField] private TextMeshProUGUI titleDailyTotal;
	[SerializeField] private TextMeshProUGUI titleConsumption;
	[SerializeField] private TextMeshProUGUI titleWorkNeeded;

	/// <summary>
	/// The two toggles switch between effectTab and conditionTab. UpdateCrewStatus clones
	/// effectRowPrefab into effectContainer. conditionRows needs at least seven entries, each with
	/// Label and Value children, because indices 0 to 6 are bound to fixed properties.
	/// </summary>
	[Header("Enduring Effects & Conditions")]
	[SerializeField] private GameObject effectTab;
	[SerializeField] private GameObject conditionTab;
	[SerializeField] private Toggle buttonEffectTab;
	[SerializeField] private Toggle buttonConditionsTab;
	[SerializeField] private Transform effectContainer;
	[SerializeField] private GameObject effectMask;
	[SerializeField] private Transform effectRowPrefab;
	[SerializeField] private Transform[] conditionRows;

	/// <summary>
	/// The two detail toggles show either crewDetailsParent or passengerParent. Both tables clone
	/// crewDetailsRowPrefab. passengerTotalRow is one fixed row that is reused for the passenger
	/// totals.
	/// </summary>
	[Header("Crew Details")]
	[SerializeField] private Toggle ButtonDetailsCrew;
	[SerializeField] private Toggle ButtonDetailsPassengers;
	[SerializeField] private GameObject crewDetailsParent; // "CrewDetails"
	[SerializeField] private Transform crewDetailsContainer; // CrewDetails/Mask/Content
	[SerializeField] private Transform crewDetailsRowPrefab; // CrewDetails Row
	[SerializeField] private GameObject crewDetailsMask; // CrewDetails/Mask	
	[SerializeField] private Transform passengerTotalRow; // CrewDetails/Passengers
	[SerializeField] private GameObject passengerParent; // "Passengers"
	[SerializeField] private Transform passengerContainer; // Passengers/Mask/Content
	[SerializeField] private GameObject passengerMask; // Passengers/Mask

	/// <summary>
	/// Count labels in the Crew block, found by path in FindComponents and rewritten by
	/// UpdateCrewAmounts.
	/// </summary>
	private TextMeshProUGUI scoutText;
	private TextMeshProUGUI fighterText;
	private TextMeshProUGUI outriderText;
	private TextMeshProUGUI mountsText;
	private TextMeshProUGUI slaveText;
	private TextMeshProUGUI workerText;
	private TextMeshProUGUI beastsText;
	private TextMeshProUGUI daysUnpaid;
	private TextMeshProUGUI dailyTotal;

	/// <summary>
	/// Assigned in FindComponents from children of the Crew block. Any value set in the inspector
	/// is overwritten there.
	/// </summary>
	public ButtonUI btnOutriderMinus;
	public ButtonUI btnOutriderPlus;
	public ButtonUI btnLiberate;
	public ButtonUI btnWhip;
	public ButtonUI btnBeastButcher;
	public ButtonUI btnMountButcher;
	public ButtonUI btnMountMountUp;

	/// <summary>
	/// Each list is filled by FindComponents from consecutively numbered children, so list order
	/// follows the numbering in the hierarchy.
	/// </summary>
	private List<StatRow> crewPropertyRows = new ();
	private List<StatRow> crewStatusRows = new ();
	private List<StatRow> upkeepRows = new ();
	private List<StatRow> consumptionRows = new ();

	private GameObject passengerPrefab;
	/// <summary>
	/// Shared row height for passenger, effect and crew-detail rows. It matches the 63.43 height
	/// set through sizeDelta, so rows placed at -index * passengerHeight stack with no gaps. For
	/// example, index 3 sits at y = -190.29.
	/// </summary>
	private float passengerHeight = 63.43f;
	/// <summary>
	/// Row height for the consumption list. It is used only to size that list's scroll range.
	/// </summary>
	private float consumptionHeight = 68f;
	private GameObject passengerHolder; // where instantiated passenger slot are put
	private GameObject statusMask;       // where status are listed
	private GameObject consumptionMask;       // where status are listed

	public List<PassengerBox> passengerBoxes = new ();
	/// <summary>
	/// Hash of the passenger slots taken at the last BuildPassengers call.
	/// RebuildPassengersIfNecessary compares it with a fresh hash and rebuilds only when they
	/// differ.
	/// </summary>
	private string passengerSlotHash = "";
	private GameObject crewHolder;

	private const float scrollSmoothTime = 0.08f;
	private const float scrollWheelSpd = 150f;
	private Scroller scrollPassengers;
	private Scroller scrollCrewStats;
	private Scroller scrollConsumption;
	private Scroller scrollStatus;
	private Scroller scrollEffects;

	/// <summary>
	/// Eight crew-detail rows, created once by UpdateUpkeep and addressed by casting RowTypes
	/// values to indices.
	/// </summary>
	private List<CrewRow> crewRows = new ();
	/// <summary>
	/// Created on first use over the fixed passengerTotalRow transform and then reused by every
	/// later BuildPassengers call.
	/// </summary>
	private CrewRow passengerTotalRowData;
	private List<CrewRow> passengerRows = new ();
	/// <summary>
	/// Pool of effect rows. It stays null until the first UpdateCrewStatus, which creates eight
	/// rows and adds more when more effects are visible.
	/// </summary>
	private List<Transform> effectRows;

	/// <summary>
	/// The canvas starts fully transparent. Update sets alpha to 1 each frame, so the pane stays
	/// invisible until Start has filled it and the first frame runs.
	/// </summary>
	private void Awake()
	{
		LoadResources();
		instance = gameObject;
		instance.GetComponent<CanvasGroup>().alpha = 0;
		// The tooltip component is added at runtime. Its instance transform is reset to unit scale
		// so tooltips do not inherit a scale from this object.
		tooltip = gameObject.AddComponent<Tooltip>();
		tooltip.InstanceTransform.localScale = Vector3.one;
	}

	/// <summary>
	/// The call order matters. FindComponents creates scrollPassengers, which BuildPassengers uses,
	/// and Refresh relies on every label, row and scroller already being found.
	/// </summary>
	private void Start()
	{
		FindBaseComponents();
		FindComponents();
		BuildPassengers();
		Refresh();
	}

	private void LoadResources() {
		// Both loads use `as GameObject`, so a missing or mistyped resource leaves the field null
		// instead of throwing here.
		prefab = Resources.Load("Caravan/Prefab/CrewUI") as GameObject;
		passengerPrefab = Resources.Load("UI/Prefab/Passenger") as GameObject;
	}

	/// <summary>
	/// Looks up every child by fixed path, wires the buttons and toggles, creates the scrollers,
	/// and registers tooltip links. Transform.Find returns null for a missing path, so a renamed
	/// child makes the following .gameObject or GetComponent call throw.
	/// </summary>
	protected override void FindComponents()
	{
		GameObject back = holder.transform.Find("Back").gameObject;
		crewHolder = back.transform.Find("Crew").gameObject;

		GameObject upkeepHolder = back.transform.Find("Upkeep").gameObject;
		GameObject consumptionHolder = back.transform.Find("Consumption").gameObject;

		// Crew Status items (not part of the crew row system)
		GameObject statusHolder = back.transform.Find("CrewStatus").gameObject;
		GameObject statGroup = statusHolder.transform.Find("Mask/Content").gameObject;
		// Each count label sits at "<Type>/Box/Text" under the Crew block.
		scoutText = crewHolder.transform.Find("Scouts/Box/Text").GetComponent<TextMeshProUGUI>();
		fighterText = crewHolder.transform.Find("Fighters/Box/Text").GetComponent<TextMeshProUGUI>();
		outriderText = crewHolder.transform.Find("Outriders/Box/Text").GetComponent<TextMeshProUGUI>();
		mountsText = crewHolder.transform.Find("Mounts/Box/Text").GetComponent<TextMeshProUGUI>();
		slaveText = crewHolder.transform.Find("Slaves/Box/Text").GetComponent<TextMeshProUGUI>();
		workerText = crewHolder.transform.Find("Workers/Box/Text").GetComponent<TextMeshProUGUI>();
		beastsText = crewHolder.transform.Find("Beasts/Box/Text").GetComponent<TextMeshProUGUI>();

		// Buttons: Outrider +/-; Slave Liberate/Whip; Beast Butcher; Mount Butcher/Up
		btnOutriderMinus = crewHolder.transform.Find("Outriders/ButtonMinus").GetComponent<ButtonUI>();
		btnOutriderMinus.SetClickMethod(ButtonOutriderMinus);
		btnOutriderMinus.InitializeTooltip("crew");
		btnOutriderMinus.UpdateTooltip(Tooltip.GetDescription("OutridersMinusButton"));

		btnOutriderPlus = crewHolder.transform.Find("Outriders/ButtonPlus").GetComponent<ButtonUI>();
		btnOutriderPlus.SetClickMethod(ButtonOutriderPlus);
		btnOutriderPlus.InitializeTooltip("crew");
		btnOutriderPlus.UpdateTooltip(Tooltip.GetDescription("OutridersPlusButton"));
		// The Outrider plus button also gets a disabled-state tooltip. UpdateCrewAmounts later
		// replaces it depending on free cargo slots.
		btnOutriderPlus.UpdateInactiveTooltip(Tooltip.GetDescription("OutridersPlusButtonDisabled"));

		btnLiberate = crewHolder.transform.Find("Slaves/ButtonLiberate").GetComponent<ButtonUI>();
		btnLiberate.SetClickMethod(ButtonLiberate);
		btnLiberate.InitializeTooltip("crew");
		btnLiberate.UpdateTooltip(Tooltip.GetDescription("LiberateButton"));
		
		btnWhip = crewHolder.transform.Find("Slaves/ButtonWhip").GetComponent<ButtonUI>();
		btnWhip.SetClickMethod(ButtonWhip);
		btnWhip.InitializeTooltip("crew");
		btnWhip.UpdateTooltip(Tooltip.GetDescription("DisciplineButton"));

		btnBeastButcher = crewHolder.transform.Find("Beasts/ButtonButcher").GetComponent<ButtonUI>();
		btnBeastButcher.SetClickMethod(ButtonBeastButcher);
		btnBeastButcher.InitializeTooltip("crew");
		btnBeastButcher.UpdateTooltip(Tooltip.GetDescription("BeastButcherButton"));

		btnMountButcher = crewHolder.transform.Find("Mounts/ButtonButcher").GetComponent<ButtonUI>();
		btnMountButcher.SetClickMethod(ButtonMountButcher);
		btnMountButcher.InitializeTooltip("crew");
		btnMountButcher.UpdateTooltip(Tooltip.GetDescription("MountButcherButton"));

		// The mount button runs in toggle mode. Its plain click handler calls ButtonMountMountDown
		// and its selected-state handler calls ButtonMountMountUp. UpdateCrewAmounts sets its
		// tooltip and its selected state on each refresh.
		btnMountMountUp = crewHolder.transform.Find("Mounts/ButtonMountUp").GetComponent<ButtonUI>();
		btnMountMountUp.SetClickMethod(ButtonMountMountDown);
		btnMountMountUp.SetSelectedClickMethod(ButtonMountMountUp);
		btnMountMountUp.SetToggleMode(true);
		btnMountMountUp.InitializeTooltip("crew");

		buttonEffectTab.onValueChanged.AddListener(ButtonShowEffects);
		// A Unity Toggle raises onValueChanged only when the value actually changes. If the toggle
		// is already on, setting isOn does nothing, so ButtonShowEffects(true) is called directly
		// to make sure the effects tab is the one showing.
		buttonEffectTab.isOn = true;

		buttonConditionsTab.onValueChanged.AddListener(ButtonShowConditions);
		
		ButtonShowEffects(true);
		UpdateBeastImages();

		// Scroller for Crew Stats (over Companions, etc.)
		if(scrollCrewStats == null) {
			// The null check keeps an existing scroller if FindComponents runs again. The status,
			// passenger and consumption scrollers further down are created without such a check.
			scrollCrewStats = new Scroller(canvas, crewDetailsMask, -1, scrollWheelSpd, 0.04f, crewDetailsMask.transform.parent.Find("ScrollHolder"));
			scrollCrewStats.Initialize();
		}

		if(scrollEffects == null) {
			scrollEffects = new Scroller(canvas, effectMask, -1, scrollWheelSpd, 0.04f);
			scrollEffects.Initialize();
		}
		

		ButtonDetailsCrew.onValueChanged.AddListener(ButtonShowCrewDetails);
		ButtonDetailsPassengers.onValueChanged.AddListener(ButtonShowPassengersDetails);
		// Called directly for the same reason as the effects tab. If the toggle was off, setting
		// isOn afterwards raises the listener as well, so the handler can run twice.
		ButtonShowCrewDetails(true);
		ButtonDetailsCrew.isOn = true;

		// Build Crew Properties Table
		crewPropertyRows.Clear();
		// Reads "Prop1", "Prop2" and so on until the first missing index. Numbering must be
		// consecutive, and each "PropN" needs a matching "PropValN", otherwise GetComponent is
		// called on null.
		int i = 1;
		while(statusHolder.transform.Find("Prop" + i.ToString())) {
			TextMeshProUGUI passProp = statusHolder.transform.Find("Prop" + i.ToString()).GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI passVal = statusHolder.transform.Find("PropVal" + i.ToString()).GetComponent<TextMeshProUGUI>();
			var passengerRow = new StatRow(passProp, passVal, null, tooltip, instance, "crew", "crewProp" + i.ToString());
			crewPropertyRows.Add(passengerRow);
			i++;
		}

		// Build Crew Status table
		crewStatusRows.Clear();
		int j = 1;
		while(statGroup.transform.Find("Stat" + j.ToString())) {
			TextMeshProUGUI statProp = statGroup.transform.Find("Stat" + j.ToString()).GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI statVal = statGroup.transform.Find("StatVal" + j.ToString()).GetComponent<TextMeshProUGUI>();
			var statRow = new StatRow(statProp, statVal, null, tooltip, instance, "crew", "crewStat" + j.ToString());
			crewStatusRows.Add(statRow);
			j++;
		}

		// Grab components
		daysUnpaid = upkeepHolder.transform.Find("DaysUnpaid").GetComponent<TextMeshProUGUI>();
		dailyTotal = consumptionHolder.transform.Find("DailyTotal").GetComponent<TextMeshProUGUI>();

		// Build Upkeep Table
		upkeepRows.Clear();
		int k = 1;
		// Upkeep rows are children named "1", "2" and so on, each with Prop and Val children. The
		// loop stops at the first missing number.
		while(upkeepHolder.transform.Find(k.ToString())) {
			TextMeshProUGUI upkeepProp = upkeepHolder.transform.Find(k.ToString() + "/Prop").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI upkeepVal = upkeepHolder.transform.Find(k.ToString() + "/Val").GetComponent<TextMeshProUGUI>();
			var upkeepRow = new StatRow(upkeepProp, upkeepVal);
			upkeepRows.Add(upkeepRow);

			// Only the first two upkeep rows get a tooltip: row 1 shows the accrued upkeep and row
			// 2 shows the total daily upkeep. Rows from 3 on have none.
			if(k==1) 
				tooltip.AddLink("crew", "UpkeepAccrued", Tooltip.GetDescription("UpkeepAccrued"), instance, upkeepHolder.transform.Find(k.ToString()).gameObject);
			else if(k==2) 
				tooltip.AddLink("crew", "UpkeepDailyTotal", Property.FindByProp(Prop.TotalUpkeep).GetDescription(), instance, upkeepHolder.transform.Find(k.ToString()).gameObject);

			k++;
		}
		// Attached to the "DaysUnpaidText" caption, not to the daysUnpaid value label.
		tooltip.AddLink("crew", "DaysUnpaid", Property.FindByProp(Prop.UnpaidDays).GetDescription(), instance, upkeepHolder.transform.Find("DaysUnpaidText").gameObject);


		// Build Consumption Table
		GameObject consumptionGroup = consumptionHolder.transform.Find("Box/Mask/Content").gameObject;
		consumptionRows.Clear();
		int l = 1;
		// Uses the same numbered "N/Prop" and "N/Val" layout as upkeep, but inside
		// Box/Mask/Content. Each row gets its own tooltip key, "consumptionStatN".
		while(consumptionGroup.transform.Find(l.ToString())) {
			TextMeshProUGUI supplyProp = consumptionGroup.transform.Find(l.ToString() + "/Prop").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI supplyVal = consumptionGroup.transform.Find(l.ToString() + "/Val").GetComponent<TextMeshProUGUI>();
			var suppRow = new StatRow(supplyProp, supplyVal, null, tooltip, instance, "crew", "consumptionStat" + l.ToString());
			consumptionRows.Add(suppRow);
			l++;
		}
		tooltip.AddLink("crew", "ConsumptionDailyTotal", Property.FindByProp(Prop.TotalConsumption).GetDescription(), instance, consumptionHolder.transform.Find("DailyTotalText").gameObject);


		// Crew passenger table
		passengerHolder = back.transform.Find("Passengers/Mask/Content").gameObject;
		statusMask = back.transform.Find("CrewStatus/Mask").gameObject;

		// The status scroller is created without a scroll holder, unlike the crew-details and
		// passenger scrollers.
		scrollStatus = new Scroller(canvas, statusMask, -1, scrollWheelSpd, 0.04f);
		scrollStatus.Initialize();

		// Setting the scroller over the Passenger list on the main crew tab
		// The scroller is created even though the details passengers are not visible by default. 
		scrollPassengers = new Scroller(canvas, passengerMask, -1, scrollWheelSpd, 0.04f, passengerMask.transform.parent.Find("ScrollHolder"));
		scrollPassengers.Initialize();

		// Setting the scroller over the Consupmtion/Needs list on the main crew tab
		consumptionMask = consumptionHolder.transform.Find("Box/Mask").gameObject;
		
		scrollConsumption = new Scroller(canvas, consumptionMask, -1, scrollWheelSpd, 0.04f);
		scrollConsumption.Initialize();
		scrollConsumption.SetHideFrame(consumptionHolder.transform.Find("Box/Side").gameObject);

		// The scroll range is fixed once from the row count. For example, 6 rows give 6 * 68 = 408
		// pixels. It is not recomputed on refresh.
		scrollConsumption.UpdateHeight(consumptionRows.Count * consumptionHeight);		

		// Tooltips
		tooltip.AddLink("crew", "Passengers", Tooltip.GetDescription("Passengers"), instance, back.transform.Find("Passengers/Box/Title").gameObject);
		tooltip.AddLink("crew", "Upkeep", Tooltip.GetDescription("Upkeep"), instance, upkeepHolder.transform.Find("Box/Title").gameObject);
		tooltip.AddLink("crew", "Consumption", Tooltip.GetDescription("Consumption"), instance, consumptionHolder.transform.Find("Box/Title").gameObject);

		// These seven links start with empty text. UpdateTooltip fills them with property
		// descriptions on every refresh.
		tooltip.AddLink("crew", "Scouts", "", instance, crewHolder.transform.Find("Scouts/Title").gameObject);
		tooltip.AddLink("crew", "Fighters", "", instance, crewHolder.transform.Find("Fighters/Title").gameObject);
		tooltip.AddLink("crew", "Outriders", "", instance, crewHolder.transform.Find("Outriders/Title").gameObject);
		tooltip.AddLink("crew", "Mounts", "", instance, crewHolder.transform.Find("Mounts/Title").gameObject);
		tooltip.AddLink("crew", "Slaves", "", instance, crewHolder.transform.Find("Slaves/Title").gameObject);
		tooltip.AddLink("crew", "Workers", "", instance, crewHolder.transform.Find("Workers/Title").gameObject);
		tooltip.AddLink("crew", "Beasts", "", instance, crewHolder.transform.Find("Beasts/Title").gameObject);

		// Conditions
		tooltip.AddLink("crew", "conditionValue0", BaseUI.game.caravan.GetPropertyTooltip(Prop.Vigilance),			instance, conditionRows[0].Find("Value").gameObject);
		tooltip.AddLink("crew", "conditionValue1", BaseUI.game.caravan.GetPropertyTooltip(Prop.Ambush),			instance, conditionRows[1].Find("Value").gameObject);
		tooltip.AddLink("crew", "conditionValue2", BaseUI.game.caravan.GetPropertyTooltip(Prop.Pacify),			instance, conditionRows[2].Find("Value").gameObject);
		tooltip.AddLink("crew", "conditionValue3", BaseUI.game.caravan.GetPropertyTooltip(Prop.Settle),			instance, conditionRows[3].Find("Value").gameObject);
		tooltip.AddLink("crew", "conditionValue4", BaseUI.game.caravan.GetPropertyTooltip(Prop.Flee),				instance, conditionRows[4].Find("Value").gameObject);
		tooltip.AddLink("crew", "conditionValue5", BaseUI.game.caravan.GetPropertyTooltip(Prop.Chase),				instance, conditionRows[5].Find("Value").gameObject);
		tooltip.AddLink("crew", "conditionValue6", BaseUI.game.caravan.GetPropertyTooltip(Prop.DisciplineModifier), instance, conditionRows[6].Find("Value").gameObject);
	
		tooltip.AddLink("crew", "conditionLabel0", BaseUI.game.caravan.FindProperty(Prop.Vigilance).GetDescription(), instance, conditionRows[0].Find("Label").gameObject);
		tooltip.AddLink("crew", "conditionLabel1", BaseUI.game.caravan.FindProperty(Prop.Ambush).GetDescription(), instance, conditionRows[1].Find("Label").gameObject);
		tooltip.AddLink("crew", "conditionLabel2", BaseUI.game.caravan.FindProperty(Prop.Pacify).GetDescription(), instance, conditionRows[2].Find("Label").gameObject);
		tooltip.AddLink("crew", "conditionLabel3", BaseUI.game.caravan.FindProperty(Prop.Settle).GetDescription(), instance, conditionRows[3].Find("Label").gameObject);
		tooltip.AddLink("crew", "conditionLabel4", BaseUI.game.caravan.FindProperty(Prop.Flee).GetDescription(), instance, conditionRows[4].Find("Label").gameObject);
		tooltip.AddLink("crew", "conditionLabel5", BaseUI.game.caravan.FindProperty(Prop.Chase).GetDescription(), instance, conditionRows[5].Find("Label").gameObject);
		tooltip.AddLink("crew", "conditionLabel6", BaseUI.game.caravan.FindProperty(Prop.DisciplineModifier).GetDescription(), instance, conditionRows[6].Find("Label").gameObject);

	}

	/// <summary>
	/// Ignores the toggle's off event, like the other tab handlers, so only the toggle that turns
	/// on changes which tab is active.
	/// </summary>
	private void ButtonShowConditions(bool isOn)
	{
		if(!isOn) return;
		effectTab.SetActive(false);
		conditionTab.SetActive(true);
	}

	private void ButtonShowEffects(bool isOn)
	{
		// prevents the ToggleOff call of OnValueChanged(). The result of changing the isOn property to true will call it automatically.
		if(!isOn) return;

		effectTab.SetActive(true);
		conditionTab.SetActive(false);
	}

	/// <summary>
	/// Each crew action handler drops the click unless the pane is on top, logs it, and leaves the
	/// actual change to the caravan.
	/// </summary>
	private void ButtonLiberate()
	{
		if(!OnTop()) return;
		Console.ClickLog("crew.Liberate");
		game.caravan.ButtonLiberate();
	}
	private void ButtonWhip()
	{
		if(!OnTop()) return;
		Console.ClickLog("crew.Discipline");
		game.caravan.ButtonWhip();
	}
	private void ButtonBeastButcher()
	{
		if(!OnTop()) return;
		// The flag is set before the caravan action runs, so it is already raised during that
		// call.
		CargoUI.ThrowOutWasUserInitiated = true;
		Console.ClickLog("crew.BeastButcher");
		game.caravan.ButtonBeastButcher();
	}
	private void ButtonMountButcher()
	{
		if(!OnTop()) return;
		Console.ClickLog("crew.MountButcher");
		game.caravan.ButtonMountButcher();
	}
	/// <summary>
	/// The mount toggle's two handlers differ only in the flag passed: true to mount, false to
	/// dismount.
	/// </summary>
	private void ButtonMountMountUp()
	{
		if(!OnTop()) return;
		Console.ClickLog("crew.MountMountUp");
		game.caravan.ButtonMountMountUp(true);
	}
	private void ButtonMountMountDown()
	{
		if(!OnTop()) return;
		Console.ClickLog("crew.MountMountDown");
		game.caravan.ButtonMountMountUp(false);
	}

	/// <summary>
	/// The Outrider buttons do not check OnTop. Each click plays the click sound regardless of
	/// whether the change later goes through.
	/// </summary>
	private void ButtonOutriderMinus() {
		Console.ClickLog("crew.ButtonOutriderMinus");
		game.sound.ClickSfx();
		// Holding either Shift key moves 10 outriders at once, otherwise 1.
		int count = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1;

		// If unmounting would overflow the cargo, a message box asks first. The lambda captures
		// count, so confirming later still unmounts the same amount, and the early return stops
		// the change from happening right away.
		if(game.caravan.IsCargoOverflowIfUnmountOutrider(count)) {
			game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), () => { UnmountOutriders(count); }, null);
			return;
		}

		UnmountOutriders(count);
	}
	private void ButtonOutriderPlus() {
		Console.ClickLog("crew.ButtonOutriderPlus");
		game.sound.ClickSfx();

		int count = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1;

		// Same confirmation flow as ButtonOutriderMinus, checked for mounting.
		if(game.caravan.IsCargoOverflowIfMountOutrider(count)) {
			game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), () => { MountOutriders(count); }, null);
			return;
		}

		MountOutriders(count);

		// Only the direct path reaches these tutorial flags. The path confirmed through the
		// message box returns before them.
		if(Game.IsPrologueTutorial() && game.caravan.stickyUI && game.caravan.IsTutorialActive("CrewPane3")) {
			Tutorial.status.stickyCloseEnabled = true;
			Tutorial.status.cargoEnabled = true;
		}
	}

	/// <summary>
	/// The log line includes the passenger's UID, so each click can be traced to a specific
	/// passenger.
	/// </summary>
	private void ButtonPassenger(Passenger passenger) {
		Console.ClickLog("crew.ButtonPassenger " + passenger.GetUID());
		game.caravan.OpenPassenger(passenger);
	}

	private void MountOutriders(int count) => game.caravan.MountOutriders(count);
	private void UnmountOutriders(int count) => game.caravan.UnmountOutriders(count);

	/// <summary>
	/// Showing crew details recomputes upkeep immediately instead of waiting for the next refresh.
	/// </summary>
	private void ButtonShowCrewDetails(bool isOn)
	{
		// prevents the ToggleOff call of OnValueChanged(). The result of changing the isOn property to true will call it automatically.
		if(!isOn) return;

		// show the Crew Group and adds the Passenger group
		crewDetailsParent.gameObject.SetActive(true);
		passengerParent.SetActive(false);

		UpdateUpkeep();
	}
	private void ButtonShowPassengersDetails(bool isOn)
	{
		// prevents the ToggleOff call of OnValueChanged(). The result of changing the isOn property to true will call it automatically.
		if(!isOn) return;

		crewDetailsParent.gameObject.SetActive(false);
		passengerParent.SetActive(true);

		// Switching to passengers always rebuilds the passenger rows, even when the slot hash has
		// not changed.
		BuildPassengers();
	}

	/// <summary>
	/// The locals instance and holder shadow the inherited members of the same names. Inside this
	/// method they refer to the new passenger box, not to the pane.
	/// </summary>
	private PassengerBox CreatePassengerBox(PassengerSlot slot, int row)
	{
		GameObject instance = Instantiate(passengerPrefab);
		GameObject holder = instance.transform.Find("Holder").gameObject;

		// The delegate captures slot and reads slot.passenger at click time, so it opens whichever
		// passenger the slot holds when clicked.
		holder.transform.Find("Button").GetComponent<Button>().onClick.AddListener(delegate { ButtonPassenger(slot.passenger); });

		instance.transform.SetParent(passengerHolder.transform);
		// Boxes are stacked downward by row index. For example, row 2 is placed at y = -126.86.
		instance.transform.localPosition = new Vector3(0, -row * passengerHeight, 0);
		instance.transform.localScale = Vector3.one;

		return new PassengerBox
		{
			canvas = instance.GetComponent<Canvas>(),
			instance = instance,
			holder = holder,
			title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>(),
			supply = holder.transform.Find("Supply").GetComponent<TextMeshProUGUI>(),
			fighters = holder.transform.Find("Fighter").GetComponent<TextMeshProUGUI>(),
			slot = slot
		};
	}

	/// <summary>
	/// The truthiness check skips entries whose GameObject Unity has already destroyed, then the
	/// list is cleared.
	/// </summary>
	private void DestroyPassengerBoxes()
	{
		foreach(PassengerBox passengerBox in passengerBoxes)
			if(passengerBox.instance) Destroy(passengerBox.instance);
		passengerBoxes.Clear();
	}

	/// <summary>
	/// Destroy old passenger boxes and create a new one for each passenger
	/// </summary>
	private void BuildPassengers()
	{
		// The hash is taken from the same slots used to build the rows, so
		// RebuildPassengersIfNecessary sees no change until the slots change.
		var slots = game.caravan.passengerHolder.GetSlots();
		passengerSlotHash = PassengerSlot.GetHash(ref slots);

		// Old rows are destroyed before new ones are built, so the container holds exactly one row
		// per current slot.
		if(passengerRows == null)
			passengerRows = new List<CrewRow>();
		else {
			foreach(CrewRow row in passengerRows)
				Destroy(row.gameObject);
			passengerRows.Clear();
		}

		int i = 0;
		int totalRetainers = 0;
		int totalFighter = 0;
		int totalDefender = 0;
		int totalPassenger = 0;

		foreach(PassengerSlot slot in slots) {
			// Rows are anchored and pivoted at the top-left, so anchoredPosition y = -i * 63.43
			// stacks them from the top of the container.
			Transform row = Instantiate(crewDetailsRowPrefab);
			row.SetParent(passengerContainer);
			row.localScale = Vector3.one;
			RectTransform rect = row.GetComponent<RectTransform>();
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(0f, 1f);
			rect.pivot = new Vector2(0f, 1f);
			rect.sizeDelta = new Vector2(1751f, 63.43f); // <- CrewDetails Table Row
			rect.anchoredPosition = new Vector2(0f, -i * passengerHeight);
			i++;

			// Payment, strength, defense and passenger count are summed over all slots for the
			// totals row.
			int payment = slot.passenger.GetPayment();
			int cs = slot.passenger.GetCombatStrength();
			int def = slot.passenger.GetDefense();
			int passengers = slot.passenger.GetPassengers();

			totalRetainers += payment;
			totalFighter += cs;
			totalDefender += def;
			totalPassenger += passengers;

			CrewRow crewrow = new CrewRow(row);
			crewrow.UpdateValues(slot.passenger.GetFullName(), game.caravan.FormatMoney(payment), passengers, cs, def, slot.passenger.GetConsumption(), slot.passenger.GetWorkforceFloat(), slot.passenger.GetWorkforceNeedFloat());
			passengerRows.Add(crewrow);
			// RemoveAllListeners removes only listeners added at runtime. The local p gives each
			// row's delegate its own passenger.
			crewrow.button.onClick.RemoveAllListeners();
			Passenger p = slot.passenger;
			crewrow.button.onClick.AddListener(delegate { ButtonPassenger(p); });
		}

		// The scroll range is the number of rows times the row height. For example, 4 passengers
		// give 253.72 pixels.
		scrollPassengers.UpdateHeight(passengerRows.Count * passengerHeight);
		scrollPassengers.Update(); // need to call this, lest the correct height is not applied

		if(passengerTotalRowData == null)
			passengerTotalRowData = new CrewRow(passengerTotalRow);

		// Payment, strength, defense and passenger count come from the sums computed above.
		// Consumption and workforce come from caravan properties, and workforce is stored in
		// hundredths, so 250 is shown as 2.5.
		passengerTotalRowData.UpdateValues("Total", game.caravan.FormatMoney(totalRetainers), totalPassenger, totalFighter, totalDefender, 
			game.caravan.GetProperty(Prop.PassengerConsumption), game.caravan.GetProperty(Prop.PassengerWorkforce)/100f, game.caravan.GetProperty(Prop.PassengerWorkforceNeed)/100f);

	}

	/// <summary>
	/// The three icons use the caravan's beast type, lowercased, as a suffix to "beast-", "mount-"
	/// and "outrider-" under Caravan/Crew/.
	/// </summary>
	private void UpdateBeastImages() {
		Image img = crewHolder.transform.Find("Beasts").GetComponent<Image>();
		string beaststr = game.caravan.GetBeastType().ToString().ToLower();
		img.sprite = Game.LoadSprite("Caravan/Crew/", "beast-" + beaststr);
		
		Image mounts = crewHolder.transform.Find("Mounts").GetComponent<Image>();
		mounts.sprite = Game.LoadSprite("Caravan/Crew/", "mount-" + beaststr);
		
		Image outriders = crewHolder.transform.Find("Outriders").GetComponent<Image>();
		outriders.sprite = Game.LoadSprite("Caravan/Crew/", "outrider-" + beaststr);
	}

	private void UpdateCrewAmounts() 
	{
		scoutText.text = game.caravan.GetProperty(Prop.Scout).ToString();
		fighterText.text = game.caravan.GetProperty(Prop.Fighter).ToString();
		outriderText.text = game.caravan.GetProperty(Prop.Outrider).ToString();
		// Mounted outriders are subtracted from the mount count. For example, 12 mounts with 5
		// outriders shows 7.
		mountsText.text = (game.caravan.GetProperty(Prop.Mount) - game.caravan.GetProperty(Prop.Outrider)).ToString(); // Mounts = Mounts - Outriders
		slaveText.text = game.caravan.GetProperty(Prop.Slave).ToString();
		workerText.text = game.caravan.GetProperty(Prop.Worker).ToString();
		beastsText.text = game.caravan.GetProperty(Prop.Beast).ToString();
		
		// Each button's enabled state comes from the caravan's own check. The plus button's check
		// receives false.
		btnLiberate.Enable(game.caravan.IsButtonLiberateEnabled());
		btnWhip.Enable(game.caravan.IsButtonWhipEnabled());
		btnBeastButcher.Enable(game.caravan.IsButtonBeastButcherEnabled());
		btnMountButcher.Enable(game.caravan.IsButtonMountButcherEnabled());
		btnOutriderMinus.Enable(game.caravan.IsButtonOutriderMinusEnabled());
		btnOutriderPlus.Enable(game.caravan.IsButtonOutriderPlusEnabled(false));

		// When cargo has no free slots, the plus button's disabled tooltip explains that cargo is
		// the cause. Otherwise that tooltip is cleared.
		if(game.caravan.cargo.GetAvailableSlots() == 0)
			btnOutriderPlus.UpdateInactiveTooltip(Tooltip.GetDescription("OutridersPlusButtonDisabledByCargo"));
		else
			btnOutriderPlus.UpdateInactiveTooltip("");


		string tooltip = "";
		if(game.caravan.AddStatus(Property.GetAllMounted(), true)) { // The mount toggle is shown regardless of having mounts, so preview the text in the tooltip
			if(game.caravan.HasStatus(Property.GetAllMounted())) {
				// Momentum is ActMove / MaxMove, with MaxMove raised to at least 1 so a zero
				// maximum cannot divide by zero. For example, 2 / 10 = 0.2, which is below 0.25,
				// so the button is disabled.
				if ((float)game.caravan.GetProperty(Prop.ActMove) / (float)Mathf.Max(1, game.caravan.GetProperty(Prop.MaxMove)) < 0.25f) { // at <25% momentum, prevent dismounting
					btnMountMountUp.Enable(false);
					tooltip = Tooltip.GetDescription("MountDownButtonDisabled");
				}
				else {
					btnMountMountUp.Enable(true);
					btnMountMountUp.Select(true);
					tooltip = Tooltip.GetDescription("MountDownButton");
				}
			}
			else {
				btnMountMountUp.Enable(true);
				btnMountMountUp.Select(false);
				tooltip = Tooltip.GetDescription("MountUpButton");
			}
		}
		else {
			btnMountMountUp.Enable(false);
			tooltip = Tooltip.GetDescription("MountUpButtonDisabled");
		}

		int beastCount = game.caravan.GetProperty(Prop.Beast);

		// Fills the placeholders in the chosen tooltip. For example, CrewCompanionPassenger = 3
		// gives "4", and 0 beasts reads "no Beasts of Burden".
		tooltip = tooltip.Replace("%crewCompanionPlus1%", (game.caravan.GetProperty(Prop.CrewCompanionPassenger)+1).ToString())
						.Replace("%mountQty%", game.caravan.GetProperty(Prop.Mount).ToString())
						.Replace("%beastQtywName%", ((beastCount==0 ? "no" : beastCount.ToString()) + " Beasts of Burden"));
		btnMountMountUp.UpdateTooltip(tooltip);
	}

	/// <summary>
	/// Fills the property rows in PropList.StatusUI order. It stops when the rows run out, and
	/// blanks any rows left over when the list is shorter.
	/// </summary>
	private void UpdateCrewProperties() {

		// updates the Conditions
		int i = 0;
		foreach(Prop pKey in PropList.StatusUI) {
			if(i == crewPropertyRows.Count) break;
			PropInstance p = game.caravan.FindProperty(pKey);
			// Each row receives the title, the current level name, the description, and the
			// property tooltip as its value tooltip.
			crewPropertyRows[i++].Update(p.GetTitle(), game.caravan.GetPropertyLevelName(pKey), null, p.GetDescription(), game.caravan.GetPropertyTooltip(p.property.prop));
		}

		// blank rows if necessary
		while(i < crewPropertyRows.Count) {
			crewPropertyRows[i++].Update("", "", null, "", "");
		}
	}

	/// <summary>
	/// Rebuilds the effects list from the caravan's status list using pooled rows, then rewrites
	/// the seven condition values and their tooltips.
	/// </summary>
	private void UpdateCrewStatus() {
		if (effectRows == null) {
			effectRows = new List<Transform>();
			// The first call creates eight pooled rows, each with empty text and tooltip links
			// keyed "effectLabelN" and "effectDurationN" for its index.
			for (int i = 0; i < 8; i++) {
				var holder = Instantiate(effectRowPrefab);
				holder.transform.SetParent(effectContainer);
				holder.transform.localScale = Vector3.one;
				holder.Find("Label").GetComponent<TextMeshProUGUI>().text = "";
				holder.Find("Value").GetComponent<TextMeshProUGUI>().text = "";

				tooltip.AddLink("crew", "effectLabel" + i.ToString(), "", gameObject, holder.Find("Label").gameObject);
				tooltip.AddLink("crew", "effectDuration" + i.ToString(), "", gameObject, holder.Find("Value").gameObject);

				effectRows.Add(holder);
			}
		}
		// Every pooled row is hidden first, so rows left over from a longer previous list do not
		// stay visible.
		foreach (var row in effectRows)
			row.gameObject.SetActive(false);

		int userow = 0;

		foreach (PropertyStatus status in game.caravan.propertyStatusList) {
			if (status.property.hidden) continue;
			// Skips hidden statuses and statuses that target anything other than Crew, Comitatus
			// or CrewCombat.
			if (status.property.target != PropertyTarget.Crew && status.property.target != PropertyTarget.Comitatus && status.property.target != PropertyTarget.CrewCombat) continue;

			Transform newRow;
			// Reuses a pooled row when one exists. Otherwise it adds a row with tooltip keys for
			// this index, so row N always uses key N.
			if ((userow < effectRows.Count)) {
				newRow = effectRows[userow];
				newRow.gameObject.SetActive(true);
			}
			else {
				newRow = Instantiate(effectRowPrefab);
				newRow.transform.SetParent(effectContainer);
				newRow.transform.localScale = Vector3.one;

				tooltip.AddLink("crew", "effectLabel" + userow.ToString(), "", gameObject, newRow.Find("Label").gameObject);
				tooltip.AddLink("crew", "effectDuration" + userow.ToString(), "", gameObject, newRow.Find("Value").gameObject);

				effectRows.Add(newRow);
			}

			RectTransform rect = newRow.GetComponent<RectTransform>();
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(0f, 1f);
			rect.pivot = new Vector2(0f, 1f);
			rect.sizeDelta = new Vector2(875.2749f, 63.43f); // <- Duration tale size
			// Rows are placed by visible index, so skipped statuses leave no gaps. For example,
			// the third shown effect sits at y = -126.86.
			rect.anchoredPosition = new Vector2(0f, -userow * passengerHeight);

			newRow.Find("Label").GetComponent<TextMeshProUGUI>().text = status.property.GetTitle();
			newRow.Find("Value").GetComponent<TextMeshProUGUI>().text = status.FormatDuration(false);

			// The label and the duration share the same status tooltip.
			tooltip.UpdateLink("effectLabel" + userow.ToString(), status.property.GetStatusTooltip(true, true));
			tooltip.UpdateLink("effectDuration" + userow.ToString(), status.property.GetStatusTooltip(true, true));

			userow++;
		}

		// The scroll range covers only the rows shown in this pass.
		scrollEffects.UpdateHeight(userow * passengerHeight);


		// The indices follow the same property mapping used when the condition tooltips were
		// registered in FindComponents.
		conditionRows[0].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.Vigilance).ToString();
		conditionRows[1].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.Ambush).ToString();
		conditionRows[2].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.Pacify).ToString();
		conditionRows[3].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.Settle).ToString();
		conditionRows[4].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.Flee).ToString();
		conditionRows[5].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.Chase).ToString();
		conditionRows[6].Find("Value").GetComponent<TextMeshProUGUI>().text = game.caravan.GetProperty(Prop.DisciplineModifier).ToString();
	
		// These tooltips are rebuilt with extra flags, replacing the plain tooltips registered in
		// FindComponents.
		tooltip.UpdateLink("conditionValue0", game.caravan.GetPropertyTooltip(Prop.Vigilance,			true, false, true));
		tooltip.UpdateLink("conditionValue1", game.caravan.GetPropertyTooltip(Prop.Ambush,				true, false, true));
		tooltip.UpdateLink("conditionValue2", game.caravan.GetPropertyTooltip(Prop.Pacify,				true, false, true));
		tooltip.UpdateLink("conditionValue3", game.caravan.GetPropertyTooltip(Prop.Settle,				true, false, true));
		tooltip.UpdateLink("conditionValue4", game.caravan.GetPropertyTooltip(Prop.Flee,				true, false, true));
		tooltip.UpdateLink("conditionValue5", game.caravan.GetPropertyTooltip(Prop.Chase,				true, false, true));
		tooltip.UpdateLink("conditionValue6", game.caravan.GetPropertyTooltip(Prop.DisciplineModifier,	true, false, true));
	}

	/// <summary>
	/// Rebuilds the crew-details table, the four crew stat labels, upkeep, consumption and
	/// workforce, and re-adds their tooltip links.
	/// </summary>
	private void UpdateUpkeep() {

		int upkeepAccrued = BaseUI.game.camp.GetUpkeepAccruedTotal();
		int upkeepDaily = game.caravan.GetProperty(Prop.TotalUpkeep);

		// When the caravan flags a daily upkeep warning, both upkeep amounts are drawn in red.
		// Otherwise an empty color is passed.
		string color = game.caravan.IsDailyUpkeepWarning(upkeepDaily) ? VisualTweak.Red : "";

		// Build Crew Stats tables
		if(crewRows == null || crewRows.Count == 0) {
			// Eight rows are created only when the list is empty, one for each RowTypes index used
			// below. They are positioned later by the visibility pass.
			crewRows = new List<CrewRow>();
			for(int i = 0; i < 8; i++) {
				Transform row = Instantiate(crewDetailsRowPrefab);
				row.SetParent(crewDetailsContainer);
				row.localScale = Vector3.one;
				RectTransform rect = row.GetComponent<RectTransform>();
				rect.anchorMin = new Vector2(0f, 1f);
				rect.anchorMax = new Vector2(0f, 1f);
				rect.pivot = new Vector2(0f, 1f);
				rect.sizeDelta = new Vector2(1751f, 63.43f); // <- CrewDetails Table Row

				crewRows.Add(new CrewRow(row));
			}
		}

		// Since comitatus are no longer divided, we need to calculate the sum here
		int cCS = 0;
		int cDEF = 0;
		// Companion strength and defense are summed over every character in the caravan, with both
		// flags set to false.
		foreach(GameCharacter character in game.caravan.characters) {
			cCS += character.GetCombatStrength(false, false);
			cDEF += character.GetDefense(false, false);
		}

		// Each row receives property keys instead of values. Prop.None marks a column this crew
		// type does not have, for example upkeep for slaves.
		crewRows[(int)RowTypes.COMPANIONS].UpdateValues(game, "Companions", Prop.HeroUpkeep, game.caravan.characters.Count,	cCS, cDEF, Prop.HeroConsumption, Prop.None, Prop.HeroWorkforceNeed);
		crewRows[(int)RowTypes.FIGHTERS].UpdateValues(game, "Fighters", Prop.FighterUpkeep, Prop.Fighter,	Prop.FighterCS,	Prop.FighterDef,	Prop.FighterConsumption,	Prop.FighterWorkforce, Prop.FighterWorkforceNeed);
		crewRows[(int)RowTypes.OUTRIDERS].UpdateValues(game, "Outrider", Prop.OutriderUpkeep, Prop.Outrider,	Prop.OutriderCS,	Prop.OutriderDef,	Prop.OutriderConsumption,	Prop.None, Prop.OutriderWorkforceNeed);
		crewRows[(int)RowTypes.SCOUTS].UpdateValues(game, "Scouts", Prop.ScoutUpkeep, Prop.Scout,		Prop.ScoutCS,		Prop.ScoutDef,		Prop.ScoutConsumption,		Prop.ScoutWorkforce, Prop.ScoutWorkforceNeed);
		crewRows[(int)RowTypes.WORKERS].UpdateValues(game, "Workers", Prop.WorkerUpkeep, Prop.Worker,		Prop.WorkerCS,		Prop.WorkerDef,		Prop.WorkerConsumption,		Prop.WorkerWorkforce, Prop.WorkerWorkforceNeed);
		crewRows[(int)RowTypes.SLAVES].UpdateValues(game, "Slaves", Prop.None, Prop.Slave,				Prop.SlaveCS,		Prop.SlaveDef,		Prop.SlaveConsumption,		Prop.SlaveWorkforce, Prop.SlaveWorkforceNeed);
		crewRows[(int)RowTypes.MOUNTS].UpdateValues(game, "Mounts", Prop.None, Prop.Mount,				Prop.MountCS,		Prop.MountDef,		Prop.MountConsumption,		Prop.None, Prop.MountWorkforceNeed);
		crewRows[(int)RowTypes.BEASTS].UpdateValues(game, "Beasts of burden", Prop.None, Prop.Beast,	Prop.BeastCS,		Prop.BeastDef,		Prop.BeastConsumption,		Prop.None, Prop.BeastWorkforceNeed);

		// A row is shown only when its count is above zero.
		crewRows[(int)RowTypes.COMPANIONS].gameObject.SetActive(game.caravan.GetProperty(Prop.Companion) > 0);
		crewRows[(int)RowTypes.FIGHTERS].gameObject.SetActive(game.caravan.GetProperty(Prop.Fighter) > 0);
		crewRows[(int)RowTypes.OUTRIDERS].gameObject.SetActive(game.caravan.GetProperty(Prop.Outrider) > 0);
		crewRows[(int)RowTypes.SCOUTS].gameObject.SetActive(game.caravan.GetProperty(Prop.Scout) > 0);
		crewRows[(int)RowTypes.WORKERS].gameObject.SetActive(game.caravan.GetProperty(Prop.Worker) > 0);
		crewRows[(int)RowTypes.SLAVES].gameObject.SetActive(game.caravan.GetProperty(Prop.Slave) > 0);
		// Mounts are shown only when there are more mounts than outriders, matching the count
		// computed in UpdateCrewAmounts.
		crewRows[(int)RowTypes.MOUNTS].gameObject.SetActive(game.caravan.GetProperty(Prop.Mount) > game.caravan.GetProperty(Prop.Outrider));
		crewRows[(int)RowTypes.BEASTS].gameObject.SetActive(game.caravan.GetProperty(Prop.Beast) > 0);

		// Visible rows are restacked from the top. For example, if only Companions and Slaves
		// show, they sit at 0 and -63.43.
		float height = 0;
		int active = 0;
		for(int i = 0; i < crewRows.Count; i++) {
			if(crewRows[i].gameObject.activeSelf) {
				active++;
				crewRows[i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -height);
				height += passengerHeight;
			}
		}

		// The scroll range counts only the visible rows.
		scrollCrewStats.UpdateHeight(active * passengerHeight); // <- each row is 63.43 pixels

		// FadeCombatStats is called only on the workers, slaves, mounts and beasts rows.
		crewRows[(int)RowTypes.WORKERS].FadeCombatStats();
		crewRows[(int)RowTypes.SLAVES].FadeCombatStats();
		crewRows[(int)RowTypes.MOUNTS].FadeCombatStats();
		crewRows[(int)RowTypes.BEASTS].FadeCombatStats();

		// Costs text
		labelMorale.text = game.caravan.GetPropertyLevelName(Prop.Morale);
		labelObedience.text = game.caravan.GetPropertyLevelName(Prop.Obedience);
		labelNutrition.text = game.caravan.GetPropertyLevelName(Prop.Nutrition);
		labelVigor.text = game.caravan.GetPropertyLevelName(Prop.Vigor);

		// Both amounts use the same formatting and the warning color chosen above.
		labelAccrued.text = game.caravan.FormatMoney(upkeepAccrued, true, false, 3, color);
		labelDailyTotal.text = game.caravan.FormatMoney(upkeepDaily, true, false, 3, color);

		labelConsumption.text = game.caravan.GetProperty(Prop.TotalConsumption).ToString();

		// Workforce is stored in hundredths. For example, 800 against a need of 1000 shows a red
		// "8.00" followed by "/ 10.00", while meeting or exceeding the need shows green.
		bool workshort = game.caravan.GetProperty(Prop.TotalWorkforceNeed) > game.caravan.GetProperty(Prop.TotalWorkforce);
		labelWorkNeeded.text = "<color=" + (workshort ? VisualTweak.Red : VisualTweak.Green) + ">" + (game.caravan.GetProperty(Prop.TotalWorkforce)/100f).ToString("0.00") 
							   + "</color> / " + (game.caravan.GetProperty(Prop.TotalWorkforceNeed)/100f).ToString("0.00");


		// Tooltips
		int morale      = Game.game.caravan.GetProperty(Prop.Morale);
		int obedience   = Game.game.caravan.GetProperty(Prop.Obedience);
		int nutrition   = Game.game.caravan.GetProperty(Prop.Nutrition);
		int vigor       = Game.game.caravan.GetProperty(Prop.Vigor);

		// Heading inserted between each stat's property tooltip and its effect tooltip.
		var theader = "<b><size=" + VisualTweak.TooltipHeaderSize + "%>Effects</size></b>\n"; 

		// Tooltip links are added again on every call, with the same keys and objects, so they
		// always carry the current values.
		tooltip.AddLink("crew", "crewStat1Val", game.caravan.GetPropertyTooltip(Prop.Morale) + "\n" + theader + 
				game.caravan.GetPropertyEffectTooltip(Prop.Morale, morale),
				instance, labelMorale.gameObject);
		tooltip.AddLink("crew", "crewStat2Val", game.caravan.GetPropertyTooltip(Prop.Obedience) + "\n" + theader + 
				game.caravan.GetPropertyEffectTooltip(Prop.Obedience,	 obedience),
				instance, labelObedience.gameObject);
		tooltip.AddLink("crew", "crewStat3Val", game.caravan.GetPropertyTooltip(Prop.Nutrition) + "\n" + theader + 
				game.caravan.GetPropertyEffectTooltip(Prop.Nutrition, nutrition),
				instance, labelNutrition.gameObject);
		tooltip.AddLink("crew", "crewStat4Val", game.caravan.GetPropertyTooltip(Prop.Vigor) + "\n" + theader + 
				game.caravan.GetPropertyEffectTooltip(Prop.Vigor, vigor),
				instance, labelVigor.gameObject);

		// Shows both workforce totals as two-decimal values taken from hundredths.
		string s = string.Format("<b><size=130%>Total Workforce {0:0.00}</size></b>\n\n<b><size=130%>Workforce Needed {1:0.00}</size></b>\n", 
			game.caravan.GetProperty(Prop.TotalWorkforce)/100f, game.caravan.GetProperty(Prop.TotalWorkforceNeed)/100f);

		tooltip.AddLink("crew", "crewStat7Val", game.caravan.GetPropertyTooltip(Prop.TotalConsumption),
			instance, labelConsumption.gameObject);
		tooltip.AddLink("crew", "crewStat8Val", s,
			instance, labelWorkNeeded.gameObject);

		// Title tooltips use static descriptions, except the two upkeep titles, which use fixed
		// tooltip texts.
		tooltip.AddLink("crew", "crewStat1Prop", BaseUI.game.caravan.FindProperty(Prop.Morale).GetDescription(), instance, titleMorale.gameObject);
		tooltip.AddLink("crew", "crewStat2Prop", BaseUI.game.caravan.FindProperty(Prop.Obedience).GetDescription(), instance, titleObedience.gameObject);
		tooltip.AddLink("crew", "crewStat3Prop", BaseUI.game.caravan.FindProperty(Prop.Nutrition).GetDescription(), instance, titleNutrition.gameObject);
		tooltip.AddLink("crew", "crewStat4Prop", BaseUI.game.caravan.FindProperty(Prop.Vigor).GetDescription(), instance, titleVigor.gameObject);
		tooltip.AddLink("crew", "crewStat5Prop", Tooltip.GetDescription("UpkeepAccrued"), instance, titleAccrued.gameObject);
		tooltip.AddLink("crew", "crewStat6Prop", Tooltip.GetDescription("Upkeep"), instance, titleDailyTotal.gameObject);
		tooltip.AddLink("crew", "crewStat7Prop", BaseUI.game.caravan.FindProperty(Prop.TotalConsumption).GetDescription(), instance, titleConsumption.gameObject);
		tooltip.AddLink("crew", "crewStat8Prop", BaseUI.game.caravan.FindProperty(Prop.TotalWorkforce).GetDescription(), instance, titleWorkNeeded.gameObject);
	}
	
	private void UpdateConsumption() {
	}

	/// <summary>
	/// True only when the base check passes and neither the console nor the bug report is open.
	/// </summary>
	public bool IsTop() => BaseUIEx.IsTop() && !Console.open && !BugReport.open;

	private void Update()
	{
		// Sets the alpha every frame, which also undoes the zero alpha set in Awake.
		instance.GetComponent<CanvasGroup>().alpha = 1;

		UpdateTab();
		// The crew tooltip page is active only while the pane is on top.
		Tooltip.ActivatePage("crew", OnTop());
		Refresh();
	}

	/// <summary>
	/// Requires both IsTop and the inherited ontop flag.
	/// </summary>
	public bool OnTop() {
		if(IsTop()) 	
			return ontop;
		return false;
	}

	/// <summary>
	/// Clears the tooltip's source texts and destroys the passenger boxes. The detail rows and
	/// effect rows are left as they are.
	/// </summary>
	public void KillUI()
	{
		if(tooltip) tooltip.ClearSourceTextList();
		DestroyPassengerBoxes();
	}

	/// <summary>
	/// Rebuild passengers only when necessary
	///   Checks for number of slots and unique passenger ids
	/// </summary>
	private void RebuildPassengersIfNecessary()
	{
		// Hashes the current slots the same way BuildPassengers does, so an unchanged set of slots
		// skips the rebuild.
		var slots = game.caravan.passengerHolder.GetSlots();
		var hash = PassengerSlot.GetHash(ref slots);

		if(passengerSlotHash != hash)
			BuildPassengers();
	}

	/// <summary>
	/// Checks first whether the passenger rows need rebuilding, then rewrites name, consumption and
	/// fighters on each entry in passengerBoxes.
	/// </summary>
	private void UpdatePassengers()
	{
		RebuildPassengersIfNecessary();

		foreach(PassengerBox passengerBox in passengerBoxes) {
			Passenger passenger = passengerBox.slot.passenger;
			passengerBox.title.text = passenger.GetFullName();
			passengerBox.supply.text = passenger.GetConsumption().ToString();
			passengerBox.fighters.text = passenger.GetFighters().ToString();
		}
	}

	/// <summary>
	/// Fills the seven count tooltips that FindComponents registered with empty text.
	/// </summary>
	private void UpdateTooltip() {
		tooltip.UpdateLink("Scouts", Property.FindByProp(Prop.Scout).GetDescription());
		tooltip.UpdateLink("Fighters", Property.FindByProp(Prop.Fighter).GetDescription());
		tooltip.UpdateLink("Outriders", Property.FindByProp(Prop.Outrider).GetDescription());
		tooltip.UpdateLink("Mounts", Property.FindByProp(Prop.Mount).GetDescription());
		tooltip.UpdateLink("Slaves", Property.FindByProp(Prop.Slave).GetDescription());
		tooltip.UpdateLink("Workers", Property.FindByProp(Prop.Worker).GetDescription());
		tooltip.UpdateLink("Beasts", Property.FindByProp(Prop.Beast).GetDescription());
	}

	/// <summary>
	/// The sections are redrawn only while the pane is on top and the caravan reports a pending
	/// refresh. Otherwise the previous values stay on screen.
	/// </summary>
	private void Refresh()
	{
		if(OnTop()) {
			if(game.caravan.IsNeedRefresh()) {
				UpdateBeastImages();
				UpdateCrewAmounts();
				UpdateCrewProperties();
				UpdateCrewStatus();
				UpdateUpkeep();
				UpdateConsumption();
				UpdatePassengers();
				UpdateTooltip();
			}
		}


		// Keep scrollers updated for smoothing effect
		if(OnTop()) {
			// The scrollers are updated every frame while the pane is on top, independent of the
			// refresh flag, so their smoothing keeps running.
			scrollPassengers.Update();
			scrollCrewStats.Update();
			scrollStatus.Update();
			scrollConsumption.Update();
			scrollEffects.Update();
		}
	}
}
