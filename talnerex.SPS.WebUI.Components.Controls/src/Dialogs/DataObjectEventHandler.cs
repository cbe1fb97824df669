/*
 * Declares the handler signature for events that carry a DataObjectEventArgs.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public delegate void DataObjectEventHandler(object sender, DataObjectEventArgs e);
}
