/// <summary>
/// Row preferences. Unknown is fixed at 100, so the zero default is Melee.
/// </summary>
public enum CharacterRowPreference
{
  Melee,
  Ranged,
  Either,
  NA,
  MeleeHeavy,
  RangedHeavy,
  Unknown = 100,
}
