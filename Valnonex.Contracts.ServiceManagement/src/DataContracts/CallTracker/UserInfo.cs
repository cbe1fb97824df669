/*
 * Returned by the call tracker's GetUserInfo lookup for a phone number.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.CallTracker
{
  public class UserInfo
  {
    public Guid FragmentID { get; set; }

    public Guid ObjectID { get; set; }

    public string DisplayName { get; set; }
  }
}
