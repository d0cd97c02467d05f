using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A faction of the world. The caravan's reputation with it gives a tier from -MaxTier to MaxTier;
/// tiers unlock trade offers, market information and rewards. Its presence at nodes comes from
/// the FactionLocation table and may be overridden during play.
/// </summary>
public class Faction : AirTableItem<Faction>
{
	public const int MaxTier = 5;
	public const int MaxReputation = 1000;
	public const int MinReputation = -1000;

	public string name;
	public string title;
	public string description;
	public string unitType;                 // the kind of troops met in its crew combats
	public string assetref;
	public string icon;
	public string flag;
	public int order;
	public bool available = true;
	public int startReputation;
	public int trade;                       // weight of trade tasks
	public int mercenary;                   // weight of mercenary tasks
	public int exploration;                 // weight of exploration tasks
	public bool contrabandSell;
	public bool unlimitedTradeOffers;
	public bool impervious;
	public string factionRepId;             // faction whose reputation stands for this one
	public List<string> allyIds = new List<string>();
	public List<string> associateIds = new List<string>();
	public List<string> opponentIds = new List<string>();
	public List<string> adversaryIds = new List<string>();
	// Rewards as two lists of the same length: the tier and a container or status id
	public List<int> rewardTiers = new List<int>();
	public List<string> rewardIds = new List<string>();
	public List<TierDescription> tierDescriptions = new List<TierDescription>();

	public List<ClaimedReward> claimedRewards = new List<ClaimedReward>();
	public List<FactionNodeLevel> locations = new List<FactionNodeLevel>();

	int reputation;
	int debt;
	bool met;
	Faction factionRepCache;
	List<Faction> alliesCache, associatesCache, opponentsCache, adversariesCache;
	Sprite spriteIcon, spriteIconGray, spriteFlag;

	public Faction factionRep { get { if (factionRepCache == null) factionRepCache = FindByUID(factionRepId); return factionRepCache; } }

	public override void LoadFromJSON(string jsonData)
	{
		base.LoadFromJSON(jsonData);
		reputation = startReputation;
	}

	// Faction locations are loaded before factions
	public override void RunAfterSync(string jsonData)
	{
		locations.Clear();
		foreach (FactionLocation location in FactionLocation.GetPool())
			if (location.factionId == ID) locations.Add(new FactionNodeLevel(location.nodeId, location.level));
	}

	public override string GetName() => name;
	public string GetName(bool internalName) => internalName ? name : GetTitle();
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public string GetDescription() => description;
	public string GetUnitType() => unitType;
	public int GetOrder() => order;
	public override bool IsAvailable() => available;

	public static List<Faction> GetAvailableFactions() => GetPool(true);

	public static Faction FindByAssetref(string assetref)
	{
		foreach (Faction faction in pool.Values) if (faction.assetref == assetref) return faction;
		return null;
	}

	public int GetReputation() => reputation;
	public void SetReputation(int value) => reputation = Mathf.Clamp(value, MinReputation, MaxReputation);

	/// <summary>
	/// Gains while the reputation is negative recover at TaskTweak.RepuRecoveryRate unless raw.
	/// </summary>
	public void AddReputation(int value, bool raw = false)
	{
		if (!raw && reputation < 0 && value > 0) value = Mathf.RoundToInt(value * TaskTweak.RepuRecoveryRate);
		SetReputation(reputation + value);
	}

	public int GetTier() => TweakFunctions.GetFactionTier(reputation, out _, out _);

	/// <summary>
	/// With full, the tier of the signed table and the bounds of its band.
	/// </summary>
	public int GetTier(out int minReputation, out int maxReputation, bool full = false)
	{
		if (full) return TweakFunctions.GetFactionFullTier(reputation, out minReputation, out maxReputation);
		return TweakFunctions.GetFactionTier(reputation, out minReputation, out maxReputation);
	}

	public string GetTierDescription(int tier)
	{
		foreach (TierDescription td in tierDescriptions) if (td.tier == tier) return td.description;
		return "";
	}

	public bool IsMet() => met;
	public void Meet() => met = true;
	public int GetDebt() => debt;
	public void AddDebt(int value) => debt = Mathf.Max(0, debt + value);
	public int GetTrade() => trade;
	public int GetMercenary() => mercenary;
	public int GetExploration() => exploration;
	public bool GetContrabandSell() => contrabandSell;
	public bool IsImpervious() => impervious;
	public bool IsAbolitionists() => name == "Abolitionists";

