/*
 * Holds one combat character record: stats, flags and skill ids come from the table, and after
 * sync the skill ids become skills and a local record with the same ID supplies animation scale
 * and offsets. Once SetGameCharacter binds a game character, that character decides which side it
 * is on. Icons, portrait, combat prefab and sound pools are cached per instance and built from
 * paths under the lowercased asset name. Art loads when first asked for, and sounds load only
 * through LoadSounds. Story changes are read from event global variables, and static helpers
 * format loyalty and upkeep and free every pooled character's sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A combat character: the leader's companions, hirelings, enemies and obstacles. Art and sounds
/// are found by the asset name under Characters/.
/// </summary>
public class Character : AirTableItem<Character>
{
	public string name = "";
	public string title = "";
	public string shortTitle = "";
	public string story = "";
	public string asset = "";
	public CharacterGender gender;
	public CharacterLayout layout = CharacterLayout.SinglePos;
	public CharacterRowPreference rowPreference = CharacterRowPreference.Either;
	public CastShadow castShadow;
	public BloodType damageVisualType;
	public float scale = 1f;
	public bool enemy;
	public bool available = true;
	public bool obstacle;
	public bool skipdowned;
	public bool animationEnabled;
	public bool hireling;
	public bool noFight;
	// "All", "Any" or "IgnoreHeroselect" for the records that stand for a group of companions.
	public string collection = "";
	public int tacticalLevel;
	public int startingProwess = 1;
	public int upkeep;
	public int alignment;
	public DefendType defendType = DefendType.Block;
	public int initiative;
	public int vitality;
	public int armor;
	public int evade;
	public int block;
	public int actions = 1;
	public int accuracy;
	public int power;
	public int fireresist;
	public int electricresist;
	public int mindresist;
	public int coldresist;
	public int magicresist;
	public int impedresist;
	public int bleedresist;
	public int poisonresist;
	public string[] skillIds = new string[0];
	public string[] ccLootIds = new string[0];

	[System.NonSerialized] public List<Skill> skills = new List<Skill>();
	[System.NonSerialized] public LocalCharacter local;
	// Picked in the combat deploy sheet.
	[System.NonSerialized] public bool selected;

	/// <summary>
	/// Set by SetGameCharacter; while it is set, IsPlayer asks it instead of the enemy flag.
	/// </summary>
	GameCharacter gchar;
	List<Container> ccLootCache;
	GameObject prefab;
	GameObject idleGO;
	Sprite icon, iconGray, portrait;
	/// <summary>
	/// One pool per sound category, filled by LoadSounds and emptied by DestroyAllSounds.
	/// </summary>
	readonly Dictionary<SfxCategory, SfxPool> sfxPools = new Dictionary<SfxCategory, SfxPool>();

	// Containers load after characters, so they are looked up on first use.
	public List<Container> ccLoot { get { if (ccLootCache == null) ccLootCache = Container.FindAllByUID(ccLootIds); return ccLootCache; } }

	public void Select(bool select) => selected = select;

	/// <summary>
	/// Runs after the table data is synced and replaces the skills list and the local record, which
	/// are not serialized, with lookups by skillIds and by this record's own ID.
	/// </summary>
	public override void RunAfterSync(string jsonData)
	{
		skills = Skill.FindAllByUID(skillIds);
		local = LocalCharacter.FindByUID(ID);
	}

	public override string GetName() => name;
	/// <summary>
	/// With shortName set, a non-empty shortTitle wins; otherwise a non-empty title, then name. For
	/// example, title "" and name "Brute" give "Brute".
	/// </summary>
	public string GameName(bool shortName = false) => shortName && shortTitle.Length > 0 ? shortTitle : (title.Length > 0 ? title : name);

	public GameCharacter GetGameCharacter() => gchar;
	public void SetGameCharacter(GameCharacter gchar) => this.gchar = gchar;

	public bool IsPlayer() => gchar != null ? gchar.IsPlayer() : !enemy;
	public bool IsHireling() => hireling;
	public bool IsHirelingNoFight() => hireling && noFight;
	public bool IsCollection() => collection.Length > 0;
	public bool IsAll() => collection == "All";
	public bool IsAny() => collection == "Any";
	public bool IsIgnoreHeroselect() => collection == "IgnoreHeroselect";

	public bool IsMeleePreference() => rowPreference == CharacterRowPreference.Melee || rowPreference == CharacterRowPreference.MeleeHeavy;
	public bool IsRangedPreference() => rowPreference == CharacterRowPreference.Ranged || rowPreference == CharacterRowPreference.RangedHeavy;
	public bool HasRowPreference() => IsMeleePreference() || IsRangedPreference();

	public DefendType GetDefendType() => defendType;

	public void ToggleDefendType()
	{
		// Only Block and Evade swap; any other defend type is left as it is.
		if (defendType == DefendType.Block) defendType = DefendType.Evade;
		else if (defendType == DefendType.Evade) defendType = DefendType.Block;
	}

	public int GetTacticalLevel() => tacticalLevel;

	/// <summary>
	/// The mean of the middle damage of the character's damaging skills.
	/// </summary>
	public int GetAvgDmg()
	{
		// Skills that are null or have a maxdamage of 0 are skipped; each remaining skill adds min
		// plus max. For example, 2–4 and 6–9 give sum 21 and count 2, so 21/4 = 5.25 rounds to 5.
		int sum = 0, count = 0;
		foreach (Skill skill in skills)
			if (skill && skill.maxdamage > 0) { sum += skill.mindamage + skill.maxdamage; count++; }
		return count == 0 ? 0 : Mathf.RoundToInt(sum / (2f * count));
	}

	/// <summary>
	/// The base value of a combat stat, -1 for the impact properties a character does not have.
	/// </summary>
	public int GetProperty(ImpactProperty property)
	{
		switch (property)
		{
			case ImpactProperty.INI: return initiative;
			case ImpactProperty.VIT: return vitality;
			case ImpactProperty.ARM: return armor;
			case ImpactProperty.EVD: return evade;
			case ImpactProperty.BLC: return block;
			case ImpactProperty.ACT: return actions;
			case ImpactProperty.ACC: return accuracy;
			case ImpactProperty.POW: return power;
			case ImpactProperty.RESFire: return fireresist;
			case ImpactProperty.RESElectric: return electricresist;
			case ImpactProperty.RESMind: return mindresist;
			case ImpactProperty.RESCold: return coldresist;
			case ImpactProperty.RESMagic: return magicresist;
			case ImpactProperty.RESImped: return impedresist;
			case ImpactProperty.RESBleed: return bleedresist;
			case ImpactProperty.RESPoison: return poisonresist;
		}
		// Any property outside the combat stats above, for example one the character record has no
		// field for.
		return -1;
	}

	public string GetCharacterPronoun(bool possessive = false)
	{
		switch (gender)
		{
			case CharacterGender.Male: return possessive ? "his" : "he";
			case CharacterGender.Female: return possessive ? "her" : "she";
			case CharacterGender.NonBinary: return possessive ? "their" : "they";
		}
		// A gender not listed above falls back to "it" or "its".
		return possessive ? "its" : "it";
	}

	//# Story changes: kept in the event global variable "<name>changed" (1 or 2) ###############
	bool IsChanged(string uid, string var, int level)
	{
		// Only the record whose ID equals uid can answer. Level 0 asks for any value other than
		// "0", and a positive level asks for exactly that value; level 2 matches "2" but not "1".
		// A variable missing from globalVars counts as unchanged.
		if (ID != uid) return false;
		foreach (EventVar ev in GameEvent.globalVars)
			if (ev.prop == var) return level == 0 ? ev.val != "0" : ev.val == level.ToString();
		return false;
	}

	/// <summary>
	/// Each helper checks its own record and variable, so on any other character it returns false.
	/// </summary>
	public bool IsChangedHarvek(int level = 0) => IsChanged("recbQNPNaK2LaLDtc", "harvekchanged", level);
	public bool IsChangedRenkailon(int level = 0) => IsChanged("rec387kUISBEZo7an", "renkailonchanged", level);
	public bool IsChangedCriftaa(int level = 0) => IsChanged("rec2ot5Asw7c0Wjo1", "criftaachanged", level);
	public bool IsChangedGorGoro(int level = 0) => IsChanged("rec7Bqsvv8jVYpUHN", "gorgorochanged", level);

	public static string FormatLoyaltyString(GameCharacter gchar)
	{
		// Hirelings show "-"; everyone else shows the loyalty value followed, in brackets, by its
		// tier from TweakFunctions passed through String.Sign.
		if (gchar.character.IsHireling()) return "-";
		int loyalty = gchar.GetProperty(Prop.Loyalty);
		return loyalty + " (" + String.Sign(TweakFunctions.GetLoyaltyTier(loyalty)) + ")";
	}

	/// <summary>
	/// Zero or negative upkeep shows as a dash.
	/// </summary>
	public static string FormatUpkeepString(int upkeep) => upkeep > 0 ? upkeep.ToString() : "-";

	//# Art #####################################################################################
	public string GetAssetRef() => asset;
	/// <summary>
	/// Lowercased, so every resource path built below uses the same name whatever the casing of
	/// asset.
	/// </summary>
	public string GetAssetID() => asset.ToLower();

	public void UpdatePortraits()
	{
		// The gray icon is the normal icon name with "-gray" appended, in the same folder.
		icon = Game.LoadSprite("Characters/Icons/", GetAssetID());
		iconGray = Game.LoadSprite("Characters/Icons/", GetAssetID() + "-gray");
		portrait = Game.LoadSprite("Characters/Portraits/", GetAssetID());
	}

	/// <summary>
	/// Each getter reloads all three sprites when its own is missing, so the first call to any of
	/// them loads the whole set.
	/// </summary>
	public Sprite GetIcon() { if (!icon) UpdatePortraits(); return icon; }
	public Sprite GetIconGray() { if (!iconGray) UpdatePortraits(); return iconGray; }
	public Sprite GetPortrait() { if (!portrait) UpdatePortraits(); return portrait; }
	public Texture2D GetDevImage() => Resources.Load<Texture2D>("Characters/Icons/" + GetAssetID());

	/// <summary>
	/// The combat prefab of the character.
	/// </summary>
	public GameObject gameObject { get { if (!prefab) LoadAnim(); return prefab; } }

	public void LoadAnim()
	{
		// For asset "Brute" this loads "Characters/brute/brute" and, when animation is enabled,
		// "Characters/brute/brute-idle".
		string path = "Characters/" + GetAssetID() + "/" + GetAssetID();
		prefab = Resources.Load<GameObject>(path);
		idleGO = animationEnabled ? Resources.Load<GameObject>(path + "-idle") : null;
	}

	/// <summary>
	/// Null until LoadAnim has run, and null afterwards for characters without animationEnabled.
	/// </summary>
	public GameObject GetIdleGO() => idleGO;

	/// <summary>
	/// Without a local record, these fall back to scale 1 and zero positions.
	/// </summary>
	public float GetAnimScale() => local ? local.GetAnimScale() : 1f;
	public Vector3 GetIdleAnimOffset() => local ? local.idleAnimOffset : Vector3.zero;
	public Vector2 GetHeadPosition(AnimType anim) => local ? local.headPosition : Vector2.zero;
	public Vector2 GetBloodPosition(AnimType anim) => local ? local.bloodPosition : Vector2.zero;
	public Vector2 GetProjectilePosition(AnimType anim) => local ? local.projectilePosition : Vector2.zero;

	/// <summary>
	/// The clash offset, mirrored for the side (1 player, -1 enemy).
	/// </summary>
	public Vector3 GetClashOffset(AnimType anim, float side)
	{
		// Only x is mirrored: an offset of (0.5, 0.2, 0) on side -1 becomes (-0.5, 0.2, 0).
		Vector3 offset = local ? local.clashOffset : Vector3.zero;
		return new Vector3(offset.x * side, offset.y, offset.z);
	}

	//# Sounds ##################################################################################
	public IEnumerator LoadSounds()
	{
		// Builds one pool per category and yields a frame after each, so loading spreads over six
		// frames. Categories that already have a pool are kept, so a repeat call adds nothing.
		foreach (SfxCategory category in new[] { SfxCategory.General, SfxCategory.Armor, SfxCategory.Groan, SfxCategory.Cheer, SfxCategory.MissEvade, SfxCategory.Yell })
		{
			if (!sfxPools.ContainsKey(category)) sfxPools[category] = new SfxPool(SfxRoot.Combat, category, GetAssetID());
			yield return null;
		}
	}

	public void PlaySfx(SfxCategory category, float delay = 0f)
	{
		SfxPool pool;
		// A category without a loaded pool plays nothing.
		if (sfxPools.TryGetValue(category, out pool)) pool.PlaySfx(AudioGroup.Sound, delay);
	}

	public static void DestroyAllSounds()
	{
		// Covers every pooled character. Clearing each dictionary lets a later LoadSounds build
		// fresh pools instead of keeping destroyed ones.
		foreach (Character character in pool.Values)
		{
			foreach (SfxPool sfxPool in character.sfxPools.Values) sfxPool.Destroy();
			character.sfxPools.Clear();
		}
	}
}
