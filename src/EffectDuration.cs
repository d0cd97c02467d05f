/// <summary>
/// Effect durations. R1 to R5 take the values 1 to 5, matching the digit in each name.
/// </summary>
public enum EffectDuration
{
  None,
  R1,
  R2,
  R3,
  R4,
  R5,
  TargetNextTurn,
  ThisRound,
  EndOfCombat,
  Attack,
}
