/*
 * Numeric properties get their Prop from their name in LoadFromJSON, and RunAfterSync then turns
 * the stored id strings into the max property, effects, perks and auto dependencies, flagging each
 * referenced max. CreateProperties builds one PropInstance per Prop for a target category and
 * wires each bounded instance to its max. Static helpers clamp every caravan and companion
 * instance, drop cached caravan reads, and add or remove statuses whose auto dependencies are met.
 * Other helpers map between a crew Prop and its suffixed Props purely by enum name.
 */
using System;
using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A caravan or companion property. Numeric ones are named after their Prop; statuses (type Status)
/// have no Prop and are found by name or id.
/// </summary>
public class Property : AirTableItem<Property>
{
	/// <summary>
	/// For numeric properties this must match a Prop member's name, since LoadFromJSON parses prop
	/// from it; an unmatched name leaves prop as Prop.None.
	/// </summary>
	public string name = "";
	public string title = "";
	public string titlePlural = "";
	public string description = "";
	public string simpleDescription = "";
	public string statusDescription = "";
	public PropertyType type = PropertyType.Numeric;
	public PropertyTarget target = PropertyTarget.Comitatus;
	public PropertyTargetCategory targetCategory = PropertyTargetCategory.Caravan;
	public int min;
	public int initial;
	/// <summary>
	/// Id of the property that bounds this one; RunAfterSync resolves it into max and flags that
	/// property with isMax.
	/// </summary>
	public string maxId = "";
	public bool computedBase;
	public bool readOnlyBase;
	public bool collection;
	public bool effectAccess = true;
	public bool hidden;
	public bool percentage;
	public bool lowerIsBetter;
	public bool available = true;
	public PropertyDurationType durationType;
	public int minduration;
	public int maxduration;
	/// <summary>
	/// Id arrays that RunAfterSync swaps for the matching Effect and Perk objects in the
	/// non-serialized fields below.
	/// </summary>
	public string[] statusEffectIds = new string[0];
	public string[] campEffectIds = new string[0];
	public string[] perkGrantedIds = new string[0];
	public string[] perkGrantedLevel2Ids = new string[0];
	public string[] perkRemovedIds = new string[0];
	/// <summary>
	/// Dependency ids checked by UpdateStatuses under autoScope; RunAfterSync resolves them into
	/// autoAdd and autoRemove.
	/// </summary>
	public string autoAddId = "";
	public string autoRemoveId = "";
	public DependencyScope autoScope;

	[System.NonSerialized] public Prop prop;
	[System.NonSerialized] public Property max;
	[System.NonSerialized] public List<Effect> statusEffects = new List<Effect>();
	[System.NonSerialized] public Effect[] campEffects = new Effect[0];
	[System.NonSerialized] public List<Perk> perkGranted = new List<Perk>();
	[System.NonSerialized] public List<Perk> perkGrantedLevel2 = new List<Perk>();
	[System.NonSerialized] public List<Perk> perkRemoved = new List<Perk>();
	Dependency autoAdd;
	Dependency autoRemove;
	/// <summary>
	/// Set only from another property's RunAfterSync, when that property names this one as its max.
	/// </summary>
	bool isMax;

	// Cache reads of caravan properties (console "boost"); enableBoost lets Get store them.
	public static bool boost = true;
	public static bool enableBoost = true;
	public static int clampCounter;
	public static int invalidateCacheCounter;

	public override void LoadFromJSON(string jsonData)
	{
		base.LoadFromJSON(jsonData);
		// Statuses keep Prop.None even when their name matches a Prop, so FindByProp and
		// CreateProperties never pick them up.
		prop = type == PropertyType.Numeric ? String.ParseEnum<Prop>(name, Prop.None) : Prop.None;
	}

	public override void RunAfterSync(string jsonData)
	{
		max = FindByUID(maxId);
		statusEffects = Effect.FindAllByUID(statusEffectIds);
		campEffects = Effect.FindAllByUID(campEffectIds).ToArray();
		perkGranted = Perk.FindAllByUID(perkGrantedIds);
		perkGrantedLevel2 = Perk.FindAllByUID(perkGrantedLevel2Ids);
		perkRemoved = Perk.FindAllByUID(perkRemovedIds);
		autoAdd = Dependency.FindByUID(autoAddId);
		autoRemove = Dependency.FindByUID(autoRemoveId);
		// Flagging the referenced max here is what makes GetLoadOrder put it first and
		// IsMaxProperty report it.
		if (max) max.isMax = true;
	}

