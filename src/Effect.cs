using Vagrus.Data;

/// <summary>
/// A modification of one property, e.g. "+5" or "-10%", optionally under a dependency.
/// </summary>
public class Effect : AirTableItem<Effect>
{
	public string title = "";
	public string propertyId = "";
	public string modification = "";
	public string methodId = "";
	public string dependencyId = "";
	[System.NonSerialized] public ModValue mod;

	Property propertyCache;
	Dependency dependencyCache;

	// Properties and dependencies load after effects, so they are looked up on first use.
	public Property property => propertyCache ? propertyCache : (propertyCache = Property.FindByUID(propertyId));
	Dependency dependency => dependencyCache ? dependencyCache : (dependencyCache = Dependency.FindByUID(dependencyId));

	public override void LoadFromJSON(string jsonData)
	{
		base.LoadFromJSON(jsonData);
		String.ParseModification(modification, out mod);
	}

	public override void RunAfterSync(string jsonData) => mod.method = Method.FindByUID(methodId);

	public override string GetTitle() => title.Length > 0 ? title : (property ? property.GetTitle() : ID);

	public bool IsEnabled(GameCharacter gchar) => !dependency || dependency.IsMet(gchar, null);

	public string Format(Colorize colorize = Colorize.None) => GetTitle() + " " + String.FormatEffect(this, 1, colorize);

	/// <summary>
	/// Applies the modification to the base value of the property, on the caravan or on gchar.
	/// </summary>
	public bool ApplyOnBaseProperty(bool log = true, GameCharacter gchar = null, bool simulate = false)
	{
		if (!property || !IsEnabled(gchar)) return false;
		PropInstance instance = gchar != null ? gchar.FindProperty(property.prop) : Game.game.caravan.FindProperty(property.prop);
		if (instance == null) return false;
		if (log && !simulate) Console.PropActionLog(mod.value, property.prop, gchar, mod.type == ModType.AddPercent);
		return mod.Apply(ref instance, simulate);
	}
}
