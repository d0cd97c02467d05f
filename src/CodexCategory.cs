/// <summary>
/// Codex categories. Unknown is zero, followed by five content categories.
/// </summary>
public enum CodexCategory
{
  Unknown,
  Locations,
  People,
  Nature,
  Organisations,
  Knowledge,
}
