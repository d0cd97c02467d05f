using Vagrus.Data;

/// <summary>
/// A named condition (equipment, skills, impacts and effects refer to it by id), written as the
/// condition rules of events ("if prop vigor 2" ...; see GameEvent.Script).
/// </summary>
public class Dependency : AirTableItem<Dependency>
{
	public string name = "";
	public string script = "";
	DependencyBlock block;

	public override string GetName() => name;

	/// <summary>
	/// Whether the condition holds now; companion properties are asked of gchar (or of the
	/// fighter cchar). The rules are read on first use, once the records they name are loaded.
	/// </summary>
	public bool IsMet(GameCharacter gchar = null, CombatCharacter cchar = null)
	{
		if (block == null) block = GameEvent.ReadDependencies(script);
		return GameEvent.CheckBlock(block, Game.GetActiveEvent(), Game.game.caravan.curNode, CityEventType.None, gchar ?? cchar?.gchar) == FailReason.Success;
	}
}
