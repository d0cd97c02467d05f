namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be set to receive notifications of when the cell view will recycle.
    /// This is called right before the recycle occurs.
    /// 
    /// Useful to setup any clean up on cell views prior to recycle.
    /// </summary>
    /// <param name="cellView">The EnhancedScrollerCellView that is about to be recycled.</param>
    public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);
}
