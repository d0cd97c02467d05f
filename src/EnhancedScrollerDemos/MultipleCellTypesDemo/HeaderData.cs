using UnityEngine;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    /// <summary>
    /// This data class is used in the controller, and is passed into
    /// the CellView from the Scroller. 
    /// </summary>
    public class HeaderData : Data
    {
        // we add one more field: the category.
        public string category;
    }
}
