/// <summary>
/// Character stats. Unknown is zero, then Vitality at 1 through Health at 10.
/// </summary>
public enum CharacterStat
{
  Unknown,
  Vitality,
  Armor,
  Evade,
  Block,
  Initiative,
  Actions,
  Accuracy,
  Power,
  Loyalty,
  Health,
}
