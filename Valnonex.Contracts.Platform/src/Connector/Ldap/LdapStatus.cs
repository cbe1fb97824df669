/*
 * Data contract wrapping the statuses of all LDAP configurations in one array.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector.Ldap
{
    [DataContract]
    public class LdapStatus
    {
        [DataMember]
        public LdapConfigurationStatus[] Configurations { get; set; }
    }
}
