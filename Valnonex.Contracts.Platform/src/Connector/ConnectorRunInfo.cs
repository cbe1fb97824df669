/*
 * Data contract with the configuration, credentials and optional diagnostic command that a
 * connector run takes. It derives from MarshalByRefObject, so across application domains callers
 * reach it through a proxy rather than a copy; the password is typed SecureData.
 */
using Valnonex.Contracts.Platform.General;
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorRunInfo : MarshalByRefObject
    {
        [DataMember]
        public Guid ConfigurationId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public SecureData Password { get; set; }

        [DataMember]
        public string DiagnosticCommandType { get; set; }

        [DataMember]
        public string DiagnosticCommand { get; set; }

        [DataMember]
        public string DiagnosticData { get; set; }
    }
}
