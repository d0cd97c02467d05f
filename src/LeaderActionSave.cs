/*
 * Snapshots a LeaderAction for saving by copying its four type choices, its afterdays delay and
 * its hide flag. There are no references to convert, so every field is copied as is.
 */
using UnityEngine;

// Save / Load state of LeaderAction
[System.Serializable]
public class LeaderActionSave
{
	public CallingType callingType;
	public RaceType raceType;
	public BackgroundType backgroundType;
	public AmbitionType ambitionType;
	public int afterdays;
	public bool hide;

	public LeaderActionSave(LeaderAction leader)
	{
		this.callingType = leader.callingType;
		this.raceType = leader.raceType;
		this.backgroundType = leader.backgroundType;
		this.ambitionType = leader.ambitionType;
		this.afterdays = leader.afterdays;
		this.hide = leader.hide;
	}
}
