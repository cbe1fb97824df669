/*
 * Extends the ticket-closing request with incident-only options: switches for closing related
 * incidents and retiring an announcement, the affected asset and service, and the tickets that
 * caused the incident. Construction and deserialization both reach the base defaults, because each
 * class in the hierarchy runs its own constructor and its own OnDeserializing callback, base class
 * first.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Valnonex.Contracts.Common;
    using Valnonex.Services.Description.Contracts;

    [Serializable]
    [DataContract]
    public class CloseIncidentInfo : CloseTicketInfo
    {
        [DataMember]
        public bool CloseRelatedIncidents { get; set; }
        [DataMember]
        public bool RetireAnnouncement { get; set; }
        [DataMember]
        [SchemaRelation(Name = "SPSAssetClassBase", Type = SchemaRelationType.Instance)]
        [AssociatedSchemaAttribute("SPSActivityClassIncident", "AssetAffected")]
        public Guid AffectedAsset { get; set; }
        [DataMember]
        [SchemaRelation(Name = "SPSArticleClassBase", Type = SchemaRelationType.Instance)]
        [AssociatedSchemaAttribute("SPSActivityClassIncident", "ServiceAffected")]
        public Guid AffectedService { get; set; }
        [DataMember]
        [SchemaRelation(Name = "SPSActivityClassBase", Type = SchemaRelationType.Instance)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "CausedByTickets")]
        public Guid[] CausedByTickets { get; set; }


        /// <summary>
        /// Still a serialized data member despite [Obsolete], so payloads that carry it keep
        /// deserializing.
        /// </summary>
        [DataMember]
        [Obsolete]
        public bool CreateKbArticle { get; set; }

        public CloseIncidentInfo() { SetDefaults(); }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) { SetDefaults(); }

        private void SetDefaults()
		{
		}
	}
}
