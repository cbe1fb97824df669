namespace talnerex.Portal.UI.Pages.CustomForm
{
    public partial class ExternalContentContainer
    {
        protected global::System.Web.UI.HtmlControls.HtmlContainerControl Container; // the iframe: Mono's System.Web has no HtmlIframe
    }
}
