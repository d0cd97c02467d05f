using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A perk with levels up to maxLevel: leader attributes, professions, combat traits, caravan roles,
/// leadership and qualities. A level may need other perks at given levels. Characters list their
/// starting and maximum levels here. Perks granted by equipment, gear and statuses are effect
/// levels, rebuilt by the Recalculate methods.
/// </summary>
public class Perk : AirTableItem<Perk>
{
	public string name;
	public string title;
	public string description = "";
	public PerkType type;
	public RoleType role;
	public int maxLevel = 1;
	public int version;                     // first build version that has the perk
	public bool available = true;
	public bool hidden;
	public bool leaderCompatible = true;
	public int prowessDependency;
	public List<int> costs = new List<int>();   // insight cost of each level; empty: the level itself
	public List<string> effectIds = new List<string>();
	public List<string> effectPropIds = new List<string>();
	// Level dependencies as three lists of the same length: for perk level dependencyPerkLevels[i],
	// dependencyPerkIds[i] must be at dependencyLevels[i]
	public List<string> dependencyPerkIds = new List<string>();
	public List<int> dependencyLevels = new List<int>();
	public List<int> dependencyPerkLevels = new List<int>();
	// Starting and maximum levels per character, as two lists of the same length each
	public List<string> initialCharacterIds = new List<string>();
	public List<int> initialCharacterLevels = new List<int>();
	public List<string> maxCharacterIds = new List<string>();
	public List<int> maxCharacterLevels = new List<int>();
	// Race-specific maximum levels, as two lists of the same length
	public List<RaceType> maxLevelRaces = new List<RaceType>();
	public List<int> raceMaxLevels = new List<int>();

