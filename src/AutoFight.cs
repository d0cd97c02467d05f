/*
 * Per-combat state for automatic fighting: update timing, a delay range, stuck-round counters and
 * the AI's target choice.
 */
using UnityEngine;

public struct AutoFight
{
  public FightMode fight;
  public float nextUpdate;
  public FloatRange delay;
  public float AIdelayForSelectSkill;
  public int playerStuckedRounds;
  public int enemyStuckedRounds;
  public int vitalityStuckedRounds;
  public bool AIneedTargetSelect;
  public int roundsWithoutDamage;
  public CombatPosition AIrandomTarget;
}
