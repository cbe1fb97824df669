namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Holder of a dialog's content containers; CurrentContent names the content (tab) shown.
    /// </summary>
    public interface IDialogContentContainerHolder
    {
        string CurrentContent { get; set; }
    }
}
