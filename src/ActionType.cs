/// <summary>
/// Action categories, with None as the zero default and four named kinds after it.
/// </summary>
public enum ActionType
{
  None,
  Defensive,
  Offensive,
  Cunning,
  CompCombat,
}
