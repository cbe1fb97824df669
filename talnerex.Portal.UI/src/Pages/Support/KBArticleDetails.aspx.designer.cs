namespace talnerex.Portal.UI.Pages.Support
{
    public partial class KBArticleDetails
    {
        protected global::talnerex.Portal.UI.Pages.Support.UserControls.KBArticle kbArticle;
    }
}
