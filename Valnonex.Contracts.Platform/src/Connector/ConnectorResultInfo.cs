/*
 * Data contract recording when a connector operation finished, its OperationResult and a free-text
 * details string.
 */
using Valnonex.Contracts.Platform.General;
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorResultInfo
    {
        [DataMember]
        public DateTime FinishedAt { get; set; }

        [DataMember]
        public OperationResult Result { get; set; }

        [DataMember]
        public string Details { get; set; }
    }
}
