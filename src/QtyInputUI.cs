/*
 * Wraps a TMP input field and minus/plus buttons that edit an integer quantity limited to a min
 * and max. The field's text is the only stored value, and GetQty parses it each time it is needed.
 * Awake finds the children and registers the field listeners. Start sets the range to 0 through
 * Int32.MaxValue, which replaces any SetMin or SetMax made before it. Update refreshes the
 * buttons' enabled states every frame.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QtyInputUI : MonoBehaviour
{
	public static Game game;

	private GameObject holder;
	public ButtonUI buttonMinus;
	public ButtonUI buttonPlus;
	System.Action<int> submitMethod;
	TMP_InputField qtyInput;

	private int min;
	private int max;
	private bool visible;
	private bool selected;
	private bool clickenabled;
	private bool minEnabled;
	private bool maxEnabled;
	private System.Action clickMethod;
	private System.Action clickMethodMinus;
	private System.Action clickMethodPlus;
	/// <summary>
	/// methodIntParam is the fixed argument passed to clickMethodInteger.
	/// </summary>
	private System.Action<int> clickMethodInteger; int methodIntParam;
	
	void Awake() {
		visible = true;
		minEnabled = true;
		maxEnabled = true;
		clickenabled = true;
		FindComponents();
	}

	void Start() {
		SetMin(0);
		SetMax(Int32.MaxValue);
	}

	void FindComponents()
	{
		holder = transform.Find("Holder").gameObject;
        qtyInput = holder.transform.Find("InputField").GetComponent<TMP_InputField>();
		// QtySubmit listens to both submit and value change, so each edit is parsed, clamped and
		// reported to submitMethod.
		qtyInput.onSubmit.AddListener(QtySubmit);
		qtyInput.onValueChanged.AddListener(QtySubmit);
		qtyInput.onSelect.AddListener(QtyOnSelect);
		qtyInput.onDeselect.AddListener(QtyOnDeselect);
		qtyInput.onValueChanged.AddListener(QtyOnValueChange);

        buttonMinus = holder.transform.Find("ButtonMinus").GetComponent<ButtonUI>();
        buttonMinus.SetClickMethod(ClickMinus);
        
		buttonPlus = holder.transform.Find("ButtonPlus").GetComponent<ButtonUI>();
        buttonPlus.SetClickMethod(ClickPlus);
	}

    private void ClickMinus()
    {
		int qty = GetQty();
		--qty;
		// A minus at the minimum does not change the value: with min 0 and a value of 0, -1 clamps
		// back to 0.
		Clamp(ref qty);
		// Setting the text raises onValueChanged, so QtySubmit also reports the new value to
		// submitMethod.
		qtyInput.text = qty.ToString();
		// Only one general callback runs, and the parameterless one takes precedence; the
		// minus-specific callback then runs as well.
		if (clickMethod != null)
			clickMethod();
        else if (clickMethodInteger != null)
			clickMethodInteger(methodIntParam);
		if (clickMethodMinus != null)
			clickMethodMinus();
    }

    private void ClickPlus()
    {
		int qty = GetQty();
		++qty;
		Clamp(ref qty);
		qtyInput.text = qty.ToString();
		if (clickMethod != null)
			clickMethod();
		else if (clickMethodInteger != null)
			clickMethodInteger(methodIntParam);
		if (clickMethodPlus != null)
			clickMethodPlus();
    }

	public void Visible(bool visible)
	{
		this.visible = visible;
	}

	public void Enable(bool clickenabled = true)
	{
		this.clickenabled = clickenabled;
	}

	private void ActivateField(bool activate)
	{
		// The field is activated only while clicks are enabled; otherwise even a select
		// deactivates it.
		if (clickenabled && activate)
		{
			qtyInput.ActivateInputField();
		}
		else
		{
            qtyInput.DeactivateInputField();
		}
	}

	public void EnableMinButton(bool minEnabled)
	{
		this.minEnabled = minEnabled;
	}

	public void EnableMaxButton(bool maxEnabled)
	{
		this.maxEnabled = maxEnabled;
	}

	private void Clamp(ref int val)
	{
		val = Mathf.Clamp(val, min, max);
	}

	public void SetMin(int min)
	{
		this.min = min;
	}

	public void SetMax(int max)
	{
		this.max = max;
	}

	public void SetClickMethod(System.Action clickMethod)
    {
		this.clickMethod = clickMethod;
    }

	public void SetClickMethodMinus(System.Action clickMethod)
	{
		this.clickMethodMinus = clickMethod;
	}
	public void SetClickMethodPlus(System.Action clickMethod)
	{
		this.clickMethodPlus = clickMethod;
	}

	public void SetClickMethod(System.Action<int> clickMethod, int param)
	{
		this.clickMethodInteger = clickMethod;
		this.methodIntParam = param;
	}

	public void SetSubmitMethod(System.Action<int> submitMethod)
	{
		this.submitMethod = submitMethod;
	}

	private void QtySubmit(string text)
	{
		int x;
		// A failed parse leaves x at 0, so "abc" becomes the clamped 0. Empty text stays empty,
		// but submitMethod still receives the clamped value, for example 1 when min is 1.
		int.TryParse(text, out x);
		Clamp(ref x);
		qtyInput.text = (text.Length > 0) ? x.ToString() : "";
		if (submitMethod != null)
			submitMethod(x);
	}

	public int GetQty()
	{
		int x;
		// Returns 0 for empty or non-numeric text, without clamping.
		int.TryParse(qtyInput.text, out x);
		return x;
	}

	public void SetQty(int qty)
	{
		int x = qty;
		Clamp(ref x);
		qtyInput.text = x.ToString();
		if (submitMethod != null)
			submitMethod(x);
	}

	private void QtyOnSelect(string text)
	{
		selected = true;
		ActivateField(true);
	}

	private void QtyOnDeselect(string text)
	{
		selected = false;
		// Text made only of whitespace is cleared when the field loses focus.
		if (text.Trim() == "")
			qtyInput.text = "";
		ActivateField(false);
	}

	private void QtyOnValueChange(string text)
	{}



	public bool IsSelected()
	{
		return selected;
	}

	public bool IsEmpty()
	{
		return qtyInput.text.Trim().Length == 0;
	}

	private void Click()
    {
        game.sound.ClickSfx();
    }

	void Update()
	{
		// The holder's visibility follows the visible flag each frame; while hidden, the button
		// states are not updated.
		holder.SetActive(visible);
		if (!visible)
			return;

		int val = GetQty();
		// Each button needs clicks enabled, its own flag, and room to move the value.
		buttonMinus.Enable(clickenabled && minEnabled && val > min);
		buttonPlus.Enable(clickenabled && maxEnabled && val < max);
	}
}
