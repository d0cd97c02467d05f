// Stand-in for the EnhancedScroller asset's demo base class MultipleCellTypesDemo.Data: the data of
// one row, which HeaderData, RowData and FooterData extend.
namespace EnhancedScrollerDemos.MultipleCellTypesDemo
{
    public class Data
    {
    }
}
