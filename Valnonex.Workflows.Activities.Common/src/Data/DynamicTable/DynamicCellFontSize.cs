/*
 * Pairs an integer Content with a double FontSize; both stay settable after either constructor.
 */
namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    public class DynamicCellFontSize
    {
        public DynamicCellFontSize()
        {
        }

        public DynamicCellFontSize(int content, double fontSize)
        {
            Content = content;
            FontSize = fontSize;
        }

        public int Content { get; set; }

        public double FontSize { get; set; }
    }
}
