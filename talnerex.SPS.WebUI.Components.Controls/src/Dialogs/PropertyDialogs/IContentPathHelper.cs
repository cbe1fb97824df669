namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>Builds the url of a property dialog's content page.</summary>
    public interface IContentPathHelper
    {
        string ContentQuery { get; }
    }
}
