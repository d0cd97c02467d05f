/*
 * A serializable record that pairs a node name with a day number, for use as a history entry.
 */
using System;


[Serializable]
public struct BigCityHistory
{
  public string Node;
  public int Day;
}
