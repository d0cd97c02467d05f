namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be connected to the event received when a cell view is reused.
    /// </summary>
    /// <param name="scroller">The EnhancedScroller reporting the event.</param>
    /// <param name="cellView">The cell view that was reused.</param>
    public delegate void CellViewReused (EnhancedScroller scroller, EnhancedScrollerCellView cellView);
}
