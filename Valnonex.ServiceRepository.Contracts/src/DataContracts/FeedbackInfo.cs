/*
 * Carries user feedback as a sealed data contract. It holds a context, an integer rating and a
 * description, plus a screenshot, a log file and system environment details, each sent as a
 * string.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public sealed class FeedbackInfo
    {
        [DataMember]
        public string Context { get; set; }

        [DataMember]
        public int Rating { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Screenshot { get; set; }

        [DataMember]
        public string LogFile { get; set; }

        [DataMember]
        public string SystemEnvironmentInfo { get; set; }

    }
}
