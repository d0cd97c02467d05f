/*
 * Serializable record tying a BuildType to a block index, a tutorial flag and two logic flags; the
 * constructor stores every argument as given.
 */
using System;

[Serializable]

public class BuildDependency
{
	public int blockidx;

  public bool logic_not;

  public bool logic_or;

  public BuildType build;
  
  public bool tutorial;

  public BuildDependency(int blockidx, BuildType build, bool tutorial, bool logic_not, bool logic_or)
	{
		this.blockidx = blockidx;
		this.logic_not = logic_not;
		this.logic_or = logic_or;
		this.build = build;
		this.tutorial = tutorial;
	}
}
