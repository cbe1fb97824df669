using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

/// <summary>
/// TypeId overrides the base data member, so the fixed value that SetDefaults assigns is the one
/// sent over the wire and read through the base class.
/// </summary>
[DataContract]
public class ReopenServiceRequestsInfo : ReopenTicketCommonInfo
{
    public override Guid TypeId { get; set; }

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
