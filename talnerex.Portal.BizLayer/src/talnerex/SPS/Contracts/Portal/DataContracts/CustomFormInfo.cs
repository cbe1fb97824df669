using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A form filled in an approval: its object, type, view and dialog, and the booking it belongs to.
    /// </summary>
    [DataContract]
    public class CustomFormInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public Guid ViewId { get; set; }

        [DataMember]
        public Guid DialogId { get; set; }

        [DataMember]
        public string Booking { get; set; }
    }
}
