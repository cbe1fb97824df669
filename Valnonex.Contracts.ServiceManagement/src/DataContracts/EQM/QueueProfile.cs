/*
 * Describes a queue profile by name, description, status, and GUIDs for role, org unit, location,
 * cost center and category, plus its managers.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class QueueProfile
  {
    public string Name { get; set; }

    public string Description { get; set; }

    public bool NeedApproveOnUnassign { get; set; }

    /// <summary>
    /// Status is a raw int with no enum here.
    /// </summary>
    public int Status { get; set; }

    public Guid Role { get; set; }

    public Guid OU { get; set; }

    public Guid Location { get; set; }

    public Guid CC { get; set; }

    public Guid Category { get; set; }

    public IEnumerable<Guid> ManagedBy { get; set; }
  }
}
