/// <summary>
/// Effect scopes: Target, Self or TargetAndSelf, with None as the zero default.
/// </summary>
public enum EffectScope
{
  None,
  Target,
  Self,
  TargetAndSelf,
}
