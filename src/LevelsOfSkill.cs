using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A skill chain of a character: the skill of each level (level 1 first) and the level reached,
/// which is 1-based.
/// </summary>
public class LevelsOfSkill
{
	public List<Skill> skills = new List<Skill>();
	public int level = 1;

	// Kept within the levels the chain has.
	public void SetLevel(int level)
	{
		this.level = Mathf.Clamp(level, 1, Mathf.Max(1, skills.Count));
	}
}
