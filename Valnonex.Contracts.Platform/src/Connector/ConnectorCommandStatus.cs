/*
 * Data contract snapshot of a connector command for one configuration: its name, state, result
 * comment, and creation and last-change times. State is a plain int.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Connector
{
    [DataContract]
    public class ConnectorCommandStatus
    {
        [DataMember]
        public Guid ConfigurationId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public string ResultComment { get; set; }

        [DataMember]
        public DateTime СreatedDate { get; set; }

        [DataMember]
        public DateTime LastChangedDate { get; set; }
    }
}
