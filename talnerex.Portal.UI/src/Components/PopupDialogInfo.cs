namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// What the page script needs to open an object's property dialog as a popup (AjaxPropertyDialog):
    /// its title ("type: object name") and the size the type's meta info gives (Width, Height; may be
    /// null when the type sets none).
    /// </summary>
    public class PopupDialogInfo
    {
        public string Title { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }
    }
}
