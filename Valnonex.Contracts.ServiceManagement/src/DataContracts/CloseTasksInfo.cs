/*
 * Bulk task close: CloseTaskInfo with a required array of task ids.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class CloseTasksInfo : CloseTaskInfo
    {
        [Required]
        [DataMember]
        public Guid[] ObjectIds { get; set; }

        /// <summary>
        /// All five of these properties are private and lack DataMember, so none is part of the
        /// serialized contract or visible to callers.
        /// </summary>
        private Guid Id { get; set; }

        private int ServicesAvailability { set; get; }
        private int AssetsAvailability { set; get; }
        private int ErrorType { set; get; }
        private bool DisableProceedWorkflow { set; get; }
    }
}
