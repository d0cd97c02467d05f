using System;

/// <summary>
/// A row of the game log: its kind, text, the link it opens and its day. The row height is a
/// layout value and is not stored.
/// </summary>
[Serializable]
public class GameLogRowSave : IScrollData
{
	public GameLogType type;
	public string text;
	public string linkid;
	public int daystamp;

	public float RowSize { get; set; }
}
