namespace talnerex.SPS.WebUI.Components.Controls.Error
{
    /// <summary>The icon an alert popup shows (Custom: the page sets the image itself).</summary>
    public enum AlertPopupIcon
    {
        Alert,
        Error,
        Information,
        Question,
        Stop,
        Custom
    }
}
