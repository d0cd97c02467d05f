/*
 * Turns a UI Button into a two-state toggle whose "Inactive" and "Active" children swap on
 * Pressed, with optional "Shadow" and "Name" children following. A constructor clears the Button's
 * listeners, binds either a plain callback or one given the stored integer, then Initialize caches
 * the children and starts the toggle unpressed and enabled. Each accepted click runs the callback
 * and then asks the game's caravan to invalidate its UI. The Button and holder are exposed for
 * callers that need to reach them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToggleButton
{
    private Action clickfunc;
    private Action<int> clickfuncInteger;

    private int intParam;

    private GameObject holder;
    public Button button;
    private GameObject inactive;
    private GameObject active;
    private GameObject shadow;

    private TextMeshProUGUI name;

    private string inactiveText;
    private string activeText;

    private bool enabled;

    /// <summary>
    /// The same intParam is passed back on every click and is also returned by GetValue, so one
    /// handler can serve several buttons told apart by their value.
    /// </summary>
    public ToggleButton(Action<int> clickfunc, int intParam, GameObject holder, string inactiveText = null, string activeText = null)
    {
        this.intParam = intParam;
        this.clickfuncInteger = clickfunc;

        this.button = holder.GetComponent<Button>();
        this.button.onClick.RemoveAllListeners();
        this.button.onClick.AddListener(() => OnClickIntegerParam());

        Initialize(holder, inactiveText, activeText);
    }

    public ToggleButton(Action clickfunc, GameObject holder, string inactiveText = null, string activeText = null)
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
        // A null activeText falls back to inactiveText; Pressed changes the label only when both
        // end up non-null.
        this.activeText = activeText ?? inactiveText;

        // Missing Inactive or Active children make Find return null and this line throw; Shadow
        // and Name are checked first and may be absent.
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
        this.button.interactable = this.enabled;
        // A disabled toggle fades the holder's CanvasGroup to alpha 0.4; the holder must have a
        // CanvasGroup or this throws.
        holder.GetComponent<CanvasGroup>().alpha = this.enabled ? 1f : 0.4f;
    }

    public int GetValue()
    {
        return intParam;
    }

    public GameObject GetHolder()
    {
        return holder;
    }

    private void OnClick()
    {
        if (this.enabled)
        {
            this.clickfunc();
            // Runs after the callback so the caravan's UI refresh reflects whatever the callback
            // changed; disabled clicks skip both.
            Game.game.caravan.InvalidateUI();
        }
    }

    private void OnClickIntegerParam()
    {
        if (this.enabled)
        {
            this.clickfuncInteger(intParam);
            Game.game.caravan.InvalidateUI();
        }
    }

}
