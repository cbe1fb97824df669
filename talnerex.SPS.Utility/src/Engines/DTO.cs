using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Engines
{
    /// <summary>
    /// Activation parameters the engine host hands to a worker (name/value pairs).
    /// </summary>
    [DataContract]
    [Serializable]
    public class DTO
    {
        [DataMember]
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }
}
