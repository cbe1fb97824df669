using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valnonex.Engines.Contracts.DataContracts
{
    /// <summary>
    /// Activation parameters that the engine host hands to a worker on each scheduled run
    /// (name/value pairs).
    /// </summary>
    [DataContract]
    [Serializable]
    public class DTO
    {
        [DataMember]
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    }
}
