/// <summary>
/// Dependency scopes. Always is zero, so it is the default scope.
/// </summary>
public enum DependencyScope
{
  Always,
  Daily,
  CompCombat,
}
