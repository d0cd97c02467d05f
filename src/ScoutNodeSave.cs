using System;

/// <summary>
/// A scouted neighbour with its rolled chances, picked event and scouting outcome, so loading
/// does not roll them again.
/// </summary>
[Serializable]
public class ScoutNodeSave
{
	public string node;
	public string gameEvent;
	public int eventChance;
	public int ccChance;
	public int fakeChance;
	public int scouts;
	public bool success;
	public bool fail;
	public bool critSuccess;
	public bool critFail;
	public int scoutloss;
	public bool calculated;

	public ScoutNodeSave(ScoutNode scoutNode)
	{
		node = scoutNode.node ? scoutNode.node.GetUID() : "";
		gameEvent = scoutNode.gameEvent ? scoutNode.gameEvent.ID : "";
		eventChance = scoutNode.eventChance;
		ccChance = scoutNode.ccChance;
		fakeChance = scoutNode.fakeChance;
		scouts = scoutNode.scouts;
		success = scoutNode.success;
		fail = scoutNode.fail;
		critSuccess = scoutNode.critSuccess;
		critFail = scoutNode.critFail;
		scoutloss = scoutNode.scoutloss;
		calculated = scoutNode.calculated;
	}
}
