using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

/// <summary>
/// TypeId is not a data member, so it is never sent over the wire. It is always the fixed value
/// that SetDefaults assigns.
/// </summary>
[DataContract]
public class ReopenServiceRequestsInfo : ReopenTicketCommonInfo
{
    public Guid TypeId { get; private set; }

    /// <summary>
    /// A constructor sets TypeId for instances built in code.
    /// </summary>
    public ReopenServiceRequestsInfo()
    {
        SetDefaults();
    }

    /// <summary>
    /// DataContractSerializer does not run constructors, so without this hook a deserialized
    /// instance would keep an empty TypeId.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        SetDefaults();
    }

    private void SetDefaults()
    {
        TypeId = new Guid("D5BB06BD-F7FD-E611-D080-0050569B7BB0");
    }
}
