/*
 * Holds ids of software that was included in a suite and, when run, passes the whole array
 * unchanged to the Software singleton to reconsolidate their demands.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Components;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    /// <summary>
    ///   WorkDescriptor to reconsolidate demands for included software, that was already removed from suite.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ReconsolidateDemandsForSoftwareRemovedFromSuiteWork : IWork
    {
        private Guid[] _includedIntoSuiteSoftware;

        public ReconsolidateDemandsForSoftwareRemovedFromSuiteWork(Guid[] includedIntoSuiteSoftware)
        {
            IncludedIntoSuiteSoftware = includedIntoSuiteSoftware;
        }

        /// <summary>
        /// The public setter lets the array be replaced after construction; Perform uses whatever
        /// value the property holds when it runs.
        /// </summary>
        public Guid[] IncludedIntoSuiteSoftware
        {
            get { return _includedIntoSuiteSoftware; }
            set { _includedIntoSuiteSoftware = value; }
        }
        public void Perform()
        {
            // The array is not checked here for null or empty before being passed on.
            Software.Instance.ReconsolidateDemandsForSoftwareRemovedFromSuite(IncludedIntoSuiteSoftware);
        }
    }
}
