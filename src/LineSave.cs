using System;

/// <summary>
/// Whether a road is hidden.
/// </summary>
[Serializable]
public class LineSave
{
	public string uid;
	public bool hidden;

	public LineSave(Line line)
	{
		uid = line.uid;
		hidden = line.IsHidden();
	}
}
