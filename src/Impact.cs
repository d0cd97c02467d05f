using Vagrus.Data;

/// <summary>
/// Named set of base modifiers applied by camp decisions (rations, defence, forced march...).
/// </summary>
public class Impact : AirTableItem<Impact>
{
	public string name = "";
	public string description = "";
	public string[] baseModifierIds = new string[0];
	public string dependencyId = "";

	Effect[] baseModifiersCache;
	Dependency dependencyCache;

	// Effects and dependencies load after impacts, so they are looked up on first use.
	public Effect[] baseModifiers { get { if (baseModifiersCache == null) baseModifiersCache = Effect.FindAllByUID(baseModifierIds).ToArray(); return baseModifiersCache; } }
	Dependency dependency => dependencyCache ? dependencyCache : (dependencyCache = Dependency.FindByUID(dependencyId));

	public override string GetName() => name;

	public string GetDependencyText(bool newline = false) => dependency ? (newline ? "\n" : "") + dependency.GetTitle() : "";

	/// <summary>
	/// The single resistances that an "all resistances" modifier covers.
	/// </summary>
	public static bool IsRESAll(ImpactProperty prop) => prop >= ImpactProperty.RESFire && prop <= ImpactProperty.RESPoison;
}
