/*
 * Serializable record for a Faction condition that holds a block index, two logic flags, a
 * FactionPrefix, a value and a faction presence number.
 */
using System;
using UnityEngine;

[Serializable]
public class FactionDependency
{
  public int blockidx;

  public bool logic_not;

  public bool logic_or;

  public Faction faction;

  public FactionPrefix prefix;
  
  public int value;
  
  public int factionpresence;

  /// <summary>
  /// The constructor copies every argument unchanged; prefix, value and factionpresence follow the
  /// logic flags in the argument list.
  /// </summary>
  public FactionDependency(int blockidx, Faction faction, bool logic_not, bool logic_or, FactionPrefix prefix, int value, int factionpresence)
  {
    this.blockidx = blockidx;
    this.faction = faction;
    this.logic_not = logic_not;
    this.logic_or = logic_or;
    this.prefix = prefix;
    this.value = value;
    this.factionpresence = factionpresence;
  }
}
