namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This delegate can be set to receive notifications of when the cell view visibility has changed.
    /// Useful to get cleanup and refresh events without needing connecting individual cell view delegates to perform logic.
    /// 
    /// This is different from a CellView being selected.  Selected will send when a cellview has been touched, whether it is visible or not.
    /// </summary>
    /// <param name="cellView">The EnhancedScrollerCellView whos visibility has changed.</param>
    public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);
}
