namespace EnhancedScrollerDemos.GridSelection
{
    /// <summary>
    /// This delegate can be setup in the inspector and is invoked when a cell
    /// in the grid sends its selected event
    /// </summary>
    /// <param name="rowCellView">The selected row cell view.</param>
    public delegate void SelectedDelegate(RowCellView rowCellView);

    /// <summary>
    /// This delegate can be setup in the inspector and is invoked when the
    /// slection value changes.
    /// </summary>
    /// <param name="val">If set to <c>true</c> selected.</param>
    public delegate void SelectedChangedDelegate(bool val);
}
