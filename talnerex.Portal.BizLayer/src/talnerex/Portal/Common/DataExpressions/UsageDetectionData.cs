using System;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// What the service dialog knows about a service's usage (demand) detection when it saves: the detection
    /// mode, the software and target type, the service's type, and whether the service's own ASQL rule is used
    /// (true) or the rule its provisioning process predefines (null or false).
    /// </summary>
    public class UsageDetectionData
    {
        public DemandDetectionType UsageDetectionMode { get; set; }

        public Guid Software { get; set; }

        public ServiceTargetType TargetType { get; set; }

        public Guid ObjectTypeId { get; set; }

        public bool? UseCustomDetectionRule { get; set; }
    }
}
