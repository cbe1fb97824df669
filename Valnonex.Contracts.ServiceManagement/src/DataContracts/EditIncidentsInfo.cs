/*
 * Edit request for incidents with a TypeId fixed to a constant id. That id is set on construction
 * and again before deserialization, while ObjectIds comes from EditTicketsInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[Serializable]
[DataContract]
public class EditIncidentsInfo : EditTicketsInfo
{
    public Guid TypeId { get; private set; }

    public EditIncidentsInfo()
    {
        SetDefaults();
    }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        SetDefaults();
    }

    private void SetDefaults()
    {
        TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
    }
}
