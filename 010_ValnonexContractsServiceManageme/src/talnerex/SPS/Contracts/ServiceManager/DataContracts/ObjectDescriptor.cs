using System;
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
    }
}
