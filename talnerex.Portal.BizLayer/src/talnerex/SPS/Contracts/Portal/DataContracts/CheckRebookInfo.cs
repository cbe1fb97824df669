using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Result of a rebook check: the outcome, the bookings (object IDs) in conflict with the
    /// bookings they relate to, and the service names of the bookings checked.
    /// </summary>
    [DataContract]
    public class CheckRebookInfo
    {
        [DataMember]
        public CheckRebookResult Result { get; set; }

        [DataMember]
        public Dictionary<Guid, List<Guid>> BookingsRelations { get; set; }

        [DataMember]
        public Dictionary<Guid, string> BookingsServiceName { get; set; }
    }
}
