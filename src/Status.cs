using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// A level of a camp status property (Morale, Vigor...), with the effects it gives while the
/// property is at that level.
/// </summary>
public class Status : AirTableItem<Status>
{
	public string name = "";
	public string propertyId = "";
	public int level;
	public string[] effectIds = new string[0];
	public string[] beginCampModifierIds = new string[0];

	Property propertyCache;
	List<Effect> effectsCache;
	Effect[] beginCampModifiersCache;

	// Properties and effects load after statuses, so they are looked up on first use.
	public Property property => propertyCache ? propertyCache : (propertyCache = Property.FindByUID(propertyId));
	public List<Effect> effects { get { if (effectsCache == null) effectsCache = Effect.FindAllByUID(effectIds); return effectsCache; } }
	public Effect[] beginCampModifiers { get { if (beginCampModifiersCache == null) beginCampModifiersCache = Effect.FindAllByUID(beginCampModifierIds).ToArray(); return beginCampModifiersCache; } }

	public override string GetName() => name;

	/// <summary>
	/// The status of prop at level; int.MaxValue stands for the caravan's current value of prop.
	/// </summary>
	public static Status FindByProperty(Prop prop, int level = int.MaxValue, bool total = false)
	{
		if (level == int.MaxValue) level = Game.game.caravan.GetProperty(prop, total);
		foreach (Status status in pool.Values)
			if (status.property && status.property.prop == prop && status.level == level) return status;
		return null;
	}

	public static int GetMaxLevel(Prop prop)
	{
		int max = 0;
		foreach (Status status in pool.Values)
			if (status.property && status.property.prop == prop && status.level > max) max = status.level;
		return max;
	}
}
