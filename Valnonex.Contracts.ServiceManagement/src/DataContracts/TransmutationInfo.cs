/*
 * Base conversion request carrying source and target type names and the object ids to convert,
 * marked for both data contract and binary serialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    [Serializable]
    public class TransmutationInfo
    {
        [DataMember]
        public string SourceTypeName { set; get; }

        [DataMember]
        public string TargetTypeName { set; get; }

        [DataMember]
        public Guid[] ObjectIds { get; set; }

        [DataMember]
        [DefaultValue(false)]
        public bool RaiseCoRuTypeInsertEvent { get; set; } = false;

        /// <summary>
        /// Defaults to true when constructed in code; it is not a data member, so the data contract
        /// serializer never sets it.
        /// </summary>
        public bool UpdateFavoriteView { get; set; } = true;
    }
}
