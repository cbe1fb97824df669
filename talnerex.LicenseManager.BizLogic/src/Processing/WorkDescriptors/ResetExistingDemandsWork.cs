using System;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    /// <summary>
    /// After software got another license model: recalculates the count of the demands of that
    /// software with the model's count expression, then activates the reset demands.
    /// </summary>
    [Serializable]
    public class ResetExistingDemandsWork : IWork
    {
        private readonly Guid[] _softwareObjIds;

        private readonly string _countExpression;

        private readonly Guid _licenseModelId;

        public ResetExistingDemandsWork(Guid[] softwareObjIds, string countExpression, Guid licenseModelId)
        {
            _softwareObjIds = softwareObjIds;
            _countExpression = countExpression;
            _licenseModelId = licenseModelId;
        }

        public void Perform()
        {
            DataTable demands = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId, "[Expression-ObjectID] as ObjID",
                DataLayerHelper.BuildInCondition("Software.[Expression-ObjectID]", _softwareObjIds));
            Guid[] demandObjIds = demands.Rows.Cast<DataRow>().Select(row => ConvertHelper.ParseGuid(row["ObjID"])).ToArray();
            // No demands: nothing to reset (an empty list would reset the demands of every model).
            if (demandObjIds.Length == 0)
            {
                return;
            }
            Guid processId = LicenseModelRecovery.Instance.ResetDemandsWithInconsistentCountExpression(_licenseModelId, _countExpression, demandObjIds);
            BizLogicProcessManager.Instance.ActivateDemandWithinProcess(processId);
        }
    }
}
