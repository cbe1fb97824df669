/*
 * Request to accept incident tickets. The constructor and the deserializing hook both call
 * SetDefaults, which fixes TypeId to a constant GUID, the same one IncidentSearchRequest uses.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class AcceptIncidentsInfo : AcceptTicketsInfo
    {
        /// <summary>
        /// Hides the inherited virtual TypeId instead of overriding it, and has a private setter
        /// and no DataMember of its own.
        /// </summary>
        public Guid TypeId { get; private set; }

        public AcceptIncidentsInfo()
        {
            SetDefaults();
        }

        /// <summary>
        /// The data contract serializer does not run constructors, so this hook applies the default
        /// again.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
        }
    }
}
