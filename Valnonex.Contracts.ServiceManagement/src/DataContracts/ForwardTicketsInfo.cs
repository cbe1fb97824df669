using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

/// <summary>
/// TypeId is not a data member here, so receivers get only whatever value the type sets itself.
/// </summary>
[DataContract]
public class ForwardTicketsInfo
{
    public virtual Guid TypeId { get; set; }

    [DataMember]
    public Guid[] ObjectIds { get; set; }

    [DataMember]
    public Guid RoleId { get; set; }

    [DataMember]
    public Guid UserId { get; set; }

    [DataMember]
    public string Comments { get; set; }

    /// <summary>
    /// The OLA the tickets get with the forward; Guid.Empty: none.
    /// </summary>
    [DataMember]
    public Guid OlaId { get; set; }
}
