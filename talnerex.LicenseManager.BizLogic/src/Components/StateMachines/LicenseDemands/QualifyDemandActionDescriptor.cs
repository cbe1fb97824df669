/*
 * Action of the Valid demand state: it clears the demand's BaseDemand column and asks
 * LicenseDemandManager to qualify the demand. An Unqualified result requests Unconsolidated with
 * reason Valid_Unqualified. Any other result stays in Valid, and the manager writes
 * Valid_Unconfirmed and the confirmation compliance condition.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer;
using LocalDataLayerHelper = talnerex.LicenseManager.BizLogic.Components.DataLayerHelper;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands
{
    [ExcludeFromCodeCoverage]
    public class QualifyDemandActionDescriptor :
        ObjectStateActionDescriptor<LicenseDemandState, LicenseDemandStateReason>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QualifyDemandActionDescriptor"/> class.
        /// </summary>
        public QualifyDemandActionDescriptor()
            : base(StateManager.Instance)
        {
        }

        /// <summary>
        /// Qualifies the demand.
        /// </summary>
        protected override void Run(ActivateStateEventArgs<LicenseDemandState, LicenseDemandStateReason> e)
        {
            // The reset runs before QualifyDemand, so qualification sees BaseDemand already set to
            // NULL for this object.
            ResetBaseDemand(e.Object.ObjectId);

            DemandQualification demandQualification = LicenseDemandManager.Instance.QualifyDemand(e.Context.ProcessContext, e.Object.ObjectId);
            if (demandQualification == DemandQualification.Unqualified)
            {
                SetState(e.Context.ProcessContext, LicenseDemandState.Unconsolidated, LicenseDemandStateReason.Valid_Unqualified);
            }
            else
            {
                // No transition is requested on this path; only the stored reason and the
                // confirmation condition change.
                LicenseDemandManager.Instance.SetDemandStateReason(e.Object.ObjectId, LicenseDemandState.Valid, LicenseDemandStateReason.Valid_Unconfirmed);
                LicenseDemandManager.Instance.SetDemandConfirmationComplienceCondition(e.Object.ObjectId);
            }
        }

        private static void ResetBaseDemand(Guid objectId)
        {
            // The class ID is looked up by the name LCMLicenseDemandClassBase, and the filter
            // limits the update to this object's row.
            UpdateQueryCommand cmd = new UpdateQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                "BaseDemand",
                "NULL AS BaseDemand",
                String.Format("[Expression-ObjectID] = '{0}'", objectId));

            LocalDataLayerHelper.ExecuteCommand(cmd);
        }

    }
}
