/*
 * Serializable condition record pairing values with a type, a relation and not/or flags.
 */
using System;

[Serializable]
public class MaxDependency {
	public int blockidx;
	public int value1;
	public bool logic_not;
	public bool logic_or;
	public DateDependencyType type;
	public Relation relation;
	public int value2;
}
