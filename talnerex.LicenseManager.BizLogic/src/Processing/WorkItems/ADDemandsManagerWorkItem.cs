/*
 * Serializable work item that stores an AD event payload and a demand action. When executed, it
 * passes both to ADDemandsManager.Instance.PerformAction. It sets no priority itself; the process
 * manager's Add sets normal priority.
 */
namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    using System;
    using Valnonex.WorkProcess.Core.Persistance;
    using talnerex.LicenseManager.BizLogic.Components.Processes;
    using System.Diagnostics.CodeAnalysis;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ADDemandsManagerWorkItem : ObjectWorkItem
    {
        private readonly ADEventArgs _args;
        private readonly DemandAction _action;

        public ADDemandsManagerWorkItem( ADEventArgs args, DemandAction action )
        {
            _args = args;
            _action = action;
        }

        protected override void PerformWork()
        {
            ADDemandsManager.Instance.PerformAction( _action, _args );
        }
    }
}
