/// <summary>
/// Difficulty levels from Easy to VeryHard, with None as zero.
/// </summary>
public enum Difficulty
{
  None,
  Easy,
  Medium,
  Hard,
  VeryHard,
}
