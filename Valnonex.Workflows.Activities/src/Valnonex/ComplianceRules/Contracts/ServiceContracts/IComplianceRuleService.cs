using System.ServiceModel;
using Valnonex.ComplianceRules.Contracts.DataContracts;

namespace Valnonex.ComplianceRules.Contracts.ServiceContracts
{
    /// <summary>
    /// Registers events for the compliance rule service to evaluate.
    /// </summary>
    [ServiceContract]
    public interface IComplianceRuleService
    {
        [OperationContract]
        void RegisterEvent(EventContext context);
    }
}
