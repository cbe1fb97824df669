using Infragistics.WebUI.UltraWebNavigator;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Fills the root node of a DynamicStructureTree (named by its TreeBuilderFullTypeName);
    /// returns the number of nodes added under the root.
    /// </summary>
    public interface IDynamicStructureTreeBuilder
    {
        int BuildTree(Node rootNode);
    }
}
