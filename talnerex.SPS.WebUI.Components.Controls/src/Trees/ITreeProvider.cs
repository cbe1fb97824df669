using Infragistics.WebUI.UltraWebNavigator;

namespace talnerex.SPS.WebUI.Components.Controls.Trees
{
    /// <summary>Fills a folder tree: the root node with its children, and whether the root itself is shown.</summary>
    public interface ITreeProvider
    {
        Node GetRootNode();

        bool ShowRoot { get; }
    }
}
