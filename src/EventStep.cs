using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// One step of an event: its text, the portraits shown and the choices offered.
/// </summary>
public class EventStep : AirTableItem<EventStep>
{
	static int lastId;

	public GameEvent gameEvent;
	public string title = "";
	public string description = "";
	public string background = "";
	public bool noportrait;
	public List<Character> characters = new List<Character>();
	public List<string> npcs = new List<string>();
	public List<EventChoice> choices = new List<EventChoice>();
	readonly int id = ++lastId;

	/// <summary>
	/// A number unique among the loaded steps, used in the links of the event text.
	/// </summary>
	public int GetId() => id;

	public override string GetName() => title;

	public Sprite GetBackground() => background.Length > 0 ? Game.LoadSprite("Event/Background/", background, false) : null;

	/// <summary>
	/// choiceIdx counts from 1; false when the choice cannot be taken now.
	/// </summary>
	public bool SelectChoice(int choiceIdx) => gameEvent.SelectChoice(this, choiceIdx);

	/// <summary>
	/// The chance of success of the test in percent, with its modifiers and cap; 0 when the choice
	/// has no test.
	/// </summary>
	public int ComputeTestChance(ChoiceTest test)
	{
		if (test.chance == Chance.Unknown && test.value <= 0) return 0;
		int chance = test.value > 0 ? test.value : Game.GetChanceValue(test.chance);
		foreach (ChanceModifier modifier in test.chanceModifiers) chance += GetTestModifierValue(modifier, test.onlyLeader);
		int max = test.maxvalue > 0 ? test.maxvalue : test.maxchance != Chance.Unknown ? Game.GetChanceValue(test.maxchance) : 100;
		return Mathf.Clamp(chance, 1, max);
	}

	/// <summary>
	/// What the modifier adds to the chance when its source is at hand (a multiplying modifier
	/// counts once per piece held); 0 when it is not. onlyLeader counts only the leader's own perks.
	/// </summary>
	public int GetTestModifierValue(ChanceModifier modifier, bool onlyLeader)
	{
		Caravan caravan = game.caravan;
		int count = 0;
		if (modifier.perk) count = (onlyLeader ? game.leader.HasPerk(modifier.perk) : game.leader.HasPerkSummary(modifier.perk, 1, caravan.HasHeroSelect())) ? 1 : 0;
		else if (modifier.goods) count = caravan.cargo.CountGoodsQty(modifier.goods);
		else if (modifier.gear) count = caravan.gearHolder.GetCount(modifier.gear);
		else if (modifier.item) count = caravan.itemHolder.GetCount(modifier.item);
		else if (modifier.equipment) count = caravan.equipmentHolder.GetCount(modifier.equipment);
		else if (modifier.passenger) count = caravan.passengerHolder.Find(modifier.passenger) ? 1 : 0;
		else if (modifier.codex) count = modifier.codex.IsAvailable() ? 1 : 0;
		else if (!string.IsNullOrEmpty(modifier.journalID)) count = Journal.FindByUID(modifier.journalID) && Journal.FindByUID(modifier.journalID).IsAvailable() ? 1 : 0;
		else if (modifier.character) count = caravan.HasCharacter(modifier.character) ? 1 : 0;
		else if (modifier.gameEvent) count = GameEvent.GetTriggerCount(modifier.gameEvent) > 0 ? 1 : 0;
		else if (modifier.raceType != RaceType.Unknown) count = game.leader.GetRaceType() == modifier.raceType ? 1 : 0;
		else if (modifier.backgroundType != BackgroundType.Unknown) count = game.leader.GetBackgroundType() == modifier.backgroundType ? 1 : 0;
		else if (modifier.ambitionType != AmbitionType.Unknown) count = game.leader.GetAmbitionType() == modifier.ambitionType ? 1 : 0;
		else if (modifier.callingType != CallingType.Unknown) count = game.leader.GetCallingType() == modifier.callingType ? 1 : 0;
		if (!modifier.multiply && count > 1) count = 1;
		return count * Game.GetChanceModValue(modifier.chancemod);
	}

	public string GetTestModifierName(ChanceModifier modifier)
	{
		if (modifier.perk) return modifier.perk.GetName();
		if (modifier.goods) return modifier.goods.GetName();
		if (modifier.gear) return modifier.gear.GetName();
		if (modifier.item) return modifier.item.GetName();
		if (modifier.equipment) return modifier.equipment.GetName();
		if (modifier.passenger) return modifier.passenger.GetName();
		if (modifier.codex) return modifier.codex.GetName();
		if (!string.IsNullOrEmpty(modifier.journalID) && Journal.FindByUID(modifier.journalID)) return Journal.FindByUID(modifier.journalID).GetTitle();
		if (modifier.character) return modifier.character.GameName();
		if (modifier.gameEvent) return modifier.gameEvent.GetName();
		if (modifier.raceType != RaceType.Unknown) return modifier.raceType.ToString();
		if (modifier.backgroundType != BackgroundType.Unknown) return modifier.backgroundType.ToString();
		if (modifier.ambitionType != AmbitionType.Unknown) return modifier.ambitionType.ToString();
		return modifier.callingType.ToString();
	}
}
