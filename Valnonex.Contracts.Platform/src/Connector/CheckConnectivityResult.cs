/*
 * Data contract reporting whether a connectivity check completed and the diagnosis issues it
 * collected.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class CheckConnectivityResult
    {
        [DataMember]
        public bool OperationCompleted { get; set; }

        [DataMember]
        public ConnectorDiagnosisIssue[] Issues { get; set; }
    }
}
