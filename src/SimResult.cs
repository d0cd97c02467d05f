/*
 * Carries the outcome of one AI decision: success, phase, chosen skill and target, plus optional
 * move and recursion data.
 */
using UnityEngine;

class SimResult
{
	public bool success;
	public SimPhase phase;
	public Skill selectedSkill;
	public CombatPosition selectedTarget;
	public bool swapWithTarget;
	public CombatPosition extraMovePos;
	public int chainPhase = 1;
	public RecursiveSkill recursiveSkill;

	public SimResult(SimPhase phase = SimPhase.None)
	{
		this.phase = phase;
	}
}
