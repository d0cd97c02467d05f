/// <summary>
/// Immunity types. None is zero, followed by six immunity kinds.
/// </summary>
public enum EffectImmunityType
{
  None,
  Displacement,
  Immobilize,
  Fear,
  Stun,
  NonMagicalAttack,
  Diminish,
}
