/*
 * Records who made a change, by user id and display name, and when it was made.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ChangeInfo
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string User { get; set; }

        /// <summary>
        /// Because EmitDefaultValue is false, a date left at DateTime.MinValue is not written when
        /// the object is serialized.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime Date { get; set; }
    }
}
