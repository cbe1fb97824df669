/*
 * Applies one set of incident closing options to several tickets, listed in ObjectIds, which is
 * marked Required.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class CloseIncidentsInfo : CloseIncidentInfo
{
    [Required]
    [DataMember]
    public Guid[] ObjectIds { get; set; }

    private Guid Id { get; set; }

    private bool DisableProceedWorkflow { get; set; }
}
