/*
 * Stateless work unit whose Perform only calls Execute on the shared FingerprintAssignmentManager
 * instance, so it can be queued like any other work.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.Processes;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ClassifyFingerprintsWork : IWork
    {
        public void Perform()
        {
            FingerprintAssignmentManager.Instance.Execute();
        }
    }
}
