/*
 * Data contract for one import run: its sequence Guid, who started it, its start and end times and
 * an integer result code.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorGDIEImportStatus
    {
        [DataMember]
        public Guid ImportSequenceId { get; set; }

        [DataMember]
        public string Initiator { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public int Result { get; set; }
    }
}
