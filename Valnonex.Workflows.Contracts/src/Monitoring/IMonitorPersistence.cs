/*
 * Provider that stores a line of bytes with its size for an enterprise, instance and start time.
 */
using System;
using Valnonex.Common.Configuration;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public interface IMonitorPersistence : IProviderInitializer
    {
        void FlushLine(string enterpriseId, Guid instanceId, DateTime start, byte[] line, int size);
    }
}
