/// <summary>
/// Empty companion icon kinds, Hero or Companion, with None as zero.
/// </summary>
public enum EmptyCompanionIcon
{
  None,
  Hero,
  Companion,
}
