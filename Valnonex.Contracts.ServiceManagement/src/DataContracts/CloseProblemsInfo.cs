/*
 * Bulk problem close: everything in CloseProblemInfo plus a required array of problem ids.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class CloseProblemsInfo : CloseProblemInfo
    {
        [Required]
        [DataMember]
        public Guid[] ObjectIds { get; set; }

        /// <summary>
        /// Private and without DataMember, so neither property is serialized.
        /// </summary>
        private Guid Id {get; set;}

        private bool DisableProceedWorkflow { set; get; }
    }
}
