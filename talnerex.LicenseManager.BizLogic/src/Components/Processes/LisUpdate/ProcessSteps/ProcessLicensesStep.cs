using Valnonex.Resources;
using talnerex.LicenseManager.BizLogic.Components.License;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to classify all unclassified licenses against the new Lis data.
    /// </summary>
    internal class ProcessLicensesStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepClassifyingLicenses"); }
        }

        public override void Execute()
        {
            // Only unclassified licences are processed; licences that are already classified are
            // not re-evaluated here.
            LicenseClassification.Instance.ProcessUnclassifiedLicenses();
        }

        #endregion
    }
}
