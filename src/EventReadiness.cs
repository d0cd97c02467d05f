/// <summary>
/// Readiness stages from Idea at 0 through Final at 3, then Deleted at 4.
/// </summary>
public enum EventReadiness
{
  Idea,
  Progress,
  Ready,
  Final,
  Deleted,
}
