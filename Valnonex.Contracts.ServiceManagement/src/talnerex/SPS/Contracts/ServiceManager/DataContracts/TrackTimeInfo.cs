/*
 * Serializable record of working time booked on one ticket, named by TypeId and ObjectId, with an
 * activity type, begin and end, a description and a minute count.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Working time booked on one ticket.
    /// </summary>
    [DataContract]
    public class TrackTimeInfo
    {
        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public int ActivityType { get; set; }

        [DataMember]
        public DateTime Begin { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A float, so fractions of a minute can be given; it is a separate field and is not
        /// computed from Begin and End here.
        /// </summary>
        [DataMember]
        public float Minutes { get; set; }
    }
}
