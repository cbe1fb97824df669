using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// A rating of an incident, KB article, order or booking by the current user. Rate is read as
    /// an int from 0 to 5; EntityType names the rated object's type.
    /// </summary>
    [DataContract]
    public class RatingInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string EntityType { get; set; }

        [DataMember]
        public RatingItem Rate { get; set; }

        [DataMember]
        public string Comments { get; set; }

        /// <summary>
        /// Whether accepting a booking accepts its child bookings too.
        /// </summary>
        [DataMember]
        public bool AcceptChild { get; set; }
    }
}
