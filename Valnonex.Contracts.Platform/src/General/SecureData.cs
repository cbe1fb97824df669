using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.General
{
    /// <summary>
    /// Wraps a secret (a password) handed to a connector, so it travels as its own member of a
    /// data contract rather than as a plain string argument.
    /// </summary>
    [DataContract]
    public class SecureData
    {
        public SecureData(string value)
        {
            Value = value;
        }

        [DataMember]
        public string Value { get; private set; }
    }
}
