/*
 * Details of an article solution: its HTML, category tags, links to related articles and hashtags.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class KbArticleSolutionDetailsResult
    {
        public string HTML { get; set; }

        public CategoryTag[] Tags { get; set; }

        public RelatedObjectLink[] RelatedArticles { set; get; }

        public KbArticleSolutionHashtag[] Hashtags { set; get; }
    }
}
