/*
 * Serializable request to close a problem. It extends CloseTicketInfo with announcement retirement
 * and settings for the incidents tied to the problem: category, closing reason, error type,
 * affected asset and service, their availability, causing tickets and notification. Attributes tie
 * each incident field to a schema class and activity attribute, and several fields are marked
 * required with declared default values. The constructor and the OnDeserializing hook both call
 * SetDefaults, so closing reason 408 and error type 1 apply whether the object is built in code or
 * read from a message.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class CloseProblemInfo : CloseTicketInfo
    {
        public CloseProblemInfo()
        {
            SetDefaults();
        }

        [DataMember]
        public bool RetireAnnouncement { set; get; }
        /// <summary>
        /// Marked obsolete but still a data member, so it remains part of the serialized contract.
        /// </summary>
        [DataMember]
        [Obsolete]
        public bool CreateKbArticle { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SPSScCategoryClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "Category")]
        public Guid IncidentsCategory { set; get; }

        /// <summary>
        /// The declared default of 408 here, like the 1 on IncidentsErrorType, matches what
        /// SetDefaults assigns, so the attribute and the runtime value agree.
        /// </summary>
        [DataMember]
        [SchemaRelation(Name = "SPSCommonPickupObjectStateReason",
            Type = SchemaRelationType.NavigationPropertyListChoice)]
        [AssociatedSchemaAttribute("SPSCommonClassBase", "Reason")]
        [System.ComponentModel.DefaultValue(408)]
        [Valnonex.Services.Description.Contracts.Required]
        public int IncidentsClosingReason { set; get; }

        [DataMember]
        [SchemaRelation(Name = "SVMActivityPickupErrorType", Type = SchemaRelationType.NavigationPropertyListChoice)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "ErrorType")]
        [System.ComponentModel.DefaultValue(1)]
        [Valnonex.Services.Description.Contracts.Required]
        public int IncidentsErrorType { set; get; }

        [DataMember]
        [SchemaRelation(Name = "SPSAssetClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassIncident", "AssetAffected")]
        public Guid IncidentsAffectedAsset { set; get; }

        [DataMember]
        [SchemaRelation(Name = "SPSArticleClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassIncident", "ServiceAffected")]
        public Guid IncidentsAffectedService { set; get; }

        /// <summary>
        /// Each availability field maps to its own availability column in the schema attribute.
        /// </summary>
        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "AssetAvailability")]
        [SchemaRelation(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.NavigationPropertyListChoice)]
        [System.ComponentModel.DefaultValue(0)]
        [Valnonex.Services.Description.Contracts.Required]
        public int IncidentsAssetsAvailability { set; get; }

        /// <summary>
        /// SetDefaults leaves both availability fields alone, so a new instance starts at 0 from
        /// the int default, matching the declared default.
        /// </summary>
        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "ServiceAvailability")]
        [SchemaRelation(Name = "SVCServicePickupAvailability", Type = SchemaRelationType.NavigationPropertyListChoice)]
        [System.ComponentModel.DefaultValue(0)]
        [Valnonex.Services.Description.Contracts.Required]
        public int IncidentsServicesAvailability { set; get; }

        [DataMember]
        [SchemaRelation(Name = "SPSActivityClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "CausedByTickets")]
        public Guid[] IncidentsCausedByTickets { set; get; }

        /// <summary>
        /// Nullable, and SetDefaults does not touch it, so it stays null unless the caller sets it.
        /// </summary>
        [DataMember]
        public bool? CloseRelatedIncidents { get; set; }

        [DataMember]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "NotifyAttachedUsersOnClose")]
        public bool SendMailToIncidentsUsers { set; get; }

        /// <summary>
        /// The data contract serializer builds the object without calling the constructor, so this
        /// hook applies the defaults before incoming values are read. Fields missing from the
        /// message keep 408 and 1.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        /// <summary>
        /// Example: a message that sends IncidentsClosingReason as 5 and omits IncidentsErrorType
        /// ends up with 5 and 1.
        /// </summary>
        private void SetDefaults()
        {
            IncidentsClosingReason = 408;
            IncidentsErrorType = 1;
        }
    }
}
