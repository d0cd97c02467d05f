/*
 * Shows one note with a title, body text, edit and delete buttons and a node uid. Setting either
 * text also applies one font size to both labels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoteEntry : MonoBehaviour
{
	[Header("Text")]
	[SerializeField] private TextMeshProUGUI entryTitle;
	[SerializeField] private TextMeshProUGUI entryText;

	[SerializeField] [Header("Buttons")] private Button btnDelete;

	[SerializeField] private Button btnEdit;

	public int nodeuid;

	public void SetTitle(string title, float fontSize = 36f)
	{
		SetFontSize(fontSize);
		entryTitle.text = title;
	}

	public void SetContentText(string text, float fontSize = 36f)
	{
		SetFontSize(fontSize);
		entryText.text = text;

		// Rebuilds the text first, then this entry, then its parent. This order lets the new text
		// height reach the parent layout in the same frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(entryText.rectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform.parent);
	}

	public void SetFontSize(float size)
	{
		entryText.fontSize = size;
		entryTitle.fontSize = size;
	}

	public void SetEditButtonCallback(System.Action action)
	{
		// AddListener appends, so calling this again adds a second callback and both run on each
		// click.
		btnEdit.onClick.AddListener(action.Invoke);
	}

	public void SetDeleteButtonCallback(System.Action action)
	{
		btnDelete.onClick.AddListener(action.Invoke);
	}
}
