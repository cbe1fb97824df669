namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Progress popup of a page, shown while a long request runs.
    /// </summary>
    public interface IProgressAnimation
    {
        string PopupID { get; }

        string HeaderText { get; set; }

        string Description { get; set; }
    }
}
