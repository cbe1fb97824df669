/*
 * Common base for the demand assignment steps, built on AssignmentStep. Both public overloads hand
 * the work to the base class's Assign, one with a demand object ID and one with a loaded demand.
 * Each concrete step implements only AssignLicenses, choosing which LicenseUsage and
 * AssignmentType go to the assignment manager.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep
{
    public abstract class LicenseDemandAssignmentStep :
        AssignmentStep<LicenseDemandAssignmentInfo>
    {

        #region Public Method Implementation

        public int AssignLicensesToDemand(Guid demandObjectId, ProcessContext ctx)
        {
            return Assign(demandObjectId, ctx);
        }

        public int AssignLicensesToDemand(LicenseDemandAssignmentInfo demand, ProcessContext ctx)
        {
            return Assign(demand, ctx);
        }

        #endregion Public Method Implementation

        #region Protected Method Implementation

        /// <summary>
        /// Looks up the demand through DemandAssignmentInfoProvider by object ID, taking the first
        /// result, with an empty string and null as the other arguments.
        /// </summary>
        protected override LicenseDemandAssignmentInfo GetObjectForAssignment(Guid objectId)
        {            
            return DemandAssignmentInfoProvider.Instance.GetFirstDemandAssignmentInfo(objectId, string.Empty, null);
        }

        /// <summary>
        /// Forwards to the abstract AssignLicenses, keeping the ref assignedCount shared with the
        /// caller.
        /// </summary>
        protected override int AssignObjects(LicenseDemandAssignmentInfo assignmentObject,
            ref int assignedCount, ProcessContext ctx)
        {
            return AssignLicenses(assignmentObject, ref assignedCount, ctx);
        }

        protected abstract int AssignLicenses(LicenseDemandAssignmentInfo demand, 
            ref int assignedCount, ProcessContext ctx);

        #endregion Protected Method Implementation
    }
}
