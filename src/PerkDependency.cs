/*
 * Serializable record pairing a Perk with a block index, two logic flags and an integer value,
 * each copied unchanged by the constructor.
 */
using System;
using UnityEngine;


[Serializable]
public class PerkDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public Perk perk;

  public int value;

  public PerkDependency(int blockidx, Perk perk, bool logic_not, bool logic_or, int value)
  {
    this.blockidx = blockidx;
    this.perk = perk;
    this.logic_not = logic_not;
    this.logic_or = logic_or;
    this.value = value;
  }
}
