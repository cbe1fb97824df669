using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A service form filled for one recipient of a cart item or booking.
    /// </summary>
    [DataContract]
    public class CatalogServiceFormData
    {
        [DataMember]
        public Guid FormID { get; set; }

        [DataMember]
        public Guid FormObjectID { get; set; }

        [DataMember]
        public Guid RecipientID { get; set; }
    }
}
