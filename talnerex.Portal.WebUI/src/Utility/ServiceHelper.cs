/*
 * Removes portfolio class service items from the store and clears the catalog caches. The
 * preparation method undoes pending row deletions in an object's data set, then for each ID clears
 * the Parent link and deletes the item and its children through direct commands. It clears the
 * cache only once the caller asks for it, not for each item.
 */
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.Portal.WebUI.Utility
{
	public static class ServiceHelper
	{
		public static void RemovePortfolioClassServiceItem(Guid id, bool clearCache = true)
		{
            // Matches the item itself and its direct children, whose Parent is this ID; deeper
            // descendants are not matched.
            DeleteQueryCommand removeToSvcCommand = new DeleteQueryCommand(PortalConsts.SVCPortfolioClassServiceItemId, string.Format("ID = '{0}' OR Parent = '{0}'", id));
            removeToSvcCommand.Execute();

			if (clearCache)
			{
				ClearCatalogCache();
			}
		}

		public static void ClearCatalogCache()
		{
			// Both the catalog REST service cache and the portal order service cache are cleared.
			GenericServiceFactory.ExecuteRest<ICatalogService>(svc => svc.ClearCatalogsCache());
			PortalServices.GetOrderService().ClearCatalogsCache();
		}

        /// <summary>
        /// Sets Parent to null and Removes orhpaned portfolio class service item
        /// </summary>
        public static void ClearPortfolioClassServiceItemsBeforeDeletion(SPSObject spsObject, List<Guid> ids)
        {
            // With no IDs the data set is left untouched.
            if (ids.Count == 0)
                return;

            var rows = spsObject.ObjectDataSet.Tables["SVCPortfolioClassServiceItem"].Rows;

            // Rows marked as deleted in the object's data set are restored, so these items are not
            // deleted through the data set in addition to the commands below.
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                DataRow row = rows[i];
                if (row.RowState == DataRowState.Deleted)
                {
                    row.RejectChanges();
                }
            }

            foreach (var id in ids)
            {
                // Parent is set to null on the item and its children before they are deleted.
                var clearToSvcCommand = new UpdateQueryCommand(PortalConsts.SVCPortfolioClassServiceItemId, "Parent", "Null AS ClearedParent", string.Format("ID = '{0}' OR Parent = '{0}'", id));
                clearToSvcCommand.Execute();

                // Passing false leaves the cache as it is for each item.
                RemovePortfolioClassServiceItem(id, false);
            }
        }
    }
}
