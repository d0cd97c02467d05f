using Vagrus.Data;

/// <summary>
/// A tag shown under codex entries; its title also names the entry's page art.
/// </summary>
public class CodexTag : AirTableItem<CodexTag>
{
	public string title = "";

	public override string GetName() => title;
}
