/*
 * One step of an update process: a progress text plus Execute.
 */
namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate
{
    internal interface ILisUpdateProcessStep
    {
        ResourceString StepProgressInfo { get; }

        void Execute();
    }
}
