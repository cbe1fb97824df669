// Stand-in for the compliance rule engine's event service: the engine that runs the rules is not on
// these machines. It takes the events and drops them; no rule runs on them.
using System;
using Valnonex.Contracts.Platform.ComplianceRules;

namespace talnerex.SPS.Contracts.ComplianceRules
{
  public class ComplianceRuleEventServiceStandIn : IComplianceRuleEventService
  {
    public void RegisterEvent(EventContextDTO context)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));
    }

    public void RegisterTypeInsertEvent(Guid typeId, Guid objectId, Guid userId, Guid[] blockedTypeIds)
    {
    }
  }
}
