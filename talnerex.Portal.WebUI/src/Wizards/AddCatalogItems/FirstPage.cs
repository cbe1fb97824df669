/*
 * First page of the add-catalog-items wizard: it reads the catalog object and its editing session
 * from the request, lets the user pick articles in a search panel, and stores the choice in wizard
 * data. OnWizardLoad records the object in SelectObjects on first load. The first time the panel
 * loads, it also restricts the search and restores any earlier selection. CollectPageData writes
 * context objects, selected rows, fragment infos, the custom-price flag and the session ID for
 * FinishPage to use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Objects;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Components.Controls.Search;
using talnerex.SPS.Contracts;
using talnerex.Portal.WebUI.Controls.CatalogControls;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.Portal.WebUI.Wizards.AddCatalogItems
{
	public class FirstPage : WizardDataPageControl<CatalogInfoDetail>
	{
		protected SearchPanelSelect searchPanelSelect;
		protected System.Web.UI.WebControls.CheckBox DefineCustomPrice;

		protected void Page_Load(object sender, EventArgs e)
		{
		}

		public override bool RequiresDataContext
		{
			get { return true; }
		}

		public Guid TypeIdGuid { get; set; }

		public Guid ObjectIdGuid { get; set; }

		public Guid SessionIdGuid { get; set; }

		protected override void OnWizardLoad()
		{
            // All three IDs must come with the request. Without them the page shows an alert and
            // disables Finish, and the three Guid properties stay Guid.Empty.
            if (Request["ObjectSessionID"] == null ||
                Request["SpsObjectModifiedID"] == null ||
                Request["SpsObjectModifiedTypeID"] == null)
            {
                RegisterStartupAlert("Wizard cannot be called from action!", "Wizard cannot be called from action!");

                Wizard.FinishButton.Enabled = false;

                return;
            }

            // new Guid throws FormatException when a value is present but is not a GUID.
            TypeIdGuid = new Guid(Request["SpsObjectModifiedTypeID"]);
            ObjectIdGuid = new Guid(Request["SpsObjectModifiedID"]);
            SessionIdGuid = new Guid(Request["ObjectSessionID"]);

            if (IsWizardFirstLoad)
            {
                // This runs only on first load, so returning to the page does not add the object
                // again.
                UserData.SelectObjects.Add(ObjectIdGuid, Guid.Empty, TypeIdGuid);
            }

            if (!searchPanelSelect.IsControlLoaded)
            {
                // Builds an IN condition over the context object IDs. The subquery below uses it
                // to exclude articles that are already a top-level item of those objects.
                string notInFilter = AsqlHelper.BuildInCondition("ci.[Expression-ObjectID]", UserData.SelectObjects.ObjectIDs);

                string[] additionalWhereClause = new string[]
                {
                    // Articles which are still not in portfolio or not main one
                    "NOT EXISTS (subquery(SVCPortfolioClassServiceItem as ci, ci.Service, ci.Service = base.ID AND ci.Parent IS NULL AND " + notInFilter + "))"
                };

                searchPanelSelect.AdditionalWhereClause = additionalWhereClause;

                Guid classId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase");

                // The panel searches objects of class SPSArticleClassBase, narrowed by the clause
                // above.
                searchPanelSelect.LoadByObjectClass(classId);

                if (UserData.CustomData.ServiceRows != null)
                {
                    foreach (object key in UserData.CustomData.ServiceRows.Keys)
                    {
                        // Restores the selection stored by an earlier CollectPageData; a key that
                        // does not parse as a GUID becomes Guid.Empty.
                        searchPanelSelect.BrowseSelect.SelectedObjects.Add(key.ParseGuid(Guid.Empty), (SelectedObjectInfo)UserData.CustomData.ServiceRows[key]);
                    }

                    // we need to reset the previously selected items so that our CollectPageData will work with this instance (and we will not get duplicates)
                    UserData.CustomData.ServiceRows = null;
                }

                DefineCustomPrice.Checked = UserData.CustomData.DefineCustomPrice;
            }

			base.OnWizardLoad();
		}

		public override void CollectPageData()
		{
			// ToDictionary throws if two context objects share an ObjectId.
			UserData.CustomData.ContextObjects = UserData.SelectObjects.ToDictionary(f => f.ObjectId);
			UserData.CustomData.ServiceRows = (Hashtable) searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows;

			var fragmentInfos = new Dictionary<Guid, FragmentInfo>();
			// Rows are keyed by their parsed GUID and repeated keys are skipped. Keys that fail to
			// parse all become Guid.Empty, so only one of them is kept.
			foreach (object item in UserData.CustomData.ServiceRows.Keys)
			{
				if (fragmentInfos.ContainsKey(item.ParseGuid(Guid.Empty))) continue;

				var selectObj = (SelectedObjectInfo)UserData.CustomData.ServiceRows[item];
				fragmentInfos.Add(item.ParseGuid(Guid.Empty), new FragmentInfo(selectObj.ObjectID, selectObj.ObjectClassID, selectObj.ObjectTypeID));
			}
			UserData.CustomData.SelectedObjects = fragmentInfos;
			UserData.CustomData.DefineCustomPrice = DefineCustomPrice.Checked;
			UserData.CustomData.SessionIdGuid = SessionIdGuid;
		}

		/// <summary>
		/// Stops the wizard from moving on when no article is selected, and shows the localized
		/// error.
		/// </summary>
		public override bool ValidatePageData()
		{
			if (searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows.Count == 0)
			{
				RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Services"));
				return false;
			}
			return true;
		}
	}
}
