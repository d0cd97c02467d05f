// Stand-in for the EnhancedScroller asset's demo base class MultipleCellTypesDemo.CellView: a cell
// view that keeps the data it shows.
using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    public class CellView : EnhancedScrollerCellView
    {
        protected Data data;

        public virtual void SetData(Data data)
        {
            this.data = data;
        }
    }
}
