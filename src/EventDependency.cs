/*
 * Serializable record for a GameEvent condition that holds a block index, two logic flags, an
 * equal flag and an integer value.
 */
using System;
using UnityEngine;

[Serializable]
public class EventDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public GameEvent gameEvent;

  public bool equal;
  
  public int value;

  /// <summary>
  /// Argument order differs from field order: gameEvent comes second, and the logic flags come
  /// before equal and value.
  /// </summary>
  public EventDependency(int blockidx, GameEvent gameEvent, bool logic_not, bool logic_or, bool equal, int value)
  {
    this.blockidx = blockidx;
    this.gameEvent = gameEvent;
    this.logic_not = logic_not;
    this.logic_or = logic_or;
    this.equal = equal;
    this.value = value;
  }
}