	List<Effect> effectsCache;
	List<EffectProp> effectPropsCache;
	List<PerkLevelDependency> dependenciesCache;
	List<CharacterPerkLevel> characterMaximumCache, characterInitialCache;

	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }
	public List<EffectProp> effectProps { get { if (effectPropsCache == null) effectPropsCache = EffectProp.FindAllByUID(effectPropIds); return effectPropsCache; } }
	public List<PerkLevelDependency> dependencies { get { if (dependenciesCache == null) dependenciesCache = BuildDependencies(); return dependenciesCache; } }
	public List<CharacterPerkLevel> characterMaximum { get { if (characterMaximumCache == null) characterMaximumCache = BuildCharacterLevels(maxCharacterIds, maxCharacterLevels); return characterMaximumCache; } }
	List<CharacterPerkLevel> characterInitial { get { if (characterInitialCache == null) characterInitialCache = BuildCharacterLevels(initialCharacterIds, initialCharacterLevels); return characterInitialCache; } }

	List<PerkLevelDependency> BuildDependencies()
	{
		List<PerkLevelDependency> list = new List<PerkLevelDependency>();
		for (int i = 0; i < dependencyPerkIds.Count && i < dependencyLevels.Count; i++)
		{
			Perk perk = FindByUID(dependencyPerkIds[i]);
			if (perk) list.Add(new PerkLevelDependency(new List<Perk> { perk }, dependencyLevels[i], i < dependencyPerkLevels.Count ? dependencyPerkLevels[i] : 1));
		}
		return list;
	}

	static List<CharacterPerkLevel> BuildCharacterLevels(List<string> characterIds, List<int> levels)
	{
		List<CharacterPerkLevel> list = new List<CharacterPerkLevel>();
		for (int i = 0; i < characterIds.Count && i < levels.Count; i++)
		{
			Character character = Character.FindByUID(characterIds[i]);
			if (character) list.Add(new CharacterPerkLevel(character, levels[i]));
		}
		return list;
	}

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public string GetDescription() => description;
	public override bool IsAvailable() => available;
	public bool IsVisible() => !hidden;
	public RoleType ToRole() => role;

	public int GetMaxLevel(RaceType race)
	{
		int idx = maxLevelRaces.IndexOf(race);
		return idx >= 0 && idx < raceMaxLevels.Count ? raceMaxLevels[idx] : maxLevel;
	}

	public static Perk GetTerrifying() => FindByName("Terrifying");
	public static Perk GetExploit() => FindByName("Exploit");
	public static Perk GetImpervious() => FindByName("Impervious");
	public static Perk GetUnstoppable() => FindByName("Unstoppable");
	public static Perk GetTraverse() => FindByName("Traverse");
	public static Perk GetCommand() => FindByName("Command");

	public static List<Perk> ListByPerkType(PerkType type)
	{
		List<Perk> list = new List<Perk>();
		foreach (Perk perk in pool.Values) if (perk.type == type) list.Add(perk);
		return list;
	}

	public static string FormatPerkType(PerkType type, bool plural)
	{
		switch (type)
		{
			case PerkType.Attribute: return plural ? "Attributes" : "Attribute";
			case PerkType.Profession: return plural ? "Professions" : "Profession";
			case PerkType.CombatTrait: return plural ? "Combat Traits" : "Combat Trait";
			case PerkType.CaravanRole: return plural ? "Caravan Roles" : "Caravan Role";
			case PerkType.Leadership: return "Leadership";
			case PerkType.Quality: return plural ? "Qualities" : "Quality";
		}
		return type.ToString();
	}

	/// <summary>
	/// The perks the character may have, at their maximum levels, of one type or of all types.
	/// </summary>
	public static List<PerkEntry> GetMaximumForCharacter(Character character, PerkType type = PerkType.Unknown)
	{
		List<PerkEntry> list = new List<PerkEntry>();
		foreach (Perk perk in pool.Values)
		{
			if (type != PerkType.Unknown && perk.type != type) continue;
			foreach (CharacterPerkLevel cpl in perk.characterMaximum)
				if (cpl.character == character) list.Add(new PerkEntry(perk, cpl.level, 0, false));
		}
		return list;
	}

	public static List<PerkEntry> GetInitialForCharacter(Character character)
	{
		List<PerkEntry> list = new List<PerkEntry>();
		foreach (Perk perk in pool.Values)
			foreach (CharacterPerkLevel cpl in perk.characterInitial)
				if (cpl.character == character) list.Add(new PerkEntry(perk, cpl.level, 0, false));
		return list;
	}

	public static int CountPerkTypeLevel(PerkType type, Character character)
	{
		GameCharacter gchar = game.caravan.GetGameCharacter(character);
		if (gchar == null) return 0;
		int count = 0;
		foreach (PerkEntry entry in gchar.perks.GetEntries()) if (entry.perk.type == type) count += entry.GetLevel();
		return count;
	}

	/// <summary>
	/// The perks each level depends on, at their required levels.
	/// </summary>
	public List<PerkEntry> GetDependencies()
	{
		List<PerkEntry> list = new List<PerkEntry>();
		foreach (PerkLevelDependency dependency in dependencies)
			foreach (Perk perk in dependency.perks) list.Add(new PerkEntry(perk, dependency.level, 0, false));
		return list;
	}

	/// <summary>
	/// The dependencies and theirs, each perk once at the highest level required of it.
	/// </summary>
	public List<PerkEntry> GetRecursiveDependencies()
	{
		List<PerkEntry> result = new List<PerkEntry>();
		List<Perk> visited = new List<Perk> { this };
		List<PerkEntry> open = GetDependencies();
		while (open.Count > 0)
		{
			PerkEntry entry = open[0];
			open.RemoveAt(0);
			PerkEntry known = result.Find(e => e.perk == entry.perk);
			if (known == null) result.Add(entry);
			else if (known.GetLevel(false) < entry.GetLevel(false)) result[result.IndexOf(known)] = entry;
			if (!visited.Contains(entry.perk))
			{
				visited.Add(entry.perk);
				open.AddRange(entry.perk.GetDependencies());
			}
		}
		return result;
	}

	/// <summary>
	/// Insight cost of raising the perk from one level to another. Each leadership level already
	/// held makes a further leadership level cost one more.
	/// </summary>
	public int GetCost(int fromLevel, int toLevel, int leadershipLevels, int discount = 0)
	{
		int cost = 0;
		for (int level = fromLevel + 1, step = 0; level <= toLevel; level++, step++)
		{
			cost += level - 1 < costs.Count ? costs[level - 1] : level;
			if (type == PerkType.Leadership) cost += Mathf.Max(0, leadershipLevels) + step;
		}
		return Mathf.Max(0, cost - discount);
	}

	public string FormatEffects()
	{
		string s = "";
		foreach (Effect effect in effects) s += "\n" + effect.Format(Colorize.Tooltip);
		return s;
	}

	/// <summary>
	/// The requirements of the next level, red where the character (or the planned levels of
	/// virtualPerk) does not meet them.
	/// </summary>
	public string FormatDependency(int level, Character character, VirtualPerk virtualPerk = null)
	{
		string s = "";
		GameCharacter gchar = character ? game.caravan.GetGameCharacter(character) : null;
		foreach (PerkLevelDependency dependency in dependencies)
		{
			if (dependency.perklevel != level + 1) continue;
			foreach (Perk perk in dependency.perks)
			{
				int has = virtualPerk != null ? virtualPerk.LoadPerkLevel(perk) : gchar != null ? gchar.perks.GetLevel(perk) : 0;
				bool met = has >= dependency.level;
				s += "\n" + (met ? "" : "<color=" + VisualTweak.Red + ">") + "Requires " + perk.GetTitle() + " " + dependency.level.ToRoman() + (met ? "" : "</color>");
			}
		}
		if (prowessDependency > 0)
		{
			bool met = virtualPerk != null ? virtualPerk.prowess >= prowessDependency : gchar == null || gchar.GetProperty(Prop.Prowess) >= prowessDependency;
			s += "\n" + (met ? "" : "<color=" + VisualTweak.Red + ">") + "Requires Prowess " + prowessDependency + (met ? "" : "</color>");
		}
		return s.Length > 0 ? "\n" + s : s;
	}

	public string GetTooltip(int? level = null)
	{
		string s = "<b><size=" + VisualTweak.TooltipHeaderSize + "%>" + GetTitle() + (level > 1 ? " " + level.Value.ToRoman() : "") + "</size></b>";
		s += FormatEffects();
		if (description.Length > 0) s += "\n\n" + GetDescription();
		return s;
	}

	/// <summary>
	/// The leader's effect levels from mounted equipment and from caravan statuses on the leader.
	/// </summary>
	public static void RecalculateLeaderPerkEffects()
	{
		PerkManager perks = game.leader.perks;
		perks.ClearEffects();
		foreach (Perk perk in pool.Values)
		{
			game.caravan.equipmentHolder.FindEquipmentsByGrantedPerk(perk, out int equipmentLevel);
			game.caravan.FindStatusesByGrantedPerk(perk, new List<PropertyTarget> { PropertyTarget.Leader }, out int statusLevel);
			if (equipmentLevel + statusLevel != 0) perks.AddEffect(perk, equipmentLevel + statusLevel, true);
		}
		perks.CollectEntriesWithEffects();
	}

	/// <summary>
	/// Each companion's effect levels from the gear it wears and from its own statuses.
	/// </summary>
	public static void RecalculateCompanionPerkEffects()
	{
		foreach (GameCharacter gchar in game.caravan.characters)
		{
			gchar.perks.ClearEffects();
			foreach (Perk perk in pool.Values)
			{
				game.caravan.gearHolder.FindGearsByGrantedPerk(perk, gchar.character, out int gearLevel);
				gchar.FindStatusesByGrantedPerk(perk, out int statusLevel);
				if (gearLevel + statusLevel != 0) gchar.perks.AddEffect(perk, gearLevel + statusLevel, true);
			}
			gchar.perks.CollectEntriesWithEffects();
		}
	}

	/// <summary>
	/// The comitatus' effect levels from caravan statuses on the crew and the comitatus.
	/// </summary>
	public static void RecalculateComitatusPerkEffects()
	{
		PerkManager perks = game.comitatus.perks;
		perks.ClearEffects();
		foreach (Perk perk in pool.Values)
		{
			game.caravan.FindStatusesByGrantedPerk(perk, new List<PropertyTarget> { PropertyTarget.Crew, PropertyTarget.Comitatus }, out int statusLevel);
			if (statusLevel != 0) perks.AddEffect(perk, statusLevel, true);
		}
		perks.CollectEntriesWithEffects();
	}
}
