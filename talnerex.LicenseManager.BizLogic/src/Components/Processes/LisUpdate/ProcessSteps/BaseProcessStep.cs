/*
 * Base for LIS update steps: subclasses supply Execute and StepProgressInfo, whose ResourceId
 * marks the resume point, and GetLocalized reads resource strings against LisUpdateManager.
 */
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Progress;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
  internal abstract class BaseProcessStep : ILisUpdateProcessStep
  {
    public abstract void Execute();

    public abstract ResourceString StepProgressInfo { get; }

    public static ResourceString GetLocalized(string name)
    {
      return new ResourceString(typeof(LisUpdateManager), name);
    }
  }
}
