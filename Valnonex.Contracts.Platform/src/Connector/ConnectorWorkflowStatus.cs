/*
 * Data contract snapshot of a workflow: its Guid, integer type and state, title, and start, end
 * and last-update times. EndDate is not nullable, so an unset value reads as default(DateTime).
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorWorkflowStatus
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public DateTime LastUpdate { get; set; }
    }
}
