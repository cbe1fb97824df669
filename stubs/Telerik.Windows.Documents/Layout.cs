// Stand-in for Telerik.Windows.Documents.Layout, which no registry serves.
namespace Telerik.Windows.Documents.Layout
{
    public enum RadTextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}
