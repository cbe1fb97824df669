/*
 * Carries a request to close one ticket: its Id, the closing reason and comments, availability
 * codes, notification switches, workflow, category and knowledge-article settings, and attachment
 * ids. Every member is a [DataMember], so this class is the wire shape, and the schema attributes
 * link members to schema class attributes by name. Defaults live in SetDefaults, which runs from
 * the constructor for instances built in code and from OnDeserializing for received ones, because
 * DataContractSerializer creates instances without calling a constructor.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Valnonex.Contracts.Common;
    using Valnonex.Services.Description.Contracts;

    [Serializable]
    [DataContract]
    public class CloseTicketInfo
    {
        public CloseTicketInfo() { SetDefaults(); }

        /// <summary>
        /// Runs before any member is read, so a value in the message overwrites the default and an
        /// absent one keeps it; a message without Reason leaves Reason at 408.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) { SetDefaults(); }

        private void SetDefaults()
        {
            // Only these three members get values here, and DefaultValueAttribute assigns nothing,
            // so ServicesAvailability and AssetsAvailability start at 0 although they declare 10.
            ErrorType = 1;
            Reason = 408;
            ActivityAction = 8;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SPSCommonPickupObjectStateReason", Type = SchemaRelationType.ObjectDefinition)]
        [AssociatedSchemaAttribute("SPSCommonClassBase", "Reason")]
        [Required]
        [System.ComponentModel.DefaultValueAttribute(408)]
        public int Reason { get; set; }

        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "SolutionHTML")]
        [Required]
        public string Comments { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.ObjectDefinition)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "ServiceAvailability")]
        [System.ComponentModel.DefaultValueAttribute(10)]
        [Required]
        public int ServicesAvailability { get; set; }

        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "AssetAvailability")]
        [SchemaRelation(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.ObjectDefinition)]
        [System.ComponentModel.DefaultValueAttribute(10)]
        [Required]
        public int AssetsAvailability { get; set; }

        /// <summary>
        /// Nullable, so an unset value (null) stays distinct from an explicit false.
        /// </summary>
        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyAttachedUsersOnClose")]
        public bool? SendMailToUsers { get; set; }

        [DataMember]
        public bool DisableProceedWorkflow { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SVMActivityPickupErrorType", Type = SchemaRelationType.ObjectDefinition)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "ErrorType")]
        [Required]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int ErrorType { get; set; }

        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyInitiatorOnClose")]
        public bool SendMailToInitiator { get; set; }

		/// <summary>
		/// Nullable like SendMailToUsers, which leaves null as a third state beside true and false.
		/// </summary>
		[DataMember]
		[AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyResponsible")]
		public bool? NotifyResponsible { get; set; }

		[DataMember]
		[SchemaRelation(Name = "SPSJournalEntryPickupType", Type = SchemaRelationType.ObjectDefinition)]
		[AssociatedSchemaAttribute("SPSActivityClassUnitOfWork", "ActivityAction")]
		public int ActivityAction { get; set; }

        /// <summary>
        /// Marked [Obsolete] but still a data member, so it remains part of the contract.
        /// </summary>
        [DataMember]
        [AssociatedSchemaAttribute("PLSLWorkflowProcessInstanceClassBase", "InstanceID")]
        [Obsolete]
        public Guid WorkflowInstanceId { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SPSScCategoryClassBase", Type = SchemaRelationType.Instance)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "Category")]
        public Guid CategoryId { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SVMKBArticleClassBase", Type = SchemaRelationType.Instance)]
        public Guid KBArticle { get; set; }

        /// <summary>
        /// Null and an empty array are separate states on the wire; nothing in this class turns one
        /// into the other.
        /// </summary>
        [DataMember]
        [SchemaRelation(Name = "SPSUserClassBase", Type = SchemaRelationType.Instance)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "AttachedUsers")]
        public Guid[] InformFurtherUsers { get; set; }

        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyUsersOfRelatedTicketsOnClose")]
        public bool SendMailToRelatedResponsibleUsers { get; set; }

        [DataMember]
        public bool SkipFailIfAlreadyClosed { get; set; }

        [DataMember]
        public Guid[] ClosureAttachmentFileIDs { get; set; }
    }
}
