/*
 * Exposes license demand rule operations as an ILicenseDemandRule service, forwarding each call to
 * static LicenseDemandRule methods. Creation returns a Guid, and the other methods take a rule
 * object id. Deletion and demand activation call methods named as asynchronous and return void, so
 * callers get no completion result from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Services
{
    [ExcludeFromCodeCoverage]
    public class LicenseDemandRuleService : ILicenseDemandRule
    {
        public Guid CreateLicenseDemandRule(LicenseDemandRuleInfo demandRuleInfo)
        {
            return LicenseDemandRule.CreateLicenseDemandRule(demandRuleInfo);
        }

        public LicenseDemandRuleInfo GetLicenseDemandRuleInfo(Guid demandRuleObjId)
        {
            return LicenseDemandRule.GetLicenseDemandRuleInfo(demandRuleObjId);
        }

        public void UpdateLicenseDemandRule(Guid demandRuleObjId, LicenseDemandRuleInfo demandRuleInfo)
        {
            LicenseDemandRule.UpdateLicenseDemandRule(demandRuleObjId, demandRuleInfo);
        }

        public void ProcessDeleteDemandRule(Guid demandRuleObjId)
        {
            // Returns as soon as the called method returns, without waiting for any work it
            // starts.
            LicenseDemandRule.ProcessDeleteDemandRuleAsync(demandRuleObjId);
        }

        public void ActivateDemandCreationAsync(Guid demandRuleObjId, bool justCreated)
        {
            // justCreated is passed through unchanged to the rule-based demand run.
            LicenseDemandRule.RunCreateDemandsBasedOnRuleAsync(demandRuleObjId, justCreated);
        }

        internal delegate void ActivateProcess();

        public List<Guid> GetLrqRuleNewDemandsConsumers(Guid ruleObjId)
        {
            return LicenseDemandRule.GetLrqRuleNewDemandsConsumers(ruleObjId);
        }

        public List<Guid> GetDemandsCreatedFromRule(Guid ruleObjId)
        {
            return LicenseDemandRule.GetDemandsCreatedFromRule(ruleObjId);
        }
    }
}
