/*
 * Signature of handlers for events raised on structure tree nodes.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    public delegate void StructureTreeNodeEventHandler(object sender, StructureTreeNodeEventArgs e);
}
