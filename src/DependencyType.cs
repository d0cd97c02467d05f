/// <summary>
/// Dependency kinds. Event is zero, so it is the default kind.
/// </summary>
public enum DependencyType
{
  Event,
  Step,
  Choice,
  Auto,
}
