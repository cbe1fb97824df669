/*
 * Resolves the component registered for type T from the hosting container when performed, casts it
 * to IActivatable and calls Activate; the cast throws InvalidCastException if that component does
 * not implement IActivatable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.Contracts.Common.Services;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class ActivateEngineWork<T> : IWork
   {
      public void Perform()
      {
         IActivatable activatable = (IActivatable)Valnonex.Hosting.Contracts.ContainerFactory.Resolver.Get(typeof(T));
         activatable.Activate();
      }
   }
}
