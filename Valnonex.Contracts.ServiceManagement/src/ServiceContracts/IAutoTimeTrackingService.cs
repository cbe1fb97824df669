/*
 * Plain interface, not a WCF contract, for per-user automatic time tracking: enabled check,
 * settings, status get and set, stop, and user-action recording.
 */
using System;
using Valnonex.Contracts.ServiceManagement.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
  public interface IAutoTimeTrackingService
  {
    bool IsEnabled(Guid userId);
    TrackTimeSettings GetSettings(Guid userId);
    TrackTimeItemStatus[] GetStatus(Guid userId);
    void SetStatus(Guid userId, TrackTimeItemStatus[] status, string description = "");
    void Stop(Guid userId);
    void TrackUserAction(Guid userId, TrackTimeUserAction actionData);
  }
}
