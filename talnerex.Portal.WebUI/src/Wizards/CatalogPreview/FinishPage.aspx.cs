/*
 * Preview page that shows catalog items as seen by a chosen user, role, location or org unit.
 * OnInit points the grid at the current user, then, on a postback raised by the search area,
 * switches it to the picked search root. OnPreRender writes the chosen search type and object to
 * ViewState, and the paging handler reads them back, so paging keeps the last search. OnLoad
 * reloads the grid on every request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.Utility;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Controls.CatalogControls;
using talnerex.SPS.Security;
using Valnonex.Services.Client;
using PageEventArgs = Infragistics.WebUI.UltraWebGrid.PageEventArgs;

namespace talnerex.Portal.WebUI.Wizards.CatalogPreview
{
    public class FinishPage : WizardDataPageControl<Guid>
    {
        protected talnerex.Portal.WebUI.Controls.CustomSearchArea searchArea;
        protected PreviewCatalogItems PreviewItemsGrid;
        protected System.Web.UI.WebControls.CheckBox ExpandId;

        /// <summary>
        /// Both stored properties fall back to the current user when ViewState holds nothing yet:
        /// the type defaults to User and the object to the user's own fragment ID.
        /// </summary>
        public SearchType StoredSearchType
        {
            get 
            {
                if (ViewState["StoredSearchType"] == null)
                    return SearchType.User;
                else
                    return (SearchType)ViewState["StoredSearchType"]; 
            }
            set 
            {
                ViewState["StoredSearchType"] = value; 
            }
        }

        public Guid StoredSearchObjectGuid
        {
            get
            {
                if (ViewState["StoredSearchObjectGuid"] == null)
                    return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                else
                    return (Guid)ViewState["StoredSearchObjectGuid"];
            }
            set
            {
                ViewState["StoredSearchObjectGuid"] = value;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            this.PreviewItemsGrid.IndexChanged += new PageIndexChangedEventHandler(PreviewItemsGrid_IndexChanged);

            // The Finish button is disabled, and OnComplete below does nothing.
            Wizard.FinishButton.Enabled = false;
            PreviewItemsGrid.SearchUserID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            PreviewItemsGrid.SearchType = SearchType.User;

            searchArea.InitialClassName = "SPSUserClassBase";
            searchArea.InitialFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            this.searchArea.ParentType = typeof(FinishPage);

            // ViewState is restored only after Init, so this step reads the search choice from the
            // posted event target and event argument fields instead.
            if (IsPostBack)
            {
                //check if the sender release a search event
                if (this.Request["__EVENTTARGET"].EndsWith("searchArea_RunSearch"))
                {
                    if (Request["__EVENTARGUMENT"] != null)
                    {
                        String searchRootItem = Request["__EVENTARGUMENT"].ToString();
                        // The argument is read as a class name and an object ID separated by a
                        // semicolon, and empty parts are dropped. So "SPSLocationClassBase;<id>"
                        // gives two parts and selects Location, while a class name not listed
                        // below leaves the type at User.
                        String[] searchRootArr = searchRootItem.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                        if (searchRootArr.Length == 2)
                        {
                            SearchType storedSearchType = SearchType.User;
                            if (searchRootArr[0].Equals("SPSSecurityClassRole"))
                                storedSearchType = SearchType.Role;
                            else if (searchRootArr[0].Equals("SPSLocationClassBase"))
                                storedSearchType = SearchType.Location;
                            else if (searchRootArr[0].Equals("SPSOrgUnitClassBase"))
                                storedSearchType = SearchType.OrgUnit;

                            // new Guid throws if the second part is not a GUID string; paging
                            // restarts at the first page for the new search.
                            PreviewItemsGrid.SearchUserID = new Guid(searchRootArr[1]);
                            PreviewItemsGrid.SearchType = storedSearchType;
                            PreviewItemsGrid.PageIndex = 0;
                        }
                    }
                }
            }
            
            base.OnInit(e);
        }

        private void PreviewItemsGrid_IndexChanged(object sender, PageEventArgs e)
        {
            ExpandId.Checked = false;
            // The event's page index is one higher than the grid's, so NewPageIndex 3 sets
            // PageIndex 2.
            PreviewItemsGrid.PageIndex = e.NewPageIndex - 1;
            // Restores the search saved in ViewState by the previous OnPreRender, replacing the
            // current-user defaults set in OnInit.
            PreviewItemsGrid.SearchUserID = StoredSearchObjectGuid;
            PreviewItemsGrid.SearchType = StoredSearchType;
            PreviewItemsGrid.LoadGrid(true);
        }

        protected override void OnLoad(EventArgs e)
        {
            PreviewItemsGrid.LoadGrid(true);
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Saved before ViewState is persisted so the next postback can restore the search that
            // was active on this one.
            StoredSearchType = PreviewItemsGrid.SearchType;
            StoredSearchObjectGuid = PreviewItemsGrid.SearchUserID;
            base.OnPreRender(e);
        }

        protected override void OnComplete()
        {
        }

        public override bool OnClose()
        {
            return true;
        }
    }
}
