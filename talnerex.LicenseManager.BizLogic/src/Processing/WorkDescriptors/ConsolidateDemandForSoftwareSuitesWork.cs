/*
 * Holds the ids of software included into suites and, when performed, hands the array currently in
 * IncludedIntoSuiteSoftware to the shared Software instance for suite demand consolidation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class ConsolidateDemandForSoftwareSuitesWork : IWork
   {
      private Guid[] _includedIntoSuiteSoftware;

      /// <summary>
      /// Assigns through the property rather than the field; the setter does nothing extra, and the
      /// array is kept by reference, so later edits by the caller reach Perform.
      /// </summary>
      public ConsolidateDemandForSoftwareSuitesWork(Guid[] includedIntoSuiteSoftware)
      {
         IncludedIntoSuiteSoftware = includedIntoSuiteSoftware;
      }

      public Guid[] IncludedIntoSuiteSoftware
      {
         get { return _includedIntoSuiteSoftware; }
         set { _includedIntoSuiteSoftware = value; }
      }

      public void Perform()
      {
         Software.Instance.ConsolidateDemandForSoftwareSuites(IncludedIntoSuiteSoftware);
      }
   }
}
