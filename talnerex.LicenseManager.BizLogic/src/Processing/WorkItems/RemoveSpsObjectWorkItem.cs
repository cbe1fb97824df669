/*
 * Work item that loads a data-layer object by type id and object id and deletes it if present.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class RemoveSpsObjectWorkItem : ObjectWorkItem
   {
      public RemoveSpsObjectWorkItem(Guid objectTypeId, Guid objectId)
      {
         ObjectTypeId = objectTypeId;
         ObjectId = objectId;
      }

      protected override void PerformWork()
      {
         var spsObject = ObjectRequest.GetSPSObject(ObjectTypeId, ObjectId);
         // Deletes only when the lookup returns an object that is not empty; a null or empty
         // result makes the item a no-op.
         if (spsObject != null && !spsObject.IsEmpty)
         {
            spsObject.Delete();
         }
      }
   }
}
