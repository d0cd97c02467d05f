/*
 * Serializable record pairing an Achievement with a block index, two logic flags and an integer
 * value; the constructor copies each argument unchanged.
 */
using System;

[Serializable]
public class AchievementDependency
{
	public int blockidx;
	public bool logic_not;
	public bool logic_or;
	public Achievement achievement;
	public int value;

	public AchievementDependency(int blockidx, Achievement achievement, bool logic_not, bool logic_or, int value)
	{
		this.blockidx = blockidx;
		this.logic_not = logic_not;
		this.logic_or = logic_or;
		this.achievement = achievement;
		this.value = value;
	}
}
