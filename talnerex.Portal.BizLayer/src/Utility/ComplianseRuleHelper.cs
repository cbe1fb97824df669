using System;
using Valnonex.Hosting.Contracts;
using talnerex.SPS.Contracts.ComplianceRules;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.BizLayer.Utility
{
    /// <summary>
    /// Raises compliance rule events for the portal (the service desk's helper of the same name
    /// lives in a part the portal does not reference).
    /// </summary>
    internal static class ComplianseRuleHelper
    {
        /// <summary>
        /// Registers one event context under the rule holding one item per descriptor, with its data.
        /// A disabled rule (ComplianceRuleException) is only logged.
        /// </summary>
        public static void RaiseCREvent(Guid ruleId, ObjectDescriptor[] info)
        {
            var eventContext = new EventContextDTO(ruleId);

            foreach (var objectDescriptor in info)
            {
                var eventItem = new EventItem(objectDescriptor.TypeID, objectDescriptor.ObjectID, DateTime.UtcNow);
                foreach (var data in objectDescriptor.Data)
                {
                    eventItem.Data.Add(new EventItemData(data.Key, data.Value));
                }
                eventContext.Items.Add(eventItem);
            }

            try
            {
                ContainerFactory.Resolver.Get<IComplianceRuleEventService>().RegisterEvent(eventContext);
            }
            catch (talnerex.SPS.ComplianceRules.Base.Core.ComplianceRuleException)
            {
                LogHelper.WriteFormat(LogType.DEBUG, "Portal: The Compliance Rule (SPSComplianceRuleClassBase.[Expression-ObjectID] = '{0}') is not executed because it is disabled.", ruleId);
            }
        }
    }
}
