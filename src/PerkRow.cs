/*
 * Wraps a text field; Update sets it, clearing it when called without text.
 */
using TMPro;
using UnityEngine;

public class PerkRow
{
	public PerkRow(TextMeshProUGUI prop)
	{
		this.prop = prop;
	}

	public void Update(string p = "")
	{
		this.prop.text = p;
	}

	public TextMeshProUGUI prop;
	public string tooltiplink;
}
