/*
 * Search panel for services that turns its filter inputs into one where expression. On the first
 * request it restricts the cost center and recipient pickers to managed cost centers and fills the
 * type, category and payment cycle lists behind an "All" entry. It then builds an initial where
 * clause, and the search button rebuilds it on postback. GenerateWhereExpression supplies the
 * expression by joining a condition for each filled-in input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class ServicesOverviewSearchPanel : BaseSearchControl
    {
        /// <summary>
        /// Resolved once, when the type is first used, and shared by all instances for the category
        /// lookup.
        /// </summary>
        private static readonly Guid _categotyClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleCategoryClassBase");

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return this.mainTable; }
        }

        public string SearchTerms
        {
            get { return this.searchTermsInput.Text; }
            set { this.searchTermsInput.Text = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            // Subscribed in OnInit, before postback events are raised, so a search click is
            // handled on the same postback.
            this.buttonSearch.Click += ButtonSearchClick;

            base.OnInit(e);
        }

        private void ButtonSearchClick(object sender, EventArgs e)
        {
            this.UpdateWhereClause();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Base loading runs first. InitControls then does the first-request setup and sets the
            // search button's client click on every request.
            base.OnLoad(e);
            this.InitControls();
        }

        protected override string GenerateWhereExpression()
        {
            return ComposeWhereClose();
        }

        private String ComposeWhereClose()
        {
            List<String> filters = new List<String>();

            // Text search is built by SearchHelper with the chosen combine type. Each later input
            // adds a condition only when it is filled in or selected.
            if (!String.IsNullOrEmpty(this.searchTermsInput.Text))
            {
                filters.Add(SearchHelper.GetBaseSearchBookingExpression(this.searchTermsInput.Text, this.SearchTermCombineType.Type));
            }

            if (this.costCenterTextBoxLink.ReferencedFragmentID != Guid.Empty)
            {
                filters.Add(String.Format("(CostCenter = '{0}')",
                                          this.costCenterTextBoxLink.ReferencedFragmentID));
            }

            if (this.recipientTextBoxLink.ReferencedFragmentID != Guid.Empty)
            {
                filters.Add(String.Format("(Consumer = '{0}')",
                                          this.recipientTextBoxLink.ReferencedFragmentID));
            }

            // Index 0 is the "All" entry added at initialization, so only a real choice adds a
            // condition.
            if (this.typesDropDown.SelectedIndex > 0)
            {
                filters.Add(String.Format("(Service.ServiceType = '{0}')",
                                          this.typesDropDown.SelectedValue));
            }

            if (this.categoriesDropDown.SelectedIndex > 0)
            {
                filters.Add(String.Format("(Service.Categories.ID in ('{0}'))",
                                          this.categoriesDropDown.SelectedValue));
            }

            if (!String.IsNullOrEmpty(this.runningCostsInput.Text))
            {
                double amount = ConvertHelper.ParseDouble(this.runningCostsInput.Text, 0);
                // Invariant culture keeps the decimal point, so 12.5 yields "(PaymentAmount > 12.5
                // AND PaymentMethod = 1)". Text that doesn't parse becomes 0, which gives
                // PaymentAmount > 0.
                filters.Add(String.Format(CultureInfo.InvariantCulture, "(PaymentAmount > {0} AND PaymentMethod = {1})",
                                          amount,
                                          1));
            }

            if (this.paymentCyclesDropDown.SelectedIndex > 0)
            {
                filters.Add(String.Format("(PaymentCycle = {0})", this.paymentCyclesDropDown.SelectedValue));
            }
        
            if (this.provisionedAfterDate.SelectedDate.HasValue)
            {
                // Both date bounds are strict comparisons, so a ProvisionedDate equal to a chosen
                // date matches neither filter.
                filters.Add(String.Format("(ProvisionedDate > {0})", DataHelper.GetAsqlDateConstant(this.provisionedAfterDate.SelectedDate.Value)));
            }
            if (this.provisionedBeforeDate.SelectedDate.HasValue)
            {
                filters.Add(String.Format("(ProvisionedDate < {0})", DataHelper.GetAsqlDateConstant(this.provisionedBeforeDate.SelectedDate.Value)));
            }

            // The separator has no spaces. With cost center g and cycle 3 the result is
            // "(CostCenter = 'g')AND(PaymentCycle = 3)", and with no inputs it is an empty string.
            return String.Join("AND", filters.ToArray());
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            string src = this.ResolveUrl("~/Portal/Pages/HomePage/UserControls/ServicesOverviewSearchPanel.js");
            PageHelper.RegisterClientScriptInclude(this.Page, src);

            // Gives the included script the client id of the search button.
            string script = string.Format("var searchButtonClientID = '{0}';", this.buttonSearch.ClientID);
            PageHelper.RegisterStartupJS(this.Page, "ServicesOverviewSearchPanelStartupJS", script);
        }

        private void InitControls()
        {
            // First-request setup only: the pickers' where clauses and the list items are not
            // rebuilt here on postback.
            if (!this.IsPostBack)
            {
                string managedCostCentersWhereExpr =
                    HomePageHelper.GetManagedCostCentersWhereExpression(null);

                this.costCenterTextBoxLink.WhereClause = managedCostCentersWhereExpr;
                // Recipients are limited to objects whose CostCenter satisfies the managed cost
                // center expression, the same restriction the cost center picker uses.
                this.recipientTextBoxLink.WhereClause = String.Format(
                    "T(SPSCommonClassBase).=CostCenter[{0}]", managedCostCentersWhereExpr);

                this.InitTypeDropDown();
                this.InitCategoryDropDown();
                this.InitPaymentCycleDropDown();
                this.InitSearchTermsInput();
                this.UpdateWhereClause();
            }
            
            this.InitSearchButton();
        }

        private void InitSearchTermsInput()
        {
            // maxlength is a client-side attribute that limits typed search text to 200
            // characters.
            this.searchTermsInput.Attributes["maxlength"] = "200";
        }
        
        private void InitSearchButton()
        {
            this.buttonSearch.OnClientClick = "OnServicesOverviewSearchClick()";
        }

        private void InitTypeDropDown()
        {
            this.typesDropDown.Items.Clear();
            // The "All" item goes first so that SelectedIndex 0 means no filter, and the pickup
            // values follow it.
            this.typesDropDown.Items.Add(new System.Web.UI.WebControls.ListItem(GetPageString("All")));

            PickupHelper.FillDropDownListFromPickupClass(this.typesDropDown, "SVCServicePickupType");
        }

        private void InitCategoryDropDown()
        {
            // Loads the name, parent name and id of the category objects, filtered through
            // ProtectedCIHelper and sorted by ParentName ascending, so categories come out grouped
            // by parent.
            FragmentRequestBase request = new FragmentRequestBase(_categotyClassId, ColumnSelectOption.AllColumns, "Name as Name, Parent.Name as ParentName, ID as ID");
            request.Where = ProtectedCIHelper.AddProtectedItemFilter(_categotyClassId, null);
            request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new string[] { "ParentName", "ASC" }));
            request.Load();

            this.categoriesDropDown.Items.Clear();
            this.categoriesDropDown.Items.Add(new System.Web.UI.WebControls.ListItem(GetPageString("All")));

            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                string categoryName = DataHelper.GetRowValue(row, "Name");
                string categoryValue = DataHelper.GetRowValue<Guid>(row, "ID").ToString();
                // Item text is the category name, and its value is the id GUID as text, which the
                // category filter places inside the in ('...') list.
                this.categoriesDropDown.Items.Add(new System.Web.UI.WebControls.ListItem(categoryName, categoryValue));
            }
        }

        private void InitPaymentCycleDropDown()
        {
            this.paymentCyclesDropDown.Items.Clear();
            this.paymentCyclesDropDown.Items.Add(new System.Web.UI.WebControls.ListItem(GetPageString("All")));

            // Same layout as the type list: "All" at index 0, then the payment cycle pickup
            // values.
            PickupHelper.FillDropDownListFromPickupClass(this.paymentCyclesDropDown, "SVCServicePickupPaymentCycle");
        }
    }
}
