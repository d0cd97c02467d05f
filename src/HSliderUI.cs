/*
 * Spawns a horizontal slider prefab under a parent and lets the user move its pin by dragging it
 * or clicking the bar. Initialize must run before the first Update, which relies on the instance
 * and canvas it sets up. The pin is held in two forms: sliderPosition, in canvas units centred on
 * zero, and position, from 0 to 1. UpdateSliderPosition keeps the two in step, reports user moves
 * to valuefunc and keeps the value label visible for one second. GetPinValue maps position into
 * the integer range.
 */
using UnityEngine;
using TMPro;
using System;

public class HSliderUI : MonoBehaviour
{
	private GameObject prefab;
	private GameObject instance;
	private Canvas canvas;
	private GameObject holder;
	private GameObject sliderBar;
	private GameObject sliderPin;
	private TextMeshProUGUI labelText;
	private TextMeshProUGUI valueText;

	private bool enabledrag;
	private bool visible;
	private bool drag;

	private Action<float> valuefunc;
	private int minValue;
	private int maxValue;

	private Vector2 dragMouse;
	private float dragSlider;

	/// <summary>
	/// sliderPosition is bounded by half of sliderLength on each side.
	/// </summary>
	private float sliderPosition; // <-0.5 * width, 0.5 * width>
	private float sliderLength;
	private float position; // <0,1> is pin position

	/// <summary>
	/// updatePinTime is the Time.time until which the value label stays shown.
	/// </summary>
	private float updatePinTime;

	private void Awake()
	{
	}

	private void LoadResources()
	{
		prefab = Resources.Load("UI/Prefab/HSlider") as GameObject;
	}

	private void FindComponents()
	{
		holder = instance.transform.Find("Holder").gameObject;
		labelText = holder.transform.Find("Text").GetComponent<TextMeshProUGUI>();
		sliderBar = holder.transform.Find("SliderBar").gameObject;
		sliderPin = sliderBar.transform.Find("SliderPin").gameObject;
		valueText = sliderPin.transform.Find("Value").GetComponent<TextMeshProUGUI>();
		valueText.gameObject.SetActive(false);

		const float sliderWidthUsage = 0.7f;
		// Only 70% of the bar width is pin travel: a bar 400 units wide gives a length of 280, so
		// the pin spans -140 to 140.
		sliderLength = (sliderWidthUsage * (sliderBar.GetComponent<RectTransform>()).sizeDelta.x);
	}

	/// <summary>
	/// Components must be found before SetPosition runs, because it needs sliderLength. The initial
	/// SetPosition does not call valuefunc.
	/// </summary>
	public void Initialize(GameObject parent, Action<float> valuefunc = null, float position = 0.5f, int minValue = 0, int maxValue = 100)
	{
		this.valuefunc = valuefunc;

		LoadResources();
		instance = Instantiate(prefab) as GameObject;
		canvas = instance.GetComponent<Canvas>();
		FindComponents();
		Visible(true);
		Enable(true);

		labelText.gameObject.SetActive(false);

		instance.transform.SetParent(parent.transform);
		// The local position and scale are reset after parenting so the prefab sits at the
		// parent's origin at unit scale.
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;

		SetValueRange(minValue, maxValue);
		SetPosition(position);
	}

	public delegate string DisplayFunction(float value);
	public DisplayFunction CustomLabelFunction = null;

	public void SetLabel(string text)
	{
		labelText.text = text;
		labelText.gameObject.SetActive(true);
	}

	public void SetValueRange(int min = 0, int max = 100)
	{
		minValue = min;
		maxValue = max;
	}

	public void SetPosition(float pos) //<0,1>
	{
		position = Mathf.Clamp(pos, 0f, 1f);
		// Converts to canvas units; for example, pos 0.25 with a length of 280 gives (0.25 - 0.5)
		// * 280 = -70.
		sliderPosition = (position - 0.5f) * sliderLength;
		UpdateSliderPosition(true);
	}

