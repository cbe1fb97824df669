using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// An operation on one order or booking (object ID) by the current user, with the user's comment.
    /// </summary>
    [DataContract]
    public class RequestOrderOperation
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public string Comments { get; set; }
    }
}
