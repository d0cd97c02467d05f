/*
 * Drives a circular crew selector for one property. It finds its child objects by fixed paths
 * under root, shows the caravan quantity, and keeps a selected flag that can be true only while
 * the quantity is above zero. A click invalidates the caravan UI, toggles selection if auto-toggle
 * is on, and then calls the supplied callback with the property. TooltipInitialize must run before
 * UpdateTooltip, because it sets both the tooltip and the link id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CrewCircleGeneral
{
	GameObject root;
	public GameObject holder;
	Tooltip tooltip;
	string ui;
	GameObject instance;
	Prop prop;
	int qty;
	Crew crew;
	bool selected;
	bool autoToggle;
	TextMeshProUGUI qtyValue;
	GameObject backPlayer;
	GameObject backGray;
	Image icon;
	Image iconGray;
	GameObject deselect;
	Sprite iconimg;
	Sprite icongrayimg;
	Button button;
	Action<Prop> clickMethod;

	/// <summary>
	/// Shared by all instances. Each TooltipInitialize call takes the next value, so link ids stay
	/// distinct: the first call yields "CrewCircleGeneral0", the second "CrewCircleGeneral1".
	/// </summary>
	static int circleIdxCount = 0;
	int circleIdx;
	string linkid;

	public CrewCircleGeneral(GameObject root, Prop prop, Action<Prop> clickMethod = null)
	{
		this.root = root;
		this.clickMethod = clickMethod;
		holder = root.transform.Find("Holder").gameObject;
		qtyValue = holder.transform.Find("Qty/Value").GetComponent<TextMeshProUGUI>();
		GameObject mask = holder.transform.Find("Mask").gameObject;
		backPlayer = mask.transform.Find("BackPlayer").gameObject;
		backGray = mask.transform.Find("BackGray").gameObject;
		icon = mask.transform.Find("Icon").GetComponent<Image>();
		iconGray = mask.transform.Find("IconGray").GetComponent<Image>();

		deselect = mask.transform.Find("Deselect").gameObject;
		button = mask.transform.Find("Button").GetComponent<Button>();
		button.onClick.AddListener(() => CircleClick());
		SetAutoToggle();
		// UpdateProp must run before Select, because it sets crew, whose icons Update reads.
		// Passing Prop.None here leaves crew unset when Update runs.
		UpdateProp(prop);
		Select(false);
	}

	public void Show(bool show = true)
	{
		holder.SetActive(show);
	}

	/// <summary>
	/// Passing Prop.None keeps the current property and crew and only re-reads the quantity.
	/// </summary>
	public void UpdateProp(Prop prop = Prop.None)
	{
		if (prop != Prop.None)
		{
			this.prop = prop;
			crew = Crew.FindByProperty(prop);
		}
		SetQty();
	}

	public bool Interactable { get { return button.interactable; } set { button.interactable = value; } }

	public void TooltipInitialize(Tooltip tooltip, string ui, GameObject instance, GameObject raycastObject = null)
	{
		this.tooltip = tooltip;
		this.ui = ui;
		this.instance = instance;
		circleIdx = circleIdxCount++;
		linkid = "CrewCircleGeneral" + circleIdx.ToString();
		tooltip.AddLink(ui, linkid, "", raycastObject != null ? raycastObject : root, button.gameObject);
	}

	public void UpdateTooltip(string text)
	{
		tooltip.UpdateLink(linkid, text);
	}

	public void SetAutoToggle(bool autoToggle = true)
	{
		this.autoToggle = autoToggle;
	}

	public void Select(bool sel = true)
	{
		selected = CanSelect() ? sel : false;
		Update();
	}

	bool CanSelect()
	{
		// A negative quantity also counts as unselectable. IsGray checks for exactly zero, so a
		// negative quantity shows in colour yet can't be selected.
		return qty > 0 ? true : false;
	}

	public void Toggle()
	{
		selected = !selected;
		if (!CanSelect()) selected = false;
		Update();
	}

	public bool IsSelected()
	{
		return selected;
	}

	/// <summary>
	/// int.MaxValue is a sentinel meaning "read from the caravan", so that exact quantity can't be
	/// set explicitly.
	/// </summary>
	public void SetQty(int _qty = int.MaxValue)
	{
		qty = _qty == int.MaxValue ? Game.game.caravan.GetProperty(prop) : _qty;
		Update();
	}

	public int GetQty()
	{
		return qty;
	}

	void UpdateIcon(Sprite iconimg, Sprite icongrayimg)
	{
		this.iconimg = iconimg;
		this.icongrayimg = icongrayimg;
		Game.UpdateSprite(icon, iconimg);
		Game.UpdateSprite(iconGray, icongrayimg);
	}

	void CircleClick()
	{
		Game.game.caravan.InvalidateUI();
		// Toggling happens before the callback, so the callback sees the updated selection.
		if (autoToggle) Toggle();
		if (clickMethod != null) clickMethod(prop);
	}

	bool IsGray()
	{
		return qty == 0;
	}

	void Update()
	{
		qtyValue.text = qty.ToString();
		if (!CanSelect()) selected = false;
		backPlayer.SetActive(!IsGray());
		backGray.SetActive(IsGray());
		icon.gameObject.SetActive(!IsGray());
		iconGray.gameObject.SetActive(IsGray());
		// The deselect overlay is shown whenever the circle is not selected, including when it is
		// forced off at zero quantity.
		deselect.SetActive(!selected);
		UpdateIcon(crew.GetIcon(), crew.GetIconGray());
	}
}
