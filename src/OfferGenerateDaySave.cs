/*
 * Saves an OfferGenerateDay as its faction's UID, or "" when there is none, plus the stored day
 * count.
 */
using UnityEngine;

// Save / load state of OfferGenerateDay
[System.Serializable]
public class OfferGenerateDaySave
{
	public string faction;
	public int day;

	// Save
	public OfferGenerateDaySave(OfferGenerateDay offerGenerateDay)
	{
		this.faction = offerGenerateDay.faction ? offerGenerateDay.faction.GetUID() : "";
		this.day = offerGenerateDay.day;
	}
}
