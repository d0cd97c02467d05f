/// <summary>
/// Reasons for an abort, with None as the zero and default value.
/// </summary>
public enum AbortReason
{
  None,
  Retreat,
  Surrender,
  Disengage,
  Satisfied,
  Flee,
  Destroyed,
  BothDestroyed,
  Appeased,
}
