/*
 * Request to close a task that adds only an obsolete CreateKbArticle flag to CloseTicketInfo. The
 * constructor and the deserializing hook both call SetDefaults, which assigns nothing.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class CloseTaskInfo : CloseTicketInfo
    {
      public CloseTaskInfo()
        {
            SetDefaults();
        }

        [DataMember]
        [Obsolete]
        public bool CreateKbArticle { get; set; }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }
        
        private void SetDefaults()
        {                      
        }
    }
}
