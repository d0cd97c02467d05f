/*
 * Snapshots a LineAction for saving, together with its show flag.
 */
using UnityEngine;
using System.Collections.Generic;

// Save / load state of LineActionb
[System.Serializable]
public class LineActionSave
{
	public List<string> lines;
	public bool show;

	public LineActionSave(LineAction line)
	{
		// The list is assigned by reference, so the save shares the action's list instead of
		// holding a copy.
		this.lines = line.lines;
		this.show = line.show;
	}
}
