/*
 * Wraps a demand rule's event args and a set of action flags as serializable work; Perform turns
 * the flags into calls that create demands, remove demands, or both, for the rule's object id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ProcessDemandsByDemandRuleWork : IWork
    {
        private readonly RuleDemandsEventArgs _args;
        private readonly DemandAction _action;

        public ProcessDemandsByDemandRuleWork(RuleDemandsEventArgs args, DemandAction action)
        {
            _args = args;
            _action = action;
        }

        public void Perform()
        {
            // Each flag is tested on its own, so an action holding both Create and Remove creates
            // demands first and then removes them by rule; with neither flag set, nothing happens.
            if ((_action & DemandAction.Create) == DemandAction.Create)
            {
                RuleDemandsManager.Instance.CreateDemands(_args.DemandRuleObjId);
            }

            if ((_action & DemandAction.Remove) == DemandAction.Remove)
            {
                LicenseDemandRule.RemoveDemandsByDemandRule(_args.DemandRuleObjId);
            }
        }
    }
}
