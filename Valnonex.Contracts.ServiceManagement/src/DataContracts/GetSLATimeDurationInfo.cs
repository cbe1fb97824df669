/*
 * Serializable begin and end timestamps that bound the span for an SLA time duration.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class GetSLATimeDurationInfo
    {
        [DataMember]
        public DateTime Begin { get; set; }

        [DataMember]
        public DateTime End { get; set; }
    }
}
