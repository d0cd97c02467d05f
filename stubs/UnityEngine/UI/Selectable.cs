// Stand-in for Unity UI (uGUI): the selectables (Button, Toggle, ToggleGroup, Slider, Scrollbar)
// with their state and events, as pointer events and code drive them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite selectedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		bool m_Interactable = true;
		SpriteState m_SpriteState;
		Graphic m_TargetGraphic;
		[NonSerialized] bool pointerInside, pointerDown, hasSelection;

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
				Transition();
			}
		}
		// As Awake would find it: the Image (or other graphic) on the same object.
		public Graphic targetGraphic { get { if (m_TargetGraphic == null) m_TargetGraphic = (Graphic)GetComponent<Image>() ?? GetComponent<Graphic>(); return m_TargetGraphic; } set => m_TargetGraphic = value; }
		public SpriteState spriteState { get => m_SpriteState; set { m_SpriteState = value; Transition(); } }

		/// <summary>
		/// Only this flag counts here; in Unity, a parent CanvasGroup with interactable off also
		/// makes this false.
		/// </summary>
		public virtual bool IsInteractable() => m_Interactable;

		protected override void OnEnable() { base.OnEnable(); Transition(); }
		protected override void OnDisable() { pointerInside = pointerDown = hasSelection = false; Swap(null); base.OnDisable(); }

		SelectionState State => !IsInteractable() ? SelectionState.Disabled : pointerDown ? SelectionState.Pressed : hasSelection ? SelectionState.Selected : pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
		void Transition() { if (gameObject.activeInHierarchy) DoStateTransition(State, false); }

		// The sprite swap: the target Image shows the state's sprite, or its own in the normal state.
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			// Every state swaps sprites here, whatever the transition. Unity's Selectable tints
			// colors by default and swaps sprites only in SpriteSwap mode.
			Sprite sprite = null;
			switch (state)
			{
				case SelectionState.Highlighted: sprite = m_SpriteState.highlightedSprite; break;
				case SelectionState.Pressed: sprite = m_SpriteState.pressedSprite; break;
				case SelectionState.Selected: sprite = m_SpriteState.selectedSprite; break;
				case SelectionState.Disabled: sprite = m_SpriteState.disabledSprite; break;
			}
			Swap(sprite);
		}
		void Swap(Sprite sprite) { if (targetGraphic is Image image) image.overrideSprite = sprite; }

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Any mouse button presses and selects here; Unity's Selectable ignores all but the
			// left button.
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			pointerDown = true;
			Transition();
		}
		public virtual void OnPointerUp(PointerEventData eventData) { pointerDown = false; Transition(); }
		public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; Transition(); }
		public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; Transition(); }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Transition(); }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Transition(); }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[NonSerialized] ButtonClickedEvent m_OnClick;
		public ButtonClickedEvent onClick { get { if (m_OnClick == null) m_OnClick = new ButtonClickedEvent(); return m_OnClick; } set => m_OnClick = value; }

		void Press()
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData) => Press();
		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}

	/// <summary>
	/// There is no submit handler here, so Enter on a selected toggle does nothing; Unity's Toggle
	/// flips on submit.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;
		ToggleGroup m_Group;
		[NonSerialized] ToggleEvent m_OnValueChanged;
		public ToggleEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new ToggleEvent(); return m_OnValueChanged; } set => m_OnValueChanged = value; }

		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null) m_Group.toggles.Remove(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive())
			{
				if (!newGroup.toggles.Contains(this)) newGroup.toggles.Add(this);
				if (m_IsOn) newGroup.NotifyToggleOn(this);
			}
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			// In a group that does not allow switching off, the last toggle that is on stays on.
			if (m_Group != null && m_Group.IsActive() && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
		protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff { get; set; }
		[NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();

		// With switching off not allowed, the first toggle is turned on when none is.
		protected override void Start()
		{
			if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count != 0) toggles[0].isOn = true;
			base.Start();
		}

		public bool AnyTogglesOn() => toggles.Exists(t => t.isOn);

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			// A toggle that isn't in the list is accepted here; Unity's ToggleGroup throws an
			// ArgumentException for it.
			foreach (Toggle t in toggles.ToArray())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false;
				else t.SetIsOnWithoutNotify(false);
			}
		}
	}

	/// <summary>
	/// There are no drag or move handlers here, so pointer drags and arrow keys leave the value
	/// alone, unlike Unity's Slider.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		protected float m_Value;
		[NonSerialized] SliderEvent m_OnValueChanged;
		public SliderEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new SliderEvent(); return m_OnValueChanged; } set => m_OnValueChanged = value; }

		/// <summary>
		/// Changing minValue or maxValue doesn't re-clamp the stored value here; in Unity it does.
		/// </summary>
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public bool wholeNumbers { get; set; }
		public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
		public float normalizedValue => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.Clamp01((value - minValue) / (maxValue - minValue));

		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float v = Mathf.Clamp(input, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
			if (wholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}

		// The canvas calls this only in the editor; a player build does nothing here.
		public virtual void Rebuild(CanvasUpdate executing) { }
	}

	public class Scrollbar : Selectable, IMoveHandler
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		float m_Value;
		[NonSerialized] ScrollEvent m_OnValueChanged;
		public ScrollEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new ScrollEvent(); return m_OnValueChanged; } set => m_OnValueChanged = value; }

		public float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		// Arrow keys step the value by a tenth.
		public virtual void OnMove(AxisEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			// Either axis steps the value here. Unity's Scrollbar steps only along its own
			// direction and otherwise moves the selection to a neighbor.
			if (eventData.moveDir == MoveDirection.Up || eventData.moveDir == MoveDirection.Right) value += 0.1f;
			else if (eventData.moveDir == MoveDirection.Down || eventData.moveDir == MoveDirection.Left) value -= 0.1f;
		}
	}
}
