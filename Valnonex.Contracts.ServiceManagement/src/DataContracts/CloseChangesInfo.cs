/*
 * Bulk close request: the inherited CloseChangeInfo fields plus a required array of change ids.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class CloseChangesInfo : CloseChangeInfo
    {
        [Required]
        [DataMember]
        public Guid[] ObjectIds { get; set; }

        /// <summary>
        /// These properties are private and have no DataMember, so the data contract does not
        /// serialize them.
        /// </summary>
        private Guid Id { get; set; }

        private int ErrorType { set; get; }
        private bool TerminateWorkflow { get; set; }
        private bool DisableProceedWorkflow { get; set; }
    }
}