	public override string GetName() => name;

	// Maxima load before the properties they bound, so a loaded value is not clamped to a stale max.
	public int GetLoadOrder() => isMax ? 0 : 1;
	public override string GetTitle() => GetTitle(false);
	/// <summary>
	/// With plural true and an empty titlePlural, a set title is returned; with both empty, the
	/// name.
	/// </summary>
	public string GetTitle(bool plural) => plural && titlePlural.Length > 0 ? titlePlural : (title.Length > 0 ? title : name);
	public string GetDescription() => description;
	public string GetSimpleDescription() => simpleDescription.Length > 0 ? simpleDescription : description;
	public override bool IsAvailable() => available;
	public bool IsHidden() => hidden;
	public bool IsPercentage() => percentage;
	public bool IsPropList(List<Prop> propList) => propList.Contains(prop);
	/// <summary>
	/// ToPropList returns PropList.Empty itself for props without a list, so this comparison
	/// singles out collection props that sum a list.
	/// </summary>
	public bool IsCrewCollection() => collection && ToPropList(prop) != PropList.Empty;

	/// <summary>
	/// A max property is the bound max of another property.
	/// </summary>
	public bool IsMaxProperty() => isMax;

	public string GetStatusDescription(Colorize colorize = Colorize.None)
	{
		// Each status effect follows on its own line; the separator is skipped while the text is
		// empty, so it never starts with a blank line.
		string text = statusDescription.Length > 0 ? statusDescription : description;
		foreach (Effect effect in statusEffects) text += (text.Length > 0 ? "\n" : "") + effect.Format(colorize);
		return text;
	}

	public string GetStatusTooltip(bool header, bool duration)
	{
		string t = header ? "<b>" + GetTitle() + "</b>\n" : "";
		t += GetStatusDescription(Colorize.Tooltip);
		if (duration)
		{
			// E.g. minduration 2 and maxduration 5 give "2-5 days", equal values "3 days"; other
			// duration types add nothing.
			if (durationType == PropertyDurationType.Days) t += "\n" + (minduration == maxduration ? minduration.ToString() : minduration + "-" + maxduration) + " days";
			else if (durationType == PropertyDurationType.Persistent) t += "\n(Persistent)";
		}
		return t;
	}

	/// <summary>
	/// Any write to a base value drops the cached caravan reads.
	/// </summary>
	public void OnChange() => InvalidateCache();

	public bool CheckAutoRemove(DependencyScope scope)
	{
		if (!autoRemove) return false;
		// Always matches any autoScope; any other scope must equal this property's autoScope.
		if (scope != DependencyScope.Always && scope != autoScope) return false;
		return autoRemove.IsMet(null, null);
	}

	/// <summary>
	/// A null character means the caravan, whose perks are the leader's.
	/// </summary>
	PerkManager GetPerkManager(GameCharacter gchar) => gchar != null ? gchar.perks : Game.game.leader.perks;

	/// <summary>
	/// Adds granted perks at levels 1 and 2 and takes away removed ones; RemoveStatusPerks is the
	/// exact inverse, so calling both in turn leaves the perk levels as before.
	/// </summary>
	public void AddStatusPerks(GameCharacter gchar)
	{
		PerkManager perks = GetPerkManager(gchar);
		foreach (Perk perk in perkGranted) perks.AddEffect(perk, 1, true);
		foreach (Perk perk in perkGrantedLevel2) perks.AddEffect(perk, 2, true);
		foreach (Perk perk in perkRemoved) perks.SubEffect(perk, 1);
	}

	public void RemoveStatusPerks(GameCharacter gchar)
	{
		PerkManager perks = GetPerkManager(gchar);
		foreach (Perk perk in perkGranted) perks.SubEffect(perk, 1);
		foreach (Perk perk in perkGrantedLevel2) perks.SubEffect(perk, 2);
		foreach (Perk perk in perkRemoved) perks.AddEffect(perk, 1, true);
	}

	//# Pool lookups ############################################################################
	public static Property FindByProp(Prop prop)
	{
		// Every status carries Prop.None, so returning early keeps a search for None from landing
		// on an arbitrary status.
		if (prop == Prop.None) return null;
		foreach (Property p in pool.Values) if (p.prop == prop) return p;
		return null;
	}

