/*
 * Draws and drives the world chart overlay. It creates the chart canvas plus separate legend, info
 * box, price history and refresh-price canvases, and builds region labels, POI icons and area
 * markers from node, region, journal and task data. Each frame it then fades these by zoom level,
 * applies filters, handles panning, zooming and jump requests, and fills the info box for whatever
 * is picked. View position, scale, picked node and setup state live in the static chartStatus, so
 * they carry over between openings. Requests from outside, such as jumps or opening the price
 * boxes, are stored in fields and carried out on a later Refresh, and Kill tears everything down.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vagrus;
using Vagrus.Data;

public class ChartUI : MonoBehaviour {
	/// <summary>
	/// Static, so every chart reads the same game reference.
	/// </summary>
	public static Game game;
	private GameObject prefab;
	/// <summary>
	/// The instantiated chart canvas root, not this component; static so IsMouseOver and SetVisible
	/// can reach it.
	/// </summary>
	public static GameObject instance;
	public Canvas canvas;

	/// <summary>
	/// Side length of the chart in holder units; positions are clamped to plus or minus half of it
	/// (5000) and the zoom pivot is normalised by it.
	/// </summary>
	private float chartSize = 10000;
	private float maxScale = ChartTweak.MaxScale;
	private float minScale = ChartTweak.MinScale;
	/// <summary>
	/// Uniform scale applied to every region label on each UpdateChartRegions pass.
	/// </summary>
	private float regionScale = 1f;

	private GameObject poiPrefab;
	private GameObject legendPrefab;
	private GameObject poiboxPrefab;
	private GameObject priceHistoryBoxPrefab;
	private GameObject refreshPricesBoxPrefab;
	private POIAreaMarker poiAreaPrefab;
	private GameObject chartFlagPrefab;
	private GameObject regionTextPrefab;

	private GameObject holder;
	private GameObject childHolder;
	private Transform poiHolder;
	private Transform poiAreaHolder;
	private GameObject curNodeFlag;

	private GameObject legendInstance;
	private GameObject poiboxInstance;
	private GameObject priceHistoryBoxInstance;
	private GameObject refreshPricesBoxInstance;

	private Vector3 origLegendPosition;
	private Vector3 origBoxPosition;
	/// <summary>
	/// Offset between the chart centre and the point under the mouse at the last wheel step, used
	/// to zoom around the cursor.
	/// </summary>
	private Vector2 pivotOffset = Vector3.zero;
	/// <summary>
	/// Pending jump target, stored as a negated node or region position; Vector3.zero means no jump
	/// is pending, which is what Start and Refresh test for.
	/// </summary>
	private Vector3 jumpToPosition = Vector3.zero;
	private Node jumpToNode = null;
	private Region jumpToRegion = null;
	private ChartRegion pickedRegion = null;
	/// <summary>
	/// UID of a task or passenger whose area marker should be selected with the next jump; empty
	/// means none.
	/// </summary>
	private string jumpToUID = "";

	private List<PoiImage> poiImages = new List<PoiImage>();
	private List<POI> pois = new List<POI>();
	private List<ChartRegion> chartRegions = new List<ChartRegion>();
	private List<POIAreaMarker> poiAreas = new List<POIAreaMarker>();

	/// <summary>
	/// Keeps the chart at alpha 0 until the second Refresh, so the first frame with freshly built
	/// objects is never shown.
	/// </summary>
	private bool firstframe = true;
	public bool closeEnabled = true;

	/// <summary>
	/// targetScale is where zooming is heading; scale is the value currently shown, eased toward
	/// targetScale every frame in ScaleByWheel.
	/// </summary>
	private float targetScale;
	private float scale;
	private const float zoomFactorMouse = 1.2f;
	private const float zoomFactorKey = 1.05f;
	private const float zoomTime = 0.05f;
	private bool drag = false;
	private Vector3 dragStartMousePos;
	private Vector3 dragStartHolderPos;
	private RegionPOIImage regionPoiImage;

	private POIBox poiBox;
	public PriceHistoryBox priceHistoryBox;
	public RefreshPricesBox refreshPricesBox;
	/// <summary>
	/// Deferred requests: OpenPriceHistory, OpenRefreshPricesBox and CloseRefreshPricesBox only set
	/// these fields, and Refresh acts on them on its next run.
	/// </summary>
	private bool openHistory = false;
	private Node openRefreshPriceBox = null;
	private bool closeRefreshPriceBox = false;
	/// <summary>
	/// Static, so the view position, zoom, picked node and initialized flag outlive a single chart
	/// and are restored the next time one opens.
	/// </summary>
	public static ChartStatus chartStatus = new ChartStatus(null);
	/// <summary>
	/// Scale at the previous wheel zoom step; -1 means no step yet, so ScaleByWheel does not fold
	/// in an old pivot.
	/// </summary>
	private float lastscale = -1f;

	private ButtonUI buttonClose;
	private ButtonUI buttonPriceHistory;
	private ButtonUI buttonShowAll;
	private ButtonUI buttonEvent;
	private ButtonUI buttonMercenary;
	private ButtonUI buttonTrade;
	private ButtonUI buttonExplorer;
	private ButtonUI buttonPassenger;
	private ButtonUI buttonHideAll;
	private ButtonUI buttonShowPreview;

	/// <summary>
	/// Filter state written by ToggleTaskFilter and read by UpdatePOIAreas.
	/// </summary>
	private TaskType taskFilter = TaskType.None;
	private TaskFilterMode taskFilterMode = TaskFilterMode.None;
	private bool eventTaskFilter = false;
	private bool allPreview = false;

	private ChartScriptMove scriptMove;
	/// <summary>
	/// Size of the sorting-order block this chart reserves; its child canvases sit at its own order
	/// plus numCanvas minus 0 to 3.
	/// </summary>
	private const int numCanvas = 10000;
	private Tooltip tooltip;
	private bool hidelegend = false;
	private bool lockzoom = false;
	private List<TaskInstance> taskInstancePreviews = new List<TaskInstance>() ;
	private List<Passenger> passengerPreviews = new List<Passenger>() ;
	private POIAreaMarker previewMarker = null;
	/// <summary>
	/// Cache for GetNodeDistance: the last node measured and its formatted result.
	/// </summary>
	private string travelDistance = "";
	private Node prevDisNode = null;
	private List<Node> nodePreviews = new List<Node>() ;

	public bool IsMouseOver() {
		return game.IsMouseOverUI(instance);
	}

	/// <summary>
	/// Awake runs as soon as the component is added. Values that JumpToNode or JumpToRegion set
	/// after that survive until Start uses them.
	/// </summary>
	private void Awake() {
		jumpToPosition = Vector3.zero;
		jumpToNode = null;
		jumpToRegion = null;
		jumpToUID = "";
	}

	public void SetVisible(bool show) {
		instance.SetActive(show);
	}

	/// <summary>
	/// Starts a fixed 30-second scripted pan between two set chart positions at a constant scale of
	/// 0.9. Passing "debug" also traces position and scale every frame. While the pan is active,
	/// Refresh hides the legend and info box and skips manual input, and ESC stops it.
	/// </summary>
	public void StartCameraScript(string param) {
		scriptMove = new ChartScriptMove();
		scriptMove.active = true;
		scriptMove.debug = param == "debug";;
		scriptMove.startTime = Time.time;
		scriptMove.endTime = Time.time + 30;
		scriptMove.startPos = new Vector3(2750, -555, 0);
		scriptMove.endPos = new Vector3(800, -2600, 0);
		scriptMove.startScale = 0.9f;
		scriptMove.endScale = 0.9f;
	}

	private void UpdateCameraScript() {
		// t runs from 0 at startTime to 1 at endTime; for example, 15 seconds in, t is 0.5 and the
		// view sits halfway between the two positions.
		float t = (Time.time - scriptMove.startTime) / (scriptMove.endTime - scriptMove.startTime);
		if(t >= 1) {
			scriptMove.active = false;
			return;
		}
		SetPosition(Vector3.Lerp(scriptMove.startPos, scriptMove.endPos, t));
		SetScale(Mathf.Lerp(scriptMove.startScale, scriptMove.endScale, t));
	}

	/// <summary>
	/// Replaces the static status with one rebuilt from a save; the next Start reads its loaded
	/// flag once and then clears it.
	/// </summary>
	public static void LoadChartStatus(ChartStatusSave chartStatusSave) {
		chartStatus = new ChartStatus(chartStatusSave);
	}

	/// <summary>
	/// Only the alpha of the chart canvas changes, so it stays active and keeps updating while
	/// hidden; the legend and info box are deactivated instead.
	/// </summary>
	private void Show(bool show = true) {
		instance.GetComponent<CanvasGroup>().alpha = show ? 1 : 0;
		legendInstance.SetActive(show);
		poiboxInstance.SetActive(show);
	}

	private void Start() {
		//new node? change position
		if(game.caravan.curNode != chartStatus.curNode) {
			// When the caravan stands on another node than at the last opening, initialized is
			// cleared. ShowCurPosition then recentres on the caravan and BuildPOIs picks its node.
			// A status just loaded from a save keeps its saved view.
			if(!chartStatus.loaded) {
				//if chart status differs it means that the difference comes a from not-on-the-map status
				chartStatus.initialized = false;
				chartStatus.curNode = game.caravan.curNode;
			}
		}
		// loaded only protects the first Start after a load.
		chartStatus.loaded = false;
		targetScale = maxScale;
		// The scale must be set before markers and POIs are built, because they size and place
		// themselves with the current scale.
		targetScale = chartStatus.initialized ? chartStatus.scale : targetScale;
		SetScale(targetScale);

		LoadResources();
		instance = Instantiate(prefab) as GameObject;
		instance.GetComponent<CanvasGroup>().alpha = 0;
		canvas = instance.GetComponent<Canvas>();
		// Reserves a block of numCanvas sorting orders; Kill gives it back through
		// BaseUI.DecreaseOrder, and IsTop compares against it.
		canvas.sortingOrder = BaseUI.GetIncrementOrder(numCanvas);

		tooltip = gameObject.AddComponent<Tooltip>();

		// FindComponents creates poiHolder, poiBox and the panels that the build steps below use.
		// Preview tasks are collected before BuildAreaMarkers so that their preview markers get
		// made.
		FindComponents();
		CollectPreviewTaskInstances();
		
		BuildChartRegions();
		BuildAreaMarkers();
		BuildPOIs();

		// The initial update snaps the fades fully on or off instead of easing them in.
		UpdatePOIs(true);
		UpdateChartRegions(true);

		// Restores the selection saved in chartStatus from the previous opening.
		if(chartStatus.pickedNode) {
			POI pickedPOI = FindPOI(chartStatus.pickedNode);
			if(pickedPOI != null) PickPOI(pickedPOI);
		}

		//move the camera to the caravan position
		ShowCurPosition();
		// Hidden here; Refresh shows the chart from the second frame on.
		Show(false);

		priceHistoryBox.Show(false);
		refreshPricesBox.Show(false, null);
		game.sound.PaperSfx();

		// A jump requested before Start overrides the saved or caravan-centred view. A UID selects
		// that task or passenger marker, a node picks its POI, and without either every selection
		// is cleared.
		if (jumpToPosition != Vector3.zero) {
			SetPosition(jumpToPosition);
			jumpToPosition = Vector3.zero;
			if (jumpToUID.Length > 0) {
				PickPOIAreaMarker(jumpToUID);
				jumpToUID = "";
				jumpToNode = null;
			}
			else if (jumpToNode != null) {
				if (GetPickedArea() != null && !GetPickedArea().Selected) OnMarkerClicked(GetPickedArea());
				else {
					POI pickedPOI = FindPOI(jumpToNode);
					if(pickedPOI != null) PickPOI(pickedPOI);
				}
				jumpToNode = null;
			}
			else DeselectAllPOI();

			// A region jump makes the info box describe that region.
			if (jumpToRegion != null) {
				pickedRegion = GetChartRegion(jumpToRegion);
				jumpToRegion = null;
			}
		}
	}

	/// <summary>
	/// Collects the tasks and passengers offered at the caravan's node as non-single previews. They
	/// show only when the show-all preview toggle is on and the settlement UI is open (see
	/// UpdatePOIAreas).
	/// </summary>
	private void CollectPreviewTaskInstances() {
		foreach(TaskInstance taskInstance in game.caravan.curNode.GetTaskInstances()) {
			if (taskInstance.IsNeedChartMarkerVisible(true)) {
				AddPreviewTaskInstance(taskInstance, false);
			}
		}

		//find all the passengers in the current node
		foreach(Passenger passenger in game.caravan.curNode.GetPassengers()) {
			AddPreviewPassenger(passenger, false);
		}
	}

	/// <summary>
	/// Builds area markers from three sources: assigned objective journals whose parent is also
	/// assigned, active tasks whose marker should be visible, and the collected previews. A marker
	/// is made only when its JournalMarker has a random node and a positive range, and each is
	/// placed at its node at the current scale.
	/// </summary>
	private void BuildAreaMarkers() {
		foreach (Journal journal in AirTableItem<Journal>.GetAll()) {
			if (journal.IsObjective() && journal.IsAssigned() && journal.parent != null && journal.parent.IsAssigned() && journal.GetMarker() != null) {
				JournalMarker journalMarker = journal.GetMarker();
				if(journalMarker.randomNode != null && journalMarker.range > 0) {
					POIAreaMarker poiAreaMarker = Instantiate(poiAreaPrefab);
					poiAreaMarker.transform.SetParent(poiHolder);
					poiAreaMarker.OnClicked += OnMarkerClicked;
					poiAreaMarker.Setup(journal, journalMarker);
					poiAreaMarker.Preview = false;
					poiAreaMarker.UpdateMarker(scale, GetNodePosition(poiAreaMarker.Node));

					poiAreas.Add(poiAreaMarker);
				}
			}
		}

		foreach (TaskInstance taskInstance in game.caravan.taskHolder.GetActiveTasks()) {
			bool preview;
			// The preview flag returned here chooses which marker the task hands back.
			if (taskInstance.IsNeedChartMarkerVisible(out preview)) {
				JournalMarker journalMarker = taskInstance.GetMarker(preview);
				if(journalMarker != null && journalMarker.randomNode != null && journalMarker.range > 0) {
					POIAreaMarker poiAreaMarker = Instantiate(poiAreaPrefab);
					poiAreaMarker.transform.SetParent(poiHolder);
					poiAreaMarker.OnClicked += OnMarkerClicked;
					poiAreaMarker.Setup(taskInstance, journalMarker);
					poiAreaMarker.Preview = false;
					poiAreaMarker.UpdateMarker(scale, GetNodePosition(poiAreaMarker.Node));
					poiAreaMarker.SetTooltip(tooltip, taskInstance.GetUID(), poiHolder.gameObject, taskInstance.FormatTooltip());
					poiAreas.Add(poiAreaMarker);
				}
			}
		}

		if (taskInstancePreviews != null && taskInstancePreviews.Count > 0) {
			foreach(TaskInstance taskInstance in taskInstancePreviews) AddPreviewMarker(taskInstance);
		}

		if (passengerPreviews != null && passengerPreviews.Count > 0) {
			foreach (Passenger passenger in passengerPreviews) AddPreviewMarker(passenger);
		}
	}


	private bool HasTaskInstancePreview(TaskInstance taskInstance) {
		// Compares by reference with a linear scan.
		foreach(TaskInstance inst in taskInstancePreviews) if(inst==taskInstance) return true;
		return false;
	}

	private bool HasPassengerPreview(Passenger passenger) {
		foreach(Passenger inst in passengerPreviews) if(inst==passenger) return true;
		return false;
	}

	public void AddPreviewTaskInstance(TaskInstance taskInstance, bool single = true) {
		//if already present, handle the case, where i was standing on the mark, it was not opened and i call it from assignbook
		if(HasTaskInstancePreview(taskInstance)) {
			if(single) taskInstance.singlepreview = single;
			return;
		}

		if (taskInstance != null && taskInstance.IsValid(false)) {
			taskInstance.singlepreview = single;
			taskInstancePreviews.Add(taskInstance);
		}
	}

	public void AddPreviewPassenger(Passenger passenger, bool single = true) {
		// Same rules as AddPreviewTaskInstance for passengers, without a validity check.
		if(HasPassengerPreview(passenger)) {
			if(single) passenger.singlepreview = single;
			return;
		}

		if (passenger != null) {
			passenger.singlepreview = single;
			passengerPreviews.Add(passenger);
		}
	}


	/// <summary>
	/// Matches on the marker's current node; when several markers share a node, the first in
	/// poiAreas wins.
	/// </summary>
	private POIAreaMarker FindMarker(POI poi) {
		foreach(POIAreaMarker area in poiAreas) if(area.Node == poi.node) return area;
		return null;
	}
	
	/// <summary>
	/// A POI with no marker on its node counts as shown.
	/// </summary>
	private bool IsPOIAreaMarkerShow(POI poi) {
		POIAreaMarker marker = FindMarker(poi);
		if(marker == null) return true;
		return marker.GetShow();
	}

	/// <summary>
	/// Unlike the active-task loop, a preview marker only needs GetMarkerNode(true) and a positive
	/// range. previewMarker is reset on every call, so it holds only the last marker created.
	/// </summary>
	public void AddPreviewMarker(TaskInstance taskInstance) {
		bool preview;
		taskInstance.IsNeedChartMarkerVisible(out preview, true);

		JournalMarker journalMarker = taskInstance.GetMarker(preview);
		previewMarker = null;
		if(journalMarker != null && journalMarker.GetMarkerNode(true) != null && journalMarker.range > 0) {
			previewMarker = Instantiate(poiAreaPrefab);
			previewMarker.transform.SetParent(poiHolder);
			previewMarker.OnClicked += OnMarkerClicked;
			previewMarker.Setup(taskInstance, journalMarker);
			previewMarker.Preview = true;
			previewMarker.UpdateMarker(scale, GetNodePosition(previewMarker.Node));
			poiAreas.Add(previewMarker);
		}
	}

	private void AddPreviewMarker(Passenger passenger) {
		passenger.GetDestinationNode();

		JournalMarker journalMarker = passenger.GetMarker();
		previewMarker = null;
		if(journalMarker != null && journalMarker.GetMarkerNode(true) != null && journalMarker.range > 0) {
			previewMarker = Instantiate(poiAreaPrefab);
			previewMarker.transform.SetParent(poiHolder);
			previewMarker.OnClicked += OnMarkerClicked;
			previewMarker.Setup(passenger, journalMarker);
			previewMarker.Preview = true;
			previewMarker.UpdateMarker(scale, GetNodePosition(previewMarker.Node));
			poiAreas.Add(previewMarker);
		}
	}

	/// <summary>
	/// Selects the marker unless it is already selected, and returns whether it was selected now.
	/// </summary>
	private bool PickPOIAreaMarker(POIAreaMarker area) {
		if(!area.Selected) {
			OnMarkerClicked(area);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Finds the marker for a task or passenger UID. While a jump node is pending, only markers at
	/// that node or originating from it count. If the matching marker is already selected, the
	/// search stops and returns false, so the marker is not toggled off.
	/// </summary>
	public bool PickPOIAreaMarker(string uid) {
		foreach(POIAreaMarker area in poiAreas) {
			if(area.TaskInstance != null && area.TaskInstance.GetUID() == uid){
				if(jumpToNode == null || (area.Node == jumpToNode || area.NodeOriginal == jumpToNode)) {
					if(area.Selected) break;
					OnMarkerClicked(area);
					return true;
				}
			}
			else if(area.Passenger != null && area.Passenger.GetUID() == uid){
				if(jumpToNode == null || (area.Node == jumpToNode || area.NodeOriginal == jumpToNode)) {
					if(area.Selected) break;
					OnMarkerClicked(area);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Stops at the first marker for this task and returns false when it was already selected.
	/// </summary>
	public bool PickPOIAreaMarker(TaskInstance taskInstance) {
		foreach(POIAreaMarker area in poiAreas) {
			if(area.TaskInstance == taskInstance) {
				if(area.Selected) break;
				OnMarkerClicked(area);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike the task overload, returns true whenever the marker exists, even if it was already
	/// selected.
	/// </summary>
	public bool PickPOIAreaMarker(Passenger passenger) {
		foreach(POIAreaMarker area in poiAreas) {
			if(area.Passenger == passenger) {
				if(!area.Selected) OnMarkerClicked(area);
				return true;
			}
		}
		return false;
	}

	private void OnMarkerClicked(POIAreaMarker area) {
		// willSelect must be read before DeselectAllPOI clears Selected. Clicking an unselected
		// marker selects only that marker; clicking a selected one leaves nothing selected.
		bool willSelect = !area.Selected;
		DeselectAllPOI();
		area.Selected = willSelect;
		if (area.Selected && Game.IsTest())  Console.ClickLog("area marker; node: " + area.Node.GetName() + ", original node: " + (area.NodeOriginal ? area.NodeOriginal.GetName() : "NULL"));
		UpdateMarkerSorting(area);
	}

	private void UpdateMarkerSorting(POIAreaMarker area) {
		// As the first sibling, Unity UI draws it before its siblings, so later siblings draw over
		// it.
		area.transform.SetAsFirstSibling();
	}

	/// <summary>
	/// Helper run from the component's context menu in the Unity inspector; it adds ten markers,
	/// each pairing a random objective journal with a random node from the pool.
	/// </summary>
	[ContextMenu("Create random Area Markers")]
	public void CreateDebugPOIAreas() {
		List<Journal> debugForbiddenJournals = new List<Journal>();
		foreach (Journal journal in AirTableItem<Journal>.GetAll()) {
			if (journal.type == JournalType.Objective) debugForbiddenJournals.Add(journal);
		}

		List<Node> debugForbiddenNodes = Node.GetPool();
		for(int i = 0; i < 10; i++) {
			POIAreaMarker poiAreaMarker = Instantiate(poiAreaPrefab);
			poiAreaMarker.transform.SetParent(poiHolder);
			poiAreaMarker.SetupForDebugging(debugForbiddenJournals[UnityEngine.Random.Range(0, debugForbiddenJournals.Count)], debugForbiddenNodes[UnityEngine.Random.Range(0, debugForbiddenNodes.Count)]);
			poiAreaMarker.OnClicked += OnMarkerClicked;
			poiAreas.Add(poiAreaMarker);
		}
	}

	/// <summary>
	/// Runs every frame: it repositions and rescales each marker, then decides visibility.
	/// Non-preview markers start visible. Preview markers show only as single previews, or with
	/// show-all on while the settlement UI is open. Filters then apply in order: a task type filter
	/// hides other types, otherwise the event filter keeps only journal markers, otherwise the
	/// hide-all mode hides everything.
	/// </summary>
	public void UpdatePOIAreas() {
		foreach (POIAreaMarker area in poiAreas) {
			bool visible = true;
			area.UpdateMarker(scale, GetNodePosition(area.Node));
			if (area.Selected) _ = area.Visible;
			if (area.Preview) {
				if(area.TaskInstance != null) {
					if(area.TaskInstance.singlepreview) visible = true; //single preview
					else visible = allPreview && BaseUIEx.IsOpenSettlementUI;
				}
				else if (area.Passenger != null) {
					if(area.Passenger.singlepreview) visible = true; //single preview
					else visible = allPreview && BaseUIEx.IsOpenSettlementUI;
				}
			}

			//handle filtering
			if (taskFilter != TaskType.None) {
				if(area.GetTaskType() != taskFilter) visible = false;
			} else if (eventTaskFilter) {
				if(!area.Journal) visible = false;
			} else {
				if (taskFilterMode == TaskFilterMode.HideAll) visible = false;
			}

			area.Show(visible);
		}
	}

	/// <summary>
	/// Called before Start; opening the price history waits for the first Refresh.
	/// </summary>
	public void Initialize(bool openHistory = false){
		this.openHistory = openHistory;
	}

	/// <summary>
	/// Prefabs are loaded from Resources by path. The image list gets one entry per settlement type
	/// and per POI type, leaving out the two reset values, which GetPOISprite treats as "none".
	/// </summary>
	void LoadResources(){
		prefab = Resources.Load<GameObject>("Chart/Prefab/ChartUI");
		legendPrefab = Resources.Load<GameObject>("Chart/Prefab/LegendUI");
		poiboxPrefab = Resources.Load<GameObject>("Chart/Prefab/POIBox");
		priceHistoryBoxPrefab = Resources.Load<GameObject>("Chart/Prefab/PriceHistoryBox");
		refreshPricesBoxPrefab = Resources.Load<GameObject>("Chart/Prefab/RefreshPricesBox");
		poiAreaPrefab = Resources.Load<POIAreaMarker>("Chart/PRefab/POIArea");
		chartFlagPrefab = Resources.Load<GameObject>("Chart/Prefab/ChartFlag");
		poiPrefab = Resources.Load<GameObject>("Chart/Prefab/POI");
		regionTextPrefab = Resources.Load<GameObject>("Chart/Prefab/RegionText");
		regionPoiImage = new RegionPOIImage();

		foreach (SettlementType type in Enum.GetValues(typeof(SettlementType))) {
			if (type != SettlementType.ResetSettlement) poiImages.Add(new PoiImage(type));
		}
		foreach (POIType type in Enum.GetValues(typeof(POIType))) {
			if (type != POIType.ResetPOI) poiImages.Add(new PoiImage(type));
		}
	}

	private bool IsTaskFilterButtonVisible() {
		return true;
	}

	private void ToggleAllPreview() {
		allPreview = !allPreview;
	}

	/// <summary>
	/// The button argument encodes the choice. 1000 turns on the event-only filter and leaves
	/// taskFilterMode as it was. A negative value is a negated TaskFilterMode. Any other value is a
	/// TaskType, so buttonTrade passes (int)TaskType.Trade and sets taskFilter to Trade with mode
	/// Filter.
	/// </summary>
	private void ToggleTaskFilter(int idx) {
		if(idx == 1000) {
			eventTaskFilter = true;
			taskFilter = TaskType.None;
		}
		else if(idx < 0) {
			taskFilterMode = (TaskFilterMode)(- idx);
			taskFilter = TaskType.None;
			eventTaskFilter = false;
		}
		else {
			taskFilterMode = TaskFilterMode.Filter;
			taskFilter = (TaskType)idx;
			eventTaskFilter = false;
		}
	}

	/// <summary>
	/// Looks up holders by fixed hierarchy paths in the prefabs, wires the legend buttons and
	/// creates the floating panels. Every filter button except the preview toggle shares the
	/// "taskfilter" toggle group. ShowAll starts selected, matching the default filter state, and
	/// Exploration is shown but disabled.
	/// </summary>
	void FindComponents(){
		holder = instance.transform.Find("Holder").gameObject;
		childHolder = holder.transform.Find("ChildHolder").gameObject;
		poiHolder = childHolder.transform.Find("POIHolder");

		legendInstance = Instantiate(legendPrefab) as GameObject;
		buttonClose = legendInstance.transform.Find("Holder/ButtonClose").GetComponent<ButtonUI>();
		buttonClose.SetClickMethod(Close);
		buttonPriceHistory = legendInstance.transform.Find("Holder/FilterSingle/ButtonPriceHistory").GetComponent<ButtonUI>();
		buttonPriceHistory.SetClickMethod(OpenPriceHistory);
		buttonPriceHistory.Visible(Map.IsPriceHistoryEnabled());

		buttonEvent = legendInstance.transform.Find("Holder/FilterGroup/ButtonEvent").GetComponent<ButtonUI>();
		buttonEvent.SetToggleMode(true, "taskfilter");
		buttonEvent.SetClickMethod(ToggleTaskFilter, 1000);
		buttonEvent.Visible(IsTaskFilterButtonVisible());

		buttonMercenary = legendInstance.transform.Find("Holder/FilterGroup/ButtonMercenary").GetComponent<ButtonUI>();
		buttonMercenary.SetToggleMode(true, "taskfilter");
		buttonMercenary.SetClickMethod(ToggleTaskFilter, (int)TaskType.Mercenary);
		buttonMercenary.Visible(IsTaskFilterButtonVisible());

		buttonTrade = legendInstance.transform.Find("Holder/FilterGroup/ButtonTrade").GetComponent<ButtonUI>();
		buttonTrade.SetToggleMode(true, "taskfilter");
		buttonTrade.SetClickMethod(ToggleTaskFilter, (int)TaskType.Trade);
		buttonTrade.Visible(IsTaskFilterButtonVisible());

		buttonExplorer = legendInstance.transform.Find("Holder/FilterGroup/ButtonExplorer").GetComponent<ButtonUI>();
		buttonExplorer.SetToggleMode(true, "taskfilter");
		buttonExplorer.SetClickMethod(ToggleTaskFilter, (int)TaskType.Exploration);
		buttonExplorer.Visible(IsTaskFilterButtonVisible());
		buttonExplorer.Enable(false);

		buttonPassenger = legendInstance.transform.Find("Holder/FilterGroup/ButtonPassenger").GetComponent<ButtonUI>();
		buttonPassenger.SetToggleMode(true, "taskfilter");
		buttonPassenger.SetClickMethod(ToggleTaskFilter, (int)TaskType.Passenger);
		buttonPassenger.Visible(IsTaskFilterButtonVisible());

		buttonShowAll = legendInstance.transform.Find("Holder/FilterGroup/ButtonShowAll").GetComponent<ButtonUI>();
		buttonShowAll.SetToggleMode(true, "taskfilter");
		buttonShowAll.SetClickMethod(ToggleTaskFilter, -(int)TaskFilterMode.ShowAll);
		buttonShowAll.Visible(IsTaskFilterButtonVisible());
		buttonShowAll.Select(true);

		buttonHideAll = legendInstance.transform.Find("Holder/FilterGroup/ButtonHideAll").GetComponent<ButtonUI>();
		buttonHideAll.SetToggleMode(true, "taskfilter");
		buttonHideAll.SetClickMethod(ToggleTaskFilter, -(int)TaskFilterMode.HideAll);
		buttonHideAll.Visible(IsTaskFilterButtonVisible());

		buttonShowPreview = legendInstance.transform.Find("Holder/FilterGroup/ButtonShowPreview").GetComponent<ButtonUI>();
		buttonShowPreview.SetToggleMode(true, null);
		buttonShowPreview.SetClickMethod(ToggleAllPreview);
		buttonShowPreview.Visible(IsTaskFilterButtonVisible());
		allPreview = false;

		// Sorting orders inside the reserved block: flag at -3, legend and info box at -2, price
		// history at -1, refresh prices at the top.
		legendInstance.GetComponent<Canvas>().sortingOrder = canvas.sortingOrder + numCanvas - 2;
		// The original holder positions are the limits that UpdateLegendPosition and
		// UpdateBoxPosition clamp against.
		origLegendPosition = legendInstance.transform.Find("Holder").gameObject.transform.position;

		// Legend rows are named "1" to "14" in the prefab and take their labels from ChartTweak.
		GameObject prevObj = legendInstance.transform.Find("Holder/Back").gameObject;
		prevObj.transform.Find("1").GetComponent<TextMeshProUGUI>().text = ChartTweak.Settlement_Encampment;
		prevObj.transform.Find("2").GetComponent<TextMeshProUGUI>().text = ChartTweak.Settlement_Village;
		prevObj.transform.Find("3").GetComponent<TextMeshProUGUI>().text = ChartTweak.Settlement_Town;
		prevObj.transform.Find("4").GetComponent<TextMeshProUGUI>().text = ChartTweak.Settlement_City;
		prevObj.transform.Find("5").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_FortTowers;
		prevObj.transform.Find("6").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_FortMinor;
		prevObj.transform.Find("7").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_FortMajor;
		prevObj.transform.Find("8").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_RuinMinor;
		prevObj.transform.Find("9").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_RuinMajor;
		prevObj.transform.Find("10").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_RuinSunken;
		prevObj.transform.Find("11").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_Quarries;
		prevObj.transform.Find("12").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_Oasis;
		prevObj.transform.Find("13").GetComponent<TextMeshProUGUI>().text = ChartTweak.POI_Mines;
		prevObj.transform.Find("14").GetComponent<TextMeshProUGUI>().text = ChartTweak.Settlement_Harbour;

		poiboxInstance = Instantiate(poiboxPrefab) as GameObject;
		poiboxInstance.GetComponent<Canvas>().sortingOrder = canvas.sortingOrder + numCanvas - 2;
		origBoxPosition = poiboxInstance.transform.Find("Holder").gameObject.transform.position;
		poiBox = new POIBox(this, poiboxInstance, tooltip);

		priceHistoryBoxInstance = Instantiate(priceHistoryBoxPrefab) as GameObject;
		priceHistoryBoxInstance.GetComponent<Canvas>().sortingOrder = canvas.sortingOrder + numCanvas - 1;
		refreshPricesBoxInstance = Instantiate(refreshPricesBoxPrefab) as GameObject;
		refreshPricesBoxInstance.GetComponent<Canvas>().sortingOrder = canvas.sortingOrder + numCanvas;
		priceHistoryBox = new PriceHistoryBox(this, canvas, priceHistoryBoxInstance, tooltip);
		refreshPricesBox = new RefreshPricesBox(this, canvas, refreshPricesBoxInstance, tooltip);
	}

	public float GetScale() {
		return scale;
	}

	public void POIBoxHistoryClick() {
		// Info box buttons act only while the chart is top, so clicks do nothing while another
		// layer covers it.
		if(!IsTop()) return;
		OpenPriceHistory();
	}

	public void POIBoxBookClick() {
		// Opens the codex or journal for what is picked, in the order POI, region, area marker;
		// the click sound plays even when nothing opens. If a book is already open, the chart is
		// killed first.
		if(!IsTop()) return;
		POI poi = GetPickedPOI();
		if (poi != null) {
			game.sound.ClickSfx();
			if (!poi.codex) return;

			if (game.caravan.IsOpenBookUI()) Kill();
			Console.ClickLog("chart.OpenCodex " + poi.codex.GetName());
			game.caravan.OpenCodex(poi.codex);
		} else {
			if(pickedRegion != null) {
				game.sound.ClickSfx();
				if (!pickedRegion.codex) return;

				if (game.caravan.IsOpenBookUI()) Kill();
				Console.ClickLog("chart.OpenCodex " + pickedRegion.codex.GetName());
				game.caravan.OpenCodex(pickedRegion.codex);
			}
		
			else {
				POIAreaMarker areaMarker = GetPickedArea();
				if(areaMarker != null) {
					game.sound.ClickSfx();
					if (game.caravan.IsOpenBookUI()) Kill();
					// Objectives open at their level-1 journal; without one nothing opens.
					if (areaMarker.Journal) {
						Console.ClickLog("chart.OpenObjective " + areaMarker.Journal.GetName());
						Journal quest = areaMarker.Journal;
						Journal level1journal = quest ? quest.GetLevel1Journal() : null;
						if (!level1journal) return;
						game.caravan.OpenObjective(level1journal);
					} else if (areaMarker.TaskInstance != null) {
						Console.ClickLog("chart.OpenTaskInstance " + areaMarker.TaskInstance.GetName());
						game.caravan.OpenTask(areaMarker.TaskInstance);
					}
				}
			}
		}
	}

	public void POIBoxMarkClick() {
		if(!IsTop()) return;
		game.sound.ClickSfx();
		ToggleMarkPickedPOI();
	}

	/// <summary>
	/// Toggles the mark on the picked POI's node, or else on the selected marker's node.
	/// </summary>
	private void ToggleMarkPickedPOI() {
		POI poi = GetPickedPOI();
		if (poi != null) {
			poi.node.ToggleMark();
			// During the prologue tutorial, marking the tutorial's target node while the
			// FirstChart step is active lets the chart close again, enables node actions and fades
			// the tutorial panel.
			if(Game.IsPrologueTutorial() && poi.node.IsMarked() && poi.node.GetUID() == "nodrPu63L9Yxcd31f00A" && game.caravan.IsTutorialActive("FirstChart")) {
				game.caravan.chartUI.closeEnabled = true;
				Tutorial.status.nodeActionsEnabled = true;
				game.caravan.tutorialUI.FadeKill();
			}
		} else {
			POIAreaMarker areaMarker = GetPickedArea();
			if(areaMarker != null) areaMarker.Node.ToggleMark();
		}
	}

	/// <summary>
	/// Sprite state priority: forceNormal, then marked, then picked, then normal; returns null when
	/// the type has no image.
	/// </summary>
	private Sprite GetPOIImage(POI poi, SettlementType settlementType, bool forceNormal = false){
		foreach(PoiImage image in poiImages){
			if(image.settlement == settlementType){
				if(forceNormal) return image.normal;
				if(poi.node.IsMarked()) return image.marked;
				if(poi.picked) return image.picked;
				return image.normal;
			}
		}
		return null;
	}

	private Sprite GetPOIImage(POI poi, POIType poiType, bool forceNormal = false){
		foreach(PoiImage image in poiImages){
			if(image.poi == poiType){
				if(forceNormal) return image.normal;
				if(poi.node.IsMarked()) return image.marked;
				if(poi.picked) return image.picked;
				return image.normal;
			}
		}
		return null;
	}

	private Vector3 GetNodePosition(Node node){
		return node.transform.position;
	}

	/// <summary>
	/// Average of the region's node positions; a region with no nodes gives Vector3.zero.
	/// </summary>
	private Vector3 GetRegionCenterPosition(Region region) {
		List<Node> nodes = region.GetNodes();
		Vector3 center = Vector3.zero;
		if(nodes.Count > 0) {
			foreach (Node node in nodes) center += node.transform.position;
			center /= nodes.Count;
		}
		return center;
	}

	private Vector3 GetRegionTextPosition(Region region) {
		return region.textPosition;
	}

	/// <summary>
	/// Places the caravan flag above its node. Both the 50-unit offset and the flag's scale are
	/// divided by scale so the flag keeps the same screen size and gap as the holder scales; at
	/// scale 2 the offset is 25 chart units, which the holder turns back into 50.
	/// </summary>
	private void ShowCurPosition(){
		Vector3 nodePos = GetNodePosition(game.caravan.curNode);
		curNodeFlag = Instantiate(chartFlagPrefab) as GameObject;
		curNodeFlag.transform.SetParent(poiHolder);
		curNodeFlag.transform.localPosition = nodePos + new Vector3(0, 50, 0) / scale;
		curNodeFlag.transform.localScale = Vector3.one / scale;
		curNodeFlag.GetComponent<Canvas>().overrideSorting = true;
		curNodeFlag.GetComponent<Canvas>().sortingOrder = canvas.sortingOrder + numCanvas - 3;
		curNodeFlag.transform.Find("Holder/Button").GetComponent<Button>().onClick.AddListener(() => ClickFlag());

		// The position is the negated node position because the holder moves the opposite way to
		// centre a node. A fresh view centres on the caravan; otherwise the saved position stays.
		// Setting initialized here stops BuildPOIs from auto-picking the caravan node on later
		// openings.
		Vector3 position = chartStatus.initialized ? chartStatus.position : - nodePos;
		SetPosition(position);
		chartStatus.initialized = true;
	}

	/// <summary>
	/// Only records the request; Start or the next Refresh moves the view. A uid also selects that
	/// task or passenger marker at the node.
	/// </summary>
	public void JumpToNode(Node node, string uid = "") {
		if (node == null) return;
		jumpToPosition = - GetNodePosition(node);
		jumpToNode = node;
		jumpToUID = uid;
		jumpToRegion = null;
	}

	/// <summary>
	/// Clears jumpToNode but leaves any pending jumpToUID.
	/// </summary>
	public void JumpToRegion(Region region) {
		if (region == null) return;
		jumpToPosition = - GetRegionCenterPosition(region);
		jumpToNode = null;
		jumpToRegion = region;
	}

	ChartRegion GetChartRegion(Region region){
		// Matched on region uid, not by reference.
		foreach(ChartRegion chartRegion in chartRegions) if(chartRegion.region.uid == region.uid) return chartRegion;
		return null;
	}

	/// <summary>
	/// Only regions with a POI level get a label; the level picks the font size, while curving and
	/// fading happen later in UpdateChartRegions.
	/// </summary>
	void BuildChartRegions(){
		foreach(Region region in Region.GetPool()){
			if(region.poiLevel != POILevel.None) {
				ChartRegion chartRegion = new ChartRegion();

				GameObject go = Instantiate(regionTextPrefab) as GameObject;
				go.transform.SetParent(poiHolder);
				go.transform.localPosition = GetRegionTextPosition(region);
				go.name = region.GetTitle();
				GameObject textGO = go.transform.Find("Holder/Text").gameObject;
				TextMeshProUGUI text = textGO.GetComponent<TextMeshProUGUI>();
				chartRegion.text = text;
				text.text = region.GetTitle();
				text.color = Color.black;
				switch(region.poiLevel){
					case POILevel.Level1:
						text.fontSize = ChartTweak.Level1RegionFont;
						break;
					case POILevel.Level2:
						text.fontSize = ChartTweak.Level2RegionFont;
						break;
					case POILevel.Level3:
						text.fontSize = ChartTweak.Level3RegionFont;
						break;
					case POILevel.Level4:
						text.fontSize = ChartTweak.Level4RegionFont;
						break;
				}
				text.characterSpacing = region.characterSpacing;
				text.lineSpacing = region.lineSpacing;

				chartRegion.region = region;
				chartRegion.go = go;
				chartRegion.textGO = textGO;
				chartRegion.codex = CodexEntry.FindByName(region.GetTitle());
				chartRegions.Add(chartRegion);
			}
		}
	}

	/// <summary>
	/// Uses the same node selection as BuildPOIs, including the caravan's non-POI node titled by
	/// its region, so a codex entry counts as charted when a chart entry would carry its title.
	/// </summary>
	public static bool CodexHasChart(CodexEntry codexEntry)
	{
		foreach(Node node in Node.GetPool()){
			bool isPOI = node.IsPOI();
			bool unknown = node == Game.game.caravan.curNode && !isPOI;
			if (unknown || isPOI) {
				if (CodexEntry.FindByName(GetPOITitle(new POI { node = node, unknown = unknown })) == codexEntry)
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Creates a POI for each POI node and, when the caravan stands on a non-POI node, an unknown
	/// entry without a GameObject that shows the region in the info box. Each icon gets a click
	/// listener that captures its own POI.
	/// </summary>
	void BuildPOIs(){
		foreach(Node node in Node.GetPool()){
			bool isPOI = node.IsPOI();
			bool unknown = node == game.caravan.curNode && !isPOI;
			if (unknown || isPOI) {
				POI poi = new POI();
				poi.node = node;
				poi.unknown = unknown;
				if(isPOI){
					poi.go = Instantiate(poiPrefab) as GameObject;
					poi.go.transform.SetParent(poiHolder);
					poi.go.transform.localPosition = GetNodePosition(node);
					poi.go.name = node.GetName();
					poi.textHolder = poi.go.transform.Find("Holder/TextHolder").gameObject;
					poi.text = poi.textHolder.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>();
					poi.iconHolder = poi.go.transform.Find("Holder/IconHolder").gameObject;
					poi.icon = poi.iconHolder.transform.Find("Icon").gameObject.GetComponent<Image>();
					poi.button = poi.go.transform.Find("Holder/Button").gameObject.GetComponent<Button>();
					poi.button.onClick.AddListener(() => ClickPOI(poi));
					poi.text.text = node.GetName();
					poi.text.color = Color.black;
					poi.text.fontSize = ChartTweak.POIFontSize;
				}

				CodexEntry codexEntry = null;
				// Takes the first codex entry whose nodeuid equals the node's uid; an unavailable
				// entry leaves the book button disabled.
				foreach (CodexEntry codex in AirTableItem<CodexEntry>.GetAll()) {
					if (codex.nodeuid == null || codex.nodeuid != node.uid) {
						continue;
					}
					codexEntry = codex;
					break;
				}
				poi.codex = codexEntry == null || !codexEntry.IsAvailable() ? null : codexEntry;

				UpdatePOIIcon(poi);

				// On a fresh view the caravan's node starts picked.
				if(node == game.caravan.curNode && !chartStatus.initialized) PickPOI(poi);
				pois.Add(poi);
			}
		}

		// Sorts top to bottom, higher y first; entries without a GameObject compare as equal.
		pois.Sort((POI a, POI b) => {
			if(!a.go || !b.go) return 0;
			Vector3 posa = b.go.transform.localPosition;
			return posa.y.CompareTo(a.go.transform.localPosition.y);
		});
	}

	/// <summary>
	/// The POI type wins unless it is DefaultPOI or ResetPOI; then the settlement type unless it is
	/// ResetSettlement; otherwise the default POI image, always in its normal state.
	/// </summary>
	Sprite GetPOISprite(Node node, bool forceNormal = false) {
		if(node.GetPOIType() != POIType.DefaultPOI && node.GetPOIType() != POIType.ResetPOI) {
			foreach(PoiImage image in poiImages){
				if(image.poi ==  node.GetPOIType()) return image.normal;
			}
		}
		else if(node.GetSettlementType(false) != SettlementType.ResetSettlement) {
			foreach(PoiImage image in poiImages){
				if(image.settlement == node.GetSettlementType(false)) return image.normal;
			}
		}
		else{
			foreach(PoiImage image in poiImages){
				if(image.poi ==  POIType.DefaultPOI) return image.normal;
			}
		}
		return null;
	}

	Sprite GetPOISprite(POI poi, bool forceNormal = false) {
		if(poi.node.GetPOIType() != POIType.DefaultPOI && poi.node.GetPOIType() != POIType.ResetPOI) return GetPOIImage(poi, poi.node.GetPOIType(), forceNormal);
		else if(poi.node.GetSettlementType(false) != SettlementType.ResetSettlement) return GetPOIImage(poi, poi.node.GetSettlementType(false), forceNormal);
		else return GetPOIImage(poi, POIType.DefaultPOI, forceNormal);
	}

	void UpdatePOIIcon(POI poi){
		// Entries without an icon, such as the unknown entry, are skipped.
		if(!poi.icon) return;
		SetActiveSprites(false);
		poiBox.icon.gameObject.SetActive(true);
		poi.icon.sprite = GetPOISprite(poi, false);
		poi.icon.SetNativeSize();
	}

	void UpdatePOITextColor(POI poi){
		// The mark colour takes precedence over the pick colour.
		if(poi.node.IsMarked()) poi.text.color = ChartTweak.MarkColor;
		else if(poi.picked) poi.text.color = ChartTweak.PickColor;
		else poi.text.color = Color.black;
	}

	/// <summary>
	/// Clears POI and marker selections and the saved picked node; PickPOI clears pickedRegion
	/// itself.
	/// </summary>
	void DeselectAllPOI(){
		foreach(POI poi in pois) poi.picked = false;
		foreach(POIAreaMarker area in poiAreas) area.Selected = false;
        chartStatus.pickedNode = null;
	}

	POI FindPOI(Node node){
		foreach(POI poi in pois) if(poi.node == node) return poi;
		return null;
	}

	POIAreaMarker FindPOIAreaMarker(Node node){
		foreach(POIAreaMarker marker in poiAreas) if(marker.Node == node) return marker;
		return null;
	}

	public GameObject FindPOIObject(Node node){
		POI poi = FindPOI(node);
		if(poi == null) return null;
		return poi.go;
	}

	POI GetPickedPOI(){
		foreach(POI poi in pois) if(poi.picked) return poi;
		return null;
	}

	POIAreaMarker GetPickedArea(){
		foreach(POIAreaMarker marker in poiAreas) if(marker.Selected) return marker;
		return null;
	}

	void SetActiveSprites(bool active = true){
		poiBox.icon.gameObject.SetActive(active);
		poiBox.scrollIcon.gameObject.SetActive(active);
		poiBox.factionBase.gameObject.SetActive(active);
		poiBox.factionIcon.gameObject.SetActive(active);
		poiBox.taskIcon.gameObject.SetActive(active);
	}

	/// <summary>
	/// Info box icon for a marker: a task shows its faction, if any, plus a task type icon; a
	/// journal shows a scroll icon; the remaining case, a passenger, shows the normal sprite of the
	/// marker's original node.
	/// </summary>
	private void SetTaskSprite(POIBox poibox, POIAreaMarker marker) {
		SetActiveSprites(false);
		if (marker.TaskInstance != null) {
			if(marker.TaskInstance.faction) {
				poiBox.factionBase.gameObject.SetActive(true);
				poiBox.factionIcon.gameObject.SetActive(true);
				poiBox.factionIcon.sprite = marker.TaskInstance.faction.GetIcon();
			}
			
			poiBox.taskIcon.gameObject.SetActive(true);
			if (marker.TaskInstance.IsMercenaryTask()) {
				poiBox.taskIcon.sprite = Game.LoadSprite("Chart/", "tasktype-merc");
			} else if (marker.TaskInstance.IsExplorationTask()) {
				poiBox.taskIcon.sprite = Game.LoadSprite("Chart/", "tasktype-explore");
			} else if (marker.TaskInstance.IsTradeTask()) {
				poiBox.taskIcon.sprite = Game.LoadSprite("Chart/", "tasktype-trade");
			}
		} else if (marker.Journal) {
			poiBox.scrollIcon.gameObject.SetActive(true);
			poiBox.scrollIcon.sprite = Game.LoadSprite("Chart/", "tasktype-event");
		} else {
			//passenger
			poiBox.icon.gameObject.SetActive(true);
			poiBox.icon.sprite = GetPOISprite(marker.NodeOriginal, true);
			poiBox.icon.SetNativeSize();
		}
	}

	void MarkPOI(POI poi){
		poi.node.Mark(true);
	}

	/// <summary>
	/// A POI selection replaces any region or marker selection and is saved so the next opening
	/// restores it; the notes panel is pointed at the node.
	/// </summary>
	void PickPOI(POI poi){
		DeselectAllPOI();
		pickedRegion = null;
		poi.picked = true;
		chartStatus.pickedNode = poi.node;
		poiBox.notesUI.SelectedPOI = poi.node;
		poiBox.UpdateNotesButton();
	}

	void ClickPOI(POI poi){
		// Clicks on faded-out icons, or on POIs whose area marker is hidden by filters, are
		// ignored.
		if (poi.visible) {
			if(!IsPOIAreaMarkerShow(poi)) {
				return;
			}

			Console.ClickLog("chart.ClickPOI " + poi.node.GetName());
			game.sound.ClickSfx();
			PickPOI(poi);
			UpdatePOISorting(poi);
		}
	}

	void UpdatePOISorting(POI poi) {
		poi.go.transform.SetAsFirstSibling();
	}

	/// <summary>
	/// Picks the caravan node's entry in pois, which is the unknown region entry when that node is
	/// not a POI.
	/// </summary>
	void ClickFlag(){
		DeselectAllPOI();
		foreach(POI poi in pois){
			if(poi.node == game.caravan.curNode) {
				Console.ClickLog("chart.ClickFlag " + poi.node.GetName());
				game.sound.ClickSfx();
				poi.picked = true;
				chartStatus.pickedNode = poi.node;
				break;
			}
		}
	}

	void Update() {
		// Tooltip pages follow which layer is on top, so only the chart or the visible panel shows
		// tooltips.
		Tooltip.ActivatePage("chart", IsTop());
        Tooltip.ActivatePage("pricehistory", IsPriceHistoryTop());
        Tooltip.ActivatePage("refreshpricebox", IsRefreshPriceBoxTop());
		Refresh();
	}

	/// <summary>
	/// Per-frame order: show the chart, apply deferred panel requests, update the panels, handle
	/// jumps, refresh visuals, handle the notes key, and finally take keyboard and mouse input only
	/// while the chart is top.
	/// </summary>
	void Refresh() {
		if (!firstframe && !hidelegend) Show();
		firstframe = false;

		if(openHistory) {
			openHistory = false;
			priceHistoryBox.Show(true);
		}

		if (closeRefreshPriceBox) {
			refreshPricesBox.Show(false, null);
			closeRefreshPriceBox = false;
		}

		if(openRefreshPriceBox != null) {
			refreshPricesBox.Show(true, openRefreshPriceBox);
			openRefreshPriceBox = null;
		}

		priceHistoryBox.Update();
		refreshPricesBox.Update();
		// While the price history is visible, jumps, chart visuals and input wait until it closes.
		if(priceHistoryBox.IsVisible()){
			priceHistoryBox.Update();
			refreshPricesBox.Update();
			return;
		}

		// The uid jump runs before the position jump and clears jumpToNode, so the node's POI is
		// not picked over the marker.
		if (jumpToUID.Length > 0) {
			PickPOIAreaMarker(jumpToUID);
			jumpToUID = "";
			jumpToNode = null;
		}

		if (jumpToPosition != Vector3.zero) {
			SetPosition(jumpToPosition);
			jumpToPosition = Vector3.zero;
			if (jumpToNode != null) {
				POI pickedPOI = FindPOI(jumpToNode);
				if(pickedPOI != null) PickPOI(pickedPOI);
				jumpToNode = null;
			}
			if (jumpToRegion != null) {
				pickedRegion = GetChartRegion(jumpToRegion);
				jumpToRegion = null;
			}
		}

		UpdatePOIs();
		UpdateChartRegions();
		UpdatePOIBox();
		UpdatePOIAreas();
		// The flag's scale is inverted against the holder's each frame so the flag keeps a
		// constant size.
		if(curNodeFlag) curNodeFlag.transform.localScale = Vector3.one / scale;
		holder.transform.localScale = new Vector3(scale, scale, scale);

		buttonClose.Visible(IsTop() && closeEnabled);

		//handle the note ui
		if (Game.game.caravan.IsOpenChartUI() && Game.GetKeyDownSafe(KeyType.NotesUI)) {
			if (poiBox.notesUI.SelectedPOI != null && poiBox.notesUI.SelectedPOI.IsPOI()) {
				if (poiBox.notesUI.gameObject.activeSelf) {
					poiBox.notesUI.CloseUI();
				} else {
					poiBox.notesUI.gameObject.SetActive(true);
				}
			} else {
				if (game.caravan.IsOpenBookUI(BookType.Notes)) game.caravan.CloseBookUI();
				else if (game.caravan.IsOpenBookUI() && Game.game.caravan.bookUI.bookType != BookType.Notes) {
					game.caravan.CloseBookUI();
					game.caravan.OpenBookUI(BookType.Notes);
				} else game.caravan.OpenBookUI(BookType.Notes);
			}
		}

		// Input stops here when another layer covers the chart or the notes panel is open.
		if(!IsTop() || poiBox.notesUI.gameObject.activeSelf) return;

		if (Game.IsEscapeSafe(true, true)) {
			Console.KeyLog("chart.ESC");

			//ESC will cancel script camera instead killing the UI
			if(scriptMove != null && scriptMove.active) scriptMove.active = false;
			else Close();
			return;
		}

		if (Game.GetKeyDownSafe(KeyType.ChartMarkToggle)) {
			Console.KeyLog("KeySpace");
			ToggleMarkPickedPOI();
		}

		// Directions are inverted because the keys move the holder, not the view: panning the view
		// left shifts the holder right.
		if (Game.GetKeySafe(KeyType.ChartLeft)) MovePosition(new Vector2(2, 0));
		if (Game.GetKeySafe(KeyType.ChartRight)) MovePosition(new Vector2(-2, 0));
		if (Game.GetKeySafe(KeyType.ChartUp)) MovePosition(new Vector2(0, -2));
		if (Game.GetKeySafe(KeyType.ChartDown)) MovePosition(new Vector2(0, 2));
		if (Game.GetKeySafe(KeyType.ChartZoomIn)) ZoomIn(zoomFactorKey);
		if (Game.GetKeySafe(KeyType.ChartZoomOut)) ZoomOut(zoomFactorKey);

		if(scriptMove != null && scriptMove.active) {
			legendInstance.SetActive(false);
			poiboxInstance.SetActive(false);
			UpdateCameraScript();
		}
		else {
			if(!hidelegend) {
				legendInstance.SetActive(true);
				poiboxInstance.SetActive(true);
			}
			// Zoom adjusts the position around its pivot before dragging applies, and the panels
			// follow the moved chart corners last.
			ScaleByWheel();
			Drag();
			UpdateDrag();
			UpdateLegendPosition();
			UpdateBoxPosition();
		}

		if(scriptMove != null && scriptMove.debug) {
			Trace.Set(0, "position", chartStatus.position.DebugVector());
			Trace.Set(1, "scale", chartStatus.scale.DebugFloat());
		}
	}

	public void HideLegend() {
		hidelegend = true;
		legendInstance.SetActive(false);
		poiboxInstance.SetActive(false);
	}

	public void LockZoom() {
		lockzoom = true;
	}

	/// <summary>
	/// Each level shows in a scale band: Level1 from Level1RegionScale up to Level2RegionScale,
	/// Level2 up to Level3RegionScale, and Level3 and Level4 from their own threshold upward. Alpha
	/// eases toward the target at deltaTime divided by LevelFadeDuration; a 0.5 s duration at 0.02
	/// s per frame changes it by 0.04, taking 25 frames. A non-positive duration switches
	/// instantly.
	/// </summary>
	void UpdateChartRegions(bool initialcall = false){
		foreach(ChartRegion chartRegion in chartRegions){
			POILevel poiLevel = chartRegion.region.poiLevel;
			bool visible = false;

			if(poiLevel == POILevel.Level1) visible = scale >= ChartTweak.Level1RegionScale && scale < ChartTweak.Level2RegionScale;
			else if(poiLevel == POILevel.Level2) visible = scale >= ChartTweak.Level2RegionScale && scale < ChartTweak.Level3RegionScale;
			else if(poiLevel == POILevel.Level3) visible = scale >= ChartTweak.Level3RegionScale;
			else if(poiLevel == POILevel.Level4) visible = scale >= ChartTweak.Level4RegionScale;

			//fade in/out
			float alpha = chartRegion.go.GetComponent<CanvasGroup>().alpha;
			float alphaChange = ChartTweak.LevelFadeDuration > 0 ? 1f / ChartTweak.LevelFadeDuration * Time.deltaTime : 1;
			if(initialcall) alpha = visible ? 1 : 0;
			else alpha += visible ? alphaChange : - alphaChange;
			alpha = Mathf.Clamp(alpha, 0, 1);
			chartRegion.go.GetComponent<CanvasGroup>().alpha = alpha;
			chartRegion.visible = alpha > 0;
			bool visibleAny = visible || alpha > 0;
			// Fully faded labels are deactivated; on the initial call all stay active.
			chartRegion.go.SetActive(initialcall || visibleAny);

			Region region = chartRegion.region;
			chartRegion.go.transform.localScale = new Vector3(regionScale, regionScale, regionScale);
			chartRegion.go.transform.localPosition = GetRegionTextPosition(region);
			chartRegion.text.text = region.GetTitle();
			chartRegion.text.characterSpacing = region.characterSpacing;
			chartRegion.text.lineSpacing = region.lineSpacing;

			// Curved text is rebuilt only for labels that are shown, from the region's radius, its
			// angle shifted by -90, and its flip.
			if (region.curveText && (initialcall || visibleAny)) {
				CurveInfo curveInfo = new CurveInfo(200, - 90, 0, false);
				curveInfo.radius = region.curveRadius;
				curveInfo.startAngle = region.curveAngle - 90;
				curveInfo.spacing = 0;
				curveInfo.flip = region.curveFlip;
				RichText.MakeCurveText(chartRegion.text, curveInfo);
			}
		}
	}

	/// <summary>
	/// For each node level, the icon and the title each appear once scale passes their own
	/// threshold, and marked or picked POIs always show both. Fading works as in
	/// UpdateChartRegions. Raycasts follow the target, so hidden icons cannot be clicked, and
	/// poi.visible, read by ClickPOI, stays true while any icon alpha remains.
	/// </summary>
	void UpdatePOIs(bool initialcall = false){
		foreach(POI poi in pois){
			if(!poi.go) continue;
			bool textVisible = false;
			bool iconVisible = false;
			if(poi.node.IsVisibleOnChart()) {
				POILevel poiLevel = poi.node.GetPOILevel();
				if(poiLevel == POILevel.Level1){ 
					iconVisible = scale > ChartTweak.Level1POIScale;
					textVisible = scale > ChartTweak.Level1TitleScale;
				}
				else if(poiLevel == POILevel.Level2){
					iconVisible = scale > ChartTweak.Level2POIScale;
					textVisible = scale > ChartTweak.Level2TitleScale;
				}
				else if(poiLevel == POILevel.Level3){
					iconVisible = scale > ChartTweak.Level3POIScale;
					textVisible = scale > ChartTweak.Level3TitleScale;
				}
				else if(poiLevel == POILevel.Level4){
					iconVisible = scale > ChartTweak.Level4POIScale;
					textVisible = scale > ChartTweak.Level4TitleScale;
				}

				if(poi.node.IsMarked() || poi.picked) {
					iconVisible = true;
					textVisible = true;
				}
			}

			//fade in/out
			float textAlpha = poi.textHolder.GetComponent<CanvasGroup>().alpha;
			float iconAlpha = poi.iconHolder.GetComponent<CanvasGroup>().alpha;
			float alphachange = ChartTweak.LevelFadeDuration > 0 ? 1f / ChartTweak.LevelFadeDuration * Time.deltaTime : 1;
			if(initialcall) {
				textAlpha = textVisible ? 1 : 0;
				iconAlpha = iconVisible ? 1 : 0;
			}
			else {
				textAlpha += textVisible ? alphachange : - alphachange;
				iconAlpha += iconVisible ? alphachange : - alphachange;
			}

			textAlpha = Mathf.Clamp(textAlpha, 0, 1);
			iconAlpha = Mathf.Clamp(iconAlpha, 0, 1);
			poi.textHolder.GetComponent<CanvasGroup>().alpha = textAlpha;
			poi.iconHolder.GetComponent<CanvasGroup>().alpha = iconAlpha;
			poi.button.GetComponent<Image>().raycastTarget = iconVisible;
			
			//set visibility
			poi.visible = iconAlpha > 0;
			bool textVisibleAny = textVisible || textAlpha > 0;
			bool iconVisibleAny = iconVisible || iconAlpha > 0;
			poi.textHolder.SetActive(initialcall || textVisibleAny);
			poi.iconHolder.SetActive(initialcall || iconVisibleAny);

			if(initialcall || iconVisibleAny || textVisibleAny){
				// Dividing by scale cancels the holder's scale, so icons keep a fixed screen size.
				poi.go.transform.localScale = ChartTweak.POIScale * Vector3.one / scale;
				UpdatePOIIcon(poi);
				UpdatePOITextColor(poi);
			}
		}
	}


	string GetPOICornerIcons(POI poi) {
		string result = "";
		return result;
	}

	bool IsButtonHistoryVisible(POI poi) {
		if(!poi.node.IsMarketEnabled()) return false;
		return true;
	}

	/// <summary>
	/// A last-known market price day of 0 disables the history button.
	/// </summary>
	bool IsButtonHistoryEnabled(POI poi) {
		if(!Map.IsPriceHistoryEnabled()) return false;
		if(poi.node.GetLastKnownMarketPriceDay() == 0) return false;
		return true;
	}

	/// <summary>
	/// Task markers open only while the task is active, journal markers always, anything else
	/// never.
	/// </summary>
	bool IsButtonBookEnable(POIAreaMarker marker) {
		if (marker.TaskInstance != null) return game.caravan.taskHolder.IsTaskActive(marker.TaskInstance);
		if (marker.Journal) return true;
        return false;
	}

	/// <summary>
	/// Fills the info box for a picked POI, a picked region or a selected marker, in that priority,
	/// and hides it otherwise. The flag sits 40 units right of the icon's width. The POI and region
	/// branches return early, so UpdateNotesButton at the end runs only for a marker or an empty
	/// box.
	/// </summary>
	void UpdatePOIBox(){
		POI pickedPOI  = GetPickedPOI();
		POIAreaMarker selectedMarker = GetPickedArea();

		if(pickedPOI != null){
			poiBox.buttonNotes.gameObject.SetActive(true);
			Node pickedNode = pickedPOI.node;
			poiBox.notesUI.SelectedPOI = pickedNode;
			poiBox.holder.SetActive(true);
			// Unknown entries use the region image and region text, with no distance and no mark
			// button.
			poiBox.icon.sprite = pickedPOI.unknown ? regionPoiImage.normal : GetPOISprite(pickedPOI, true);
			RectTransform rt = poiBox.icon.GetComponent<RectTransform>();
			poiBox.icon.SetNativeSize();
			poiBox.flag.gameObject.SetActive(pickedNode == game.caravan.curNode);
			Vector3 flagpos = new Vector3(40 + rt.rect.width, 130, 0);
			poiBox.flag.gameObject.transform.localPosition = flagpos;
			poiBox.icon.gameObject.SetActive(true);
			poiBox.name.text = GetPOITitle(pickedPOI);
			poiBox.type.text = pickedPOI.unknown ? "<smallcaps>Region</smallcaps>" : GetPOIType(pickedPOI);
			poiBox.info.text = pickedPOI.unknown ? "" : GetNodeDistance(pickedNode);
			poiBox.cornerIcons.text = GetPOICornerIcons(pickedPOI);
			poiBox.buttonBook.Visible(true);
			poiBox.buttonBook.Enable(pickedPOI.codex ? true : false);
			poiBox.buttonHistory.Visible(IsButtonHistoryVisible(pickedPOI));
			poiBox.buttonHistory.Enable(IsButtonHistoryEnabled(pickedPOI));
			poiBox.buttonMark.Visible(!pickedPOI.unknown);
			poiBox.buttonMark.Select(pickedNode.IsMarked());
			return;
		}
		else if(pickedRegion != null) {
			poiBox.buttonNotes.gameObject.SetActive(false);
			// The flag marks the region the caravan is in.
			bool   visited = game.caravan.curNode.region == pickedRegion.region;
			poiBox.holder.SetActive(true);

			poiBox.icon.sprite = regionPoiImage.normal;
			RectTransform rt = poiBox.icon.GetComponent<RectTransform>();

			Vector3 flagpos = new Vector3(40 + rt.rect.width, 130, 0);
			poiBox.flag.gameObject.transform.localPosition = flagpos;

			poiBox.flag.gameObject.SetActive(visited);
			poiBox.icon.SetNativeSize();
			poiBox.icon.gameObject.SetActive(true);
			poiBox.name.text = pickedRegion.region.GetName();
			poiBox.type.text = "<smallcaps>Region</smallcaps>";
			poiBox.info.text = "";
			poiBox.cornerIcons.text = "";
			poiBox.buttonBook.Visible(true);
			poiBox.buttonBook.Enable(pickedRegion.codex ? true : false);
			poiBox.buttonHistory.Visible(false);
			poiBox.buttonHistory.Enable(false);
			poiBox.buttonMark.Visible(false);
			poiBox.buttonMark.Select(false);
			return;
		}
		else if(selectedMarker != null){
			poiBox.buttonNotes.gameObject.SetActive(false);
			poiBox.holder.SetActive(true);
			SetTaskSprite(poiBox, selectedMarker);
			RectTransform rt = poiBox.icon.GetComponent<RectTransform>();
			poiBox.flag.gameObject.SetActive(selectedMarker.Node == game.caravan.curNode);
			Vector3 flagpos = new Vector3(40 + rt.rect.width, 130, 0);
			poiBox.flag.gameObject.transform.localPosition = flagpos;
			poiBox.name.text = selectedMarker.Title;
			poiBox.type.text = selectedMarker.DetailsText;
			poiBox.info.text = GetMarkerInfo(selectedMarker);
			poiBox.cornerIcons.text = GetPOICornerIcons(pickedPOI);
			poiBox.buttonBook.Visible(true);
			poiBox.buttonBook.Enable(IsButtonBookEnable(selectedMarker));
			poiBox.buttonHistory.Visible(false);
			poiBox.buttonMark.Visible(true);
			poiBox.buttonMark.Select(selectedMarker.Node.IsMarked());
		}
		else{
			poiBox.holder.SetActive(false);
		}

		poiBox.UpdateNotesButton();
	}

	static string GetPOITitle(POI poi)
	{
		// Unknown entries are titled by the node's parent region.
		return poi.unknown ? poi.node.GetParentRegion().GetName() : poi.node.GetName();
	}

	string GetPOIType(POI poi) {
		return "<smallcaps>" + (poi.unknown ? "" : poi.node.FormatPOIType()) + "</smallcaps>";
	}

	/// <summary>
	/// A distance line, then the number of nodes within the marker's range around its node; a
	/// warning is logged when the marker has no JournalMarker.
	/// </summary>
	string GetMarkerInfo(POIAreaMarker selectedMarker) {
		string result = "";
		if(selectedMarker != null) {
			result += GetNodeDistance(selectedMarker.Node) + "\n";
			if(selectedMarker.JournalMarker == null) Debug.LogWarning("valami nem jó itt");
			else result += "<b><i>" + selectedMarker.JournalMarker.GetNodesInMarkerRange(selectedMarker.Node).ToString() + "</i></b> nodes in the area\n";
		}
		return result;
	}

	/// <summary>
	/// Estimates travel days as a range. Null nodes and POIs that fail the access test give an
	/// empty string. The result is cached for the last node, so pathfinding runs once while the
	/// same thing stays picked.
	/// </summary>
	string GetNodeDistance(Node node) {
		if(node == null ||node.IsPOI() && !Game.build.TestAccess(node.access)) return "";
		if(node == prevDisNode) {
			return travelDistance;
		}
		prevDisNode = node;

		int maxMove = game.caravan.GetProperty(Prop.MaxMove);
		int dist = 0;
		Node.PathFinding(game.caravan.curNode, node, ref dist, 1000, false);

		//Tuning; With 4-5 movepoints I want to return a less optimistic value
		int dayWorst = dist / Mathf.Max(new int[]{8, maxMove - 2, Math.Min(maxMove, MarketTweak.MovementPointPerDays - 4)});
		int dayBest = dist / Math.Max(maxMove, MarketTweak.MovementPointPerDays);

		if (dayWorst == 0 && dayBest == 0) { travelDistance = ""; return ""; }

		string result = ChartTweak.POIDaysTravel;
		String.Replace(ref result, "%value%", dayBest == dayWorst ? dayWorst.ToString() : dayBest.ToString() + "-" + dayWorst.ToString());
		travelDistance = result;
		return result;
	}

	/// <summary>
	/// Returns false once the zoom is at its limit. For example, targetScale 1.0 with maxScale 1.1
	/// becomes 1.2, is clamped to 1.1 and returns false, so no pivot shift follows.
	/// </summary>
	private bool ZoomIn(float zoomFactor) {
		targetScale *= zoomFactor;
		if(targetScale > maxScale) targetScale = maxScale;
		return Mathf.Abs(targetScale - maxScale) > 0.001f;
	}

	private bool ZoomOut(float zoomFactor) {
		targetScale /= zoomFactor;
		if(targetScale < minScale) targetScale = minScale;
		return Mathf.Abs(targetScale - minScale) > 0.001f;
	}

	/// <summary>
	/// Scrolling down (negative) zooms in. On each step that still moves, the old pivot offset is
	/// first folded back into childHolder's position, scaled by the relative scale change. A new
	/// offset to the mouse point then sets the RectTransform pivot (0.5 plus offset divided by
	/// chartSize), and holder shifts by offset times scale to compensate, so the point under the
	/// cursor stays put while scale eases.
	/// </summary>
	void ScaleByWheel(){
		RectTransform rt = childHolder.GetComponent<RectTransform>();
		int mouseScroll = Game.GetMouseScroll();
		if(lockzoom) mouseScroll = 0;
		bool scaling = false;
		if(mouseScroll < 0) scaling = ZoomIn(zoomFactorMouse);
		else if(mouseScroll > 0) scaling = ZoomOut(zoomFactorMouse);
		if(scaling){
			if(lastscale > 0) {
				float scalechange = lastscale / scale - 1;
				Vector3 newposition = childHolder.transform.localPosition + scalechange * new Vector3(pivotOffset.x, pivotOffset.y, 0);
				SetPosition(newposition);
				pivotOffset = Vector3.zero;
				rt.pivot = new Vector2(.5f, .5f);
				holder.transform.localPosition = Vector3.zero;
			}

			lastscale = scale;
			pivotOffset = childHolder.transform.localPosition - GetMouseTargetPosition();
			rt.pivot = new Vector2(.5f, .5f) + pivotOffset / chartSize;
			holder.transform.localPosition = pivotOffset * scale;
		}

		// The scale keeps easing toward targetScale over zoomTime even without new wheel input.
		SetScale(Game.SmoothScalar(scale, targetScale, zoomTime, Mathf.Infinity));
	}

	/// <summary>
	/// Turns the normalised mouse point on childHolder into chart coordinates around its centre,
	/// clamped to the chart; a normalised (0.5, 0.5) gives (0, 0).
	/// </summary>
	Vector3 GetMouseTargetPosition(){
		Vector2 mousePos = Game.GetMouseOverObjectRect(canvas, childHolder, scale);
		Vector3 targetPosition = new Vector2(chartSize/2, chartSize/2) - new Vector2(mousePos.x*chartSize, mousePos.y*chartSize);
		return ClampChartPosition(targetPosition);
	}

	/// <summary>
	/// Only the bare chart counts; the info box, price panels and legend over it block drags.
	/// </summary>
	bool IsMouseOverChart() {
		if(!game.IsMouseOverUI(instance)) return false;
		if(game.IsMouseOverUI(poiboxInstance)) return false;
		if(game.IsMouseOverUI(priceHistoryBoxInstance)) return false;
		if(game.IsMouseOverUI(refreshPricesBoxInstance)) return false;
		return !game.IsMouseOverUI(legendInstance);
	}

	/// <summary>
	/// A drag starts only on a left press over the chart area and inside childHolder; releasing
	/// anywhere ends it.
	/// </summary>
	void Drag(){
		if(game.caravan.IsOpenTutorialUI() && game.caravan.tutorialUI.IsMouseOver()) return;

		if(Input.GetMouseButtonDown(0) && IsMouseOverChart()){
			//if the drag is already in process or the mouse is not on chart inner
			if(drag || !Game.IsMouseOverObjectRect(canvas, childHolder, scale)) {
				return;
			}
			drag = true;
			dragStartMousePos = Input.mousePosition;
			dragStartHolderPos = GetChartPosition();
		}
		else if(Input.GetMouseButtonUp(0)) drag = false;
	}

	void UpdateDrag(){
		if(!drag) return;
		Vector3 mouseChange = Input.mousePosition - dragStartMousePos;
		// Screen movement is divided by scale and the canvas scale factor to get chart units; 100
		// px at scale 2 and factor 1 moves 50 units.
		Vector3 holderMove = dragStartHolderPos + mouseChange/(scale * canvas.scaleFactor);
		SetPosition(holderMove);
	}

	/// <summary>
	/// The legend sticks to the chart's top-right corner but never moves right of or above its
	/// original spot.
	/// </summary>
	void UpdateLegendPosition(){
		Vector3 newPos = childHolder.transform.Find("TopRight").gameObject.transform.position;

		if(newPos.x > origLegendPosition.x) newPos.x = origLegendPosition.x;
		if(newPos.y > origLegendPosition.y) newPos.y = origLegendPosition.y;
		legendInstance.transform.Find("Holder").gameObject.transform.position = newPos;
	}

	/// <summary>
	/// The info box follows the chart's bottom-left corner but never moves left of or below its
	/// original spot.
	/// </summary>
	void UpdateBoxPosition(){
		Vector3 newPos = childHolder.transform.Find("BottomLeft").gameObject.transform.position;

		if(newPos.x < origBoxPosition.x) newPos.x = origBoxPosition.x;
		if(newPos.y < origBoxPosition.y) newPos.y = origBoxPosition.y;
		poiboxInstance.transform.Find("Holder").gameObject.transform.position = newPos;
	}

	Vector3 GetChartPosition(){
		return chartStatus.position;
	}

	Vector3 ClampChartPosition(Vector3 pos){
		float posx = pos.x;
		float posy = pos.y;
		if(posx > chartSize/2) posx = chartSize/2;
		if(posx < -chartSize/2) posx = -chartSize/2;
		if(posy > chartSize/2) posy = chartSize/2;
		if(posy < -chartSize/2) posy = -chartSize/2;
		return new Vector3(posx, posy, 0);
	}

	void MovePosition(Vector3 move){
		float scrollspeed = ChartTweak.KeyboardScrollSpeed * Time.deltaTime;
		Vector3 pos = GetChartPosition() + move*scrollspeed;
		SetPosition(pos);

	}

	/// <summary>
	/// chartStatus keeps the position as given while the holder gets the clamped value, and drags
	/// and key moves continue from the stored value.
	/// </summary>
	void SetPosition(Vector3 pos){
		Vector3 clampedPos = ClampChartPosition(pos);
		chartStatus.position = pos;
		childHolder.transform.localPosition = clampedPos;
	}

	void SetScale(float scale){
		// The parameter shadows the field, hence this.scale.
		this.scale = scale;
		chartStatus.scale = scale;
	}

	void Close(){
		// closeEnabled can hold the chart open, and closing works only while the chart is top.
		if(!closeEnabled) return;
		if(!IsTop()) return;
		Console.ClickLog("chart.Close");
		game.sound.PaperSfx();
		Kill();
	}

    void OpenPriceHistory() {
		game.caravan.InvalidateUI();
		// The panel opens on the next Refresh.
		openHistory = true;
	}

    public void TogglePriceHistory() {
		game.caravan.InvalidateUI();
		priceHistoryBox.Toggle();
	}

	public void OpenRefreshPricesBox(Node node) {
		game.caravan.InvalidateUI();
		openRefreshPriceBox = node;
	}

	public void CloseRefreshPricesBox() {
		game.caravan.InvalidateUI();
		closeRefreshPriceBox = true;
	}

	/// <summary>
	/// Destroys the tooltip, every canvas this chart created and this component, and gives back the
	/// reserved sorting orders. It then restores the map chart and price history display, clears
	/// caravan.chartUI and clicks the caravan's node again.
	/// </summary>
	public void Kill() {
		if(tooltip) Destroy(tooltip);
		Tooltip.ActivatePage("chart", false);
		Tooltip.ActivatePage("pricehistory", false);
		Tooltip.ActivatePage("refreshpricebox", false);
		BaseUI.DecreaseOrder(numCanvas);
		if(legendInstance) Destroy(legendInstance);
		if(poiboxInstance) Destroy(poiboxInstance);
		if(priceHistoryBoxInstance) Destroy(priceHistoryBoxInstance);
		if(refreshPricesBoxInstance) Destroy(refreshPricesBoxInstance);
		Destroy(instance);
		Destroy(this);
		game.map.ShowMapChart(true);
		game.map.ShowPriceHistory(Map.IsPriceHistoryEnabled());
		game.caravan.InvalidateUI();
		game.caravan.chartUI = null;
		if(game.caravan.curNode) game.caravan.curNode.Click(null);
	}

    bool IsPriceHistoryTop() {
		// Same top test as IsTop, but true only while that panel is visible.
		if(!canvas || canvas.sortingOrder != BaseUI.order - numCanvas || Console.open || BugReport.open) return false;
		return priceHistoryBox.IsVisible();
	}

	bool IsRefreshPriceBoxTop() {
		if(!canvas || canvas.sortingOrder != BaseUI.order - numCanvas || Console.open || BugReport.open) return false;
		return refreshPricesBox.IsVisible();
	}

	public bool IsTop() {
		// The chart is top only while its canvas order still equals BaseUI.order less numCanvas,
		// the console and bug report are closed, and neither price panel is open.
		if(!canvas || canvas.sortingOrder != BaseUI.order - numCanvas || Console.open || BugReport.open) return false;
        if (priceHistoryBox.IsVisible()) return false;
        if (refreshPricesBox.IsVisible()) return false;
		return true;
	}
}
