/// <summary>
/// Ambition kinds. Unknown is zero, so it is the value when nothing is set.
/// </summary>
public enum AmbitionType
{
  Unknown,
  Wealth,
  Renown,
  Knowledge,
  Pilgrimage,
  Freeplay,
}
