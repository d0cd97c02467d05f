using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's button over the engine's Button on the same object: a click method (plain, with a
/// parameter, or a second one for a click that selects), an optional title, a selected look
/// ("Selected" child, or "Check" in checkbox mode) and a tooltip that follows the enabled and
/// selected states. In toggle mode a click flips the selection; buttons that share a group act as
/// radio buttons.
/// </summary>
public class ButtonUI : MonoBehaviour
{
	public static Game game;

	/// <summary>
	/// Every live button registers here, so selecting one can clear the rest of its group.
	/// </summary>
	private static List<ButtonUI> pool = new List<ButtonUI>();
	private static int tooltipUniqueID = 0;

	private static readonly Color enabledColor = new Color(0.8509804f, 0.80784315f, 0.7372549f, 1f);
	private static readonly Color disabledColor = new Color(0.4980392f, 0.2941177f, 0.01176471f, 0.5f);

	private Button button;
	private TextMeshProUGUI title;
	private GameObject selectedGO;
	private GameObject checkGO;

	private Action clickMethod;
	private Action selectedClickMethod;
	private object param;

	private bool enableclick = true;
	private bool visible = true;
	private bool selected;
	private bool toggleMode;
	private string toggleGroup;
	private bool checkBoxMode;
	private bool titleColoring = true;

	private Tooltip tooltip;
	private string tooltipLink;
	private string tooltipText = "";
	private string inactiveTooltipText;
	private string selectedTooltipText;

	void Awake()
	{
		pool.Add(this);
		FindComponents();
		Refresh();
	}

	void OnDestroy()
	{
		pool.Remove(this);
	}

	/// <summary>
	/// Also run from the setters, because a button on an inactive object gets no Awake before its
	/// screen sets it up.
	/// </summary>
	private void FindComponents()
	{
		if (button)
			return;
		button = GetComponent<Button>();
		title = GetComponentInChildren<TextMeshProUGUI>(true);
		Transform t = transform.Find("Selected");
		if (t) selectedGO = t.gameObject;
		t = transform.Find("Check");
		if (t) checkGO = t.gameObject;
		button.onClick.AddListener(Click);
	}

	public void SetClickMethod(Action clickMethod)
	{
		this.clickMethod = clickMethod;
		param = null;
	}

	/// <summary>
	/// The click passes param, e.g. the row or the value the button stands for.
	/// </summary>
	public void SetClickMethod<T>(Action<T> clickMethod, T param)
	{
		this.clickMethod = () => clickMethod(param);
		this.param = param;
	}

	public void SetClickMethod<T1, T2>(Action<T1, T2> clickMethod, T1 param, T2 param2)
	{
		this.clickMethod = () => clickMethod(param, param2);
		this.param = param;
	}

	/// <summary>
	/// In toggle mode, a click that leaves the button selected calls this one instead.
	/// </summary>
	public void SetSelectedClickMethod(Action clickMethod)
	{
		selectedClickMethod = clickMethod;
	}

	public int GetIntParam()
	{
		return (int)param;
	}

	/// <summary>
	/// With a group, a click always selects and clears the others of the group; without one it
	/// flips the selection.
	/// </summary>
	public void SetToggleMode(bool toggle, string group = null)
	{
		toggleMode = toggle;
		toggleGroup = group;
	}

	public void SetCheckBoxMode()
	{
		checkBoxMode = true;
		Refresh();
	}

	public void EnableTitleColoring(bool enable = true)
	{
		titleColoring = enable;
		Refresh();
	}

	public void SetTitle(string text)
	{
		FindComponents();
		if (title) title.text = text;
	}

	public void Enable(bool enable = true)
	{
		enableclick = enable;
		Refresh();
	}

	public bool IsEnabled()
	{
		return enableclick;
	}

	public void Visible(bool visible = true)
	{
		this.visible = visible;
		gameObject.SetActive(visible);
	}

	public bool IsVisible()
	{
		return visible;
	}

	/// <summary>
	/// A disabled button is never selected, so Select(true) on it returns false.
	/// </summary>
	public bool Select(bool select = true)
	{
		selected = select && enableclick;
		if (selected && toggleGroup != null)
		{
			foreach (ButtonUI other in pool)
			{
				if (other != this && other.selected && other.toggleGroup == toggleGroup)
				{
					other.selected = false;
					other.Refresh();
				}
			}
		}
		Refresh();
		return selected;
	}

	public bool IsSelected()
	{
		return selected;
	}

	public void InitializeTooltip(string page, bool fixtooltip = false)
	{
		FindComponents();
		if (!tooltip)
		{
			tooltipUniqueID++;
			tooltipLink = page + "ButtonTLink" + tooltipUniqueID;
			tooltip = gameObject.AddComponent<Tooltip>();
			tooltip.useScaleFactor = true;
		}
		tooltip.AddLink(page, tooltipLink, "", gameObject, button.gameObject, fixtooltip);
		Refresh();
	}

	public void UpdateTooltip(string text)
	{
		tooltipText = text;
		Refresh();
	}

	/// <summary>
	/// Shown instead while the button is disabled; until set, the disabled button keeps the normal text.
	/// </summary>
	public void UpdateInactiveTooltip(string text)
	{
		inactiveTooltipText = text;
		Refresh();
	}

	public void UpdateSelectedTooltip(string text)
	{
		selectedTooltipText = text;
		Refresh();
	}

	/// <summary>
	/// Applies the enabled, selected and tooltip state to the parts.
	/// </summary>
	public void Refresh()
	{
		FindComponents();
		button.interactable = enableclick;
		if (title && titleColoring) title.color = enableclick ? enabledColor : disabledColor;
		if (selectedGO) selectedGO.SetActive(selected && !checkBoxMode);
		if (checkGO) checkGO.SetActive(selected && checkBoxMode);
		if (tooltip)
		{
			string text = tooltipText;
			if (!enableclick && inactiveTooltipText != null) text = inactiveTooltipText;
			else if (selected && selectedTooltipText != null) text = selectedTooltipText;
			tooltip.UpdateLink(tooltipLink, text);
		}
	}

	private void Click()
	{
		if (!enableclick || !visible)
			return;

		// The screens redraw their button states after a click, as after a key.
		game.caravan.InvalidateUI();
		if (toggleMode)
			Select(toggleGroup != null || !selected);

		if (toggleMode && selected && selectedClickMethod != null)
			selectedClickMethod();
		else if (clickMethod != null)
			clickMethod();
	}
}
