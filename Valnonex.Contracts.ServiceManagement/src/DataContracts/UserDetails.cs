/*
 * User details: an accounts string, an asset GUID, org unit, location and cost center each as an
 * optional ID plus a name, and email and phone.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public class UserDetails
  {
    public string Accounts { get; set; }
    public Guid Asset { get; set; }
    public Guid? OrgUnitId { get; set; }
    public Guid? LocationId { get; set; }
    public Guid? CostCenterId { get; set; }
    public string OrgUnit { get; set; }
    public string Location { get; set; }
    public string CostCenter { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
  }
}
