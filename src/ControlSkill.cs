/// <summary>
/// Links an attacker CombatCharacter and a target CombatCharacter with an active flag.
/// </summary>
public struct ControlSkill
{
  public bool active;
  public CombatCharacter attacker;
  public CombatCharacter target;
}
