/*
 * Time-tracking status of one ticket item, where Duration is computed on each read as the seconds
 * elapsed since StartDate.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class TrackTimeItemStatus
    {
        [DataMember]
        public Guid ObjectId { get; set; }
        [DataMember]
        public string TicketId { get; set; }
        public DateTime StartDate { get; set; }
        [DataMember]
        [DefaultValue(-1)]
        public double Duration
        {
            // Uses UtcNow, so StartDate should be in UTC. For example, a StartDate of 10:00:00
            // read at 10:01:30 gives 90.
            get => (DateTime.UtcNow - StartDate).TotalSeconds;
            // The empty private setter lets deserialization write the member, but the value is
            // discarded.
            private set { }
        }
        [DataMember]
        public string TypeName { get; set; }
        [DataMember]
        public ActivityTypeList? ActivityType { get; set; }
    }
}
