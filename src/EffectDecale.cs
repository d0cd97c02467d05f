/// <summary>
/// Effect decal kinds. None is zero, followed by seven decal kinds.
/// </summary>
public enum EffectDecale
{
  None,
  Buff,
  Debuff,
  DOT,
  HOT,
  Immob,
  Aid,
  Prepare,
}
