/*
 * Starts fingerprint classification by handing a BatchWorkItem that wraps a
 * ClassifyFingerprintsWork descriptor to BizLogicProcessManager.Instance. Execute itself
 * classifies nothing and does not await or check the work's outcome.
 */
using Valnonex.Resources;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to process all software fingerprints against the new Lis data.
    /// </summary>
    internal class ProcessFingerprintsStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepClassifyingFingerprints"); }
        }

        public override void Execute()
        {
            // A new descriptor and work item are built on each Execute call.
            var workDescriptor = new ClassifyFingerprintsWork();
            var workItem = new BatchWorkItem(workDescriptor);
            BizLogicProcessManager.Instance.Add(workItem);
        }

        #endregion
    }
}
