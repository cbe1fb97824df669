using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Handles tab changes; the details are passed in TabChangedEventArgs.
    /// </summary>
    public delegate void TabEventHandler(object sender, TabChangedEventArgs e);

    /// <summary>
    /// Raised once the tabs of a property dialog have loaded.
    /// </summary>
    public delegate void PropertyDialogTabsLoadedEventHandler(object sender,
                                                              PropertyDialogTabsLoadedEventArgs e);
}
