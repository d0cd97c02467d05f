using UnityEngine;
using UnityEngine.UI;

namespace EnhancedScrollerDemos.SuperSimpleDemo
{
    /// <summary>
    /// This CellView displays the basic text elements that
    /// we want to show in our data.
    /// </summary>
    public class CellView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
    {
        public Text someTextText;

        /// <summary>
        /// Call this function to set the data on the UI elements.
        /// </summary>
        /// <param name="data"></param>
        public void SetData(Data data)
        {
            // data must not be null, or this line throws.
            someTextText.text = data.someText;
        }
    }
}
