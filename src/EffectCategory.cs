/// <summary>
/// Effect categories. None is zero, followed by seven kinds ending with Immunity.
/// </summary>
public enum EffectCategory
{
  None,
  Buff,
  Debuff,
  DOT,
  HOT,
  SpecDamage,
  Imped,
  Immunity,
}