	public int GetPinValue() //(minValue,maxValue)
	{
		// For example, a range of 10 to 50 at position 0.25 gives Lerp = 20.
		return Mathf.RoundToInt(Mathf.Lerp(minValue, maxValue, position));
	}

	public float GetPinPosition() //<0,1>
	{
		return position;
	}

	public void Visible(bool visible = true)
	{
		this.visible = visible;
		holder.SetActive(visible);
	}

	public void Enable(bool enabledrag = true)
	{
		this.enabledrag = enabledrag;
	}

	public bool IsEnabled()
	{
		return enabledrag;
	}

	public bool IsVisible()
	{
		return visible;
	}

	private void DragPin()
	{
		if (!enabledrag)
			return;
		if (!visible)
			return;

		// A drag starts only on the press frame. The pin is tested before the bar, so grabbing the
		// pin does not make it jump.
		if (Input.GetMouseButtonDown(0))
		{
			bool mouse_over_pin = Game.game.IsMouseOverUI(instance, sliderPin);
			bool mouse_over_bar = Game.game.IsMouseOverUI(instance, sliderBar);
			if (mouse_over_pin && !drag)
			{
				Game.game.sound.ClickSfx();
				drag = true;
				dragMouse = Input.mousePosition;
				dragSlider = sliderPosition;
			}
			else if (mouse_over_bar && !drag)
			{
				Game.game.sound.ClickSfx();
				// A click on the bar moves the pin there: the screen offset from the bar's
				// transform is divided by scaleFactor to get canvas units, and a drag then
				// continues from that point.
				float mousePin = Input.mousePosition.x - sliderBar.transform.position.x;
				sliderPosition = (mousePin / canvas.scaleFactor);
				UpdateSliderPosition();
				drag = true;
				dragMouse = Input.mousePosition;
				dragSlider = sliderPosition;
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			drag = false;
		}
	}

	private void Update()
	{
		DragPin();
		if (drag)
		{
			// The slider is rebuilt from the total mouse movement since the press, so no per-frame
			// error builds up: starting at 20, a move of 60 pixels at scaleFactor 2 gives 50.
			float deltaX = Input.mousePosition.x - dragMouse.x;
			sliderPosition = dragSlider + (deltaX / canvas.scaleFactor);
			UpdateSliderPosition();
		}
		ShowPinValue();
	}

	private void UpdateSliderPosition(bool fromSetPosition = false)
	{
		// The pin is clamped to the track and then normalised, so -140 maps to 0 and 140 maps to 1
		// when the length is 280.
		sliderPosition = Mathf.Clamp(sliderPosition, -0.5f * sliderLength, 0.5f * sliderLength);
		position = Mathf.Clamp(sliderPosition / sliderLength + 0.5f, 0f, 1f);

		sliderPin.transform.localPosition = new Vector3(sliderPosition, sliderPin.transform.localPosition.y, 0f);
		// valuefunc receives the normalised position, not the integer pin value.
		if (valuefunc != null && !fromSetPosition)
			valuefunc(GetPinPosition());
		// Only user moves extend the label's one-second display; SetPosition leaves the timer
		// alone.
		if(!fromSetPosition)
			updatePinTime = Time.time + 1;
		ShowPinValue();
	}

	private void ShowPinValue()
	{
		bool showPinValue = Time.time < updatePinTime;
		valueText.gameObject.SetActive(showPinValue);
		if (showPinValue)
		{
			if (CustomLabelFunction != null)
			{
				// CustomLabelFunction receives the normalised position, and when it is set it
				// replaces the integer display.
				valueText.text = (CustomLabelFunction(GetPinPosition()));
			}
			else { 
				valueText.text = "" + GetPinValue();
			}
		}
	}

	public void Kill()
	{
		// Destroys both the spawned prefab and this component.
		Destroy(instance);
		Destroy(this);
	}
}
