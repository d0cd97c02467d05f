/// <summary>
/// Animation kinds. Skill5 to Skill8 are 9 to 12 because they come after Hit, so they do not
/// continue from Skill4 at 5.
/// </summary>
public enum AnimType
{
  None,
  Idle,
  Skill1,
  Skill2,
  Skill3,
  Skill4,
  Downed,
  Defend,
  Hit,
  Skill5,
  Skill6,
  Skill7,
  Skill8,
}
