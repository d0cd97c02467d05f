/*
 * Wraps a trade button and price label found under holder. A click calls clickfunc with this box's
 * fixed index, but only while the box is enabled. Enable switches interactivity, text colour and
 * button alpha together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TradeBox
{
	bool enabled;
	System.Action<int> clickfunc;
	int clickidx;
	public Button button;
	TextMeshProUGUI text;
	Color buttonColor;
	public TextMeshProUGUI price;

	public TradeBox(GameObject holder, System.Action<int> clickfunc, int clickidx)
	{
		price = holder.transform.Find("Price").gameObject.GetComponent<TextMeshProUGUI>();
		button = holder.transform.Find("Button").gameObject.GetComponent<Button>();
		// Clears runtime listeners first, so reusing the same holder does not stack several click
		// callbacks.
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => Click());
		text = holder.transform.Find("Button/Text").gameObject.GetComponent<TextMeshProUGUI>();
		// The button's starting colour is captured once, so Enable can change only the alpha and
		// keep the original RGB.
		buttonColor = holder.transform.Find("Button").gameObject.GetComponent<Image>().color;

		this.clickfunc = clickfunc;
		this.clickidx = clickidx;
		Enable();
	}

	void Click()
	{
		// The flag is checked in addition to button.interactable, so a click that still arrives
		// while disabled is ignored.
		if (enabled)
		{
			clickfunc(clickidx);
		}
	}

	public void Enable(bool enabled = true)
	{
		this.enabled = enabled;
		button.interactable = enabled;
		text.color = enabled ? new Color(0.8509804f, 0.80784315f, 0.7372549f, 1f) : new Color(0.4980392f, 0.2941177f, 0.01176471f, 0.5f);
		button.gameObject.GetComponent<Image>().color = new Color(buttonColor.r, buttonColor.g, buttonColor.b, enabled ? 1f : 0.7f);
	}

	public void SetTitle(string title)
	{
		text.text = title;
	}
}
