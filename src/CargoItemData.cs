/*
 * Plain data for a two-column cargo scroll row: per-side title and quantity, row height and
 * tooltip link settings.
 */
using UnityEngine;

public class CargoItemData : IScrollData
{
	public string leftTitle;
	public int leftQty;
	public string rightTitle;
	public int rightQty;
	
	public float RowSize { get; set; }
	public Tooltip tooltip;
	public string tooltipPage;
	public Canvas canvas;
	public string tooltipText1 = "";
	public string tooltipText2 = "";
}
