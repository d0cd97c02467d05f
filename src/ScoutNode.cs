using UnityEngine;

/// <summary>
/// What scouting found out about one neighbouring node: the rolled chances and the event picked
/// there, how many scouts went, the outcome of the send and the flag shown on the map.
/// </summary>
public class ScoutNode
{
	public Node node;
	public GameEvent gameEvent;

	public int eventChance;
	public int ccChance;
	public int explorationChance;
	public int fakeChance;

	public int scouts;
	public bool success;
	public bool fail;
	public bool critSuccess;
	public bool critFail;
	public int scoutloss;
	public bool calculated;

	public GameObject flag;
	public Color flagColor = Color.white;

	/// <summary>
	/// Each chance is kept within 0..100 and, when together they pass 100, they are scaled down in
	/// proportion. Example: 80 event and 40 crew combat give 67 and 33.
	/// </summary>
	public void NormalizeChances()
	{
		eventChance = Mathf.Clamp(eventChance, 0, 100);
		ccChance = Mathf.Clamp(ccChance, 0, 100);
		explorationChance = Mathf.Clamp(explorationChance, 0, 100);
		int sum = eventChance + ccChance + explorationChance;
		if (sum <= 100) return;
		eventChance = Mathf.RoundToInt(eventChance * 100f / sum);
		ccChance = Mathf.Min(100 - eventChance, Mathf.RoundToInt(ccChance * 100f / sum));
		explorationChance = explorationChance > 0 ? 100 - eventChance - ccChance : 0;
	}
}
