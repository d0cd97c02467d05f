using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The widgets of one task row of the faction screen.
/// </summary>
public class TaskBox
{
	public int row;
	public GameObject instanceGO;
	public TaskInstance taskInstance;
	public GameObject shadow;
	public Image icon;
	public TextMeshProUGUI tier;
	public TextMeshProUGUI bottomIcon;
	public TextMeshProUGUI description;
	public ButtonUI button;
	public string tooltiplink;
}
