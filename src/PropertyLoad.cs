/// <summary>
/// A saved caravan property paired with the live instance it loads into, so the loads can be
/// ordered by the property's load order.
/// </summary>
public class PropertyLoad
{
	public PropInstanceSave propInstanceSave;
	public PropInstance propInstance;

	public PropertyLoad(PropInstanceSave propInstanceSave, PropInstance propInstance)
	{
		this.propInstanceSave = propInstanceSave;
		this.propInstance = propInstance;
	}
}
