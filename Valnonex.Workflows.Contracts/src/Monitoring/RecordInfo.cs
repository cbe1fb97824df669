/*
 * Stored tracking record with id, instance, enterprise and details; RecordDetailsJson is
 * recomputed on every read through JsonExtensions.ToJson.
 */
using System;
using Valnonex.Common.Json;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public class RecordInfo : MarshalByRefObject
    {
        public long Id { get; set; }
        
        public Guid InstanceId { get; set; }

        public string EnterpriseId { get; set; }

        public RecordDetails RecordDetails { get; set; }

        public string RecordDetailsJson => JsonExtensions.ToJson(RecordDetails);
    }
}
