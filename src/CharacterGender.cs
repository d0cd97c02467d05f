/// <summary>
/// Gender values. Unknown is zero, the default when nothing is set.
/// </summary>
public enum CharacterGender
{
  Unknown,
  Male,
  Female,
  NonBinary,
}
