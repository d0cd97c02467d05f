/// <summary>
/// Combat results. Unknown is zero, followed by outcomes and pending states such as Waiting and
/// Undecided.
/// </summary>
public enum CombatResult
{
  Unknown,
  Success,
  Fail,
  Surrender,
  Waiting,
  Undecided,
  Flee,
}
