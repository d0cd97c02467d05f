using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spreads the active children evenly across the object's width; run after showing or hiding one.
/// </summary>
public class EvenlySpacingLayout : MonoBehaviour
{
	public void UpdateElementLayouts()
	{
		Rect rect = GetComponent<RectTransform>().rect;
		List<Transform> elements = new List<Transform>();
		foreach (Transform child in transform)
			if (child.gameObject.activeSelf) elements.Add(child);
		// Each element sits in the middle of an equal share: 3 elements over 300 go to -100, 0, 100.
		float step = rect.width / Mathf.Max(1, elements.Count);
		for (int i = 0; i < elements.Count; i++)
		{
			Vector3 pos = elements[i].localPosition;
			elements[i].localPosition = new Vector3(rect.x + step * (i + 0.5f), pos.y, pos.z);
		}
	}
}
