namespace talnerex.Portal.UI.Pages.Support
{
    public partial class KnowledgeBase
    {
        protected global::talnerex.Portal.UI.Pages.Support.UserControls.KBArticlesList kbArticlesList;

        protected global::talnerex.Portal.UI.Pages.Support.UserControls.KBArticlesAdvancedSearchPanel kbArticlesAdvancedSearchPanel;
    }
}
