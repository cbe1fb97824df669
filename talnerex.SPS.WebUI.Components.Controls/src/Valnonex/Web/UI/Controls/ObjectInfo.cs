using System;
using System.Runtime.Serialization;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// Identifies one object by its object id and type id (as bound controls and reference items
    /// hand it to the client).
    /// </summary>
    [DataContract]
    public class ObjectInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public Guid TypeId { get; set; }
    }
}
