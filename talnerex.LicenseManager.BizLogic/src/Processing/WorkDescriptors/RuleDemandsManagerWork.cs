/*
 * A serializable work item that holds a demand action and its rule event arguments. Perform
 * forwards both unchanged to RuleDemandsManager.Instance.PerformAction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.Processes;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    /// <summary>
    /// Hands the demand action for the demand rule in the arguments to RuleDemandsManager.
    /// </summary>
    [Serializable]
    public class RuleDemandsManagerWork : IWork
    {
        private readonly RuleDemandsEventArgs _args;

        private readonly DemandAction _action;

        public RuleDemandsManagerWork(RuleDemandsEventArgs args, DemandAction action)
        {
            _args = args;
            _action = action;
        }

        /// <summary>
        /// Without explicit arguments it builds RuleDemandsEventArgs from Guid.Empty, so
        /// PerformAction always receives a non-null args object.
        /// </summary>
        public RuleDemandsManagerWork(DemandAction action)
            : this(new RuleDemandsEventArgs(Guid.Empty), action)
        {
        }

        public void Perform()
        {
            RuleDemandsManager.Instance.PerformAction(_action, _args);
        }
    }
}
