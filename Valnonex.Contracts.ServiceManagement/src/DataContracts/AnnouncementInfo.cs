/*
 * Adds the object id, creation date and active flag to the announcement fields, all of them data
 * members.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class AnnouncementInfo : AnnouncementBaseInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public bool Active { get; set; }
    }
}
