/*
 * Serializable change ticket that adds change planning texts, reviewer and related-record ids, and
 * two flags to the base ticket. SetDefaults runs from the constructor and again from the
 * OnDeserializing callback. Because of this, Priority, State, TypeOfChange and Classification hold
 * fixed starting values both for new objects and for payloads that omit them.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class ChangeTicketInfo : TicketBaseInfo
{
    [DataMember]
    public int TypeOfChange { get; set; }

    [DataMember]
    public int Classification { get; set; }

    [DataMember]
    public string KnownRisks { get; set; }

    [DataMember]
    public string Counteractions { get; set; }

    [DataMember]
    public string RollbackStrategy { get; set; }

    [DataMember]
    public string CostEstimation { get; set; }

    [DataMember]
    public string Timeline { get; set; }

    [DataMember]
    public string RequiredResources { get; set; }

    [DataMember]
    public Guid[] Reviewers { get; set; }

    [DataMember]
    public Guid[] RelatedIncidents { get; set; }

    [DataMember]
    public Guid[] RelatedProblems { get; set; }

    [DataMember]
    public Guid[] RelatedServices { get; set; }

    [DataMember]
    public bool StartWorkflowImmediately { get; set; }

    [DataMember]
    public bool CreateFromSSP { get; set; }

    public ChangeTicketInfo()
    {
        SetDefaults();
    }

    /// <summary>
    /// The serializer does not call the constructor, so this callback sets the defaults before
    /// members are read. For example, a payload without TypeOfChange leaves it at -1 rather than 0.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        SetDefaults();
    }

    private void SetDefaults()
    {
        Priority = -1;
        State = 10001;
        TypeOfChange = -1;
        Classification = -1;
    }
}
