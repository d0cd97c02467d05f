/// <summary>
/// Effect subcategories. None is zero, then seventeen kinds from Bleed to Resistance.
/// </summary>
public enum EffectSubCategory
{
  None,
  Bleed,
  Immunity,
  Immobilize,
  Pull,
  Push,
  Stun,
  Cleanse,
  Control,
  Reflexive,
  Offensive,
  Enchanted,
  Transformed,
  HitsBackOnBlock,
  Taunt,
  Materialize,
  Withdraw,
  Resistance,
}
