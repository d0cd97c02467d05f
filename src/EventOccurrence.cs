/// <summary>
/// Event occurrence settings. Unknown is zero, so it is the default when nothing is specified.
/// </summary>
public enum EventOccurrence
{
  Unknown,
  City,
  Camping,
  Daytime,
  Test,
  Banter,
}
