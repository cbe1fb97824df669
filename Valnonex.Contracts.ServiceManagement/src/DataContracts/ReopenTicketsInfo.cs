using System.Runtime.Serialization;
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

/// <summary>
/// TypeId overrides the base data member, so the value that SetDefaults fixes both on construction
/// and before deserialization is the one sent over the wire and read through the base class.
/// </summary>
[DataContract]
public class ReopenTicketsInfo : ReopenTicketCommonInfo
{
    public override Guid TypeId { get; set; }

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
