namespace talnerex.Portal.UI.Pages.CustomForm
{
    public partial class ExternalContentContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlIframe Container;
    }
}
