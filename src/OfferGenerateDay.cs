using UnityEngine;

// Controls generate last offers
public class OfferGenerateDay
{
	public Faction faction;
	public int day; // Generate day	

	// --- Build, save -------------------------------------------------------------------------

	// Build new
	public OfferGenerateDay(Faction faction)
	{
		this.faction = faction;
		this.day = Game.game.calendar.GetDayCount();
	}

	// Build on save
	public OfferGenerateDay(OfferGenerateDaySave offerGenerateDaySave)
	{
		this.faction = Faction.FindByUID(offerGenerateDaySave.faction);
		this.day = offerGenerateDaySave.day;
	}

	// --- Faction cooldowns -------------------------------------------------------------------

	// Refresh last generation day (but not for reset)
	public void Refresh(bool reset = false)
	{
		this.day = reset ? 0 : Game.game.calendar.GetDayCount();
	}
}
