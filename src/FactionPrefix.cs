/// <summary>
/// Faction prefixes, TaskFaction or TaskOpponent, with None as zero.
/// </summary>
public enum FactionPrefix
{
  None,
  TaskFaction,
  TaskOpponent,
}
