using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.General
{
    /// <summary>
    /// A key/value pair as a data contract, for values sent in object-typed members.
    /// </summary>
    [DataContract]
    public class KeyValuePairWrapper
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public object Value { get; set; }
    }
}
