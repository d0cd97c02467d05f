using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's drop-down: its button opens and closes the "List" child. Escape collapses every open
/// one, and a scroller ignores the wheel while one other than its own is open.
/// </summary>
public class DropDownUI : MonoBehaviour
{
	static readonly List<DropDownUI> open = new List<DropDownUI>();

	GameObject list;

	void Awake()
	{
		list = transform.Find("List").gameObject;
		list.SetActive(false);
		GetComponent<Button>().onClick.AddListener(() => Expand(!list.activeSelf));
	}

	void OnDisable()
	{
		open.Remove(this);
	}

	void Expand(bool expand)
	{
		list.SetActive(expand);
		if (!expand) open.Remove(this);
		else if (!open.Contains(this)) open.Add(this);
	}

	public static void CollapseAll()
	{
		foreach (DropDownUI dropDown in open.ToArray())
			dropDown.Expand(false);
	}

	public static bool IsOpenAny(DropDownUI except = null)
	{
		foreach (DropDownUI dropDown in open)
			if (dropDown != except) return true;
		return false;
	}
}
