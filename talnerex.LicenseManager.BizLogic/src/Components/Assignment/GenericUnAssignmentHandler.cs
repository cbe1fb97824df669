/*
 * Removes the license-demand assignments of one object and then undoes the license-model changes
 * those assignments caused. The constructor checks a combination of assignment and unassignment
 * usage and type once and keeps it. RemoveAssignments asks the subclass for a filter through
 * GetConditions, loads the matching assignments and runs the removal query. It then restores the
 * original license model on the affected demands and closes the open-remainder demands they fed.
 * Both follow-up steps read the same fragment collection and return at once when it is empty.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;
using Valnonex.WorkProcess.Core.Components;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
    #region Class GenericUnAssignmentHandler

    /// <summary>
    ///   Generic implementation for unassignment licenses
    /// </summary>
    public abstract class GenericUnAssignmentHandler<TAssignmentInfo> where TAssignmentInfo : AssignmentInfo
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and passed unchanged to GetConditions on every
        /// RemoveAssignments call.
        /// </summary>
        private readonly LicenseUsage _assignmentUsage;
        private readonly LicenseUsage _unAssignmentUsage;
        private readonly AssignmentType _assignmentType;
        private readonly AssignmentType _unAssignmentType;

        #endregion

        #region Methods

        /// <summary>
        /// Builds the condition string that selects which of the object's assignments are removed.
        /// </summary>
        protected abstract string GetConditions( LicenseUsage assignmentUsage, LicenseUsage unAssignmentUsage, AssignmentType assignmentType, AssignmentType unAssignmentType, TAssignmentInfo assignmentObject );

        /// <summary>
        ///   checks what is correct assignment and unassignment type combination
        /// </summary>
        internal GenericUnAssignmentHandler( LicenseUsage assignmentUsage, LicenseUsage unAssignmentUsage, AssignmentType assignmentType, AssignmentType unAssignmentType )
        {
            // Only the exact value OEM is rejected here; OEM combined with other flags passes this
            // check.
            if( unAssignmentUsage == LicenseUsage.OEM && unAssignmentType == AssignmentType.DefaultLicense )
            {
                throw new NotSupportedException();
            }

            // LicenseUsage is a flags enum, so < compares the combined numbers. With assignment
            // Exclusive|ChangeLicenseModel (0x12) and unassignment Direct (0x04), 4 < 18 holds,
            // but the ChangeLicenseModel bit is set, so no throw. With assignment Direct (0x04)
            // and unassignment OEM (0x01), it throws.
            if( unAssignmentUsage < assignmentUsage && (assignmentUsage & LicenseUsage.ChangeLicenseModel) != LicenseUsage.ChangeLicenseModel )
            {
                throw new NotSupportedException();
            }

            // For equal usages the unassignment type must come later in enum order, so only
            // DefaultLicense followed by AlternativeLicense is accepted.
            if( unAssignmentUsage == assignmentUsage && assignmentType >= unAssignmentType )
            {
                throw new NotSupportedException();
            }

            _assignmentUsage = assignmentUsage;
            _unAssignmentUsage = unAssignmentUsage;
            _assignmentType = assignmentType;
            _unAssignmentType = unAssignmentType;
        }

        /// <summary>
        ///   removes assignments for object from database
        /// </summary>
        internal int RemoveAssignments( TAssignmentInfo assignmentObject, int count, Guid processId )
        {
            var startTime = DateTime.Now;
            var conditions = GetConditions( _assignmentUsage, _unAssignmentUsage, _assignmentType, _unAssignmentType, assignmentObject );
            // True when the unassignment usage carries the ChangeLicenseModel bit; for example,
            // 0x12 & 0x10 gives 0x10.
            var modelChange = ( _unAssignmentUsage & LicenseUsage.ChangeLicenseModel ) == LicenseUsage.ChangeLicenseModel;
            var assignments = AssignmentLicenseManager.Instance.GetLicenseDemandAssignments( conditions, assignmentObject, count, modelChange );

            // Counted before removal, so the return value is the number of assignments selected
            // and removed.
            var afterUnAssignmentCount = assignments.Count;
            // Runs before the two model steps, which look up demands by the ObjectId of the
            // removed fragments.
            DataLayerHelper.ExecuteCommand( UnAssignmentLicenseManager.Instance.GetRemoveAssignmentsQuery( processId, assignments, false ) );

            RestoreOriginalLicenseModel( assignments );
            ResetSourceDemandsWithChangedModel( assignments );

            LogHelper.Log.Debug( "Finish execute unassignment handler {0} for TypeId='{3}' ObjectId='{4}'(usage : {1}, type: {2}, unassigned count: {6}). Elapsed time: {5}",
                GetType(), _unAssignmentUsage, _unAssignmentType, assignmentObject.TypeId, assignmentObject.ObjectId, DateTime.Now - startTime, afterUnAssignmentCount );

            return afterUnAssignmentCount;
        }

        private void RestoreOriginalLicenseModel( FragmentInfoCollection assignmentsMap )
        {
            if( !assignmentsMap.Any() )
            {
                return;
            }

            // Narrows the removed fragments' demands to those that still hold an
            // OriginalLicenseModel. The second IN condition is rebuilt from that query result, so
            // only those demands are restored and recalculated.
            var demandCondition = DataLayerHelper.BuildInCondition( "[Expression-ObjectID]", assignmentsMap.Select( x => x.ObjectId ) );
            var conditions = demandCondition + " AND OriginalLicenseModel IS NOT NULL";
            var demands = LicenseDemandRepository.GetDemands( "[Expression-ObjectID] as ObjectId", conditions );
            demandCondition = DataLayerHelper.BuildInCondition( "[Expression-ObjectID]", demands.Select( x => x.ObjectId ) );

            LicenseDemandRepository.RestoreOriginalLicenseModel( demandCondition );

            // Re-reads the restored demands so each one's count is recalculated after its model
            // changed back.
            var demandAssignments = DemandAssignmentInfoProvider.Instance.GetDemandsAssignmentInfo( Guid.Empty, demandCondition, null ).ToList();
            foreach( var demandAssignment in demandAssignments )
            {
                LicenseDemandManager.Instance.RecalculateDemandCount( demandAssignment );
            }
        }

        private void ResetSourceDemandsWithChangedModel( FragmentInfoCollection assignmentsMap )
        {
            if( !assignmentsMap.Any() )
            {
                return;
            }

            // The ds alias must match the alias used inside the SUBQUERY below.
            var baseDemandCondition = DataLayerHelper.BuildInCondition( "ds.[Expression-ObjectID]", assignmentsMap.Select( x => x.ObjectId ) );
            // Matches demands in OpenRemainder state with reason DecidedByLicenseModelComparison
            // and an original model, where a source record of a removed fragment's object points
            // to them as SourceDemand.
            var conditions = string.Format( @"State = {0} AND 
							Reason = {1} AND 
							T(LCMLicenseDemandClassBase).OriginalLicenseModel IS NOT NULL AND 
							EXISTS(SUBQUERY(LCMLicenseDemandClassSource as ds, ds.Id, ds.SourceDemand = base.T(LCMLicenseDemandClassBase).ID AND {2})) ",
                    (int)LicenseDemandState.OpenRemainder, StatusReason.DecidedByLicenseModelComparison, baseDemandCondition );

            // A fresh process id tags the matched demands, so the two later updates hit exactly
            // those rows.
            var processId = ProcessSessionManager.RegisterProcess();
            try
            {
                var setProcessIdQuery = LicenseDemandRepository.GetProcessIdUpdateQuery( processId, conditions );
                // Marks the tagged demands as Processed with reason Succeeded.
                var setStateQuery = new UpdateQueryCommand( DataSchemaHelper.LCMLicenseDemandClassStateId, "State, Reason", string.Format( "{0} as State, {1} as Reason", (int)LicenseDemandState.Processed, StatusReason.Succeeded ), 
                    string.Format( "SourceProcess = '{0}'", processId ) );
                // Moves OriginalLicenseModel back into LicenseModel and clears it, for the tagged
                // demands only.
                var fillSourceLicenseModelQuery = new UpdateQueryCommand( DataSchemaHelper.LCMLicenseDemandClassBaseId, "LicenseModel, OriginalLicenseModel", "OriginalLicenseModel as LicenseModel, NULL as OriginalLicenseModel", 
                    string.Format( "T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId ) );

                // The updates are chained onto the tagging query and run as one command, in order:
                // tag, set state, restore model.
                var command = setProcessIdQuery;
                command.Add( setStateQuery );
                command.Add( fillSourceLicenseModelQuery );

                DataLayerHelper.ExecuteCommand( command );
            }
            catch
            {
                // On failure the registered process id is released before the exception is
                // rethrown.
                ProcessSessionManager.UnregisterProcess( processId );
                throw;
            }
        }

        #endregion
    }

    #endregion
}
