using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A condition of a crew combat (a goal, an ambush, a stance) held by one side. Attributes of one
/// select group exclude each other on a side.
/// </summary>
public class CrewCombatAttribute : AirTableItem<CrewCombatAttribute>
{
	public string name;
	public string title;
	public AttributeType type;
	public int selectGroup;
	public Disposition disposition;
	public List<string> effectIds = new List<string>();

	CrewSide side;
	List<Effect> effectsCache;

	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }

	public override string GetName() => name;
	public override string GetTitle() => string.IsNullOrEmpty(title) ? name : title;

	public bool IsAmbush() => type == AttributeType.Ambushed;
	public bool IsSide(CrewSide side) => this.side == side;
	public void SetSide(CrewSide side) => this.side = side;
}
