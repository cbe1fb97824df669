/*
 * Gathers the articles of a portal search into one serializable list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle
{
    /// <summary>
    /// The articles found, in the order they were added.
    /// </summary>
    [DataContract]
    public class KBArticlesSerachResponse
    {
        public KBArticlesSerachResponse()
        {
            // The constructor creates the list so AddArticles can append without a null check.
            Articles = new List<KBArticleData>();
        }

        [DataMember]
        public List<KBArticleData> Articles { get; set; }

        public void AddArticles(IEnumerable<KBArticleData> articles)
        {
            // AddRange throws on a null sequence; an empty one leaves the list unchanged.
            Articles.AddRange(articles);
        }
    }
}
