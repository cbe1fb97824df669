namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Currency
{
    /// <summary>
    /// A page or container that holds the currency shared by the currency editors inside it.
    /// </summary>
    public interface ICurrencyManager
    {
        string CurrencyCode { get; set; }
    }
}
