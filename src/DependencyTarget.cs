/// <summary>
/// Dependency targets, Target or Self, with None as the zero default.
/// </summary>
public enum DependencyTarget
{
  None,
  Target,
  Self,
}
