/*
 * Request that pairs a change object with a change template. The template id is marked required,
 * and attributes tie it to a schema association and to the change activity's ChangeTemplate
 * attribute.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class AgreeChangeInfo
    {
        [DataMember]
        public Guid ChangeObjectId { set; get; }

        [DataMember]        
        [SchemaRelation(Name = "SVMChangeTemplateClassBase", Type = SchemaRelationType.Association)]
        [AssociatedSchemaAttribute("SVMActivityClassChange", "ChangeTemplate")]
        [Required]
        public Guid ChangeTemplateId { set; get; }
    }
}
