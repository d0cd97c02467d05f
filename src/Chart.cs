/*
 * Data and widgets for the chart screen. POI and ChartRegion pair a map node or region with its
 * objects and codex entry, and PoiImage and RegionPOIImage load their sprites. POIBox builds the
 * info panel for a point from a prefab by looking up children by name, then wires its buttons to
 * ChartUI handlers. Its notes button opens either an inline notes panel or the book's notes page,
 * depending on the selected point.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Random = System.Random;

public class POI
{
	public Node node;
	public GameObject textHolder;
	public GameObject iconHolder;
	public GameObject go;
	public TextMeshProUGUI text;
	public Button button;
	public Image icon;
	public CodexEntry codex;
	public bool picked;
	public bool unknown;
	public bool visible;
}

public class ChartRegion
{
	public Region region;
	public GameObject go;
	public GameObject textGO;
	public TextMeshProUGUI text;
	public CodexEntry codex;
	public bool visible;
}

public class RegionPOIImage
{
	public Sprite normal;

	public RegionPOIImage() { normal = Game.LoadSprite("Chart/", "region"); }
}

public class PoiImage
{
	public Sprite normal;
	public Sprite picked;
	public Sprite marked;
	public SettlementType settlement;
	public POIType poi;

	/// <summary>
	/// Sprites are loaded from the Normal, Picked and Marked folders, keyed by the enum name. Only
	/// settlement or poi is set, and the other keeps its default value.
	/// </summary>
	public PoiImage(SettlementType settlement)
	{
		normal = Game.LoadSprite("Chart/POI/Normal/", settlement.ToString());
		picked = Game.LoadSprite("Chart/POI/Picked/", settlement.ToString());
		marked = Game.LoadSprite("Chart/POI/Marked/", settlement.ToString());
		this.settlement = settlement;
	}
	
	public PoiImage(POIType poi)
	{
		normal = Game.LoadSprite("Chart/POI/Normal/", poi.ToString());
		picked = Game.LoadSprite("Chart/POI/Picked/", poi.ToString());
		marked = Game.LoadSprite("Chart/POI/Marked/", poi.ToString());
		this.poi = poi;
	}
}

public class POIBox
{
	public GameObject holder;
	public GameObject back;
	public NotesUI notesUI;
	public Image factionIcon;
	public Image factionBase;
	public Image scrollIcon;
	public Image taskIcon;
	public Image icon;
	public Image flag;
	public TextMeshProUGUI name;
	public TextMeshProUGUI type;
	public TextMeshProUGUI info;
	public TextMeshProUGUI cornerIcons;

	public ButtonUI buttonBook;
	public ButtonUI buttonHistory;
	public ButtonUI buttonMark;
	public Button buttonNotes;

	/// <summary>
	/// Child names must match the prefab exactly, because Find returns null for a missing child and
	/// the chained call then throws. The holder and the optional icons start hidden.
	/// </summary>
	public POIBox(ChartUI chartui, GameObject instance, Tooltip tooltip)
	{
		holder = instance.transform.Find("Holder").gameObject;
		holder.SetActive(false);
		back = holder.transform.Find("Back").gameObject;
		icon = back.transform.Find("Icon").gameObject.GetComponent<Image>();
		factionBase = back.transform.Find("FactionBase").gameObject.GetComponent<Image>();
		factionIcon = back.transform.Find("FactionIcon").gameObject.GetComponent<Image>();
		scrollIcon = back.transform.Find("ScrollIcon").gameObject.GetComponent<Image>();
		taskIcon = back.transform.Find("TaskIcon").gameObject.GetComponent<Image>();
		flag = back.transform.Find("Flag").gameObject.GetComponent<Image>();
		name = back.transform.Find("Name").gameObject.GetComponent<TextMeshProUGUI>();
		type = back.transform.Find("Type").gameObject.GetComponent<TextMeshProUGUI>();
		info = back.transform.Find("Info").gameObject.GetComponent<TextMeshProUGUI>();
		cornerIcons = back.transform.Find("CornerIcons").gameObject.GetComponent<TextMeshProUGUI>();
		icon.gameObject.SetActive(false);
		factionBase.gameObject.SetActive(false);
		factionIcon.gameObject.SetActive(false);
		scrollIcon.gameObject.SetActive(false);
		taskIcon.gameObject.SetActive(false);

		// Each button gets a ChartUI click handler, a chart tooltip, and a separate tooltip that
		// is shown while the button is disabled.
		buttonBook = back.transform.Find("BtnBook").GetComponent<ButtonUI>();
		buttonBook.SetClickMethod(chartui.POIBoxBookClick);
		buttonBook.InitializeTooltip("chart", false);
		buttonBook.UpdateTooltip(Tooltip.GetDescription("ChartCodex"));
		buttonBook.UpdateInactiveTooltip(Tooltip.GetDescription("ChartCodexDisabled"));

		buttonHistory = back.transform.Find("BtnHistory").GetComponent<ButtonUI>();
		buttonHistory.SetClickMethod(chartui.POIBoxHistoryClick);
		buttonHistory.InitializeTooltip("chart", false);
		buttonHistory.UpdateTooltip(Tooltip.GetDescription("ChartHistory"));
		buttonHistory.UpdateInactiveTooltip(Tooltip.GetDescription("ChartHistoryDisabled"));

		buttonMark = back.transform.Find("BtnMark").GetComponent<ButtonUI>();
		buttonMark.SetClickMethod(chartui.POIBoxMarkClick);
		// Unlike the book and history buttons, the mark button is put in toggle mode.
		buttonMark.SetToggleMode(true);
		buttonMark.InitializeTooltip("chart", false);
		buttonMark.UpdateTooltip(Tooltip.GetDescription("ChartMark"));
		buttonMark.UpdateInactiveTooltip(Tooltip.GetDescription("ChartMarkDisabled"));

		// NotesUI is looked up from the instance root, not under Back.
		notesUI = instance.transform.Find("NotesUI").GetComponent<NotesUI>();
		notesUI.SetTooltip(tooltip);

		buttonNotes = back.transform.Find("ButtonNotes").GetComponent<Button>();
		UpdateNotesButton();
	}
	
	public void UpdateNotesButton()
	{
		// Clearing the listeners first keeps repeated calls from stacking handlers, so one click
		// runs one action.
		buttonNotes.onClick.RemoveAllListeners();
		buttonNotes.onClick.AddListener(() =>
		{
			// SelectedPOI must be set before a click. If it is a POI, the inline notes panel
			// opens; anything else opens the book's notes page.
			if (notesUI.SelectedPOI.IsPOI())
				notesUI.gameObject.SetActive(true);
			else
				Game.game.caravan.OpenBookUI(BookType.Notes);
		});
	}
}
