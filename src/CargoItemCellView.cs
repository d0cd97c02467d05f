/*
 * Fills one two-column cargo row of a scroll list from a CargoItemData and registers hover
 * tooltips on its left and right holders, so a reused cell is fully reconfigured each time the
 * list hands it new data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CargoItemCellView : ScrollCellView
{
	[SerializeField]
	[Header("Text")]
	private TextMeshProUGUI leftTitle;
	[SerializeField]
	private TextMeshProUGUI leftQty;
	[SerializeField]
	private TextMeshProUGUI rightTitle;
	[SerializeField]
	private TextMeshProUGUI rightQty;

	[SerializeField]
	[Header("Holder")]
	private GameObject leftHolder;
	[SerializeField]
	private GameObject rightHolder;

	public override void SetData(IScrollData data, int dataIndex, int cellIndex, string cellIdentifier)
	{
		CargoItemData data2 = (CargoItemData)data;
		this.leftTitle.text = data2.leftTitle;
		this.leftQty.text = data2.leftQty.ToString();
		this.rightTitle.text = data2.rightTitle;
		// A right quantity of zero shows as blank, while the left quantity always prints, so a
		// left zero reads "0".
		this.rightQty.text = ((data2.rightQty == 0) ? "" : data2.rightQty.ToString());

		// Appending cellIdentifier keeps each cell's left and right link ids distinct from every
		// other cell's.
		data2.tooltip.AddLink(data2.tooltipPage, "item_left"+cellIdentifier, data2.tooltipText1, data2.canvas.gameObject, leftHolder, true);
		data2.tooltip.AddLink(data2.tooltipPage, "item_right"+cellIdentifier, data2.tooltipText2, data2.canvas.gameObject, rightHolder, true);
	}
}
