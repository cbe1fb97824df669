/*
 * Renders one row of a change-approval grid. It reads the change's ID, state, description, cost
 * and approval-task ID from the bound DataRow and turns them into display strings, a details link
 * and client-side approve and decline scripts. Whether a row can be decided comes from
 * AllowDecision, which needs both IsDeciderView and an approval-task ID in the row. That one check
 * drives the visibility of the approve and decline buttons and whether CheckboxString emits a
 * checkbox. Total cost is converted into the session user's currency through the catalog service
 * and cached per template instance. InitTemplateButtons wires the buttons and their colour
 * priorities, while OnLoad sizes the first column before the base load runs.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Utility;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Security;
using Valnonex.Services.Client;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.UI.UserControls;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using DataHelper = talnerex.Portal.Client.Common.DataHelper;

namespace talnerex.Portal.UI.GridTemplates
{
    public class ChangeApprovalItemTemplate : BaseGridTemplate
    {
        public HtmlTable MainTable;
        public HtmlTableCell ButtonsContainerControl;
        public PortalButton DetailsButton;
        public PortalButton btnDecline;
        public PortalButton btnApprove;
        public HtmlTableCell firstColumn;
        private bool _isDeciderView = false;
        private bool _showCheckboxes;
        /// <summary>
        /// Cache for TotalCosts, where null means not yet computed, so the formatting and any
        /// currency lookup run at most once per template instance.
        /// </summary>
        private string _totalCosts;
        public override HtmlTable MainTableControl { get { return MainTable; } }
        public override Control ButtonsContainer { get { return ButtonsContainerControl; } }
        protected virtual string ChangeDetailsUrl
        {
            // Builds "ChangeDetails.aspx?ChangeID=<id>&TabulatorId=<tab>" and appends
            // "&Action=decide" in decider view. TabulatorId comes from the hosting BasePage and
            // falls back to Guid.Empty, but it is always written.
            get
            {
                BasePage basePage = Page as BasePage;
                Guid tabulatorId = basePage != null ? basePage.TabulatorId : Guid.Empty;
                var aParams = new System.Collections.Generic.List<string>();
                aParams.Add(String.Format("ChangeID={0}", ChangeID));
                aParams.Add(String.Format("TabulatorId={0}", tabulatorId));
                if (IsDeciderView)
                {
                    aParams.Add("Action=decide");
                }
                var resolvedUrl = ResolveUrl("~/Portal/Pages/Support/ChangeDetails.aspx");
                return string.Format("{0}?{1}", resolvedUrl, String.Join("&", aParams.ToArray()));
            }
        }

        /// <summary>
        /// Set by the hosting list; it switches the details link to decide mode and is half of the
        /// AllowDecision test.
        /// </summary>
        public bool IsDeciderView
        {
            get { return _isDeciderView; }
            set { _isDeciderView = value; }
        }

        protected string StateString
        {
            // For declined changes (ChangeState.StrDelined) the row's Reason is appended after a
            // comma; every other state returns the state text unchanged.
            get
            {
                var stateString = GetValue("StateString");
                var state = GetValue<ChangeState>("State");

                if (state == ChangeState.StrDelined)
                {
                    return string.Format("{0}, {1}", stateString, GetValue("Reason"));
                }

                return stateString;
            }
        }

        Guid ApprovalTaskObjId
        {
            // Yields Guid.Empty when no row is bound or the result set has no ApprovalTaskObjID
            // column, so a grid whose query omits that column never allows decisions.
            get
            {
                Guid approvalTaskId = Guid.Empty;

                if (DataRow != null)
                {
                    string columnName = "ApprovalTaskObjID";

                    if (DataRow.Table.Columns.Contains(columnName))
                    {
                        approvalTaskId = talnerex.Portal.Client.Common.DataHelper.GetRowValue<Guid>(DataRow, columnName);
                    }
                }

                return approvalTaskId;
            }
        }

        protected string CuttedDescription
        {
            get
            {
                // Passes Description, a limit of 130 and an ellipsis marker to
                // PageHelper.CutString to get the shortened list text.
                int stringLength = 130;
                var description = GetValue("Description");
                return talnerex.Portal.UI.Utility.PageHelper.CutString(description, stringLength, "...");
            }
        }

        public bool ShowCheckBoxes
        {
            get { return _showCheckboxes; }
            set { _showCheckboxes = value; }
        }

        protected Guid ChangeID
        {
            // The change ID comes from the Expression-ObjectID column, or Guid.Empty without a
            // row. It feeds the details URL, the checkbox value and both decision scripts.
            get
            {
                Guid id = Guid.Empty;

                if (DataRow != null)
                {
                    id = talnerex.Portal.Client.Common.DataHelper.GetRowValue<Guid>(DataRow, "Expression-ObjectID");
                }
                return id;
            }
        }

        public string CheckboxString
        {
            get
            {
                // Emits a raw checkbox named ChangesList_Checkbox whose value is the change ID, so
                // every checked row posts under one field name. It is empty unless checkboxes are
                // enabled and this row can be decided.
                if (ShowCheckBoxes && AllowDecision())
                {
                    return string.Format("<input type=\"checkbox\" value=\"{0}\" name=\"ChangesList_Checkbox\">", ChangeID);
                }
                else return string.Empty;
            }
        }

        protected string TotalCosts
        {
            get
            {
                // Without a bound row the cached value stays an empty string; otherwise the
                // converted total is formatted in the session user's currency.
                if (_totalCosts == null)
                {
                    _totalCosts = string.Empty;

                    if (DataRow != null)
                    {
                        var totalCosts = GetTotalCosts(DataRow);
                        _totalCosts = DataHelper.FormatPrice(totalCosts, talnerex.Portal.UI.Utility.SessionHelper.CurrentUserCurrency.ID);
                    }
                }

                return _totalCosts;
            }
        }

        protected string ApproveChangeScript
        {
            get
            {
                // DecideChange gets true to approve and the ID inside a one-element array. The
                // trailing "return false;" stops the button's default click action after the
                // script runs.
                return string.Format("javascript:DecideChange({0},['{1}']); return false;", "true", ChangeID);
            }
        }

        protected string DeclineChangeScript
        {
            get
            {
                return string.Format("javascript:DecideChange({0},['{1}']); return false;", "false", ChangeID);
            }
        }

        /// <summary>
        /// Reads TotalCosts from the row and converts it only when it is positive and its
        /// TotalCostsCurrencyCode differs, ignoring case, from the user's currency. In that case it
        /// multiplies by the rate the catalog service returns for that currency pair; for example,
        /// 200 with a returned rate of 1.1 gives 220. Zero or negative amounts skip the service
        /// call and are returned unchanged.
        /// </summary>
        decimal GetTotalCosts(DataRow dataSourceRow)
        {
            var totalCosts = GetValue<decimal>("TotalCosts");

            if (totalCosts > 0)
            {
                var totalCostsCurrency = ConvertHelper.ParseString(dataSourceRow["TotalCostsCurrencyCode"], string.Empty);

                if (String.Compare(totalCostsCurrency, SessionHelper.CurrentUserCurrency.CurrencyCode, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    var factor = GenericServiceFactory.ExecuteRest<ICatalogService, Valnonex.ServiceCatalog.Contracts.DataContracts.ExchangeRateInfo>
                        (s => s.GetCurrencyRate(SessionHelper.CurrentUserCurrency.CurrencyCode, totalCostsCurrency));

                    totalCosts *= factor.Rate;
                }
            }

            return totalCosts;
        }

        private bool AllowDecision()
        {
            // A row can be decided only in decider view and only when it carries an approval task.
            return IsDeciderView && ApprovalTaskObjId != Guid.Empty;
        }

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            // Computed once and shared, so approve and decline are always shown or hidden
            // together.
            var allowDecision = AllowDecision();

            btnApprove.OnClientClick = ApproveChangeScript;
            btnApprove.Visible = allowDecision;

            btnDecline.OnClientClick = DeclineChangeScript;
            btnDecline.Visible = allowDecision;

            DetailsButton.NavigateUrl = ChangeDetailsUrl;

            // The details button ranks 3, after approve at 1 and decline at 2, in the colour
            // priority.
            ItemTemplateButtonsColorPriority.Add(DetailsButton, 3);
            ItemTemplateButtonsColorPriority.Add(btnApprove, 1);
            ItemTemplateButtonsColorPriority.Add(btnDecline, 2);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The first column is 25px wide to hold the row checkbox when ShowCheckBoxes is on,
            // and collapses to 1px otherwise.
            firstColumn.Attributes.Add("style", string.Format("width:{0};", ShowCheckBoxes ? "25px" : "1px"));

            base.OnLoad(e);
        }
    }
}
