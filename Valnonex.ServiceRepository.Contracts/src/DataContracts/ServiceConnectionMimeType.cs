/*
 * Data contract enum of file formats for service connections. Each member's Description attribute
 * holds its MIME type string, so code reading the attribute through reflection gets, for example,
 * text/csv for csv.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public enum ServiceConnectionMimeType
    {
        /// <summary>
        /// The serialized name is the member name (openXml); the MIME type exists only in the
        /// Description attribute.
        /// </summary>
        [EnumMember]
        [Description("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")]
        openXml = 0,

        [EnumMember]
        [Description("application/vnd.ms-excel")]
        excel = 1,

        [EnumMember]
        [Description("application/xml")]
        appXml = 2,

        [EnumMember]
        [Description("text/xml")]
        xml = 3,

        [EnumMember]
        [Description("text/plain")]
        plain = 4,

        [EnumMember]
        [Description("text/csv")]
        csv = 5
    }
}
