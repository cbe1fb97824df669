using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle
{
    /// <summary>
    /// Portal search for KB articles, by article id or search term, one page at a time. An empty
    /// UserId searches for the current user; OrderBy is "Column, ASC|DESC".
    /// </summary>
    [DataContract]
    public class KBArticlesSerachRequest
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public bool SkipAudienceCheck { get; set; }

        [DataMember]
        public string ArticleId { get; set; }

        [DataMember]
        public string SearchTerm { get; set; }

        [DataMember]
        public SearchCriteriaCondition SearchType { get; set; }

        [DataMember]
        public int ArticleType { get; set; }

        [DataMember]
        public bool ExcludeOldVersions { get; set; }

        [DataMember]
        public string OrderBy { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }
    }
}
