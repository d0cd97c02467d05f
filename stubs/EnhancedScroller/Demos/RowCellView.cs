// Stand-in for the EnhancedScroller asset's demo class GridSelection.RowCellView: one cell of a
// grid row, the type that the demo's SelectedDelegate reports.
using UnityEngine;

namespace EnhancedScrollerDemos.GridSelection
{
    public class RowCellView : MonoBehaviour
    {
    }
}
