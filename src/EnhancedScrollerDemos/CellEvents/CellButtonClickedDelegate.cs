namespace EnhancedScrollerDemos.CellEvents
{
    /// <summary>
    /// This delegate can be setup on cells that have a button to call when
    /// the button is clicked.
    /// </summary>
    public delegate void CellButtonIntegerClickedDelegate(int value);

    /// <summary>
    /// This delegate can be setup on cells that have a button to call when
    /// the button is clicked.
    /// </summary>
    public delegate void CellButtonTextClickedDelegate(string value);
}
