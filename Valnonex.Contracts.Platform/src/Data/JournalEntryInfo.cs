using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Journal entry of an object as listed by the services.
    /// </summary>
    [DataContract]
    public class JournalEntryInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public DateTime? CreatedDate { get; set; }

        [DataMember]
        public string Creator { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public bool VisibleInPortal { get; set; }
    }
}
