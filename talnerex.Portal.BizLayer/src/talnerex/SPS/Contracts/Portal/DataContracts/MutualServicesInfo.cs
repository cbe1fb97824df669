using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A dependency between two services (one excluding or requiring the other), the bookings
    /// concerned and the display names of the targets it applies to by target ID.
    /// </summary>
    [DataContract]
    public class MutualServicesInfo
    {
        [DataMember]
        public Guid ExcludedServiceID { get; set; }

        [DataMember]
        public string ExcludedServiceName { get; set; }

        [DataMember]
        public Guid ExcludingServiceID { get; set; }

        [DataMember]
        public string ExcludingServiceName { get; set; }

        [DataMember]
        public Dictionary<Guid, string> TargetDisplayNameByID { get; set; }

        [DataMember]
        public Guid[] BookingIDs { get; set; }

        /// <summary>
        /// The (first) target the dependency applies to; Guid.Empty when no targets are known.
        /// </summary>
        public Guid TargetID
        {
            get { return TargetDisplayNameByID == null ? Guid.Empty : TargetDisplayNameByID.Keys.FirstOrDefault(); }
        }

        /// <summary>
        /// The target names joined by commas; empty when no targets are known.
        /// </summary>
        public string TargetDisplayName
        {
            get { return TargetDisplayNameByID == null ? string.Empty : string.Join(",", TargetDisplayNameByID.Values.ToArray()); }
        }

        /// <summary>
        /// Key of this dependency: which service needs (or excludes) which one, on which targets.
        /// </summary>
        public int GetHashKey()
        {
            unchecked
            {
                return (ExcludingServiceID.GetHashCode() * 397 ^ ExcludedServiceID.GetHashCode()) * 397 ^ TargetDisplayName.GetHashCode();
            }
        }
    }
}
