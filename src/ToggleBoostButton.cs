/*
 * Wraps a UI Button as a two-state toggle: the holder's "Inactive" and "Active" children swap
 * visibility, and optional "Shadow" and "Name" children follow the same state. Either constructor
 * clears the Button's listeners and binds a plain callback or one that receives the stored
 * integer, then Initialize caches the children, shows the unpressed state and enables the button.
 * Clicks run the callback only while enabled and never change the pressed look; callers set it
 * through Pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToggleBoostButton
{
    private Action clickfunc;
    private Action<int> clickfuncInteger;

    private int intParam;

    private GameObject holder;
    private Button button;
    private GameObject inactive;
    private GameObject active;
    private GameObject shadow;

    private TextMeshProUGUI name;

    private string inactiveText;
    private string activeText;

    /// <summary>
    /// Mirrors Button.interactable, and OnClick and OnClickIntegerParam check it, so a click that
    /// still reaches the handler while disabled does nothing.
    /// </summary>
    private bool enabled;

    public ToggleBoostButton(Action<int> clickfunc, int intParam, GameObject holder, string inactiveText = null, string activeText = null)
    {
        this.intParam = intParam;
        this.clickfuncInteger = clickfunc;

        this.button = holder.GetComponent<Button>();
        // Clearing listeners first means wrapping the same holder again replaces callbacks instead
        // of stacking them, including any wired in the Inspector.
        this.button.onClick.RemoveAllListeners();
        this.button.onClick.AddListener(() => OnClickIntegerParam());

        Initialize(holder, inactiveText, activeText);
    }

    public ToggleBoostButton(Action clickfunc, GameObject holder, string inactiveText = null, string activeText = null)
    {
        this.clickfunc = clickfunc;

        this.button = holder.GetComponent<Button>();
        this.button.onClick.RemoveAllListeners();
        this.button.onClick.AddListener(() => OnClick());

        Initialize(holder, inactiveText, activeText);
    }

    private void Initialize(GameObject holder, string inactiveText, string activeText)
    {
        this.holder = holder;
        this.inactiveText = inactiveText;
        // With only inactiveText given, both states show the same label; with neither given,
        // Pressed leaves the label text as it is.
        this.activeText = activeText ?? inactiveText;

        // Inactive and Active children are required: if either is missing, Find returns null and
        // reading .gameObject throws. Shadow and Name are optional.
        inactive = this.button.gameObject.transform.Find("Inactive").gameObject;
        active = this.button.gameObject.transform.Find("Active").gameObject;
        if (this.button.gameObject.transform.Find("Shadow")) shadow = this.button.gameObject.transform.Find("Shadow").gameObject;
        if (this.button.gameObject.transform.Find("Name")) name = this.button.gameObject.transform.Find("Name").GetComponent<TextMeshProUGUI>();

        Pressed(false);
        Enable();
    }

    public void Pressed(bool pressed = true)
    {
        inactive.SetActive(!pressed);
        active.SetActive(pressed);
        if (shadow) shadow.SetActive(pressed);
        if (activeText != null && inactiveText != null) this.name.text = pressed ? activeText : inactiveText;
        if (name) name.color = pressed ? new Color(0.560f, 0.41f, 0.06f) : new Color(0.85f, 0.8f, 0.69f);
    }

    public void Show(bool show = true)
    {
        this.button.gameObject.SetActive(show);
    }

    public void Enable(bool enable = true)
    {
        this.enabled = enable;
        this.button.interactable = enable;
        // The holder must carry a CanvasGroup; disabling dims the whole holder to 40% opacity.
        holder.GetComponent<CanvasGroup>().alpha = enable ? 1f : 0.4f;
    }

    public int GetValue()
    {
        return intParam;
    }

    private void OnClick()
    {
        if (this.enabled) this.clickfunc();
    }

    private void OnClickIntegerParam()
    {
        if (this.enabled) this.clickfuncInteger(intParam);
    }

}
