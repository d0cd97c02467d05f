/*
 * Serializable record pairing a Rumor with a block index, two logic flags and an integer value,
 * each copied unchanged by the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class RumorDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public Rumor rumor;

  public int value;

  public RumorDependency(int blockidx, Rumor rumor, bool logic_not, bool logic_or, int value)
  {
    this.blockidx = blockidx;
    this.rumor = rumor;
    this.logic_not = logic_not;
    this.logic_or = logic_or;
    this.value = value;
  }
}
