namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>
    /// Handles a click on a toolbar button of a TemplateTextBox; key is the button's key.
    /// </summary>
    public delegate void ToolBarButtonClickedHandler(object sender, string key);
}
