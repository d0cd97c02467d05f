/// <summary>
/// Resist types. None is zero, then nine kinds ending with Physical.
/// </summary>
public enum EffectResistType
{
  None,
  Bleed,
  Cold,
  Electric,
  Mind,
  Fire,
  Impediment,
  Magic,
  Poison,
  Physical,
}
