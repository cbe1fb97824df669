namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    /// <summary>
    /// An item of the breadcrumb: its title, the url it leads to and its parent (null at the root).
    /// </summary>
    public interface IBreadcrumpsTreeItem
    {
        IBreadcrumpsTreeItem Parent { get; }

        string Title { get; }

        string Url { get; }
    }
}
