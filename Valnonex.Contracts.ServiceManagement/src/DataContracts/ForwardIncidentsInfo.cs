/*
 * Forward request for incidents whose TypeId is a constant id, assigned on construction and again
 * before deserialization. Target role, user, comments and OLA come from ForwardTicketsInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class ForwardIncidentsInfo : ForwardTicketsInfo
{
    public Guid TypeId { get; private set; }

    public ForwardIncidentsInfo()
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
