/*
 * Data contract for a dashboard category, serialized as name, id, colorSchemaId and fragmentId;
 * ColorSchemaId holds a string rather than a Guid.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class DashboardCategory
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        [DataMember(Name = "colorSchemaId")]
        public string ColorSchemaId { get; set; }

        [DataMember(Name = "fragmentId")]
        public Guid FragmentId { get; set; }
    }
}
