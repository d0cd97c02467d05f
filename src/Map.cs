/*
 * Runs the world map screen: its overlay widgets, its camera and its prologue-tutorial gating.
 * Awake finds the scene's MainCamera, adds a Tooltip and loads the prefabs. StartGame then builds
 * the overlay widgets (shadow, leader, journal, codex, chart, price history) on its first call
 * only, wires their buttons to caravan UI calls and registers hotkey tooltips, and shows or hides
 * them depending on whether the prologue tutorial is running. While the map is visible and
 * started, Update refreshes the codex glow, journal flag, leader bars and tooltip text. When no
 * dynamic UI is open it also handles drag, click and wheel input and plays the tutorial intro
 * zoom, and on every such frame it eases the camera toward camTargetPos. Tutorial.status flags are
 * shared state that this class both reads and sets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Events = UnityEngine.Events;

using Audio = UnityEngine.Audio;


public class Map : MonoBehaviour
{
	/// <summary>
	/// Never assigned in this class; Start hands it to mainCamera, and nearly every method
	/// dereferences it, so it must be set before Start runs.
	/// </summary>
	[HideInInspector] public Game game;
	/// <summary>
	/// Static holder of the map scene objects; Start and UpdateGfxLevel look up its "MapBack" and
	/// "Effect" children, so it must be assigned before either runs.
	/// </summary>
	public static GameObject mapHolder;
	public static int mapx = 10;
	public static int mapy = 10;
	public static int mapWidth = 10240;
	public static int mapHeight = 10240;
	public static int tilesx = 10;
	public static int tilesy = 10;
	public static float pixelsPerUnit = 100f;
	public static int blockDiv = 5;
	public WeatherType weather;
	public MovPointFactors movPointFactors;
	[HideInInspector] public MainCamera mainCamera;
	[HideInInspector] public Vector3 camTargetPos;
	private GameObject mapShadowPrefab;
	private GameObject mapLeaderPrefab;
	private GameObject mapJournalPrefab;
	private GameObject mapCodexPrefab;
	private GameObject mapChartPrefab;
	private GameObject darkCoverPrefab;
	private GameObject campShadowPrefab;
	private GameObject priceHistoryPrefab;
	public CampShadow campShadow;
	private List<GameObject> rfbarsMax = new List<GameObject>();
	private List<GameObject> rfbarsAct = new List<GameObject>();
	private GameObject mapShadow;
	public GameObject mapLeader;
	public GameObject mapJournal;
	public GameObject mapCodex;
	public GameObject mapChart;
	public GameObject priceHistory;
	public LeaderFace leaderFace;
	[SerializeField] private Audio.AudioMixer audioMixer;
	private GameObject darkCover;
	private Image mapCodexGlow;
	private Image mapJournalFlag;
	private int darkCoverSorting;
	/// <summary>
	/// World-unit radius used by GetNearNode: a click selects a node whose xy position lies closer
	/// than 4 units to the mouse's world position.
	/// </summary>
	private const float nearNodeClickTolerance = 4f;
	private bool started;
	private bool visible;
	private bool initialZooming;
	/// <summary>
	/// In seconds: Update adds deltaTime divided by this to tutorialInterpolate, so the intro zoom
	/// runs from 0 to 1 in about 7 seconds.
	/// </summary>
	private float initialZoomingDuration = 7f;
	private float tutorialInterpolate;
	private float tutorialStartZoom;
	private float tutorialEndZoom;
	private Vector3 tutorialStartPosition;
	private Vector3 tutorialEndPosition;
	private float tutorialDarkCover;
	private bool cameraDrag;
	private Vector3 mouseDragStart;
	private Vector3 cameraDragStart;
	public Tooltip tooltip;
	/// <summary>
	/// Together with the next two fields, this holds the tutorial popup that was open, and its
	/// callbacks, so WrongWayCallback can reopen it after the WrongWay popup closes.
	/// </summary>
	private Tutorial saveTutorial;
	private System.Action savecallback;
	private System.Action<int> savepincallback;

	private void Awake ()
	{
		//set main camera
		mainCamera = (MainCamera) FindObjectOfType (typeof (MainCamera));
		// Gives the camera its back-reference; if the scene has no MainCamera, FindObjectOfType
		// returns null and this line throws.
		mainCamera.map = this;

		//tooltip
		tooltip = gameObject.AddComponent<Tooltip> ();

		//load
		LoadResources ();
	}

	private void Start ()
	{
		// The game reference is copied only here, so the camera sees whatever game holds at Start,
		// not a later assignment.
		mainCamera.game = game;

		//disable map back
		mapHolder.transform.Find ("MapBack").gameObject.SetActive (false);
	}

	private void ButtonOpenCodex ()
	{
		Console.ClickLog ("map.OpenCodex");
		game.caravan.OpenBookUI (BookType.Codex);
	}

	private void ButtonOpenJournal ()
	{
		Console.ClickLog ("map.OpenJournal");
		game.caravan.OpenBookUI ();
	}

	private void ButtonOpenChart ()
	{
		Console.ClickLog ("map.OpenChart");
		game.caravan.OpenUI (MenuType.Chart);
	}

	private void ButtonOpenPriceHistory ()
	{
		Console.ClickLog ("map.OpenPriceHistory");
		game.caravan.OpenUI (MenuType.PriceHistory);
	}

	private void ButtonOpenLeader ()
	{
		Console.ClickLog ("map.OpenLeader");
		game.caravan.OpenUI (MenuType.Leader);
	}

	public void StartGame (bool newgame)
	{
		// Widgets, listeners and tooltip links are created only on the first call; repeated calls
		// would stack duplicate instances and click listeners, so later calls only reapply
		// visibility below.
		if (!started)
		{
			//mist
			if (campShadow != null) Destroy (campShadow.gameObject);

			//map shadow
			mapShadow = Instantiate (mapShadowPrefab);
			mapShadow.transform.SetParent (transform);
			// Sorting orders layer the overlays: shadow -2, price history -1, journal/codex/chart
			// 0, leader 1 on top.
			mapShadow.GetComponent<Canvas> ().sortingOrder = -2;

			//create leader
			mapLeader = Instantiate (mapLeaderPrefab);
			mapLeader.transform.SetParent (transform);
			mapLeader.GetComponent<Canvas> ().sortingOrder = 1;
			// A 0.5 alpha threshold makes clicks register only on image pixels at least half
			// opaque, so transparent corners of the artwork fall through.
			mapLeader.transform.Find ("Image").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;
			mapLeader.transform.Find ("Chain").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;
			GameObject leaderObj = mapLeader.transform.Find ("Image/Face").gameObject;
			// The face starts with an unknown race; UpdateLeader later calls UpdateFace again on
			// each refresh.
			leaderFace = new LeaderFace (leaderObj, RaceType.Unknown, 0, null);
			leaderFace.UpdateFace ();
			mapLeader.transform.Find ("Button").gameObject.GetComponent<Button> ().onClick.AddListener (delegate { ButtonOpenLeader (); });

			//create journal
			mapJournal = Instantiate (mapJournalPrefab);
			mapJournal.transform.SetParent (transform);
			mapJournal.GetComponent<Canvas> ().sortingOrder = 0;
			mapJournal.transform.Find ("Button/Journal").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;
			mapJournal.transform.Find ("Button/Flag").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;
			mapJournalFlag = mapJournal.transform.Find ("Button/Flag").GetComponent<Image> ();

			//create codex
			mapCodex = Instantiate (mapCodexPrefab);
			mapCodex.transform.SetParent (transform);
			mapCodex.GetComponent<Canvas> ().sortingOrder = 0;
			mapCodex.transform.Find ("Holder/Rotate/Button").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;
			mapCodexGlow = mapCodex.transform.Find ("Holder/Rotate/Glow").GetComponent<Image> ();
			mapCodexGlow.alphaHitTestMinimumThreshold = 0.5f;
			// The glow starts fully transparent; UpdateCodexGlow sets its alpha every visible
			// frame.
			mapCodexGlow.color = new Color (1f, 1f, 1f, 0f);

            //create map chart
            mapChart = Instantiate (mapChartPrefab);
			mapChart.transform.SetParent (transform);
			mapChart.GetComponent<Canvas> ().sortingOrder = 0;
			mapChart.transform.Find ("Button").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;

			//create price history
			priceHistory = Instantiate (priceHistoryPrefab);
			priceHistory.transform.SetParent (transform);
			priceHistory.GetComponent<Canvas> ().sortingOrder = -1;
			priceHistory.transform.Find ("Button").GetComponent<Image> ().alphaHitTestMinimumThreshold = 0.5f;

			//codex button and glow
			mapCodex.transform.Find ("Holder/Rotate/Button").gameObject.GetComponent<Button> ().onClick.AddListener (delegate { ButtonOpenCodex (); });
			mapCodex.transform.Find ("Holder/Rotate/Glow").gameObject.GetComponent<Button> ().onClick.AddListener (delegate { ButtonOpenCodex (); });

			//map chart button
			mapChart.transform.Find ("Button").gameObject.GetComponent<Button> ().onClick.AddListener (delegate { ButtonOpenChart (); });

			//price history
			priceHistory.transform.Find ("Button").gameObject.GetComponent<Button> ().onClick.AddListener (delegate { ButtonOpenPriceHistory (); });

			//map journal button
			mapJournal.transform.Find ("Button").gameObject.GetComponent<Button> ().onClick.AddListener (delegate { ButtonOpenJournal (); });

			//create resourcefulness bars
			rfbarsAct.Clear ();
			rfbarsMax.Clear ();
			// Collects bar pairs a1/m1, a2/m2, ... and stops at the first index where either child
			// is missing. Example: children a1..a5 with m1..m3 give three pairs.
			for (int i = 1; mapLeader.transform.Find ("Image/RF/a" + i) && mapLeader.transform.Find ("Image/RF/m" + i); i++)
			{
				rfbarsAct.Add (mapLeader.transform.Find ("Image/RF/a" + i).gameObject);
				rfbarsMax.Add (mapLeader.transform.Find ("Image/RF/m" + i).gameObject);
			}

			//started
			started = true;

			//create tooltip to show link
			string text = Tooltip.GetDescription ("MapCodex");
			// Each tooltip is a description whose %hotkey% placeholder is replaced by the bound
			// key's text; Update rebuilds the same five texts under the same keys whenever the
			// caravan asks for a refresh.
			String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.CodexUI, !Keybinding.IsUnassigned (KeyType.CodexUI)));
			tooltip.AddLink ("map", "MapCodex", text, mapCodex, mapCodex.transform.Find ("Holder/Rotate/Button").gameObject);

			text = Tooltip.GetDescription ("MapJournal");
			String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.JournalUI, !Keybinding.IsUnassigned (KeyType.JournalUI)));
			tooltip.AddLink ("map", "MapJournal", text, mapJournal, mapJournal.transform.Find ("Button/Journal").gameObject);

			text = Tooltip.GetDescription ("MapChart");
			String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.ChartUI, !Keybinding.IsUnassigned (KeyType.ChartUI)));
			tooltip.AddLink ("map", "MapChart", text, mapChart, mapChart.transform.Find ("Button").gameObject);

			text = Tooltip.GetDescription ("MapPriceHistory");
			String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.PriceHistoryUI, !Keybinding.IsUnassigned (KeyType.PriceHistoryUI)));
			tooltip.AddLink ("map", "MapPriceHistory", text, priceHistory, priceHistory.transform.Find ("Button").gameObject);

			text = Tooltip.GetDescription ("MapLeader");
			String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.LeaderUI, !Keybinding.IsUnassigned (KeyType.LeaderUI)));
			tooltip.AddLink ("map", "MapLeader", text, mapLeader, mapLeader.transform.Find ("Image").gameObject);

        }

        // Hiding widgets with false leaves their Tutorial.status flags untouched; only showing
        // them sets the flags.
        if (Game.IsPrologueTutorial ())
		{
			ShowMapCodex (false);
			ShowMapJournal (false);
			ShowMapChart (false);
			ShowPriceHistory (false);
			ShowMapLeader (false);

			// A new prologue game keeps nodes unclickable until ShowTutorialMovement enables them;
			// a loaded game allows clicks at once.
			Tutorial.status.nodeClickable = !newgame;
			initialZooming = newgame;
			if (newgame)
			{
				tutorialInterpolate = 0f;
				tutorialStartZoom = 270f;
				// The end zoom sits between the camera's min and max zoom by the tweak rate, e.g.
				// min 100, max 500, rate 0.25 gives 200; the start zoom is fixed at 270.
				tutorialEndZoom = Mathf.Lerp (mainCamera.minZoom, mainCamera.maxZoom, VisualTweak.TutorialEndZoomRate);
				Vector3 startingPos = Node.FindByName ("NodeSTARTING").transform.position;
				// The intro starts 250 units right of and 150 below the starting node, and Update
				// slides the camera onto the node itself.
				tutorialStartPosition = startingPos + new Vector3 (250f, -150f);
				tutorialEndPosition = startingPos;
				tutorialDarkCover = 1f;
				mainCamera.SetZoom (tutorialStartZoom, true);
				// Starts fully dark; Update fades the cover out during the intro zoom.
				ShowDarkCover (tutorialDarkCover, -1);
			}
		}
		else
		{
			ShowMapCodex (true);
			ShowMapJournal (true);
			ShowMapChart (true);
			ShowPriceHistory (true);
			ShowMapLeader (true);

			Tutorial.status.nodeClickable = true;
			initialZooming = false;
		}
		// Activates the map object, switches the audio snapshot and shows the nodes.
		Show (true);
		UpdateGfxLevel ();
	}

	public void UpdateFace ()
	{
		if(leaderFace != null) leaderFace.UpdateFace ();
	}

	/// <summary>
	/// After loading in the prologue, restores each widget and panel from the saved Tutorial.status
	/// flags; outside the prologue it does nothing because StartGame already showed everything.
	/// </summary>
	public void ApplyLoad ()
	{
		if (Game.IsPrologueTutorial ())
		{
			//map codex
			ShowMapCodex (Tutorial.status.mapCodexEnabled);

			//map journal
			ShowMapJournal (Tutorial.status.mapJournalEnabled);

			//map chart
			ShowMapChart (Tutorial.status.mapChartEnabled);

			//price history
			ShowPriceHistory (IsPriceHistoryEnabled ());

			//map leader
			ShowMapLeader (Tutorial.status.mapLeaderEnabled);

			//calendar
			if (Tutorial.status.calendarEnabled) game.caravan.OpenUI (MenuType.Calendar);
			else game.caravan.CloseUI (MenuType.Calendar);

			//minicaravan
			if (Tutorial.status.miniCaravanEnabled) game.caravan.OpenUI (MenuType.MiniCaravan);
			else game.caravan.CloseUI (MenuType.MiniCaravan);

			//gamelog
			if (Tutorial.status.gameLogEnabled) game.caravan.OpenGameLogUI ();
			else game.caravan.CloseGameLogUI ();
		}
	}

	/// <summary>
	/// Creates the cover on demand with sorting 0; a sortingOrder of -1 keeps the stored order.
	/// Example: calling (0.5, 5) and then (0.3) keeps order 5. An opacity of 0 or less destroys the
	/// cover, so the next call recreates it and resets the order to 0.
	/// </summary>
	public void ShowDarkCover (float opacity = 0.75f, int sortingOrder = -1)
	{
		//create instance
		if (!darkCover)
		{
			darkCoverSorting = 0;
			darkCover = Instantiate (darkCoverPrefab);
		}

		//sorting order
		if (sortingOrder != -1) darkCoverSorting = sortingOrder;

		//show or hide
		if (opacity <= 0f)
		{
			//remove
			RemoveDarkCover ();
		}
		else
		{
			//move to top
			darkCover.GetComponent<Canvas> ().sortingOrder = darkCoverSorting;

			//opacity
			darkCover.GetComponent<CanvasGroup> ().alpha = opacity;
		}
	}

	/// <summary>
	/// Does nothing when no cover exists; nulling the field lets ShowDarkCover recreate the cover
	/// later.
	/// </summary>
	public void RemoveDarkCover ()
	{
		//remove instance
		if (darkCover)
		{
			Destroy (darkCover);
			darkCover = null;
		}
	}

	//-------------------------------------------------------------------------
	//UI SHOW, HIDE
	//-------------------------------------------------------------------------

	public bool IsMapLeaderVisible () { return mapLeader.activeSelf; }
	public bool IsMapCodexVisible () { return mapCodex.activeSelf; }
	public bool IsMapJournalVisible () { return mapJournal.activeSelf; }
	public bool IsMapChartVisible () { return mapChart.activeSelf; }
	/// <summary>
	/// Each Show method marks its Tutorial.status flag true when shown and never clears it on hide,
	/// so the flag records that the widget has ever been enabled.
	/// </summary>
	public void ShowMapLeader (bool show) { if (show) Tutorial.status.mapLeaderEnabled = true; mapLeader.SetActive (show); }
	public void ShowMapCodex (bool show) { if (show) Tutorial.status.mapCodexEnabled = true; mapCodex.SetActive (show); }
	/// <summary>
	/// Hiding the chart also hides price history, but showing the chart does not bring price
	/// history back.
	/// </summary>
	public void ShowMapChart (bool show) { if (show) Tutorial.status.mapChartEnabled = true; if (!show) ShowPriceHistory (show); mapChart.SetActive (show); }
	/// <summary>
	/// False only during the prologue before price history has been enabled; in every other case it
	/// returns true.
	/// </summary>
	public static bool IsPriceHistoryEnabled ()
	{
		if (Game.IsPrologueTutorial () && !Tutorial.status.mapPriceHistoryEnabled) return false;
		return true;
	}
	public void ShowPriceHistory (bool show) { if (show) Tutorial.status.mapPriceHistoryEnabled = true; priceHistory.SetActive (show); }
	public void ShowMapJournal (bool show) { if (show) Tutorial.status.mapJournalEnabled = true; mapJournal.SetActive (show); }

	private void LoadResources ()
	{
		// An inspector-assigned mixer wins; the Resources copy is loaded only when none is set.
		if (audioMixer == null) audioMixer = Resources.Load<Audio.AudioMixer> ("AudioMixer");
		mapShadowPrefab = Resources.Load ("Map/Prefab/MapShadow") as GameObject;
		mapLeaderPrefab = Resources.Load ("Map/Prefab/MapLeader") as GameObject;
		mapJournalPrefab = Resources.Load ("Map/Prefab/MapJournal") as GameObject;
		mapCodexPrefab = Resources.Load ("Map/Prefab/MapCodex") as GameObject;
		mapChartPrefab = Resources.Load ("Map/Prefab/MapChart") as GameObject;
		priceHistoryPrefab = Resources.Load ("Map/Prefab/PriceHistory") as GameObject;
		darkCoverPrefab = Resources.Load ("UI/Prefab/DarkCover") as GameObject;
		campShadowPrefab = Resources.Load ("UI/Prefab/CampShadow") as GameObject;
	}

	/// <summary>
	/// Any active night effect is destroyed on every show or hide. Deactivating the object also
	/// stops Update, which is what reactivates the "map" tooltip page each frame.
	/// </summary>
	public void Show (bool show)
	{
		//mist
		if (campShadow != null) Destroy (campShadow.gameObject);

		visible = show;
		// Crossfades the mixer to the in-game or main-menu snapshot over one second.
		audioMixer.FindSnapshot (visible ? "InGame" : "MainMenu").TransitionTo (1.0f);
		gameObject.SetActive (show);
        
		Node.SetVisible (show);
        if (!show) Tooltip.ActivatePage ("map", false);
	}

    public bool IsVisible () { return visible; }

    /// <summary>
    /// Any existing camp shadow is replaced. The listener is attached before StartNight so it is in
    /// place when the night begins.
    /// </summary>
    public void StartNightEffect (Events.UnityAction action = null)
    {
        if (campShadow != null)
        {
            Debug.LogWarning (
                "You shall not pass! - Camp shadow is not null!\n" +
                ".\n" +
                ".\n" +
                ".\n" +
                "Okay I let you pass. Reusing camp shadow...");

            Destroy (campShadow.gameObject);
            campShadow = null;
        }

        campShadow = Instantiate (campShadowPrefab).GetComponent<CampShadow> ();
        campShadow.GetComponent<Canvas> ().sortingOrder = -1;

        if (action != null) campShadow.AddNightStartListener (action);
        campShadow.StartNight ();
    }

    /// <summary>
    /// Does nothing when no night effect exists.
    /// </summary>
    public void ShowNightEffect (bool show)
    {
        if (campShadow == null) return;
        campShadow.gameObject.SetActive (show);
    }

    /// <summary>
    /// The day-start listener runs the caller's action, destroys the shadow, and then in the
    /// prologue may show the scouting tutorial, skipping it while a save is loading. fastStart is
    /// passed straight to StartDay.
    /// </summary>
    public void EndNightEffect (Events.UnityAction action = null, bool fastStart = false)
    {
        if (campShadow == null) return;

        campShadow.AddDayStartListener (() =>
        {
            if (action != null) action.Invoke ();
            Destroy (campShadow.gameObject);
            if (Game.IsPrologueTutorial () && game.caravan.IsTutorialRegistered ("DeputyPane") && !game.saveGame.IsLoading ())
				game.caravan.ShowTutorialScoutingActive ();
		});

        campShadow.StartDay (fastStart);
    }

    /// <summary>
    /// Offsets are measured from the press position rather than frame to frame, so the motion does
    /// not drift. Example: with one pixel equal to 0.01 units, moving the mouse 200 px left puts
    /// the camera 2 units right of where it was at press time. The x pixel size is used for both
    /// axes.
    /// </summary>
    private void CameraPositionByDrag ()
    {
        //get 1 pixel size unit vector magnitude (usually 0.01 unit) based on camera
        Vector3 magnitude = Camera.main.ScreenToWorldPoint (new Vector3 (1f, 1f, 1f)) - Camera.main.ScreenToWorldPoint (new Vector3 (0f, 0f, 0f));

        //get mouse position
        Vector3 mouseNowPosition = Input.mousePosition;

        //start drag
        if (!cameraDrag && Input.GetMouseButtonDown (0))
        {
            //mark state
            cameraDrag = true;

            //mouse position when dragging starts
            mouseDragStart = mouseNowPosition;

            //camera position when dragging starts
            cameraDragStart = Camera.main.transform.position;
        }

        //stop drag
        if (Input.GetMouseButtonUp (0)) cameraDrag = false;

        //dragging
        if (!cameraDrag) return;

        //calculate diference between mouse start position and now position
        Vector3 mouseMoveDistance = (mouseDragStart - mouseNowPosition);

        //apply to camera position
        Vector3 cameraEndPosition = cameraDragStart + mouseMoveDistance * magnitude.x;

        //change camera view
        mainCamera.SetPosition (cameraEndPosition, true);
    }

    /// <summary>
    /// Acts only on the frame the left button goes down; clicks far from any node are ignored.
    /// </summary>
    private void CameraPositionByClick ()
    {
        if (!Input.GetMouseButtonDown (0)) return;

        Vector3 mouseWorldPosition = mainCamera.GetMouseWorldPosition ();

        //focus near node
        Node near = GetNearNode (mouseWorldPosition);
        if (near) ClickOnNode (near);
    }

    /// <summary>
    /// Ignored during the intro zoom and in flight, where the intro or dragging owns the camera.
    /// Without instant, the new target is only reached through CameraSmoothMove's easing.
    /// </summary>
    public void SetCameraPosition (Vector3 pos, bool instant = false)
	{
		if (initialZooming) return;
		if (Game.flight) return;

		camTargetPos = pos;
		if (instant) mainCamera.SetPosition (camTargetPos, instant);
	}

	/// <summary>
	/// Returns the first node in pool order within tolerance, not necessarily the closest, so
	/// overlapping nodes resolve by pool order; null when none is near.
	/// </summary>
	private Node GetNearNode (Vector3 fromPos)
	{
        List<Node> pool = Node.GetPool ();

		foreach (var o in pool)
		{
            Vector3 pos = o.transform.position;
			
			//ignore z, use only xy vector (2D portion)
			pos.z = 0f;

			//distance is less than tolerance then return this node
			if ((pos - fromPos).magnitude < nearNodeClickTolerance) return o;
		}

		return null;
	}

	/// <summary>
	/// Checks run in order: input disabled, mouse over the game log, then the prologue rules; only
	/// a click that passes all of them plays the sound and calls node.Click.
	/// </summary>
	private void ClickOnNode (Node node)
	{
		//if not interactable then ignore click
		if (Game.IsInputDisabled ()) return;

		//prevent click while gamelog UI
		if (GameLogUI.instance && Game.game.IsMouseOverUI (GameLogUI.instance.gameObject)) return;

		//if prologue tutorial, do not allow to click node when tutorial disabled
		if (Game.IsPrologueTutorial ())
		{
			if (!Tutorial.status.nodeClickable || !Tutorial.status.nodeActionsEnabled || Tutorial.IsWaitForHoldAnyKey ())
				return;
			
			//if visited and not current node...
			if (node.IsVisited () && game.caravan.curNode != node)
            {
                //prohibite node click unless moveback is enabled and node is another node
                if (!(Tutorial.status.moveBackEnabled && node.GetUID () != "nodzoUH3L9Yxhd31f00B"))
                {
                    ShowTutorialWrongWay ();
                    return;
                }
			}
		}

		//oh by the way, play a click sound
		game.sound.NodeClickSfx ();

		//move caravan
		node.Click ();
	}

    /// <summary>
    /// Captures the open tutorial and its callbacks, with null callbacks when no tutorial UI
    /// exists, before closing it, because CloseTutorialUI would lose them.
    /// </summary>
    private void ShowTutorialWrongWay ()
    {
        saveTutorial = game.caravan.GetOpenTutorial ();
        savecallback = game.caravan.tutorialUI ? game.caravan.tutorialUI.callback : null;
        savepincallback = game.caravan.tutorialUI ? game.caravan.tutorialUI.pincallback : null;

        game.caravan.CloseTutorialUI (false);
        var t = Tutorial.FindByName ("WrongWay");
        game.caravan.OpenTutorialUI (t, WrongWayCallback);
    }

    /// <summary>
    /// When nothing was open, closing WrongWay leaves no tutorial shown.
    /// </summary>
    private void WrongWayCallback ()
    {
        if (saveTutorial)
        {
            game.caravan.OpenTutorialUI (saveTutorial, savecallback, savepincallback);
        }
    }

    /// <summary>
    /// A negative scroll calls ZoomIn, a positive one calls ZoomOut, and zero does nothing.
    /// </summary>
    private void CameraZoomByWheel ()
    {
        //if in initial zooming then ignore
        if (initialZooming) return;

        //prevent scroll while gamelog UI
        if (GameLogUI.instance && Game.game.IsMouseOverUI (GameLogUI.instance.gameObject)) return;

        int mouseScroll = Game.GetMouseScroll ();
        if (mouseScroll < 0) //Zoom out
        {
            mainCamera.ZoomIn ();
            return;
        }
        if (mouseScroll > 0) //Zoom in
        {
            mainCamera.ZoomOut ();
            return;
        }
    }

    private void CameraSmoothMove ()
    {
        // Speed interpolates between the tweak minimum and maximum by the game's camera speed
        // setting, e.g. min 10, max 50, setting 0.5 gives 30.
        float speed = VisualTweak.CameraMinimumSpeed + game.GetCameraSpeed () * (VisualTweak.CameraMaximumSpeed - VisualTweak.CameraMinimumSpeed);
        // Runs every visible frame, even while UI is open, so the camera keeps easing toward
        // camTargetPos.
        mainCamera.SetPosition (Game.SmoothVector (mainCamera.transform.position, camTargetPos, VisualTweak.CameraSmoothTime, speed), false);
    }

    /// <summary>
    /// Gates all map input: any open dynamic caravan UI blocks clicks, drags, wheel zoom and the
    /// intro zoom.
    /// </summary>
    private bool IsTop ()
	{
		//if any UI is opened, then this map cannot accept click
		if (game.caravan.IsOpenAnyDynamicUI ()) return false;
		return true;
	}

	/// <summary>
	/// Applies the shadow and particle settings; the shadow check allows calls before StartGame has
	/// created it, and nodes are reset so they pick up the new level.
	/// </summary>
	public void UpdateGfxLevel ()
	{
		//shadow based on shadow level
		if (mapShadow) mapShadow.SetActive (game.IsGfxLevel (GfxLevel.MapShadow));
        
		//particle effect based on particle effect level
		mapHolder.transform.Find ("Effect").gameObject.SetActive (game.IsGfxLevel (GfxLevel.MapParticleEffects));

        //reset node to revert
        Node.ResetAll ();
	}

    /// <summary>
    /// Order matters: the visuals refresh first, input and the intro run only when the map is on
    /// top, and smoothing runs last so it follows any target set this frame.
    /// </summary>
    private void Update ()
	{
		//if not visible then not update
		if (!visible || !started) return;

        Tooltip.ActivatePage ("map", true);

		//update codex glow
		UpdateCodexGlow ();

		//if UI needs to be updated..
		if (game.caravan.IsNeedRefresh ())
		{
			//update map icon
			UpdateMapFlag ();

			//update leader
			UpdateLeader ();
            
            string text;
            text = Tooltip.GetDescription ("MapCodex");
            String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.CodexUI, !Keybinding.IsUnassigned (KeyType.CodexUI)));
            tooltip.UpdateLink ("MapCodex", text);

            text = Tooltip.GetDescription ("MapJournal");
            String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.JournalUI, !Keybinding.IsUnassigned (KeyType.JournalUI)));
            tooltip.UpdateLink ("MapJournal", text);

            text = Tooltip.GetDescription ("MapChart");
            String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.ChartUI, !Keybinding.IsUnassigned (KeyType.ChartUI)));
            tooltip.UpdateLink ("MapChart", text);

            text = Tooltip.GetDescription ("MapPriceHistory");
            String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.PriceHistoryUI, !Keybinding.IsUnassigned (KeyType.PriceHistoryUI)));
            tooltip.UpdateLink ("MapPriceHistory", text);

            text = Tooltip.GetDescription ("MapLeader");
            String.Replace (ref text, "%hotkey%", Keybinding.GetKeyCodeText (KeyType.LeaderUI, !Keybinding.IsUnassigned (KeyType.LeaderUI)));
            tooltip.UpdateLink ("MapLeader", text);
        }
        
		//when any UI isn't opened, map can be clickable
		if (IsTop ())
		{
			//initial zooming
			if (initialZooming)
			{
				// At 60 fps each frame adds about 0.0024, so 0.25 is reached after about 1.75 s.
				// From then on ShowTutorialStart is called every frame, and its IsRegistered check
				// decides whether it opens anything.
				tutorialInterpolate += (1f / initialZoomingDuration) * Time.deltaTime;
				if (tutorialInterpolate >= 1f) initialZooming = false;
				if (tutorialInterpolate >= 0.25f) ShowTutorialStart ();
				// Clamping after the checks means the final frame lerps to exactly 1 while
				// initialZooming is already false.
				tutorialInterpolate = Mathf.Clamp (tutorialInterpolate, 0f, 1f);

				//zoom camera
				float zoom = Mathf.Lerp (tutorialStartZoom, tutorialEndZoom, tutorialInterpolate);

				//move camera
				camTargetPos = Vector3.Lerp (tutorialStartPosition, tutorialEndPosition, tutorialInterpolate);
				// Instant placement, with camTargetPos also set, keeps the later CameraSmoothMove
				// from pulling the camera elsewhere.
				mainCamera.SetPosition (camTargetPos, true);

				//dark cover
				tutorialDarkCover -= 0.5f * Time.deltaTime;
				float opacity = tutorialDarkCover > 0f ? Mathf.Pow (tutorialDarkCover, 0.33f) : 0f;
				ShowDarkCover (opacity);
				mainCamera.SetZoom (zoom, false);
			}

			//if in flight scene, camera can be panned by mouse dragging
			if (Game.flight) CameraPositionByDrag ();

			//if not in flight scene, nodes can be clicked
			else CameraPositionByClick ();

			//zoom
			CameraZoomByWheel ();
		}

		//move towards target position
		CameraSmoothMove ();
	}

	/// <summary>
	/// Starts the chain Start, Welcome, Movement: each popup's close callback opens the next, and
	/// each step is skipped once its tutorial is registered.
	/// </summary>
	private void ShowTutorialStart ()
	{
		//show tutorial start if not shown
		Tutorial t = Tutorial.FindByName ("Start");
		if (t.IsRegistered ()) return;
		game.caravan.OpenTutorialUI (t, ShowTutorialWelcome);
	}

	private void TutorialWelcomePin (int pin)
	{
	}

	private void ShowTutorialWelcome ()
	{
		//show tutorial welcome if not shown
		Tutorial t = Tutorial.FindByName ("Welcome");
		if (t.IsRegistered ()) return;
		game.caravan.OpenTutorialUI (t, ShowTutorialMovement, TutorialWelcomePin);
	}

	/// <summary>
	/// Pin 1 points the tutorial cursor at one specific node; every pin value first closes the
	/// codex, journal and chart.
	/// </summary>
	private void TutorialMovementPin (int pin)
	{
		//movement
		game.caravan.CloseUIs (new List<MenuType> () { MenuType.Codex, MenuType.Journal, MenuType.Chart });
		if (pin == 1) game.caravan.ShowTutorialCursor (Node.FindByUID ("nod5n8z3KmLqu035000y").gameObject, 0f, 0f, true);
	}

	/// <summary>
	/// Enables the calendar, mini caravan and node clicks, which ends the click block StartGame set
	/// for a new game.
	/// </summary>
	private void ShowTutorialMovement ()
	{
		//show tutorial movement if not shown
		Tutorial t = Tutorial.FindByName ("Movement");
		if (t.IsRegistered ()) return;
		game.caravan.OpenTutorialUI (t, null, TutorialMovementPin);
		Tutorial.status.calendarEnabled = true;
		Tutorial.status.nodeClickable = true;
		Tutorial.status.miniCaravanEnabled = true;
		game.caravan.ShowFlag (true);
		game.caravan.OpenUI (MenuType.Calendar);
		game.caravan.OpenUI (MenuType.MiniCaravan);
    }

	private void UpdateCodexGlow ()
	{
		bool hasUnread = CodexEntry.HasUnread ();
		// The glow pulses only while any codex entry is unread; otherwise it stays invisible.
		mapCodexGlow.color = new Color (1f, 1f, 1f, hasUnread ? GetCodexGlow () : 0f);
	}

	private void UpdateMapFlag ()
	{
		bool hasUnread = Journal.HasUnread ();
		mapJournalFlag.gameObject.SetActive (hasUnread);
	}

	private void UpdateLeader ()
	{
		UpdateRFBar ();
		UpdateFace ();
	}

	/// <summary>
	/// Example: actual 2, max 4, five bars: act bars 1-2 show; max bars 3-4 show while 1-2 stay
	/// hidden under the act bars, and bar 5 shows neither.
	/// </summary>
	private void UpdateRFBar ()
	{
		int rfact = game.caravan.GetProperty (Prop.Resourcefulness, false);
		int rfmax = game.caravan.GetProperty (Prop.MaxResourcefulness, true);

		int c = 0;
		foreach (var o in rfbarsMax)
		{
			c++;
			o.SetActive (rfmax >= c && rfact < c);
		}

		c = 0;
		foreach (var o in rfbarsAct)
		{
			c++;
			o.SetActive (rfact >= c);
		}
	}

	private float GetCodexGlow ()
	{
		// The alpha oscillates between 0.2 and 1.0 with a period of π seconds, since sin runs at
		// twice Time.time.
		return 0.6f + (0.4f * Mathf.Sin (Time.time * 2f));
	}
}
