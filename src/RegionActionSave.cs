/*
 * Snapshots a RegionAction for saving. The region is already a string and is copied along with the
 * delay, the unrest value and the hide flag.
 */
using UnityEngine;

// Save / load state of  RegionAction
[System.Serializable]
public class RegionActionSave
{
	public string region;
	public int afterdays;
	public int unrest;
	public bool hide;

	public RegionActionSave(RegionAction region)
	{
		this.region = region.region;
		this.afterdays = region.afterdays;
		this.unrest = region.unrest;
		this.hide = region.hide;
	}
}
