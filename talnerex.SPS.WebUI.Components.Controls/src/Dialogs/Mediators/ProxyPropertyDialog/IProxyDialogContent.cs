namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Mediators.ProxyPropertyDialog
{
    /// <summary>
    /// Marks a mediator that connects a dialog's contents with another part of the dialog
    /// (toolbar, navigator).
    /// </summary>
    public interface IProxyDialogContent
    {
    }
}
