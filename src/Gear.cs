using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Personal gear worn by a companion. Mounted gear gives its effects and impacts to the wearer and
/// its granted perks to the wearer's perks.
/// </summary>
public class Gear : AirTableItem<Gear>
{
	public string name;
	public string title;
	public string description;
	public string icon;
	public int price;
	public WareRarity rarity;
	public List<string> effectIds = new List<string>();
	// Older impact modifiers, as two lists of the same length: the property and its modification
	public List<ImpactProperty> impactProps = new List<ImpactProperty>();
	public List<string> impactMods = new List<string>();
	public List<string> perkRequirementIds = new List<string>();
	public List<string> perkGrantedIds = new List<string>();
	public List<string> perkGrantedLevel2Ids = new List<string>();

	public List<ImpactBlock> effectsOld = new List<ImpactBlock>();

	List<Effect> effectsCache;
	List<Perk> perkRequirementsCache, perkGrantedCache, perkGrantedLevel2Cache;
	Sprite sprite;

	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }
	public List<Perk> perkRequirements { get { if (perkRequirementsCache == null) perkRequirementsCache = Perk.FindAllByUID(perkRequirementIds); return perkRequirementsCache; } }
	public List<Perk> perkGranted { get { if (perkGrantedCache == null) perkGrantedCache = Perk.FindAllByUID(perkGrantedIds); return perkGrantedCache; } }
	public List<Perk> perkGrantedLevel2 { get { if (perkGrantedLevel2Cache == null) perkGrantedLevel2Cache = Perk.FindAllByUID(perkGrantedLevel2Ids); return perkGrantedLevel2Cache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	public override void LoadFromJSON(string jsonData)
	{
		base.LoadFromJSON(jsonData);
		effectsOld = new List<ImpactBlock>();
		for (int i = 0; i < impactProps.Count && i < impactMods.Count; i++)
			if (String.ParseModification(impactMods[i], out ModValue mod)) effectsOld.Add(new ImpactBlock(impactProps[i], mod));
	}

	/// <summary>
	/// Runs after every table is loaded: references are resolved again against the final pools.
	/// </summary>
	public static void PostInit()
	{
		foreach (Gear gear in pool.Values)
		{
			gear.effectsCache = null;
			gear.perkRequirementsCache = gear.perkGrantedCache = gear.perkGrantedLevel2Cache = null;
		}
	}

	public static void LoadIcons()
	{
		foreach (Gear gear in pool.Values) gear.sprite = Game.LoadSprite("Gear/Icons/", gear.icon);
	}

	public Sprite GetIcon() => sprite;

	// Granted perks count on the wearer as effect levels: 1 each, 2 for the level-2 list
	public void AddGrantedPerks(Character character)
	{
		GameCharacter gchar = Game.game.caravan.GetGameCharacter(character);
		if (gchar == null) return;
		foreach (Perk perk in perkGranted) gchar.perks.AddEffect(perk, 1, true);
		foreach (Perk perk in perkGrantedLevel2) gchar.perks.AddEffect(perk, 2, true);
	}

	public void RemoveGrantedPerks(Character character)
	{
		GameCharacter gchar = Game.game.caravan.GetGameCharacter(character);
		if (gchar == null) return;
		foreach (Perk perk in perkGranted) gchar.perks.SubEffect(perk, 1);
		foreach (Perk perk in perkGrantedLevel2) gchar.perks.SubEffect(perk, 2);
	}

	public int GetPrice(PriceMode mode = PriceMode.Base) => TradePrice(price, mode);

	public int GetMarketPrice(MarketBlock marketBlock) => TradeMarketPrice(price, marketBlock);

	/// <summary>
	/// With a character, requirements that character does not meet are marked; mountChar names the
	/// companion wearing it.
	/// </summary>
	public string GetTooltip(Character character = null, Character mountChar = null)
	{
		string s = "<b>" + GetTitle() + "</b>";
		if (!string.IsNullOrEmpty(description)) s += "\n" + description;
		foreach (Effect effect in effects) s += "\n" + effect.Format(Colorize.Tooltip);
		if (effectsOld.Count > 0) s += "\n" + ImpactBlock.ToString(effectsOld, Colorize.Tooltip);
		foreach (Perk perk in perkGranted) s += "\nGrants " + perk.GetName();
		foreach (Perk perk in perkGrantedLevel2) s += "\nGrants " + perk.GetName() + " II";
		foreach (Perk perk in perkRequirements)
		{
			bool met = !character || Game.game.leader.GetPerkLevelCompanion(perk, character, false, false, true) > 0;
			s += "\n" + (met ? "" : "<color=" + VisualTweak.Red + ">") + "Requires " + perk.GetName() + (met ? "" : "</color>");
		}
		if (mountChar) s += "\nWorn by " + mountChar.GameName();
		return s;
	}
}
