/*
 * Groups the command, workflow and import status snapshots of one connector into a single data
 * contract; each starts null until set.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorStatus
    {
        [DataMember]
        public ConnectorCommandStatus CommandStatus { get; set; }

        [DataMember]
        public ConnectorWorkflowStatus WorkflowStatus { get; set; }

        [DataMember]
        public ConnectorGDIEImportStatus GDIEImportStatus { get; set; }
    }
}
