/*
 * Contract for raising an event for a rule id with object descriptors.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Utility
{
    public interface IComplianceRuleRaise
    {
        void RaiseCoruEvent(Guid ruleId, IEnumerable<ObjectDescriptor> info);
    }
}
