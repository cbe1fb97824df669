using Infragistics.WebUI.UltraWebNavigator;

namespace talnerex.SPS.WebUI.Components.Controls.Trees
{
    /// <summary>Adds the nodes of a source (e.g. the reports of the report server) below a tree node, limited by the filter.</summary>
    public interface INodesBuilder
    {
        void AddNodes(Node parentNode, string nodesFilter);
    }
}
