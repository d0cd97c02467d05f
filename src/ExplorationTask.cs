/*
 * Holds an exploration task row: faction resolves factionId on first use and caches it, looking
 * again while none is found, and an empty title falls back to name.
 */
using Vagrus.Data;

/// <summary>
/// An exploration task template of a faction.
/// </summary>
public class ExplorationTask : AirTableItem<ExplorationTask>
{
	public string name;
	public string title;
	public ExplorationTaskType type;
	public string factionId;

	Faction factionCache;

	public Faction faction { get { if (factionCache == null) factionCache = Faction.FindByUID(factionId); return factionCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;
}
