/*
 * Serializable record of one knowledge base article found by a portal search: its Guid and article
 * number, subject, solution in two forms, type id and name, creation date and creator's name, and
 * its rating.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle
{
    /// <summary>
    /// One article found by a portal search. AllowRating is 1 when the user may still rate it.
    /// </summary>
    [DataContract]
    public class KBArticleData
    {
        /// <summary>
        /// ObjectId is a Guid and ArticleId a separate string; neither is derived from the other
        /// here.
        /// </summary>
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public string ArticleId { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Solution { get; set; }

        [DataMember]
        public string SolutionText { get; set; }

        [DataMember]
        public string TypeId { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public string CreatorFirstName { get; set; }

        [DataMember]
        public string CreatorLastName { get; set; }

        [DataMember]
        public float RatingAverage { get; set; }

        /// <summary>
        /// An int flag rather than a bool, so a caller must compare against 1 and not test for
        /// true.
        /// </summary>
        [DataMember]
        public int AllowRating { get; set; }
    }
}