	public static PropInstance FindByProperty(Dictionary<Prop, PropInstance> properties, Property property)
	{
		PropInstance instance;
		// A null property, or one whose Prop has no instance in the dictionary, gives null.
		return property && properties.TryGetValue(property.prop, out instance) ? instance : null;
	}

	public static List<Property> GetAvailablePool() => GetPool(true);

	public static List<Property> GetStatusPool(PropertyTargetCategory category)
	{
		List<Property> list = new List<Property>();
		foreach (Property p in pool.Values)
			if (p.type == PropertyType.Status && p.IsAvailable() && (category == PropertyTargetCategory.Any || p.targetCategory == category)) list.Add(p);
		return list;
	}

	public static Property GetHurt() => FindByName("Hurt");
	public static Property GetWounded() => FindByName("Wounded");
	public static Property GetSeverelyWounded() => FindByName("SeverelyWounded");
	public static Property GetMortallyWounded() => FindByName("MortallyWounded");
	public static Property GetAllMounted() => FindByName("AllMounted");
	public static Property GetEnchanted() => FindByName("Enchanted");
	public static Property GetEnchantedArmedCrew() => FindByName("EnchantedArmedCrew");
	public static Property GetMoveBoost() => FindByName("MoveBoost");

	/// <summary>
	/// One instance per available numeric property of the category, numeric properties with a max
	/// property bound to the instance of that max.
	/// </summary>
	public static Dictionary<Prop, PropInstance> CreateProperties(PropertyTargetCategory category, GameCharacter gchar = null)
	{
		Dictionary<Prop, PropInstance> properties = new Dictionary<Prop, PropInstance>();
		// First pass: properties without a max, so every max instance exists before the bounded
		// ones look it up.
		foreach (Property p in GetAvailablePool())
			if (p.type == PropertyType.Numeric && p.prop != Prop.None && (p.targetCategory == category || p.targetCategory == PropertyTargetCategory.Any))
				if (!p.max) properties[p.prop] = new PropInstance(p, p.initial, p.min, null, gchar);
		foreach (Property p in GetAvailablePool())
			if (p.type == PropertyType.Numeric && p.prop != Prop.None && (p.targetCategory == category || p.targetCategory == PropertyTargetCategory.Any))
				if (p.max)
				{
					PropInstance max;
					// If the max's Prop has no instance here, max stays null and the instance is
					// created unbounded.
					properties.TryGetValue(p.max.prop, out max);
					properties[p.prop] = new PropInstance(p, p.initial, p.min, max, gchar);
					// Links back so the max instance knows the instance it bounds.
					if (max != null) max.LinkBaseProp(properties[p.prop]);
				}
		return properties;
	}

	//# Caravan-wide upkeep ##########################################################################
	static IEnumerable<PropInstance> AllInstances()
	{
		// Yields nothing without a game or caravan, so ClampAll clamps nothing then.
		if (Game.game == null || Game.game.caravan == null) yield break;
		foreach (PropInstance instance in Game.game.caravan.properties.Values) yield return instance;
		foreach (GameCharacter gchar in Game.game.caravan.characters)
			foreach (PropInstance instance in gchar.properties.Values) yield return instance;
	}

	public static void InvalidateCache()
	{
		invalidateCacheCounter++;
		if (Game.game == null || Game.game.caravan == null) return;
		// Only caravan-level instances are flagged; companion instances keep their cache state.
		foreach (PropInstance instance in Game.game.caravan.properties.Values) instance.cached = false;
	}

	public static void ClampAll()
	{
		clampCounter++;
		foreach (PropInstance instance in AllInstances()) instance.Clamp();
		// Clamping can change values the cached caravan reads were based on, so the cache is
		// dropped afterwards.
		InvalidateCache();
	}

	/// <summary>
	/// Clamps the four camp statuses; their max properties bound them.
	/// </summary>
	public static void ClampStatusProperties()
	{
		foreach (Prop prop in PropList.Status)
		{
			PropInstance instance = Game.game.caravan.FindProperty(prop);
			if (instance != null) instance.Clamp();
		}
		InvalidateCache();
	}

	public static void EnableBoost(bool enable)
	{
		enableBoost = enable;
		// Dropping the cache keeps a value cached under the old setting from being read again.
		InvalidateCache();
	}

	public static void SetBoost(bool enable)
	{
		boost = enable;
		InvalidateCache();
	}

