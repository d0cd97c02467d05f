/*
 * Supplies pieces of a step-by-step creation screen. VagrusCreationStep drives one step marker
 * found by name under a holder. Show marks it current and redraws it, Confirmed stores a flag and
 * title, and a click invalidates the caravan UI before running the step's callback. VagrusEntry
 * and FaceEntry pair a spawned object with its data, and VagrusCreationTweak holds static colours,
 * sizes and text affixes for the screen.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class VagrusCreationStep
{
    public InitialType type;
	public string id;

    private bool current;
    private bool confirmed;

    private string defaultTitle;
	private string title;
	private string shortdesc;

	private GameObject root;
	private GameObject holder;
	private GameObject divider;
	private TextMeshProUGUI topText;
    private TextMeshProUGUI bottomText;
	private Button button;
    private Action callback;

    private Tooltip tooltip;
    private string uiName;

	public VagrusCreationStep(InitialType type, GameObject root, GameObject holder, string id, string shortdesc, bool current = false, Action callback = null)
	{
        this.type = type;
		this.root = root;
		this.holder = holder;
		this.id = id;
        this.callback = callback;
        this.shortdesc = shortdesc;

        confirmed = false;
        title = id;

        defaultTitle = title;
        // Children are looked up by a fixed name plus id. If the holder lacks Divider, TopText,
        // BottomText or Button objects with that suffix, Find returns null and the constructor
        // throws.
        divider = holder.transform.Find("Divider" + id).gameObject;
        topText = holder.transform.Find("TopText" + id).GetComponent<TextMeshProUGUI>();
        bottomText = holder.transform.Find("BottomText" + id).GetComponent<TextMeshProUGUI>();
        button = holder.transform.Find("Button" + id).GetComponent<Button>();
        button.onClick.AddListener(() => Click());

        // Draws the first state; confirmed is false here, so only a current step shows its top
        // text.
        Show(current);
    }

    public void TooltipInitialize(Tooltip tooltip, string uiName, string tooltipText)
    {
        this.tooltip = tooltip;
        this.uiName = uiName;

        // Two links, VCStep+id and VCStep+id+"2", cover the top and bottom texts, because only one
        // of them is visible at a time.
        tooltip.AddLink(uiName, "VCStep" + id, tooltipText, root, this.topText.gameObject, false);
        tooltip.AddLink(uiName, "VCStep" + id + "2", tooltipText, root, this.bottomText.gameObject, false);
    }
    
	private void Click()
    {
        Game.game.caravan.InvalidateUI();
        callback?.Invoke();
    }

    public void Show(bool current)
    {
        this.current = current;
        Update();
	}

    /// <summary>
    /// Only stores the values; nothing is redrawn until the next Show call.
    /// </summary>
    public void Confirmed(bool confirmed, string title)
    {
        this.confirmed = confirmed;
        this.title = title;
    }
    
    private void Update()
    {
        divider.SetActive(current);

        // The top text shows for a current or confirmed step and the bottom text otherwise. Both
        // carry the same title, which falls back to the id when title is null.
        bool display = confirmed || current;
        topText.gameObject.SetActive(display);
        bottomText.gameObject.SetActive(!display);

        topText.text = title != null ? title : defaultTitle;
        bottomText.text = title != null ? title : defaultTitle;

        topText.color = VagrusCreationTweak.ActiveStepColor;
        bottomText.color = VagrusCreationTweak.InactiveStepColor;
        
		// Only the current step rewrites the shared Description text under the holder.
		if (current) holder.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = shortdesc;
	}
}

public class VagrusEntry
{
    public GameObject instance;
    public ButtonUI button;
    public Initial initial;

    /// <summary>
    /// Each getter reads the initial's name as the given enum type and passes that type's Unknown
    /// member to String.ParseEnum as the default.
    /// </summary>
    public RaceType GetRaceType() => String.ParseEnum<RaceType>(initial.GetName(), RaceType.Unknown);
    public BackgroundType GetBackgroundType() => String.ParseEnum<BackgroundType>(initial.GetName(), BackgroundType.Unknown);
    public CallingType GetCallingType() => String.ParseEnum<CallingType>(initial.GetName(), CallingType.Unknown);
    public AmbitionType GetAmbitionType() => String.ParseEnum<AmbitionType>(initial.GetName(), AmbitionType.Unknown);
}

public class FaceEntry
{
    public GameObject instance;
    public LeaderFace leaderFace;
}

public class VagrusCreationTweak
{
    public static Color ActiveStepColor = new Color(1f, 1f, 1f);
    public static Color InactiveStepColor = new Color(0.9f, 0.9f, 0.7f);

    public static int ImpactLeftColumnOffset = 0;
    public static int ImpactRightColumnOffset = 60;
    
    public static int HeaderFontSize = 54;

    public static int InitialDescriptionSize = 110;
    public static int BonusDescriptionSize = 110;
    
    public static string InitialDescriptionColor = "#ffffff";
    public static string BonusDescriptionColor = "#ffffff";
    
    public static string GoodsPrefix = "+";
    public static string EquipmentPrefix = "+1 ";
    public static string GearPrefix = "+1 ";
    public static string ItemPrefix = "+";
    public static string LeaderPerkPrefix = "+";
    /// <summary>
    /// Holds %repu% and %faction% tokens rather than a fixed amount and faction name.
    /// </summary>
    public static string ReputationPrefix = "%repu% %faction% reputation";

    public static string GoodsPostfix = " goods";
    public static string EquipmentPostfix = " equipment";
    public static string GearPostfix = " gear";
    public static string ItemPostfix = " item";
    public static string LeaderPerkPostfix = " perk";
}