	/// <summary>
	/// One offer tier per two reputation tiers (tier 1 gives 1, tier 5 gives 3); unlimited tells
	/// whether the faction's offers are not bound to the market's goods.
	/// </summary>
	public int GetTradeOfferTier(out bool unlimited)
	{
		unlimited = unlimitedTradeOffers;
		if (trade < 1) return 0;
		return Mathf.Max(0, (GetTier() + 1) / 2);
	}

	// Market prices known from tier 2 for stale markets (1), from tier 4 for any market (2)
	public int GetMarketInfoTier()
	{
		int tier = GetTier();
		return tier >= 4 ? 2 : tier >= 2 ? 1 : 0;
	}

	public List<Faction> GetAllies() { if (alliesCache == null) alliesCache = FindAllByUID(allyIds); return alliesCache; }
	public List<Faction> GetAssociates() { if (associatesCache == null) associatesCache = FindAllByUID(associateIds); return associatesCache; }
	public List<Faction> GetOpponents() { if (opponentsCache == null) opponentsCache = FindAllByUID(opponentIds); return opponentsCache; }
	public List<Faction> GetAdversaries() { if (adversariesCache == null) adversariesCache = FindAllByUID(adversaryIds); return adversariesCache; }

	public List<FactionReward> GetRewards(int tier)
	{
		List<string> uids = new List<string>();
		for (int i = 0; i < rewardTiers.Count && i < rewardIds.Count; i++) if (rewardTiers[i] == tier) uids.Add(rewardIds[i]);
		List<FactionReward> rewards = new List<FactionReward>();
		if (uids.Count > 0) rewards.Add(new FactionReward(tier, uids));
		return rewards;
	}

	public bool IsClaimed(int tier, Container container)
	{
		if (!container) return false;
		foreach (ClaimedReward reward in claimedRewards) if (reward.tier == tier && reward.container == container) return true;
		return false;
	}

	public bool IsClaimed(int tier, Property status)
	{
		if (!status) return false;
		foreach (ClaimedReward reward in claimedRewards) if (reward.tier == tier && reward.status == status) return true;
		return false;
	}

	/// <summary>
	/// The faction's presence level at the node, 0 where it is not present.
	/// </summary>
	public int GetLocationLevel(Node node)
	{
		foreach (FactionNodeLevel location in locations) if (location.IsNodeMatch(node)) return location.GetLevel();
		return 0;
	}

	/// <summary>
	/// Level 0 removes the presence (stored as the override -1).
	/// </summary>
	public void OverrideLocationLevel(Node node, int level)
	{
		if (!node) return;
		int overrideLevel = level == 0 ? -1 : level;
		foreach (FactionNodeLevel location in locations)
			if (location.IsNodeMatch(node)) { location.override_level = overrideLevel; return; }
		locations.Add(new FactionNodeLevel(node.GetUID(), 0, overrideLevel));
	}

	public List<Node> GetNodes(bool onlyVisibleOnChart)
	{
		List<Node> nodes = new List<Node>();
		foreach (FactionNodeLevel location in locations)
		{
			if (location.GetLevel() < 1) continue;
			Node node = Node.FindByUID(location.uid);
			if (node && (!onlyVisibleOnChart || node.IsVisibleOnChart())) nodes.Add(node);
		}
		return nodes;
	}

	public static void LoadIcons()
	{
		foreach (Faction faction in pool.Values)
		{
			faction.spriteIcon = Game.LoadSprite("Faction/Icons/", faction.icon);
			faction.spriteIconGray = Game.LoadSprite("Faction/Icons/", faction.icon + "-gray");
			faction.spriteFlag = Game.LoadSprite("Faction/Flags/", faction.flag);
		}
	}

	public Sprite GetIcon() => spriteIcon;
	public Sprite GetIconGray() => spriteIconGray;
	public Sprite GetFlag() => spriteFlag;

	/// <summary>
	/// Puts every faction back to its start, before a save's factions are loaded.
	/// </summary>
	public static void Clear()
	{
		foreach (Faction faction in pool.Values)
		{
			faction.reputation = faction.startReputation;
			faction.debt = 0;
			faction.met = false;
			faction.claimedRewards.Clear();
			foreach (FactionNodeLevel location in faction.locations) location.override_level = 0;
		}
	}

	public static void Load(FactionSave save)
	{
		Faction faction = FindByUID(save.uid);
		if (!faction) return;
		faction.reputation = save.reputation;
		faction.debt = save.debt;
		faction.met = save.met;
		foreach (ClaimedRewardSave reward in save.claimedRewards) faction.claimedRewards.Add(new ClaimedReward(reward));
		foreach (FactionNodeLevel location in save.locations)
		{
			Node node = Node.FindByUID(location.uid);
			if (location.HasOverride() && node) faction.OverrideLocationLevel(node, location.GetLevel());
		}
	}
}
