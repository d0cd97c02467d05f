using UnityEngine;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    /// <summary>
    /// This data class is used in the controller, and is passed into
    /// the CellView from the Scroller. 
    /// </summary>
    public class FooterData : Data
    {
        // we don't need any additional information in this class
    }
}
