/*
 Base class to extend from for your cell view.
*/

using System.Linq;

/// <summary>
/// SetData receives one IScrollData record together with its data and cell indexes.
/// </summary>
public abstract class ScrollCellView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{

	// sets the data
	public abstract void SetData(IScrollData data, int dataIndex, int cellIndex, string cellIdentifier);
}
