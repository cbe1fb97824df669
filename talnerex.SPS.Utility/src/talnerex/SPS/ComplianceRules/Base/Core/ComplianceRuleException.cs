using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.ComplianceRules.Base.Core
{
    /// <summary>
    /// Thrown by the compliance rule event service when a rule cannot run (e.g. it is disabled);
    /// callers that raise optional rule events catch it and log.
    /// </summary>
    [Serializable]
    public class ComplianceRuleException : Exception
    {
        public ComplianceRuleException()
        {
        }

        public ComplianceRuleException(string message) : base(message)
        {
        }

        public ComplianceRuleException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ComplianceRuleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
