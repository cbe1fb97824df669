/*
 * First page of the add-to-catalog wizard, where the user picks entries from a search list of
 * portfolio class objects and may choose to define a custom price. OnWizardLoad seeds the
 * selection from the query string on first load, filters the search list, and restores rows picked
 * on an earlier visit. CollectPageData stores the picked rows as fragments, together with the
 * context objects and the price flag, in UserData.CustomData, where the finish page reads them.
 * ValidatePageData stops the user from moving on until at least one row is picked.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using Valnonex.Services.Client;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.Utility;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;

namespace talnerex.Portal.WebUI.Wizards.AddToCatalogs
{
    public class FirstPage : WizardDataPageControl<CatalogInfoDetail>
    {
        protected talnerex.SPS.WebUI.Components.Controls.Search.SearchPanelSelect searchPanelSelect;
        protected System.Web.UI.WebControls.CheckBox DefineCustomPrice;

        public override bool RequiresDataContext
        {
            get { return true; }
        }

        public Guid TypeIdGuid { get; set; }
        public Guid ObjectIdGuid { get; set; }
        public Guid SessionIdGuid { get; set; }

        protected override void OnWizardLoad()
        {
            // All three query values must be present, and each must be a valid GUID string, since
            // new Guid throws FormatException otherwise.
            if (Request["ObjectSessionID"] != null &&
                Request["SpsObjectModifiedID"] != null &&
                Request["SpsObjectModifiedTypeID"] != null)
            {
                TypeIdGuid = new Guid(Request["SpsObjectModifiedTypeID"]);
                ObjectIdGuid = new Guid(Request["SpsObjectModifiedID"]);
                SessionIdGuid = new Guid(Request["ObjectSessionID"]);

                // When the wizard is first started and a service is already selected, add it to the selected services
                if (IsWizardFirstLoad)
                {
                    // Guarded by IsWizardFirstLoad, so the object is added once per wizard run
                    // rather than on every postback.
                    UserData.SelectObjects.Add(ObjectIdGuid, Guid.Empty, TypeIdGuid);
                }
            }

            // The filter and the restored selection are applied only when the search panel reports
            // that it is not yet loaded.
            if (!searchPanelSelect.IsControlLoaded)
            {
                // Remove all already assigned services
                String additionalWhereClause =
                    String.Format("ID not in subquery(SPSPortfolioClassbase as cl, cl.ID, " +
                        "cl.ID = base.ID " +
                        "AND EXISTS(SUBQUERY(SVCPortfolioClassServiceItem AS ci, ci.ID, ci.[Expression-ObjectID]=cl.[Expression-ObjectID] AND ci.Parent IS NULL AND {0})))",
                        AsqlHelper.BuildInCondition("ci.Service.[Expression-ObjectID]", UserData.SelectObjects.ObjectIDs));

                Guid classId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSPortfolioClassbase");
                
                this.searchPanelSelect.AdditionalWhereClause = new String[] { additionalWhereClause };
                this.searchPanelSelect.LoadByObjectClass(classId);

                // When the page is rendered again and services are already selected, select the services
                if (UserData.CustomData.ServiceRows != null)
                {
                    foreach (Guid serviceID in UserData.CustomData.ServiceRows.Keys)
                    {
                        var selectedServiceInfo = (SelectedObjectInfo)UserData.CustomData.ServiceRows[serviceID];
                        this.searchPanelSelect.BrowseSelect.SelectedObjects.Add(ConvertHelper.ParseGuid(serviceID), selectedServiceInfo);
                    }
                    // Cleared after restoring so the same rows are not added to the panel again on
                    // a later load; CollectPageData sets it again from the grid on each collect.
                    UserData.CustomData.ServiceRows = null;
                }
            }

            // Select define custom price
            DefineCustomPrice.Checked = UserData.CustomData.DefineCustomPrice;

            base.OnWizardLoad();
        }

        /// <summary>
        /// Called on every postback to collect all user inputs.
        /// </summary>
        public override void CollectPageData()
        {
            // Remember the selected and row objects to be restored on next postback
            UserData.CustomData.ContextObjects = UserData.SelectObjects.ToDictionary(f => f.ObjectId);
            // The grid's selected-row dictionary is stored here so that OnWizardLoad can read it
            // back and restore the selection.
            UserData.CustomData.ServiceRows = searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows;

            Dictionary<Guid, FragmentInfo> selectedFragments = new Dictionary<Guid, FragmentInfo>();
            
            // Keys are parsed to GUIDs, so two keys that parse to the same GUID yield a single
            // fragment, and the first one met is kept.
            foreach (Object serviceId in UserData.CustomData.ServiceRows.Keys)
            {
                if (selectedFragments.ContainsKey(ConvertHelper.ParseGuid(serviceId))) continue; // Do not add services twice

                SelectedObjectInfo selectedServiceInfo = (SelectedObjectInfo)UserData.CustomData.ServiceRows[serviceId];
                selectedFragments.Add(ConvertHelper.ParseGuid(serviceId), 
                        new FragmentInfo(selectedServiceInfo.ObjectID, selectedServiceInfo.ObjectClassID, selectedServiceInfo.ObjectTypeID));
            }

            // Remember the selected fragments on the context data
            UserData.CustomData.SelectedObjects = selectedFragments;

            // Remember define custom price
            UserData.CustomData.DefineCustomPrice = DefineCustomPrice.Checked;
        }

        public override bool ValidatePageData()
        {
            // Check that at least one item was selected for adding to the catalog
            bool isValid = searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows.Count > 0;
            if (!isValid)
            {
                // On failure an alert with the input error title and the services message is
                // registered for page startup, and false is returned.
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Services"));
            }
            return isValid;
        }
    }
}
