/*
 * Holds one combatant's per-battle state and derives its effective stats, defenses, expected
 * damage and effect text for combat logic and the UI. Base stat fields go through GetModStat,
 * which starts from a field or a caller-supplied value and applies each matching modifier in
 * modStats, skipping those blocked by immunity effects and adding resist-all modifiers for the
 * eight resist stats. The public getters then clamp the result and adjust it for the incoming
 * skill's anti-defense flags. Active and reflex effects are kept in two lists; AddEffect and
 * AddReflexEffect keep one entry per EffectProp and can queue a visual decale, which
 * GetNextScheduledDecale later pops in FIFO order. The ICharacterDisplay members expose these
 * values as formatted strings, and the sprite helpers toggle, tint and re-layer the idle
 * animation's renderers, with SaveAnimationLayerOrder needed before UpdateAnimSortingOrder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Vagrus;

// Represents a character in combat

public class CombatCharacter : ICharacterDisplay {
	/// <summary>
	/// Combat controller this character belongs to; row checks, cover checks, vitality changes and
	/// the current step character are all looked up through it.
	/// </summary>
	public HeroCombat heroCombat;
	/// <summary>
	/// Base sorting orders captured by SaveAnimationLayerOrder, in the same traversal order that
	/// UpdateAnimSortingOrder walks; it stays null until the first save.
	/// </summary>
	private List<int> baseSortingOrders = null;
	public bool simulated;
	public int uid; // Unique Id for this combat
	/// <summary>
	/// GetFullPosition adds 6 to this for enemies, so both sides can share one index range.
	/// </summary>
	public int position; // Position in field
	/// <summary>
	/// True for the player's side; it drives IsEnemy and the enemy offset in GetFullPosition.
	/// </summary>
	public bool player;
	/// <summary>
	/// GameName and GetName fall back to the character data whenever this is empty.
	/// </summary>
	public string name; // If not empty, it's the character name displayed in combat when it's not the default one
	public GameObject containerGO; // Container GameObject for visual combat representation
	public Vector3 containerPosition; // Position where we have to move containerGO
	public GameObject characterGO; // Container GameObject for visual combat representation
	public List<GameObject> decales; // List of active decales
	public GameObject shadowGO; // Character shadow if any
	public GameObject idleGO; // Character idle animation if any
	/// <summary>
	/// Filled by RegisterEffectDecale without duplicates and drained from the front by
	/// GetNextScheduledDecale.
	/// </summary>
	public List<EffectDecale> scheduledEffectDecales; // List of EffectDecale scheduled
	// Character link
	public GameCharacter gchar; // Character's GameCharacter if it's a player character
	/// <summary>
	/// Static data read for obstacle status, row preference, base actions, gender, icons and the
	/// Wyrm shadow check; most getters dereference it without a null check.
	/// </summary>
	public Character character; // Character data
	/// <summary>
	/// InitializeCrewCombatUnit and UpdateCrewCombatUnit return at once when this is null.
	/// </summary>
	public CrewCombatUnit ccUnit; // Not null in crew battles
	public Clash clash;
	// Battle
	public int initiative_RandomComponent_AtTurn = 0; // Initiative random component of this character. initiative_RandomComponent_AtTurn shows at what turn this component was added.
	public int inirandom;
	public int inirandom2;
	public int inirandom3;
	public bool waitForTurn;
	public bool prepare;
	public bool downed;
	public bool stunned;
	public bool withDrawn;
	public bool immobilized;
	public bool dead;
	public bool killFlag;
	/// <summary>
	/// Set by Down and cleared by Wake; IsSeverelyWoundedInCombat treats it as severely wounded
	/// whatever the vitality.
	/// </summary>
	public bool downFlag;						// Character will be downed when it ends it's turn
	public bool wasDowned;						// This character was downed at least once in this combat
	public bool usedDiehard;
	public CombatCharacter tauntedBy;
	public bool marked;
	
	// Skill effects
	public bool pushed;
	public bool pulled;
	public bool pushSkill;
	public bool pullSkill;
	public int countersUsed = -1;
	public bool AIstucked;
	
	// Turn effects
	public SkillResult skillResult;
	public int turnTotalDamage;
	public int defendValue;
	public int defendRandom;
	public bool defendSuccess;
	public bool blockSuccess;
	public bool evadeSuccess;
	public DefendType defendType;
	public CombatPosition evadePosition;
	public bool hitSuccess;
	public List<ResistTest> resistTests = new List<ResistTest>();

	// Stats
	public int vitality;
	public int armor;
	public int evade;
	public int block;
	public int initiative;
	/// <summary>
	/// Current action count used as the base by GetActions; ResetActions restores it from the
	/// character data and zeroes usedActions.
	/// </summary>
	public int actions;
	public int actualMaxActions;
	public int usedActions;
	public int accuracy;
	public int power;
	public int prowess = 1;

	public int fireresist;
	public int electricresist;
	public int mindresist; 
	public int coldresist;
	public int magicresist;
	public int impedresist;
	public int bleedresist;
	public int poisonresist;
	// Modified stat effects	
	public List<ModStat> modStats;
	// Defend type
	public DefendType defend;
	public bool defendLocked;
	// Effects
	public List<ActiveEffect> activeEffects;
	public List<ActiveEffect> activeReflexEffects; // Used internally, not represented in UI

	/// <summary>
	/// Fallback animation source in GetAnimType for a Transformed effect that has no skill of its
	/// own.
	/// </summary>
	public Skill lastSkillUsed;
	/// <summary>
	/// Its type is what GetAnimType returns when no transformation applies.
	/// </summary>
	public CombatAnim anim;
	public Vector3 targetPosition;
	public bool instantPosition;
	public Vector3 floatingVector;
	public BeforeSkill beforeSkill;
	public RecursiveSkill recursiveSkill;
	public int vitChangedLastTurn;
	public int initiativeChangedLastTurn;
	public int negativeActionEffectOnCharacter;
	
	/// <summary>
	/// Resets every combat flag, stat and list to a neutral start; defend starts as Evade and
	/// prowess as 1, while heroCombat, character, gchar and ccUnit are left for the caller to
	/// assign.
	/// </summary>
	public CombatCharacter() {
		uid = 0;
		position = 0;
		player = false;
		name = "";
		containerGO = null;
		characterGO = null;
		decales = new List<GameObject>();
		shadowGO = null;
		idleGO = null;
		scheduledEffectDecales = new List<EffectDecale>();
		gchar = null;
		character = null;
		// Battle
		inirandom = 0;
		inirandom2 = 0;
		inirandom3 = 0;
		waitForTurn = false;
		prepare = false;
		downed = false;
		stunned = false;
		withDrawn = false;
		immobilized = false;
		dead = false;
		killFlag = false;
		downFlag = false;
		wasDowned = false;
		usedDiehard = false;
		tauntedBy = null;
		marked = false;
		// Skill effects
		pushed = false;
		pulled = false;
		pushSkill = false;
		pullSkill = false;
		AIstucked = false;
		
		// Turn effects
		turnTotalDamage = 0;
		defendValue = 0;
		defendRandom = 0;
		defendSuccess = false;
		blockSuccess = false;
		evadeSuccess = false;
		defendType = DefendType.None;
		evadePosition = null;
		hitSuccess = false;
		resistTests = new List<ResistTest>();

		// Stats
		vitality = 0;
		armor = 0;
		evade = 0;
		block = 0;
		initiative = 0;
		actions = 0;
		usedActions = 0;
		accuracy = 0;
		power = 0;
		prowess = 1;

		modStats = new List<ModStat>();
		// Defend type
		defend = DefendType.Evade;
		// Effects
		activeEffects = new List<ActiveEffect>();
		activeReflexEffects = new List<ActiveEffect>();

		lastSkillUsed = null;
		anim.type = AnimType.None;
		anim.expires = 0;
		targetPosition = new Vector3(0,0,0);
		instantPosition = false;
		clash.attacker = false;
		clash.target = false;
		clash.startTime = 0;
		clash.endTime = 0;
		clash.position = new Vector3(0,0,0);
		clash.endPosition = null;
	}
	
// ICharacterDisplay implementation ---------------------

	Character ICharacterDisplay.Character => character;
	GameCharacter ICharacterDisplay.GameCharacter => gchar;
	string ICharacterDisplay.Name => GameName();
	Sprite ICharacterDisplay.Icon => character.GetIcon();
	Sprite ICharacterDisplay.Portrait 
		=> character.GetPortrait();
	string ICharacterDisplay.Story => character.story;
	string ICharacterDisplay.Loyalty => Character.FormatLoyaltyString(gchar);
	/// <summary>
	/// Level shows the Prowess property of the GameCharacter, not the prowess field of this class.
	/// </summary>
	int ICharacterDisplay.Level => gchar.GetProperty(Prop.Prowess, true);
	bool ICharacterDisplay.IsObstacle => character.obstacle;
	bool ICharacterDisplay.IsEnemy => !player;
	
	/// <summary>
	/// A leader is never reported as elite, so a unit that is both shows only the leader mark.
	/// </summary>
	bool ICharacterDisplay.IsElite
		=> ccUnit != null && ccUnit.IsElite() && !ccUnit.IsLeader();
	bool ICharacterDisplay.IsLeader 
		=> ccUnit != null && ccUnit.IsLeader();
	/// <summary>
	/// Shown as current over maximum, e.g. "12/20" when GetVitality returns 12 and the
	/// GameCharacter's max is 20; power below follows the same pattern.
	/// </summary>
	string ICharacterDisplay.StatVitality 
		=> GetVitality().ToString() + "/" + GetMaxVitality().ToString();
	string ICharacterDisplay.StatArmor 
		=> GetArmor().ToString();
	string ICharacterDisplay.StatDodge 
		=> GetEvade().ToString() + "%";
	string ICharacterDisplay.StatPower 
		=> GetPower().ToString() + "/" + GetMaxPower().ToString();
	string ICharacterDisplay.StatInitiative 
		=> GetInitiative().ToString();
	/// <summary>
	/// Accuracy is read from the GameCharacter, so modifiers in modStats and skill modifiers are
	/// not part of this value.
	/// </summary>
	string ICharacterDisplay.StatAccuracy 
		=> gchar.GetAccuracy(true).ToString() + "%";
	/// <summary>
	/// Obstacles show an empty downed-vitality value.
	/// </summary>
	string ICharacterDisplay.StatDownedVitality 
		=> gchar.character.obstacle ? "" : gchar.GetDownedMaxVitality().ToString();
	/// <summary>
	/// Regeneration is shown as empty and power regeneration as "0", matching the zero-returning
	/// getters further down.
	/// </summary>
	string ICharacterDisplay.StatRegeneration 
		=> "";
	string ICharacterDisplay.StatBlock 
		=> GetBlock().ToString() + "%";
	string ICharacterDisplay.StatPowerRegenaration 
		=> "0";
	string ICharacterDisplay.StatAction 
		=> GetActions().ToString();
	string ICharacterDisplay.StatUpkeep
		=> Character.FormatUpkeepString(gchar.GetUpkeep());
	/// <summary>
	/// Each resist is shown as the modified but uncapped value with a percent sign; the 0 to 100
	/// clamping in GetResist is not applied here.
	/// </summary>
	string ICharacterDisplay.ResistImpediment
		=> GetImpedResist().ToString() + "%";
	string ICharacterDisplay.ResistBleed
		=> GetBleedResist().ToString() + "%";
	string ICharacterDisplay.ResistFire
		=> GetFireResist().ToString() + "%";
	string ICharacterDisplay.ResistElectric
		=> GetElectricResist().ToString() + "%";
	string ICharacterDisplay.ResistMagic
		=> GetMagicResist().ToString() + "%";
	string ICharacterDisplay.ResistPoison
		=> GetPoisonResist().ToString() + "%";
	string ICharacterDisplay.ResistCold
		=> GetColdResist().ToString() + "%";
	string ICharacterDisplay.ResistMind
		=> GetMindResist().ToString() + "%";

// ------------------------------------------------
	
	// Update info of crew companion
	public void InitializeCrewCombatUnit() {
		if (ccUnit == null) return;
		// Never copy companion information to player units
		if (ccUnit.IsCharacter() && ccUnit.gchar.IsPlayer()) return;
		// Set combat stats that take into account battle arrangement
		int vit = ccUnit.GetCompanionFightVit();
		// Nothing changes when the unit is unwounded and vit is 0 or 1. Example: max 20, vit 8,
		// wounded gives fullvit min(10, 8) = 8 and a change of -12; max 20, vit 0, wounded gives
		// min(10, 20) = 10 and a change of -10.
		if (ccUnit.IsWounded() || vit > 1) {
			int max = GetMaxVitality();
			int fullvit = max;
			if (vit > 1 && vit < max) fullvit = vit;
			if (ccUnit.IsWounded()) fullvit = Mathf.Min(max/2, fullvit);
			int addvit = fullvit - max;
			heroCombat.ModifyVitality(this, addvit);
		}		
	}
	
	/// <summary>
	/// Pushes this character's combat results back into its crew unit.
	/// </summary>
	public void UpdateCrewCombatUnit() {
		if (ccUnit == null) return;
		ccUnit.UpdateStatsFromHeroCombat(this);
	}
	
	/// <summary>
	/// True only when a Melee preference meets a front-row position or a Ranged preference meets a
	/// back-row one; any other preference returns false.
	/// </summary>
	public bool AtPreferredRow() {
		if (GetRowPreference() == CharacterRowPreference.Melee && heroCombat.IsFrontRow(this))
			return true;
		if (GetRowPreference() == CharacterRowPreference.Ranged && heroCombat.IsBackRow(this))
			return true;
		return false;
	}
	
	/// <summary>
	/// Characters without a row preference count as acceptable in any row.
	/// </summary>
	public bool AtAcceptableRow() {
		if (!character.HasRowPreference()) return true;
		return AtPreferredRow();
	}

	// Is this character in the frontline?
	public bool IsFrontRow() {
		return heroCombat.IsFrontRow(this);
	}
	
	// Is this character in the backline?
	public bool IsBackRow() {
		return heroCombat.IsBackRow(this);
	}
	
	/// <summary>
	/// True when any entry in activeEffects reports enchanted; reflex effects are not checked.
	/// </summary>
	public bool IsEnchanted() {
		foreach (ActiveEffect acteffect in activeEffects)
			if (acteffect.effect.IsEnchanted()) return true;
		return false;
	}
	
	/// <summary>
	/// Scans activeEffects only, not activeReflexEffects, for an effect listing the given immunity
	/// type.
	/// </summary>
	public bool HasImmunity(EffectImmunityType immunity) {
		foreach (ActiveEffect acteffect in activeEffects) {
			foreach (EffectImmunityType immunitytype in acteffect.effect.immunitytypes) {
				if (immunitytype == immunity) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Drops every stat modifier at once; ApplyStatEffect then rebuilds the list one effect at a
	/// time.
	/// </summary>
	public void ResetStatEffects() {
		modStats.Clear();
	}
	
	/// <summary>
	/// Returns the first modifier for the stat, so a caller sees only one of several stacked
	/// modifiers.
	/// </summary>
	private ModStat FindModStat(EffectStat stat) {
		foreach(ModStat modstat in modStats) {
			if (modstat.effect.stat == stat) return modstat;
		}
		return null;
	}
	
	/// <summary>
	/// Returns 1 plus the effect type of the first matching modifier, and returns 1 for ACT or when
	/// no modifier exists.
	/// </summary>
	public int GetPropertyMod(EffectStat stat) {
		if (stat == EffectStat.ACT) return 1;
		ModStat modstat = FindModStat(stat);
		if (modstat == null) return 1;
		return 1 + modstat.mod.GetEffectType();
	}

	/// <summary>
	/// These overloads forward to the full version; an input of int.MaxValue means the base value
	/// is read from this character's stat field instead of being supplied by the caller.
	/// </summary>
	private int GetModStat(EffectStat stat, bool includeReflexive = true) {
		return GetModStat(stat, int.MaxValue, (Skill)null, includeReflexive);
	}

	private int GetModStat(EffectStat stat, int input, bool includeReflexive = true) {
		return GetModStat(stat, input, (Skill)null, includeReflexive);
	}

	private int GetModStat(EffectStat stat, Skill skill, bool includeReflexive = true) {
		return GetModStat(stat, int.MaxValue, skill, includeReflexive);
	}
	
	// Apply stat modifications to a stat
	private int GetModStat(EffectStat stat, int input, Skill skill, bool includeReflexive = true) {

		// The eight resist stats are flagged here so that modifiers on RESAll are applied after
		// their own, stacking a resist-all effect onto each individual resist.
		bool hasResistAll = false;
		switch(stat) {
			case EffectStat.RESImped:
			case EffectStat.RESPoison:
			case EffectStat.RESFire:
			case EffectStat.RESElectric:
			case EffectStat.RESMind:
			case EffectStat.RESCold:
			case EffectStat.RESMagic:
			case EffectStat.RESBleed:
				hasResistAll = true;
				break;
		}

		// A caller-supplied input is the base; otherwise the switch picks the stat field. A stat
		// with no field here, such as DMG, must come with an input or it logs an error and starts
		// from 0.
		int val = input == int.MaxValue ? 0 : input;
		if (input == int.MaxValue) {
			switch(stat) {
				case EffectStat.VIT: val = vitality; break;
				case EffectStat.ACC: val = accuracy; break;
				case EffectStat.ACT: val = actions; break;
				case EffectStat.ARM: val = armor; break;
				case EffectStat.BLC: val = block; break;
				case EffectStat.EVD: val = evade; break;
				case EffectStat.INI: val = initiative; break;
				case EffectStat.POW: val = power; break;
				// Critical has no field: it starts from the skill's critical value plus gear
				// modifiers, or 0 when no skill is given.
				case EffectStat.CRT: if (skill) {
						val = skill.GetCritical();
						// Apply character gear effects
						gchar.ApplyModifierEffects(ImpactProperty.CRT, ref val); 
					}
					else val = 0;
					break;
				case EffectStat.RESBleed: val = bleedresist; break;
				case EffectStat.RESCold: val = coldresist; break;
				case EffectStat.RESElectric: val = electricresist; break;
				case EffectStat.RESMind: val = mindresist; break;
				case EffectStat.RESFire: val = fireresist; break;
				case EffectStat.RESImped: val = impedresist; break;
				case EffectStat.RESMagic: val = magicresist; break;
				case EffectStat.RESPoison: val = poisonresist; break;
				default: Debug.LogError("Invalid stat: " + stat.ToString()); break;
			}
		}

		// Each modifier for the requested stat is applied in list order; reflexive ones are
		// skipped when includeReflexive is false.
		foreach(ModStat modstat in modStats) {
			// Look for all the same stat modifiers
			if (modstat.effect.stat == stat) {
				if ((modstat.effect.subcategory != EffectSubCategory.Reflexive) || includeReflexive) {
					// Check for immunity
					bool hasimmunity = false;

					// A modifier is skipped when any active Immunity effect shares at least one
					// immunity type with it.
					foreach(ActiveEffect acteffect in activeEffects) {
						if (acteffect.effect.subcategory == EffectSubCategory.Immunity) {
							EffectImmunityType[] set = acteffect.effect.immunitytypes.Intersect(modstat.effect.immunitytypes).ToArray();
							if (acteffect.effect.immunitytypes.Intersect(set).Count() > 0) {
								hasimmunity = true;
								break;
							}
						}

						if (hasimmunity) {
							break;
						}
					}

					if (!hasimmunity) modstat.mod.Apply(ref val);
				}
			}
		}
		
		// Resist-all modifiers are applied without the reflexive and immunity checks used for the
		// stat's own modifiers.
		if (hasResistAll) {
			foreach(ModStat modstat in modStats) {
				if (modstat.effect.stat == EffectStat.RESAll) modstat.mod.Apply(ref val);
			}			
		}
		
		// Actions are floored at 0; other stats are not clamped here and are clamped by their
		// getters where needed.
		if (stat == EffectStat.ACT && val < 0) val = 0;		
		return val;
	}

	public CharacterRowPreference GetRowPreference() {
		return character.rowPreference;
	}
	
	public int GetVitality(bool includeReflexive = true) {
		return GetModStat(EffectStat.VIT, includeReflexive);
	}
	
	// Gets the character armor value considering skill anti defense effects
	public int GetArmor(Skill skill = null, bool skillBlocked = false, bool coverAlreadyCalculated = true, bool includeReflexive = true) {
		// Penetrating (against non-obstacles) or Incorporeal skills zero armor outright; otherwise
		// cover, a block that isn't Overpowering, and the armor-piercing, crushing or shattering
		// tweaks are added, and the total is clamped to at least 0.
		int arm = GetModStat(EffectStat.ARM, includeReflexive);
		if (skill) {
			if ((skill.CheckIfHasAntiDefense(SkillAntiDefense.Penetrating) && !IsObstacle()) || skill.CheckIfHasAntiDefense(SkillAntiDefense.Incorporeal)) arm = 0;
			else {
				// coverAlreadyCalculated is passed on to heroCombat; GetSkillExpectedDamage passes
				// false for it.
				if (heroCombat.IsCoverCharacter(this, coverAlreadyCalculated)) arm += CombatTweak.ArmorCoverBonus;
				if (skillBlocked && !skill.CheckIfHasAntiDefense(SkillAntiDefense.Overpowering)) arm += CombatTweak.ArmorBlockBonus;
				if (!IsObstacle() && skill.CheckIfHasAntiDefense(SkillAntiDefense.ArmorPiercing)) arm += CombatTweak.ArmorPiercing;
				if (IsObstacle() && skill.CheckIfHasAntiDefense(SkillAntiDefense.Crushing)) arm += CombatTweak.Crushing;
				if (IsObstacle() && skill.CheckIfHasAntiDefense(SkillAntiDefense.Shattering)) arm += CombatTweak.Shattering;				
			}
		}
		if (arm < 0) arm = 0;
		return arm;
	}
	
	public int GetEvade(Skill skill = null, bool includeReflexive = true) {
		// Accurate adds CombatTweak.AccuratePercent; failing that, Precise or Incorporeal zeroes
		// dodge. The result is clamped to 0..100, so a modified base of 110 shows as 100.
		int dodge = GetModStat(EffectStat.EVD, includeReflexive);
		if (skill) {
			if (skill.CheckIfHasAntiDefense(SkillAntiDefense.Accurate)) dodge+= CombatTweak.AccuratePercent;
			else if (skill.CheckIfHasAntiDefense(SkillAntiDefense.Precise)|| skill.CheckIfHasAntiDefense(SkillAntiDefense.Incorporeal)) dodge = 0;
		}
		if (dodge < 0) dodge = 0;
		if (dodge > 100) dodge = 100;
		return dodge;
	}
	
	// Get skill block value considering abilities and skill anti defense effects
	public int GetBlock(Skill skill = null, bool includeReflexive = true) {
		// Overwhelming adds its tweak; failing that, Overpowering or Incorporeal zeroes block. The
		// result is clamped to 0..100, and the local name hides the block field that GetModStat
		// reads.
		int block = GetModStat(EffectStat.BLC, includeReflexive);
		if (skill) {
			if (skill.CheckIfHasAntiDefense(SkillAntiDefense.Overwhelming)) block+= CombatTweak.OverwhelmingPercent;
			else if (skill.CheckIfHasAntiDefense(SkillAntiDefense.Overpowering) || skill.CheckIfHasAntiDefense(SkillAntiDefense.Incorporeal)) block = 0;							
		}
		if (block < 0) block = 0;
		if (block > 100) block = 100;
		return block;
	}
	
	// Gets the accuracy for this skill
	public int GetAccuracy(Skill skill, ref bool maxmodifier, bool includeReflexive = true) {
		// An accmodifier of 100 or more forces 100 and sets maxmodifier; the flag is only ever set
		// to true, so the caller must initialise it. Otherwise the modifier is added and clamped,
		// e.g. 85 + 20 gives 100 without the flag.
		int acc = GetModStat(EffectStat.ACC, includeReflexive);
		if (skill) {
			if (skill.accmodifier >= 100) { acc = 100; maxmodifier = true; }
			else acc += skill.accmodifier;
		}
		if (acc < 0) acc = 0;
		if (acc > 100) acc = 100;
		return acc;
	}
	
	public int GetInitiative(bool includeReflexive = true) {
		return GetModStat(EffectStat.INI, includeReflexive);
	}

	/// <summary>
	/// Current actions with only non-reflexive modifiers applied, floored at 0 by GetModStat.
	/// </summary>
	public int GetActions() {
		return GetModStat(EffectStat.ACT, false);
	}
	
	/// <summary>
	/// Restores actions from the base value and clears usedActions; modifiers stay in modStats and
	/// still apply through GetActions.
	/// </summary>
	public void ResetActions() {
		actions = character.actions;
		usedActions = 0;
	}
	
	/// <summary>
	/// Applies the same non-reflexive modifiers to the character's base actions instead of the
	/// current actions field.
	/// </summary>
	public int GetMaxActions() {
		return GetModStat(EffectStat.ACT, character.actions, false);
	}

	public int GetUsedActions() {
		return usedActions;
	}
		
	/// <summary>
	/// Modified power capped at the GameCharacter's max; there is no lower bound here.
	/// </summary>
	public int GetPower(bool includeReflexive = true) {
		int pow = GetModStat(EffectStat.POW, includeReflexive);
		int maxpow = GetMaxPower();
		if (pow > maxpow) pow = maxpow;
		return pow;
	}
	
	/// <summary>
	/// Changes the raw power field, clamped to 0..max with no modifiers involved. Example: max 10,
	/// power 8, add 5 gives 10; add -12 from 8 gives 0.
	/// </summary>
	public void AddPower(int add) {
		int maxpow = GetMaxPower();
		power += add;
		if (power > maxpow) power = maxpow;
		if (power < 0) power = 0;
	}
		
	/// <summary>
	/// Returns 0 in every case; nothing is computed here.
	/// </summary>
	public int GetRegeneration() {
		return 0;
	}
	
	public int GetPowerRegeneration() {
		return 0;
	}
	
	// Gets the expected damage for skills that inflicts damage
	public int GetSkillExpectedDamage(Skill skill, CombatCharacter targetChar, 
				bool forcemin = false, bool forcemax = false, bool includeReflexive = true) {
		// Damage is rolled or forced, the target's armor is subtracted, then the remainder is
		// scaled by resistance. Physical damage is resisted fully only by a NonMagicalAttack
		// immunity when the skill isn't enchanted for heroCombat.stepChar; other types use the
		// target's capped resist.
		if (targetChar == null) return 0;
		int dmg = GetSkillDamage(skill, forcemin, forcemax, includeReflexive);
		int armor = targetChar.GetArmor(skill, false, false);
		int totaldmg = dmg - armor;
		if (totaldmg < 0) totaldmg = 0;
		bool hasenchant = skill.IsEnchanted(heroCombat.stepChar);
		int resist = 0;
		if (skill.damageType == EffectResistType.Physical) {
			if (targetChar.HasImmunity(EffectImmunityType.NonMagicalAttack) && !hasenchant)
				resist = 100;
		}
		else {
			resist = targetChar.GetResist(skill.damageType, false, false);
		}
			
		// Example: damage 12, armor 4, resist 25 gives 8, then round(0.75 × 8) = 6. A negative
		// resist raises damage, e.g. -20 turns 10 into 12.
		totaldmg = Mathf.RoundToInt((100 - resist) / 100f * totaldmg);

		if (totaldmg < 0) totaldmg = 0;
		return totaldmg;
	}

// Gets the expected damage for skills that inflicts damage
	public int GetSkillDamage(Skill skill, bool forcemin = false, bool forcemax = false, bool includeReflexive = true) {
		if (!skill) return 0;
		int dmg;
		if (forcemin) dmg = skill.mindamage;
		else if (forcemax) dmg = skill.maxdamage;
		else dmg = Game.GetRandom(skill.mindamage, skill.maxdamage+1);
		return GetModStat(EffectStat.DMG, dmg, includeReflexive);
	}

	/// <summary>
	/// Starts from the skill's critical value plus gear effects, then applies the CRT modifiers.
	/// </summary>
	public int GetSkillCritical(Skill skill, bool includeReflexive = true) {
		return GetModStat(EffectStat.CRT, skill, includeReflexive);
	}

	// Gets resist based from resistType
	// rawdata = if false (default), the resist value will be capped at 0% to 100%
	public int GetResist(EffectResistType damageType, bool skillBlocked = false, bool getDataRaw = false) {
		int resist = 0;
		switch (damageType) {
			case EffectResistType.Impediment:
				resist = GetImpedResist();
				if (skillBlocked) resist += CombatTweak.ImpedimentResistBonus;
				break;
			case EffectResistType.Magic:
				resist = GetMagicResist();
				if (skillBlocked) resist += CombatTweak.MagicResistBonus;
				break;
			case EffectResistType.Bleed:
				resist = GetBleedResist();
				if (skillBlocked) resist += CombatTweak.BleedResistBonus;
				break;
			case EffectResistType.Poison:
				resist = GetPoisonResist();
				if (skillBlocked) resist += CombatTweak.PoisonResistBonus;
				break;
			case EffectResistType.Fire:
				resist = GetFireResist();
				if (skillBlocked) resist += CombatTweak.FireResistBonus;
				break;
			case EffectResistType.Cold:
				resist = GetColdResist();
				if (skillBlocked) resist += CombatTweak.ColdResistBonus;
				break;
			case EffectResistType.Electric:
				resist = GetElectricResist();
				if (skillBlocked) resist += CombatTweak.ElectricResistBonus;
				break;
			case EffectResistType.Mind:
				resist = GetMindResist();
				if (skillBlocked) resist += CombatTweak.MindResistBonus;
				break;
		}
		
		// Bleed, poison, cold, mind, electric resist can't go below 0
		if (damageType == EffectResistType.Bleed || 
			(damageType >= EffectResistType.Poison && damageType <= EffectResistType.Electric)
			) if (resist < 0) resist = 0;
		
		// Resist caps at 100%
		if (!getDataRaw && resist > 100) resist = 100;
		return resist;
	}

	/// <summary>
	/// Each resist getter ignores reflexive modifiers and returns the uncapped modified value;
	/// GetResist applies the caps.
	/// </summary>
	public int GetFireResist() {
		return GetModStat(EffectStat.RESFire, false);
	}

	public int GetElectricResist() {
		return GetModStat(EffectStat.RESElectric, false);
	}

	public int GetMindResist() {
		return GetModStat(EffectStat.RESMind, false);
	}

	public int GetColdResist() {
		return GetModStat(EffectStat.RESCold, false);
	}

	public int GetMagicResist() {
		return GetModStat(EffectStat.RESMagic, false);
	}

	public int GetImpedResist() {
		return GetModStat(EffectStat.RESImped, false);
	}

	public int GetBleedResist() {
		return GetModStat(EffectStat.RESBleed, false);
	}

	public int GetPoisonResist() {
		return GetModStat(EffectStat.RESPoison, false);
	}

	/// <summary>
	/// The override name wins when it isn't empty; otherwise the character data's game name is
	/// used.
	/// </summary>
	public string GameName() {
		if (name.Length > 0) return name;
		return character.GameName(false);
	}
	
	/// <summary>
	/// Uses the same override as GameName but falls back to the character's plain name.
	/// </summary>
	public string GetName() {
		if (name.Length > 0) return name;
		return character.GetName();
	}
	
	// Gets the	AVAILABLE defend types to be used when this character is targeted by a skill
	public DefendType GetAvailableDefend() {
		return defend;
	}
	
	// Gets the optimal defend type for this character
	public DefendType GetOptimalDefendType() {
		// Simple logic too save HeroCombat performance
		if (GetModStat(EffectStat.BLC) < GetModStat(EffectStat.EVD))
			return DefendType.Evade;
		// Ties go to Block, e.g. block 30 against evade 30. The comparison uses the modified stats
		// without skill adjustments or clamping.
		return DefendType.Block;
	}
	
	public int GetWoundedMaxVitality() {
		return gchar.GetWoundedMaxVitality(true);
	}

	public int GetMaxPower() {
		return gchar.GetMaxPower(true);
	}

	public int GetMaxVitality() {
		return gchar.GetMaxVitality(true);
	}

	/// <summary>
	/// Fraction of max vitality, or 0 when max is 0; the thresholds below compare against it. For
	/// example, 7 of 20 is 0.35, which counts as hurt and wounded but not severely wounded.
	/// </summary>
	public float GetVitalityRate() {
		int max = gchar.GetMaxVitality(true);
		if (max == 0) return 0f;
		return (float)GetVitality() / (float)max;
	}
	
	public bool IsHurtInCombat() {
		return (GetVitalityRate() < 0.75F);
	}
	
	public bool IsWoundedInCombat() {
		return (GetVitalityRate() < 0.4F);		
	}
	
	/// <summary>
	/// Also true regardless of vitality when the character is downed or flagged to be downed or
	/// killed.
	/// </summary>
	public bool IsSeverelyWoundedInCombat() {
		bool marked = IsDowned() || IsMarkedToDown() || IsMarkedToKill();
		return (GetVitalityRate() < 0.05F || marked);			
	}
	
	/// <summary>
	/// Returns 1 when max power is 0, unlike GetVitalityRate which returns 0, so a character
	/// without power never reads as drained.
	/// </summary>
	public float GetPowerRate() {
		int max = GetMaxPower();
		if (max == 0) return 1f;
		return 1f * GetPower() / max;
	}
	
	// Returns index of position in combat considering that enemy team is placed after player team
	public int GetFullPosition() {
		// Enemies are offset by 6, e.g. enemy position 2 becomes 8, so player positions must stay
		// below 6 for the indexes to remain distinct.
		if (!player) return 6 + position;
		return position;
	}

	/// <summary>
	/// Keeps each decale only once, lets a queued Buff suppress a new Debuff, and lets a new Buff
	/// replace a queued Debuff. For example, a queue of [Debuff, DOT] plus Buff becomes [DOT,
	/// Buff].
	/// </summary>
	public void RegisterEffectDecale(EffectDecale effectDecale) {
		// Avoid repeated decales
		foreach(EffectDecale decale in scheduledEffectDecales)
			if (decale == effectDecale) return;
		// Buffs hide debuffs
		if (effectDecale == EffectDecale.Debuff && scheduledEffectDecales.Contains(EffectDecale.Buff)) return;
		// Remove debuff if buff is available
		if (effectDecale == EffectDecale.Buff && scheduledEffectDecales.Contains(EffectDecale.Debuff))
			scheduledEffectDecales.Remove(EffectDecale.Debuff);
		
		scheduledEffectDecales.Add(effectDecale);
	}

	// Returns the character base animation
	public AnimType GetAnimType() {
		// Check active effects for transformation
		foreach(ActiveEffect acteffect in activeEffects) {
			// The first Transformed effect decides: its own skill's animation, else the last skill
			// used; when both are null the loop moves on to later effects and then to anim.type.
			if (acteffect.effect.subcategory == EffectSubCategory.Transformed) {
				if (acteffect.skill != null) return acteffect.skill.anim;
				if (lastSkillUsed != null) return lastSkillUsed.anim;
			}
		}

		// Use normal visuals
		return anim.type;
	}

	/// <summary>
	/// Maps the effect category to a decale; impediments show one only when they immobilize or
	/// stun, and any other category shows none.
	/// </summary>
	private void ShowEffectDecale(ActiveEffect acteffect) {
			switch(acteffect.effect.category) {
				case EffectCategory.Buff: RegisterEffectDecale(EffectDecale.Buff); break;
				case EffectCategory.Debuff: RegisterEffectDecale(EffectDecale.Debuff); break;
				case EffectCategory.DOT: RegisterEffectDecale(EffectDecale.DOT); break;
				case EffectCategory.HOT: RegisterEffectDecale(EffectDecale.HOT); break;
				case EffectCategory.Imped:
					EffectSubCategory subcategory = acteffect.effect.subcategory;
					if (subcategory == EffectSubCategory.Immobilize || 
							subcategory == EffectSubCategory.Stun) RegisterEffectDecale(EffectDecale.Immob);
					break;
			}
	}
		
	/// <summary>
	/// Removing first keeps a single active entry per EffectProp, so reapplying an effect replaces
	/// the old entry, with its remaining turns, instead of stacking.
	/// </summary>
	public void AddEffect(ActiveEffect acteffect, bool showdecale = true) {
		// Remove previous instances of this effect
		RemoveEffect(acteffect.effect);
		// Add new one
		activeEffects.Add(acteffect);
		if (showdecale) ShowEffectDecale(acteffect);
	}

	/// <summary>
	/// Follows the same replace-then-add rule, but on the reflex list.
	/// </summary>
	public void AddReflexEffect(ActiveEffect acteffect, bool showdecale = true) {
		RemoveReflexEffect(acteffect.effect);
		activeReflexEffects.Add(acteffect);
		if (showdecale) ShowEffectDecale(acteffect);
	}

	/// <summary>
	/// Adds a modifier without checking for duplicates, so applying the same effect twice stacks it
	/// in GetModStat.
	/// </summary>
	public void ApplyStatEffect(EffectProp effect) {
		modStats.Add(new ModStat(effect.mod, effect));
	}
	
	/// <summary>
	/// Iterates backwards so RemoveAt doesn't shift entries that have not been visited yet.
	/// </summary>
	public void RemoveStatEffect(EffectSubCategory subcategory) {
		for (int i = modStats.Count - 1; i >= 0; i--) {
			if (modStats[i].effect.subcategory == subcategory) modStats.RemoveAt(i);
		}
	}
	
	/// <summary>
	/// Checks activeEffects only; reflex effects are not searched.
	/// </summary>
	public bool HasEffect(EffectProp effect) {
		foreach(ActiveEffect acteffect in activeEffects) {
			if (acteffect.effect == effect) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Checks active effects first, then reflex effects unless includeReflexEffects is false.
	/// </summary>
	public bool HasEffectCategory(EffectCategory category, bool includeReflexEffects = true) {
		foreach(ActiveEffect acteffect in activeEffects) {
			if (acteffect.effect.category == category) return true;
		}
		
		if (includeReflexEffects) {
			foreach(ActiveEffect acteffect in activeReflexEffects) {
				if (acteffect.effect.category == category) return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Only activeEffects are searched.
	/// </summary>
	public bool HasEffectSubCategory(EffectSubCategory subcategory) {
		foreach(ActiveEffect acteffect in activeEffects) {
			if (acteffect.effect.subcategory == subcategory) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Collects effects in either category; passing None as cat2 disables the second match.
	/// </summary>
	public List<ActiveEffect> GetActiveEffects(EffectCategory cat1, EffectCategory cat2 = EffectCategory.None) {
		List<ActiveEffect> acteffects = new List<ActiveEffect>(); 
		foreach(ActiveEffect acteffect in activeEffects) {
			if (acteffect.effect.category == cat1 || (acteffect.effect.category == cat2 && cat2 != EffectCategory.None))
				acteffects.Add(acteffect);
		}
		return acteffects;
	}

	/// <summary>
	/// Applies the same two-category filter to the reflex list.
	/// </summary>
	public List<ActiveEffect> GetActiveReflexEffects(EffectCategory cat1, EffectCategory cat2 = EffectCategory.None) {
		List<ActiveEffect> acteffects = new List<ActiveEffect>(); 
		foreach(ActiveEffect acteffect in activeReflexEffects) {
			if (acteffect.effect.category == cat1 || (acteffect.effect.category == cat2 && cat2 != EffectCategory.None))
				acteffects.Add(acteffect);
		}
		return acteffects;
	}
	
	// Returns a tooltip markup with the icon and description of the effects
	public static string GetEffectIconDescription(CombatSprite effectsprite, string effectname, string color,
			CombatSprite reflexeffectsprite = CombatSprite.Unknown, string reflexeffectname = "", string reflexcolor = "" ) {

		// Builds up to two sections, each made of an icon, a bold coloured name, a half line and a
		// %Effects% or %ReflexEffects% placeholder for the caller to replace; a blank line
		// separates them when both are present, and an Unknown sprite omits its section.
		string description = "";
		
		// Status effects
		if (effectsprite != CombatSprite.Unknown) {
			description += CombatUI.GetSprite(effectsprite) + " ";
			description += "<b><color=" + color + ">" + effectname + "</color></b>\n";
			description += String.GetHalfLine(40);
			description += "%Effects%";
		}
		
		// Reflex effects
		if (reflexeffectsprite != CombatSprite.Unknown) {
			if (description.Length > 0) description += "\n\n";
			description += CombatUI.GetSprite(reflexeffectsprite) + " ";
			description += "<b><color=" + reflexcolor + ">" + reflexeffectname + "</color></b>\n";
			description += String.GetHalfLine(40);
			description += "%ReflexEffects%";
		}
				
		return description;
	}
	
	/// <summary>
	/// Turns live effects into one string with one row per effect, worded by category. Outside
	/// tooltips, when all rows share the same remaining turns, the duration is written once at the
	/// end; otherwise each row gets its own. Taunts are skipped unless a taunter is given, and a
	/// lone Taunt without one yields an empty string.
	/// </summary>
	public static string FormatEffects(List<ActiveEffect> acteffects, 
			Colorize colorize = Colorize.None, string separator = ", ",
			CombatCharacter selectedCharacter = null, CombatCharacter tauntedByCharacter = null) {
		if (acteffects.Count == 0) return "";
		if (acteffects.Count == 1 && acteffects[0].effect.subcategory == EffectSubCategory.Taunt 
			&& tauntedByCharacter == null) return "";
		bool tooltip = colorize == Colorize.Tooltip;
		bool marksmancover = false;
		// These track the spread of remaining turns, and equal values mean one shared suffix. For
		// example, two effects with 2 turns each give "A, B for 2 rounds".
		int minremain = 65536; int maxremain = 0;
				
		List<EffectRow> strut = new List<EffectRow>();
		foreach(ActiveEffect acteffect in acteffects) {
			EffectProp ep = acteffect.effect;
			if (ep.subcategory != EffectSubCategory.Taunt || tauntedByCharacter != null) {
				// For a cover-linked effect, this checks whether the selected character holds the
				// effect with the uid below; if so, values are shown at half and a marksman note
				// is appended.
				if (ep.linkTo == EffectLink.Cover && selectedCharacter != null) {
					foreach(ActiveEffect eff in selectedCharacter.activeEffects)
						if (eff.effect.airtableUID == "recz0AtTiKUCT2NVs") { // MarksmanCoverEffect
							marksmancover = true;
							break;
						}
				}
				string effectname = "";
				// Special damage effects
				if (ep.category == EffectCategory.DOT) {
					if (tooltip) effectname += CombatUI.GetResistIcon(ep.resisttype, "gray") + " ";
					string verb;
					if (ep.stat == EffectStat.VIT) verb = "damage"; 
					else if (ep.stat == EffectStat.POW) verb = "POW drained"; 
					else verb = ep.stat.ToString() + " drained";
					effectname += String.FormatModValue(ep.mod, 1, colorize, false, true, false) + " " + ep.resisttype.ToString() + " " + verb;
				}
				else if (ep.category == EffectCategory.HOT) {
					effectname += String.FormatModValue(ep.mod, 1, colorize, false, true, true) + " " + ep.stat.ToString();
				}
				else if (ep.category == EffectCategory.Imped) {
					effectname += ep.subcategory.ToString();
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.Enchanted) {
					effectname += ep.subcategory.ToString();
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.HitsBackOnBlock 
					&& ep.linkTo != EffectLink.None) { // Don't hide the reflex effect due to the link to compile tooltip units
					effectname += "Upon a successful Block, strikes back in melee range";
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.Immunity) {
					effectname += "Immune to ";
					foreach(EffectImmunityType eit in ep.immunitytypes) {
						if (eit == EffectImmunityType.NonMagicalAttack) {
							effectname += "Nonmagical Attack";
						} else {
							effectname += eit.ToString();
						}
					}
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.Transformed) {
					effectname += "Transformed";
				}
				else if (ep.category == EffectCategory.Buff && ep.stat == EffectStat.None && ep.effect != null) {
					effectname += ep.effect.GetTitle();
				}
				else {
					// Generic rows name the stat, or for stat-less effects the category followed
					// by the subcategory (or the resist type when there is none) in parentheses.
					string subcategory = ep.subcategory == EffectSubCategory.None ? ep.resisttype.ToString() : ep.subcategory.ToString();
					string name;
					if (ep.stat == EffectStat.None) {
						name = ep.category.ToString() + "(" + subcategory + ")";
					} else {
						name = ep.stat.ToString();
					}
					if (ep.subcategory == EffectSubCategory.Taunt) {
						if (tauntedByCharacter != null)
							effectname += "Taunted by " + tauntedByCharacter.GameName();
					} else effectname += String.FormatModValue(ep.mod, 1, colorize, false, true, true, marksmancover ? .5f : 1f) + " " + name;
				}
				
				// Rows keep each effect's remaining turns so that either a shared suffix or
				// per-row suffixes can be written afterwards.
				int remain = acteffect.remainTurns;
				if (tooltip)
					strut.Add(new EffectRow(ep, "<b>"+effectname+"</b>", remain));
				else strut.Add(new EffectRow(ep, effectname, remain));

				if (remain < minremain) minremain = remain;
				if (remain > maxremain) maxremain = remain;
			}
		}
		
		string description = "";		
		// With one shared duration the suffix is added even at 0, reading "for this round".
		if (!tooltip && minremain == maxremain) {
			foreach(EffectRow str in strut) {
				if (description.Length > 0) description += separator;
				description += str.row;
			}
			description += " for " + FormatRemainTurns(maxremain);
		} else {
			foreach(EffectRow str in strut) {
				if (description.Length > 0) description += separator;
				description += str.row;
				description += (tooltip ? "<color=" + Tooltip.gray + "> (" : " for ") 
					+ FormatRemainTurns(str.turn, str.effect) + 
					(tooltip ? ")</color>" : "");
				// Once any cover-linked effect set the flag, the marksman note follows every row,
				// not just the cover one.
				if (marksmancover)
					description += "<color=" + Tooltip.gray + "> " + Tooltip.GetDescription("MarksmanEffect") + "</color>";
			}			
		}
		
		return description;
	}
	
	/// <summary>
	/// Cover-linked effects describe their condition instead of a count, and InfiniteTurns or more
	/// reads as the whole encounter. Otherwise 1 gives "1 round", 3 gives "3 rounds", and 0 or less
	/// gives "this round".
	/// </summary>
	public static string FormatRemainTurns(int turns, EffectProp effect = null) {
		string plural = turns == 1? "" : "s"; // plural for round
		if (effect != null && effect.linkTo == EffectLink.Cover) return "on Line of Sight attacks";
		else if (turns >= EffectProp.InfiniteTurns) return "the current combat encounter"; 
		else if (turns > 0) return turns.ToString() + " round" + plural;
		return "this round";
	}

	/// <summary>
	/// Uses the same layout as the active-effect version, but for effect definitions: durations
	/// come from GetDuration for the given GameCharacter, rows can be filtered to one category, and
	/// Cleanse and Taunt rows describe the categories they act on.
	/// </summary>
	public static string FormatEffects(List<EffectProp> effects, 
			Colorize colorize = Colorize.None, string separator = ", ", 
			EffectCategory category = EffectCategory.None, 
			GameCharacter gchar = null, 
			CombatCharacter selectedCharacter = null) {
		if (effects.Count == 0) return "";
		bool tooltip = colorize == Colorize.Tooltip;
		bool marksmancover = false;
		int minremain = 65536; int maxremain = 0;
				
		List<EffectRow> strut = new List<EffectRow>();
		foreach(EffectProp ep in effects) {
			if (category == EffectCategory.None || ep.category == category) {
				if (ep.linkTo == EffectLink.Cover && selectedCharacter != null) {
					foreach(ActiveEffect eff in selectedCharacter.activeEffects)
						if (eff.effect.airtableUID == "recz0AtTiKUCT2NVs") { // MarksmanCoverEffect
							marksmancover = true;
							break;
						}
				}
				string effectname = "";
				// Special damage effects
				if (ep.subcategory == EffectSubCategory.Cleanse) effectname += "Cleanse " + ep.FormatCategory();
				else if (ep.subcategory == EffectSubCategory.Taunt) effectname += "Taunt " + ep.FormatCategory(); 
				else if (ep.category == EffectCategory.DOT) {
					// Tooltip rows get a gray category icon; DOT and HOT rows both use the DOT
					// sprite.
					if (tooltip) effectname += CombatUI.GetSprite(CombatSprite.DOT, "gray") + " ";
					effectname += String.FormatModValue(ep.mod, 1, colorize, false, true, false) 
									+ " " + ep.resisttype.ToString() + " damage";
				}
				else if (ep.category == EffectCategory.HOT) {
					if (tooltip) effectname += CombatUI.GetSprite(CombatSprite.DOT, "gray") + " ";
					effectname += String.FormatModValue(ep.mod, 1, colorize, false, true, false)
									+ (ep.stat == EffectStat.VIT? " heal" : " power");
				}
				else if (ep.category == EffectCategory.Imped) {
					if (tooltip) effectname += CombatUI.GetSprite(CombatSprite.Impediment, "gray") + " ";
					effectname += ep.subcategory.ToString();
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.Enchanted) {
					if (tooltip) effectname += CombatUI.GetSprite(CombatSprite.Buff, "gray") + " ";
					effectname += ep.subcategory.ToString();
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.HitsBackOnBlock 
					&& ep.linkTo != EffectLink.None) { // Don't hide the reflex effect due to the link to compile tooltip units
					effectname += "Upon a successful Block, strikes back in melee range";
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.Immunity) {
					if (tooltip) effectname += CombatUI.GetSprite(CombatSprite.Buff, "gray") + " ";
					effectname += "Immune to ";
					foreach(EffectImmunityType eit in ep.immunitytypes) {
						if (eit == EffectImmunityType.NonMagicalAttack) {
							effectname += "Nonmagical Attack";
						} else {
							effectname += eit.ToString();
						}
					}
				}
				else if (ep.category == EffectCategory.Buff && ep.subcategory == EffectSubCategory.Transformed) {
					effectname += "Transformed";
				}
				else {
					string subcategory = ep.subcategory == EffectSubCategory.None ? ep.resisttype.ToString() : ep.subcategory.ToString();
					string name;
					if (ep.stat == EffectStat.None) {
						name = ep.category.ToString() + "(" + subcategory + ")";
					} else {
						name = ep.stat.ToString();
					}
					if (tooltip) {
						CombatSprite combatsprite = CombatSprite.Unknown;
						if (ep.subcategory == EffectSubCategory.Cleanse) combatsprite = CombatSprite.Cleanse;
						else if (ep.category == EffectCategory.Buff) combatsprite = CombatSprite.Buff;
						else if (ep.category == EffectCategory.Debuff) combatsprite = CombatSprite.Debuff;
						effectname += CombatUI.GetSprite(combatsprite, "gray") + " ";
					}
					if (ep != null)
						effectname += String.FormatModValue(ep.mod, 1, colorize, false, true, true, marksmancover ? .5f : 1f) + " " + name;
				}
				
				// Durations are derived from the definition for the given GameCharacter rather
				// than read from a running effect.
				int remain = ep.GetDuration(gchar);
				if (tooltip)
					strut.Add(new EffectRow(ep, "<b>"+effectname+"</b>", remain));
				else strut.Add(new EffectRow(ep, effectname, remain));

				if (remain < minremain) minremain = remain;
				if (remain > maxremain) maxremain = remain;
			}
		}
		
		string description = "";		
		if (!tooltip && minremain == maxremain) {
			foreach(EffectRow str in strut) {
				if (description.Length > 0) description += separator;
				description += str.row;
			}
			// A shared duration of 0 writes no suffix here, unlike the active-effect version.
			if (maxremain > 0) description += " for " + FormatRemainTurns(maxremain);
		} else {
			foreach(EffectRow str in strut) {
				if (description.Length > 0) description += separator;
				description += str.row;
				// Rows with no duration get no suffix and no marksman note.
				if (str.turn > 0) {
					description += (tooltip ? "<color=" + Tooltip.gray + "> (" : " for ") 
						+ FormatRemainTurns(str.turn, str.effect) + 
						(tooltip ? ")</color>" : "");
					if (marksmancover)
						description += "<color=" + Tooltip.gray + "> " + Tooltip.GetDescription("MarksmanEffect") + "</color>";	
				}
			}			
		}
		
		return description;
	}

	/// <summary>
	/// Pops from the front and returns None when the queue is empty, so decales play in the order
	/// they were registered.
	/// </summary>
	public EffectDecale GetNextScheduledDecale() {
		if (scheduledEffectDecales.Count == 0) return EffectDecale.None;
		EffectDecale decale = scheduledEffectDecales[0];
		scheduledEffectDecales.RemoveAt(0);
		return decale;
	}
	
	/// <summary>
	/// The backward loop removes every entry with this EffectProp; matching modifiers in modStats
	/// are untouched and stay until RemoveStatEffect or ResetStatEffects.
	/// </summary>
	public void RemoveEffect(EffectProp effect) {
		for (int i = activeEffects.Count - 1; i >= 0; i--) {
			if (activeEffects[i].effect == effect) activeEffects.RemoveAt(i); 
		}
	}

	/// <summary>
	/// Matches by the wrapped EffectProp, so every instance of the same effect is removed, not only
	/// the given ActiveEffect.
	/// </summary>
	public void RemoveEffect(ActiveEffect acteffect) {
		EffectProp effect = acteffect.effect;
		for (int i = activeEffects.Count - 1; i >= 0; i--) {
			if (activeEffects[i].effect == effect) activeEffects.RemoveAt(i); 
		}
	}

	/// <summary>
	/// Reflex counterpart of removal by EffectProp.
	/// </summary>
	public void RemoveReflexEffect(EffectProp effect) {
		for (int i = activeReflexEffects.Count - 1; i >= 0; i--) {
			if (activeReflexEffects[i].effect == effect) activeReflexEffects.RemoveAt(i); 
		}
	}

	/// <summary>
	/// Reflex counterpart that also matches by the wrapped EffectProp.
	/// </summary>
	public void RemoveReflexEffect(ActiveEffect acteffect) {
		EffectProp effect = acteffect.effect;
		for (int i = activeReflexEffects.Count - 1; i >= 0; i--) {
			if (activeReflexEffects[i].effect == effect) activeReflexEffects.RemoveAt(i); 
		}
	}

	/// <summary>
	/// Removes every active effect that came from the given skill.
	/// </summary>
	public void RemoveEffect(Skill skill) {
		for (int i = activeEffects.Count - 1; i >= 0; i--) {
			if (activeEffects[i].skill == skill) activeEffects.RemoveAt(i); 
		}
	}

	/// <summary>
	/// Removes every reflex effect that came from the given skill.
	/// </summary>
	public void RemoveReflexEffect(Skill skill) {
		for (int i = activeReflexEffects.Count - 1; i >= 0; i--) {
			if (activeReflexEffects[i].skill == skill) activeReflexEffects.RemoveAt(i); 
		}
	}

	/// <summary>
	/// Removes every active effect of the category; reflex effects are not touched.
	/// </summary>
	public void RemoveEffect(EffectCategory category) {
		for (int i = activeEffects.Count - 1; i >= 0; i--) {
			if (activeEffects[i].effect.category == category) {
				activeEffects.RemoveAt(i); 
			}
		}
	}

	/// <summary>
	/// Removes every active effect with the subcategory; reflex effects are not touched.
	/// </summary>
	public void RemoveEffectsBySubcategory(EffectSubCategory subCategory) {
		for (int i = activeEffects.Count - 1; i >= 0; i--) {
			if (activeEffects[i].effect.subcategory == subCategory) {
				activeEffects.RemoveAt(i); 
			}
		}
	}
	
	/// <summary>
	/// Reads the container's current world position, which can differ from containerPosition while
	/// it is moving.
	/// </summary>
	public Vector3 GetObjectPosition() {
		return containerGO.transform.position;
	}

	// Is this character actor an obstacle? (i.e., a crate, a rock formation)
	public bool IsObstacle() {
		return character.obstacle;
	}

	// Is this character useless on the battle?
	private bool IsPassive() {
		// Passive means downed, dead, marked to kill, an obstacle, stunned or withdrawn; IsActive
		// and IsMobile are built on it.
		if (IsDowned() || IsDead() || 
			IsMarkedToKill() || IsObstacle() || IsStunned() || IsWithDrawn()) return true;
		return false;
	}

	// Is it passive only becuse of he withdraw mode
	public bool IsOnlyWithdrawn() {
		// True when withdrawal is the only reason among downed, stunned, dead and the kill flag;
		// obstacle status isn't checked.
		if (IsWithDrawn() && !IsDowned() && !IsStunned() &&
			!IsDead() && !IsMarkedToKill()) return true;
		return false;		
	}
	
	public bool IsActive() {
		return !IsPassive();
	}

	/// <summary>
	/// Mobile means active and not immobilized.
	/// </summary>
	public bool IsMobile() {
		if (!IsPassive() && !IsImmobilized()) return true;
		return false;
	}
	
	public bool IsDowned() {
		return downed;
	}

	/// <summary>
	/// Downed, stunned or withdrawn characters still count as alive; only death, the kill flag or
	/// being an obstacle rule it out.
	/// </summary>
	public bool IsAlive() {
		if (IsDead() || IsObstacle() || IsMarkedToKill()) return false;
		return true;
	}
	
	public bool IsDead() {
		return dead;
	}
		
	public bool WasDowned() {
		return wasDowned;
	}
	
	public bool IsMarkedToKill() {
		return killFlag;
	}
	
	public bool IsMarkedToDown() {
		return downFlag;
	}
	
	/// <summary>
	/// Only sets the pending flag; downed itself is not changed here, and wasDowned stays set for
	/// the rest of the combat.
	/// </summary>
	public void Down() {
		downFlag = true;
		wasDowned = true;
	}
	
	/// <summary>
	/// Clears both the pending and the current downed state; wasDowned is kept.
	/// </summary>
	public void Wake() {
		downFlag = false;
		downed = false;
	}
	
	public bool IsStunned() {
		return stunned;
	}
	
	public bool IsWithDrawn() {
		return withDrawn;
	}
	
	public bool IsImmobilized() {
		return immobilized;
	}
	
	public bool IsMarked() {
		return marked;
	}

	/// <summary>
	/// Returns a possessive pronoun based on gender; any other value yields "unknown".
	/// </summary>
	public string GetPronoun() {
		switch(character.gender) {
			case CharacterGender.Male: return "his";
			case CharacterGender.Female: return "her";
			case CharacterGender.Unknown: return "its";
		}
		return "unknown";
	}
	
	/// <summary>
	/// Updates the position index and, when the field has a live GameObject, refreshes the health
	/// bar's type, sorting order and values for the new spot.
	/// </summary>
	public void MoveTo(CombatPosition cpos) {
		position = cpos.position;
		// Refresh the green (friend) and red (enemies) label if is a cop, when the position changed
		if (cpos != null && cpos.field != null && cpos.field.fieldGO != null) {
			cpos.field.cposO.Update_HealthBar_TYPE_For_Current_Character();
			cpos.field.cposO.Update_HealthBar_EffectBar_SortingOrder(this);
			cpos.field.cposO.UpdateHealthAndPowerBarByValue();
		}		
	}
	
	public bool HasAnimation() { 
		return idleGO != null; 
	}

	/// <summary>
	/// Swaps between the static sprite and the idle animation, so showing one hides the other.
	/// </summary>
	public void ShowAnimation(bool show) {
		_ShowCharacter(!show);
		_ShowAnimation(show);
	}
	
	private void _ShowCharacter(bool show) {
		characterGO.SetActive(show);
	}

	private void _ShowAnimation(bool show) {
		// Show or hide animation if any
		if (!HasAnimation()) return;
		// For each direct child of the idle object, the child itself is toggled when it has a
		// SpriteRenderer, and every renderer beneath it is enabled or disabled, including inactive
		// ones and the child's own.
		foreach(Transform child in idleGO.transform) {
			SpriteRenderer spriteRendererAsSprite = child.GetComponent<SpriteRenderer>();
			if (spriteRendererAsSprite) child.gameObject.SetActive(show);

			SpriteRenderer[] sprites = child.transform.GetComponentsInChildren<SpriteRenderer>(true);
			if (sprites?.Length > 0) {
				for(int i = 0; i < sprites.Length; ++i) {
					sprites[i].enabled = show;
				}
			}
		}
	}
	
	// Sets the color of the character and their own animation
	public void SetColor(Color color) {
		// Tints the sprite, every idle-animation renderer and the shadow; a fully transparent
		// colour also disables the animation renderers, and any visible alpha re-enables them.
		Game.SetColor(characterGO, color);
		if (idleGO) {
			foreach(Transform child in idleGO.transform) {
				SpriteRenderer spriteRendererAsSprite = child.GetComponent<SpriteRenderer>();
				if (spriteRendererAsSprite) {
					spriteRendererAsSprite.material.color = color;
				}
				SpriteRenderer[] sprites = child.transform.GetComponentsInChildren<SpriteRenderer>(true);
				if (sprites?.Length > 0) {
					for(int i = 0; i < sprites.Length; ++i) {
						sprites[i].material.color = color;
						if (color.a == 0) sprites[i].enabled = false;
						else if (color.a > 0) sprites[i].enabled = true;
					}
				}
			}
		}
		if (shadowGO) {
			SpriteRenderer spriteRenderer = shadowGO.GetComponent<SpriteRenderer>();
			if (spriteRenderer) spriteRenderer.material.color = color;
		}
	}
	
	/// <summary>
	/// Records base sorting orders in traversal order: for each child, its own renderer, then every
	/// renderer under it, which lists the child's renderer a second time. UpdateAnimSortingOrder
	/// walks the same order, so the hierarchy must not change between the two calls.
	/// </summary>
	public void SaveAnimationLayerOrder() {
		if (!HasAnimation()) return;
		
		baseSortingOrders = new List<int>();
		foreach(Transform child in idleGO.transform) {
			SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
			if (spriteRenderer) baseSortingOrders.Add(spriteRenderer.sortingOrder);
			SpriteRenderer[] sprites = child.transform.GetComponentsInChildren<SpriteRenderer>(true);
			if (sprites?.Length > 0) {
				for(int i = 0; i < sprites.Length; ++i) {
					baseSortingOrders.Add(sprites[i].sortingOrder);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets each renderer to its saved base plus the offset, e.g. base 3 with offset 100 gives 103;
	/// the count guard stops once the saved entries run out.
	/// </summary>
	public void UpdateAnimSortingOrder(int localSortingOrder) {
		if (!HasAnimation()) return;
		int count = 0;
		foreach(Transform child in idleGO.transform) {
			SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
			if (spriteRenderer && baseSortingOrders.Count > count) 
				spriteRenderer.sortingOrder = baseSortingOrders[count++] + localSortingOrder;
			SpriteRenderer[] sprites = child.transform.GetComponentsInChildren<SpriteRenderer>(true);
			if (sprites?.Length > 0) {
				for(int i = 0; i < sprites.Length; ++i) {
					if (baseSortingOrders.Count > count) 
						sprites[i].sortingOrder = baseSortingOrders[count++] + localSortingOrder;
				}
			}				
		}
		// Shadows of characters whose name contains "Wyrm" move to CombatLayer while transformed;
		// otherwise they sit in CombatCharLayer, 40 orders above the first idle renderer found.
		if (shadowGO != null )
        {
			// handle wyrm shadow sorting layer
			var name = character.GetName();
			if (name.Contains("Wyrm"))
            {
				if (HeroCombat.IsTransformedCharacter(this))
                {
					shadowGO.GetComponent<SpriteRenderer>().sortingLayerName = "CombatLayer";
                }
				else
                {
					shadowGO.GetComponent<SpriteRenderer>().sortingLayerName = "CombatCharLayer";
					if (idleGO && idleGO.GetComponentInChildren<SpriteRenderer>()) {
						shadowGO.GetComponent<SpriteRenderer>().sortingOrder = 
							idleGO.GetComponentInChildren<SpriteRenderer>().sortingOrder + 40;
					}
                }
            }

        }
	}

	public override string ToString() {
		return "CombatCharacter (" +  GameName() + ")";
	}

	/// <summary>
	/// Base skills come from the GameCharacter with both flags off.
	/// </summary>
	List<Skill> ICharacterDisplay.GetBaseSkills() => gchar.GetBaseSkills(false, false);
	PerkEntry[] ICharacterDisplay.GetPerks() => gchar.perks.GetEntries().ToArray();
	/// <summary>
	/// Builds one display entry per property status on the GameCharacter, in list order, with a
	/// short and a long duration text.
	/// </summary>
	StatusEffectDisplay[] ICharacterDisplay.GetStatusEffects()
    {
		List<StatusEffectDisplay> labels = new List<StatusEffectDisplay>();

		for (int i = 0; i < gchar.propertyStatusList.Count; i++) {
			labels.Add(new StatusEffectDisplay()
			{
				Name = gchar.propertyStatusList[i].property.GetTitle(false),
				Description = gchar.propertyStatusList[i].property.GetDescription(),
				Duration = gchar.propertyStatusList[i].FormatDuration(false),
				DurationLong = gchar.propertyStatusList[i].property.GetStatusTooltip(true, true)
			});
		}
		return labels.ToArray();
	}

	/// <summary>
	/// Fills the two gear slots, indexes 0 and 1, from the caravan's mount gear for this character.
	/// </summary>
	UniGear[] ICharacterDisplay.GetEquippedGears()
	{
		var result = new UniGear[2];
		for (int i = 0; i < 2; i++)
			result[i] = Game.game.caravan.gearHolder.GetMountGear(gchar.character, i);
		return result;
	}

}
