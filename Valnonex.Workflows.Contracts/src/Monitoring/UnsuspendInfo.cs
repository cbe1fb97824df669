/*
 * Data for unsuspending an instance, from GetTasksForUnsuspend: binaries hash, monitoring level
 * number and culture.
 */
using System;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public class UnsuspendInfo
    {
        public Guid InstanceId { get; set; }

        public string BinariesHash { get; set; }

        public int MonitoringLevel { get; set; }

        public string Culture { get; set; }
    }
}
