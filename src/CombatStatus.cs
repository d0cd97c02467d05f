/// <summary>
/// Combat stages declared in sequence from Initialize at 0 to Exiting at 23. Inserting a stage
/// renumbers every stage after it.
/// </summary>
public enum CombatStatus
{
  Initialize,
  PlayerDeployment,
  PrepareBeginCombat,
  CombatStart,
  RoundStart,
  TurnStart,
  EvadeSelection,
  SkillStart,
  SkillDelay,
  SkillUsage,
  SkillEnd,
  WaitForClash,
  ClashStart,
  ClashEndAnim,
  ClashEnd,
  AfterClashStart,
  AfterClash,
  AfterClashEnd,
  BeforeTurnEnd,
  Recursive,
  Overwatch,
  TurnEnd,
  CombatEnd,
  Exiting,
}
