/*
 * Exposes ILisUpdateManager by forwarding Execute, GetProgress and Recover unchanged to the
 * LisUpdateManager singleton, so any progress or recovery state lives there and not in this class.
 */
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate;

namespace talnerex.LicenseManager.BizLogic.Services
{
    [ExcludeFromCodeCoverage]
    public class LisUpdateManagerService : ILisUpdateManager
    {
        public void Execute()
        {
            LisUpdateManager.Instance.Execute();
        }

        public ProcessProgress GetProgress()
        {
            return LisUpdateManager.Instance.GetProgress();
        }

        public void Recover()
        {
            LisUpdateManager.Instance.Recover();
        }
    }
}
