/*
 * Serializable time-tracking settings: an enabled flag, an integer threshold, an interval for
 * checking item status and the supported type names.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class TrackTimeSettings
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public int Threshold { get; set; }
        [DataMember]
        public int CheckItemStatusInterval { get; set; }
        [DataMember]
        public string[] SupportTypes { get; set; }
    }
}
