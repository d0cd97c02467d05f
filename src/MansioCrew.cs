using System;
using TMPro;
using UnityEngine;

/// <summary>
/// One crew row of the mansio. With a sell box the buy and sell buttons sit in two boxes (trade1,
/// trade2); without one both are in the buy box (hire and dismiss). The swap row (Prop.None) has
/// no stock, upkeep or stats.
/// </summary>
public class MansioCrew
{
	public Prop prop;
	public TextMeshProUGUI qty;
	public TextMeshProUGUI upkeep;
	public TextMeshProUGUI stats;
	public MansioTrade trade1;
	public MansioTrade trade2;

	public MansioCrew(Tooltip tooltip, string linkid, GameObject instance, GameObject holder, Prop prop, string buyBox, string sellBox, Action<Prop> buy, Action<Prop> sell)
	{
		this.prop = prop;
		if (prop != Prop.None)
		{
			qty = holder.transform.Find("Qty").GetComponent<TextMeshProUGUI>();
			upkeep = holder.transform.Find("Upkeep").GetComponent<TextMeshProUGUI>();
			stats = holder.transform.Find("Stats").GetComponent<TextMeshProUGUI>();
		}
		GameObject buyHolder = holder.transform.Find(buyBox).gameObject;
		if (sellBox != null)
		{
			trade1 = new MansioTrade(tooltip, linkid, instance, buyHolder, () => buy(prop));
			trade2 = new MansioTrade(tooltip, linkid + "Sell", instance, holder.transform.Find(sellBox).gameObject, () => sell(prop));
		}
		else if (prop != Prop.None)
			trade1 = new MansioTrade(tooltip, linkid, instance, buyHolder, () => buy(prop), () => sell(prop));
		else
			trade1 = new MansioTrade(tooltip, linkid, instance, buyHolder, () => buy(prop));
	}
}
