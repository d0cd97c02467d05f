/// <summary>
/// Holds one combat log line's text, bullet flag and optional color string.
/// </summary>
public class CombatLogRow {
	public string text;
	public bool bulletpoint;
	public string color;
	public CombatLogRow(string text, bool bulletpoint, string color="") {
		this.text = text;
		this.bulletpoint = bulletpoint;
		this.color = color;
	}
}
