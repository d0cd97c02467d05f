/*
 * State of one clash: attacker and target flags, a start and end time, a position, an end position
 * and opacity.
 */
using UnityEngine;

public struct Clash
{
  public bool target;
  public bool attacker;
  public float startTime;
  public float endTime;
  public Vector3 position;
  public CombatPosition endPosition;
  public float opacity;
}
