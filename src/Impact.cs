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

	Effect[] _baseModifiers;
	Dependency _dependency;

	// Effects and dependencies load after impacts, so they are looked up on first use.
	public Effect[] baseModifiers => _baseModifiers ??= Effect.FindAllByUID(baseModifierIds).ToArray();
	Dependency dependency => _dependency ? _dependency : (_dependency = Dependency.FindByUID(dependencyId));

	public override string GetName() => name;

	public string GetDependencyText(bool newline = false) => dependency ? (newline ? "\n" : "") + dependency.GetTitle() : "";

	/// <summary>
	/// The single resistances that an "all resistances" modifier covers.
	/// </summary>
	public static bool IsRESAll(ImpactProperty prop) => prop >= ImpactProperty.RESFire && prop <= ImpactProperty.RESPoison;
}
