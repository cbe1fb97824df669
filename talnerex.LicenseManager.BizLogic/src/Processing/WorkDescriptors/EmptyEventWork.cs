/*
 * Wraps a delegate, with or without one argument of type T, as a serializable work unit so it can
 * be queued beside other work; Perform only invokes the delegate.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.EventHandlers;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class EmptyEventWork : IWork
   {
      private EmptyEventHandler _work;

      public EmptyEventWork(EmptyEventHandler work)
      {
         _work = work;
      }

      public void Perform()
      {
         _work();
      }
   }
   
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class EmptyEventWork<T> : IWork
   {
      private EmptyEventHandler<T> _work;
      private T _args;

      /// <summary>
      /// The argument is captured once and passed unchanged on every Perform; for a reference type
      /// T the delegate sees the object's state at run time, not at construction.
      /// </summary>
      public EmptyEventWork(EmptyEventHandler<T> work, T args)
      {
         _work = work;
         _args = args;
      }

      public void Perform()
      {
         _work(_args);
      }
   }
}
