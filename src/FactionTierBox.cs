using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward row of a faction tier: a container (goods or items) or a caravan status.
/// </summary>
public class FactionTierBox
{
	public GameObject instanceGO;
	public int tier;
	public int rowcount;
	public Faction faction;
	public Container container;
	public Property status;
	public Image tierIcon;
	public string description;
	public TextMeshProUGUI descriptionText;
	public TextMeshProUGUI claimedText;
	public ButtonUI btnClaim;
	public string tooltiplink;

	/// <summary>
	/// Hands the reward to the caravan and records it on the faction. Goods that do not fit go
	/// through the throw-out; a lapsed status is given again without a second record.
	/// </summary>
	public void Claim()
	{
		Caravan caravan = Game.game.caravan;
		if (container)
		{
			Console.ClickLog("faction.Claim " + container.GetDescription());
			if (container.IsGoods())
			{
				if (caravan.cargo.IsAvailableSlotsForGoods(container.goods, container.num)) caravan.cargo.Add(container.goods, container.num);
				else caravan.cargo.AddThrow(container.goods, container.num);
			}
			else if (container.IsItem())
				caravan.itemHolder.Add(container.item, container.num);
			faction.claimedRewards.Add(new ClaimedReward(tier, container));
		}
		else if (status)
		{
			Console.ClickLog("faction.Claim " + status.GetName());
			caravan.AddStatus(status);
			if (!faction.IsClaimed(tier, status))
				faction.claimedRewards.Add(new ClaimedReward(tier, status));
		}
		Game.game.sound.ClickSfx();
		caravan.InvalidateUI();
	}
}
