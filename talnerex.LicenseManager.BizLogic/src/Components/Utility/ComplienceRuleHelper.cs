/*
 * Raises compliance-rule events for one or more objects. Either overload builds one
 * EventContextDTO for the rule and adds an EventItem per object id, each with the given type id
 * and a UTC timestamp. It then registers the context with the IComplianceRuleEventService resolved
 * from the container. The single-id overload only wraps its id in a one-element array. Errors from
 * resolving, building or registering are logged as warnings and never reach the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.Hosting.Contracts;
using Valnonex.WorkProcess.Core;
using talnerex.SPS.Contracts.ComplianceRules;

namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
    [ExcludeFromCodeCoverage]
    public static class ComplienceRuleHelper
    {
        #region Compliance rules
        
        /// <summary>
        /// Rule ids that callers pass as ruleId to RaiseCREvent.
        /// </summary>
        internal static Guid AmbiguousLicenseSKU = new Guid("5334cd82-c08c-4ca2-b5e7-82cb4afc82e2");
        internal static Guid DefaultLicenseModelChanged = new Guid("3fc26a65-d074-4591-9e58-e222eeba557c");
        internal static Guid LicenseModelChanged = new Guid("7b40dd5e-ade5-4158-976e-5daab779cb0a");
        internal static Guid LicenseTypeDoesNotMatch = new Guid("28647527-7827-4a5b-9d9c-d2c480c3d813");
        internal static Guid LicenseModelDiscontinued = new Guid("a49575b7-766d-44a6-8497-e0dadcd92934");
        internal static Guid LicenseRequirementConfirmation = new Guid("41dd2ea0-8f63-4746-9c74-041211c9caa9");
        internal static Guid SoftwareAlertSent = new Guid("8b2bf836-c7db-4547-9d59-c9b87b1e1dac");

        #endregion

        internal static void RaiseCREvent(Guid ruleId, Guid typeId, Guid objectId)
        {
            RaiseCREvent(ruleId, typeId, new [] { objectId });
        }

        internal static void RaiseCREvent(Guid ruleId, Guid typeId, Guid[] objectId)
        {
            LogHelper.Log.Debug("Triggering compliance rule '{0}' for type '{1}' and object '{2}'", ruleId, typeId, DataLayerHelper.Join(",", objectId));

            try
            {
                var complianceRuleEventService = ContainerFactory.Resolver.Get<IComplianceRuleEventService>();

                var eventContext = new EventContextDTO(ruleId);
                // An empty array still yields a context with no items, and that context is
                // registered like any other.
                foreach (var guid in objectId)
                {
                    // The timestamp is taken per item inside the loop, so the items of one call
                    // can differ by the time the loop takes.
                    eventContext.Items.Add(new EventItem(typeId, guid, DateTime.Now.ToUniversalTime()));
                }

                // If the resolver returns null, the built context is dropped without any log
                // entry.
                if (complianceRuleEventService != null) complianceRuleEventService.RegisterEvent(eventContext);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so the stack trace of the failure is lost.
                LogHelper.Log.Warning("Can't trigger compliance rule '{0}' : {1}", ruleId, ex.Message);
            }
        }
    }
}
