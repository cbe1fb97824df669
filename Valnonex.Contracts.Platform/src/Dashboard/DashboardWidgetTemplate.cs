/*
 * Data contract describing an available widget template: its Guid, display and internal names,
 * icon and description, under default member names.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class DashboardWidgetTemplate
    {
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string InternalName { get; set; }
        [DataMember]
        public string Icon { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
