namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
    public partial class Dependencies
    {
        protected global::talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsTextBox SPSArticleClassBaseAgreedAvailability;
    }
}
