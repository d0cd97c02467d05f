/// <summary>
/// Crew sides. Unknown is zero, the default before a side is set.
/// </summary>
public enum CrewSide
{
  Unknown,
  Player,
  Enemy,
}
