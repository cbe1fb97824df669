using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// The approval tasks created (all, and those still active) and the bookmark the workflow waits
    /// on; Guid.Empty when there is nothing to wait for.
    /// </summary>
    [DataContract]
    public class CreateApprovalTasksResult
    {
        [DataMember]
        public Guid[] TaskObjectIds { get; set; }

        [DataMember]
        public Guid[] AllTaskObjectIds { get; set; }

        [DataMember]
        public Guid BookmarkId { get; set; }
    }
}
