using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Reopens a ticket with the reason as plain text and as HTML.
    /// </summary>
    [DataContract]
    public class ReopenTicketInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string ReasonText { get; set; }

        [DataMember]
        public string ReasonHtml { get; set; }
    }
}
