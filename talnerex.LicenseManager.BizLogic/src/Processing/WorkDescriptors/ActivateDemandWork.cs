/*
 * Serializable work unit that stores one demand id and, when performed, passes it to the shared
 * BizLogicStateManager instance to activate that license requirement.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ActivateDemandWork : IWork
    {
        private Guid _demandObjId;

        /// <summary>
        /// Leaves the id at Guid.Empty until DemandObjId is set; Perform uses whatever value is
        /// stored when it runs.
        /// </summary>
        public ActivateDemandWork()
        {
        }

        public ActivateDemandWork(Guid demandObjId)
        {
            _demandObjId = demandObjId;
        }

        public void Perform()
        {
            BizLogicStateManager.Instance.ActivateLicenseRequirement(_demandObjId);
        }

        public Guid DemandObjId
        {
            get { return _demandObjId; }
            set { _demandObjId = value; }
        }
    }
}
