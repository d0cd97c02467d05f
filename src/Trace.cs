using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug overlay of named values in numbered rows, drawn from OnGUI in test builds.
/// </summary>
public static class Trace
{
	private static readonly SortedDictionary<int, string> rows = new SortedDictionary<int, string>();

	public static void Set(int idx, string name, string value)
	{
		rows[idx] = name + ": " + value;
	}

	public static void Remove(int idx)
	{
		rows.Remove(idx);
	}

	public static void Show(string corner)
	{
		if (rows.Count == 0) return;
		float width = 320f, height = 18f * rows.Count;
		float x = corner.Contains("right") ? Screen.width - width : 0f;
		float y = corner.Contains("bottom") ? Screen.height - height : 0f;
		GUI.Label(new Rect(x, y, width, height), string.Join("\n", rows.Values));
	}
}
