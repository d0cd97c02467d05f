using System;

/// <summary>
/// A region's unrest.
/// </summary>
[Serializable]
public class RegionSave
{
	public string uid;
	public int unrest;

	public RegionSave(Region region)
	{
		uid = region.GetUID();
		unrest = region.GetUnrest();
	}
}
