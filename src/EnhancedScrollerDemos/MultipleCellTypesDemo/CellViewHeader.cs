using UnityEngine;
using UnityEngine.UI;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    /// <summary>
    /// This CellView displays a category for the items in each section.
    /// </summary>
    public class CellViewHeader : CellView
    {
        private HeaderData _headerData;
        
        public Text categoryText;

        /// <summary>
        /// Expects a HeaderData. Any other Data type makes the as-cast yield null, and the category
        /// text assignment then throws.
        /// </summary>
        public override void SetData(Data data)
        {
            // first call the base SetData method passing in the data
            base.SetData(data);
            
            // then cast the data to HeaderData so we can get to the fields that we need
            _headerData = (data as HeaderData);
            
            // finally, set the texts
            categoryText.text = _headerData.category;
        }
    }
}
