using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// This is a delegate used to feed data to the EnhancedScroller.
    /// </summary>
    public interface IEnhancedScrollerDelegate
    {
        /// <summary>
        /// Gets the number of cells that the EnhancedScroller will display.  
        /// Note this is the number of data cell indices being used, not the number of individual cell view gameObjects.
        /// </summary>
        /// <param name="scroller">The scroller for which the number of cell will be applied</param>
        /// <returns>(int) The number of cells the scroller will use.</returns>
        int GetNumberOfCells(EnhancedScroller scroller);

        /// <summary>
        /// Gets the size of a cell given the data index.  The EnhancedScroller calls this method when positioning and sizing the cells.
        /// </summary>
        /// <param name="scroller">The scroller for which the cell size will be applied.</param>
        /// <param name="dataIndex">The index of the data cell.</param>
        /// <returns>(float) The size of the cell.</returns>
        float GetCellViewSize (EnhancedScroller scroller, int dataIndex);

        /// <summary>
        /// Gets the EnhancedScrollerCellView.  This method will be called for each visible cell.
        /// Be sure to get all the data needed for each cell inside this method.
        /// Ask the scroller for a new cell view (GetCellView).
        /// Set all the data needed for the cell.
        /// </summary>
        /// <param name="scroller">The scroller for which the cell view will be provided.</param>
        /// <param name="dataIndex">The index of the data cell.</param>
        /// <param name="cellIndex">The index of the cell.</param>
        /// <returns>(EnhancedScrollerCellView) The cell view being used for this particular position.</returns>
        EnhancedScrollerCellView GetCellView (EnhancedScroller scroller, int dataIndex, int cellIndex);
    }
}
