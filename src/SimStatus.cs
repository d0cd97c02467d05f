/*
 * Describes simulated attack runs. A SimStatus is one run of SimSteps with a damage score, keyed
 * by a UID built from its first character, target and step UIDs, so runs that made the same moves
 * share a key. MergedSimStatus wraps the runs sharing a key with their statistics and an AiTweak
 * sorting score. RecursiveSkill alternates two skills and target lists by the parity of its count.
 */
using System.Collections.Generic;

public class SimStatus
{
	/// <summary>
	/// Null until GenerateUID runs; GetUID returns this cached value.
	/// </summary>
	string uid;

	public CombatCharacter firstChar;
	public CombatPosition targetPos;

	public int idx;
	public float damageScore;

	public List<SimStep> steps;
	public StatResult enemy;
	public StatResult friend;

	public SimStatus(int idx)
	{
		this.firstChar = null;
		this.targetPos = null;
		this.idx = idx;
		this.damageScore = 0;
		this.steps = new List<SimStep>();
		this.enemy = new StatResult();
		this.friend = new StatResult();
	}

	/// <summary>
	/// Key is "fc" plus first position, "tp" plus target position, then "st" plus each step UID in
	/// order; a null character or target just drops its part.
	/// </summary>
	public void GenerateUID()
	{
		uid = "";
		if (firstChar != null)
			uid = uid + "fc" + firstChar.GetFullPosition();
		if (targetPos != null)
			uid = uid + "tp" + targetPos.GetFullPosition();

		foreach (SimStep ss in steps)
			uid = uid + "st" + ss.GetUID();
	}

	public string GetUID()
	{
		return uid;
	}

	public bool HasSteps()
	{
		return steps.Count > 0;
	}
}

public class MergedSimStatus
{
	List<SimStatus> simStatList;
	public float sortingScore;

	public float avgDamageScore;
	public float minDamageScore;
	public float maxDamageScore;
	public float skewScore;

	public MergedSimStatus(CombatCharacter attacker, bool instantPool, List<SimStatus> simStatList, float avgDamageScore, float minDamageScore, float maxDamageScore, float skewScore)
	{
		this.simStatList = simStatList;
		this.avgDamageScore = avgDamageScore;
		this.minDamageScore = minDamageScore;
		this.maxDamageScore = maxDamageScore;
		this.skewScore = skewScore;
		// Computed once here, so later changes to the public score fields do not change it.
		this.sortingScore = AiTweak.SortingDecision(attacker, instantPool, avgDamageScore, maxDamageScore, skewScore);
	}

	public float GetSortingOrder()
	{
		return this.sortingScore;
	}

	public SimStatus GetSimStat()
	{
		// Any run can represent the group since all share one UID.
		return simStatList[0];
	}

	public bool HasSteps()
	{
		SimStatus simStat = GetSimStat();
		return simStat.HasSteps();
	}
}

public class SimStep
{
	public CombatCharacter cchar;
	public Skill skill;
	public CombatPosition cpos;
	public CombatPosition extraMovePos;
	public int chainPhase;
	public RecursiveSkill recursiveSkill;

	public SimStep(CombatCharacter cchar, Skill skill, CombatPosition cpos, CombatPosition extraMovePos, int chainPhase, RecursiveSkill recursiveSkill)
	{
		this.cchar = cchar;
		this.skill = skill;
		this.cpos = cpos;
		this.extraMovePos = extraMovePos;
		this.chainPhase = chainPhase;
		this.recursiveSkill = recursiveSkill;
	}

	/// <summary>
	/// Each present part adds a prefix and value, so steps match only when character, skill,
	/// target, extra move and recursion all match.
	/// </summary>
	public string GetUID()
	{
		string uid = "";
		if (cchar != null)
			uid += "c" + cchar.GetFullPosition();
		if (skill != null)
			uid += "s" + skill.GetUID();
		if (cpos != null)
			uid += "p" + cpos.GetFullPosition();
		if (extraMovePos != null)
			uid += "em" + extraMovePos.GetFullPosition();
		if (recursiveSkill != null)
			uid += "re" + recursiveSkill.GetUID();
		return uid; 
	}
}

public class RecursiveSkill
{
	HeroCombat heroCombat;

	public int count;
	public int accuracy;

	public int mincount;
	public int maxcount;

	public Skill skill1;
	public Skill skill2;

	public bool missed;
	public bool stop;

	public bool accdecrease;

	public List<CombatPosition> skill1targets;
	public List<CombatPosition> skill2targets;

	public RecursiveSkill(HeroCombat heroCombat, Skill skill1, Skill skill2, int accuracy, List<CombatPosition> skill1targets, List<CombatPosition> skill2targets)
	{
		this.heroCombat = heroCombat;
		this.count = 0;
		this.mincount = 2;
		this.maxcount = 2;
		this.skill1 = skill1;
		this.skill2 = skill2;
		this.accuracy = accuracy;
		// Accuracy decreases only when the second skill is in the Recursive group.
		this.accdecrease = skill2.group == SkillGroup.Recursive ? true : false;
		this.missed = false;
		this.skill1targets = skill1targets;
		this.skill2targets = skill2targets;
		this.stop = false;
	}

	public void RefreshStop(bool simulate)
	{
		// With mincount and maxcount both 2, count 0 or 1 continues even after a miss, and count 2
		// stops regardless.
		stop = (count >= mincount && missed) || count >= this.maxcount;
	}

	public Skill GetSkill()
	{
		// Count 0 gives skill1, 1 gives skill2, 2 gives skill1 again.
		if (count % 2 == 0)
			return this.skill1;
		else
			return this.skill2;
	}

	public List<CombatPosition> GetTargets()
	{
		if (count % 2 == 0)
			return this.skill1targets;
		else
			return this.skill2targets;
	}

	/// <summary>
	/// Empty positions count as dead and an empty list returns true; an obstacle not marked to kill
	/// blocks completion.
	/// </summary>
	public bool IsAllTargetDead()
	{
		foreach (CombatPosition cpos in GetTargets())
		{
			CombatCharacter cchar = heroCombat.GetCharacterAtPosition(cpos);
			if (cchar != null)
			{
				if (cchar.IsObstacle() && !cchar.IsMarkedToKill())
					return false;
				if (cchar.IsAlive())
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only the first target of each list is used; the second list is skipped when it is the same
	/// list object.
	/// </summary>
	public string GetUID()
	{
		string uid = "";
		if (skill1 != null)
			uid += "s1" + skill1;
		if (skill2 != null)
			uid += "s2" + skill2;
		if (skill1targets.Count > 0)
			uid += "t1" + skill1targets[0].GetFullPosition();
		if (skill1targets != skill2targets && skill2targets.Count > 0)
			uid += "t2" + skill2targets[0].GetFullPosition();
		return uid;
	}
}

/// <summary>
/// Holds one floating display item for a character: decal type, optional number, colour and sign
/// flag.
/// </summary>
public class TextDecale
{
	public CombatCharacter cchar;
	public DecaleType type;
	public int num;
	public DigitColor digitColor;
	public bool showSign;

	public TextDecale(CombatCharacter cchar, DecaleType type, int num = 0, DigitColor digitColor = DigitColor.None, bool showSign = false)
	{
		this.cchar = cchar;
		this.type = type;
		this.num = num;
		this.digitColor = digitColor;
		this.showSign = showSign;
	}
} 
