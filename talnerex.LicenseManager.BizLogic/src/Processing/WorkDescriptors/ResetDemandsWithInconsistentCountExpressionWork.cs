/*
 * Perform picks one of three modes from which constructor filled which field. Explicit demand ids
 * share one count expression and are reset with Guid.Empty as the license model id. Demands
 * grouped by license model are reset model by model, with each model's count expression loaded
 * first. When neither field is set, the recovery checks every model. Each targeted reset returns a
 * process id whose demands are then activated; the class is serializable so the fields travel with
 * the queued work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    /// <summary>
    /// Recalculates the count of demands whose count no longer matches their license model's
    /// count expression, then activates the reset demands. Without demands all license models
    /// are checked.
    /// </summary>
    [Serializable]
    public class ResetDemandsWithInconsistentCountExpressionWork : IWork
    {
        private readonly Guid[] _demandObjIds;

        private readonly string _countExpression;

        private readonly Dictionary<Guid, Guid[]> _demandsByLicenseModel;

        /// <summary>
        /// Leaves both data fields null, so Perform takes the all-models branch.
        /// </summary>
        public ResetDemandsWithInconsistentCountExpressionWork()
        {
        }

        /// <summary>
        /// For a process that changed license models: every model is checked.
        /// </summary>
        public ResetDemandsWithInconsistentCountExpressionWork(Guid processId)
        {
            // Only ProcessId is set; the data fields stay null, so Perform still takes the
            // all-models branch.
            ProcessId = processId;
        }

        public ResetDemandsWithInconsistentCountExpressionWork(Guid[] demandObjIds, string countExpression)
        {
            _demandObjIds = demandObjIds;
            _countExpression = countExpression;
        }

        public ResetDemandsWithInconsistentCountExpressionWork(IEnumerable<LicenseDemandInfo> demands)
        {
            // Demands A and B of model M1 and C of model M2 become {M1: [A, B], M2: [C]}, giving
            // one reset per model.
            _demandsByLicenseModel = demands.GroupBy(d => d.LicenseModel).ToDictionary(g => g.Key, g => g.Select(d => d.ObjectId).ToArray());
        }

        public Guid ProcessId { get; private set; }

        public void Perform()
        {
            // Explicit ids are checked first, so they win if a field from another constructor were
            // ever also set.
            if (_demandObjIds != null)
            {
                Reset(Guid.Empty, _countExpression, _demandObjIds);
            }
            else if (_demandsByLicenseModel != null)
            {
                foreach (KeyValuePair<Guid, Guid[]> entry in _demandsByLicenseModel)
                {
                    // An empty id array is skipped, so no reset process is started and no model is
                    // loaded for it.
                    if (entry.Value.Length == 0)
                    {
                        continue;
                    }
                    // Only ID and CountExpression are loaded, because the reset needs nothing
                    // else.
                    LicenseModel licenseModel = LicenseModelRepository.GetLicenseModelById("ID, CountExpression", entry.Key);
                    Reset(licenseModel.Id, licenseModel.CountExpression, entry.Value);
                }
            }
            else
            {
                LicenseModelRecovery.Instance.ResetDemandsWithInconsistentCountExpression();
            }
        }

        /// <summary>
        /// The recovery returns the process id under which it wrote the reset demands. That id is
        /// handed straight on so those demands get activated.
        /// </summary>
        private static void Reset(Guid licenseModelId, string countExpression, Guid[] demandObjIds)
        {
            Guid processId = LicenseModelRecovery.Instance.ResetDemandsWithInconsistentCountExpression(licenseModelId, countExpression, demandObjIds);
            BizLogicProcessManager.Instance.ActivateDemandWithinProcess(processId);
        }
    }
}
