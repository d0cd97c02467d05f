/*
 * Snapshots a RumorAction for saving. It stores the rumor as its UID, or "" when unset, and copies
 * the delay and flags.
 */
using UnityEngine;

// Save / load state of RumorAction
[System.Serializable]
public class RumorActionSave
{
	public string rumor;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;

	public RumorActionSave(RumorAction rumor)
	{
		this.rumor = rumor.rumor ? rumor.rumor.GetUID() : "";
		this.afterdays = rumor.afterdays;
		this.remove = rumor.remove;
		this.hide = rumor.hide;
		this.random = rumor.random;
	}
}
