/// <summary>
/// Layouts whose numeric value equals the position count in the name, so casting to int gives that
/// count.
/// </summary>
public enum CharacterLayout
{
  SinglePos = 1,
  DoublePos = 2,
  FourPos = 4,
  SixPos = 6,
}
