using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be set to receive notifications when the scroller has snapped to a cell.  
    /// Snapping occurs after scrolling has stopped and the scroller has determined the cell closest it to.
    /// 
    /// Useful way to check which cell the scroll stopped at.
    /// </summary>
    /// <param name="scroller">The EnhancedScroller reporting the event.</param>
    /// <param name="cellIndex">The index of the cell that is closest it it.</param>
    /// <param name="dataIndex">The index of the data cell that is closest to it.</param>
    /// <param name="cellView">The cell view being utlized.</param>
    public delegate void ScrollerSnappedDelegate(EnhancedScroller scroller, int cellIndex, int dataIndex, EnhancedScrollerCellView cellView);
}
