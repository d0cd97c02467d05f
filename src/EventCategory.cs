/// <summary>
/// Event categories. Unknown is zero, then Normal, CrewCombat and Task.
/// </summary>
public enum EventCategory
{
  Unknown,
  Normal,
  CrewCombat,
  Task,
}
