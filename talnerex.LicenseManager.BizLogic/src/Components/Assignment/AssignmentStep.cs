/*
 * Base for an assignment step that assigns an object and, while demand is still unmet, frees
 * existing assignments through unassignment handlers and tries again. Subclasses supply loading by
 * id, the actual assignment, which returns the count still missing, and the ordered handlers. Each
 * handler run gets its own registered process. The processes in which something was removed are
 * activated after all attempts finish. ProcessManager falls back to
 * BizLogicProcessManager.Instance unless another manager is set.
 */
using System;
using System.Collections.Generic;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.SPS.BizLayer.ApplicationLocks;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
    public abstract class AssignmentStep<TAssignmentInfo>
        where TAssignmentInfo : AssignmentInfo
    {
        private IBizlogicProcessManager _processManager = null;

        protected abstract TAssignmentInfo GetObjectForAssignment(Guid objectId);

        protected abstract int AssignObjects(TAssignmentInfo assignmentObject, ref int assignedCount, ProcessContext ctx);

        protected abstract IEnumerable<GenericUnAssignmentHandler<TAssignmentInfo>> GetUnAssignmentSteps();

        /// <summary>
        /// Returns the total assigned across all AssignObjects calls, since assignedCount
        /// accumulates by ref. Each handler is tried at most once, in the order given, and the loop
        /// stops as soon as nothing remains missing.
        /// </summary>
        protected int Assign(TAssignmentInfo objectToProcess, ProcessContext ctx)
        {
            var activateProcessIds = new List<Guid>();
            int assignedCount = 0;
            DateTime startTime = DateTime.Now;
            if (!DataLayerHelper.IsObjectEmpty(objectToProcess))
            {
                int remainingCount = AssignObjects(objectToProcess, ref assignedCount, ctx);
                var unAssignmentSteps = GetUnAssignmentSteps();
                if (unAssignmentSteps != null)
                {
                    var unAssignmentStepEnumerator = unAssignmentSteps.GetEnumerator();
                    while (remainingCount > 0 && unAssignmentStepEnumerator.MoveNext())
                    {
                        // A process is registered even when the handler removes nothing, but only
                        // processes that freed assignments are activated.
                        Guid processId = ProcessSessionManager.RegisterProcess();
                        int unAssignCount = unAssignmentStepEnumerator.Current.RemoveAssignments(objectToProcess, remainingCount, processId);
                        if (unAssignCount > 0)
                        {
                            remainingCount = AssignObjects(objectToProcess, ref assignedCount, ctx);
                            activateProcessIds.Add(processId);
                        }
                    }
                }
            }
            else
            {
                // An empty object is only logged, and the method returns 0.
                LogHelper.Log.Debug("Attempt to assign made for deleted object Type :'{0}', Id: '{1}'", objectToProcess.TypeId, objectToProcess.ObjectId);
            }
            LogHelper.Log.Debug("Finish assignment step {0} for TypeID = '{1}' ObjectId = '{2}'. Assigned count = {4}. Elapsed time: {3}", GetType(), objectToProcess.TypeId, objectToProcess.ObjectId, DateTime.Now - startTime, assignedCount);

            // Activation waits until every reassignment attempt has run.
            foreach (var activateProcessId in activateProcessIds)
            {
                ActivateUnAssignedObjectsStateWithinProcess(activateProcessId);
            }
            return assignedCount;
        }

        public virtual IBizlogicProcessManager ProcessManager
        {
            get => _processManager ?? BizLogicProcessManager.Instance;
            set => _processManager = value;
        }

        protected virtual void ActivateUnAssignedObjectsStateWithinProcess(Guid processId)
        {
            ProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId), new DemandActivationDescriptor(processId));
        }

        /// <summary>
        /// Loads the object by id and delegates to the overload above.
        /// </summary>
        protected int Assign(Guid objectId, ProcessContext ctx)
        {
            TAssignmentInfo objectToProcess = GetObjectForAssignment(objectId);
            return Assign(objectToProcess, ctx);
        }
    }

}
