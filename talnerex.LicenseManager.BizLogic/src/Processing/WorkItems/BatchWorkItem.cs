/*
 * Low-priority work item that runs a list of work units one after another. Each unit is taken from
 * the front, performed, and removed whether it succeeded or failed, so an exception from one unit
 * is logged and the rest still run. Units are supplied through the constructors or AddWork, and
 * the display name is either set explicitly or built from the queued units' type names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.EventHandlers;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class BatchWorkItem : ObjectWorkItem
   {
      private readonly List<IWork> _workDescriptors;
      /// <summary>
      /// Null or empty means Name is generated from the units still queued.
      /// </summary>
      private string _name = null;

      [ExcludeFromCodeCoverage]
      public BatchWorkItem() : this(new List<IWork>())
      {
      }

      [ExcludeFromCodeCoverage]
      public BatchWorkItem(string name) : this()
      {
         _name = name;
      }

      /// <summary>
      /// The given list is used directly, not copied; PerformWork empties it as units finish, so
      /// the caller's list is drained too.
      /// </summary>
      public BatchWorkItem(List<IWork> workDescriptors)
      {
         Priority = WorkItemPriority.Low;
         _workDescriptors = workDescriptors;
      }

      public BatchWorkItem(IWork work) : this(new List<IWork>())
      {
         _workDescriptors.Add(work);
      }

      [ExcludeFromCodeCoverage]
      public BatchWorkItem(EmptyEventHandler work) : this(new EmptyEventWork(work))
      {
      }

      public override string Name
      {
         get
         {
            if (!string.IsNullOrEmpty(_name))
               return _name;

            // Example: with an EmptyEventWork and a ClassifyFingerprintsWork queued, the name is
            // their two full type names run together inside brackets; after execution the list is
            // empty and the name becomes "[]".
            var builder = new System.Text.StringBuilder();
            builder.Append("[");
            foreach (var descriptor in _workDescriptors)
            {
               builder.Append(descriptor.GetType());
            }

            builder.Append("]");
            return builder.ToString();
         }
         set { _name = value; }
      }


      protected override void PerformWork()
      {
         // Count is re-read each pass, so work added to the list while a unit runs is also
         // performed in this call.
         while (_workDescriptors.Count > 0)
         {
            var work = _workDescriptors[0];
            try
            {
               work.Perform();
            }
            catch (Exception ex)
            {
               LogHelper.Log.Error($"Exception occurred durring async processing, {nameof(BatchWorkItem)}: {ex.Message}", ex);
            }
            finally
            {
               // Removal in finally drops the unit even after an exception; without it the loop
               // would pick the same failing unit again forever.
               _workDescriptors.Remove(work);
            }
         }
      }

      public void AddWork(IWork work)
      {
         _workDescriptors.Add(work);
      }

      [ExcludeFromCodeCoverage]
      public void AddWork(EmptyEventHandler work)
      {
         _workDescriptors.Add(new EmptyEventWork(work));
      }
   }
}
