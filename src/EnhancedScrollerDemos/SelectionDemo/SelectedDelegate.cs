using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.SelectionDemo
{
    /// <summary>
    /// This delegate can be setup in the inspector and is invoked when a cell
    /// sends its selected event
    /// </summary>
    /// <param name="cellView">The selected cell view.</param>
    public delegate void SelectedDelegate(EnhancedScrollerCellView cellView);

    /// <summary>
    /// This delegate can be setup in the inspector and is invoked when the
    /// slection value changes.
    /// </summary>
    /// <param name="val">If set to <c>true</c> selected.</param>
    public delegate void SelectedChangedDelegate(bool val);
}
