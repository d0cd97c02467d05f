/*
 * Serializable record with no constructor: a block index, logic flags, a property name, a string
 * value and a Relation.
 */
using System;

[Serializable]
public class VariableDependency
{
	public int blockidx;

	public bool logic_not;

	public bool logic_or;

	public string prop;

	public string value;
  
  public Relation relation;
}
