/*
 * Handler signature for the event raised after property-dialog tabs load.
 */
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Controls
{
    public delegate void PropertyDialogTabsLoadedEventHandler(object sender,
                                                              PropertyDialogTabsLoadedEventArgs e);
}
