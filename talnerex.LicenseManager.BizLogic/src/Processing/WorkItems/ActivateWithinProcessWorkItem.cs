/*
 * Work item that processes a batch of activation descriptors in order. A descriptor goes to
 * reconciliation when it is a demand descriptor, activation is not forced, and the global setting
 * enables the reconciliation workflow; its process's demands are then marked as reconciliation
 * required. Every other descriptor loads its process's objects and activates each one that is not
 * empty through RecoveryObjectsManager. A failure on a single object is logged and skipped, while
 * any other exception is logged and rethrown. In every case, each distinct non-empty process id is
 * then unregistered from ProcessSessionManager.
 */
namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    using System;
    using Valnonex.WorkProcess.Core.Persistance;
    using talnerex.LicenseManager.BizLogic.Components;
    using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
    using System.Collections.Generic;
    using talnerex.LicenseManager.BizLogic.Components.Processes;
    using Valnonex.WorkProcess.Core.Components;
    using System.Linq;
    using talnerex.SPS.Utility.GlobalConfiguration;
    using System.Diagnostics.CodeAnalysis;

    [Serializable]
    [ExcludeFromCodeCoverage]
    internal class ActivateWithinProcessWorkItem : ObjectWorkItem
    {
        /// <summary>
        /// This sequence is enumerated twice, once for the work and once for unregistering, so it
        /// must be re-enumerable, like the array or list the constructors receive.
        /// </summary>
        private IEnumerable<ObjectActivationDescriptor> _descriptors;

        internal ActivateWithinProcessWorkItem(IEnumerable<ObjectActivationDescriptor> descriptors)
        {
            Priority = Valnonex.WorkProcess.Core.Processing.WorkItemPriority.Normal;
            _descriptors = descriptors;
        }

        [ExcludeFromCodeCoverage]
        internal ActivateWithinProcessWorkItem(ObjectActivationDescriptor descriptor)
        {
            Priority = Valnonex.WorkProcess.Core.Processing.WorkItemPriority.Normal;
            // Wraps the single descriptor in a list so both constructors feed PerformWork and
            // unregistering the same way.
            _descriptors = new List<ObjectActivationDescriptor> { descriptor };
        }

        protected override void PerformWork()
        {
            try
            {
                // ForceActivation is tested first, so a forced descriptor always takes the
                // activation branch without reading the configuration. License descriptors also
                // always activate, because only DemandActivationDescriptor qualifies for
                // reconciliation.
                foreach (var descriptor in _descriptors)
                {
                    // Check if we should use reconciliation workflow
                    if (!descriptor.ForceActivation && 
                        GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.UseComplianceReconciliationWorkflow &&
                        descriptor is DemandActivationDescriptor)
                    {
                        // Use reconciliation workflow instead of activation
                        ReconciliationWorkflowManager.MarkDemandsAsReconciliationRequired(descriptor.ProcessId);
                        // The reconciliation branch activates no objects for this descriptor; it
                        // only marks and logs.
                        LogHelper.LogDebug(string.Format("Demands were marked as reconciliation required for Process [{0}] (Class = '{1}).", descriptor.ProcessId, descriptor.SpsClass));
                    }
                    else
                    {
                        // Use legacy activation
                        var objectsInProcess = descriptor.GetProcessObjects().ToArray();
                        // ToArray loads the objects once, so this count and the loop below see the
                        // same set.
                        LogHelper.LogDebug(string.Format("[{0}] {1} object(s) of class '{2}' will be activated.", descriptor.ProcessId, objectsInProcess.Length, descriptor.SpsClass));
                        // The logged count includes empty entries. For example, three objects with
                        // one at State -1 log "3 object(s)", but only two are activated.
                        foreach (var objectInfo in objectsInProcess)
                        {
                            // Skip empty entries
                            if (objectInfo.State == -1)
                            {
                                continue;
                            }

                            LogHelper.LogDebug(string.Format("[{0}] TypeId = '{1}', Object Id = '{2}', State = '{3}' of class '{4}' will be activated.",
                                descriptor.ProcessId, objectInfo.TypeId, objectInfo.ObjectId, objectInfo.State, descriptor.SpsClass));
                            // Each object is activated in its own try block, so one failing object
                            // does not stop the rest of the batch.
                            ActivateObject(objectInfo, descriptor.ForceActivation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Exception occurred during async processing.", ex);
                // The rethrow keeps the original stack so the queue sees the failure. The finally
                // block still unregisters the processes before the exception leaves this method.
                throw;
            }
            finally
            {
                //Не добавлять код сюда, он может не выполниться
                UnRegisterDescriptorsProcesses();
            }
        }

        /// <summary>
        /// Unregisters each process id once and skips Guid.Empty. For descriptors with ids A, B, A,
        /// it calls UnregisterProcess for A and then B.
        /// </summary>
        private void UnRegisterDescriptorsProcesses()
        {
            using (var descriptorEnumerator = _descriptors.GetEnumerator())
            {
                var processedProcesses = new List<Guid>();

                while (descriptorEnumerator.MoveNext())
                {
                    var processId = descriptorEnumerator.Current.ProcessId;
                    if ((processId != Guid.Empty) && (!processedProcesses.Contains(processId)))
                    {
                        processedProcesses.Add(processId);
                        ProcessSessionManager.UnregisterProcess(processId);
                    }
                }
            }
        }

        /// <summary>
        /// Swallows any exception from activation and logs it at debug level, so the caller moves
        /// on to the next object.
        /// </summary>
        private void ActivateObject(ProcessObjectInfo objectInfo, bool forceActivation)
        {
            try
            {
                RecoveryObjectsManager.Instance.ActivateObject(objectInfo.TypeId, objectInfo.ObjectId, objectInfo.State, forceActivation);
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug(string.Format("Exception occurred during reactivating object. Object was skipped. {0}", ex));
            }
        }
    }
}
