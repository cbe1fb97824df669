using System;

namespace talnerex.SPS.Contracts.ComplianceRules
{
  /// <summary>
  /// Takes events for the compliance rule engine, which queues them for the rules to run on.
  /// </summary>
  public interface IComplianceRuleEventService
  {
    void RegisterEvent(EventContextDTO context);

    void RegisterTypeInsertEvent(Guid typeId, Guid objectId, Guid userId, Guid[] blockedTypeIds);
  }
}
