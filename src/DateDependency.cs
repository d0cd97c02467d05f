/*
 * Serializable record with no constructor: block index, logic flags, two integers, a
 * DateDependencyType and a Relation, all left at defaults until assigned.
 */
using System;

[Serializable]
public class DateDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public int value1;

  public int value2;
  
  public DateDependencyType type;
  
  public Relation relation;
}
