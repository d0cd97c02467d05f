/// <summary>
/// Disembark kinds. None is zero, then Event, Mansio and Faction.
/// </summary>
public enum Disembark
{
  None,
  Event,
  Mansio,
  Faction,
}
