using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// An action the player can order in a crew combat round. It costs resourcefulness and the listed
/// cost effects, and its effects hold for the round.
/// </summary>
public class CrewCombatAction : AirTableItem<CrewCombatAction>
{
	// Actions that change how the enemy's fighting units are chosen
	public const string CullTheirRanks = "cca-cull-their-ranks";
	public const string EliminateLeaders = "cca-eliminate-leaders";
	public const string HoldThemOff = "cca-hold-them-off";
	public const string Spearhead = "cca-spearhead";

	public string name;
	public string title;
	public ActionType type;
	public ActionMechanics mechanics = ActionMechanics.Normal;
	public Disposition disposition;
	public int selectGroup;
	public bool available = true;
	public bool commandDependency;
	public List<string> effectIds = new List<string>();
	public List<string> costIds = new List<string>();
	public List<string> dependencyIds = new List<string>();

	List<Effect> effectsCache, costCache;
	List<Dependency> dependenciesCache;

	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }
	public List<Effect> cost { get { if (costCache == null) costCache = Effect.FindAllByUID(costIds); return costCache; } }
	List<Dependency> dependencies { get { if (dependenciesCache == null) dependenciesCache = Dependency.FindAllByUID(dependencyIds); return dependenciesCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
	public override bool IsAvailable() => available;

	public ActionMechanics GetMechanics() => mechanics;
	public bool HasCommandDependency() => commandDependency;

	public bool IsDependenciesMet()
	{
		foreach (Dependency dependency in dependencies) if (!dependency.IsMet(null, null)) return false;
		return true;
	}

	/// <summary>
	/// Pays the action as the index-th of the round: its resourcefulness cost and its cost effects.
	/// </summary>
	public void Apply(int index)
	{
		Caravan caravan = Game.game.caravan;
		caravan.AddProperty(Prop.Resourcefulness, -Game.game.crewCombat.GetActionRFCost(this, index));
		foreach (Effect effect in cost)
			if (effect.property && effect.mod.type == ModType.AddValue) caravan.AddProperty(effect.property.prop, effect.mod.value);
	}
}
