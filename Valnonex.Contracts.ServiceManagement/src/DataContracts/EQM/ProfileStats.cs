/*
 * One profile's ID and name with its activities, nested inside EQMActivityStats.Profiles.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class ProfileStats
  {
    public Guid Id { get; set; }

    public string Name { get; set; }

    public IEnumerable<ActivityStats> Activities { get; set; }
  }
}
