/*
 * Data contract naming an object linked to an LDAP step: its title, Guid and type Guid, and its
 * data definition's name and Guid.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector.Ldap
{
    [DataContract]
    public class RelatedObject
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public string DataDefinitionName { get; set; }

        [DataMember]
        public Guid DataDefinitionId { get; set; }
    }
}
