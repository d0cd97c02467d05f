/*
 * Serializable record with no object reference: a block index, two logic flags, a level, a
 * TaskStatus and a MercenaryTaskType, each copied unchanged by the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class GeneralTaskDependency
{
	public int blockidx;

  public bool logic_not;

  public bool logic_or;

  public int level;

  public TaskStatus status;

  public MercenaryTaskType mtasktype;

  public GeneralTaskDependency(int blockidx, bool logic_not, bool logic_or, int level, TaskStatus status, MercenaryTaskType mtasktype)
	{
		this.blockidx = blockidx;
		this.logic_not = logic_not;
		this.logic_or = logic_or;
		this.level = level;
		this.status = status;
		this.mtasktype = mtasktype;
	}
}
