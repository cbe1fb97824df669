using System.Runtime.Serialization;
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

/// <summary>
/// TypeId is not a data member. It is fixed by SetDefaults both on construction and before
/// deserialization.
/// </summary>
[DataContract]
public class ReopenTicketsInfo : ReopenTicketCommonInfo
{
    public Guid TypeId { get; private set; }

    public ReopenTicketsInfo()
    {
        SetDefaults();
    }

    /// <summary>
    /// The serializer skips constructors, so this hook restores TypeId. Without it the value would
    /// be Guid.Empty.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        SetDefaults();
    }

    private void SetDefaults()
    {
        TypeId = new Guid("48BC06BD-F7FD-E611-D080-0050569B7BB0");
    }
}
