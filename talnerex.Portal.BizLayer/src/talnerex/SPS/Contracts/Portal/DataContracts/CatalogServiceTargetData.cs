using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The technical target (computer, account, device) a service is ordered for, per recipient.
    /// </summary>
    [DataContract]
    public class CatalogServiceTargetData
    {
        [DataMember]
        public Guid TechnicalTargetID { get; set; }

        [DataMember]
        public Guid RecipientID { get; set; }
    }
}
