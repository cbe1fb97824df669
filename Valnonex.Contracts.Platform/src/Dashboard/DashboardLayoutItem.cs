/*
 * Base data contract for a dashboard item: its Guid, its grid layout and whether it is selected.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class DashboardLayoutItem
    {
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public DashboardLayoutDefinitionInfo Layout { get; set; }
        [DataMember]
        public bool Selected { get; set; }
    }
}
