using UnityEngine;

namespace EnhancedScrollerDemos.SuperSimpleDemo
{
    /// <summary>
    /// This data class is used in the controller, and is passed into
    /// the CellView from the Scroller. 
    /// </summary>
    public class Data
    {
        /// <summary>
        /// The only field CellView.SetData reads; it is shown as-is.
        /// </summary>
        public string someText;
    }
}
