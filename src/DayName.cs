/// <summary>
/// Day names. Unknown is zero, so Solas is 1 and Urkaal is 6.
/// </summary>
public enum DayName
{
  Unknown,
  Solas,
  Nya,
  Imperis,
  Mortis,
  Albea,
  Urkaal,
}
