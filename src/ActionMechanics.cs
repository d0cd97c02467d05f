/// <summary>
/// Kinds of action mechanics. None is declared first, so it is the zero default.
/// </summary>
public enum ActionMechanics
{
  None,
  Normal,
  CompCombat,
  Special,
}
