/// <summary>
/// Digit colour kinds. None is zero, then Healing, Damage, PowerPlus and PowerMinus.
/// </summary>
public enum DigitColor
{
  None,
  Healing,
  Damage,
  PowerPlus,
  PowerMinus,
}
