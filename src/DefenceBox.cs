/*
 * Holds the widgets of a defence choice panel: a title, a description and a list of buttons. Each
 * DefenceButton keeps three flags (selected, enabled, warn). Every setter stores its flag and then
 * redraws the whole button from all three, so callers may set them in any order.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class DefenceBox
{
    public List<DefenceButton> buttons;
    public TextMeshProUGUI description;
    public TextMeshProUGUI title;

    public DefenceBox()
    {
        buttons = new List<DefenceButton>();
    }
}

public class DefenceButton
{
    public Button button;
    public GameObject image;
    public GameObject border;
    public GameObject activeBorder;
    public GameObject warnBorder;
    public GameObject activeShadow;
    public GameObject activeCheck;

    /// <summary>
    /// Colour of the border Image when the button was built. Refresh keeps it so it can restore the
    /// colour after showing the 0.2-alpha dimmed version.
    /// </summary>
    private Color borderColor;

    private bool selected;
    private bool enabled;
    private bool warn;

	public DefenceButton(Button button, GameObject image, GameObject border, GameObject activeBorder, GameObject warnBorder, GameObject activeShadow, GameObject activeCheck, bool select)
	{
        this.button = button;
        this.image = image;
        this.border = border;
        this.borderColor = border.GetComponent<Image>().color;
        this.activeBorder = activeBorder;
        this.warnBorder = warnBorder;
        this.activeShadow = activeShadow;
        this.activeCheck = activeCheck;

        // This runs before any Enable call and enabled is still false, so a new button is drawn as
        // disabled until Enable(true) is called.
        Select(select);
    }

    public void Select(bool select)
    {
        selected = select;
        Refresh();
    }

    public void Enable(bool enable)
    {
        enabled = enable;
        Refresh();
    }

    public void Warn(bool warn)
    {
        this.warn = warn;
        Refresh();
    }

    private void Refresh()
    {
        Color alpha = new Color(1f, 1f, 1f, 0.4f);
        Color disabled = new Color(1f, 1f, 1f, 0.2f);
        Color transparent = new Color(borderColor.r, borderColor.g, borderColor.b, 0.2f);
        Color white = Color.white;
        
        // An enabled and selected button dims the icon to 0.4 alpha and an enabled one alone
        // leaves it white. A disabled one fades it to 0.2 whatever the selection.
        image.GetComponent<Image>().color = enabled ? (selected ? alpha : white) : disabled;
        border.GetComponent<Image>().color = enabled ? borderColor : transparent;

        // The plain border is hidden whenever the button is selected, even when disabled. The
        // active border, shadow and check also need enabled.
        border.SetActive(!selected);
        activeBorder.SetActive(selected && enabled);
        warnBorder.SetActive(enabled && warn);
        activeShadow.SetActive(selected && enabled);
        activeCheck.SetActive(selected && enabled);
    }
}
