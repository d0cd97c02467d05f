using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A price and one or two buttons of a mansio row ("Button", "Button2"); a button calls its
/// action only while enabled. The first button carries the row's tooltip.
/// </summary>
public class MansioTrade
{
	public TextMeshProUGUI price;
	List<Button> buttons = new List<Button>();
	List<bool> enabled = new List<bool>();
	Tooltip tooltip;
	string linkid;

	public MansioTrade(Tooltip tooltip, string linkid, GameObject instance, GameObject holder, params Action[] clicks)
	{
		this.tooltip = tooltip;
		this.linkid = linkid;
		price = holder.transform.Find("Price").GetComponent<TextMeshProUGUI>();
		for (int i = 0; i < clicks.Length; i++)
		{
			Button button = holder.transform.Find(i == 0 ? "Button" : "Button" + (i + 1)).GetComponent<Button>();
			int idx = i;
			Action click = clicks[i];
			// FindComponents runs on every Init: the button is wired anew, not once more.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => { if (enabled[idx]) click(); });
			buttons.Add(button);
			enabled.Add(true);
		}
		tooltip.AddLink("mansio", linkid, "", instance, buttons[0].gameObject, true);
	}

	/// <summary>
	/// An index past the box's buttons is ignored.
	/// </summary>
	public void Enable(bool enable, int idx)
	{
		if (idx >= buttons.Count)
			return;
		enabled[idx] = enable;
		buttons[idx].interactable = enable;
		TextMeshProUGUI text = buttons[idx].GetComponentInChildren<TextMeshProUGUI>();
		if (text) text.color = enable ? new Color(0.8509804f, 0.80784315f, 0.7372549f, 1f) : new Color(0.4980392f, 0.2941177f, 0.01176471f, 0.5f);
	}

	public void UpdateTooltip(string text)
	{
		tooltip.UpdateLink(linkid, text);
	}
}
