using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be connected to the event received when a cell view instance has been instantiated.
    /// This is an easy way to initialize a cell view.
    /// </summary>
    /// <param name="scroller">The EnhancedScroller reporting the event.</param>
    /// <param name="cellView">The cell view that was instantiated.</param>
    public delegate void CellViewInstantiated (EnhancedScroller scroller, EnhancedScrollerCellView cellView);
}
