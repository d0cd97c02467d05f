// Stand-in for TextMesh Pro: TMP_InputField (typed into from the host's keystrokes) and TMP_Dropdown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, IPointerClickHandler
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		string m_Text = "";
		TMP_Text m_TextComponent;
		Graphic m_Placeholder;
		[NonSerialized] OnChangeEvent m_OnValueChanged;
		[NonSerialized] SubmitEvent m_OnSubmit;
		[NonSerialized] SelectionEvent m_OnSelect, m_OnDeselect;
		[NonSerialized] bool allowInput, allSelected;

		public OnChangeEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new OnChangeEvent(); return m_OnValueChanged; } set => m_OnValueChanged = value; }
		public SubmitEvent onSubmit { get { if (m_OnSubmit == null) m_OnSubmit = new SubmitEvent(); return m_OnSubmit; } set => m_OnSubmit = value; }
		public SelectionEvent onSelect { get { if (m_OnSelect == null) m_OnSelect = new SelectionEvent(); return m_OnSelect; } set => m_OnSelect = value; }
		public SelectionEvent onDeselect { get { if (m_OnDeselect == null) m_OnDeselect = new SelectionEvent(); return m_OnDeselect; } set => m_OnDeselect = value; }

		// As in the default input field: Text Area/Text and Text Area/Placeholder.
		public TMP_Text textComponent { get { if (m_TextComponent == null) m_TextComponent = UIHost.Part<TextMeshProUGUI>(this, "Text Area/Text"); return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		public Graphic placeholder { get { if (m_Placeholder == null) m_Placeholder = UIHost.Part<TextMeshProUGUI>(this, "Text Area/Placeholder"); return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
		public bool isFocused => allowInput;

		/// <summary>
		/// No character limit, content type or validation applies to text here, unlike
		/// TMP_InputField.
		/// </summary>
		public string text { get => m_Text; set => SetText(value); }

		void SetText(string value)
		{
			if (value == null) value = "";
			if (m_Text == value) return;
			m_Text = value;
			onValueChanged.Invoke(m_Text);
			UpdateLabel();
		}

		void UpdateLabel()
		{
			if (textComponent != null) textComponent.text = m_Text;
			if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
		}

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable()) return;
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
			// On focus the whole text is selected (onFocusSelectAll), so typing replaces it.
			if (!allowInput) allSelected = m_Text.Length > 0;
			allowInput = true;
		}

		public void DeactivateInputField(bool clearSelection = false) => allowInput = false;

		public override void OnSelect(BaseEventData eventData)
		{
			// Being selected doesn't focus the field here; TMP_InputField activates itself on
			// select by default.
			base.OnSelect(eventData);
			onSelect.Invoke(m_Text);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
			onDeselect.Invoke(m_Text);
		}

		public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();

		// The frame's keystrokes go into the focused field: Backspace deletes, Enter submits.
		void LateUpdate()
		{
			if (!allowInput) return;
			bool submit = Input.GetKeyDown(KeyCode.Return);
			foreach (char c in Input.inputString)
			{
				if (allSelected && (c == '\b' || !char.IsControl(c))) SetText("");
				allSelected &= c == '\n' || c == '\r';
				if (c == '\b') { if (m_Text.Length > 0) SetText(m_Text.Substring(0, m_Text.Length - 1)); }
				else if (c == '\n' || c == '\r') submit = true;
				else if (!char.IsControl(c)) SetText(m_Text + c);
				if (!allowInput) return;
			}
			if (!submit) return;
			// Only onSubmit is sent; TMP_InputField also sends onEndEdit when editing ends.
			onSubmit.Invoke(m_Text);
			DeactivateInputField();
		}
	}

	public class TMP_Dropdown : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;
		TMP_Text m_CaptionText;
		[NonSerialized] DropdownEvent m_OnValueChanged;
		[NonSerialized] GameObject list;

		public DropdownEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new DropdownEvent(); return m_OnValueChanged; } set => m_OnValueChanged = value; }
		// As in the default dropdown: the caption is the Label child.
		public TMP_Text captionText { get { if (m_CaptionText == null) m_CaptionText = UIHost.Part<TextMeshProUGUI>(this, "Label"); return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
		public bool IsExpanded => list != null;

		public int value { get => m_Value; set => Set(value); }

		void Set(int value, bool sendCallback = true)
		{
			if (value == m_Value || m_Options.Count == 0) return;
			m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
			RefreshShownValue();
			if (sendCallback) onValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
		}

		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

		public virtual void OnPointerClick(PointerEventData eventData) => Show();

		// The open list: one toggle per option, named "Item i: text"; choosing one sets the value.
		public void Show()
		{
			if (!IsActive() || !IsInteractable() || list != null) return;
			// The list is bare objects with no template, blocker or visuals, so a click elsewhere
			// leaves it open; TMP_Dropdown's blocker closes it.
			list = new GameObject("Dropdown List");
			list.transform.SetParent(transform);
			for (int i = 0; i < m_Options.Count; i++)
			{
				var item = new GameObject("Item " + i + ": " + m_Options[i].text);
				item.transform.SetParent(list.transform);
				Toggle toggle = item.AddComponent<Toggle>();
				toggle.SetIsOnWithoutNotify(i == m_Value);
				int index = i;
				toggle.onValueChanged.AddListener(_ => { value = index; Hide(); });
			}
		}

		public void Hide()
		{
			// The list is removed at once; TMP_Dropdown fades it out before destroying it.
			if (list != null) Destroy(list);
			list = null;
		}
	}
}
