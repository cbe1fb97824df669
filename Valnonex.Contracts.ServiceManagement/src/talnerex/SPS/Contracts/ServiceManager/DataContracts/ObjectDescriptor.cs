using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Identifies an object by its object id and type id.
    /// </summary>
    [DataContract]
    public class ObjectDescriptor
    {
        public ObjectDescriptor()
        {
        }

        public ObjectDescriptor(Guid objectId, Guid typeId)
        {
            ObjectID = objectId;
            TypeID = typeId;
        }

        [DataMember]
        public Guid ObjectID { get; set; }

        [DataMember]
        public Guid TypeID { get; set; }

        /// <summary>
        /// Extra name/value pairs handed on with the object, e.g. to a compliance rule event.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }
}
