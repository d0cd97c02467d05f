/*
 * Holds one combat skill record and answers what combat and UI code ask of it: its kind and
 * targeting, its effects, damage and accuracy text, tooltips and sounds. Id references are
 * resolved in two ways. Phase 2 and random skills are set in RunAfterSync, while effects, spawns
 * and the dependency are looked up on first access and cached. Sound pools are built per category
 * on demand and kept until DestroyAllSounds clears them. LoadIcons sets every pooled skill's icon
 * from its level 1 id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A combat skill. Higher levels of a skill are records of their own, with the id of level 1
/// followed by "-level" (e.g. "skill-strike-2").
/// </summary>
public class Skill : AirTableItem<Skill>
{
	public const int MAX_LEVEL = 3;
	/// <summary>
	/// The airtable UID that ApplyMarksman looks for among the attacker's active effects.
	/// </summary>
	const string MarksmanCoverEffect = "recz0AtTiKUCT2NVs";

	public string name = "";
	public string description = "";
	public string sfx = "";
	public int level = 1;
	public SkillType type;
	public SkillTarget target;
	public SkillGroup group;
	public SkillExtraType extraType;
	public SkillExtraAction extraAction;
	public SkillEffectTarget effectTarget;
	public SkillField field;
	public AnimType anim;
	public AnimType prepareAnim;
	public float prepareDuration;
	public float extraDelay;
	public bool uniterruptable;
	public bool mediate;
	public bool alsoselftarget;
	public bool mark;
	public SkillProjectile projectile;
	public EffectResistType damageType;
	public int mindamage;
	public int maxdamage;
	public int minhealing;
	public int maxhealing;
	public int accmodifier;
	public int critical;
	public int powerCost;
	public SkillAntiDefense[] antiDefenses = new SkillAntiDefense[0];
	public DependencyTarget dependencyScope;
	public List<PerkLevelDependency> dependencies = new List<PerkLevelDependency>();
	public List<DecaleEffect> hitDecaleEffects = new List<DecaleEffect>();
	public List<DecaleEffect> missDecaleEffects = new List<DecaleEffect>();
	public string phase2Id = "";
	public string[] randomSkillIds = new string[0];
	public string[] effectIds = new string[0];
	public string[] reflexEffectIds = new string[0];
	public string[] spawnIds = new string[0];
	public string dependencyId = "";

	[System.NonSerialized] public Skill phase2;
	[System.NonSerialized] public List<Skill> randomSkills = new List<Skill>();
	[System.NonSerialized] public Sprite icon;

	List<EffectProp> effectsCache;
	List<EffectProp> reflexEffectsCache;
	List<Character> spawnCache;
	Dependency dependencyCache;
	readonly Dictionary<SfxCategory, SfxPool> sfxPools = new Dictionary<SfxCategory, SfxPool>();

	// Effect props, characters and dependencies load after skills, so they are looked up on first use.
	public List<EffectProp> effects { get { if (effectsCache == null) effectsCache = EffectProp.FindAllByUID(effectIds); return effectsCache; } }
	public List<EffectProp> reflexEffects { get { if (reflexEffectsCache == null) reflexEffectsCache = EffectProp.FindAllByUID(reflexEffectIds); return reflexEffectsCache; } }
	public List<Character> spawn { get { if (spawnCache == null) spawnCache = Character.FindAllByUID(spawnIds); return spawnCache; } }
	/// <summary>
	/// Only a found dependency is cached, so an empty or unknown dependencyId repeats the FindByUID
	/// call on every access.
	/// </summary>
	public Dependency dependency => dependencyCache ? dependencyCache : (dependencyCache = Dependency.FindByUID(dependencyId));

	public override void RunAfterSync(string jsonData)
	{
		// Phase 2 and random skills are themselves Skill records, so they are resolved from the
		// skill pool here rather than lazily.
		phase2 = FindByUID(phase2Id);
		randomSkills = FindAllByUID(randomSkillIds);
	}

	public override string GetName() => name;
	/// <summary>
	/// Level 1 or a short name gives the bare name; otherwise the level is appended, e.g. "Strike"
	/// at level 2 gives "Strike 2".
	/// </summary>
	public string GameName(bool shortName = false) => shortName || level <= 1 ? name : name + " " + level;
	public string GetDescription() => description;

	/// <summary>
	/// The id of the level 1 record of this skill.
	/// </summary>
	public string GetAssetID() => level > 1 && ID.EndsWith("-" + level) ? ID.Substring(0, ID.Length - 1 - level.ToString().Length) : ID;

	public bool IsMove() => group == SkillGroup.Movement;
	public bool IsEnemy() => type == SkillType.EMelee || type == SkillType.ERangedAny || type == SkillType.ERangedLOS;
	public bool IsFriendly() => type == SkillType.Self || type == SkillType.FNeighboringOther || type == SkillType.FNeighboringAny || type == SkillType.FRangedAny || type == SkillType.FRangedOther;
	/// <summary>
	/// Every target other than None, Single and the two line targets counts as an area.
	/// </summary>
	public bool IsAOE() => target != SkillTarget.None && target != SkillTarget.Single && target != SkillTarget.LineFarthest && target != SkillTarget.LineForemost;
	bool HasEffect(EffectSubCategory subcategory) => effects.Any(e => e.subcategory == subcategory);
	public bool IsPush() => HasEffect(EffectSubCategory.Push);
	public bool IsPull() => HasEffect(EffectSubCategory.Pull);
	public bool IsPushPull() => IsPush() || IsPull();
	public bool IsTaunt() => HasEffect(EffectSubCategory.Taunt);
	public bool IsMark() => mark;
	/// <summary>
	/// Only a Pre extra type with an actual extra action needs movement before the skill.
	/// </summary>
	public bool NeedsPreMovement() => extraType == SkillExtraType.Pre && extraAction != SkillExtraAction.None;
	public bool CheckIfHasAntiDefense(SkillAntiDefense antiDefense) => antiDefenses.Contains(antiDefense);

	/// <summary>
	/// Enchanted skills, or any skill of an enchanted attacker, pass immunity to non-magical attacks.
	/// </summary>
	public bool IsEnchanted(CombatCharacter attacker) => HasEffect(EffectSubCategory.Enchanted) || (attacker != null && attacker.IsEnchanted());

	public int GetCritical() => critical;
	public int GetPowerCost(GameCharacter gchar) => powerCost;
	/// <summary>
	/// Both overloads return powerCost, and the character passed in does not change it.
	/// </summary>
	public int GetPowerCost(CombatCharacter cchar) => GetPowerCost(cchar != null ? cchar.gchar : null);

	/// <summary>
	/// Each category appears once, and None is left out; the next method does the same for resist
	/// types.
	/// </summary>
	public List<EffectCategory> GetSkillEffectCategoryList() => effects.Select(e => e.category).Where(c => c != EffectCategory.None).Distinct().ToList();
	public List<EffectResistType> GetSkillEffectResistTypeList() => effects.Select(e => e.resisttype).Where(r => r != EffectResistType.None).Distinct().ToList();

	public string FormatDamage()
	{
		// Healing takes precedence over damage. Healing 3 to 5 gives "3-5", equal bounds give one
		// number, and a skill with neither healing nor damage shows "-".
		if (minhealing != 0 || maxhealing != 0) return minhealing == maxhealing ? maxhealing.ToString() : minhealing + "-" + maxhealing;
		if (mindamage == 0 && maxdamage == 0) return "-";
		return mindamage == maxdamage ? maxdamage.ToString() : mindamage + "-" + maxdamage;
	}

	/// <summary>
	/// A modifier of 100 or more always shows 100%. Otherwise the character's accuracy plus the
	/// modifier is clamped, e.g. 85 + 20 shows "100%" and 60 - 10 shows "50%".
	/// </summary>
	public string FormatAccuracy(Character character) => accmodifier >= 100 ? "100%" : Mathf.Clamp(character.accuracy + accmodifier, 0, 100) + "%";
	public string FormatCritical() => critical + "%";

	public string GetTooltip(Character character)
	{
		// The stats line reads HEAL when maxhealing is above zero and DMG otherwise.
		return "<b>" + GameName() + "</b>\n" + description
			+ "\n" + (maxhealing > 0 ? "HEAL " : "DMG ") + FormatDamage()
			+ "  POW " + powerCost + "  ACC " + FormatAccuracy(character) + "  CRT " + FormatCritical();
	}

	/// <summary>
	/// The tooltip as the perk screen previews it, with the restriction that the previewed
	/// character does not meet.
	/// </summary>
	public string GetTooltipVirtual(Character character, VirtualPerk virtualPerk)
	{
		string t = GetTooltip(character);
		// A red line with the dependency title is added only when a dependency exists and the
		// virtual perk's character does not meet it.
		if (dependency && !dependency.IsMet(virtualPerk.gchar, null)) t += "\n<color=" + Tooltip.red + ">" + dependency.GetTitle() + "</color>";
		return t;
	}

	public string GetCombatButtonTooltip() => "<b>" + GameName() + "</b>\n" + description;

	//# Sounds ##################################################################################
	/// <summary>
	/// The sounds of the skill's sfx folder in the category, null when the skill has none.
	/// </summary>
	public SfxPool GetSfxPoolByCategory(SfxCategory category)
	{
		// A skill without an sfx folder gets no pool, and nothing is cached for it.
		if (sfx.Length == 0) return null;
		SfxPool pool;
		// Each category's pool is created once and reused on later calls.
		if (!sfxPools.TryGetValue(category, out pool)) sfxPools[category] = pool = new SfxPool(SfxRoot.Combat, category, sfx);
		return pool;
	}

	public void PlaySfx(SfxCategory category, float delay = 0f)
	{
		SfxPool pool = GetSfxPoolByCategory(category);
		if (pool != null) pool.PlaySfx(AudioGroup.Sound, delay);
	}

	public static void DestroyAllSounds()
	{
		// Destroys every cached pool of every pooled skill and empties the caches, so later calls
		// build fresh pools.
		foreach (Skill skill in pool.Values)
		{
			foreach (SfxPool sfxPool in skill.sfxPools.Values) sfxPool.Destroy();
			skill.sfxPools.Clear();
		}
	}

	public static void LoadIcons()
	{
		// Icons are loaded by asset id, so all levels of a skill share the level 1 icon.
		foreach (Skill skill in pool.Values) skill.icon = Game.LoadSprite("Combat/Skills/", skill.GetAssetID());
	}

	//# Pool lookups ############################################################################
	public static Skill GetMove() => FindByName("Move");
	public static Skill GetMoveForward() => FindByName("Move Forward");
	public static Skill GetMoveBackward() => FindByName("Move Backward");

	/// <summary>
	/// Compares level 1 ids, so different levels of one skill count as the same; false when either
	/// skill is null.
	/// </summary>
	public static bool IsSameSkill(Skill a, Skill b) => a && b && a.GetAssetID() == b.GetAssetID();

	/// <summary>
	/// Sorts the list in place by the enum order of anim.
	/// </summary>
	public static void SortSkillsByAnimID(ref List<Skill> skills) => skills.Sort((a, b) => a.anim.CompareTo(b.anim));

	/// <summary>
	/// A marksman attacker (carrying the marksman cover effect) shooting in line of sight loses
	/// only half of the accuracy that the cover's effects take.
	/// </summary>
	public static int ApplyMarksman(CombatCharacter attacker, CombatCharacter cover, Skill skill, int accuracy)
	{
		// When an argument is missing or the skill is not ERangedLOS, accuracy is returned
		// unchanged and unclamped.
		if (attacker == null || cover == null || !skill || skill.type != SkillType.ERangedLOS) return accuracy;
		if (!attacker.activeEffects.Any(ae => ae.effect.airtableUID == MarksmanCoverEffect)) return accuracy;
		// Each cover effect linked to Cover on ACC subtracts half its modifier value. The integer
		// division truncates toward zero, so 15 takes off 7 and -15 adds 7.
		foreach (ActiveEffect ae in cover.activeEffects)
			if (ae.effect.linkTo == EffectLink.Cover && ae.effect.stat == EffectStat.ACC) accuracy -= ae.effect.mod.value / 2;
		// The 0 to 100 clamp applies only to this adjusted path.
		return Mathf.Clamp(accuracy, 0, 100);
	}
}
