using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Criteria of a knowledge base search. State and Type -1 mean "any"; Operator joins the
    /// keyword terms (a LogicalOperator value).
    /// </summary>
    [DataContract]
    public class KBSearchAdvanced
    {
        public enum LogicalOperator
        {
            And = 0,
            Or = 1
        }

        [DataMember]
        public string FulltextTerm { get; set; }

        [DataMember]
        public string Keywords { get; set; }

        [DataMember]
        public string ArticleID { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public int State { get; set; } = -1;

        [DataMember]
        public int Type { get; set; } = -1;

        [DataMember]
        public int Operator { get; set; }

        [DataMember]
        public bool OnlyPublishedToSSP { get; set; }

        [DataMember]
        public bool ExcludeOldVersions { get; set; }

        [DataMember]
        public int MaxItemsCount { get; set; }

        [DataMember]
        public Guid? Workspace { get; set; }

        /// <summary>
        /// A search needs at least one text criterion, a state or a type.
        /// </summary>
        public bool IsValid =>
            !string.IsNullOrWhiteSpace(FulltextTerm) || !string.IsNullOrWhiteSpace(Keywords) ||
            !string.IsNullOrWhiteSpace(ArticleID) || !string.IsNullOrWhiteSpace(Subject) ||
            !string.IsNullOrWhiteSpace(Category) || State != -1 || Type != -1;
    }

    /// <summary>
    /// Rows found by a knowledge base search and the time it took in milliseconds.
    /// </summary>
    [DataContract]
    public class KBSearchResultset
    {
        [DataMember]
        public List<KBSearchResultRow> Rows { get; set; } = new List<KBSearchResultRow>();

        [DataMember]
        public int Duration { get; set; }
    }

    /// <summary>
    /// One article found by a knowledge base search.
    /// </summary>
    [DataContract]
    public class KBSearchResultRow
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string ArticleID { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string SolutionExcerpt { get; set; }

        [DataMember]
        public DateTime LastRevisedOn { get; set; }

        [DataMember]
        public string LastRevisedBy { get; set; }

        [DataMember]
        public float RatingAverage { get; set; }

        [DataMember]
        public int RatingCount { get; set; }

        [DataMember]
        public int ArticleState { get; set; }

        [DataMember]
        public int ArticleType { get; set; }

        [DataMember]
        public string ArticleStateDisplayString { get; set; }

        [DataMember]
        public string ArticleTypeDisplayString { get; set; }
    }
}
