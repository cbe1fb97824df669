/*
 * Grid placement of a dashboard item, serialized as ID, sizeX, sizeY, row and col; every value,
 * including sizes and positions, is held as a string.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class DashboardLayoutDefinitionInfo
    {
        [DataMember(Name = "ID")]
        public string ID { get; set; }
        [DataMember(Name = "sizeX")]
        public string SizeX { get; set; }
        [DataMember(Name = "sizeY")]
        public string SizeY { get; set; }
        [DataMember(Name = "row")]
        public string Row { get; set; }
        [DataMember(Name = "col")]
        public string Column { get; set; }
    }
}
