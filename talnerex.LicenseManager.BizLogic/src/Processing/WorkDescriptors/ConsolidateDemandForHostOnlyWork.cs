/*
 * Holds an array of server ids and, when performed, passes the array currently held by Servers to
 * the shared Software instance for host-only demand consolidation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class ConsolidateDemandForHostOnlyWork : IWork
   {
      private Guid[] _servers;

      /// <summary>
      /// The array reference is stored as given, not copied, so later changes to the caller's array
      /// are what Perform sees.
      /// </summary>
      public ConsolidateDemandForHostOnlyWork(Guid[] servers)
      {
         _servers = servers;
      }

      public Guid[] Servers
      {
         get { return _servers; }
         set { _servers = value; }
      }

      public void Perform()
      {
         Software.Instance.ConsolidateDemandForHostOnly(Servers);
      }
   }
}
