using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// An asset handed out from stock for a booking: the booking, the asset (for a return) and the
    /// order recipient the asset is assigned to.
    /// </summary>
    [DataContract]
    public class AssetFromStockInfo
    {
        [DataMember]
        public Guid BookingID { get; set; }

        [DataMember]
        public Guid AssetID { get; set; }

        [DataMember]
        public Guid OrderRecipientID { get; set; }
    }
}
