using System;
using System.Collections.Generic;

/// <summary>
/// A faction's standing: reputation, debt, whether met, the rewards claimed and its presence in
/// settlements.
/// </summary>
[Serializable]
public class FactionSave
{
	public string uid;
	public int reputation;
	public int debt;
	public bool met;
	public List<ClaimedRewardSave> claimedRewards = new List<ClaimedRewardSave>();
	public List<FactionNodeLevel> locations = new List<FactionNodeLevel>();

	public FactionSave(Faction faction)
	{
		uid = faction.GetUID();
		reputation = faction.GetReputation();
		debt = faction.GetDebt();
		met = faction.IsMet();
		foreach (ClaimedReward reward in faction.claimedRewards) claimedRewards.Add(new ClaimedRewardSave(reward));
		locations.AddRange(faction.locations);
	}
}
