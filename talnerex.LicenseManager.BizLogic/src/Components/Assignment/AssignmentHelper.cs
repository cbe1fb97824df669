/*
 * Assigns part or all of a license to a license demand under an application lock, and changes the
 * demand's license model first when the two models differ. Both public entry points go through
 * TryAssignWithLock, which locks the other side's object: the license-side call locks the demand,
 * and the demand-side call locks the license. A failed lock attempt is retried until three have
 * failed, and then a concurrency exception is thrown. Once the lock is held, TryAssign works out
 * how many units fit, asks AssignmentModelChangeHelper whether a model switch is allowed, creates
 * the assignments inside a transaction scope and adds the count to the caller's running total.
 */
using System;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Validation;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.SPS.BizLayer.ApplicationLocks;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer.Transaction;
using Valnonex.BizLogic.Common.Journal;

namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
    internal class AssignmentHelper
    {
        /// <summary>
        /// Number of lock attempts TryAssignWithLock makes; the attempts follow one another with no
        /// pause in this code.
        /// </summary>
        private const int MaxRetryCount = 3;

        /// <summary>
        /// assignedCount is a running total owned by the caller, and it grows only when TryAssign
        /// completes its transaction.
        /// </summary>
        public static AssignmentAttemptResult TryAssignFromDemandSide(ProcessContext context, LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, LicenseUsage licenseUsage, ref int assignedCount)
        {
            AssignmentAttemptResult result = TryAssignWithLock(context, demand, license, licenseUsage, ProcessHelper.AssignDemandProcess, ref assignedCount);
            
            LogHelper.LogDebug(string.Format("Assignment from demand side for DemandObjId={0} and LicenseObjId={1} finished with result={2}", demand.ObjectId, license.ObjectId, result.ToString()));
            
            return result;
        }

        /// <summary>
        /// Passing AssignLicenseProcess makes TryAssignWithLock lock the demand rather than the
        /// license.
        /// </summary>
        public static AssignmentAttemptResult TryAssignFromLicenseSide(ProcessContext context, LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, LicenseUsage licenseUsage, ref int assignedCount)
        {
            AssignmentAttemptResult result = TryAssignWithLock(context, demand, license, licenseUsage, ProcessHelper.AssignLicenseProcess, ref assignedCount);
            
            LogHelper.LogDebug(string.Format("Assignment from license side for DemandObjId={0} and LicenseObjId={1} finished with result={2}", demand.ObjectId, license.ObjectId, result.ToString()));
            
            return result;
        }

        /// <summary>
        /// The lock id selects which object is locked and which object the concurrency exception
        /// names, so it must be either AssignLicenseProcess or AssignDemandProcess.
        /// </summary>
        private static AssignmentAttemptResult TryAssignWithLock(ProcessContext context, LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, LicenseUsage licenseUsage, Guid lockProcessId, ref int assignedCount)
        {
            AssignmentAttemptResult result = AssignmentAttemptResult.NotAssigned;
            int retryCount = 0;
            var isExclusiveUsage = (licenseUsage & LicenseUsage.Exclusive) == LicenseUsage.Exclusive;

            while (retryCount < MaxRetryCount)
            {
                // A new lock object is built on every pass because each attempt calls TrySet on a
                // fresh instance.
                ApplicationLock mainObjectLock = lockProcessId == ProcessHelper.AssignLicenseProcess
                                                     ? CreateDemandApplicationLock(demand.ObjectId)
                                                     : CreateLicenseApplicationLock(license.ObjectId);

                bool objectLocked = mainObjectLock.TrySet();

                if (objectLocked)
                {
                    
                    try
                    {
                        // Once the lock is held, the outcome of TryAssign is returned directly:
                        // the retry loop covers only lock contention, never a NotAssigned or
                        // model-change result.
                        result = TryAssign(context, demand, license, isExclusiveUsage, ref assignedCount);
                        return result;
                    }
                    catch (Exception exc)
                    {
                        LogHelper.LogError(exc);
                        throw;
                    }
                    finally
                    {
                        // Releasing in finally frees the lock whether TryAssign returns or
                        // rethrows.
                        mainObjectLock.Release();
                    }
                }
                else
                {
                    retryCount++;

                    // On the third failed TrySet this throws, so the loop never runs a fourth
                    // time.
                    if (retryCount == MaxRetryCount)
                    {
                        ThrowConcurrentException(lockProcessId, demand, license);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs only while the caller holds the lock. The exclusive-usage remainder is read before
        /// the transaction scope opens. Every early return leaves the scope without calling
        /// Complete, so nothing is assigned and assignedCount is left unchanged.
        /// </summary>
        private static AssignmentAttemptResult TryAssign(ProcessContext context, LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, bool isExclusiveUsage, ref int assignedCount)
        {
            int notAssignedExclusiveCount = 0;
            
            if (isExclusiveUsage)
            {
                notAssignedExclusiveCount = GetNotAssignedExclusiveUsageCount(demand, license);
            }

            // With no process context a standalone scope is created; otherwise the context
            // supplies one.
            using (SPSTransactionScope transactionScope = (context == null ? new SPSTransactionScope() : context.CreateTransactionScope()))
            {
                int count = GetAssignmentCount(demand, license, isExclusiveUsage, notAssignedExclusiveCount);
                if (count <= 0)
                    return AssignmentAttemptResult.NotAssigned;

                var result = AssignmentAttemptResult.Assigned;
                // When the models differ, IsModelChangeAllowed may replace count with the demand's
                // count under the new model, capped by free licenses.
                if (demand.LicenseModel != license.LicenseModel)
                {
                    bool needConsolidation;
                    if (IsModelChangeAllowed(demand, license, out needConsolidation, ref count))
                    {
                        if (needConsolidation)
                        {
                            // No assignment is made here; consolidation of the demand has to
                            // happen before it can be assigned under the new model.
                            return AssignmentAttemptResult.ConsolidationRequiredAfterModelChange;
                        }
                        result = AssignmentAttemptResult.AssignedWithLicenseModelChange;
                    }
                    else
                    {
                        return AssignmentAttemptResult.ModelChangeNotPossible;
                    }
                }

                AssignLicensesToDemand(demand, license, isExclusiveUsage, count);
                transactionScope.Complete();

                // Updated only after Complete, so the caller's total reflects committed
                // assignments only.
                assignedCount = assignedCount + count;

                return result;
            }
        }

        /// <summary>
        /// For a non-exclusive license, an unlimited license covers the whole MissingCount;
        /// otherwise the result is the smaller of MissingCount and FreeCount. For example, missing
        /// 5 and free 3 gives 3, and missing 2 and free 3 gives 2.
        /// </summary>
        private static int GetAssignmentCount(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, bool isExclusiveUsage, int notAssignedExclusiveCount)
        {
            if (isExclusiveUsage)
            {
                return GetAssignmentCountForExclusiveUsageLicense(demand, license, notAssignedExclusiveCount);
            }

            return !license.UnlimitedCount && demand.MissingCount >= license.FreeCount ? license.FreeCount : demand.MissingCount;
        }

        /// <summary>
        /// The cap is FreeCount when the license is limited and the demand needs at least that
        /// many, otherwise MissingCount, and the result is the smaller of that cap and the
        /// unassigned exclusive-usage count. For example, missing 5, free 3 and remaining 4 gives
        /// 3, while missing 2, free 3 and remaining 4 gives 2.
        /// </summary>
        private static int GetAssignmentCountForExclusiveUsageLicense(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, int notAssignedExclusiveUsageCount)
        {
            if (demand.MissingCount >= license.FreeCount && !license.UnlimitedCount)
            {
                return notAssignedExclusiveUsageCount > license.FreeCount
                    ? license.FreeCount
                    : notAssignedExclusiveUsageCount;
            }

            return notAssignedExclusiveUsageCount > demand.MissingCount
                        ? demand.MissingCount
                        : notAssignedExclusiveUsageCount;
        }

        /// <summary>
        /// When the demand has no explicit Target, its owner's target OU is used. The query sums
        /// Count minus AssignedCount over the license's exclusive-usage rows for that target, and a
        /// result of 0 makes TryAssign return NotAssigned.
        /// </summary>
        private static int GetNotAssignedExclusiveUsageCount(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license)
        {
            var validForTarget = (demand.Target != Guid.Empty) ? demand.Target : demand.Owner.TargetOu;
            return DataLayerHelper.GetIntValueOrZero("SPSAssetClassLicenseExclusiveUsage", "SUM([Count] - AssignedCount)", string.Format("[Expression-ObjectID] = '{0}' AND ValidForTarget = '{1}'", license.ObjectId, validForTarget));
        }

        /// <summary>
        /// TryAssign already returns early when count is 0 or less, but a model change replaces
        /// count, so a recalculated 0 can reach this method and raise the concurrency exception.
        /// </summary>
        private static void AssignLicensesToDemand(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, bool isExclusiveUsage, int count)
        {
            if (count <= 0)
            {
                throw new ObjectConcurrencyException(demand.TypeId, demand.ObjectId);
            }

            LogHelper.LogDebug(string.Format("Assign Demand to License: Create assignments for DemandID = {0}, LicenseID = {1}, Count = {2}", demand.ObjectId, license.ObjectId, count));

            // The model change is persisted first. ChangeLicenseModel also updates
            // demand.LicenseModel in memory, so the factory below sees the new model. The demand
            // count is then reset with the license's count expression.
            if (demand.LicenseModel != license.LicenseModel)
            {
                AssignmentModelChangeHelper.ChangeLicenseModel(demand, license.LicenseModel);
                LicenseDemandManager.Instance.ResetDemandCount(license.CountExpression, demand.ObjectId);
            }

            var assignmentFactory = new AssignmentFactory(demand, license);
            assignmentFactory.CreateLicenseDemandAssignment(count, isExclusiveUsage);
        }

        private static ApplicationLock CreateDemandApplicationLock(Guid demandObjId)
        {
            // Keyed by the demand's object id and tagged with the license-side process, matching
            // the lock chosen in TryAssignWithLock.
            return new ApplicationLock(
                new Guid[] { demandObjId },
                ProcessHelper.AssignLicenseProcess);
        }

        private static ApplicationLock CreateLicenseApplicationLock(Guid licenseObjId)
        {
            return new ApplicationLock(
                new[] { licenseObjId },
                ProcessHelper.AssignDemandProcess);
        }

        /// <summary>
        /// The checks run in a fixed order: base possibility, validity under the new model,
        /// consumer consolidation, then forbidden consolidation. newCountToAssign is recalculated
        /// only when all of them pass without consolidation. For example, a demand count of 4 under
        /// the new model with a limited license that has 2 free gives 2.
        /// </summary>
        private static bool IsModelChangeAllowed(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license, out bool consolidationRequired, ref int newCountToAssign)
        {
            consolidationRequired = false;

            if (!AssignmentModelChangeHelper.IsLicenseModelChangePossible(demand, license))
            {
                return false;
            }

            // ISNULL makes a model with no count expression count as '1'.
            var newLicenseModel = LicenseModelRepository.GetLicenseModelById("Id, InstallationBased, ConsolidationType, ISNULL(CountExpression, '1') as CountExpression", license.LicenseModel);

            if (!AssignmentModelChangeHelper.IsDemandValidAfterModelChange(demand.ObjectId, newLicenseModel))
            {
                return false;
            }

            if (AssignmentModelChangeHelper.IsConsumerConsolidationNeededIfLicenseModelChanged(demand.ObjectId, newLicenseModel))
            {
                // A consumer consolidation is acceptable unless another demand of the same user
                // and software blocks it, and in that case the change is refused.
                if (IsEligibleTargetDemandIncorrect(demand, license))
                {
                    return false;
                }
                consolidationRequired = true;
                return true;
            }

            if (AssignmentModelChangeHelper.IsForbiddenConsolidationNeededIfLicenseModelChanged(demand.ObjectId, newLicenseModel))
            {
                return false;
            }

            newCountToAssign = LicenseDemandManager.Instance.GetDemandCountByExpression(demand.ObjectId, newLicenseModel.CountExpression, true);

            newCountToAssign = !license.UnlimitedCount && newCountToAssign >= license.FreeCount ? license.FreeCount : newCountToAssign;

            return true;
        }

        /// <summary>
        /// Counts demands for the same software and assigned user that either have an assignment to
        /// a different license or are in a state other than Valid or Rejected. A single match is
        /// enough to return true.
        /// </summary>
        private static bool IsEligibleTargetDemandIncorrect(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license)
        {
            string sqlWhereActive = string.Format(@"Software = '{0}' AND Target.T(SPSUserClassBase).ID = '{1}' AND 
						(
							EXISTS(Subquery(LCMLicenseDemandClassLicenseAssignment as la, la.Id, la.AssignedLicense <> '{2}')) OR
							T(LCMLicenseDemandClassState)[State not in ({3}, {4})]
						)", demand.Software.Id, demand.AssignedUser, license.Id, DemandState.Valid, DemandState.Rejected);

            var counter = DataLayerHelper.GetRecordCount("LCMLicenseDemandClassBase", sqlWhereActive);
            return counter > 0;
        }

        /// <summary>
        /// Names the locked object in the exception: the demand for license-side assignment, the
        /// license for demand-side assignment.
        /// </summary>
        private static void ThrowConcurrentException(Guid lockProcessId, LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license)
        {
            if (lockProcessId == ProcessHelper.AssignLicenseProcess)
            {
                LogHelper.LogWarning(string.Format("Assign License to Demands: Cannot acquire demand object lock(DemandObjId={0}).", demand.ObjectId));

                throw new ObjectConcurrencyException(demand.TypeId, demand.ObjectId);
            }
            if (lockProcessId == ProcessHelper.AssignDemandProcess)
            {
                LogHelper.LogWarning(string.Format("Assign Demand to Licenses: Cannot acquire license object lock(LicenseObjId={0}).", license.ObjectId));
                throw new ObjectConcurrencyException(license.TypeId, license.ObjectId);
            }
        }
    }

    /// <summary>
    /// Carries the type, object and record ids plus model, software, count-expression and
    /// consolidation data that assignment steps work on.
    /// </summary>
    public class AssignmentInfo
    {
        public AssignmentInfo(Guid typeId, Guid objId, Guid id)
        {
            Id = id;
            ObjectId = objId;
            TypeId = typeId;
        }

        public Guid Id { get; set; }
        public Guid ObjectId { get; set; }
        public Guid TypeId { get; set; }

        private ObjectOwnership _owner = null;
        public ObjectOwnership Owner
        {
            // The getter creates an empty ownership on first read, or after Owner is set to null,
            // so it never returns null.
            get => _owner ?? (_owner = new ObjectOwnership());
            set => _owner = value;
        }

        public Guid LicenseModel { get; set; }
        public SoftwareInfo Software { get; set; }
        public string CountExpression { get; set; }
        public AssignmentType AssignmentType { get; set; }
        public DemandConsolidationType ConsolidationType { get; set; }
    }
}
