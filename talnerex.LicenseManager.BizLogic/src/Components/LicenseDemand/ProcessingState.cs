using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
    /// <summary>
    /// Whether the reconciliation workflow runs, and whether its post-processing (the demands it
    /// left in Archive, which are set back to Unknown when it ends) is still under way.
    /// </summary>
    internal class ProcessingState
    {
        public bool ReconciliationWfRunning { get; private set; }

        public bool ReconciliationWfPostProcessingRunning { get; private set; }

        public static ProcessingState GetState()
        {
            return new ProcessingState
            {
                ReconciliationWfRunning = ReconciliationWorkflowDemandHelper.RunningWorkflowExists(),
                ReconciliationWfPostProcessingRunning = DataLayerHelper.GetValue("LCMLicenseDemandClassState with (nolock)", "TOP(1) [ID]",
                    $"ProcessingStatus = {(int)ReconsolidationStatus.Archive}") != null
            };
        }
    }
}
