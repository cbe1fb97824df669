/*
 * Low-priority work item that wraps a RecoveryObjectsManagerWork descriptor and runs it when
 * executed. The descriptor is built in the constructor either from recovery event arguments or
 * from a target and action pair, and the readonly field keeps it fixed afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RecoveryObjectsManagerWorkItem : ObjectWorkItem
    {
        private readonly RecoveryObjectsManagerWork _work;

        [ExcludeFromCodeCoverage]
        public RecoveryObjectsManagerWorkItem(RecoveryObjectsEventArgs args)
        {
            Priority = WorkItemPriority.Low;
            _work = new RecoveryObjectsManagerWork(args);
        }

        public RecoveryObjectsManagerWorkItem(RecoveryTarget target, RecoveryAction action)
        {
            Priority = WorkItemPriority.Low;
            _work = new RecoveryObjectsManagerWork(target, action);
        }

        /// <summary>
        /// Delegates entirely to the descriptor; unlike BatchWorkItem, an exception from it is not
        /// caught here.
        /// </summary>
        protected override void PerformWork()
        {
            _work.Perform();
        }
    }
}
