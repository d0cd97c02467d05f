using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A combat effect that skills and perks put on characters or positions.
/// </summary>
public class EffectProp : AirTableItem<EffectProp>
{
	public const int InfiniteTurns = 999;

	public string name = "";
	public EffectCategory category;
	public EffectSubCategory subcategory;
	public EffectLink linkTo;
	public EffectStat stat;
	public EffectResistType resisttype;
	public EffectImmunityType[] immunitytypes = new EffectImmunityType[0];
	public EffectDuration duration;
	public int delay;
	public string modification = "";
	public string effectId = "";
	[System.NonSerialized] public ModValue mod;

	Effect effectCache;

	// Effects load after effect props, so the effect is looked up on first use.
	public Effect effect => effectCache ? effectCache : (effectCache = Effect.FindByUID(effectId));

	public override void LoadFromJSON(string jsonData)
	{
		base.LoadFromJSON(jsonData);
		String.ParseModification(modification, out mod);
	}

	public override string GetName() => name.Length > 0 ? name : ID;

	public bool IsEnchanted() => subcategory == EffectSubCategory.Enchanted;

	public string FormatCategory() => category.ToString();

	/// <summary>
	/// Rounds the effect lasts: R1..R5 their number, to the end of combat InfiniteTurns.
	/// </summary>
	public int GetDuration(GameCharacter gchar)
	{
		switch (duration)
		{
			case EffectDuration.R1: return 1;
			case EffectDuration.R2: return 2;
			case EffectDuration.R3: return 3;
			case EffectDuration.R4: return 4;
			case EffectDuration.R5: return 5;
			case EffectDuration.TargetNextTurn: return 1;
			case EffectDuration.EndOfCombat: return InfiniteTurns;
		}
		return 0;
	}

	/// <summary>
	/// How much the effect hurts cchar over the turns left (helping effects score negative), the
	/// current turn counted too before the skill runs.
	/// </summary>
	public float GetDamageScore(CombatCharacter cchar, int remainTurns, bool beforeSkill)
	{
		int turns = Mathf.Clamp(remainTurns + (beforeSkill ? 1 : 0), 1, 5);
		float value = Mathf.Abs(mod.value) * turns;
		switch (category)
		{
			case EffectCategory.DOT:
			case EffectCategory.Debuff:
			case EffectCategory.Imped:
				return value;
			case EffectCategory.HOT:
			case EffectCategory.Buff:
			case EffectCategory.Immunity:
				return -value;
		}
		return 0;
	}
}
