/// <summary>
/// Crew combat stages, from Initialize at 0 through End at 9.
/// </summary>
public enum CrewCombatStatus
{
  Initialize,
  LoadResources,
  Open,
  OpenGoal,
  Fight,
  Flee,
  FleeFight,
  Sack,
  Heal,
  End,
}
