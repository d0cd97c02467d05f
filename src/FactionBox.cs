using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The widgets of one faction block of the faction rewards list.
/// </summary>
public class FactionBox
{
	public Faction faction;
	public GameObject instanceGO;
	public Image icon;
	public TextMeshProUGUI title;
	public string tooltiplink;
}
