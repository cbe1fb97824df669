/*
 * Groups per-profile activity statistics together with a where expression string.
 */
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class EQMActivityStats
  {
    public IEnumerable<ProfileStats> Profiles { get; set; }

    public string WhereExpression { get; set; }
  }
}
