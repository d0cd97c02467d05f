/*
 * Draws one point-of-interest marker on a chart: an icon button plus a range circle around a node.
 * One of the Setup overloads (journal, task instance or passenger) or SetupForDebugging binds the
 * marker to its source. Setup picks the node, the title and details text, the range size and the
 * marker type, and hooks the button to OnClicked. UpdateMarker is then called repeatedly with the
 * chart scale and position to fade, place and scale the marker. The Selected, Preview and Show
 * setters refresh the icon sprite and circle colour from the shared flags, so a Setup that assigns
 * node must run before any of them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class POIAreaMarker : MonoBehaviour
{
    /// <summary>
    /// Picks which icon set UpdateIconState uses; Codex and Journal share the codex sprites.
    /// </summary>
    public enum MarkerType
    {
        Codex,
        Journal,
        Trade,
        Mercenary,
        Exploration,
        Passenger
    }

    /// <summary>
    /// Raised with this marker on every button click; each Setup call adds one more listener, so
    /// running Setup twice on one marker makes a single click raise it twice.
    /// </summary>
    public Action<POIAreaMarker> OnClicked;

    [Header("Components")]
    [SerializeField] private Transform tr;
    [SerializeField] private Image buttonImage;
    [SerializeField] public Button button;

    [SerializeField] private CanvasGroup rangeAlpha;
    [SerializeField] private CanvasGroup rangePreviewAlpha;
    [SerializeField] private Transform rangeTr;
    [SerializeField] private Transform rangePreviewTr;

    [SerializeField, Header("Circle")] private GameObject circleNormal;
    [SerializeField] private GameObject circlePreview;

    [SerializeField, Header("Icons")] private Sprite iconPassengerOn;
    [SerializeField] private Sprite iconPassengerOff;
    [SerializeField] private Sprite iconPassengerMarked;
    [SerializeField] private Sprite iconExploreOn;
    [SerializeField] private Sprite iconExploreOff;
    [SerializeField] private Sprite iconExploreMarked;
    [SerializeField] private Sprite iconCodexOn;
    [SerializeField] private Sprite iconCodexOff;
    [SerializeField] private Sprite iconCodexMarked;
    [SerializeField] private Sprite iconTradeOn;
    [SerializeField] private Sprite iconTradeOff;
    [SerializeField] private Sprite iconTradeMarked;
    [SerializeField] private Sprite iconMercenaryOn;
    [SerializeField] private Sprite iconMercenaryOff;
    [SerializeField] private Sprite iconMercenaryMarked;

    private Node node;

    private JournalMarker marker;

    //ref
    private Journal journal;

    private TaskInstance taskInstance;

    private Passenger passenger;

    /// <summary>
    /// Reads the faded alpha, so this is already true on the first frame of a fade-in and stays
    /// true until a fade-out reaches zero.
    /// </summary>
    public bool Visible => rangeAlpha.alpha > 0;

    public Node Node => node;

    public JournalMarker JournalMarker => marker;

    /// <summary>
    /// The marker's own node, while Node may be a substitute (randomNode or a fallback); test
    /// builds print both names when they differ.
    /// </summary>
    public Node NodeOriginal { get; private set; }

    public Journal Journal => journal;

    public TaskInstance TaskInstance => taskInstance;

    public Passenger Passenger => passenger;

    public string Title { get; private set; }

    public string DetailsText { get; private set; }

    /// <summary>
    /// Range radius in chart units; every Setup clamps it to at least 2.25, and UpdateMarker
    /// multiplies it by the chart scale.
    /// </summary>
    private float size;

    private bool picked;
    /// <summary>
    /// Setting this swaps the icon to its On variant (unless the node is marked) and recolours both
    /// circles with the selection colour.
    /// </summary>
    public bool Selected { get => picked; set {
            picked = value;
            UpdateIconState();
            UpdateCircle();
        } }

    public float Range => size;

    private MarkerType type;

    private bool preview;
    /// <summary>
    /// Switches which of the two circle objects is active; the colour logic is the same for both.
    /// </summary>
    public bool Preview { get => preview; set {
            preview = value;
            UpdateIconState();
            UpdateCircle();
        }}

    /// <summary>
    /// For a journal, the node prefers marker.randomNode over marker.node, and the type is always
    /// Codex.
    /// </summary>
    public void Setup(Journal journal, JournalMarker marker)
    {
        this.journal = journal;
        this.marker = marker;
        if (marker.randomNode != null)
            node = marker.randomNode;
        else
            node = marker.node;

        NodeOriginal = marker.node;

        // The split uses the first " - ": "Ruins - Lower deck" gives Title "Ruins" and DetailsText
        // "Lower deck", skipping the three separator characters.
        int dashIndex = journal.modtitle.IndexOf(" - ");
        if (journal.modtitle.Contains(" - "))
        {
            Title = journal.modtitle.Substring(0, dashIndex);
            DetailsText = journal.modtitle.Substring(dashIndex + 3, journal.modtitle.Length - dashIndex - 3);
        }
        else
        {
            Title = journal.modtitle;
            // Without a separator, the details line reports how many nodes lie within the marker's
            // range around the chosen node.
            DetailsText = "<b>" + marker.GetNodesInMarkerRange(node).ToString() + "</b> nodes in the area";
        }

        // Small ranges are raised to a visible minimum: range 1 gives 2.25, range 4 stays 4.
        size = Mathf.Max(2.25f, marker.range);

        button.onClick.AddListener(() => { OnClicked?.Invoke(this); });

        type = MarkerType.Codex;

        // Assigning through the setter refreshes the icon and circle for the type just chosen.
        Selected = false;
    }

    /// <summary>
    /// Null tasks and task types missing from the switch fall back to Exploration.
    /// </summary>
    private MarkerType GetTaskMarkerType(TaskInstance taskInstance) 
    {        
        MarkerType type = MarkerType.Exploration;

        if (taskInstance == null)
            return type;

        switch (taskInstance.taskType) 
        { 
            case TaskType.Trade:
                type = MarkerType.Trade;
                break;
            case TaskType.Mercenary:
                // The object casts force a reference comparison, bypassing any overloaded ==; a
                // mercenary task whose marker is this very JournalMarker is drawn as a passenger.
                type = (object)taskInstance.GetMarker() == (object)JournalMarker ? MarkerType.Passenger : MarkerType.Mercenary;
                break;
            case TaskType.Exploration:
                type = MarkerType.Exploration;
                break;
            case TaskType.Passenger:
                type = MarkerType.Passenger;
                break;
        }

        return type;
    }

    /// <summary>
    /// Always Passenger, whatever the argument.
    /// </summary>
    private MarkerType GetTaskMarkerType(Passenger passenger)
    {
        return MarkerType.Passenger;
    }

    /// <summary>
    /// A task instance takes precedence over a passenger; journal and debug markers report None.
    /// </summary>
    public TaskType GetTaskType()
    {
        if (taskInstance != null)
            return taskInstance.taskType;
        if (passenger != null)
            return TaskType.Passenger;

        return TaskType.None;
    }

    public void Setup(TaskInstance taskInstance, JournalMarker marker)
    {
        this.taskInstance = taskInstance;
        this.marker = marker;

        // Prefers the marker's node and falls back to the task's; NodeOriginal comes from
        // GetMarkerNode(false).
        node = marker.GetMarkerNode() != null ? marker.GetMarkerNode() : taskInstance.GetMarkerNode();
        NodeOriginal = marker.GetMarkerNode(false);

        Title = taskInstance.FormatTitle(true);

        // Test builds show the task UID in red; otherwise the details name the faction, or stay
        // empty when there is none.
        DetailsText = Game.IsTest() ?
            " <color=" + VisualTweak.Red + "> (" + taskInstance.GetUID() + ")</color>" :
            taskInstance.faction != null ? "For the " + taskInstance.faction.GetName(true) : "";

        if (Game.IsTest())
        {
            // Names are cut to 10 characters, and the centre node is appended only when it differs
            // from the chosen node.
            DetailsText += "\nRND " + node.GetName().Sub(0, 10);
            if (NodeOriginal != node)
                DetailsText += " | Cent " + NodeOriginal.GetName().Sub(0, 10);
        }

        size = Mathf.Max(2.25f, marker.range);

        button.onClick.AddListener(() => { OnClicked?.Invoke(this); });

        type = GetTaskMarkerType(taskInstance);

        Selected = false;
    }

    /// <summary>
    /// Mirrors the task overload, with a fixed title and the delivery name as details.
    /// </summary>
    public void Setup(Passenger passenger, JournalMarker marker)
    {
        this.passenger = passenger;
        this.marker = marker;

        node = marker.GetMarkerNode() != null ? marker.GetMarkerNode() : passenger.GetMarkerNode();
        NodeOriginal = marker.GetMarkerNode(false);

        Title = "Passenger";

        DetailsText = Game.IsTest() ?
            " <color=" + VisualTweak.Red + "> (" + passenger.GetUID() + ")</color>" :
            passenger.GetDeliverName(true, true);

        if (Game.IsTest())
        {
            DetailsText += "\nRND " + node.GetName().Sub(0,10);
            if (NodeOriginal != node)
                DetailsText += " | Cent " + NodeOriginal.GetName().Sub(0, 10);
        }

        size = Mathf.Max(2.25f, marker.range);

        button.onClick.AddListener(() => { OnClicked?.Invoke(this); });

        type = GetTaskMarkerType(passenger);

        Selected = false;
    }

    /// <summary>
    /// No JournalMarker is involved, so NodeOriginal and Title stay unset, and the range uses the
    /// chart default instead of the 2.25 minimum.
    /// </summary>
    internal void SetupForDebugging(Journal journal, Node node)
    {
        this.journal = journal;
        this.node = node;

        size = ChartTweak.MarkerDefaultRange;

        button.onClick.AddListener(() => { OnClicked?.Invoke(this); });

        type = MarkerType.Exploration;

        DetailsText = "DETAILS HERE";

        Selected = false;
    }

    private bool show = true;

    /// <summary>
    /// Hiding disables the icon, the button and both circles, but UpdateMarker still fades, moves
    /// and scales the marker.
    /// </summary>
    public void Show(bool show)
    {
        this.show = show;
        button.interactable = show;
        UpdateIconState();
        UpdateCircle();
    }

    public bool GetShow() { return show; }

    public void UpdateMarker(float scale, Vector3 pos)
    {
        // Markers without a node are left untouched.
        if (node == null)
            return;
        bool visible = false;

        // Marked or selected nodes are always shown; otherwise the chart scale must exceed the
        // threshold for the node's POI level, and levels other than 1 to 4 stay hidden.
        if (node.IsMarked() || picked)
            visible = true;
        else
        {
            POILevel level = node.GetPOILevel(false);

            if (level == POILevel.Level1)
                visible = scale > ChartTweak.Level1POIScale;
            else if (level == POILevel.Level2)
                visible = scale > ChartTweak.Level2POIScale;
            else if (level == POILevel.Level3)
                visible = scale > ChartTweak.Level3POIScale;
            else if (level == POILevel.Level4)
                visible = scale > ChartTweak.Level4POIScale;
        }

        tr.localPosition = pos;

        // Alpha moves by deltaTime / duration on each call: with a duration of 0.5 and a deltaTime
        // of 0.02, the step is 0.04, so a full fade takes 25 calls. A duration of zero or less
        // uses a step of 1, which snaps the alpha.
        float fadeFraction = ChartTweak.LevelFadeDuration > 0 ? (1f / ChartTweak.LevelFadeDuration) * Time.deltaTime : 1;
        float alpha = rangeAlpha.alpha;
        alpha += visible ? fadeFraction : -fadeFraction;
        rangeAlpha.alpha = Mathf.Clamp01(alpha);
        // Both range groups share the alpha derived from rangeAlpha, so the preview circle never
        // fades on its own.
        rangePreviewAlpha.alpha = Mathf.Clamp01(alpha);

        // Range circles grow with the scale while the root shrinks by it: at scale 2 the ranges
        // get size*2 and the root gets POIScale/2.
        rangeTr.localScale = Vector3.one * size * scale;
        rangePreviewTr.localScale = Vector3.one * size * scale;
        tr.localScale = ChartTweak.POIScale * Vector3.one / scale;        
    }

    /// <summary>
    /// Registers a "chart" tooltip link on the button's GameObject.
    /// </summary>
    public void SetTooltip(Tooltip tooltip, string id, GameObject holder, string description)
    {
        tooltip.AddLink("chart", id, description, holder, button.gameObject, false);
    }

    public MarkerType GetMarkerType() { return type; }

    /// <summary>
    /// Colour priority: selection, then passenger (a passenger object or a passenger task), then
    /// mercenary, exploration or trade task, then journal, then generic. A task instance matching
    /// none of these keeps its previous colours.
    /// </summary>
    private void UpdateCircle()
    {
        circleNormal.SetActive(show && !Preview);
        circlePreview.SetActive(show && Preview);

        if (Selected)
        {
            circleNormal.GetComponent<Image>().color = VisualTweak.MarkerSelectColor;
            circlePreview.GetComponent<Image>().color = VisualTweak.MarkerSelectColor;
        }
        else if (passenger || (taskInstance != null && taskInstance.IsPassengerTask()))
        {
            circleNormal.GetComponent<Image>().color = VisualTweak.PassengerColor;
            circlePreview.GetComponent<Image>().color = VisualTweak.PassengerColor;
        }
        else if (taskInstance != null)
        {
            if (taskInstance.IsMercenaryTask())
            {
                circleNormal.GetComponent<Image>().color = VisualTweak.MercenaryTaskColor;
                circlePreview.GetComponent<Image>().color = VisualTweak.MercenaryTaskColor;
            }
            else if (taskInstance.IsExplorationTask())
            {
                circleNormal.GetComponent<Image>().color = VisualTweak.ExplorationTaskColor;
                circlePreview.GetComponent<Image>().color = VisualTweak.ExplorationTaskColor;
            }
            else if (taskInstance.IsTradeTask())
            {
                circleNormal.GetComponent<Image>().color = VisualTweak.TradeTaskColor;
                circlePreview.GetComponent<Image>().color = VisualTweak.TradeTaskColor;
            }
        }
        else if (journal)
        {
            circleNormal.GetComponent<Image>().color = VisualTweak.JournalColor;
            circlePreview.GetComponent<Image>().color = VisualTweak.JournalColor;
        }
        else
        {
            circleNormal.GetComponent<Image>().color = VisualTweak.GenericTaskColor;
            circlePreview.GetComponent<Image>().color = VisualTweak.GenericTaskColor;
        }
    }

    /// <summary>
    /// A marked node overrides selection, so a selected marked node still shows the Marked sprite.
    /// This reads node.IsMarked, so node must already be set even when Show is the caller.
    /// </summary>
    private void UpdateIconState()
    {
        if (show)
        {
            if (node.IsMarked())
            {
                switch (type)
                {
                    case MarkerType.Passenger:
                        buttonImage.sprite = iconPassengerMarked;
                        break;
                    case MarkerType.Exploration:
                        buttonImage.sprite = iconExploreMarked;
                        break;
                    case MarkerType.Codex:
                    case MarkerType.Journal:
                        buttonImage.sprite = iconCodexMarked;
                        break;
                    case MarkerType.Mercenary:
                        buttonImage.sprite = iconMercenaryMarked;
                        break;
                    case MarkerType.Trade:
                        buttonImage.sprite = iconTradeMarked;
                        break;
                }
            }
            else
            {
                if (picked)
                {
                    switch (type)
                    {
                        case MarkerType.Passenger:
                            buttonImage.sprite = iconPassengerOn;
                            break;
                        case MarkerType.Exploration:
                            buttonImage.sprite = iconExploreOn;
                            break;
                        case MarkerType.Codex:
                        case MarkerType.Journal:
                            buttonImage.sprite = iconCodexOn;
                            break;
                        case MarkerType.Mercenary:
                            buttonImage.sprite = iconMercenaryOn;
                            break;
                        case MarkerType.Trade:
                            buttonImage.sprite = iconTradeOn;
                            break;
                    }
                }
                else
                {
                    switch (type)
                    {
                        case MarkerType.Passenger:
                            buttonImage.sprite = iconPassengerOff;
                            break;
                        case MarkerType.Exploration:
                            buttonImage.sprite = iconExploreOff;
                            break;
                        case MarkerType.Codex:
                        case MarkerType.Journal:
                            buttonImage.sprite = iconCodexOff;
                            break;
                        case MarkerType.Mercenary:
                            buttonImage.sprite = iconMercenaryOff;
                            break;
                        case MarkerType.Trade:
                            buttonImage.sprite = iconTradeOff;
                            break;
                    }
                }
            }

            buttonImage.enabled = true;
        }
        else
        {
            // Hiding disables the image but keeps the last sprite for when it is shown again.
            buttonImage.enabled = false;
        }
    }
}
