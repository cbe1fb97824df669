/*
 * Shows the catalog items built from the choices made on the wizard's earlier page, and saves them
 * through the catalog service when the wizard finishes. OnInit hands the grid the selected
 * fragments, context objects and custom-price flag held in UserData.CustomData. CollectPageData
 * then pulls the edited items back from the grid, and OnComplete sends them all in one call.
 */
using System;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Components.Controls;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace talnerex.Portal.WebUI.Wizards.AddToCatalogs
{
    /// <summary>
    /// The second page of the AddToCatalog wizard.
    /// Let the user select a catalog.
    /// </summary>
    public class FinishPage : WizardDataPageControl<CatalogInfoDetail>
    {
        protected talnerex.Portal.WebUI.Controls.CatalogItems CatalogItemsGrid;
        protected System.Web.UI.WebControls.Label WarningCurrencyId;

        public List<CatalogItem> CatalogCollection { get; set; }

        protected override void OnInit(EventArgs e)
        {
            // All four values come from UserData.CustomData, which the selection page fills in its
            // CollectPageData, and they are assigned before base.OnInit runs.
            CatalogItemsGrid.CatalogObjects = UserData.CustomData.SelectedObjects;
            CatalogItemsGrid.DataObject = DataObject;
            CatalogItemsGrid.ServiceObjects = UserData.CustomData.ContextObjects;
            CatalogItemsGrid.DefineCustomPrice = UserData.CustomData.DefineCustomPrice;

            base.OnInit(e);
        }

        protected override void OnComplete()
        {
            // A null collection makes this comparison false, so nothing is sent when
            // CollectPageData never ran or the grid returned no items.
            if (CatalogCollection?.Count > 0)
            {
                GenericServiceFactory.ExecuteRest<ICatalogService>(
                    svc => svc.CreateCatalogItems(CatalogCollection.ToArray()));
            }
        }

        #region CollectPageData
        /// <summary>
        /// Collect data for catalogs using serviceGroup, catalogService and catalogKeywords
        /// </summary>
        public override void CollectPageData()
        {
            CatalogCollection = CatalogItemsGrid.CollectPageData();
        }

        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            // The warning label is shown only when the grid reports an item in a non-default
            // currency.
            WarningCurrencyId.Visible = CatalogItemsGrid.NotDefaultCurrencyExists;
            base.OnPreRender(e);
        }

    }
}