	/// <summary>
	/// Adds the statuses whose auto-add dependency is met and removes those whose auto-remove one
	/// is, on the caravan or, given gchar, on that companion. Always checks every status.
	/// </summary>
	public static void UpdateStatuses(DependencyScope scope, GameCharacter gchar = null)
	{
		Caravan caravan = Game.game.caravan;
		PropertyTargetCategory category = gchar != null ? PropertyTargetCategory.Companion : PropertyTargetCategory.Caravan;
		foreach (Property p in GetStatusPool(category))
		{
			bool has = gchar != null ? gchar.HasStatus(p) : caravan.HasStatus(p);
			// A held status can only be removed and an unheld one only added, so each status
			// changes at most once per call.
			if (has && p.CheckAutoRemove(scope))
			{
				if (gchar != null) gchar.RemoveStatus(p); else caravan.RemoveStatus(p);
			}
			else if (!has && p.autoAdd && (scope == DependencyScope.Always || scope == p.autoScope) && p.autoAdd.IsMet(gchar, null))
			{
				if (gchar != null) gchar.AddStatus(p); else caravan.AddStatus(p);
			}
		}
	}

	//# Prop conversions ###########################################################################
	static Prop Parse(string name) => String.ParseEnum<Prop>(name, Prop.None);

	/// <summary>
	/// Companion is spelled Hero in suffixed names, e.g. ToUpkeep(Companion) parses "HeroUpkeep"; a
	/// name that is no Prop member gives Prop.None.
	/// </summary>
	static Prop ToCrewSuffix(Prop prop, string suffix) => Parse((prop == Prop.Companion ? "Hero" : prop.ToString()) + suffix);

	static Prop FromCrewSuffix(Prop prop, string suffix)
	{
		string s = prop.ToString();
		// Without the suffix the result is None; otherwise the suffix is cut and Hero mapped back,
		// so FromCargo of HeroCargo gives Companion.
		if (!s.EndsWith(suffix)) return Prop.None;
		s = s.Substring(0, s.Length - suffix.Length);
		return s == "Hero" ? Prop.Companion : Parse(s);
	}

	public static Prop ToUpkeep(Prop prop) => ToCrewSuffix(prop, "Upkeep");
	public static Prop FromUpkeep(Prop prop) => FromCrewSuffix(prop, "Upkeep");
	public static Prop ToConsumption(Prop prop) => ToCrewSuffix(prop, "Consumption");
	public static Prop FromConsumption(Prop prop) => FromCrewSuffix(prop, "Consumption");
	public static Prop ToWorkforce(Prop prop) => ToCrewSuffix(prop, "Workforce");
	public static Prop FromWorkforce(Prop prop) => FromCrewSuffix(prop, "Workforce");
	public static Prop ToWorkforceNeed(Prop prop) => ToCrewSuffix(prop, "WorkforceNeed");
	public static Prop FromWorkforceNeed(Prop prop) => FromCrewSuffix(prop, "WorkforceNeed");
	public static Prop ToCargo(Prop prop) => ToCrewSuffix(prop, "Cargo");
	public static Prop FromCargo(Prop prop) => FromCrewSuffix(prop, "Cargo");
	public static Prop ToCombatStrength(Prop prop) => ToCrewSuffix(prop, "CS");
	public static Prop ToDefense(Prop prop) => ToCrewSuffix(prop, "Def");

	public static Prop FromCSDef(Prop prop)
	{
		// A prop ending in CS is read through the CS suffix first; the Def suffix is tried only
		// when that gives None.
		Prop crew = FromCrewSuffix(prop, "CS");
		return crew != Prop.None ? crew : FromCrewSuffix(prop, "Def");
	}

	/// <summary>
	/// The crew prop an outpost prop counts, e.g. SlaveOutpost gives Slave.
	/// </summary>
	public static Prop ToComitatusCrew(Prop prop) => FromCrewSuffix(prop, "Outpost");

	/// <summary>
	/// The PropList a collection prop sums (e.g. CrewArmed), PropList.Empty for others.
	/// </summary>
	public static List<Prop> ToPropList(Prop prop)
	{
		// Reflection looks up a public field of PropList named exactly as the prop, read as a
		// static member through GetValue(null).
		System.Reflection.FieldInfo field = typeof(PropList).GetField(prop.ToString());
		return field != null && prop != Prop.None ? (List<Prop>)field.GetValue(null) : PropList.Empty;
	}
}
