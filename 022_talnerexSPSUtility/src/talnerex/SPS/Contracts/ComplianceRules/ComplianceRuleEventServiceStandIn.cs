// Stand-in for the compliance rule engine's event service: the engine that runs the rules is not on
// these machines. It queues the events in memory for the running process; no rule runs on them.
using System;
using System.Collections.Concurrent;
using Valnonex.Contracts.Platform.ComplianceRules;

namespace talnerex.SPS.Contracts.ComplianceRules
{
  public class ComplianceRuleEventServiceStandIn : IComplianceRuleEventService
  {
    // One queue for the process, as the engine has one.
    private static readonly ConcurrentQueue<object> Queue = new ConcurrentQueue<object>();

    public void RegisterEvent(EventContextDTO context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));
      Queue.Enqueue(context);
    }

    public void RegisterTypeInsertEvent(Guid typeId, Guid objectId, Guid userId, Guid[] blockedTypeIds)
    {
      Queue.Enqueue(new TypeInsertEventContext { TypeId = typeId, ObjectId = objectId, UserId = userId, BlockedTypeIds = blockedTypeIds ?? new Guid[0] });
    }
  }
}
