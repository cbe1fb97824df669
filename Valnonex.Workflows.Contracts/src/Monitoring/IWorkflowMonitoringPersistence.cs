/*
 * Provider that reads one instance's tracking records and removes the records of several
 * instances.
 */
using System;
using System.Collections.Generic;
using Valnonex.Common.Configuration;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public interface IWorkflowMonitoringPersistence : IProviderInitializer
    {
        ICollection<RecordDetails> GetEvents(Guid instanceId);

        void RemoveEvents(ICollection<Guid> instanceIds);
    }
}
