/*
 * Serializable criteria and results of an advanced ticket search, as taken and returned by
 * ICommonActivityService.ExecuteSearch. TicketSearchAdvanced holds the filters and, through
 * IsValid, reports whether a ticket type is given. The search answers with a TicketSearchResultset
 * whose Rows hold one TicketSearchResultRow per ticket found, along with its Duration. Unlike
 * KBSearchAdvanced, IsValid ignores the text, state and other criteria, so a filter that has only
 * a FulltextTerm counts as invalid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Criteria of a ticket search. State and StateReason -1 mean "any"; TypesId and States are
    /// comma separated lists; Guid.Empty service or asset means "any".
    /// </summary>
    [DataContract]
    public class TicketSearchAdvanced
    {
        /// <summary>
        /// Operator is typed with this nested enum, while KBSearchAdvanced.Operator is a plain int;
        /// AND is 0, so a new filter defaults to AND.
        /// </summary>
        public enum LogicalOperator
        {
            AND = 0,
            OR = 1
        }

        [DataMember]
        public string FulltextTerm { get; set; }

        [DataMember]
        public string TicketID { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// The type can be given as one Guid here or as the comma separated TypesId string, and
        /// IsValid accepts either; for example TypeId Guid.Empty with TypesId " " gives false,
        /// because whitespace counts as empty.
        /// </summary>
        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public string TypesId { get; set; }

        /// <summary>
        /// The -1 comes from the property initializer; a serializer that skips constructors, such
        /// as DataContractSerializer, can leave a missing value at 0 instead.
        /// </summary>
        [DataMember]
        public int State { get; set; } = -1;

        /// <summary>
        /// Like TypesId, this is a comma separated list string, kept beside the single int State.
        /// </summary>
        [DataMember]
        public string States { get; set; }

        [DataMember]
        public int StateReason { get; set; } = -1;

        [DataMember]
        public LogicalOperator Operator { get; set; }

        [DataMember]
        public Guid Service { get; set; }

        [DataMember]
        public Guid Asset { get; set; }

        [DataMember]
        public bool ConsiderArchivedData { get; set; }

        [DataMember]
        public string Initiator { get; set; }

        [DataMember]
        public string Recipient { get; set; }

        [DataMember]
        public string RecipientRole { get; set; }

        [DataMember]
        public string Attachment { get; set; }

        [DataMember]
        public bool OnlyRelatedToCurrentUser { get; set; }

        [DataMember]
        public bool SkipWithProfile { get; set; }

        [DataMember]
        public int MaxItemsCount { get; set; }

        /// <summary>
        /// Nullable, so an unset workspace stays null rather than Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid? Workspace { get; set; }

        /// <summary>
        /// A search needs a ticket type (or list of types).
        /// </summary>
        public bool IsValid => TypeId != Guid.Empty || !string.IsNullOrWhiteSpace(TypesId);
    }

    /// <summary>
    /// Rows found by a ticket search and the time it took in milliseconds.
    /// </summary>
    [DataContract]
    public class TicketSearchResultset
    {
        /// <summary>
        /// Starts as an empty list, so a result built in code with no matches has an empty Rows
        /// rather than null.
        /// </summary>
        [DataMember]
        public List<TicketSearchResultRow> Rows { get; set; } = new List<TicketSearchResultRow>();

        [DataMember]
        public int Duration { get; set; }
    }

    /// <summary>
    /// One ticket found by a ticket search.
    /// </summary>
    [DataContract]
    public class TicketSearchResultRow
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid TypeID { get; set; }

        [DataMember]
        public string TicketId { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Solution { get; set; }

        [DataMember]
        public DateTime OpenedOn { get; set; }

        [DataMember]
        public string OpenedBy { get; set; }

        /// <summary>
        /// State and Reason are raw ints; StateColor and the DisplayString fields carry their ready
        /// text and colour beside them.
        /// </summary>
        [DataMember]
        public int State { get; set; }

        [DataMember]
        public string StateColor { get; set; }

        [DataMember]
        public string StateDisplayString { get; set; }

        [DataMember]
        public int Reason { get; set; }

        [DataMember]
        public string ReasonDisplayString { get; set; }

        [DataMember]
        public bool Archived { get; set; }

        /// <summary>
        /// Category and the responsible names are strings in a result row, while TaskInfo holds
        /// such values as Guids.
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string Responsible { get; set; }

        [DataMember]
        public string ResponsibleRole { get; set; }
    }
}
