/*
 * Collects simulated attack runs, merges runs that made identical moves, and picks one merged
 * group to act on. Callers add runs with AddSimStatus, then call MergeList, which keys each run by
 * UID, gathers score statistics per key and sorts the groups by AiTweak's sorting score. GetAttack
 * then filters that list and draws one of its top entries at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class SimAttack
{
	List<SimStatus> simStatList;
	/// <summary>
	/// Built by MergeList; GetAttack reads it, so MergeList must run first.
	/// </summary>
	List<MergedSimStatus> mergedSimStatList;

	public int iterations;

	public MergedSimStatus mergedSimStat;

	public CombatCharacter firstChar;
	public CombatPosition targetPos;
	public CombatCharacter charMoveToTarget; // the character carries move data for current attack
	public bool swapWithTarget;


	public SimAttack(CombatCharacter firstChar = null, CombatPosition targetPos = null)
	{
		iterations = AiTweak.GetIterations(firstChar);
		simStatList = new List<SimStatus>();
		this.firstChar = firstChar;
		this.targetPos = targetPos;
	}

	public void MergeList(CombatCharacter attacker, bool instantPool, HeroCombat heroCombat)
	{
		this.mergedSimStatList = new List<MergedSimStatus>();
		foreach (SimStatus ss in simStatList)
		{
			// GetUID only returns what the last GenerateUID built, so every key is refreshed
			// before sorting and grouping.
			ss.GenerateUID();
		}

        // Descending string order places equal UIDs next to each other.
        simStatList.Sort((a, b) => b.GetUID().CompareTo(a.GetUID()));

		List<string> uids = new List<string>();
		foreach (SimStatus ss in simStatList)
			if (!uids.Contains(ss.GetUID()))
				uids.Add(ss.GetUID());

		for (int i = 0; i < uids.Count; i++)
		{
			string uid = uids[i];
			float avgDamageScore = 0;
			float minDamageScore = 100000;
			float maxDamageScore = -100000;
			int ct = 0;

			List<SimStatus> selectedSimStatList = new List<SimStatus>();
			// Starting at 1 means longestStepChar is set only by a run with two or more steps.
			int longestSteps = 1;
			SimStep longestStepChar = null;
			foreach (SimStatus ss in simStatList)
			{
				if (uid != ss.GetUID())
					continue;

				selectedSimStatList.Add(ss);
				avgDamageScore += ss.damageScore;
				if (ss.damageScore < minDamageScore)
					minDamageScore = ss.damageScore;
				if (ss.damageScore > maxDamageScore)
					maxDamageScore = ss.damageScore;
				ct += 1;
				if (ss.steps.Count > longestSteps)
				{
					longestStepChar = ss.steps[ss.steps.Count - 1];
					longestSteps = ss.steps.Count;
				}
			}
			// ct is at least 1, since every key came from some run in simStatList.
			avgDamageScore /= ct;

			// Half the spread plus the mean, damped by power 0.8. Example: min 10, max 30, avg 20
			// gives 30^0.8, about 15.2; a negative base is clamped to 0 before Pow.
			float skewScore = Mathf.Max(0, Mathf.Pow(Mathf.Max(0, (maxDamageScore - minDamageScore) / 2 + avgDamageScore), 0.8f));
			// Runs in a group share a UID, so the first run's first step stands for the group.
			SimStep firstStep = (selectedSimStatList[0].steps.Count > 0) ? selectedSimStatList[0].steps[0] : null;

			//DEBUG
			if (Game.aiverbose)
			{
				if (firstStep != null)
					heroCombat.CombatVerboseLog("#" + i + " uid(" + uid + "): " + firstStep.skill.GameName() + " w chainPhase=" + firstStep.chainPhase + " on " + heroCombat.GetPositionName(firstStep.cpos) + " avg=" + avgDamageScore + " min=" + minDamageScore + " max=" + maxDamageScore + " skewscore=" + skewScore + " count=" + ct);
				else
					heroCombat.CombatVerboseLog("#" + i + " uid(" + uid + "): " + "no step");

				if (longestStepChar != null)
					heroCombat.CombatVerboseLog("#" + i + " uid(" + uid + "): " + "step " + longestSteps + " for " + longestStepChar.skill.GameName() + " on " + heroCombat.GetPositionName(longestStepChar.cpos) + " avg=" + avgDamageScore + " min=" + minDamageScore + " max=" + maxDamageScore + " skewscore=" + skewScore + " count=" + ct);
			}
			//END DEBUG

			MergedSimStatus mss = new MergedSimStatus(attacker, instantPool, selectedSimStatList, avgDamageScore, minDamageScore, maxDamageScore, skewScore);
			mergedSimStatList.Add(mss);
		}

		// Highest sorting score first; GetAttack depends on this order.
		mergedSimStatList.Sort((a, b) => b.GetSortingOrder().CompareTo(a.GetSortingOrder()));
	}

	public MergedSimStatus GetAttack(CombatCharacter attacker)
	{
		int attackDepth = AiTweak.GetAttackPoolDepth(firstChar.character);

		// Starts at 0, so when every sorting score is negative the filter compares against 0.
		float maxDamageScore = 0;
		foreach (MergedSimStatus mss in mergedSimStatList)
			if (mss.sortingScore > maxDamageScore)
				maxDamageScore = mss.sortingScore;

		List<MergedSimStatus> reducedList = new List<MergedSimStatus>();
		foreach (MergedSimStatus mss in mergedSimStatList)
			if (AiTweak.AttackPoolScoreFilter(attacker, mss.sortingScore, maxDamageScore))
				reducedList.Add(mss);

		// Example: pool depth 3 with 2 groups passing the filter leaves 2 candidates; none passing
		// returns null.
		attackDepth = Mathf.Min(attackDepth, reducedList.Count);

		if (attackDepth == 0)
			return null;

		// The filtered list keeps the descending order, so the pick comes from the best-scoring
		// groups.
		mergedSimStat = reducedList[Game.GetRandom(0, attackDepth)];

		return mergedSimStat;
	}

	public void AddSimStatus(SimStatus simStatus)
	{
		simStatList.Add(simStatus);
	}

	/// <summary>
	/// After MergeList this is the run with the highest UID, not the first one added.
	/// </summary>
	public SimStatus GetFirstSimStatus()
	{
		if (simStatList.Count > 0)
			return simStatList[0];
		else
			return null;
	}
}

public class SwapResult
{
	public CombatCharacter friend;
	public float score;

	public SwapResult()
	{
		score = -1000;
	}
}
