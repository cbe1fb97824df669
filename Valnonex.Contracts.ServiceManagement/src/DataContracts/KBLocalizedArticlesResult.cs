/*
 * Returns an article's base version together with its localized versions.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class KBLocalizedArticlesResult
    {
        public KBLocalizedArticle BaseArticle { get; set; }

        public KBLocalizedArticle[] LocalizedArticles { get; set; }
    }
}
