namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Priorities of the action buttons of a page for ButtonsHelper.ColorButtonWithHighestPriority:
    /// of the visible buttons the one with the lowest value is colored as the major one.
    /// </summary>
    public enum BackgroundColorType
    {
        AddToCart = 10,
        UpdateService = 20,
        Remove = 30,
        Back = 40
    }
}
