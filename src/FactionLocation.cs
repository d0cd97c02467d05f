using Vagrus.Data;

/// <summary>
/// The presence level (1 to 5) of a faction at a node.
/// </summary>
public class FactionLocation : AirTableItem<FactionLocation>
{
	public string factionId;
	public string nodeId;
	public int level;
}
