/*
 * Signature for handlers of a bound container's DataObjectChanged event.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public delegate void DataObjectChangedEventHandler(object sender, DataObjectChangedEventArgs e);
}
