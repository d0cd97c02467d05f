using System;
using TMPro;
using UnityEngine;

/// <summary>
/// One rumor slot of the mansio, numbered from 1; its buy button passes the slot number.
/// </summary>
public class MansioRumor
{
	public int idx;
	public GameObject holder;
	public TextMeshProUGUI name;
	public TextMeshProUGUI description;
	public MansioTrade trade;

	public MansioRumor(Tooltip tooltip, string linkid, GameObject instance, GameObject holder, string buyBox, Action<int> buy, int idx)
	{
		this.idx = idx;
		this.holder = holder;
		name = holder.transform.Find("Name").GetComponent<TextMeshProUGUI>();
		description = holder.transform.Find("Description").GetComponent<TextMeshProUGUI>();
		trade = new MansioTrade(tooltip, linkid + idx, instance, holder.transform.Find(buyBox).gameObject, () => buy(idx));
	}
}
