/*
 * Request to convert tickets between types, extending TransmutationInfo with the category, SLA,
 * recipient role and OLA for the result. Each of these Guid fields is attributed with the schema
 * class it refers to and the activity attribute it fills.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class TicketTransmutationInfo : TransmutationInfo
    {
        [DataMember]
        [SchemaRelation(Name = "SPSScCategoryClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "Category")]
        public Guid Category { get; set; }

        /// <summary>
        /// Sla and Ola refer to the same agreement schema class but fill different activity
        /// attributes, SLA and OLA.
        /// </summary>
        [DataMember]
        [SchemaRelation(Name = "SVCServiceLevelAgreementClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "SLA")]
        public Guid Sla { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SPSScRoleClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "RecipientRole")]
        public Guid RecipientRole { get; set; }

        [DataMember]
        [SchemaRelation(Name = "SVCServiceLevelAgreementClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SPSActivityClassBase", "OLA")]
        public Guid Ola { get; set; }

        /// <summary>
        /// Category, role, SLA and OLA are worked out for the target type instead of taken from
        /// this info.
        /// </summary>
        [DataMember]
        public bool InitDefaultValues { get; set; }
    }
}
