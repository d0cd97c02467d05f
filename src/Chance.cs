/// <summary>
/// Chance levels from VeryLow to VeryHigh, with Unknown as the zero default.
/// </summary>
public enum Chance
{
  Unknown,
  VeryLow,
  Low,
  Mid,
  High,
  VeryHigh,
}
