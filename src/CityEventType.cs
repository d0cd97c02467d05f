/// <summary>
/// City event kinds: Leave, Enter, StartCamp and EndCamp, with None as zero.
/// </summary>
public enum CityEventType
{
  None,
  Leave,
  Enter,
  StartCamp,
  EndCamp,
}
