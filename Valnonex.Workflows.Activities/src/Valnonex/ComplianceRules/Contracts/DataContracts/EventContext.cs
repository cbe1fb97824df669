using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valnonex.ComplianceRules.Contracts.DataContracts
{
    /// <summary>
    /// An event for a compliance rule: the objects (with their type) it happened to, and when.
    /// </summary>
    [DataContract]
    public class EventContext
    {
        [DataMember]
        public Guid ComplianceRuleId { get; set; }

        [DataMember]
        public List<EventItem> Items { get; set; }
    }

    [DataContract]
    public class EventItem
    {
        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
