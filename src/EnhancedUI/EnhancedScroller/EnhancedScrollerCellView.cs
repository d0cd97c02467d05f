using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    /// <summary>
    /// A cell view is the visual representation of data.
    /// The user created class can extend this class to
    /// keep track of references required.
    /// 
    /// It is up to the derived class to know how to handle this data.
    /// The data is passed to the SetData method. The reference
    /// for that data should be made within that method as it is possible
    /// for the cell view to get turned off after it has been disposed.
    /// </summary>
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        /// <summary>
        /// This cell identifier that was originated in the delegate is stored here
        /// so it can be referenced when the cell needs to be recycled
        /// </summary>
        public string cellIdentifier;

        /// <summary>
        /// A reference to the scroller index of the cell
        /// </summary>
        [System.NonSerialized]
        public int cellIndex;

        /// <summary>
        /// A reference to the index in the array or list of the cell's data type the cell is bound to
        /// </summary>
        [System.NonSerialized]
        public int dataIndex;

        /// <summary>
        /// Whether or not the cell is active
        /// </summary>
        [System.NonSerialized]
        public bool active;

        /// <summary>
        /// This method will be called after the RefreshActiveCellViews
        /// method is called in the scroller.
        /// 
        /// You can override this method to provide required refresh logic
        /// for instance because the cells were reloaded (through the delegate), it might be desirable
        /// to reload the cell views to make sure any changes to the cell data are put into
        /// the visible cells.
        /// </summary>
        public virtual void RefreshCellView()
        {
        }
    }

}
